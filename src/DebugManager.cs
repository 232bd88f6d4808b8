/// <summary>
/// Debug switches of the game; off unless a debug tool turns them on.
/// </summary>
public static class DebugManager
{
	/// <summary>
	/// Treats every safe house unlock as reached.
	/// </summary>
	public static bool UnlockSafehouseEnabled;
}
