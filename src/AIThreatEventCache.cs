/*
 * Holds, per AI, the threat events and bodies it has witnessed but not yet passed on, and moves
 * them through a reporting cycle. Events enter through CacheEventReport and bodies through
 * CacheBodyFound. AboutToReportCachedEvents marks them with the AI director and wave manager as
 * being reported, and CancelAboutToReportCachedEvents removes those marks. ReportCachedEvents
 * removes the marks, sends everything and empties the cache. Start decides once whether the owner
 * may report at all.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIThreatEventCache : MonoBehaviour
{
	private AIDirector m_aiDirector;
	private AIWaveManager m_aiWaveManager;
	private AI m_ai;

	private HashSet<AIThreatEvent> m_cachedEvents = new HashSet<AIThreatEvent>();
	private List<GameObject> m_detectedBodies = new List<GameObject>();
	private bool m_reportInProgress = false;
	/// <summary>
	/// Backs ShouldSearchAfterReporting with the opposite sense.
	/// </summary>
	private bool m_searchedSinceLastThreatCache = false;
	private bool m_ownerCanReportThreats;

	private bool m_noticedRadiosJammed = false;

	public bool ShouldSearchAfterReporting
	{
		get { return !m_searchedSinceLastThreatCache; }
		set { m_searchedSinceLastThreatCache = !value; }
	}

	public bool NoticedRadiosJammed
	{
		set { m_noticedRadiosJammed = value; }
	}

	public List<GameObject> DetectedBodies
	{
		get { return m_detectedBodies; }
	}

	void Start()
	{
		m_aiDirector = (AIDirector)GameLogic.AIDirector;
		m_aiWaveManager = (AIWaveManager)GameLogic.AIWaveManager;
		m_ai = MovingEntity.GetAI(gameObject);

		// Normal AI and any NPC other than the NeedToKnow type can report; every other owner
		// cannot.
		if (m_ai is AINormal)
		{
			m_ownerCanReportThreats = true;
		}
		else 
		{
			AINPC npc = m_ai as AINPC;
			if (npc != null && npc.npcType != AINPC.NPCType.NeedToKnow)
			{
				m_ownerCanReportThreats = true;
			}
			else
			{
				m_ownerCanReportThreats = false;
			}
		}
	}

	public bool HasThreatsCanReportNow()
	{
		// Radio jamming blocks reporting only once this AI has noticed it.
		return (!RadioJammer.RadiosJammed || !m_noticedRadiosJammed) && m_ownerCanReportThreats && HasCachedEvents();
	}

	public bool HasCachedEvents()
	{
		return m_cachedEvents.Count > 0 || m_detectedBodies.Count > 0;
	}

	public bool HasUnreportedEvents()
	{
		// Prunes events the director counts as reported and bodies the wave manager has seen, so
		// the answer covers only what is still news.
		m_cachedEvents.RemoveWhere( m_aiDirector.ThreatEventReported );// If this AI has since witnessed an event, maybe they shouldn't report it.
		m_detectedBodies.RemoveAll( m_aiWaveManager.ObjectSeen );
		return HasCachedEvents();
	}

	public bool HasUnreportedEventsNotAboutToBeReported()
	{
		if (HasUnreportedEvents())
		{
			foreach (AIThreatEvent threatEvent in m_cachedEvents)
			{
				if (!m_aiDirector.ThreatEventBeingReported( threatEvent ))
				{
					return true;
				}
			}
			foreach (GameObject body in m_detectedBodies)
			{
				if (!m_aiWaveManager.ObjectBeingReported( body ))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Duplicates are found by comparing threat ids in ThreatEventCached, since the set by itself
	/// rejects only the same event instance. Returns false with no side effects when the event is
	/// already reported or cached.
	/// </summary>
	public bool CacheEventReport( AIThreatEvent threatEvent )
	{
		if (!m_aiDirector.ThreatEventReported( threatEvent ) && !ThreatEventCached( threatEvent ))
		{
			// A new threat asks for a fresh search afterwards unless the AI is already in a local
			// or map search.
			if (!(m_ai.BehaviourStack.CurrentBehaviourIsType<LocalSearch>() || m_ai.BehaviourStack.CurrentBehaviourIsType<SearchMap>()))
			{
				m_searchedSinceLastThreatCache = false;
			}
			m_cachedEvents.Add( threatEvent );
			if (threatEvent.m_vo != VOManager.VO.None && m_ai.AIVO != null)
			{
				m_ai.AIVO.RequestPlayVO( threatEvent.m_vo, 0, true );
			}
			DebugHelpers.LogFormat( DebugHelpers.LogGroup.ThreatEvents, gameObject, "AI: {0} at position: {1} Cached Threat Event {2} at time: {3}", gameObject.name, transform.position, threatEvent.m_threatEvent, threatEvent.m_eventTime );
			// While a report is in progress, a late event is marked at once so it joins the
			// pending report.
			if (m_reportInProgress)
			{
				m_aiDirector.AboutToReportThreatEvent( threatEvent, gameObject );
			}
			return true;
		}
		return false;
	}

	public bool ThreatEventCached( AIThreatEvent threatEvent )
	{
		foreach (AIThreatEvent cachedEvent in m_cachedEvents)
		{
			if (cachedEvent.m_threatId.Equals( threatEvent.m_threatId ))
			{
				return true;
			}
		}
		return false;
	}

	public void CacheBodyFound( GameObject body )
	{
		m_detectedBodies.Add( body );
	}

	public bool BodyCached( GameObject body )
	{
		// Linear scan that is true when the object is in the list.
		return m_detectedBodies.Find(b => b == body) != null;
	}

	public bool UnreportedBodiesCached()
	{
		return m_detectedBodies.Count > 0;
	}

	public void AboutToReportCachedEvents()
	{
		// Marks only when something is still unreported and not already being reported; a body's
		// last-reported time is stamped each time the wave manager accepts it.
		if (HasUnreportedEventsNotAboutToBeReported())
		{
			m_reportInProgress = true;
			foreach (AIThreatEvent threatEvent in m_cachedEvents)
			{
				m_aiDirector.AboutToReportThreatEvent( threatEvent, gameObject );
			}
			foreach (GameObject body in m_detectedBodies)
			{
				if (m_aiWaveManager.AboutToReportObject( body, gameObject ))
				{
					m_ai.TimeBodyLastReported = Time.timeSinceLevelLoad;
				}
			}
		}
	}

	public void CancelAboutToReportCachedEvents()
	{
		foreach (AIThreatEvent threatEvent in m_cachedEvents)
		{
			m_aiDirector.CancelAboutToReportThreatEvent( threatEvent, gameObject );
		}
		foreach (GameObject body in m_detectedBodies)
		{
			m_aiWaveManager.CancelAboutToReportObject( body, gameObject );
		}
		m_reportInProgress = false;
	}

	public void ReportCachedEvents( ref bool reinforcementsCalled )
	{
		reinforcementsCalled = false;
		if (HasUnreportedEvents())
		{
			// Pending marks are removed before the real reports are sent.
			CancelAboutToReportCachedEvents();
			AIDirector.ThreatLevel threatLevel = m_aiDirector.CurrentThreatLevel;
			foreach (AIThreatEvent threatEvent in m_cachedEvents)
			{
				m_aiDirector.ReportAIThreatEvent( threatEvent, gameObject );
			}
			// A change in the director's threat level across these reports counts as
			// reinforcements being called, as does any body for which the wave manager's add
			// returns true.
			if (m_aiDirector.CurrentThreatLevel != threatLevel)
			{
				reinforcementsCalled = true;
			}
			m_cachedEvents.Clear();
			foreach (GameObject body in m_detectedBodies)
			{
				reinforcementsCalled = reinforcementsCalled | m_aiWaveManager.AddDetectedObject( body );
			}
			m_detectedBodies.Clear();
		}
	}

	public void ClearCache()
	{
		m_cachedEvents.Clear();
		m_detectedBodies.Clear();
	}
}
