/// <summary>
/// Events that AI animations send to the behaviours running (an animation event's int value);
/// Unknown (0) is an event with no value set.
/// </summary>
public enum BehaviourAnimationEnum
{
	Invalid = -1,
	Unknown = 0,
	SeenSomethingReaction,
	HeardSomethingReaction,
	NoReaction,
	GotRadioOut,
	BeginRadioReport,
	PutRadioAway,
	ButtonPressed,
	InterrogationExecute,
	NoticedPickPocketed,
	Distract_Variation1,
}
