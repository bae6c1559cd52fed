/*
 * Fills one leaderboard row from a ParseUser: the rank from the "top" field set by
 * UILeaderboardItemsScroll, then the nickname and score, each through ToString.
 */
using UnityEngine;
using Parse;
using UnityEngine.UI;

public class UIScrollLeaderboardItem : UIScrollItem
{
    [SerializeField]
    private Text topLabel;
    [SerializeField]
    private Text nicknameLabel;
    [SerializeField]
    private Text scoreLabel;

    public override void Init(object initingObject)
    {
        ParseUser pu = initingObject as ParseUser;
        topLabel.text = pu["top"].ToString();
        nicknameLabel.text = pu["nickname"].ToString();
        scoreLabel.text = pu["score"].ToString();
    }
}
