/*
 * Hides every movable tile that is not a border tile, so only the movable border pieces stay
 * visible. Activation is skipped when no movable border tile exists. Otherwise the bonus
 * subscribes to puzzle completion and tile fixing. The TileFixed handler rescans the grid and
 * deactivates once no movable border tile is left. Deactivation shows every tile in the grid again
 * and unsubscribes both handlers.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class BorderBonus : Bonus
{

    public BorderBonus() {
        // The starting price of 20 is replaced by the Parse Border value when that fetch succeeds.
        this.Cooldown = 120;
        this.duration = 60f;
        this.CoinsPrice = 20;
    }

    public override void Activate(bool onlineMode = false)
    {
        List<GridTile> normalTiles = new List<GridTile>();

        // Получаем все плитки в игре
        List<GridTile> borderTiles = new List<GridTile>();
        // A tile that is not free to move goes in neither list, so it is never hidden.
        foreach (var row in IWSingletonMonoBehaviour<PuzzleCreator>.Instance.grid.tiles)
        {
            foreach (var tile in row)
            {
                if (tile.FreeToMove && ! tile.IsBorderTile)
                {
                    normalTiles.Add(tile);
                } else if (tile.FreeToMove && tile.IsBorderTile) {
                    borderTiles.Add(tile);
                }
            }
        }

        // Returning before base.Activate leaves the bonus inactive and hides nothing.
        if (borderTiles.Count == 0)
        {
            return;
        }

        base.Activate(onlineMode);

        foreach (GridTile tile in normalTiles)
        {
            tile.gameObject.SetActive(false);
        }

        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.PuzzleCompleted, PuzzleCompleted_handler);
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.AddActionToEvent(GameEventType.TileFixed, TilesFixed_handler);
    }

    /// <summary>
    /// Shows every tile in the grid, not a remembered list of the tiles that were hidden.
    /// </summary>
    public override void Deacivate()
    {
        base.Deacivate();
        // Показываем все плитки в игре
        foreach (var row in IWSingletonMonoBehaviour<PuzzleCreator>.Instance.grid.tiles)
        {
            foreach (var tile in row)
            {
                tile.gameObject.SetActive(true);
            }
        }


        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.RemoveActionFromEvent(GameEventType.PuzzleCompleted, PuzzleCompleted_handler);
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.RemoveActionFromEvent(GameEventType.TileFixed, TilesFixed_handler);
    }

    void PuzzleCompleted_handler(Dictionary<String, System.Object> parameters)
    {
        Deacivate();
    }

    /// <summary>
    /// Rescans the grid after each fix and deactivates once fixing has left no movable border tile.
    /// </summary>
    void TilesFixed_handler(Dictionary<String, System.Object> parameters)
    {
        List<GridTile> normalTiles = new List<GridTile>();

        // Получаем все плитки в игре
        List<GridTile> borderTiles = new List<GridTile>();
        foreach (var row in IWSingletonMonoBehaviour<PuzzleCreator>.Instance.grid.tiles)
        {
            foreach (var tile in row)
            {
                if (tile.FreeToMove && !tile.IsBorderTile)
                {
                    normalTiles.Add(tile);
                }
                else if (tile.FreeToMove && tile.IsBorderTile)
                {
                    borderTiles.Add(tile);
                }
            }
        }

        if (borderTiles.Count == 0)
        {
            Deacivate();
        }
    }
}
