using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

using Vectrosity;

using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;

using IO = System.IO;


public class Grid : MonoBehaviour
{
    #region Constants

    private const float DELAY_BEFORE_CALL_PUZZLE_COMPLETED_EVENT = 2f;

    public static readonly int PointsPerSegment_preview = 10;
    public static readonly int PointsPerSegment_game = 50;
    public static int PointsPerSegment = PointsPerSegment_game;

    private const float RADIUS_TO_CONNECT_FACTOR = 4f;
    private const float MAX_RADIUS_TO_CONNECT = 60f;
    private const float MIN_RADIUS_TO_CONNECT = 20f;

    #endregion



    #region Variables

    public static Transform tilesParent;
    public static Transform splinesParent;

    public GridDeviationInfo deviationInfo;
    public GameObject prefab_tile;

    public Vector2 quadSize { get; private set; }

    int columns_count;
    int rows_count;

    public bool IsInited { get; private set; }
    public bool IsBuilded { get; private set; }
    public bool IsTilesBuilded { get; private set; }

    #endregion



    #region Unity events

    private void Awake()
    {
        IsInited = false;
        IsBuilded = false;
        IsTilesBuilded = false;

        splinesParent = new GameObject("Splines").transform;
        splinesParent.transform.parent = transform;

        tilesParent = new GameObject("Tiles").transform;
        tilesParent.transform.parent = transform;
    }

    #endregion



    #region Public methods - init & build

    List<List<GridTileInfo>> tilesInfos;
    TilePinPrefab pinPrefab;

    Renderer imgRenderer;

    Material splinesMaterial;
    float splinesWidth;

    public void Init(int columns, int rows, Material mat, TilePinPrefab pinPrefab, Renderer imgRenderer, Material splinesMaterial, float splinesWidth)
    {
        this.imgRenderer = imgRenderer;
        this.pinPrefab = pinPrefab;

        this.splinesMaterial = splinesMaterial;
        this.splinesWidth = splinesWidth;

        material = mat;
        size = new Vector2(mat.mainTexture.width, mat.mainTexture.height);

        quadSize = new Vector2(size.x / columns, size.y / rows);

        columns_count = columns;
        rows_count = rows;

        if (splinesParent != null)
        {
            foreach (Transform child in splinesParent)
            {
                child.gameObject.SetActive(false);
            }
            splinesParent.gameObject.SetActive(true);
            splinesParent.transform.localPosition = new Vector3(-size.x / 2, -size.y / 2, -2);
        }
        if (tilesParent != null)
        {
            foreach (Transform child in tilesParent)
            {
                child.gameObject.SetActive(false);
            }
            tilesParent.gameObject.SetActive(true);
            tilesParent.transform.localPosition = new Vector3(-size.x / 2, -size.y / 2, -1);
        }

        IsInited = true;
    }

    public IEnumerator Build(PuzzleSaveLoadInformation game = null, Action afterBuildAction = null)
    {
        yield return null;

        tilesInfos = new List<List<GridTileInfo>>();
        for (int i = 0; i < rows_count; i++)
        {
            List<GridTileInfo> curTilesRow = new List<GridTileInfo>();
            tilesInfos.Add(curTilesRow);

            for (int j = 0; j < columns_count; j++)
            {
                GridTileInfo curTile = new GridTileInfo();
                curTile.name = string.Format("tile_{0}_{1}", i, j);
                curTile.row = i;
                curTile.column = j;
                curTilesRow.Add(curTile);

                GridPoint curCorner = null;

				// верхний левый угол
				curCorner = null;
				if (i == 0 && j == 0)
				{
                    curCorner = CreatePoint(i, j, quadSize);
                }
				else if (i == 0)
				{
                    curCorner = tilesInfos[i][j - 1].corner_bottomRight;
                }
                else if (j == 0)
                {
                    curCorner = tilesInfos[i - 1][j].corner_topLeft;
                }
                else
				{
                    curCorner = tilesInfos[i - 1][j - 1].corner_topRight;
                }
                curTile.corners.Add(curCorner);

                // верхний правый
                curCorner = null;
                if (i == 0 && j == 0)
                {
                    curCorner = CreatePoint(i + 1, j, quadSize);
                }
                else if (j == 0)
                {
                    curCorner = CreatePoint(i + 1, j, quadSize);
                }
                else
                {
                    curCorner = tilesInfos[i][j - 1].corner_topRight;
                }
                curTile.corners.Add(curCorner);

                // нижний правый
                curCorner = null;
                curCorner = CreatePoint(i + 1, j + 1, quadSize);
                curTile.corners.Add(curCorner);

                // нижний левый
                curCorner = null;
                if (i == 0 && j == 0)
                {
                    curCorner = CreatePoint(i, j + 1, quadSize);
                }
                else if (i == 0)
                {
                    curCorner = CreatePoint(i, j + 1, quadSize);
                }
                else
                {
                    curCorner = tilesInfos[i - 1][j].corner_topRight;
                }
                curTile.corners.Add(curCorner);

                

                if (j != columns_count - 1)
				{
					curTile.prefab_pin_right = pinPrefab;
				}
				if (i != rows_count - 1)
				{
					curTile.prefab_pin_top = pinPrefab;
				}
            }
        }
        
        yield return null;

        for (int i = 0; i < rows_count; i++)
        {
            for (int j = 0; j < columns_count; j++)
            {
                GridTileInfo curTile = tilesInfos[i][j];
                curTile.BuildSplines(quadSize, splinesMaterial, splinesWidth, game != null ? game.TileInformations.CachedElements.Values.ToList()[i * columns_count + j].PinsDirections : null);
            }

            yield return null;
        }

        yield return null;

        for (int i = 0; i < rows_count; i++)
        {
            for (int j = 0; j < columns_count; j++)
            {
                GridTileInfo curTile = tilesInfos[i][j];

                if (j != 0)
                {
                    curTile.pin_left = new TilePin();
                    curTile.pin_left.Position = tilesInfos[i][j - 1].pin_right.Position;
                    curTile.pin_left.reversed = tilesInfos[i][j - 1].pin_right.reversed;

                    curTile.pin_left.brother = tilesInfos[i][j - 1].pin_right;
                    curTile.pin_left.connectedWithBrother = false;
                    tilesInfos[i][j - 1].pin_right.brother = curTile.pin_left;
                }
                if (i != 0)
                {
                    curTile.pin_bottom = new TilePin();
                    curTile.pin_bottom.Position = tilesInfos[i - 1][j].pin_top.Position;
                    curTile.pin_bottom.reversed = tilesInfos[i - 1][j].pin_top.reversed;

                    curTile.pin_bottom.brother = tilesInfos[i - 1][j].pin_top;
                    curTile.pin_bottom.connectedWithBrother = false;
                    tilesInfos[i - 1][j].pin_top.brother = curTile.pin_bottom;
                }
            }
        }

        yield return null;

        pinPrefab.transform.localRotation = Quaternion.identity;
        pinPrefab.transform.localScale = Vector3.one;
        pinPrefab.transform.localPosition = Vector3.zero;



        IsBuilded = true;

        if (afterBuildAction != null)
            afterBuildAction();

        yield return null;
    }

    public void Reset(PuzzleSaveLoadInformation game = null, Action afterResetAction = null)
    {
        IsInited = false;
        IsBuilded = false;
        IsTilesBuilded = false;

        if (tilesInfos != null)
        {
            tilesInfos.ForEach(row =>
            {
                row.ForEach(tile =>
                {
                    if (tile.spline_bottom != null)
                        tile.spline_bottom.vectorObject.gameObject.SetActive(false);
                    if (tile.spline_left != null)
                        tile.spline_left.vectorObject.gameObject.SetActive(false);
                    if (tile.spline_right != null)
                        tile.spline_right.vectorObject.gameObject.SetActive(false);
                    if (tile.spline_top != null)
                        tile.spline_top.vectorObject.gameObject.SetActive(false);
                });
            });
        }

        Init(columns_count, rows_count, material, pinPrefab, imgRenderer, splinesMaterial, splinesWidth);

        StartCoroutine(Build(game, afterResetAction));
    }

    public void Reset(int columns, int rows, PuzzleSaveLoadInformation game = null, Action afterResetAction = null)
    {
        columns_count = columns;
        rows_count = rows;

        Reset(game, afterResetAction);
    }

    #endregion



    #region Private methods

    public GridPoint CreatePoint(int i, int j, Vector2 quadSize)
    {
        GridPoint point = new GridPoint();
        point.i = i;
        point.j = j;

        Vector3 pos = point.UpdateDeviation(quadSize, deviationInfo, j != 0 && j != columns_count, i != 0 && i != rows_count);
        point.coords = pos;
        return point;
    }

    #endregion


    #region Grid tiles
    #region Variables

    public List<List<GridTile>> tiles;
    Vector2 size;
    Material material;

    #endregion



    #region Private methods

    Material CreateMaterial()
    {
        GameObject obj = new GameObject("GridTempCam");
        Camera cam = obj.AddComponent<Camera>();

        cam.CopyFrom(CameraController.Instance.Camera);

        RenderTexture rt = new RenderTexture((int)size.x, (int)size.y, 0);
        cam.targetTexture = rt;
        cam.Render();

        RenderTexture.active = rt;

        Vector2 pixelStart = Vector2.zero;
        pixelStart.x = CameraController.Instance.Camera.WorldToViewportPoint(imgRenderer.bounds.min).x;

        Texture2D texture2d = new Texture2D((int)size.x, (int)size.y, TextureFormat.ARGB32, false);
        texture2d.ReadPixels(new Rect(0, 0, (int)size.x, (int)size.y), 0, 0, false);
        texture2d.Apply();

        RenderTexture.active = null;
        cam.targetTexture = null;
        Destroy(rt);

        Material tempMat = Instantiate(material);
        tempMat.mainTexture = texture2d;

        Destroy(cam.gameObject);
        return tempMat;
    }

    #endregion

    public IEnumerator BuildTiles(PuzzleSaveLoadInformation game)
    {
        Material mat = CreateMaterial();

        float rectWidth = 0.25f;
        Vector3 minPos1 = CameraController.Instance.Camera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        minPos1.z = splinesParent.position.z;
        Vector3 maxPos1 = CameraController.Instance.Camera.ViewportToWorldPoint(new Vector3(rectWidth, 1, 0));
        maxPos1.z = splinesParent.position.z;
        Vector3 minPos2 = CameraController.Instance.Camera.ViewportToWorldPoint(new Vector3(1 - rectWidth, 0, 0));
        minPos2.z = splinesParent.position.z;
        Vector3 maxPos2 = CameraController.Instance.Camera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        maxPos2.z = splinesParent.position.z;

        List<int> possibleSortingOrders = new List<int>();
        for (int i = 1; i < tilesInfos.Count * columns_count + 1; i++)
        {
            possibleSortingOrders.Add(i);
        }

        tiles = new List<List<GridTile>>();
        for (int i = 0; i < tilesInfos.Count; i++)
        {
            tiles.Add(new List<GridTile>());
            for (int j = 0; j < tilesInfos[i].Count; j++)
            {
                GridTile curTile = GridTile.Create(this, tilesInfos[i][j], prefab_tile);
                tiles[i].Add(curTile);
                curTile.BuildMesh(mat);

                curTile.ClickableChangedAction = CheckPuzzleCompleted;
                curTile.InitStartPosition();

                int targetSortOrder = possibleSortingOrders[Random.Range(0, possibleSortingOrders.Count)]; // каждый элемент должен иметь уникальный порядок сортировки
                curTile.SortingOrder = targetSortOrder;
                possibleSortingOrders.Remove(curTile.SortingOrder);

                curTile.ClickedDownAction = ChangeGridTileSortingOrder;

                if (j == tilesInfos[i].Count / 2)
                    yield return null;
            }

            yield return null;
        }

        GridTile.InitRadiusToConnect(Mathf.Clamp(quadSize.x / RADIUS_TO_CONNECT_FACTOR, MIN_RADIUS_TO_CONNECT, MAX_RADIUS_TO_CONNECT));

        splinesParent.gameObject.SetActive(false);

        IsTilesBuilded = true;
    }

    bool callingPuzzleCompelted = false;
    private void CheckPuzzleCompleted()
    {
        if (tiles.SelectMany(tilesList => tilesList).Any(tile => tile.FreeToMove == true)) return;

        if (PuzzleCreator.Instance.solvingPuzzle && !callingPuzzleCompelted)
        {
            StartCoroutine(PuzzleCompletedCoroutine());
        }
    }
    private IEnumerator PuzzleCompletedCoroutine()
    {
        callingPuzzleCompelted = true;


        AudioManager.Instance.PlaySound("puzzle_solved", Time.deltaTime);
        GameEventsManager.Instance.CallEvent(GameEventType.PrePuzzleCompleted, null);

        yield return new WaitForSeconds(DELAY_BEFORE_CALL_PUZZLE_COMPLETED_EVENT);


        GameEventsManager.Instance.CallEvent(GameEventType.PuzzleCompleted,
            new Dictionary<string, object>()
            {
                { "tilesCount", tiles.Count * tiles[0].Count },
                { "userPhoto", PuzzleCreator.Instance.PhotoPuzzle },
                { "rotationEnabled", PuzzleCreator.Instance.RotationEnabled }
            }
            );

        callingPuzzleCompelted = false;
    }

    private void ChangeGridTileSortingOrder(GridTile targetTile)
    {
        int targetTile_SortingOrder = targetTile.SortingOrder;

        int maxSortOrder = targetTile_SortingOrder;

        foreach (List<GridTile> tilesList in tiles)
        {
            foreach (GridTile tile in tilesList)
            {
                maxSortOrder = Mathf.Max(maxSortOrder, tile.SortingOrder);
            }
        }

        targetTile.SetSortingOrder(maxSortOrder + 1);

        List<GridTile> tilesCopies = new List<GridTile>();

        foreach (List<GridTile> tilesList in tiles)
        {
            foreach (GridTile tile in tilesList)
            {
                tilesCopies.Add(tile);
            }
        }

        while (tilesCopies.Count != 0)
        {
            GridTile tempTile = tilesCopies[0];

            if (tempTile.SortingOrder >= targetTile_SortingOrder)
            {
                tempTile.SetSortingOrder(tempTile.SortingOrder - 1);

                List<GridTile> chunk = tempTile.GetChunkWithThisTile();

                foreach (GridTile tile in chunk)
                {
                    tilesCopies.Remove(tile);
                }
            }
            else
            {
                tilesCopies.RemoveAt(0);
            }
        }
    }
    #endregion
}

#region Grid deviation info

[Serializable]
public class GridDeviationInfo
{
    [Range(-1.2f, 1.2f)]
    public float distortion_splines;
    [Range(-.5f, .5f)]
    public float distortion_points;

    public Vector2 distorionMult_splines;
    public Vector2 distorionMult_points;
}

#endregion



#region Grid tiles info

[Serializable]
public class GridTileInfoRow
{
    public List<GridTileInfo> tiles = new List<GridTileInfo>();

    public GridTileInfo this[int j]
    {
        get
        {
            return tiles[j];
        }

        set
        {
            tiles[j] = value;
        }
    }
}

#endregion


#region Grid points info

[Serializable]
public class GridPointDeviation
{
    public GridPointDeviationConcrete vertical = new GridPointDeviationConcrete();
    public GridPointDeviationConcrete horizontal = new GridPointDeviationConcrete();
}

[Serializable]
public class GridPoint
{
	// координаты угла
	public Vector3 coords;

	// индексы угла в сетке
	public int i;
    public int j;

    public GridPointDeviation deviation = new GridPointDeviation();

    // линии
    public VectorLine spline_left;
    public VectorLine spline_top;
    public VectorLine spline_right;
    public VectorLine spline_bottom;

    private bool useVerticalDev = false;
    private bool useHorizontalDev = false;

    public Vector3 UpdateDeviation(Vector3 quadSize, GridDeviationInfo devInfo)
    {
        return UpdateDeviation(quadSize, devInfo, useVerticalDev, useHorizontalDev);
    }

    public Vector3 UpdateDeviation(Vector3 quadSize, GridDeviationInfo devInfo, bool useVertical, bool useHorizontal)
    {
        float min1 = 0.5f;
        float max1 = 1f;

        useVerticalDev = useVertical;
        useHorizontalDev = useHorizontal;

        // тут j объекта в grid'е соответствует x'у нашего тайла (то как его x и y задаем мы, не настоящий x и y относительно pos пазла и экрана)
        Vector3 pos = Vector3.zero;
        pos.x = j * quadSize.x;
        pos.y = i * quadSize.y;

        #region Splines

        Vector3 d_in;
        d_in = new Vector3();
        d_in.x = quadSize.x * devInfo.distortion_splines * devInfo.distorionMult_splines.x * UnityEngine.Random.Range(min1, max1);
        d_in.y = -quadSize.y * devInfo.distortion_splines * devInfo.distorionMult_splines.y * UnityEngine.Random.Range(min1, max1);

        #endregion



        #region Points

        Vector3 d_point;
        d_point = new Vector3();
        d_point.x = quadSize.x * devInfo.distortion_points * devInfo.distorionMult_points.x * UnityEngine.Random.Range(min1, max1);
        d_point.y = quadSize.y * devInfo.distortion_points * devInfo.distorionMult_points.y * UnityEngine.Random.Range(min1, max1);

        // for i- rows, j - columns
        deviation = new GridPointDeviation();

        if (useVertical)
        {
            deviation.vertical.d_in.x = d_in.x * (i % 2 == 0 ? 1 : -1);
            deviation.vertical.d_out.x = -d_in.x * (i % 2 == 0 ? 1 : -1);
            pos.x += d_point.x * -(i % 2 == 0 ? 1 : -1);
        }

        if (useHorizontal)
        {
            deviation.horizontal.d_in.y = d_in.y * (j % 2 == 0 ? 1 : -1);
            deviation.horizontal.d_out.y = -d_in.y * (j % 2 == 0 ? 1 : -1);
            pos.y += d_point.y * (j % 2 == 0 ? 1 : -1);
        }

        #endregion

        return pos;
    }
}

#endregion
