using System.Collections.Generic;

/// <summary>
/// Unlocks PSN trophies; each is unlocked once.
/// </summary>
public class SonyNpTrophy
{
	private readonly HashSet<TrophySystem.Trophy> m_unlocked = new HashSet<TrophySystem.Trophy>();

	public void AwardTrophy(TrophySystem.Trophy trophy, UserManager.Player player)
	{
		if (m_unlocked.Add(trophy))
		{
			OnScreenLog.Add("Trophy unlocked: " + trophy);
		}
	}
}
