/*
 * Fetches all Parse users, sorts them by score from highest to lowest, and shows the first N in
 * the leaders scroll, with a spinner during the request and a no-internet icon on failure. The
 * buttons switch N between 10, 100 and 250 and fetch again; pressing the current choice does
 * nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;

public class UILeaderboardWindow : UIBaseWindow
{
    [SerializeField]
    private UIItemsScroll leaders;
    [SerializeField]
    private GameObject spinner;
    [SerializeField]
    private GameObject noInternetIcon;

    /// <summary>
    /// How many users the list keeps; starts at 10.
    /// </summary>
    private int showingTopPlayers = 10;

    public override void UpdateData()
    {
        base.UpdateData();
        StartCoroutine(UpdateDataCoroutine());
    }

    private IEnumerator UpdateDataCoroutine()
    {
        leaders.HideElements();
        spinner.SetActive(true);
        noInternetIcon.SetActive(false);
        // The query has no ordering or limit, so sorting and cutting are done locally. The
        // coroutine polls the task once per frame until it completes.
        Task<IEnumerable<ParseUser>> task = ParseUser.Query.FindAsync();
        while (!task.IsCompleted)
        {
            yield return null;
        }
        spinner.SetActive(false);
        if (task.IsFaulted || task.IsCanceled)
        {
            noInternetIcon.SetActive(true);
            yield break;
        }
        List<ParseUser> showingParseUsers = new List<ParseUser>();
        // Scores are read through ToString and int.Parse, so they are handled whether stored as
        // text or as a number. The loop stops at N, e.g. 12 users with N of 10 keep the first 10.
        foreach (ParseUser user in task.Result.OrderByDescending(x => int.Parse(x["score"].ToString())))
        {
            if(showingParseUsers.Count == showingTopPlayers)
                break;
            showingParseUsers.Add(user);
        }
        leaders.Init(showingParseUsers);
    }

    public void OnTop10Button_Clicked()
    {
        if (showingTopPlayers.Equals(10))
            return;
        showingTopPlayers = 10;
        UpdateData();
    }

    public void OnTop100Button_Clicked()
    {
        if (showingTopPlayers.Equals(100))
            return;
        showingTopPlayers = 100;
        UpdateData();
    }

    public void OnTop250Button_Clicked()
    {
        if (showingTopPlayers.Equals(250))
            return;
        showingTopPlayers = 250;
        UpdateData();
    }
}
