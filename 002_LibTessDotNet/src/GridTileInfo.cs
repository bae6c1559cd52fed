/*
 * Builds the outline of one puzzle tile as four Vectrosity edge lines, one between each pair of
 * neighbouring corners. A tile adjacent to one already processed finds a line on a shared corner
 * and reuses it, marking it as reversed, so both tiles use the same edge points. When an edge has
 * a pin prefab, a pin outline is placed partway along the edge and spliced into the edge's points.
 * GetVertices then joins the four edges into a single outline, each one turned to run in this
 * tile's order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using System.Linq;

[Serializable]
public class GridTileInfo {

	/// <summary>
	/// Multiplier from tile width to pin prefab scale: a tile width of 100 gives a scale of 0.36.
	/// </summary>
	public const float SCALE_FACTOR = 0.0036f;

	public string name;
	public int row;
	public int column;

	/// <summary>
	/// Must hold four points in the order bottom-left, top-left, top-right, bottom-right, which the
	/// four properties below index.
	/// </summary>
	public List<GridPoint> corners;
	public GridPoint corner_bottomLeft{ get{ return corners [0]; } }
	public GridPoint corner_topLeft{ get{ return corners [1]; } }
	public GridPoint corner_topRight{ get{ return corners [2]; } }
	public GridPoint corner_bottomRight{ get{ return corners [3]; } }

	public TilePinPrefab prefab_pin_top;
	public TilePinPrefab prefab_pin_right;

	public TilePin pin_left;
	public TilePin pin_top;
	public TilePin pin_right;
	public TilePin pin_bottom;

	public VectorLine spline_left;
	public VectorLine spline_top;
	public VectorLine spline_right;
	public VectorLine spline_bottom;

	/// <summary>
	/// True when the edge line was built by a neighbouring tile in the opposite direction, so
	/// GetVertices reads it backwards.
	/// </summary>
	public bool spline_left_reversed;
	public bool spline_top_reversed;
	public bool spline_right_reversed;
	public bool spline_bottom_reversed;

	public GridTileInfo(){
		corners = new List<GridPoint> ();
	}

	/// <summary>
	/// One pin line shared by every tile; it is resized before each use and only its points are
	/// copied out.
	/// </summary>
	static VectorLine pinLine;
	static List<Transform> pinTransforms = new List<Transform>();

	/// <summary>
	/// Walks the edges clockwise from the left. Each corner stores the line that leaves it in each
	/// direction, so an edge already built by a neighbour is reused instead of drawn twice. Only
	/// the top and right edges can get pins, because only they receive a prefab.
	/// </summary>
	public void BuildSplines(Vector2 tileSize, Material splinesMaterial, float spliniesWidth, List<bool> pinsDirections = null){

		// left
		if (corner_bottomLeft.spline_top == null) {
			spline_left = BuildSpline (corner_bottomLeft, corner_topLeft, false, null, tileSize, out pin_left, splinesMaterial, spliniesWidth, "spline_left", pinsDirections);
			corner_bottomLeft.spline_top = spline_left;
			corner_topLeft.spline_bottom = spline_left;
			spline_left_reversed = false;
		} else {
			spline_left = corner_bottomLeft.spline_top;
			spline_left_reversed = true;
		}

		// top
		if (corner_topLeft.spline_right == null) {
			spline_top = BuildSpline (corner_topLeft, corner_topRight, true, prefab_pin_top, tileSize, out pin_top, splinesMaterial, spliniesWidth, "spline_top", pinsDirections);
			corner_topLeft.spline_right = spline_top;
			corner_topRight.spline_left = spline_top;
			spline_top_reversed = false;
		} else {
			spline_top = corner_topLeft.spline_right;
			spline_top_reversed = true;
		}

		// right
		if (corner_topRight.spline_bottom == null) {
			spline_right = BuildSpline (corner_topRight, corner_bottomRight, false, prefab_pin_right, tileSize, out pin_right, splinesMaterial, spliniesWidth, "spline_right", pinsDirections);
			corner_topRight.spline_bottom = spline_right;
			corner_bottomRight.spline_top = spline_right;
			spline_right_reversed = false;
		} else {
			spline_right = corner_topRight.spline_bottom;
			spline_right_reversed = true;
		}

		// bottom
		if (corner_bottomRight.spline_left == null) {
			spline_bottom = BuildSpline (corner_bottomRight, corner_bottomLeft, true, null, tileSize, out pin_bottom, splinesMaterial, spliniesWidth, "spline_bottom", pinsDirections);
			corner_bottomRight.spline_left = spline_bottom;
			corner_bottomLeft.spline_right = spline_bottom;
			spline_bottom_reversed = false;
		} else {
			spline_bottom = corner_bottomRight.spline_left;
			spline_bottom_reversed = true;
		}
	}

	/// <summary>
	/// Returns a line from p1 to p2 with PointsPerSegment + 1 points, bent by the corners'
	/// horizontal or vertical deviation. If pin_prefab is not null, it also returns the pin's
	/// centre and facing in pin; otherwise pin is null.
	/// </summary>
	VectorLine BuildSpline(GridPoint p1, GridPoint p2, bool isHorizontal, TilePinPrefab pin_prefab, Vector2 quadSize, out TilePin pin, Material splinesMaterial, float splinesWidth, string name = "", List<bool> pinsDirections = null){

		// main spline
		VectorLine line_main = new VectorLine (
			name,
			new Vector3[Grid.PointsPerSegment + 1],
			splinesMaterial,
			splinesWidth,
			LineType.Continuous,
			Joins.Fill
		);

		// Puts the line under the shared splines parent; its local position is reset to zero after
		// drawing below.
		line_main.vectorObject.transform.parent = Grid.splinesParent;

		List<GridPointDeviationConcrete> deviation = new List<GridPointDeviationConcrete> ();

		if (isHorizontal) {
			deviation.Add (p1.deviation.horizontal);
			deviation.Add (p2.deviation.horizontal);
		} else {
			deviation.Add (p1.deviation.vertical);
			deviation.Add (p2.deviation.vertical);
		}

		List<Vector3> points = new List<Vector3>();
		points.Add (p1.coords);
		points.Add (p2.coords);

		line_main.MakeSpline (points.ToArray(), Grid.PointsPerSegment, deviation.ToArray());

		// pin spline
		if (pin_prefab != null) {
			// Creates the shared pin line on first use and resizes it after that, because an
			// earlier splice may have changed its point count.
			if (pinLine == null) {
				pinLine = new VectorLine (new Vector3[Grid.PointsPerSegment + 1]);
			} else {
				pinLine.Resize (Grid.PointsPerSegment + 1);
			}
			List<Vector3> pinPoints = new List<Vector3> ();

			int splinePinStartIndex = 0;
			int splinePinEndIndex = 0;

			float pos1, pos2, center;

			if (isHorizontal) {
				// Gets the positions along the edge (0 to 1) for the pin's start, end and centre.
				// A horizontal edge takes a vertical pin.
				getDistanceForPointsToCreateVerticalPin (out pos1, out pos2, out center);
			} else {
				getDistanceForPointsToCreateHorizontalPin (out pos1, out pos2, out center);
			}

			// Any prefab other than the first in the list gets a wider base: 0.4–0.6 becomes
			// 0.28–0.72.
			if (PuzzleCreator.Instance.prefabs_pins.IndexOf (pin_prefab) != 0) {
				pos1 -= 0.12f;
				pos2 += 0.12f;
			}

			Vector3 pinCenter = line_main.GetPoint3D01 (center);
			Vector3 pinp0 = line_main.GetPoint3D01 (pos1, out splinePinStartIndex);
			Vector3 pinp1 = line_main.GetPoint3D01 (pos2, out splinePinEndIndex);

			pin_prefab.transform.localScale = Vector3.one * quadSize.x * SCALE_FACTOR;

			// Perpendicular to the chord from pinp0 to pinp1, so the pin points away from the
			// edge.
			Vector2 pinDir = new Vector2 (pinp0.y - pinp1.y, pinp1.x - pinp0.x);
			bool pinAngleChanged = false;
			Vector3 pinAngle = Vector3.zero;
			// Vector2.Angle has no sign (0–180), so the sign is taken from one part of pinDir. On
			// vertical edges, an angle past 90 degrees is flipped around X and noted in
			// pinAngleChanged.
			pinAngle.z = -Vector2.Angle (new Vector2 (0, 1), pinDir);
			if (isHorizontal) {
				pinAngle.z *= Mathf.Sign (pinDir.x);
			} else {
				pinAngle.z *= Mathf.Sign (pinDir.y);
				if (Mathf.Abs (pinAngle.z) > 90) {
					pinAngle.x = 180;
					pinAngleChanged = true;
				} else {
					pinAngle.x = 0;
				}
			}
			bool randomValue;
			// Without pinsDirections the pin faces either way at random. Otherwise index 1 picks
			// it for horizontal edges and index 2 for vertical ones, inverted when the angle was
			// already flipped, so the facing comes out the same.
			if (pinsDirections == null) {
				randomValue = UnityEngine.Random.value < 0.5f;
			} else {
				if (isHorizontal) {
					randomValue = pinsDirections [1];
				} else {
					if(pinAngleChanged){
						randomValue = !pinsDirections [2];
					}else{
						randomValue = pinsDirections [2];
					}
				}
			}


			// Turns the pin to the other side of the edge and toggles pinAngleChanged, so
			// pin.reversed gives the final facing.
			if (randomValue) {
				pinAngleChanged = !pinAngleChanged;
				pinAngle.y = 180;
				pinAngle.z = 180 - pinAngle.z;
			}
				
			pin_prefab.transform.localRotation = Quaternion.Euler (pinAngle);

			pinPoints.Add (pinp0);

			// The prefab's first and last points are left out and replaced by pinp0 and pinp1, so
			// the pin joins the edge exactly.
			for (int i = 1; i < pin_prefab.points.Count-1; i++) {
				pinPoints.Add (pin_prefab.points [i].transform.position + pinCenter);
			}

			pinPoints.Add (pinp1);

			pinLine.MakeSpline (pinPoints.ToArray (), Grid.PointsPerSegment);

			List<Vector3> dd = line_main.points3.ToList ();
			// Replaces the edge points from the pin's start index to its end index, both included,
			// with the pin line's points; the start index must not be past the end index.
			dd.RemoveRange (splinePinStartIndex, splinePinEndIndex - splinePinStartIndex + 1);
			dd.InsertRange (splinePinStartIndex, pinLine.points3);
			line_main.Resize (dd.ToArray ());

			Vector3 pinCenter2 = Vector3.zero;
			// Averages all prefab point positions to place the pin's centre relative to pinCenter.
			pin_prefab.points.ForEach (a => pinCenter2 += a.transform.position);
			pinCenter2 /= pin_prefab.points.Count;

			pin = new TilePin ();
			pin.Position = pinCenter + pinCenter2 + Grid.splinesParent.position;
			pin.reversed = pinAngleChanged;
		} else {
			pin = null;
		}

		line_main.Draw3D ();
		line_main.vectorObject.transform.localPosition = Vector3.zero;

		return line_main;
	}

	/// <summary>
	/// Reuses the first inactive transform in the static pool, renaming and activating it, and only
	/// creates a new GameObject when every pooled one is active.
	/// </summary>
	Transform getNewPinTransform(string goName){
		int i = 0;

		while (i < pinTransforms.Count && pinTransforms [i].gameObject.activeSelf) {
			i++;
		}

		if (i < pinTransforms.Count && !pinTransforms [i].gameObject.activeSelf) {
			pinTransforms [i].name = goName;
			pinTransforms [i].gameObject.SetActive (true);
			return pinTransforms [i];
		}

		Transform tr = new GameObject (goName).transform;
		pinTransforms.Add (tr);
		return tr;
	}

	/// <summary>
	/// Joins the edges in left, top, right, bottom order, reading shared edges backwards so the
	/// outline runs one way round.
	/// </summary>
	public List<Vector3> GetVertices(){
		List<Vector3> vertices = new List<Vector3> ();
		vertices.AddRange (spline_left.GetVertices(spline_left_reversed));
		vertices.AddRange (spline_top.GetVertices(spline_top_reversed));
		vertices.AddRange (spline_right.GetVertices(spline_right_reversed));
		vertices.AddRange (spline_bottom.GetVertices(spline_bottom_reversed));


		return vertices;
	}

	void getDistanceForPointsToCreateVerticalPin(out float leftPointDistance, out float rightPointDistance, out float factorForCenter){
		leftPointDistance = 0.4f;
		rightPointDistance = 0.6f;
		factorForCenter = 0.5f;
	}
		
	/// <summary>
	/// Moves the pin to 0.6–0.8 along the edge when the convexity checks for this column and the
	/// next both hold, and to 0.2–0.4 otherwise.
	/// </summary>
	void getDistanceForPointsToCreateHorizontalPin(out float leftPointDistance, out float rightPointDistance, out float factorForCenter){
		if (GridTile.RightSideIsConvex (column) && GridTile.BottomSideIsConvex (column + 1)) {
			leftPointDistance = 0.6f;
			rightPointDistance = 0.8f;
			factorForCenter = 0.7f;
		} else {
			leftPointDistance = 0.2f;
			rightPointDistance = 0.4f;
			factorForCenter = 0.3f;
		}
	}
}
