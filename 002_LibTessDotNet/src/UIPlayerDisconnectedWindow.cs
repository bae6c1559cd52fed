/*
 * Window that blocks the puzzle and hides the online side panels while it is open during an online
 * game. Its exit button ends the match for this player: it resets the online win streak, fires
 * OnlineGameCompleted and leaves the room. It then switches the UI back to single-player, stops
 * OnlineGameManager's coroutines and replaces the board with the saved puzzle.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPlayerDisconnectedWindow : UIBaseWindow 
{
	public GameObject puzzleBlocker;

    public override void Show(Dictionary<string, object> parameters)
    {
        base.Show(parameters);
        puzzleBlocker.SetActive(true);
        UIManager.Instance.HideWindow(WindowType.OnlineGameplayLeftPanel);
        UIManager.Instance.HideWindow(WindowType.OnlineGameplayRightPanel);
    }

    public override void Hide()
    {
        base.Hide();
        puzzleBlocker.SetActive(false);
    }

    public void OnExitButton_Clicked()
    {
        UserData.Instance.OnlineWinsInRow = 0;
        GameEventsManager.Instance.CallEvent(GameEventType.OnlineGameCompleted, null);
        MultiplayerController.Instance.LeaveRoom();
		Hide();
        UIManager.Instance.HideWindow(WindowType.TopPanel);
        UIManager.Instance.HideWindow(WindowType.OnlineGameplayLeftPanel);
        UIManager.Instance.HideWindow(WindowType.OnlineGameplayRightPanel);
        UIManager.Instance.ShowWindow(WindowType.SingleplayGameplayWindow);
        UIManager.Instance.InstantShowMainMenuPanel();
        UIManager.Instance.HideWindow(WindowType.MultiplayerGameplayWindow);
        UIManager.Instance.HideWindow(WindowType.LoadingWindow);
        OnlineGameManager.Instance.StopAllCoroutines();
        PuzzleCreator.Instance.Clear(false);
        PuzzleCreator.Instance.LoadSavedPuzzle(true);
    }
}
