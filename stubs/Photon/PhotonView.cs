// Stand-in for Photon PUN (no game server here): PhotonView's RPCs and the RPC attribute.
using System;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class RPCAttribute : Attribute { }

public class PhotonView : MonoBehaviour
{
    /// <summary>
    /// Sends an RPC to the room. It runs at once on this client's [RPC] methods of that name on this GameObject when
    /// the targets include this client (All..., or MasterClient while it is the master); Others reach no one here.
    /// Every send is recorded in InProcessLobby.SentRpcs.
    /// </summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        parameters = parameters ?? new object[0];
        if (!PhotonNetwork.inRoom)
        {
            Debug.LogError("PhotonView.RPC " + methodName + ": RPCs can be sent only in a room");
            return;
        }
        InProcessLobby.SentRpcs.Add(new InProcessLobby.SentRpc(methodName, target, parameters));
        bool local = target != PhotonTargets.Others && target != PhotonTargets.OthersBuffered
            && (target != PhotonTargets.MasterClient || PhotonNetwork.isMasterClient);
        if (local) InProcessLobby.ExecuteRpc(gameObject, methodName, parameters);
    }
}
