/// <summary>
/// The game's copy of Photon's ConnectionState, with the same numbers (NetManager casts it).
/// </summary>
public enum NetConnectionState
{
	Disconnected = (int)ConnectionState.Disconnected,
	Connecting = (int)ConnectionState.Connecting,
	Connected = (int)ConnectionState.Connected,
	Disconnecting = (int)ConnectionState.Disconnecting,
	InitializingApplication = (int)ConnectionState.InitializingApplication,
}
