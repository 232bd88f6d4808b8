using System.Collections.Generic;

/// <summary>
/// Hands every reported stats event to each registered listener (jobs, achievements, HUD,
/// analytics, kill streaks).
/// </summary>
public static class StatEventSystem
{
	private static readonly List<IStatsEventListener> m_listeners = new List<IStatsEventListener>();

	public static void RegisterStatsEventListener(IStatsEventListener listener)
	{
		if (!m_listeners.Contains(listener))
		{
			m_listeners.Add(listener);
		}
	}

	public static void UnregisterStatsEventListener(IStatsEventListener listener)
	{
		m_listeners.Remove(listener);
	}

	public static void ReportStat(StatsEvent statEvent, PlayerControl player = null, StatEventMetaData metaData = null)
	{
		if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.StatEventSystem))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.StatEventSystem, "ReportStat {0} player {1} {2}", statEvent, player, metaData);
		}
		// A copy, so a listener may register or unregister while the event is handed out.
		IStatsEventListener[] listeners = m_listeners.ToArray();
		for (int i = 0; i < listeners.Length; i++)
		{
			listeners[i].StatsEventHappened(statEvent, player, metaData);
		}
	}
}
