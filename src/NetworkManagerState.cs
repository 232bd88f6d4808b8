/// <summary>
/// Where the network connection stands, as the multiplayer screens show it.
/// </summary>
public class NetworkManagerState
{
	public enum ConnectionState
	{
		Offline,
		Lobby,
		Room,
	}
}
