/// <summary>
/// The old name of the node animations: AnimationState_None is AnimatedAction.Animation.None.
/// </summary>
public static class AnimationStateEnum
{
	public const AnimatedAction.Animation AnimationState_None = AnimatedAction.Animation.None;
}
