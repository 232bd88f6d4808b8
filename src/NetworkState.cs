/// <summary>
/// A reading of the network connection state, and whether it differs from the previous reading.
/// </summary>
public class NetworkState
{
	public NetworkManagerState.ConnectionState connectionState;
	private readonly bool m_changed;

	public NetworkState(NetworkManagerState.ConnectionState connectionState, NetworkManagerState.ConnectionState previousState)
	{
		this.connectionState = connectionState;
		m_changed = connectionState != previousState;
	}

	public bool HasChanged()
	{
		return m_changed;
	}
}
