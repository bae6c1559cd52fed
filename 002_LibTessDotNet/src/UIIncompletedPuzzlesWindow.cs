/*
 * Shows the saved unfinished puzzles from PuzzleSaveLoadManager in a grid of at least nine slots
 * and loads the one the player taps. Show registers BackAction with UIManager, which returns to
 * ChoosePackWindow.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UIIncompletedPuzzlesWindow : UIBaseWindow
{
    public const string IncompletedGamesListParameterName = "incompletedGames";

    private const int MAX_INCOMPLETED_GAMES = 9;

    [SerializeField]
    private GameObject slotsLockedGo;
    [SerializeField]
    private UIItemsScroll incompletedGamesItemsScroll;

    public override void Show()
    {
        base.Show();
        UIManager.Instance.InitBackAction(BackAction);
        List<PuzzleSaveLoadInformation> incompletedGames = PuzzleSaveLoadManager.Instance.PuzzleSaveLoadInformations.CachedElements.Values.ToList();
        slotsLockedGo.SetActive(false);
        // Pads the list with nulls up to nine entries, e.g. 3 saves add 6 empty slots. Each null
        // is drawn as a disabled slot by the item.
        while (incompletedGames.Count < MAX_INCOMPLETED_GAMES)
            incompletedGames.Add(null);
        incompletedGamesItemsScroll.Init(incompletedGames);
        incompletedGamesItemsScroll.Init(incompletedGames);
    }

    public void IncompletedGameClicked(GameObject go)
    {
        PuzzleSaveLoadInformation information = go.GetComponent<UIScrollIncompletedPuzzleItem>().targetGame;
        // Empty slots carry a null targetGame and are ignored. Otherwise this window, the pack
        // chooser and the main menu are hidden before the save is loaded.
        if (information != null)
        {
            Hide();
            UIManager.Instance.HideWindow(WindowType.ChoosePackWindow);
            UIManager.Instance.HideWindow(WindowType.MainMenuPanel);
            PuzzleCreator.Instance.LoadSavedPuzzle(information, false);
        }
    }

    private void BackAction()
    {
        Hide();
        UIManager.Instance.ShowWindow(WindowType.ChoosePackWindow);
    }
}
