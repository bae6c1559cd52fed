/*
 * Picks a group of loose tiles linked through pins, up to a stacking size, and slides them
 * together into the centre of the camera view. CombineTiles gathers single candidate tiles, grows
 * random linked groups, keeps the largest and chooses one at random. MoveTileTo moves each chosen
 * tile in a coroutine. The last tile to arrive triggers the update and click action of the group's
 * first tile. A static list shared by all instances keeps tiles already in flight out of any other
 * instance's pick.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class TilesBonus : Bonus
{
    /// <summary>
    /// Static, so Tile4 and Tile8 see each other's tiles in flight and skip them.
    /// </summary>
    private static List<GridTile> movingTiles = new List<GridTile>();
    private const float TILES_MOVE_SPEED = 1000f;

    private int movingTilesCount = 0;

    private int stackingTiles = 4;

    private List<GridTile> targetTiles = new List<GridTile>();

    public TilesBonus(int stackingTiles, int cooldown, int price)
    {
        this.Cooldown = cooldown;
        this.stackingTiles = stackingTiles;
        this.CoinsPrice = price;
    }

    public override void Activate(bool onlineMode = false)
    {
        base.Activate(onlineMode);
        CombineTiles();
    }

    void CombineTiles()
    {
        targetTiles.Clear();
        List<GridTile> freeToMoveTiles = new List<GridTile>();

        // Получаем все плитки в игре
        foreach (var row in IWSingletonMonoBehaviour<PuzzleCreator>.Instance.grid.tiles)
        {
            foreach (var tile in row)
            {
                // Candidates are movable, active tiles that are not joined to any other tile and
                // are not already moving.
                if (!tile.FreeToMove || !tile.gameObject.activeSelf || tile.GetChunkWithThisTile().Count != 1 || movingTiles.Contains(tile))
                {
                    continue;
                }
                freeToMoveTiles.Add(tile);
            }
        }

        List<List<GridTile>> result = new List<List<GridTile>>();

        while (freeToMoveTiles.Count != 0)
        {
            GridTile startTile = freeToMoveTiles[UnityEngine.Random.Range(0, freeToMoveTiles.Count)];
            List<GridTile> currentChunk = new List<GridTile>() { startTile };
            freeToMoveTiles.Remove(startTile);

            bool changeHappend = true;
            // Grows the group through pin neighbours until it reaches stackingTiles or a pass adds
            // nothing. One pass can overshoot: a 3-tile group with two free neighbours becomes 5
            // for a stack of 4.
            while (changeHappend && currentChunk.Count < stackingTiles)
            {
                changeHappend = false;
                for (int i = 0; i < currentChunk.Count; i++)
                {
                    GridTile currentTile = currentChunk[i];
                    foreach (TilePin pin in currentTile.Pins)
                    {
                        GridTile brotherTile = pin.brother.tile;
                        if (freeToMoveTiles.Contains(brotherTile))
                        {
                            currentChunk.Add(brotherTile);
                            freeToMoveTiles.Remove(brotherTile);
                            changeHappend = true;
                        }
                    }
                }
            }

            // Keeps the largest groups seen so far. A larger group replaces the kept ones only
            // while those are below stackingTiles. Once the kept groups reach that size, larger
            // ones are appended, so every full-size group stays eligible.
            if (result.Count == 0)
            {
                result.Add(currentChunk);
            } else if (result[0].Count < currentChunk.Count)
            {
                if (result[0].Count < stackingTiles)
                {
                    result.Clear();
                }
                result.Add(currentChunk);
            } else if (result[0].Count == currentChunk.Count)
            {
                result.Add(currentChunk);
            }

        }
        if (result.Count == 0)
        {
            return;
        }
        targetTiles = result[UnityEngine.Random.Range(0, result.Count)];

        // Trims an overshooting group back to stackingTiles by dropping the tiles added last.
        while (targetTiles.Count > stackingTiles)
        {
            targetTiles.RemoveAt(targetTiles.Count - 1);
        }

        // Запуск перетаскивания плиток в центр
        if (targetTiles.Count == 0)
        {
            return;
        }

        // Every tile gets the same offset, the one that moves the first tile's start position to
        // the view centre at its own depth. This keeps the tiles' start positions in the same
        // relative layout.
        Vector3 centerChunkPosition = IWSingletonMonoBehaviour<CameraController>.Instance.Camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, targetTiles[0].StartPosition.z));
        Vector3 movementVector = centerChunkPosition - targetTiles[0].StartPosition;
        // Копирование того, как плитки двигают при простом перемещении
        foreach (GridTile tile in targetTiles)
        {
            // Turns each tile back to 0 degrees: z = 270 gives (360 - 270) % 360 = 90, and z = 0
            // gives 0.
            tile.RotateAround((360f - tile.transform.localEulerAngles.z % 360f) % 360f, 0.5f);
            tile.StartCoroutine(MoveTileTo(tile, tile.StartPosition + movementVector));
            movingTiles.Add(tile);
        }
    }

    
    /// <summary>
    /// movingTilesCount counts this instance's tiles in flight. The last tile to arrive takes this
    /// instance's tiles off the static list and finishes the move.
    /// </summary>
    IEnumerator MoveTileTo(GridTile tile, Vector3 targetPosition) {
                tile.DisableColliders();
                movingTilesCount += 1;
                // Moves at most TILES_MOVE_SPEED units per second and snaps to the target once
                // within 0.5 units.
                while (Vector3.Distance(tile.transform.position,targetPosition) > 0.5f)
                {
                    tile.Move(Vector3.MoveTowards(tile.transform.position, targetPosition, TILES_MOVE_SPEED * Time.deltaTime) - tile.transform.position);
                    yield return null;
                }
                tile.transform.position = targetPosition;

                movingTilesCount -= 1;
                tile.EnableColliders();
                if (movingTilesCount == 0)
                {
                    movingTiles.RemoveAll(targetTiles.Contains);
                    TilesMovedHandler();
                }
    }

    void TilesMovedHandler()
    {
        // Runs the first tile's update and click action once every tile of the group has arrived.
        targetTiles[0].UpdateTile(true, true);
        targetTiles[0].ClickedDownAction(targetTiles[0]);
    }
}
