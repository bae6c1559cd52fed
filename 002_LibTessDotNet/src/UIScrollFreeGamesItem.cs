/*
 * Fills one free-games list row from a RoomInfo with player names, bet, time, chunk count and the
 * rotation and bonus icon pairs. targetRoomInfo is kept so UIFreeGamesWindow's join handler can
 * read which room was tapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollFreeGamesItem : UIScrollItem
{
    public Text userNamesLabel;
    public Text betLabel;
    public Text timeLabel;
    public Text chunksLabel;
    public GameObject rotationEnabledIcon;
    public GameObject rotationDisabledIcon;
    public GameObject bonusesEnabledIcon;
    public GameObject bonusesDisabledIcon;

    public RoomInfo targetRoomInfo;

    public override void Init(object initingObject)
    {
        targetRoomInfo = initingObject as RoomInfo;

        // Names are joined with ", ", e.g. {"a", "b"} shows "a, b".
        string[] userNames = targetRoomInfo.customProperties["user_names"] as string[];
        userNamesLabel.text = userNames[0];
        for (int i = 1; i < userNames.Length; ++i)
            userNamesLabel.text += ", " + userNames[i];
        betLabel.text = targetRoomInfo.customProperties["bet"].ToString();
        timeLabel.text = targetRoomInfo.customProperties["time"].ToString();
        // Rooms store tiles per side, so the chunk count shown is its square, e.g. 6 shows 36,
        // matching the chunk-count filters.
        chunksLabel.text = ((int)Mathf.Pow((int)targetRoomInfo.customProperties["tiles"], 2)).ToString();
        rotationEnabledIcon.SetActive((bool)targetRoomInfo.customProperties["rotation"]);
        rotationDisabledIcon.SetActive(!(bool)targetRoomInfo.customProperties["rotation"]);
        bonusesEnabledIcon.SetActive((bool)targetRoomInfo.customProperties["bonuses"]);
        bonusesDisabledIcon.SetActive(!(bool)targetRoomInfo.customProperties["bonuses"]);
    }
}
