// Stand-in for Photon PUN (no game server here): the in-process lobby that plays the server's part,
// its message delivery, and the host's API for rooms and players "from other clients".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using UnityEngine;

public static class InProcessLobby
{
    public struct SentRpc
    {
        public readonly string MethodName;
        public readonly PhotonTargets Target;
        public readonly object[] Parameters;
        public SentRpc(string methodName, PhotonTargets target, object[] parameters) { MethodName = methodName; Target = target; Parameters = parameters; }
    }

    private static readonly List<Room> rooms = new List<Room>();
    private static readonly Queue<Action> queue = new Queue<Action>();
    private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
    private static PhotonLoop loop;

    /// <summary>Every room on the "server", this client's and others'.</summary>
    public static IReadOnlyList<Room> Rooms { get { return rooms; } }
    /// <summary>Every RPC this client sent, in order.</summary>
    public static readonly List<SentRpc> SentRpcs = new List<SentRpc>();

    /// <summary>Adds a room made by another client, holding remote players (the first is its master client).</summary>
    public static Room AddRoom(string name, RoomOptions options, params string[] playerNames)
    {
        if (Find(name) != null) throw new ArgumentException("A room named '" + name + "' exists already");
        var room = new Room(name, options);
        rooms.Add(room);
        foreach (var playerName in playerNames ?? new string[0]) AddPlayer(room, playerName);
        return room;
    }

    /// <summary>A remote player joins the room; a local client inside it gets OnPhotonPlayerConnected.</summary>
    public static PhotonPlayer AddPlayer(Room room, string name, Hashtable properties = null)
    {
        var player = new PhotonPlayer(false, room.nextActorId++, name);
        player.customProperties.MergeFrom(properties);
        room.players.Add(player);
        if (room.players.Count == 1) room.masterClientId = player.ID;
        if (PhotonNetwork.inRoom && PhotonNetwork.room == room) Later(() => Send("OnPhotonPlayerConnected", player));
        return player;
    }

    /// <summary>A player leaves the room: the next player becomes master, an empty room is removed, a local client
    /// inside gets OnPhotonPlayerDisconnected.</summary>
    public static void RemovePlayer(Room room, PhotonPlayer player)
    {
        if (!room.players.Remove(player)) return;
        bool watched = PhotonNetwork.inRoom && PhotonNetwork.room == room;
        if (room.players.Count == 0) { rooms.Remove(room); return; }
        if (watched) Later(() => Send("OnPhotonPlayerDisconnected", player));
        if (room.masterClientId == player.ID)
        {
            var master = room.players[0];
            room.masterClientId = master.ID;
            if (watched) Later(() => Send("OnMasterClientSwitched", master));
        }
    }

    /// <summary>An RPC from another client arrives: it runs on the [RPC] methods of every PhotonView's GameObject.</summary>
    public static void ReceiveRpc(string methodName, params object[] parameters)
    {
        foreach (var go in UnityEngine.Object.FindObjectsOfType<PhotonView>().Select(v => v.gameObject).Distinct().ToList())
            ExecuteRpc(go, methodName, parameters ?? new object[0]);
    }

    /// <summary>The connection drops: the client leaves its room (keeping its last copy as PhotonNetwork.room, not inRoom)
    /// and is disconnected; OnConnectionFail and OnDisconnectedFromPhoton follow on the next frame.</summary>
    public static void DropConnection()
    {
        var state = PhotonNetwork.networkingPeer.State;
        if (state == PeerState.PeerCreated || state == PeerState.Disconnected) return;
        PhotonNetwork.Drop(false);
        Later(() => { Send("OnConnectionFail"); Send("OnDisconnectedFromPhoton"); });
    }

    /// <summary>Forgets every room, pending callback and sent RPC; the client is new and disconnected.
    /// Runs by itself when the engine's reset destroys the stand-in's loop object.</summary>
    public static void Reset()
    {
        PhotonNetwork.Drop(true);
        rooms.Clear();
        queue.Clear();
        SentRpcs.Clear();
    }

    internal static Room Find(string name) { return rooms.FirstOrDefault(r => r.name == name); }

    internal static void Register(Room room) { rooms.Add(room); }

    /// <summary>Runs the action on a later frame of the player loop (in order).</summary>
    internal static void Later(Action action)
    {
        queue.Enqueue(action);
        if (loop == null) loop = new GameObject("PhotonInProcessLoop").AddComponent<PhotonLoop>();
    }

    internal static void RunQueued()
    {
        for (int n = queue.Count; n > 0 && queue.Count > 0; n--) queue.Dequeue()();
    }

    internal static void LoopDestroyed(PhotonLoop destroyed)
    {
        if (!ReferenceEquals(loop, destroyed)) return;
        loop = null;
        Reset();
    }

    /// <summary>Sends a callback by name to every script on active objects, as PUN does (through the engine stand-in).</summary>
    internal static void Send(string message, params object[] args) { Engine.SendMessageToAll(message, args); }

    /// <summary>Calls the [RPC] methods named methodName on the GameObject's MonoBehaviours.</summary>
    internal static void ExecuteRpc(GameObject target, string methodName, object[] parameters)
    {
        bool found = false;
        foreach (var behaviour in target.GetComponents<MonoBehaviour>())
        {
            var method = FindMethod(behaviour.GetType(), methodName, true);
            if (method == null || method.GetParameters().Length != parameters.Length) continue;
            found = true;
            try { method.Invoke(behaviour, parameters); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        if (!found) Debug.LogError("PhotonView: no [RPC] method " + methodName + " with " + parameters.Length + " parameter(s) on " + target.name);
    }

    private static MethodInfo FindMethod(Type type, string name, bool rpc)
    {
        var key = type.FullName + "." + name + (rpc ? "/rpc" : "");
        MethodInfo found;
        if (methodCache.TryGetValue(key, out found)) return found;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && (!rpc || m.IsDefined(typeof(RPCAttribute), false)));
        return methodCache[key] = found;
    }
}

/// <summary>The hidden object whose Update delivers the lobby's answers on the player loop.</summary>
internal sealed class PhotonLoop : MonoBehaviour
{
    private void Update() { InProcessLobby.RunQueued(); }
    private void OnDestroy() { InProcessLobby.LoopDestroyed(this); }
}
