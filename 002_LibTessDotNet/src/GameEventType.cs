/// <summary>
/// Game-wide events raised through GameEventsManager.CallEvent; the parameters each one carries
/// are noted beside it.
/// </summary>
public enum GameEventType
{
    // Two tiles or groups were joined (no parameters).
    TilesConnected,
    // A tile was put into its place on the board (no parameters).
    TileFixed,
    // The last tile is in place; raised just before PuzzleCompleted (no parameters).
    PrePuzzleCompleted,
    // "tilesCount" (int), "userPhoto" (bool), "rotationEnabled" (bool).
    PuzzleCompleted,
    // A bonus was used in an online game (no parameters).
    BonusUsedInOnlineGame,
    // "exp" (int): the player's experience after the change.
    ExpierenceChanged,
    // The online puzzle was built and the clock started (no parameters).
    OnlineGameStarted,
    // The online game ended or was left (no parameters).
    OnlineGameCompleted,
    // A player's custom properties in the room changed (no parameters).
    PlayersPropertyChanged
}
