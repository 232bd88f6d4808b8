/// <summary>
/// Where a file is kept: player saves, files downloaded from the server, or temporary session data.
/// </summary>
public enum mountPoint
{
	saveData,
	downloadData,
	tempData,
}
