using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The level's end bonuses: no alarm raised, nobody hurt, never seen, and escaped. It watches the
/// stats events during the level and, when a mission ends in success, pays the earned ones into
/// the shared score.
/// </summary>
public class EndOfLevelBonuses : MonoBehaviour, IStatsEventListener
{
	private bool m_alarmRaised;
	private bool m_playerDamaged;
	private bool m_playerSeen;
	private readonly HashSet<PlayerScoreTracking.ScoreEvent> m_awarded = new HashSet<PlayerScoreTracking.ScoreEvent>();

	private void OnEnable()
	{
		StatEventSystem.RegisterStatsEventListener(this);
	}

	private void OnDisable()
	{
		StatEventSystem.UnregisterStatsEventListener(this);
	}

	void IStatsEventListener.StatsEventHappened(StatsEvent statEvent, PlayerControl player, StatEventMetaData metaData)
	{
		switch (statEvent)
		{
			case StatsEvent.AlarmsTriggered:
			case StatsEvent.HitSquadTriggered:
				m_alarmRaised = true;
				break;
			case StatsEvent.PlayerDamaged:
				m_playerDamaged = true;
				break;
			case StatsEvent.SeenByEnemy:
			case StatsEvent.SeenByCamera:
				m_playerSeen = true;
				break;
		}
	}

	public void AwardEndOfLevelBonuses(bool success)
	{
		m_awarded.Clear();
		if (!success)
		{
			return;
		}
		Award(PlayerScoreTracking.ScoreEvent.EscapedBonus);
		if (!m_alarmRaised)
		{
			Award(PlayerScoreTracking.ScoreEvent.NoAlarmsBonus);
		}
		if (!m_playerDamaged)
		{
			Award(PlayerScoreTracking.ScoreEvent.NoDamageBonus);
		}
		if (!m_playerSeen)
		{
			Award(PlayerScoreTracking.ScoreEvent.NotSeenBonus);
		}
	}

	public bool BonusAwarded(PlayerScoreTracking.ScoreEvent bonus)
	{
		return m_awarded.Contains(bonus);
	}

	private void Award(PlayerScoreTracking.ScoreEvent bonus)
	{
		m_awarded.Add(bonus);
		PlayerScoreTracking scoreTracking = PersistentScripts.PlayerScoreTracking.value(true);
		if (scoreTracking != null)
		{
			// -1: shared money only, not one player's.
			scoreTracking.AddScore(bonus, -1);
		}
	}
}
