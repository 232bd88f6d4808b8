/// <summary>
/// The game's copy of Photon's detailed client state, with the same numbers (NetManager casts it).
/// </summary>
public enum NetPeerState
{
	/// <summary>
	/// Each member is cast from Photon's ClientState, and NetManager casts back. Names and numbers
	/// must match Photon's. A Photon state missing here shows up as an unnamed number.
	/// </summary>
	Uninitialized = (int)ClientState.Uninitialized,
	PeerCreated = (int)ClientState.PeerCreated,
	Queued = (int)ClientState.Queued,
	Authenticated = (int)ClientState.Authenticated,
	JoinedLobby = (int)ClientState.JoinedLobby,
	DisconnectingFromMasterserver = (int)ClientState.DisconnectingFromMasterserver,
	ConnectingToGameserver = (int)ClientState.ConnectingToGameserver,
	ConnectedToGameserver = (int)ClientState.ConnectedToGameserver,
	Joining = (int)ClientState.Joining,
	Joined = (int)ClientState.Joined,
	Leaving = (int)ClientState.Leaving,
	DisconnectingFromGameserver = (int)ClientState.DisconnectingFromGameserver,
	ConnectingToMasterserver = (int)ClientState.ConnectingToMasterserver,
	QueuedComingFromGameserver = (int)ClientState.QueuedComingFromGameserver,
	Disconnecting = (int)ClientState.Disconnecting,
	Disconnected = (int)ClientState.Disconnected,
	ConnectedToMaster = (int)ClientState.ConnectedToMaster,
	ConnectingToNameServer = (int)ClientState.ConnectingToNameServer,
	ConnectedToNameServer = (int)ClientState.ConnectedToNameServer,
	DisconnectingFromNameServer = (int)ClientState.DisconnectingFromNameServer,
	Authenticating = (int)ClientState.Authenticating,
	Connecting = (int)ClientState.Connecting,
	Connected = (int)ClientState.Connected,
	AuthenticatedQueue = (int)ClientState.AuthenticatedQueue,
}
