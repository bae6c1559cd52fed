// Stand-in for Photon PUN (no game server here): PhotonNetwork's client calls, served by the in-process lobby.
using System;
using System.Linq;
using UnityEngine;

public enum PeerState { PeerCreated, Connecting, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public class NetworkingPeer
{
    public PeerState State { get; internal set; }
}

/// <summary>
/// The client: connecting takes a frame or two (OnConnectedToPhoton, OnConnectedToMaster, then OnJoinedLobby);
/// creating, joining and leaving rooms answer on the next frame. Callbacks go out as messages to every MonoBehaviour.
/// </summary>
public static class PhotonNetwork
{
    private static readonly NetworkingPeer peer = new NetworkingPeer();

    public static NetworkingPeer networkingPeer { get { return peer; } }
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, string.Empty);
    public static Room room { get; private set; }

    public static string playerName { get { return player.name; } set { player.name = value; } }
    public static bool connecting { get { return peer.State == PeerState.Connecting; } }
    public static bool connected
    {
        get
        {
            var s = peer.State;
            return s != PeerState.PeerCreated && s != PeerState.Connecting && s != PeerState.Disconnecting && s != PeerState.Disconnected;
        }
    }
    public static bool inRoom { get { return peer.State == PeerState.Joined && room != null; } }
    public static bool isMasterClient { get { return inRoom && room.masterClientId == player.ID; } }
    public static PhotonPlayer[] playerList { get { return inRoom ? room.players.ToArray() : new[] { player }; } }

    private static bool CanEnterRoom
    {
        get { var s = peer.State; return s == PeerState.ConnectedToMaster || s == PeerState.JoinedLobby || s == PeerState.Leaving; }
    }

    /// <summary>
    /// The gameVersion argument is ignored here. In PUN it keeps clients of different versions
    /// apart, and connecting also reads the project's server settings, which this code does not do.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (peer.State != PeerState.PeerCreated && peer.State != PeerState.Disconnected)
        {
            Debug.LogError("ConnectUsingSettings: can connect only while disconnected (state " + peer.State + ")");
            return false;
        }
        peer.State = PeerState.Connecting;
        InProcessLobby.Later(() =>
        {
            if (peer.State != PeerState.Connecting) return;
            peer.State = PeerState.ConnectedToMaster;
            InProcessLobby.Send("OnConnectedToPhoton");
            InProcessLobby.Send("OnConnectedToMaster");
            InProcessLobby.Later(() =>
            {
                if (peer.State != PeerState.ConnectedToMaster) return;
                peer.State = PeerState.JoinedLobby;
                InProcessLobby.Send("OnJoinedLobby");
            });
        });
        return true;
    }

    /// <summary>The lobby's open and visible rooms, as lobby entries (lobby-listed properties only).</summary>
    public static RoomInfo[] GetRoomList()
    {
        if (!connected) return new RoomInfo[0];
        // Closed rooms are left out of this list, unlike PUN, where a room that is not open is
        // still listed in the lobby and only joining it fails. The list is also built fresh from
        // the live rooms on each call, while PUN returns the list it last received from the lobby.
        return InProcessLobby.Rooms.Where(r => r.open && r.visible).Select(r => r.ToLobbyInfo()).ToArray();
    }

    /// <summary>Creates a room (an empty name gets a unique one); the creator is its master client.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // The typedLobby argument is ignored here, unlike PUN, which lists the new room in that
        // lobby.
        if (!BeginJoining("CreateRoom")) return false;
        InProcessLobby.Later(() =>
        {
            if (peer.State != PeerState.Joining) return;
            var name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
            if (InProcessLobby.Find(name) != null)
            {
                peer.State = PeerState.JoinedLobby;
                InProcessLobby.Send("OnPhotonCreateRoomFailed", (object)new object[] { (short)32766, "A game with the specified id already exist." });
                return;
            }
            var created = new Room(name, roomOptions);
            InProcessLobby.Register(created);
            Enter(created);
            InProcessLobby.Send("OnCreatedRoom");
            InProcessLobby.Send("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!BeginJoining("JoinRoom")) return false;
        InProcessLobby.Later(() =>
        {
            if (peer.State != PeerState.Joining) return;
            var target = InProcessLobby.Find(roomName);
            short code = target == null ? (short)32758 : !target.open ? (short)32764 : target.maxPlayers > 0 && target.playerCount >= target.maxPlayers ? (short)32765 : (short)0;
            if (code != 0)
            {
                peer.State = PeerState.JoinedLobby;
                var message = code == 32758 ? "Game does not exist" : code == 32764 ? "Game closed" : "Game full";
                InProcessLobby.Send("OnPhotonJoinRoomFailed", (object)new object[] { code, message });
                return;
            }
            Enter(target);
            InProcessLobby.Send("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>Leaves the room at once (an empty room is removed); OnLeftRoom follows on the next frame.</summary>
    public static bool LeaveRoom()
    {
        if (!inRoom)
        {
            room = null;
            return false;
        }
        ExitRoom();
        peer.State = PeerState.Leaving;
        InProcessLobby.Later(() =>
        {
            if (peer.State == PeerState.Leaving) peer.State = PeerState.JoinedLobby;
            InProcessLobby.Send("OnLeftRoom");
        });
        return true;
    }

    private static bool BeginJoining(string operation)
    {
        if (!CanEnterRoom)
        {
            Debug.LogError(operation + ": not possible in state " + peer.State);
            return false;
        }
        peer.State = PeerState.Joining;
        return true;
    }

    private static void Enter(Room target)
    {
        player.ID = target.nextActorId++;
        target.players.Add(player);
        if (target.players.Count == 1) target.masterClientId = player.ID;
        room = target;
        peer.State = PeerState.Joined;
    }

    private static void ExitRoom()
    {
        if (room == null) return;
        var left = room;
        room = null;
        InProcessLobby.RemovePlayer(left, player);
        player.ID = -1;
    }

    /// <summary>Connection lost without a goodbye (the host's DropConnection) or the stand-in reset.</summary>
    internal static void Drop(bool newLocalPlayer)
    {
        var last = room;
        ExitRoom();
        // A dropped client keeps its last room's data (the game reads the room's time while it reconnects).
        if (!newLocalPlayer) room = last;
        peer.State = newLocalPlayer ? PeerState.PeerCreated : PeerState.Disconnected;
        if (newLocalPlayer) player = new PhotonPlayer(true, -1, string.Empty);
    }
}
