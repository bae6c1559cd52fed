/*
 * Publishes the local player's multiplayer state as Photon custom properties. Awake sets the
 * Photon name from the stored nickname, resets the counters and subscribes AddScore to the
 * tiles-connected event. Setting IsReady, PuzzlesCount or Score goes through
 * UpdateCustomProperties, which sends the full property set so other clients see the change. Wins
 * and games are copied from UserData only when ResetProperties runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;

public class Player : IWSingletonMonoBehaviourAuto<Player>
{
    public const string IS_READY_PROPERTY_NAME = "isReady";
    public const string SCORE_PROPERTY_NAME = "score";
    public const string GAMES_PROPERTY_NAME = "games";
    public const string WINS_PROPERTY_NAME = "wins";
    public const string PLAYER_ID_PROPERTY_NAME = "player_id";

    private bool isReady;
    private int puzzlesCount;
    private int score;
    private int wins;
    private int games;

    public bool IsReady
    {
        get
        {
            return isReady;
        }
        set
        {
            isReady = value;
            UpdateCustomProperties();
        }
    }

    public int PuzzlesCount
    {
        get
        {
            return puzzlesCount;
        }
        set
        {
            puzzlesCount = value;
            // This republishes the other properties; puzzlesCount is not among the published keys
            // and stays local.
            UpdateCustomProperties();
        }
    }

    public int Score
    {
        get
        {
            return score;
        }
        set
        {
            score = value;
            UpdateCustomProperties();
        }
    }

    public string Name
    {
        get
        {
            return PhotonNetwork.playerName;
        }
        set
        {
            PhotonNetwork.playerName = value;
        }
    }

    void Awake()
    {
        base.Awake();

        // Goes through the Name setter, which writes PhotonNetwork.playerName.
        Name = UserData.Instance.NickName;
        ResetProperties();

        GameEventsManager.Instance.AddActionToEvent(GameEventType.TilesConnected, AddScore);
    }

    public void ResetProperties()
    {
        isReady = false;
        puzzlesCount = 0;
        score = 0;
        // wins and games have no setters here, so they only refresh from UserData on reset.
        wins = UserData.Instance.WinsAmount;
        games = UserData.Instance.GamesAmount;

        UpdateCustomProperties();
    }

    private void AddScore(Dictionary<string, object> paramters)
    {
        if (OnlineGameManager.Instance.GameStarted)
        {
            // Uses the Score setter rather than the field, so each connection during a started
            // game is published at once; connections before the game starts are ignored.
            Score++;
        }
    }

    private void UpdateCustomProperties()
    {
        PhotonPlayer player = PhotonNetwork.player;
        // A fresh table holding all five keys is built on every call, so each update resends every
        // value.
        ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();

        hash.Add(IS_READY_PROPERTY_NAME, isReady);
        hash.Add(SCORE_PROPERTY_NAME, score);
        hash.Add(WINS_PROPERTY_NAME, wins);
        hash.Add(GAMES_PROPERTY_NAME, games);
        // The id is read from UserData at send time rather than cached.
        hash.Add(PLAYER_ID_PROPERTY_NAME, UserData.Instance.Id);

        player.SetCustomProperties(hash);
    }
}
