/// <summary>
/// Times each level load, from the start of scene loading to Loaded, for the network load log.
/// </summary>
public static class NetPhotonTrafficStats
{
	private static uint m_loadStartMS;

	public static void OnLevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		uint now = NetTimeManager.Instance.GetLocalTimeInMS();
		if (state == LevelData.LevelLoadState.LoadingScene)
		{
			m_loadStartMS = now;
		}
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetLevelLoadState))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetLevelLoadState, "NetPhotonTrafficStats: {0} after {1} ms", state, now - m_loadStartMS);
		}
	}
}
