/// <summary>
/// Animator int values of the melee, takedown and threaten interactions. A gun melee sets MeleeInteraction_None (-1),
/// which the animator plays by the held weapon type; 0 is the resting value the resets write.
/// </summary>
public static class AnimatedObj
{
	public enum MeleeInteraction
	{
		MeleeInteraction_None = -1,
		MeleeInteraction_Unarmed = 1,
		MeleeInteraction_ShortWeapon
	}

	public enum MeleeReaction
	{
		MeleeReaction_GunMelee = 1
	}

	public enum TakeDownInteraction
	{
		TakeDownInteraction_Quiet = 1,
		TakeDownInteraction_QuietChair,
		TakeDownInteraction_Loud
	}

	public enum TakeDownReaction
	{
		TakeDownReaction_Quiet = 1,
		TakeDownReaction_ChairStandQuiet,
		TakeDownReaction_Loud
	}

	public enum ThreatenInteraction
	{
		ThreatenInteraction_None,
		ThreatenInteraction_Start
	}

	public enum ThreatenReaction
	{
		ThreatenReaction_Cower = 1
	}
}
