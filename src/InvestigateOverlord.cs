/*
 * Coordinates investigations across zones through the static Instance set in Awake. Every
 * registered investigation is tracked. One coming from outside a zone raises that zone's counter,
 * capped at 3, and the counter sets how many investigators are wanted there. So a second or later
 * one makes investigations aggressive and summons normal AI as backup until the count is met. The
 * zone manager is fetched when the level finishes loading and must be set before such a
 * registration.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvestigateOverlord : MonoBehaviour, ILevelState
{
	private const int m_maxInvestigatesPerZone = 3;
	private const float m_threatLevelPerInvestigator = 0.999f; // a 0.999 instead of 1 to allow for fluctuations in the actual threat level (vision in/out, etc)

	ZoneManager m_zoneManager;
	/// <summary>
	/// Maps a zone id to its investigation level, which is 1 to 3 once set.
	/// </summary>
	Dictionary<int, int> m_investigateThreatLevelInZones = new Dictionary<int, int>();

	HashSet<Investigate> m_currentInvestigates = new HashSet<Investigate>();

	public static InvestigateOverlord Instance = null;

	void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		if (state == LevelData.LevelLoadState.Loaded)
		{
			m_zoneManager = ZoneManager.Instance;
		}
	}

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		Instance = null;
	}

	public void RegisterInvestigate(Investigate investigate)
	{
		m_currentInvestigates.Add(investigate);

		switch (investigate.reason)
		{
			case Investigate.Reason.FromOutsideTheZone:
				int zoneID = m_zoneManager.GetClosestZone(investigate.targetPos, 2, 10);

				int threatLevel = 0;
				m_investigateThreatLevelInZones.TryGetValue(zoneID, out threatLevel);
				// Example: a zone at 0 becomes 1 with no extras. The next such investigation
				// raises it to 2, turns aggressive and wants 2 investigators. At 3, further ones
				// stay at 3.
				int newLevel = Mathf.Min(threatLevel + 1, m_maxInvestigatesPerZone);
				m_investigateThreatLevelInZones[zoneID] = newLevel;

				if (newLevel > 1)
				{
					investigate.SetAggresiveInvestigate();
				}

				CheckCreateExtraInvestigates(investigate, zoneID);
			break;
		}

	}

	public void UnregisterInvestigate(Investigate investigate)
	{
		m_currentInvestigates.Remove(investigate);
	}

	void CheckCreateExtraInvestigates(Investigate originalInvestigate, int zoneID)
	{
		int threatLevelZone = 0;
		m_investigateThreatLevelInZones.TryGetValue(zoneID, out threatLevelZone);
		int numDesiredInvestigators = threatLevelZone;

		if (numDesiredInvestigators > 1)
		{
			// Starts at 1 for the original; each other tracked investigation whose target lies in
			// the same zone adds one and is made aggressive too.
			int numCurrentInvestigates = 1;

			foreach (Investigate investigate in m_currentInvestigates)
			{
				if (investigate != originalInvestigate)
				{
					int currentZoneID = m_zoneManager.GetClosestZone(investigate.targetPos, 2, 10);
					if (currentZoneID == zoneID)
					{
						numCurrentInvestigates++;
						investigate.SetAggresiveInvestigate(); // the original may not still be in an aggresive mode
					}
				}
			}

			if (numCurrentInvestigates < numDesiredInvestigators)
			{
				Helpers.ProcessClosestObjectsByPathLength<AI>(
					originalInvestigate.targetPos,
					AIManager.all_AI, Helpers.GetPosition,
					true,
					ai => (ai != null) && (ai.gameObject != this.gameObject) && ai.gameObject.activeInHierarchy && ai.IsConsciousNotStunned(),
					ais =>
					{
						if (ais != null)
						{
							foreach (var process in ais)
							{
								AI investigateAI = process.m_object;

								if (investigateAI is AINormal && investigateAI.IsConsciousNotStunned() && Investigate.CurrentBehaviourCanBeReplacedWithSummonedInvestigate(investigateAI, false))
								{
									// A new instance is made per candidate and destroyed below if
									// it cannot be handed over, either because init fails or
									// because the AI lacks the decision.
									Investigate investigate = ScriptableObject.CreateInstance<Investigate>();
									// The Backup reason keeps the summoned investigation out of
									// the FromOutsideTheZone case that RegisterInvestigate counts.
									if (investigate.InitCheckReturnValue(originalInvestigate.targetPos, originalInvestigate.searchType, 
											originalInvestigate.endBehaviour, originalInvestigate.ThreatLevel, Investigate.Reason.Backup, null, 
											originalInvestigate.PlayerToSearchTowards) == true)
									{
										PositionalActionRequested positionalActionRequested = investigateAI.DecisionManager.GetDecisionOfType<PositionalActionRequested>();
										if (positionalActionRequested != null)
										{
											positionalActionRequested.SetBehaviour(investigate);

											numCurrentInvestigates++;
											if (numCurrentInvestigates == numDesiredInvestigators)
											{
												// Leaves only the foreach over candidates, once the
												// zone has as many investigators as wanted.
												break;
											}
										}
										else
										{
											Object.Destroy(investigate);
										}
									}
									else
									{
										Object.Destroy(investigate);
									}
								}
							}
						}
					}
					);
			}
		}
	}

	void SetTriggerAlarm(TriggerAlarm triggerAlarm, Alarm targetAlarm, TriggerAlarmRequested triggerAlarmRequested)
	{
		triggerAlarm.Init(targetAlarm, null, false);

		if (triggerAlarmRequested != null)
		{
			triggerAlarmRequested.SetBehaviour(triggerAlarm);
		}
		else
		{
			Object.Destroy(triggerAlarm);
		}
	}
}
