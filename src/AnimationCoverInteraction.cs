/// <summary>
/// Values of the animator's CoverInteraction.
/// </summary>
public enum AnimationCoverInteraction
{
	Default,
	Enter,
	Exit
}
