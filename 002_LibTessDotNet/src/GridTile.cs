/*
 * A draggable puzzle piece that builds its mesh from info's contour, joins neighbouring pieces
 * when paired pins come within a shared radius, and locks into its start position once it is near
 * it and unrotated. Pieces joined through connected pins form a chunk, which GetChunkWithThisTile
 * finds, and moves, rotations, sorting order and scale effects apply to the whole chunk. The
 * static rotatedNow flag is shared by every tile and blocks input, moves and connections while a
 * rotation coroutine runs. InitRadiusToConnect and InitStartPosition supply the values that the
 * connect and fix checks compare against, and Create reuses inactive pooled GameObjects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdsManager;
using UnityEngine;
using Random = UnityEngine.Random;
using Belvevo.Extensions;

public class GridTile : MonoBehaviour {
	const float TIME_TO_DOUBLE_CLICK_SECONDS = 0.5f;
	const float ROTATION_SPEED = 130;
	/// <summary>
	/// Sorting order is stored in local z: order 3 gives z = -0.0003, so higher orders get more
	/// negative z.
	/// </summary>
	const float SORTING_ORDER_INTERVAL = -0.0001f;

	public GridTileInfo info;
	List<TilePin> pins;
	public System.Action ClickableChangedAction;
	public System.Action<GridTile> ClickedDownAction;
		
	public int row {
		get {
			return info.row;
		}
	}
	public int column {
		get {
			return info.column;
		}
	}


	/// <summary>
	/// Zero means no earlier click has been recorded.
	/// </summary>
	float lastTimeClicked = 0f;
	/// <summary>
	/// Static, so one rotating chunk blocks dragging, clicking and connecting on every tile.
	/// </summary>
	public static bool rotatedNow = false;

	public Mesh mesh;
	
	[SerializeField] MeshRenderer _meshRenderer;
	/// <summary>
	/// Uses the serialized reference, then a component already on the object, and adds a new one
	/// only if neither exists.
	/// </summary>
	public MeshRenderer meshRenderer {
		get {
			if (_meshRenderer == null) {
				_meshRenderer = GetComponent<MeshRenderer>();
			}
			if (_meshRenderer == null) {
				_meshRenderer = gameObject.AddComponent<MeshRenderer>();
			}
			return _meshRenderer;
		}
	}
	[SerializeField] MeshFilter _meshFilter;
	public MeshFilter meshFilter {
		get {
			if (_meshFilter == null) {
				_meshFilter = GetComponent<MeshFilter>();
			}
			if (_meshFilter == null) {
				_meshFilter = gameObject.AddComponent<MeshFilter>();
			}
			return _meshFilter;
		}
	}

	public bool FreeToMove {
		get {
			return freeToMove;
		}
		set {
			freeToMove = value;
		}
	}

	/// <summary>
	/// BuildMesh drops null pins, so a count below four means at least one side has no pin.
	/// </summary>
	public bool IsBorderTile {
		get {
			return Pins.Count < 4;
		}
	}

	public Vector3 StartPosition {
		get {
			return startPosition;
		}
		private set {
			startPosition = value;
		}
	}
	/// <summary>
	/// Static and shared by all tiles; it stays 0 until InitRadiusToConnect is called, so before
	/// that only exactly coincident points connect or fix.
	/// </summary>
	static float radiusToConnect;
	public List<TilePin> Pins {
		get {
			return pins;
		}
		set {
			pins = value;
		}
	}

    public int SortingOrder {
		get {
			// Reverses the setter: z = -0.0003 gives -0.0003 / -0.0001 = 3.
			return Mathf.RoundToInt(transform.localPosition.z / SORTING_ORDER_INTERVAL);
		}
		set {
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, value * SORTING_ORDER_INTERVAL);
        }
    }

	/// <summary>
	/// UVs are taken from the contour before the vertices are shifted by localPosition, so each
	/// piece samples its own region of the full texture while its vertices become local to the
	/// tile.
	/// </summary>
	public void BuildMesh(Material mat) {
		Pins = new List<TilePin>();
		GetComponent<Collider>().enabled = true;
		List<Vector3> contour = info.GetVertices();
		
		if (mesh != null) {
			// Frees the previous mesh when a pooled tile is rebuilt.
			Destroy(mesh);
		}
		mesh = new Mesh();
		Triangulator.TriangulateAndSetToMesh(contour, mesh);


		List<Vector2> uvs = new List<Vector2>();
		foreach (Vector3 vertex in mesh.vertices) {
			// Divides by the texture's pixel size: vertex (256, 128) on a 512x512 texture gives UV
			// (0.5, 0.25). mat.mainTexture must be set.
			uvs.Add(new Vector2(vertex.x / mat.mainTexture.width, vertex.y / mat.mainTexture.height));
		}
		mesh.vertices = mesh.vertices.Select(a => a - transform.localPosition).ToArray();
		mesh.uv = uvs.ToArray();
		mesh.RecalculateBounds();
		meshFilter.mesh = mesh;
		meshRenderer.sharedMaterial = mat;

		GetComponent<MeshCollider>().sharedMesh = mesh;

		Pins.Add(info.pin_left);
		Pins.Add(info.pin_top);
		Pins.Add(info.pin_right);
		Pins.Add(info.pin_bottom);
		// Null pins are removed so that later loops can dereference every entry.
		Pins.RemoveAll(a => a == null);
		Pins.ForEach(pin => {
			pin.tile = this;
			// Pin positions become offsets from the tile, and ConnectWithBrotherPins adds
			// transform.position back to get world points.
			pin.Position -= transform.position;
		});
	}

	void OnMouseDown() {
		if (!FreeToMove) {
			return;
		}
		if (rotatedNow) {
			return;
		}
		// Keeps the grab point's depth and its offset from the tile, so OnMouseDrag moves the tile
		// without jumping to the cursor.
		screenPoint = CameraController.Instance.Camera.WorldToScreenPoint(gameObject.transform.position);
		offset = gameObject.transform.position - CameraController.Instance.Camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z));
		ClickedDownAction?.Invoke(this);
	}
	private void OnMouseUp() {
		if (!FreeToMove) {
			return;
		}
		if (rotatedNow) {
			return;
		}
		bool doublicatedClicked = false;
		if (FreeToMove) {
			if (!lastTimeClicked.Equals(0)) {
				if (Time.realtimeSinceStartup - lastTimeClicked < TIME_TO_DOUBLE_CLICK_SECONDS) {
					// Setting the time to 0.5 s in the past stops a quick third click from
					// counting as a second double click.
					lastTimeClicked = Time.realtimeSinceStartup - TIME_TO_DOUBLE_CLICK_SECONDS;
                    doublicatedClicked = true;
					doubleClicked();
				}
				else {
					lastTimeClicked = Time.realtimeSinceStartup;
				}
			}
			else {
				lastTimeClicked = Time.realtimeSinceStartup;
			}
			// Saves state on every release of a free tile.
			PuzzleCreator.Instance.InitSaveLoadInformation(false);
		}
		// A double click skips joining and fixing here, because rotateTo runs checkNeedToFix when
		// the rotation ends.
		if (!doublicatedClicked) {
			ConnectWithBrotherPins();
            checkNeedToFix();
		}
	}

	Vector3 screenPoint;
	Vector3 offset;
	[SerializeField] bool freeToMove;
	[SerializeField] Vector3 startPosition;
	Vector3 tempVector3;
	Vector3 temp2Vector3;

	public void UpdateTile(bool callTilesConnectedAction = false, bool callClickableChangedAction = false) {
		StartCoroutine(updateTileInOneFrame(callTilesConnectedAction, callClickableChangedAction));
	}
	IEnumerator updateTileInOneFrame(bool callTilesConnectedAction, bool callClickableChangedAction) {
		yield return new WaitForFixedUpdate();
		ConnectWithBrotherPins(callTilesConnectedAction);
		// Runs after the next fixed update, not immediately; the flags let loading or setup code
		// join pieces without events, sounds or effects.
		checkNeedToFix(callClickableChangedAction);
	}

	void checkNeedToFix(bool callClickableChangedAction = true) {
		tempVector3 = transform.position;
		tempVector3.z = startPosition.z;
		// Requires less than 1 degree of rotation and an XY distance within the radius, because z
		// is copied from the start position. When both hold, the whole chunk is fixed.
		if (Quaternion.Angle(transform.rotation, Quaternion.identity) < 1 && Vector3.Distance(tempVector3, StartPosition) <= radiusToConnect) {
			foreach (GridTile tile in GetChunkWithThisTile()) {
				tile.fixAtStartPlace(callClickableChangedAction);
			}
			if (callClickableChangedAction) {
				GameEventsManager.Instance.CallEvent(GameEventType.TileFixed, new Dictionary<string, object>());
            }
			// FreeToMove is false by now, so SetSortingOrder sets the chunk to -1 whatever the
			// argument.
			SetSortingOrder(-1);
		}
	}
	void fixAtStartPlace(bool callClickableChangedAction) {
		if (callClickableChangedAction) {
			CallScaleEffect();
			// Random.Range with int arguments excludes the maximum, so this picks one of three
			// sounds, numbered 1 to 3.
			AudioManager.Instance.PlaySound("tile_joined0" + Random.Range(1, 4));
        }
		FreeToMove = false;
		GetComponent<Collider>().enabled = false;
		// Snaps x and y onto the start position and keeps the current depth.
		transform.position= new Vector3(startPosition.x, startPosition.y, transform.position.z);
		foreach (Transform child in transform) {
			child.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		}
		// Once fixed, FreeToMove is false, so nearby free neighbours are moved onto this tile
		// instead of the reverse.
		ConnectWithBrotherPins(callClickableChangedAction);
		if (ClickableChangedAction != null && callClickableChangedAction) {
			ClickableChangedAction();
        }
    }

	public void Unfix() {
		FreeToMove = true;
	}

	void doubleClicked() {
		// Rotation needs the puzzle setting turned on, no rotation already running, and no fixed
		// tile in the chunk.
		if (PuzzleCreator.Instance.RotationEnabled == true && !rotatedNow && CanBeRotated()) {
			StartCoroutine(rotateTo());
		}
	}
	bool CanBeRotated() {
		return GetChunkWithThisTile().FirstOrDefault(x => !x.FreeToMove) == null;
	}

	/// <summary>
	/// A single pivot object, reused for every rotation.
	/// </summary>
	static GameObject rotationHelper;
	IEnumerator rotateTo() {
		rotatedNow = true;
		List<GridTile> rotatingGridTiles = GetChunkWithThisTile();
		var tempVector3 = Vector3.zero;
		foreach (GridTile gridTile in rotatingGridTiles) {
			tempVector3 += new Vector3(gridTile.transform.position.x , gridTile.transform.position.y);
		}
		// The pivot is the XY mean of the chunk's tile centres, at the first tile's depth.
		Vector3 chunkCenter = tempVector3 / rotatingGridTiles.Count;
		chunkCenter.z = rotatingGridTiles[0].transform.position.z;
		if (rotationHelper == null) {
			rotationHelper = new GameObject("rotationHelper");
		}
		rotationHelper.transform.position = chunkCenter;
		rotationHelper.transform.eulerAngles = Vector3.zero;
		// This tile's parent is saved, and every chunk tile is put back under it afterwards.
		var savedParent = transform.parent;
		foreach (GridTile tile in rotatingGridTiles) {
			tile.transform.parent = rotationHelper.transform;
		}
		// The pivot starts at 0 each time, so each double click turns the chunk 90 degrees at 130
		// degrees per second, taking about 0.7 s.
		float targetZEuler = 90;
		while (Mathf.Abs(rotationHelper.transform.eulerAngles.z - targetZEuler) > 0.001f) {
			rotationHelper.transform.eulerAngles = new Vector3(rotationHelper.transform.eulerAngles.x, rotationHelper.transform.eulerAngles.y, Mathf.MoveTowardsAngle(rotationHelper.transform.eulerAngles.z, targetZEuler, ROTATION_SPEED * Time.deltaTime));
			yield return null;
		}
		foreach (GridTile tile in rotatingGridTiles) {
			tile.transform.parent = savedParent;
		}
		rotatedNow = false;

		checkNeedToFix();
		PuzzleCreator.Instance.InitSaveLoadInformation(false);
	}

	public void RotateAround(float angle, float timeToRotate = 0.5f) {
		StartCoroutine(rotateAround(angle, timeToRotate));
	}
	/// <summary>
	/// The per-frame step comes from the first frame's deltaTime only: angle 90, time 0.5 and a
	/// delta of 0.02 give 3.6 degrees per frame, so the real duration depends on frame rate. The
	/// last step is clamped to the remaining angle.
	/// </summary>
	IEnumerator rotateAround(float angle, float timeToRotate) {
		float rotationleft = angle;
		float rotationspeed = angle / timeToRotate * Time.deltaTime;
		rotatedNow = true;
		while (!rotationleft.Equals(0)) {
			if (rotationleft > rotationspeed) {
				rotationleft -= rotationspeed;
			}
			else {
				rotationspeed = rotationleft;
				rotationleft = 0;
			}
			transform.Rotate(0, 0, rotationspeed);
			yield return null;
		}
		rotatedNow = false;
        EnableColliders();
    }



	/// <summary>
	/// Repeats passes over the growing list until a pass adds no tile, so it reaches tiles joined
	/// indirectly through several pins. The result always starts with this tile.
	/// </summary>
	public List<GridTile> GetChunkWithThisTile() {
		List<GridTile> list = new List<GridTile>();
		list.Add(this);
		bool changed = true;
		while (changed) {
			changed = false;
			for (int i = 0; i < list.Count; i++) {
				GridTile tile = list[i];
				foreach (TilePin pin in tile.Pins) {
					if (pin.connectedWithBrother && !list.Contains(pin.brother.tile)) {
						changed = true;
						list.Add(pin.brother.tile);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Two passes: it first gathers the unconnected pins whose world XY lies within the radius of
	/// their brother's, then joins each one. Each pin needs a non-null brother with a tile, and
	/// both tiles must be active.
	/// </summary>
	void ConnectWithBrotherPins(bool callTilesConnectedAction = true) {
		if (rotatedNow) {
			return;
		}
		List<TilePin> pins = new List<TilePin>();
		foreach (TilePin pin in Pins) {
			if (!pin.connectedWithBrother && gameObject.activeSelf && pin.brother.tile.gameObject.activeSelf) {
				tempVector3 = pin.Position + transform.position;
				tempVector3.z = 0;
				temp2Vector3 = pin.brother.Position + pin.brother.tile.transform.position;
				temp2Vector3.z = 0;
				if (Vector3.Distance(tempVector3, temp2Vector3) <= radiusToConnect) {
					pins.Add(pin);
				}
			}
		}
		foreach (TilePin pin in pins) {
			tempVector3 = pin.Position + transform.position;
			tempVector3.z = 0;
			temp2Vector3 = pin.brother.Position + pin.brother.tile.transform.position;
			temp2Vector3.z = 0;
			Vector3 delta = temp2Vector3 - tempVector3;
			if (FreeToMove) {
				// Shifts this tile's group so the two pin points meet; a fixed tile stays and its
				// free neighbour's group comes to it instead.
				Move(delta);
			}
			else {
				pin.brother.tile.Move(-delta);
			}
			pin.connectedWithBrother = true;
			pin.brother.connectedWithBrother = true;
			// The joined pair takes the higher of the two sorting orders.
			SetSortingOrder(Mathf.Max(SortingOrder, pin.brother.tile.SortingOrder));
			if (callTilesConnectedAction) {
				GameEventsManager.Instance.CallEvent(GameEventType.TilesConnected);
				CallScaleEffect();
				AudioManager.Instance.PlaySound("tile_joined0"+Random.Range(1,4));
			}
			// The recursion lets the newly joined tile pick up its own nearby pins. It ends
			// because every joined pin is marked connected and skipped afterwards.
			pin.brother.tile.ConnectWithBrotherPins(callTilesConnectedAction);
		}
	}

	void CallScaleEffect() {
		foreach (GridTile tile in GetChunkWithThisTile()) {
			// Fixed tiles and tiles already scaling are skipped, so effects don't overlap.
			if (tile.FreeToMove && !tile.scalingNow) {
				tile.StartCoroutine(tile.ScaleEffect());
			}
		}
	}

	bool scalingNow;
	IEnumerator ScaleEffect() {
		scalingNow = true;
		float scaleTime = 0.3f;
		float curTime = 0;
		// The peak scale grows with the tile count: 100 tiles give 1.03 + 0.5 = 1.53. It scales up
		// for 0.3 s, back down for 0.3 s, then snaps to exactly 1.
		float targetScale = 1.03f + PuzzleCreator.Instance.tilesCount*0.005f;
		float currentScale = 1;
		while (curTime < scaleTime) {
			transform.localScale = Vector3.one * Mathf.Lerp(currentScale, targetScale, curTime / scaleTime);
			curTime += Time.deltaTime;
			yield return null;
		}
		curTime =0;
		currentScale = targetScale;
		targetScale = 1f;
		while (curTime < scaleTime) {
			transform.localScale = Vector3.one * Mathf.Lerp(currentScale, targetScale, curTime / scaleTime);
			curTime += Time.deltaTime;
			yield return null;
		}
		transform.localScale = Vector3.one;
		scalingNow = false;
	}

	void OnMouseDrag() {
		if (!FreeToMove) {
			return;
		}
		if (rotatedNow) {
			return;
		}
		Vector3 curScreenPoint = new Vector3(Input.mousePosition.x, Input.mousePosition.y, screenPoint.z);
		Vector3 curPosition = CameraController.Instance.Camera.ScreenToWorldPoint(curScreenPoint) + offset;
		Move(curPosition - transform.position);
	}

	/// <summary>
	/// z is zeroed so depth (the sorting order) is kept. The clamped delta is applied to every tile
	/// in the chunk.
	/// </summary>
	public void Move(Vector3 delta) {
		if (rotatedNow) {
			return;
		}
		delta.z = 0;
		delta = GetCorrectedDelta(delta);
		foreach (GridTile tile in GetChunkWithThisTile()) {
			tile.transform.position += delta;
        }
	}
	/// <summary>
	/// For each chunk tile's centre after the move, it finds how far outside the 0..1 viewport it
	/// would land on each axis and keeps the largest overshoot. That amount is turned into a world
	/// offset by differencing two ViewportToWorldPoint calls, then subtracted: a centre landing at
	/// x = 1.1 removes 0.1 of the viewport width from the delta.
	/// </summary>
	public Vector3 GetCorrectedDelta(Vector3 delta) {

		Vector3 outOfScreenDeltaBorder = Vector3.zero;
		foreach (GridTile tile in GetChunkWithThisTile()) {
			Vector3 tempVector = CameraController.Instance.Camera.WorldToViewportPoint(tile.transform.position + delta);
			if (tempVector.x < 0) {
				outOfScreenDeltaBorder.x = Mathf.Min(outOfScreenDeltaBorder.x, tempVector.x);
			}
			else if (tempVector.x > 1) {
				outOfScreenDeltaBorder.x = Mathf.Max(outOfScreenDeltaBorder.x, tempVector.x - 1);
			}
			if (tempVector.y < 0) {
				outOfScreenDeltaBorder.y = Mathf.Min(outOfScreenDeltaBorder.y, tempVector.y);
			}
			else if (tempVector.y > 1) {
				outOfScreenDeltaBorder.y = Mathf.Max(outOfScreenDeltaBorder.y, tempVector.y - 1);
			}
		}
		if (outOfScreenDeltaBorder.Equals(Vector3.zero)) {
			return delta;
		}
		return delta - (CameraController.Instance.Camera.ViewportToWorldPoint(outOfScreenDeltaBorder) - CameraController.Instance.Camera.ViewportToWorldPoint(Vector3.zero));
	}

	/// <summary>
	/// Reuses the first inactive pooled object, or instantiates and registers a new one. Children
	/// are hidden, and the tile starts fixed until Unfix is called.
	/// </summary>
	public static GridTile Create(Grid grid,GridTileInfo info, GameObject tilePrefab) {
		GameObject tileGo = null;
		foreach (GameObject pooledTile in tiles) {
			if (!pooledTile.activeSelf) {
				tileGo = pooledTile;
				break;
			}
		}
		if (tileGo == null) {
			tileGo = Instantiate(tilePrefab);
			tiles.Add(tileGo);
        }
		tileGo.SetActive(true);
		tileGo.transform.parent = Grid.tilesParent;
		tileGo.transform.eulerAngles = Vector3.zero;
		foreach (Transform child in tileGo.transform) {
			child.gameObject.SetActive(false);
		}
		tileGo.name = string.Format("tile_{0}_{1}", info.row, info.column);
		Vector3 localPos = Vector3.zero;
		// Places the tile at the centre of its grid cell: column 2 with quadSize.x 100 gives x =
		// 250.
		localPos.x = info.column * grid.quadSize.x + grid.quadSize.x / 2;
		localPos.y = info.row * grid.quadSize.y + grid.quadSize.y / 2;
		tileGo.transform.localPosition = localPos;
		GridTile tile = tileGo.GetComponent<GridTile>();
		tile.info = info;
		tile.FreeToMove = false;
		return tile;
	}
	public void InitStartPosition() {
		StartPosition = transform.position;
	}

	static List<GameObject> tiles = new List<GameObject>();
	public static void InitRadiusToConnect(float radius) {
		radiusToConnect = radius;
	}

    /// <summary>
    /// A fixed tile forces its whole chunk to -1 and ignores the requested order.
    /// </summary>
    public void SetSortingOrder(int order) {
		if (!FreeToMove) {
			foreach (GridTile tile in GetChunkWithThisTile()) {
				tile.SortingOrder = -1;
			}
			return;
		}
        foreach (GridTile tile in GetChunkWithThisTile()) {
            tile.SortingOrder = order;
        }
    }

	/// <summary>
	/// Side shapes alternate by parity: an odd column has a convex top and a concave bottom, and an
	/// odd row has a convex right side.
	/// </summary>
	public static bool TopSideIsConvex(int column) {
		return column % 2 != 0;
	}
	public static bool BottomSideIsConvex(int column) {
		return column % 2 == 0;
	}
	public static bool RightSideIsConvex(int row) {
		return row % 2 != 0;
	}
	public static bool LeftSideIsConvex(int row) {
		return row % 2 == 0;
	}

	/// <summary>
	/// Top and right use the pin's reversed flag directly, while bottom and left negate it. A side
	/// with no pin is never convex.
	/// </summary>
	public bool TopPinIsConvex() {
		if (info.pin_top != null) {
			return info.pin_top.reversed;
        }
		return false;
    }
	public bool BottomPinIsConvex() {
		if (info.pin_bottom != null) {
			return !info.pin_bottom.reversed;
		}
		return false;
    }
	public bool RightPinIsConvex() {
		if (info.pin_right != null) {
			return info.pin_right.reversed;
		}
		return false;
	}
	public bool LeftPinIsConvex() {
		if (info.pin_left != null) {
			return !info.pin_left.reversed;
		}
		return false;
    }

	public void DisableColliders() {
		GetComponent<Collider>().enabled = false;
    }

	public void EnableColliders() {
		GetComponent<Collider>().enabled = true;
    }
}
