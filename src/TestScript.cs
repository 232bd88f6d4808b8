/// <summary>
/// Hooks for automated test runs, which read back what the run produced.
/// </summary>
public static class TestScript
{
	public enum ResultCode
	{
		Success,
		ErrorBuildVanillaVersionsFailedDownloadServerVersions,
		ErrorBuildVanillaVersionsFailedSaveVersion,
		ErrorBuildVanillaVersionsFailedSaveVanillaVersions,
	}

	/// <summary>
	/// A run that builds the vanilla versions file from the server's versions sets
	/// saveVanillaVersions; the patchables system reports its result here.
	/// </summary>
	public static class BuildVanillaVersions
	{
		public static ResultCode result = ResultCode.Success;
		public static bool saveVanillaVersions = false;
	}
}
