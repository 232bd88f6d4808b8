using System;
using System.Diagnostics;

/// <summary>
/// Time stamps for network logs and time-outs: local milliseconds since start, wall-clock stamps,
/// and which Photon server the client is on.
/// </summary>
public class NetTimeManager
{
	private static readonly NetTimeManager m_instance = new NetTimeManager();
	private readonly Stopwatch m_clock = Stopwatch.StartNew();

	public static NetTimeManager Instance
	{
		get { return m_instance; }
	}

	public bool MasterServerActive { get; set; }
	public bool LobbyServerActive { get; set; }
	public bool RoomServerActive { get; set; }

	public uint GetLocalTimeInMS()
	{
		return (uint)m_clock.ElapsedMilliseconds;
	}

	public string GetLocalMachineTimeStamp()
	{
		return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
	}

	public string GetLocalTimeBriefStamp()
	{
		return DateTime.Now.ToString("HH:mm:ss.fff");
	}

	public string GetServerTimeMode()
	{
		return RoomServerActive ? "Room" : LobbyServerActive ? "Lobby" : MasterServerActive ? "Master" : "Local";
	}

	/// <summary>
	/// Milliseconds by the server clock; the one local server shares this machine's clock.
	/// </summary>
	public string GetServerTimeStamp()
	{
		return GetLocalTimeInMS().ToString();
	}
}
