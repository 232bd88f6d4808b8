/// <summary>
/// Animator idle-type values; Stopping ends the idle that is playing.
/// </summary>
public enum AnimationIdleType
{
	Stopping = -1
}
