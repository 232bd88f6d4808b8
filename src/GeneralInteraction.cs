/// <summary>
/// Values of the animator's GeneralInteraction for AI.
/// </summary>
public enum GeneralInteraction
{
	None,
	CheckPockets
}
