// Stand-in for Photon PUN: its enums (PUN's own order; DisconnectCause numbered as the game's NetDisconnectCause reads it).
public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

public enum ClientState
{
    Uninitialized, PeerCreated, Connecting, Connected, Queued, Authenticated, JoinedLobby, DisconnectingFromMasterserver,
    ConnectingToGameserver, ConnectedToGameserver, Joining, Joined, Leaving, DisconnectingFromGameserver,
    ConnectingToMasterserver, QueuedComingFromGameserver, Disconnecting, Disconnected, ConnectedToMaster,
    ConnectingToNameServer, ConnectedToNameServer, DisconnectingFromNameServer, Authenticating, AuthenticatedQueue
}

public enum ServerConnection { MasterServer, GameServer, NameServer }

public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public enum LobbyType : byte { Default = 0, SqlLobby = 2, AsyncRandomLobby = 3 }

/// <summary>
/// PUN gives these the values of its status codes, not 0 to 11.
/// </summary>
public enum DisconnectCause
{
    DisconnectByServerUserLimit = 0, ExceptionOnConnect = 1, DisconnectByServerTimeout = 2, DisconnectByServerLogic = 3,
    Exception = 4, InvalidAuthentication = 5, MaxCcuReached = 6, InvalidRegion = 7, SecurityExceptionOnConnect = 8,
    DisconnectByClientTimeout = 9, InternalReceiveException = 10, AuthenticationTicketExpired = 11
}
