/// <summary>
/// One value per window under UIManager; each window's serialized windowType names it, and
/// UIManager registers the windows by it. Values are looked up by name, never by number.
/// </summary>
public enum WindowType
{
    // Panels shown over the game
    TopPanel,
    BackPanel,
    MainMenuPanel,
    SecondaryPanel,
    TipPanel,
    GetAchievePanel,
    PuzzleCompletedPanel,
    SingleplayGameplayRightPanel,
    OnlineGameplayLeftPanel,
    OnlineGameplayRightPanel,

    // Single player
    MainWindow,
    LoadingWindow,
    BlockUIWindow,
    ChoosePackWindow,
    ChoosePuzzleWindow,
    ConfigurePuzzleWindow,
    ConfigurePhotoPuzzleWindow,
    ChoosePhotoAreaWindow,
    IncompletedPuzzlesWindow,
    SingleplayGameplayWindow,

    // Store
    StoreWindow,
    StoreChoosePackageWindow,
    StoreBuyPremiumWindow,
    CurrencyStoreWindow,

    // Profile and settings
    OptionsWindow,
    ProfileWindow,
    LeaderboardWindow,
    AchievementsWindow,

    // Online
    OnlineWindow,
    CreateGameWindow,
    PrivateGamesWindow,
    CreatePrivateGamesWindow,
    FreeGamesWindow,
    FiltersWindow,
    RoomWindow,
    MultiplayerGameplayWindow,
    ResultsWindow,
    PlayerDisconnectedWindow,

    // Dialogs
    ErrorWindow,
    ConfirmWindow,
    ConfirmDialog,
    ExitConfirmWindow
}
