/*
 * Turns a texture into a square jigsaw puzzle and runs a solving session. The picture is shown on
 * a quad sized to the texture, and a Grid cuts it into tilesCount by tilesCount tiles. The tiles
 * are then scattered into storage strips left and right of the picture, or put back where a saved
 * game left them. The usual path is CreatePuzzle or LoadSavedPuzzle, then ApplyTilesCount, which
 * runs InitCoroutine (image, grid setup, grid build), then StartSolvePuzzle, which builds the
 * tiles and starts ReplaceTilesCoroutine. Tile moves are coroutines counted in movingTiles, and
 * ApplyTilesCount and StartSolvePuzzle stop all coroutines and reset that count together. Progress
 * is saved on tile events from a settings snapshot taken once a puzzle has started.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Single scene-wide instance. Game events, UI windows, the catalog and the save manager reach it
/// through their own singletons, and it reaches them the same way.
/// </summary>
public class PuzzleCreator : IWSingletonMonoBehaviour<PuzzleCreator>
{
    public const int MIN_TILES_COUNT = 2;
    /// <summary>
    /// Upper end of the tile range used by ApplyTilesCount to scale spline point density: counts 2
    /// to 20 map onto 0 to 1.
    /// </summary>
    public const int MAX_TILES_COUNT = 20;
    public const int MAX_NO_VIP_TILES_COUNT = 8;

    public const float MIN_DISTORTION = 0f;
    public const float MAX_DISTORTION = 1f;
    public const float DEFAULT_DISTORTION = 0f;

    /// <summary>
    /// Spline width per tiles-per-side, from 2.9 at 2 tiles down to 1.5 from 17 tiles up. InitGrid
    /// indexes it with tilesCount, so a count outside 2..20 throws KeyNotFoundException there.
    /// </summary>
    private Dictionary<int, float> splineWidthBasedOnTilesCount = new Dictionary<int, float>()
    {
        { 2, 2.9f },
        { 3, 2.8f },
        { 4, 2.7f },
        { 5, 2.6f },
        { 6, 2.5f },
        { 7, 2.5f },
        { 8, 2.4f },
        { 9, 2.3f },
        { 10, 2.2f },
        { 11, 2.1f },
        { 12, 2f },
        { 13, 1.9f },
        { 14, 1.8f },
        { 15, 1.7f },
        { 16, 1.6f },
        { 17, 1.5f },
        { 18, 1.5f },
        { 19, 1.5f },
        { 20, 1.5f },
    };

    /// <summary>
    /// SetDistortion multiplies a 0..1 factor by these. For example, 0.5 gives spline distortion
    /// 0.5 and point distortion 0.1; GetDistortion divides the point value by 0.2 to get the factor
    /// back.
    /// </summary>
    private const float GRID_DEFAULT_DISTORTION_SPLINES = 1f;
    private const float GRID_DEFAULT_DISTORTION_POINTS = .2f;

    public const int DEFAULT_TILES_COUNT = 3;
    /// <summary>
    /// World units per second: each frame a tile moves at most this times Time.deltaTime toward its
    /// storage point.
    /// </summary>
    private const float TILES_MOVE_SPEED = 1000.0f;
    /// <summary>
    /// Pause before a new puzzle's tiles fly to storage, so the assembled picture is visible first.
    /// </summary>
    private const float TILES_MOVE_DELAY = 1.5f;
    /// <summary>
    /// Per-retry shrink of the spacing between storage points when a strip is too small for its
    /// share of tiles.
    /// </summary>
    private const float TILES_DEVIDE_FACTOR = .95f;

    [HideInInspector]
    public int tilesCount = 6;
    public Texture2D texture;
    public Material splinesMaterial;
    public List<TilePinPrefab> prefabs_pins;
    [HideInInspector]
    public GameObject image;
    public GameObject puzzleBlocker;
    public Grid grid;
    public GameObject localeSpinner;

    [SerializeField]
    private string currentPackId;
    [SerializeField]
    private string currentPuzzleId;

    /// <summary>
    /// Snapshot of the settings the running puzzle was started with, taken at the end of
    /// StartSolvePuzzleCoroutine. Saves write these rather than the live fields, and CreatePuzzle
    /// reads the tile count and rotation back from them.
    /// </summary>
    private bool currentRotationEnabled;
    private int currentSelectedPinPrefabIndex;
    private int currentTilesCount;
    private float currentDistortionFactor;

    private int selectedPinPrefabIndex = 0;

    private bool rotationEnabled;

    /// <summary>
    /// Offset added to the start corners of both storage strips, but not to their far corners.
    /// </summary>
    Vector3 border = new Vector3(85f, 85f);
    /// <summary>
    /// Number of MoveTileToStorage coroutines that have not yet arrived; zero means every scattered
    /// tile is in place. It must be reset wherever coroutines are stopped, because a stopped move
    /// never decrements it.
    /// </summary>
    int movingTiles = 0;
    /// <summary>
    /// Kept so the next tutorial start can unsubscribe the previous handler before adding a new
    /// one.
    /// </summary>
    Action<Dictionary<string, object>> tutorialCompletedAction;
    PuzzleSaveLoadInformation curPuzzleSaveLoadInformation;
    private bool onlineGame;

    /// <summary>
    /// Time of the last save or removal; an event-driven save asking at exactly the same
    /// DateTime.Now value is skipped.
    /// </summary>
    private DateTime? lastSaveLoadDate;

    private bool photoPuzzle;

    public bool solvingPuzzle;

    /// <summary>
    /// Scratch vector reused when restoring saved tile positions.
    /// </summary>
    private Vector3 tempVector3;

    public int SelectedPinPrefabIndex
    {
        get { return selectedPinPrefabIndex; }
        // Wraps the index into the prefab list: with 3 prefabs, setting 5 stores 2. An empty list
        // makes the modulo throw DivideByZeroException.
        set { selectedPinPrefabIndex = value % prefabs_pins.Count; }
    }

    public bool RotationEnabled
    {
        get { return rotationEnabled; }
        set { rotationEnabled = value; }
    }

    public string CurrentPackId
    {
        get { return currentPackId; }
        set { currentPackId = value; }
    }

    public string CurrentPuzzleId
    {
        get { return currentPuzzleId; }
        set { currentPuzzleId = value; }
    }

    public bool OnlineGame
    {
        get { return onlineGame; }
        set { onlineGame = value; }
    }

    public bool PhotoPuzzle
    {
        get { return photoPuzzle; }
        set { photoPuzzle = value; }
    }

    /// <summary>
    /// Registers handlers that keep the saved game in step with play. On TilesConnected it runs an
    /// event-driven save. On PuzzleCompleted it runs a forced save, which removes the saved game
    /// because the puzzle is done, marks solving as over, and drops bonuses offline.
    /// </summary>
    void Awake()
    {
        base.Awake();
        GameEventsManager.Instance.AddActionToEvent(GameEventType.TilesConnected, (parameters) => InitSaveLoadInformation(true));
        GameEventsManager.Instance.AddActionToEvent(GameEventType.PuzzleCompleted, (parameters) =>
        {
            InitSaveLoadInformation(false);
            solvingPuzzle = false;
            if(!onlineGame)
            {
                BonusesManager.Instance.DeactivateAllBonuses();
            }
        });
    }

    /// <summary>
    /// Saves again whenever a tile is fixed, through the same time-gated path as TilesConnected.
    /// </summary>
    void Start()
    {
        GameEventsManager.Instance.AddActionToEvent(GameEventType.TileFixed, (parameters) => InitSaveLoadInformation(true));
    }

    private void Init(Action act = null, PuzzleSaveLoadInformation game = null)
    {
        StartCoroutine(InitCoroutine(act, game));
    }

    /// <summary>
    /// The order matters: InitGrid reads the image's renderer and position, so the image comes
    /// first, and the grid is built only after Init has configured it. One frame passes between
    /// steps, and act runs once the build coroutine has finished.
    /// </summary>
    private IEnumerator InitCoroutine(Action act, PuzzleSaveLoadInformation game)
    {
        CreateImage();
        yield return null;

        InitGrid();
        yield return null;

        yield return StartCoroutine(BuildGrid(game));
        yield return null;

        if (act != null)
            act();
    }

    /// <summary>
    /// Sets the orthographic size to half the texture width, so the camera's view height in world
    /// units equals the texture width in pixels. It then scales a quad, created once and reused, to
    /// the texture's pixel size and centres it in the viewport at z 10. With no texture it logs and
    /// returns without touching the camera.
    /// </summary>
    private void CreateImage()
    {
        if (texture == null)
        {
            Debug.LogError("image == null");
            return;
        }

        Vector2 imageSize = new Vector2(texture.width, texture.height);

        CameraController.Instance.Camera.orthographicSize = imageSize.x / 2f;
        CameraController.Instance.Camera.Render();

        if (image == null)
            image = GameObject.CreatePrimitive(PrimitiveType.Quad);

        image.GetComponent<Renderer>().material.shader = Shader.Find("Unlit/Texture");
        image.gameObject.SetActive(true);
        image.GetComponent<Renderer>().material.mainTexture = texture;

        image.transform.localScale = new Vector3(imageSize.x, imageSize.y, 1);
        Vector3 imagePos = CameraController.Instance.Camera.ViewportToWorldPoint(Vector3.one / 2f);
        imagePos.z = 10f;
        image.transform.position = imagePos;
    }

    /// <summary>
    /// True when no tile in the grid is still free to move; an empty grid also yields true, since
    /// Any finds nothing.
    /// </summary>
    public bool PuzzleIsCompleted()
    {
        return !grid.tiles.SelectMany(tilesList => tilesList).Any(tile => tile.FreeToMove);
    }

    private void InitGrid()
    {
        // Rows and columns both use tilesCount, and the pin prefab and spline width are chosen
        // from the current settings at this moment.
        grid.Init(tilesCount, tilesCount, image.GetComponent<Renderer>().sharedMaterial, prefabs_pins[SelectedPinPrefabIndex], image.GetComponent<Renderer>(), splinesMaterial, splineWidthBasedOnTilesCount[tilesCount]);
        // The grid shares the image's centre, so tiles line up with the picture they were cut
        // from.
        grid.transform.position = image.transform.position;
    }

    private IEnumerator BuildGrid(PuzzleSaveLoadInformation game)
    {
        yield return StartCoroutine(grid.Build(game));
    }

    /// <summary>
    /// Entry point for beginning to solve, either a new layout when game is null or a saved one. It
    /// resets bonuses and solving state before handing off to the coroutine.
    /// </summary>
    public void StartSolvePuzzle(PuzzleSaveLoadInformation game = null, Action afterStartAction = null, bool needToInit = true, bool isTutorial = false, bool photoPuzzle = false, bool inBackground = false)
    {
        BonusesManager.Instance.DeactivateAllBonuses();
        PhotoPuzzle = photoPuzzle;
        solvingPuzzle = false;
        // Stopping all coroutines cancels any init, move or earlier start still running before the
        // new puzzle begins; the stopped moves are no longer in flight.
        StopAllCoroutines();
        // Moves stopped above never decrement the counter, so it is cleared here to let the new
        // session's scatter reach zero.
        movingTiles = 0;
        StartCoroutine(StartSolvePuzzleCoroutine(game, afterStartAction, needToInit, isTutorial, inBackground));
    }

    /// <summary>
    /// Hides menus, shows the loading window unless running in the background, and sets up the
    /// offline gameplay window. It then initialises if asked, builds the tiles, hides the whole
    /// picture and zooms out. Finally it starts the scatter or restore, snapshots the settings for
    /// saving, runs afterStartAction and hides the loading window.
    /// </summary>
    private IEnumerator StartSolvePuzzleCoroutine(PuzzleSaveLoadInformation game, Action afterStartAction, bool needToInit, bool isTutorial, bool inBackground = false)
    {
        UIManager.Instance.HideWindow(WindowType.MainWindow);
        UIManager.Instance.HideWindow(WindowType.PuzzleCompletedPanel);

        if (!inBackground)
        {
            UIManager.Instance.HideWindow(WindowType.BackPanel);
            UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        }

        if (!onlineGame)
        {
            if (isTutorial)
            {
                // The handler of an earlier tutorial start is replaced, so it runs once per
                // completion; its OnlineGame check is evaluated when the puzzle completes.
                GameEventsManager.Instance.RemoveActionFromEvent(GameEventType.PuzzleCompleted, tutorialCompletedAction);
                tutorialCompletedAction = (parameters) =>
                {
                    if (!OnlineGame)
                        UIManager.Instance.ShowWindow(WindowType.SingleplayGameplayWindow, new Dictionary<string, object> { { "showRightButton", true } });
                };
                GameEventsManager.Instance.AddActionToEvent(GameEventType.PuzzleCompleted, tutorialCompletedAction);
            }
            else
            {
                // Analytics for offline, non-tutorial starts, using the ids currently selected in
                // the choose windows.
                AndroidGoogleAnalytics.instance.SendEvent("Puzzles started", UIChoosePackWindow.CurrentPackId, UIChoosePuzzleWindow.CurrentPuzzleId);
                // The gameplay window gets the bonus-tutorial completion flag under the key
                // "tutorialShow".
                UIManager.Instance.ShowWindow(WindowType.SingleplayGameplayWindow, new Dictionary<string, object> { { "tutorialShow", UserData.Instance.SingleplayBonusTutorialCompleted } , { "showRightButton", true } });
            }
        }

        if (needToInit)
        {
            // Init reports completion only through its callback, so a local flag is polled once
            // per frame until it flips.
            bool initing = true;
            Init(() =>
            {
                initing = false;
            }, game);
            
            while (initing)
                yield return null;
        }

        // Tiles are built only after the grid exists; game lets the grid restore saved tile data.
        yield return StartCoroutine(grid.BuildTiles(game));

        // The full picture is hidden once the cut tiles are showing in its place.
        image.gameObject.SetActive(false);
        yield return null;

        solvingPuzzle = true;

        // Zooms out by 1.3 to leave room for the storage strips at the sides.
        CameraController.Instance.Camera.orthographicSize *= 1.3f;
        UIManager.Instance.PuzzleBackgroundSetActive(true);
        // The ids are taken from the choose windows' static selection, which CreatePuzzle and
        // LoadSavedPuzzle set before starting.
        CurrentPackId = UIChoosePackWindow.CurrentPackId;
        CurrentPuzzleId = UIChoosePuzzleWindow.CurrentPuzzleId;
        // Not awaited: for a new game the scatter runs on after this coroutine ends, and the first
        // save happens once every tile has arrived.
        StartCoroutine(ReplaceTilesCoroutine(game, () =>
        {
            InitSaveLoadInformation();
        }));

        yield return null;

        currentSelectedPinPrefabIndex = selectedPinPrefabIndex;
        currentRotationEnabled = RotationEnabled;
        currentTilesCount = tilesCount;
        // Recovers the 0..1 distortion factor from the spline value; with the default of 1 the
        // factor is the spline distortion itself.
        currentDistortionFactor = grid.deviationInfo.distortion_splines / GRID_DEFAULT_DISTORTION_SPLINES;

        yield return null;

        if (afterStartAction != null)
            afterStartAction();

        UIManager.Instance.HideWindow(WindowType.LoadingWindow);
    }

    /// <summary>
    /// For a new game it waits TILES_MOVE_DELAY, scatters every tile and plays the start sound. For
    /// a saved game it places each tile at its saved position and rotation at once, keeping the
    /// tile's own z.
    /// </summary>
    private IEnumerator ReplaceTilesCoroutine(PuzzleSaveLoadInformation game = null, Action afterReplaceAction = null)
    {
        if (game == null)
        {
            yield return new WaitForSeconds(TILES_MOVE_DELAY);

            ReplaceTiles(afterReplaceAction);

            AudioManager.Instance.PlaySound("puzzle_started");
        }
        else
        {
            for (int i = 0; i < tilesCount; i++)
            {
                for (int j = 0; j < tilesCount; j++)
                {
                    GridTile curTile = grid.tiles[i][j];
                    // Saved tiles are read by flat index i * tilesCount + j, the same row-by-row
                    // order InitSaveLoadInformation writes them in. For example, with 4 tiles per
                    // side, row 1 column 2 reads entry 6.
                    tempVector3 = game.TileInformations.CachedElements.Values.ToList()[i * tilesCount + j].Position;
                    tempVector3.z = curTile.transform.position.z;
                    curTile.transform.position = tempVector3;
                    curTile.transform.rotation = game.TileInformations.CachedElements.Values.ToList()[i * tilesCount + j].Rotation;
                    curTile.Unfix();
                }
            }

            // A second pass updates each tile only after all are placed, so connection checks see
            // final neighbours. Events are suppressed so restoring does not trigger saves or
            // clickability changes.
            for (int i = 0; i < tilesCount; i++)
            {
                for (int j = 0; j < tilesCount; j++)
                {
                    GridTile curTile = grid.tiles[i][j];
                    curTile.UpdateTile(callTilesConnectedAction: false, callClickableChangedAction: false);
                }
            }

            yield break;
        }
    }


    /// <summary>
    /// Sends one free tile from each loose chunk back to storage, without the random rotation.
    /// Colliders stay off on the moved tiles until the move counter is back at zero.
    /// </summary>
    public IEnumerator ArrangeTilesCoroutine()
    {
        List<Vector3> possiblePointsAtLeftStorage;
        List<Vector3> possiblePointsAtRightStorage;
        GetPossibleStoragePoints(out possiblePointsAtLeftStorage, out possiblePointsAtRightStorage);

        // collecting list with tiles should be moved away
        List <GridTile> tilesShoudBeMoved = new List<GridTile>();
        foreach (var tileList in grid.tiles)
        {
            foreach (var tile in tileList)
            {
                if (tile.FreeToMove)
                {
                    // A free tile is added only if no tile of its chunk is already listed, so each
                    // chunk gets at most one entry.
                    List<GridTile> chunk = tile.GetChunkWithThisTile();
                    bool someOfTilesInChunkAlreadyInList = false;
                    foreach (var chunkTile in chunk)
                    {
                        if (tilesShoudBeMoved.Contains(chunkTile))
                        {
                            someOfTilesInChunkAlreadyInList = true;
                            break;
                        }
                    }
                    
                    if (!someOfTilesInChunkAlreadyInList)
                    {
                        tilesShoudBeMoved.Add(tile);
                    }
                }
            }
        }

        // moving tiles
        foreach (var tile in tilesShoudBeMoved)
        {
            tile.DisableColliders();
            StartCoroutine(
                MoveTileToStorage(tile, getTargetStoragePos(possiblePointsAtLeftStorage, possiblePointsAtRightStorage), false));
        }

        // wait till all tiles are on their places
        while (movingTiles != 0)
            yield return null;

        // Re-enables colliders only after every move has finished, since MoveTileToStorage skips
        // this when rotation follows.
        foreach (var tile in tilesShoudBeMoved)
        {
            tile.EnableColliders();
        }
    }

    /// <summary>
    /// Builds candidate storage points in world space at the tiles' depth. The left strip runs from
    /// the bottom-left screen corner to the picture's left edge, and the right strip from just past
    /// the picture's right edge to the top-right corner.
    /// </summary>
    void GetPossibleStoragePoints(out List<Vector3> possiblePointsAtLeftStorage, out List<Vector3> possiblePointsAtRightStorage)
    {
        possiblePointsAtLeftStorage = new List<Vector3>();
        possiblePointsAtRightStorage = new List<Vector3>();

        // Divides out the 1.3 zoom so tile sizes match the tiles on screen: tile size is this
        // scaled picture divided by tilesCount.
        Vector3 imgScale = image.transform.localScale / 1.3f;
        Vector3 tileSize = imgScale / tilesCount;
        Vector3 tileHalfSize = tileSize / 2f;

        // The z passed is the distance from camera to tile plane, so the screen corner maps onto
        // the plane the tiles lie in.
        Vector3 screenMinPos = CameraController.Instance.Camera.ScreenToWorldPoint(new Vector3(0f, 0f, grid.tiles[0][0].transform.position.z - CameraController.Instance.Camera.transform.position.z));
        Vector3 minPos = screenMinPos + tileHalfSize;

        Vector3 maxPos = CameraController.Instance.Camera.ScreenToWorldPoint(new Vector3(CameraController.Instance.Camera.pixelWidth, CameraController.Instance.Camera.pixelHeight, grid.tiles[0][0].transform.position.z - CameraController.Instance.Camera.transform.position.z));
        // Each side strip is half of what the picture leaves of the screen width. For example,
        // 1000 units of screen and a 600-unit picture give 200 units per side.
        float leftStoragePartWidth = ((maxPos.x - screenMinPos.x - imgScale.x) / 2f);
        Vector3 secondPointAtLeftStorage = new Vector3(screenMinPos.x + leftStoragePartWidth - tileHalfSize.x, maxPos.y, screenMinPos.z);
        Vector3 firstPointAtRightStorage = new Vector3(maxPos.x - leftStoragePartWidth + tileHalfSize.x * 2, screenMinPos.y + tileHalfSize.y, screenMinPos.z);

        Vector3 secondPointAtRightStorage = maxPos;

        minPos += border;
        firstPointAtRightStorage += border;

        // Each strip must hold tilesCount times ceil(tilesCount / 2) points. For example, 5 tiles
        // per side give 5 * 3 = 15 per strip, 30 in all, covering the 25 tiles even if every tile
        // lands on one side.
        possiblePointsAtLeftStorage = GetPointsForTileStorage(tileSize, minPos, secondPointAtLeftStorage, tilesCount * (tilesCount / 2 + tilesCount % 2));
        possiblePointsAtRightStorage = GetPointsForTileStorage(tileSize, firstPointAtRightStorage, secondPointAtRightStorage, tilesCount * (tilesCount / 2 + tilesCount % 2));
    }

    /// <summary>
    /// Gives every tile a distinct random storage point and starts its move with rotation allowed.
    /// Each move gets the same callback, which only the move that brings the counter to zero runs.
    /// </summary>
    private void ReplaceTiles(Action afterReplaceAction = null)
    {
        List<Vector3> possiblePointsAtLeftStorage;
        List<Vector3> possiblePointsAtRightStorage;
        GetPossibleStoragePoints(out possiblePointsAtLeftStorage, out possiblePointsAtRightStorage);

        for (int i = 0; i < tilesCount; i++)
            for (int j = 0; j < tilesCount; j++)
            {
                Action targetAction = afterReplaceAction;
                StartCoroutine(MoveTileToStorage(grid.tiles[i][j],
                    getTargetStoragePos(possiblePointsAtLeftStorage, possiblePointsAtRightStorage), true,
                    targetAction));
            }
    }

    /// <summary>
    /// Picks a side, then a random point on it, and removes that point so no two tiles share it.
    /// Side choice: if one side is empty the other is used; if the sides differ by more than
    /// tilesCount points the fuller one is used; otherwise it is a coin flip. For example, left 15,
    /// right 8 and 5 tiles per side give a difference of 7, so the point is taken from the left.
    /// Both lists empty makes the indexing throw.
    /// </summary>
    Vector3 getTargetStoragePos(List<Vector3> possiblePointsAtLeftStorage, List<Vector3> possiblePointsAtRightStorage)
    {
        bool isLeftStorage;
        if (possiblePointsAtRightStorage.Count == 0)
            isLeftStorage = true;
        else if (possiblePointsAtLeftStorage.Count == 0)
            isLeftStorage = false;
        else if (Mathf.Abs(possiblePointsAtLeftStorage.Count - possiblePointsAtRightStorage.Count) > tilesCount)
            isLeftStorage = possiblePointsAtLeftStorage.Count > possiblePointsAtRightStorage.Count;
        else
            isLeftStorage = (UnityEngine.Random.Range(0, 2) == 0);

        Vector3 pos;
        if (isLeftStorage)
        {
            pos = possiblePointsAtLeftStorage[UnityEngine.Random.Range(0, possiblePointsAtLeftStorage.Count)];
            possiblePointsAtLeftStorage.Remove(pos);
        }
        else
        {
            pos = possiblePointsAtRightStorage[UnityEngine.Random.Range(0, possiblePointsAtRightStorage.Count)];
            possiblePointsAtRightStorage.Remove(pos);
        }

        return pos;
    }

    /// <summary>
    /// Lays out a grid of points from the first corner toward the second, spaced one tile apart. If
    /// it holds fewer than minNeedPointsAmount, the spacing shrinks by 5% and the layout is
    /// retried. For example, a 300 by 400 strip with 100-unit tiles gives 3 x 4 = 12 points, short
    /// of 15. After five shrinks (factor about 0.774) it gives 3 x 5 = 15.
    /// </summary>
    List<Vector3> GetPointsForTileStorage(Vector3 tileSize, Vector3 firstPointStorage, Vector3 secondPointStorage, int minNeedPointsAmount)
    {
        List<Vector3> possiblePoints = new List<Vector3>();
        float devideFactor = 1f;
        while (true)
        {
            possiblePoints.Clear();

            // Column and row counts are floored and kept at least 1 each.
            int xStorageAmount = Mathf.Max((int)((secondPointStorage.x - firstPointStorage.x) / (tileSize.x * devideFactor)), 1);
            int yStorageAmount = Mathf.Max((int)((secondPointStorage.y - firstPointStorage.y) / (tileSize.y * devideFactor)), 1);

            if (xStorageAmount * yStorageAmount < minNeedPointsAmount)
            {
                devideFactor *= TILES_DEVIDE_FACTOR;
                continue;
            }

            for (int i = 0; i < xStorageAmount; i++)
                for (int j = 0; j < yStorageAmount; j++)
                    possiblePoints.Add(firstPointStorage + new Vector3(i * (tileSize.x * devideFactor), j * (tileSize.y * devideFactor)));

            break;
        }
        return possiblePoints;
    }

    /// <summary>
    /// Moves one tile a bounded step per frame until it is within 0.5 units of the target, then
    /// unfixes it and decrements the counter. When the last tile of a rotating scatter arrives with
    /// rotation on, all tiles are rotated; otherwise this tile's colliders come back on.
    /// </summary>
    private IEnumerator MoveTileToStorage(GridTile tile, Vector3 targetPosition, bool rotating = true, Action afterAllTilesPlacedAction = null)
    {
        tile.DisableColliders();
        // StartCoroutine runs the body up to its first yield at once, so the callers' loops raise
        // the counter for each tile before any tile that has to travel can finish.
        movingTiles++;
        while (Vector3.Distance(tile.transform.position, targetPosition) > .5f)
        {
            Vector3 curPos = tile.transform.position;
            tile.Move(Vector3.MoveTowards(tile.transform.position, targetPosition, TILES_MOVE_SPEED * Time.deltaTime) - tile.transform.position);
            yield return null;

            // Stops if a frame's move left the tile exactly where it was, so a tile that cannot
            // reach the target does not loop forever.
            if (tile.transform.position.Equals(curPos))
                break;
        }

        tile.Unfix();
        movingTiles--;

        if (rotating && movingTiles == 0 && RotationEnabled)
            rotateTiles();
        else
            tile.EnableColliders();

        if (movingTiles == 0 && afterAllTilesPlacedAction != null)
        {
            // The final callback waits for any tile rotation in progress to end, so the save after
            // scattering records settled rotations.
            while (GridTile.rotatedNow)
                yield return null;
            afterAllTilesPlacedAction();
        }
    }

    /// <summary>
    /// Saves the offline game's current state, or removes the saved game when the puzzle is
    /// complete. Event-driven calls are dropped when they come at exactly the same DateTime.Now
    /// value as the previous save; forced calls, such as the one on completion, always pass that
    /// check.
    /// </summary>
    public void InitSaveLoadInformation(bool calledByEvent = false)
    {
        if (OnlineGame)
            return;

        if(grid == null || grid.tiles == null || grid.tiles.Count == 0)
            return;

        if (calledByEvent)
        {
            if (lastSaveLoadDate.HasValue && lastSaveLoadDate.Equals(DateTime.Now))
                return;
        }

        lastSaveLoadDate = DateTime.Now;

        if (PuzzleIsCompleted())
        {
            PuzzleSaveLoadManager.Instance.RemoveGame(CurrentPackId, CurrentPuzzleId);
            return;
        }

        // A new record is built on each save from the settings snapshot, the progress and every
        // tile's transform.
        curPuzzleSaveLoadInformation = new PuzzleSaveLoadInformation();
        curPuzzleSaveLoadInformation.TargetPackageId = CurrentPackId;
        curPuzzleSaveLoadInformation.TargetPuzzleId = CurrentPuzzleId;
        curPuzzleSaveLoadInformation.RotationEnabled = currentRotationEnabled;
        curPuzzleSaveLoadInformation.PinIndex = currentSelectedPinPrefabIndex;
        curPuzzleSaveLoadInformation.TilesCount = currentTilesCount;
        curPuzzleSaveLoadInformation.DistortionFactor = currentDistortionFactor;
        curPuzzleSaveLoadInformation.ProgressPercents = GetCurrentProgress();

        curPuzzleSaveLoadInformation.TileInformations.CachedElements.Clear();
        // save tiles positions
        int index = 0;
        foreach(var tileList in grid.tiles)
            foreach(var tile in tileList)
            {
                TileSaveLoadInformation newTileInformation = new TileSaveLoadInformation();
                newTileInformation.Position = tile.transform.position;
                newTileInformation.Rotation = tile.transform.rotation;
                // Pin convexity is stored in the order left, top, right, bottom.
                newTileInformation.PinsDirections = new List<bool> { tile.LeftPinIsConvex(), tile.TopPinIsConvex(), tile.RightPinIsConvex(), tile.BottomPinIsConvex() };
                // Keys are "0", "1", ... in row-by-row order, matching the flat index
                // ReplaceTilesCoroutine reads back.
                curPuzzleSaveLoadInformation.TileInformations.CachedElements.Add(index.ToString(), newTileInformation);
                index++;
            }

        curPuzzleSaveLoadInformation.Photo = PhotoPuzzle;
        PuzzleSaveLoadManager.Instance.SaveGame(curPuzzleSaveLoadInformation);
    }

    /// <summary>
    /// Share of existing pins connected to their counterpart, as a truncated percent; null pin
    /// slots, as on border edges, are not counted. For example, 37 of 48 pins gives 77.08, stored
    /// as 77.
    /// </summary>
    private int GetCurrentProgress()
    {
        int pinsCount = 0;
        int connectedPinsCount = 0;
        foreach (var tileList in grid.tiles)
            foreach (var tile in tileList)
                foreach (var pin in tile.Pins)
                {
                    if (pin == null)
                        continue;
                    pinsCount++;
                    if (pin.connectedWithBrother)
                        connectedPinsCount++;
                }
        return (int)((float)connectedPinsCount / (float)pinsCount * 100f);
    }

    void rotateTiles()
    {
        foreach (var list in grid.tiles)
            foreach (var tile in list)
            {
                // Random.Range with ints excludes the upper bound, so the angle is 90, 180, 270 or
                // 360, and 360 leaves the orientation unchanged.
                int angles = UnityEngine.Random.Range(1, 5) * 90;
                tile.RotateAround(angles);
            }
    }

    /// <summary>
    /// Resets the session for a new tile count: it stops running coroutines, shows the local
    /// spinner, stores the count and derives spline smoothness. It then reinitialises image and
    /// grid, and once that is done it shows the picture, hides the spinner and runs the callback.
    /// </summary>
    public void ApplyTilesCount(int tilesCount = 3, Action afterApplyAction = null, bool onlGame = false)
    {
        UIManager.Instance.PuzzleBackgroundSetActive(false);
        OnlineGame = onlGame;
        StopAllCoroutines();
        movingTiles = 0;

        LocalLoadingWindowGameObjectSetActive(true);
        // Maps 2..20 tiles onto 0..1. PointsPerSegment moves from the game value at 2 tiles to the
        // preview value at 20; for example, 11 tiles give the rounded midpoint of the two.
        float devideFactor = (float)(tilesCount - 2) / (float)(MAX_TILES_COUNT - 2);
        this.tilesCount = tilesCount;
        Grid.PointsPerSegment = Mathf.RoundToInt(Grid.PointsPerSegment_preview + (1f - devideFactor) * (Grid.PointsPerSegment_game - Grid.PointsPerSegment_preview));

        Init(() =>
        {
            image.gameObject.SetActive(true);
            LocalLoadingWindowGameObjectSetActive(false);
            if (afterApplyAction != null)
                afterApplyAction();
        });
    }

    /// <summary>
    /// Scales a 0..1 factor into both grid distortion values; it takes effect the next time the
    /// grid is built.
    /// </summary>
    public void SetDistortion(float val)
    {
        grid.deviationInfo.distortion_points = val * GRID_DEFAULT_DISTORTION_POINTS;
        grid.deviationInfo.distortion_splines = val * GRID_DEFAULT_DISTORTION_SPLINES;
    }

    public float GetDistortion()
    {
        // Reads the factor back from the point distortion only.
        return grid.deviationInfo.distortion_points / GRID_DEFAULT_DISTORTION_POINTS;
    }

    /// <summary>
    /// Asks the save manager for a game, passing -1, and hands the result on; a null result sends
    /// the player back to the main window.
    /// </summary>
    public void LoadSavedPuzzle(bool inBackground = false)
    {
        PuzzleSaveLoadInformation game = PuzzleSaveLoadManager.Instance.GetGameForLoading(-1);
        LoadSavedPuzzle(game, inBackground);
    }

    /// <summary>
    /// Routes the current selection to the saved puzzle and fetches its full picture: directly for
    /// photo puzzles, otherwise through the catalog's pack and image callbacks. Solving then starts
    /// from StartSolvingLoadedPuzzle.
    /// </summary>
    public void LoadSavedPuzzle(PuzzleSaveLoadInformation game, bool inBackground = false)
    {
        if (game == null)
        {
            UIManager.Instance.PuzzleBackgroundSetActive(false);
            UIManager.Instance.ShowWindow(WindowType.MainWindow);
            return;
        }

        // StartSolvePuzzleCoroutine copies these static selections into CurrentPackId and
        // CurrentPuzzleId, so they must be set before solving starts.
        UIChoosePackWindow.CurrentPackId = game.TargetPackageId;
        UIChoosePuzzleWindow.CurrentPuzzleId = game.TargetPuzzleId;

        if (game.Photo)
        {
            StartSolvingLoadedPuzzle(Catalog.Instance.GetPhotoPuzzleTexture(game.TargetPackageId, game.TargetPuzzleId), game, inBackground);
        }
        else
        {

            Catalog.Instance.GetImagesPacksCatalog((imagesPacksCatalog) =>
            {
                imagesPacksCatalog.GetPackById(game.TargetPackageId, (pack) =>
                {
                    ImageInfo imgInfo = pack == null ? null : pack.images.CachedElements.Values.FirstOrDefault(x => x.id.Equals(game.TargetPuzzleId));
                    // A picture no longer in the catalog can't be loaded: as with no saved game.
                    if (imgInfo == null)
                    {
                        UIManager.Instance.HideWindow(WindowType.LoadingWindow);
                        LoadSavedPuzzle(null, inBackground);
                        return;
                    }
                    imgInfo.GetFullImage((fullImg) =>
                    {
                        StartSolvingLoadedPuzzle(fullImg, game, inBackground);
                    });
                });
            });
        }
    }

    /// <summary>
    /// Distortion is set before ApplyTilesCount so the grid is built with the saved values.
    /// Rotation and pin index are applied in the callback before StartSolvePuzzle initialises again
    /// with them. A loaded game that is already complete goes straight to the completed and
    /// main-menu panels.
    /// </summary>
    private void StartSolvingLoadedPuzzle(Texture2D fullImg, PuzzleSaveLoadInformation game, bool inBackground)
    {
        UIManager.Instance.PuzzleBackgroundSetActive(false);
        texture = fullImg;
        tilesCount = game.TilesCount;
        SetDistortion(game.DistortionFactor);
        // The false argument makes every loaded game an offline one.
        ApplyTilesCount(game.TilesCount, () =>
        {
            RotationEnabled = game.RotationEnabled;
            SelectedPinPrefabIndex = game.PinIndex;
            bool photoPuzzle = game.Photo;
            StartSolvePuzzle(game, () =>
            {
                if (PuzzleIsCompleted())
                {
                    UIManager.Instance.ShowWindow(WindowType.PuzzleCompletedPanel);
                    if(!OnlineGame)
                        UIManager.Instance.DeselectMainMenuPanelSelectedElement();
                    UIManager.Instance.ShowWindow(WindowType.MainMenuPanel);
                }
            }, inBackground: inBackground, photoPuzzle: photoPuzzle);
        }, false);
    }

    /// <summary>
    /// Shows the loading window, finds the puzzle after the current one and creates it, then clears
    /// the completed and main-menu panels.
    /// </summary>
    public void CreateNext()
    {
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        GetNextPuzzle((packId, puzzleId) =>
        {
            CreatePuzzle(packId, puzzleId, () =>
            {
                UIManager.Instance.HideWindow(WindowType.PuzzleCompletedPanel);
                UIManager.Instance.HideWindow(WindowType.MainMenuPanel);
            });
        });
    }

    /// <summary>
    /// Starts a new layout of a catalog picture. Tile count and rotation come from the last started
    /// puzzle's snapshot, unless targetTilesCount overrides the count. The callback runs right
    /// after StartSolvePuzzle is called, while that start is still initialising.
    /// </summary>
    public void CreatePuzzle(string packId, string puzzleId, Action afterCreateAct = null, int? targetTilesCount = null, bool onlGame = false)
    {
        CurrentPackId = packId;
        CurrentPuzzleId = puzzleId;

        UIChoosePackWindow.CurrentPackId = CurrentPackId;
        UIChoosePuzzleWindow.CurrentPuzzleId = CurrentPuzzleId;

        // An override replaces the snapshot itself, so later CreateNext calls keep this count.
        if (targetTilesCount != null)
            this.currentTilesCount = (int)targetTilesCount;

        tilesCount = currentTilesCount;

        if(!onlGame)
            RotationEnabled = currentRotationEnabled;

        Catalog.Instance.GetImagesPacksCatalog((imagesPacksCatalog) =>
        {
            imagesPacksCatalog.GetPackById(packId, (pack) =>
            {
                ImageInfo imgInfo = pack.images.CachedElements.Values.FirstOrDefault(x => x.id.Equals(puzzleId));
                imgInfo.GetFullImage((fullImg) =>
                {
                    // If the full image could not be fetched, nothing further happens here.
                    if (fullImg == null)
                        return;

                    texture = fullImg;
                    ApplyTilesCount(tilesCount, () =>
                    {
                        StartSolvePuzzle(null, null, true, false, false, false);
                        if (afterCreateAct != null)
                            afterCreateAct();
                    }, onlGame);
                });
            });
        });
    }

    // the first after current
    private void GetNextPuzzle(Action<string, string> puzzleAction)
    {
        List<ImageInfo> puzzleInfos = new List<ImageInfo>();
        Catalog.Instance.GetImagesPacksCatalog((imgPacksCatalog) =>
        {
            int packsLoaded = 0;
            foreach (var shortPack in imgPacksCatalog.packs_short.CachedElements.Values)
            {
                imgPacksCatalog.GetPackById(shortPack.id, (pack) =>
                {
                    if (pack != null)
                    {
                        foreach (ImageInfo imgInfo in pack.images.CachedElements.Values)
                        {
                            puzzleInfos.Add(imgInfo);
                        }
                    }
                    packsLoaded++;
                    // Only the callback that brings the count up to the number of packs goes on to
                    // choose a puzzle.
                    if (packsLoaded == imgPacksCatalog.packs_short.CachedElements.Count)
                    {
                        if (PhotoPuzzle)
                        {
                            ImageInfo firstFullPuzzleImg = puzzleInfos[0];
                            firstFullPuzzleImg.GetFullImage((fullImg) =>
                            {
                                if (fullImg == null)
                                {
                                    firstFullPuzzleImg = puzzleInfos.FirstOrDefault(x => x.FullImageIsLoaded);
                                    if (firstFullPuzzleImg == null)
                                    {
                                        Debug.LogError("Cant find any puzzle");
                                        return;
                                    }
                                }
                                puzzleAction(firstFullPuzzleImg.rootPackId, firstFullPuzzleImg.id);
                            });
                        }
                        else
                        {
                            ImageInfo curPuzzleInfoInList = puzzleInfos.FirstOrDefault(x => x.rootPackId.Equals(CurrentPackId) && x.id.Equals(CurrentPuzzleId));
                            if (curPuzzleInfoInList == null)
                            {
                                Debug.LogError("Cant find current puzzle");
                                curPuzzleInfoInList = puzzleInfos.FirstOrDefault(x => x.FullImageIsLoaded);
                                if (curPuzzleInfoInList == null)
                                {
                                    Debug.LogError("Cant find any puzzle");
                                    return;
                                }
                                else
                                {
                                    puzzleAction(curPuzzleInfoInList.rootPackId, curPuzzleInfoInList.id);
                                    return;
                                }
                            }

                            int curIndex = puzzleInfos.IndexOf(curPuzzleInfoInList);
                            // Wraps past the end: with 10 images and the current one at index 9,
                            // the next is index 0.
                            ImageInfo nextPuzzleInfo = puzzleInfos[(curIndex + 1) % puzzleInfos.Count];
                            nextPuzzleInfo.GetFullImage((fullImg) =>
                            {
                                if (fullImg == null)
                                {
                                    // If the chosen picture fails to load, it steps forward to the
                                    // first image with a loaded full picture, giving up after more
                                    // than the list length plus two steps.
                                    int count = 0;
                                    while (true)
                                    {
                                        curIndex = (curIndex + 1) % puzzleInfos.Count;
                                        count++;
                                        if (puzzleInfos[curIndex].FullImageIsLoaded)
                                        {
                                            nextPuzzleInfo = puzzleInfos[curIndex];
                                            break;
                                        }
                                        if (count > puzzleInfos.Count + 2)
                                        {
                                            Debug.LogError("Cant find any puzzle");
                                            return;
                                        }
                                    }
                                }
                                puzzleAction(nextPuzzleInfo.rootPackId, nextPuzzleInfo.id);
                            });
                        }
                    }
                });
            }
        });
    }

    private void LocalLoadingWindowGameObjectSetActive(bool val)
    {
        localeSpinner.SetActive(val);
    }

    /// <summary>
    /// Returns the camera to its big size, optionally hides the picture, and hides every spline
    /// parent and tile. Bonuses are dropped only when tiles exist.
    /// </summary>
    public void Clear(bool disableImage = false)
    {
        CameraController.Instance.SetBigSize();

        if (disableImage && image != null)
            image.SetActive(false);

        if (grid == null)
            return;

        foreach (var splineParent in Grid.splinesParent)
            splineParent.gameObject.SetActive(false);

        if (grid.tiles != null)
        {
            BonusesManager.Instance.DeactivateAllBonuses();

            foreach (var line in grid.tiles)
                foreach (var tile in line)
                    tile.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows or hides the object that blocks puzzle input.
    /// </summary>
    public void PuzzleBlockerSetActive(bool val)
    {
        puzzleBlocker.SetActive(val);
    }
}
