/*
 * Lists online rooms that pass the RoomFiltersController filters, plus one AI room from AIManager
 * fitted to those filters and the player's chips, and joins the room the player taps. OnEnable
 * starts a loop that re-queries the rooms every second unless the filters window is open.
 * UpdateData redraws the filter summary, turns the spinner on and hides the list. While the
 * spinner is on, room results don't fill the list. Instead the first result starts a one-second
 * delay that turns the spinner off and queries again, and that second result fills the scroll.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;

public class UIFreeGamesWindow : UIBaseWindow
{
    private const float UPDATE_ROOMS_RATE_SECONDS = 1.0f;

    public Text betIntervalLabel;
    public Text timeIntervalLabel;
    public Text chunksCountLabel;
    public GameObject noBonusesIcon;
    public GameObject withBonusesIcon;
    public GameObject noRotationIcon;
    public GameObject withRotationIcon;
    public UIItemsScroll gameDescriptionScroll;
    public GameObject spinner;
    public GameObject noInternetIcon;

    public GameObject filtersWindow;

    /// <summary>
    /// Set while DisableSpinnerInOneSecond is waiting, so the periodic loop and UpdateData can't
    /// start a second delay for the same spinner.
    /// </summary>
    private bool disablingSpinner = false;

    public void OnFiltersButton_Clicked()
    {
        UIManager.Instance.ShowWindow(WindowType.FiltersWindow);
    }

    /// <summary>
    /// A tap on the AI manager's current room is joined directly after the chip check. Any other
    /// room is looked up by name in a fresh server list first, because it may have filled or
    /// started since the list was drawn.
    /// </summary>
    public void OnJoinRoomButton_Clicked(GameObject go)
    {
        UIScrollFreeGamesItem freeGamesItem = go.GetComponent<UIScrollFreeGamesItem>();
        if (AIManager.Instance.GetCurrentRoom() != null && freeGamesItem.targetRoomInfo == AIManager.Instance.GetCurrentRoom())
        {
            // The bet is stored boxed in customProperties. A bet equal to ChipsCount is allowed;
            // only a bet above it shows the not-enough-chips error.
            if ((int)AIManager.Instance.GetCurrentRoom().customProperties["bet"] > UserData.Instance.ChipsCount)
            {
                ShowErrorNotEnoughChips();
            }
            else
            {
                MultiplayerController.Instance.JoinAIRoom(AIManager.Instance.GetCurrentRoom(), true);
                UIManager.Instance.ShowWindow(WindowType.RoomWindow);
            }
        }
        else
        {
            MultiplayerController.Instance.GetRoomsCanBeConnected((RoomInfo[] rooms) =>
            {
                RoomInfo ri = rooms.FirstOrDefault(x => x.name.Equals(freeGamesItem.targetRoomInfo.name));
                if (ri != null)
                {
                    if ((int)ri.customProperties["bet"] > UserData.Instance.ChipsCount)
                    {
                        ShowErrorNotEnoughChips();
                    }
                    else
                    {
                        // Passed to JoinRoom for the case where the game turns out to have
                        // started. It clears the spinner, shows the error and redraws the list.
                        Action onGameHasAlreadyStartedHandler = () =>
                        {
                            spinner.gameObject.SetActive(false);
                            ShowErrorGameStarted();
                            UpdateData();
                        };

                        // On a successful join the spinner is hidden and RoomWindow is opened.
                        MultiplayerController.Instance.JoinRoom(freeGamesItem.targetRoomInfo.name, () =>
                        {
                            spinner.gameObject.SetActive(false);
                            UIManager.Instance.ShowWindow(WindowType.RoomWindow);
                        }, -1f, onGameHasAlreadyStartedHandler, true);
                    }
                }
                else
                {
                    // A room missing from the fresh list is reported the same way as a room whose
                    // game has already started.
                    spinner.gameObject.SetActive(false);
                    ShowErrorGameStarted();
                    UpdateData();
                }
            }, null);
        }
    }

    private void OnEnable()
    {
        StartCoroutine(UpdateRoomsCoroutine());
    }

    private void ShowErrorNotEnoughChips()
    {
        UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>
        {
            {
                "body", LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_chips_body")
            },
            {
                "header", LocalizationManager.Instance.GetLocalizedString("lbl_error_not_enough_chips_header")
            }
        });
    }

    private void ShowErrorGameStarted()
    {
        UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object>
        {
            { 
                "header", LocalizationManager.Instance.GetLocalizedString("lbl_error_game_started_header")
            },
            {
                "body", LocalizationManager.Instance.GetLocalizedString("lbl_error_game_started_body")
            }
        });
    }

    public override void UpdateData()
    {
        base.UpdateData();
        string minBet;
        // Bets above 1000 are shown in thousands, e.g. 5000 becomes "5K" and 1500 becomes "1.5K".
        // Exactly 1000 stays "1000" because the test is strictly greater.
        if(RoomFiltersController.Instance.minBet > 1000)
            minBet = RoomFiltersController.Instance.minBet / 1000f + "K";
        else
            minBet = RoomFiltersController.Instance.minBet.ToString();
        string maxBet;
        if (RoomFiltersController.Instance.maxBet > 1000)
            maxBet = RoomFiltersController.Instance.maxBet / 1000f + "K";
        else
            maxBet = RoomFiltersController.Instance.maxBet.ToString();
        betIntervalLabel.text = minBet + "-" + maxBet;
        timeIntervalLabel.text = RoomFiltersController.Instance.minTime + "-" + RoomFiltersController.Instance.maxTime;
        // The raw chunk counts are displayed here, while room matching in UpdateRooms compares
        // square roots of these values.
        chunksCountLabel.text = RoomFiltersController.Instance.minChunksCount + "-" + RoomFiltersController.Instance.maxChunksCount;
        noBonusesIcon.SetActive(RoomFiltersController.Instance.showNoBonuses);
        withBonusesIcon.SetActive(RoomFiltersController.Instance.showWithBonuses);
        noRotationIcon.SetActive(RoomFiltersController.Instance.showNoRotation);
        withRotationIcon.SetActive(RoomFiltersController.Instance.showWithRotation);

        // Turning the spinner on makes the next UpdateRooms result start the delay instead of
        // filling the list.
        spinner.SetActive(true);
        gameDescriptionScroll.HideElements();
        UpdateRooms();
    }

    /// <summary>
    /// After one second the spinner is turned off and the rooms are queried again. With the spinner
    /// now off, that result fills the scroll.
    /// </summary>
    private IEnumerator DisableSpinnerInOneSecond()
    {
        disablingSpinner = true;
        yield return new WaitForSeconds(1.0f);
        spinner.SetActive(false);
        disablingSpinner = false;
        UpdateRooms();
    }

    /// <summary>
    /// On success the callback builds the filtered list and may append an AI room. On failure it
    /// hides the spinner and the list and shows the no-internet icon.
    /// </summary>
    private void UpdateRooms()
    {
        MultiplayerController.Instance.GetRoomsCanBeConnected((RoomInfo[] roomInfos) =>
        {
            noInternetIcon.SetActive(false);
            List<RoomInfo> targetRoomInfos = new List<RoomInfo>();
            foreach (RoomInfo ri in roomInfos)
            {
                // Any room with a non-null secret_key property, or with no players, is left out.
                if (ri.customProperties["secret_key"] != null ||
                    ri.playerCount == 0)
                    continue;
                int bet = (int)ri.customProperties["bet"];
                if (bet < RoomFiltersController.Instance.minBet || bet > RoomFiltersController.Instance.maxBet)
                    continue;
                int time = (int)ri.customProperties["time"];
                if (time < RoomFiltersController.Instance.minTime || time > RoomFiltersController.Instance.maxTime)
                    continue;
                int tiles = (int)ri.customProperties["tiles"];
                // A room's tiles value is its per-side count, and the filters hold chunk counts,
                // so the bounds are truncated square roots. For example, min 16 and max 100 accept
                // tiles from 4 to 10.
                if (tiles < (int)Mathf.Sqrt(RoomFiltersController.Instance.minChunksCount) || tiles > (int)Mathf.Sqrt(RoomFiltersController.Instance.maxChunksCount))
                    continue;
                bool rotation = (bool)ri.customProperties["rotation"];
                // A room passes only if its own rotation state is enabled in the filters. If both
                // rotation flags are off, every room is dropped; bonuses below work the same way.
                if ((rotation && !RoomFiltersController.Instance.showWithRotation) || (!rotation && !RoomFiltersController.Instance.showNoRotation))
                    continue;
                bool bonuses = (bool)ri.customProperties["bonuses"];
                if ((bonuses && !RoomFiltersController.Instance.showWithBonuses) || (!bonuses && !RoomFiltersController.Instance.showNoBonuses))
                    continue;
                targetRoomInfos.Add(ri);
            }
            // An AI room is offered only when the chips reach the minimum bet filter, or are at or
            // below BET_VALUES[0].
            if (UserData.Instance.ChipsCount >= RoomFiltersController.Instance.minBet || UserData.Instance.ChipsCount <= MultiplayerController.BET_VALUES[0])
            {
                // The AI bet index starts at maxBet's index and walks down to the first BET_VALUES
                // entry below the chips, stopping at 0. It is then raised to minBet's index if
                // lower. If above that index it steps down one, and it may randomly step back up
                // when the chips cover the next value. For example, with values 100, 500, 1000,
                // 5000, a range of 100 to 5000 and 2000 chips: the walk stops at 1000 (index 2),
                // steps to 500, and 2000 ≥ 1000 makes the result 500 or 1000.
                int betIndex = MultiplayerController.BET_VALUES.ToList().IndexOf(RoomFiltersController.Instance.maxBet);
                while (betIndex > 0)
                {
                    if (MultiplayerController.BET_VALUES[betIndex] < UserData.Instance.ChipsCount)
                        break;
                    --betIndex;
                }
                if(betIndex < MultiplayerController.BET_VALUES.ToList().IndexOf(RoomFiltersController.Instance.minBet))
                    betIndex = MultiplayerController.BET_VALUES.ToList().IndexOf(RoomFiltersController.Instance.minBet);
                if(betIndex > MultiplayerController.BET_VALUES.ToList().IndexOf(RoomFiltersController.Instance.minBet))
                    --betIndex;
                if (betIndex != MultiplayerController.BET_VALUES.ToList().IndexOf(RoomFiltersController.Instance.maxBet) &&
                    UserData.Instance.ChipsCount >= MultiplayerController.BET_VALUES[betIndex + 1])
                    betIndex += UnityEngine.Random.Range(0, 2);

                int betValue = MultiplayerController.BET_VALUES[betIndex];
                // Random.Range with int arguments excludes the upper bound, so each value gets 0
                // or 1 added to the midpoint, e.g. time 60 to 120 gives 90 or 91, never above the
                // maximum.
                int timeValue = Mathf.Min((RoomFiltersController.Instance.minTime + RoomFiltersController.Instance.maxTime) / 2 + UnityEngine.Random.Range(0, 2), RoomFiltersController.Instance.maxTime);
                // The tiles value uses the same midpoint rule on the square-rooted chunk bounds.
                // For example, 16 and 100 give (4+10)/2 = 7, plus 0 or 1, capped at 10.
                int tilesValue = Mathf.Min(((int)Mathf.Sqrt(RoomFiltersController.Instance.minChunksCount) + (int)Mathf.Sqrt(RoomFiltersController.Instance.maxChunksCount)) / 2 + UnityEngine.Random.Range(0, 2), (int)Mathf.Sqrt(RoomFiltersController.Instance.maxChunksCount));

                // With no current AI room, the overload taking bet, tiles, time and the last two
                // flag arguments (showWithBonuses and the negation of showNoRotation) is called.
                // The same call is made when any property of the existing room falls outside the
                // filters; otherwise the existing room is reused.
                if (AIManager.Instance.GetCurrentRoom() == null)
                    targetRoomInfos.Add(AIManager.Instance.GetCurrentRoom(betValue, tilesValue, timeValue, RoomFiltersController.Instance.showWithBonuses, !RoomFiltersController.Instance.showNoRotation));
                else if ((int)AIManager.Instance.GetCurrentRoom().customProperties["bet"] < RoomFiltersController.Instance.minBet ||
                    (int)AIManager.Instance.GetCurrentRoom().customProperties["bet"] > RoomFiltersController.Instance.maxBet ||
                    (int)AIManager.Instance.GetCurrentRoom().customProperties["time"] < RoomFiltersController.Instance.minTime ||
                    (int)AIManager.Instance.GetCurrentRoom().customProperties["time"] > RoomFiltersController.Instance.maxTime ||
                    (int)AIManager.Instance.GetCurrentRoom().customProperties["tiles"] < (int)Mathf.Sqrt(RoomFiltersController.Instance.minChunksCount) ||
                    (int)AIManager.Instance.GetCurrentRoom().customProperties["tiles"] > (int)Mathf.Sqrt(RoomFiltersController.Instance.maxChunksCount) ||
                    ((bool)AIManager.Instance.GetCurrentRoom().customProperties["bonuses"] && !RoomFiltersController.Instance.showWithBonuses ||
                    !(bool)AIManager.Instance.GetCurrentRoom().customProperties["bonuses"] && !RoomFiltersController.Instance.showNoBonuses ||
                    ((bool)AIManager.Instance.GetCurrentRoom().customProperties["rotation"] && !RoomFiltersController.Instance.showWithRotation ||
                    !(bool)AIManager.Instance.GetCurrentRoom().customProperties["rotation"] && !RoomFiltersController.Instance.showNoRotation)))
                    targetRoomInfos.Add(AIManager.Instance.GetCurrentRoom(betValue, tilesValue, timeValue, RoomFiltersController.Instance.showWithBonuses, !RoomFiltersController.Instance.showNoRotation));
                else
                    targetRoomInfos.Add(AIManager.Instance.GetCurrentRoom());
            }
            // Only results that arrive while the spinner is off reach the scroll.
            if (!spinner.activeSelf)
                gameDescriptionScroll.Init(targetRoomInfos);
            // StartCoroutine needs an active object, and the flag prevents a second delay from
            // being started.
            if (spinner.activeSelf && !disablingSpinner && gameObject.activeSelf)
                StartCoroutine(DisableSpinnerInOneSecond());
        }, () => {
            spinner.SetActive(false);
            noInternetIcon.SetActive(true);
            gameDescriptionScroll.HideElements();
        });
    }

    /// <summary>
    /// Runs for as long as the object stays active. Deactivating it stops the coroutine, and
    /// OnEnable starts a new one.
    /// </summary>
    private IEnumerator UpdateRoomsCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(UPDATE_ROOMS_RATE_SECONDS);
            if(!filtersWindow.activeSelf)
                UpdateRooms();
        }
    }

    public override void Show(Dictionary<string, object> parameters)
    {
        // A delay coroutine cut off by deactivation would leave disablingSpinner true. Clearing it
        // here lets the next UpdateData start a fresh delay.
        disablingSpinner = false;
        spinner.SetActive(false);
        base.Show(parameters);
    }
}
