/*
 * Shows the results at the end of an online round and settles it. When the data refreshes, players
 * who dropped out get a score of -1 and each player's chip multiplier is worked out from the
 * spread of scores. The players are then sorted by score and each one fills a row of the board,
 * while the local user's chips, experience and streak, or the AI opponents' game and win counts,
 * are updated. Showing the window starts a countdown that, like the continue button, returns to
 * the room if the user can still cover the room's bet, or else leaves for the single-player menu.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;

public class UIResultsWindow : UIBaseWindow {

    /// <summary>
    /// Countdown length in seconds. The loop runs while its counter is at most this value, so six
    /// one-second ticks pass before the window continues on its own.
    /// </summary>
    private const int TIME_TO_AUTO_CONTINUE = 5;
    /// <summary>
    /// One row per finishing place, filled from the top in score order. It needs at least as many
    /// rows as there are players, and rows past the player count are hidden.
    /// </summary>
    [SerializeField]
    private List<UIPlayerInfo> playerInfos;
    [SerializeField]
    private Text continueLabel;

    /// <summary>
    /// Experience given to every player who shares the top score, keyed by the room's "tiles"
    /// property. Only keys 5 to 11 exist, so a winner's lookup needs a tile count in that range.
    /// For example, 9 tiles give 3 experience.
    /// </summary>
    private Dictionary<int, int> expRewardTable = new Dictionary<int, int>
    {
        {5, 1 },
        {6, 1 },
        {7, 1 },
        {8, 2 },
        {9, 3 },
        {10, 4 },
        {11, 5 }
    };
	
	public override void Show(Dictionary<string, object> parameters) {
        base.Show(parameters);
        IWSingletonMonoBehaviourAuto<Player>.Instance.IsReady = false;
        // The countdown runs as a coroutine on this window and ends in the same path as the
        // continue button.
        StartCoroutine(AutoreconnectToRoom());
	}

	public override void UpdateData() {
        base.UpdateData();
        IWSingletonMonoBehaviour<PuzzleCreator>.Instance.Clear(false);
        foreach (OnlinePlayerInformation a in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
        {
            // Players who lost their connection or quit are set to -1 before the multipliers and
            // ranking are worked out. They sort below any score of zero or more and take part in
            // the min and max checks.
            if (!a.Connected || a.Quited)
            {
                a.Score = -1;
            }
        }
        // Multipliers are keyed by player Id, so they stay valid after the list is sorted again on
        // the next line.
        var rewardCoeffs = GetRewardCoeffs();
        // Sorting in descending order makes row i the i-th place. The sort is stable, so tied
        // players keep their earlier order, and the sorted list replaces the manager's list for
        // later readers.
        IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.OrderByDescending(x => x.Score).ToList();
        for (var i = 0; i < IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count; i++)
        {
            var player = playerInfos[i];
			player.nicknameLabel.gameObject.SetActive (true);
			player.expProfit.gameObject.SetActive (true);
			player.chipsProfit.gameObject.SetActive (true);
			player.chipsIcon.SetActive (true);
            player.nicknameLabel.text = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[i].Nickname;
			player.nicknameLabel.color = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players [i].Connected ? Color.white : Color.grey;
            float rewardCoeff = rewardCoeffs[IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[i].Id];
            int bet = (int)IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["bet"];
            // Every player tied for the top score counts as a winner and gets experience. With
            // scores 7, 7 and 3, both 7s qualify.
            bool expFlag = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[i].Score == IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Max(x => x.Score);
            int expOfResult = 0;
            if (expFlag)
            {
                expOfResult = expRewardTable[(int)IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["tiles"]];
            }
            if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[i].Id.Equals(IWSingletonMonoBehaviourAuto<UserData>.Instance.Id))
            {
                // The payout is the bet times the multiplier, cut to an int. A bet of 100 at 1.33
                // adds 133, and at 0.5 it adds 50.
                IWSingletonMonoBehaviourAuto<UserData>.Instance.ChipsCount += (int)(bet * rewardCoeff);
                // Every table value is at least 1, so nonzero experience marks the user as a top
                // scorer. A win raises the win count and the streak, any other result resets the
                // streak, and both raise the game-completed event.
                if (expOfResult != 0) {
                    IWSingletonMonoBehaviourAuto<UserData>.Instance.ExperienceAmount += expOfResult;
                    IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.ExpierenceChanged, new Dictionary<string, object> { { "exp", IWSingletonMonoBehaviourAuto<UserData>.Instance.ExperienceAmount } });
                    IWSingletonMonoBehaviourAuto<UserData>.Instance.WinsAmount ++;
					IWSingletonMonoBehaviourAuto<UserData>.Instance.OnlineWinsInRow ++;
                    IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.OnlineGameCompleted, null);
                } else {
					IWSingletonMonoBehaviourAuto<UserData>.Instance.OnlineWinsInRow = 0;
                    IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.OnlineGameCompleted, null);
				}
            }
            else if (IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated)
            {
                // AI opponents are matched to ranked players by comparing their "player_id" room
                // property, as a string, with the player's Id.
                var aiPlayer = IWSingletonMonoBehaviourAuto<AIManager>.Instance.GetCurrentRoom().PlayersList.FirstOrDefault(x => x.customProperties["player_id"]
                                                                                                                .ToString().Equals(IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[i].Id));
                aiPlayer.customProperties["games"] = (int)aiPlayer.customProperties["games"] + 1;
                if (expOfResult != 0) {
                    aiPlayer.customProperties ["wins"] = (int)aiPlayer.customProperties ["wins"] + 1;
                }
                IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.PlayersPropertyChanged, null);
            }
            // The shown profit is the payout minus the stake. A bet of 100 at multiplier 0.5 shows
            // -50, at 1 it shows 0, and at 2 it shows +100.
            int profit = (int)(bet * (rewardCoeff - 1));
            string sign;
            // Only positive values need a sign added, since negative ints already format with a
            // minus.
            if (profit > 0) {
                sign = "+" + profit;
            } else {
                sign = profit.ToString();
            }
            player.chipsProfit.text = sign;
            player.expIcon.SetActive(expFlag);
            if (expFlag)
            {
                player.expProfit.text = "+" + expOfResult;
            }
            else
            {
                player.expProfit.text = string.Empty;
            }
		}
        // Rows with no player are fully hidden, so a two-player game leaves only two rows visible.
        for (int i = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count; i < playerInfos.Count; i++)
        {
            var player = playerInfos[i];
            player.nicknameLabel.gameObject.SetActive(false);
            player.expProfit.gameObject.SetActive(false);
            player.chipsProfit.gameObject.SetActive(false);
            player.expIcon.SetActive(false);
            player.chipsIcon.SetActive(false);
        }
        if (IWSingletonMonoBehaviourAuto<AIManager>.Instance.Activated)
        {
            // After the AI results are recorded, every AI player's score is set back to 0 for the
            // next round. The property-changed event below is raised whether or not AI is active.
            foreach (var player in IWSingletonMonoBehaviourAuto<AIManager>.Instance.GetCurrentRoom().PlayersList)
            {
                player.customProperties["score"] = 0;
            }
        }
        IWSingletonMonoBehaviourAuto<GameEventsManager>.Instance.CallEvent(GameEventType.PlayersPropertyChanged, null);
	}

    /// <summary>
    /// Turns the final scores into multipliers of the bet, keyed by player Id. The case is picked
    /// by player count and by how many players share the top and bottom scores, and most cases give
    /// multipliers that sum to the player count. Entries are made only when all scores are equal or
    /// there are two to four players, and UpdateData needs an entry for every player.
    /// </summary>
    private Dictionary<string, float> GetRewardCoeffs()
    {
        var scores = new Dictionary<string, int>();
        foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
        {
            // Add throws on a repeated Id, so player Ids must be unique.
            scores.Add(player.Id, player.Score);
        }
        var rewardCoeffs = new Dictionary<string, float>();
        // Reading the first element needs at least one player. The list is not sorted yet here,
        // but any player works for the all-equal test.
        var firstScore = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[0].Score;
        bool allScoresEqual = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count(x => x.Score.Equals(firstScore)) == IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count;
        // A full tie, including a lone player, gets a multiplier of 1 for every stake.
        if (allScoresEqual)
        {
            foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
            {
                rewardCoeffs.Add(player.Id, 1);
            }
        }
        else if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count == 2)
        {
            var firstPlayer = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[0];
            var secondPlayer = IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players[1];
            if (scores[firstPlayer.Id] == scores[secondPlayer.Id])
            {
                rewardCoeffs.Add(firstPlayer.Id, 1);
                rewardCoeffs.Add(secondPlayer.Id, 1);
            }
            else
            {
                // With two players, the higher score gets double the bet and the lower gets
                // nothing.
                rewardCoeffs.Add(firstPlayer.Id, scores[firstPlayer.Id] > scores[secondPlayer.Id] ? 2 : 0);
                rewardCoeffs.Add(secondPlayer.Id, scores[secondPlayer.Id] > scores[firstPlayer.Id] ? 2 : 0);
            }
        }
        else if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count == 3)
        {
            // Every three-player case below gives multipliers that total 3.
            int maxScore = scores.Max(x => x.Value);
            bool maxDuplicates = scores.Count(x => x.Value.Equals(maxScore)) > 1;
            // When two share first place they get 1.5 each and the last player gets 0; a three-way
            // tie was already handled above.
            if (maxDuplicates)
            {
                foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                {
                    rewardCoeffs.Add(player.Id, scores[player.Id].Equals(maxScore) ? ((float)3/(float)2) : 0);
                }
            }
            else
            {
                int minScore = scores.Min(x => x.Value);
                bool minDuplicates = scores.Count(x => x.Value.Equals(minScore)) > 1;
                // One clear winner with two tied last gives 2 to the winner and 0.5 to each loser.
                // With all scores distinct it is 2, 1 and 0, as with scores 12, 8 and 5.
                if (minDuplicates)
                {
                    foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                    {
                        rewardCoeffs.Add(player.Id, scores[player.Id].Equals(minScore) ? ((float)1/(float)2) : 2);
                    }
                }
                else
                {
                    foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                    {
                        if (scores[player.Id].Equals(minScore))
                        {
                            rewardCoeffs.Add(player.Id, 0);
                        }
                        else if (scores[player.Id].Equals(maxScore))
                        {
                            rewardCoeffs.Add(player.Id, 2);
                        }
                        else
                        {
                            rewardCoeffs.Add(player.Id, 1);
                        }
                    }
                }
            }
        }
        else if (IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players.Count == 4)
        {
            int maxScore = scores.Max(x => x.Value);
            var maxDuplicates = scores.Count(x => x.Value.Equals(maxScore));
            int minScore = scores.Min(x => x.Value);
            var minDuplicates = scores.Count(x => x.Value.Equals(minScore));
            if (maxDuplicates > 1)
            {
                // Three sharing first place get 1.33 each and the last gets 0, a total of 3.99. A
                // four-way tie was already handled above.
                if (maxDuplicates == 3)
                {
                    foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                    {
                        rewardCoeffs.Add(player.Id, scores[player.Id].Equals(maxScore) ? 1.33f : 0);
                    }
                }
                else if (minDuplicates == 2)
                {
                    // Two tied first and two tied last get 1.5, 1.5, 0.5 and 0.5.
                    foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                    {
                        rewardCoeffs.Add(player.Id, scores[player.Id].Equals(maxScore) ? ((float)3/(float)2) : ((float)1/(float)2));
                    }
                }
                else
                {
                    // Two tied first, one middle and one last get 1.5, 1.5, 1 and 0, as with
                    // scores 9, 9, 6 and 2.
                    foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                    {
                        if (scores[player.Id].Equals(maxScore))
                        {
                            rewardCoeffs.Add(player.Id, (float)3/(float)2);
                        }
                        else if (scores[player.Id].Equals(minScore))
                        {
                            rewardCoeffs.Add(player.Id, 0);
                        }
                        else
                        {
                            rewardCoeffs.Add(player.Id, 1);
                        }
                    }
                }
            }
            else if (minDuplicates > 1)
            {
                if (minDuplicates == 2)
                {
                    // One clear first with exactly two tied last gets 1.75 for first, 1.25 for the
                    // middle and 0.5 for each last, a total of 4.
                    foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                    {
                        if (scores[player.Id].Equals(maxScore))
                        {
                            rewardCoeffs.Add(player.Id, ((float)7/(float)4));
                        }
                        else if (scores[player.Id].Equals(minScore))
                        {
                            rewardCoeffs.Add(player.Id, ((float)1/(float)2));
                        }
                        else
                        {
                            rewardCoeffs.Add(player.Id, ((float)5/(float)4));
                        }
                    }
                }
                else
                {
                    // One first and three tied last gets 1.5 for first and 0.825 for each of the
                    // others, a total of 3.975.
                    foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                    {
                        rewardCoeffs.Add(player.Id, scores[player.Id].Equals(maxScore) ? ((float)6/(float)4) : ((float)33/(float)40));
                    }
                }
            }
            else
            {
                // With one first and one last, first gets 2 and last gets 0. The two middle players
                // each get 1.5 or 0.5.
                foreach (var player in IWSingletonMonoBehaviour<OnlineGameManager>.Instance.Players)
                {
                    if (scores[player.Id].Equals(maxScore))
                    {
                        rewardCoeffs.Add(player.Id, 2);
                    }
                    else if (scores[player.Id].Equals(minScore))
                    {
                        rewardCoeffs.Add(player.Id, 0);
                    }
                    else
                    {
                        // Of two different middle scores the higher earns 1.5 and the lower 0.5,
                        // so the four sum to 4: with scores 10, 9, 8 and 0, the 9 gets 1.5 and the
                        // 8 gets 0.5. Two equal middle scores earn 1.5 each only when strictly
                        // closer to the maximum than to the minimum, else 0.5.
                        bool morePlusCloser = scores.Count(x => x.Value.Equals(scores[player.Id])) == 1
                            ? scores.Count(x => x.Value > scores[player.Id]) == 1
                            : (maxScore - scores[player.Id]) < (scores[player.Id] - minScore);
                        rewardCoeffs.Add(player.Id, morePlusCloser ? ((float)3/(float)2) : ((float)1/(float)2));
                    }
                }
            }
        }
        return rewardCoeffs;
    }

    public void OnContinueButton_Clicked() {
        ReconnectToRoom();
    }

    private IEnumerator AutoreconnectToRoom() {
        // The label counts down from 5 to 0, one step per second, and then continues as if the
        // button had been pressed.
        int lastTime = 0;
        while (lastTime <= TIME_TO_AUTO_CONTINUE) {
            continueLabel.text = IWSingletonMonoBehaviourAuto<LocalizationManager>.Instance.GetLocalizedString("lbl_continue") + "(" + (5 - lastTime)+ ")";
            lastTime++;
            yield return new WaitForSeconds(1);
        }
        OnContinueButton_Clicked();
    }

    /// <summary>
    /// Decides whether the user stays for another round. It runs after UpdateData has settled the
    /// chips.
    /// </summary>
    private void ReconnectToRoom() {
        if (HaveEnoughChipsToContinuePlaying()) {
            // When staying, the local player state and the board are reset. The room's
            // "game_started" flag is set to false and pushed back with SetCustomProperties, so the
            // room's shared properties mark the round as over. The room window then replaces the
            // gameplay panels.
            IWSingletonMonoBehaviourAuto<Player>.Instance.ResetProperties();
            Hide();
            IWSingletonMonoBehaviour<OnlineGameManager>.Instance.GameStarted = false;
            IWSingletonMonoBehaviour<PuzzleCreator>.Instance.Clear(false);
            ExitGames.Client.Photon.Hashtable customProperties = IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties;
            customProperties["game_started"] = false;
            IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.SetCustomProperties(customProperties);
            IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayLeftPanel);
            IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayRightPanel);
            IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.RoomWindow);
        } else {
            // With too few chips for the bet, the user leaves the room. The UI goes back to the
            // main menu with the single-player game and restores the saved puzzle.
            Hide();
            IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.LeaveRoom();
            IWSingletonMonoBehaviour<PuzzleCreator>.Instance.Clear(false);
            IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.TopPanel);
            IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.MainMenuPanel);
            IWSingletonMonoBehaviour<UIManager>.Instance.ShowWindow(WindowType.SingleplayGameplayWindow);
            IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.MultiplayerGameplayWindow);
            IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayLeftPanel);
            IWSingletonMonoBehaviour<UIManager>.Instance.HideWindow(WindowType.OnlineGameplayRightPanel);
            IWSingletonMonoBehaviour<PuzzleCreator>.Instance.LoadSavedPuzzle(true);
        }
    }

    /// <summary>
    /// Compares the settled chip count with the room's bet. For example, 80 chips against a bet of
    /// 100 means leaving the room, while an equal amount is enough to stay.
    /// </summary>
    private bool HaveEnoughChipsToContinuePlaying() {
        return IWSingletonMonoBehaviourAuto<UserData>.Instance.ChipsCount >= (int)IWSingletonMonoBehaviourAuto<MultiplayerController>.Instance.CurrentRoom.customProperties["bet"];
    }

    /// <summary>
    /// Serializable so the Unity inspector can show each row's labels and icons in the playerInfos
    /// list and let them be assigned.
    /// </summary>
    [Serializable]
    private class UIPlayerInfo {
		public Text nicknameLabel;
        public Text expProfit;
        public Text chipsProfit;
        public GameObject expIcon;
        public GameObject chipsIcon;
    }
}
