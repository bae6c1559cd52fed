/*
 * Login window that gives the player an online profile backed by Parse, either by signing up a new
 * user or by logging into an existing user tied to a Google Play account. Google Play login
 * connects if needed and waits for the connection state to settle. It then looks up a Parse user
 * whose username is the Google account. A missing user goes through SignUpAsync and
 * CreateParseUser, while an existing one is logged in and its data loaded. Failure paths hide the
 * loading window and show the no-internet error. Success ends in ShowSecondaryPanelAndHide, which
 * Show also takes at once when a nickname is already stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using UnityEngine.UI;

public class UIOnlineWindow : UIBaseWindow
{
    /// <summary>
    /// Starting balances written to UserData after a successful sign-up; they are not among the
    /// fields set on the ParseUser itself.
    /// </summary>
    private const int DEFAULT_CHIPS_COUNT = 5000;
    private const int DEFAULT_COINS_COUNT = 100;

    [SerializeField]
    private List<GameObject> pcPlatformObjs;
    [SerializeField]
    private List<GameObject> androidPlatformObjs; 
	
    /// <summary>
    /// Set at the start of SignUpAsync and cleared by FinishCreatingUser, which each failure path
    /// calls; SignUpAsync reads it after CreateParseUser to tell whether sign-up failed.
    /// </summary>
    private bool creatingUserNow;

    [SerializeField]
    private Text playerNickName;

	[SerializeField]
	private InputField passwordLabel;

	/// <summary>
	/// Turns on the Android objects and turns off the PC ones, with no platform check.
	/// </summary>
	private void Awake()
	{
		foreach (GameObject t in pcPlatformObjs)
		{
			t.SetActive(false);
		}
		foreach (GameObject t in androidPlatformObjs)
		{
			t.SetActive(true);
		}
	}

    /// <summary>
    /// With a null id, the new user's id comes from a shared counter. The first UserCounter object
    /// holds the last issued number as a string, which is incremented and saved back before use, so
    /// "41" becomes "42" and the user signs up with username "42". Each Task is polled once per
    /// frame instead of awaited, so the coroutine stays on Unity's main thread.
    /// </summary>
    private IEnumerator SignUpAsync(string id = null, string username = null, string password = null)
    {
        creatingUserNow = true;
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        string targetId;
        if (id == null)
        {
            var parseUsersCountTask = ParseObject.GetQuery("UserCounter").FindAsync();
            while (!parseUsersCountTask.IsCompleted)
            {
                yield return null;
            }
            if (parseUsersCountTask.IsCanceled || parseUsersCountTask.IsFaulted)
            {
                ShowErrorNoInternet();
                FinishCreatingUser();
                yield break;
            }
            // Needs at least one UserCounter object to exist, since First throws on an empty
            // result.
            var resultObj = parseUsersCountTask.Result.First();
            var curVal = (long.Parse((string)resultObj["value"]) + 1).ToString();
            resultObj["value"] = curVal;
            var savingTask = resultObj.SaveAsync();
            while (!savingTask.IsCompleted)
            {
                yield return null;
            }
            if (savingTask.IsCanceled || savingTask.IsFaulted)
            {
                Debug.Log(savingTask.Exception?.Message);
                ShowErrorNoInternet();
                FinishCreatingUser();
                yield break;
            }
            targetId = curVal;
        }
        else
        {
            targetId = id;
        }
        yield return StartCoroutine(CreateParseUser(username, targetId, password));
        // A failed sign-up has already said so and finished.
        if (!creatingUserNow)
        {
            yield break;
        }
        FinishCreatingUser();
        ShowSecondaryPanelAndHide();
    }

    /// <summary>
    /// The Parse username is the id, and the nickname goes into a separate field. With no password
    /// the account gets "1", the same password GetParseProfile logs in with. Local UserData is
    /// filled only after the server sign-up succeeds, with zeroed counters and the default chip and
    /// coin balances.
    /// </summary>
    private IEnumerator CreateParseUser(string nickname, string id, string password = null)
    {
        var user = new ParseUser
        {
            Username = id,
            Password = password == null ? "1" : password
        };
        user["score"] = AchievementsManager.Instance.GetAchievementPoints();
        user["googlePlayId"] = string.Empty;
        user["lastActivityDate"] = DateTime.Now.ToString();
        user["experience"] = 0;
        user["nickname"] = nickname;
        var task = user.SignUpAsync();
        while (!task.IsCompleted)
        {
            yield return null;
        }
        if (task.IsCanceled || task.IsFaulted)
        {
            ShowErrorNoInternet();
            FinishCreatingUser();
            yield break;
        }
        UserData.Instance.Id = id;
        UserData.Instance.NickName = nickname;
        UserData.Instance.ChipsCount = DEFAULT_CHIPS_COUNT;
        UserData.Instance.CoinsCount = DEFAULT_COINS_COUNT;
        UserData.Instance.GamesAmount = 0;
        UserData.Instance.WinsAmount = 0;
        UserData.Instance.ExperienceAmount = 0;
    }

    private void ShowErrorNoInternet()
    {
        UIManager.Instance.ShowWindow(WindowType.ErrorWindow, new Dictionary<string, object> { { "body", LocalizationManager.Instance.GetLocalizedString("lbl_no_internet_body") }, { "header", LocalizationManager.Instance.GetLocalizedString("lbl_no_internet_header") } });
    }

    private void FinishCreatingUser()
    {
        UIManager.Instance.HideWindow(WindowType.LoadingWindow);
        creatingUserNow = false;
    }

	#region VISIBILITY METHODS
	/// <summary>
	/// A stored nickname means a profile already exists, so the window passes straight on to the
	/// secondary panel.
	/// </summary>
	public override void Show()
	{
        base.Show();
        UIManager.Instance.HideWindow(WindowType.SingleplayGameplayRightPanel);
        if (UserData.Instance.NickName != null)
        {
            ShowSecondaryPanelAndHide();
        }
	}

    /// <summary>
    /// Clears IsShown directly rather than calling this class's Hide, whose body would close the
    /// secondary panel just opened.
    /// </summary>
    private void ShowSecondaryPanelAndHide()
    {
        UIManager.Instance.ShowWindow(WindowType.SecondaryPanel);
        IsShown = false;
    }

	public override void Hide()
	{
		base.Hide();
        UIManager.Instance.HideWindow(WindowType.SecondaryPanel);
	}
	#endregion

    #region LOGIN VIA
    public void LoginViaGooglePlay()
    {
        Debug.Log("Login via google play");
        UIManager.Instance.ShowWindow(WindowType.LoadingWindow);
        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            Debug.Log("Connected, so get parse profile now");
            GetParseProfile();
        }
        else
        {
            Debug.Log("Going to connect");
            GooglePlayConnection.instance.connect();
            // A successful connection sets ConnectedToGooglePlay before the Parse lookup; any
            // other final state hides the loading window and shows the error.
            StartCoroutine(DoOnConnectingFinished(delegate
            {
                if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
                {
                    UserData.Instance.ConnectedToGooglePlay = true;
                    GetParseProfile();
                }
                else
                {
                    Debug.Log("Cant join google play");
                    UIManager.Instance.HideWindow(WindowType.LoadingWindow);
                    ShowErrorNoInternet();
                }
            }));
        }
    }

    /// <summary>
    /// Polls the connection state once per frame and runs doAct once it is no longer connecting,
    /// leaving doAct to check whether the attempt succeeded.
    /// </summary>
    private IEnumerator DoOnConnectingFinished(Action doAct)
    {
        while (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTING)
        {
            yield return null;
        }
        doAct();
    }

    private void GetParseProfile()
    {
        var nickname = GooglePlayManager.instance.player.name;
        var id = GooglePlayManager.instance.currentAccount;
        Debug.Log("Get parse profile " + id);
        // Both continuations run on the synchronization context captured here, which keeps the UI
        // calls, StartCoroutine and Invoke on the calling thread.
        ParseUser.Query.WhereEqualTo("username", id).FirstOrDefaultAsync().ContinueWith(t =>
        {
            if (t.IsCanceled || t.IsFaulted)
            {
                UIManager.Instance.HideWindow(WindowType.LoadingWindow);
                ShowErrorNoInternet();
            }
            else if (t.Result == null)
            {
                Debug.Log("Account with name " + id + " doesnt exist, so create it");
                // Passes no password, so the account gets "1" and matches the later LogInAsync
                // call.
                StartCoroutine(SignUpAsync(id, nickname));
            }
            else
            {
                Debug.Log("Account with name " + id + " exists");
                // Any user already logged in is logged out first, so the login below replaces that
                // session.
                if (ParseUser.CurrentUser != null)
                {
                    Debug.Log("Log out");
                    ParseUser.LogOut();
                }
                ParseUser.LogInAsync(id, "1").ContinueWith(x =>
                {
                    if (x.IsCanceled || x.IsFaulted)
                    {
                        UIManager.Instance.HideWindow(WindowType.LoadingWindow);
                        ShowErrorNoInternet();
                        return;
                    }
                    Debug.Log("Logged in");
                    UserData.Instance.InitDataFromParse(result =>
                    {
                        if (result)
                        {
                            Debug.Log("Data inited");
                            UIManager.Instance.HideWindow(WindowType.LoadingWindow);
                            Debug.Log("Loading window hiden");
                            // Invoke finds the method by its name string, so renaming
                            // ShowSecondaryPanelAndHide needs this string changed too.
                            Invoke("ShowSecondaryPanelAndHide", 1f);
                        }
                        else
                        {
                            UIManager.Instance.HideWindow(WindowType.LoadingWindow);
                            ShowErrorNoInternet();
                        }
                    });
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }, TaskScheduler.FromCurrentSynchronizationContext());
    }

    public void OnButtonLoginClicked()
    {
    }

    public void OnButtonRegisterCicked()
    {
    }
    #endregion
}
