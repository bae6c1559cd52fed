// Stand-in for Photon PUN (no game server here): rooms, lobby entries, room options and players.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
    public string name = string.Empty;
}

public class RoomOptions
{
    public int maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

/// <summary>A room as the lobby lists it: name, state and the properties listed for the lobby.</summary>
public class RoomInfo
{
    protected internal int listedPlayerCount;

    protected internal RoomInfo() { }

    public string name { get; protected internal set; }
    public Hashtable customProperties { get; protected internal set; } = new Hashtable();
    public bool open { get; set; } = true;
    public bool visible { get; set; } = true;
    public int maxPlayers { get; set; }
    public virtual int playerCount { get { return listedPlayerCount; } }

    public override string ToString() { return "Room '" + name + "' " + playerCount + "/" + maxPlayers; }
}

/// <summary>A live room of the in-process lobby, with its players and master client.</summary>
public class Room : RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal int masterClientId = -1;
    internal int nextActorId = 1;
    private readonly string[] propertiesListedInLobby;

    protected internal Room(string roomName, RoomOptions options)
    {
        options = options ?? new RoomOptions();
        name = roomName;
        maxPlayers = options.maxPlayers;
        propertiesListedInLobby = options.customRoomPropertiesForLobby ?? new string[0];
        customProperties.MergeFrom(options.customRoomProperties);
    }

    public override int playerCount { get { return players.Count; } }

    /// <summary>Merges the properties (null removes a key); players in the room get OnPhotonCustomRoomPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        customProperties.MergeFrom(propertiesToSet);
        if (PhotonNetwork.inRoom && PhotonNetwork.room == this)
            InProcessLobby.Later(() => InProcessLobby.Send("OnPhotonCustomRoomPropertiesChanged", propertiesToSet));
    }

    /// <summary>The entry that the lobby lists: a copy holding only the lobby-listed properties.</summary>
    internal RoomInfo ToLobbyInfo()
    {
        var info = new RoomInfo { name = name, open = open, visible = visible, maxPlayers = maxPlayers, listedPlayerCount = players.Count };
        foreach (var key in propertiesListedInLobby)
            if (customProperties.ContainsKey(key)) info.customProperties[key] = customProperties[key];
        return info;
    }
}

public class PhotonPlayer
{
    public readonly bool isLocal;

    public PhotonPlayer(bool isLocal, int actorID, string name)
    {
        this.isLocal = isLocal;
        ID = actorID;
        this.name = name;
    }

    protected internal PhotonPlayer(bool isLocal, int actorID, Hashtable properties) : this(isLocal, actorID, string.Empty)
    {
        customProperties.MergeFrom(properties);
    }

    /// <summary>Actor number in the current room; -1 outside a room.</summary>
    public int ID { get; internal set; }
    public string name { get; set; }
    public Hashtable customProperties { get; protected internal set; } = new Hashtable();

    /// <summary>Merges the properties (null removes a key); sends OnPhotonPlayerPropertiesChanged(object[] {player, props}).</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        customProperties.MergeFrom(propertiesToSet);
        var room = PhotonNetwork.room;
        if (isLocal || (room != null && room.players.Contains(this)))
            InProcessLobby.Later(() => InProcessLobby.Send("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, propertiesToSet }));
    }

    public override string ToString() { return "#" + ID + " '" + name + "'" + (isLocal ? " (local)" : ""); }
}
