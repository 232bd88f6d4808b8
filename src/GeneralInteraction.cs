/// <summary>
/// Values of the animator's GeneralInteraction for AI. CheckPockets takes a value of its own: the trigger actions
/// (TriggerActionAnimation) use 1 to 3 and 7, sitting 5 and 8, the reactions 12 and up.
/// </summary>
public enum GeneralInteraction
{
	None,
	CheckPockets = 9
}
