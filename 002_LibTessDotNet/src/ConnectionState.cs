using ExitGames.Client.Photon;

/// <summary>
/// Available states for the PhotonPeer / NetworkingPeer. Less granular than StatusCodes (which are from peer to peer).
/// </summary>
public enum ConnectionState
{
    /// <summary>
    /// Disconnected is 0, so a default value reads as Disconnected.
    /// </summary>
    Disconnected,
    Connecting,
    Connected,
    Disconnecting,
    InitializingApplication
}
