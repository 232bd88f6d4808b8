/// <summary>
/// Animator int values of the melee, takedown and threaten interactions; 0 is always none.
/// </summary>
public static class AnimatedObj
{
	public enum MeleeInteraction
	{
		MeleeInteraction_None,
		MeleeInteraction_Unarmed,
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
