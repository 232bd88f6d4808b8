/*
 * Keeps a level-wide threat score plus the shared bookkeeping for guard combat and search. Threat
 * events pass through AboutToReportThreatEvent and CancelAboutToReportThreatEvent, which keep
 * in-flight reference counts, and then through ReportAIThreatEvent. That method drops repeat
 * threat ids, adds points and maps the total onto one of four levels through a static threshold
 * table. When the level changes it steps through every level in between, so ThreatLevelChanged can
 * notify listeners and, at the top level, post guards to guard points. While the level is loaded,
 * each update refreshes per-player combat sessions from the AIs' current combat or chase targets
 * and drops stale ones. Search sessions open and close per AI through SearchBehaviourStarted and
 * SearchBehaviourEnded, and a coroutine sends one guard to search the map when non-player deaths
 * pile up while nobody searches.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.TuneableData;
using System.Linq;
using Assets.Scripts.UI;

using ThreatHashSet = System.Collections.Generic.HashSet<AIThreatId>;
using AISet = System.Collections.Generic.HashSet<AI>;

/// <summary>
/// Registered as a health listener on every player when the level finishes loading, and
/// unregistered in OnDestroy.
/// </summary>
public class AIDirector : GenericDeterministicUpdateObject, IHealthListener, ILevelState
{
	/// <summary>
	/// The four levels in ascending order; several methods depend on that order, since they compare
	/// levels with &lt; and &gt; and step between them with ++ and --.
	/// </summary>
	public enum ThreatLevel
	{
		Threat1,
		Threat2,
		Threat3,
		Threat4
	}

	/// <summary>
	/// Compares and hashes ThreatLevel keys by their underlying int value, for use by the threshold
	/// dictionary below.
	/// </summary>
	public class ThreatLevelEqualityComparer : IEqualityComparer<ThreatLevel>
	{
	    private static ThreatLevelEqualityComparer defaultInstance;
 
	    public ThreatLevelEqualityComparer()
	    { }
	 
	    public static ThreatLevelEqualityComparer Default
	    {
	        get {
	            if (defaultInstance == null) {
	                defaultInstance = new ThreatLevelEqualityComparer();
				}
	            return defaultInstance;
	        }
	    }
 
	    public bool Equals(ThreatLevel x, ThreatLevel y)
    	{
    		return x == y;
    	}
 
	    public int GetHashCode(ThreatLevel obj)
	    {
	        return (int) obj;
	    }
	}

	/// <summary>
	/// Same scheme as ThreatLevelEqualityComparer, applied to ThreatEvent keys.
	/// </summary>
	private class ThreatEventEqualityComparer : IEqualityComparer<ThreatEvent>
	{
	    private static ThreatEventEqualityComparer defaultInstance;
 
	    public ThreatEventEqualityComparer()
	    { }
	 
	    public static ThreatEventEqualityComparer Default
	    {
	        get {
	            if (defaultInstance == null) {
	                defaultInstance = new ThreatEventEqualityComparer();
				}
	            return defaultInstance;
	        }
	    }
 
	    public bool Equals(ThreatEvent x, ThreatEvent y)
    	{
    		return x == y;
    	}
 
	    public int GetHashCode(ThreatEvent obj)
	    {
	        return (int) obj;
	    }
	}

	/// <summary>
	/// Minimum total threat points for each level. GetThreatLevel picks the highest level whose
	/// threshold the total reaches. This static table outlives any single AIDirector, and
	/// LoadTuneableThreatData overwrites entries in place.
	/// </summary>
	private static Dictionary<ThreatLevel, int> m_threatPointsForLevels = new Dictionary<ThreatLevel, int>(ThreatLevelEqualityComparer.Default)
	{
		{ ThreatLevel.Threat1, 				0},
		{ ThreatLevel.Threat2, 				10},
		{ ThreatLevel.Threat3, 				20},
		{ ThreatLevel.Threat4, 				30},
	};

	public enum ThreatCategory
	{
		Body,
		Camera,
		Combat,
		HVT,
		Spotted,
		Alarm
	};

	public enum ThreatEvent
	{
		NoThreat,
		CustomThreat,
		FoundDeadBody,
		AlarmActivated,
		SeenOnCamera,
		HeardThreat,
		SuspiciousActivity,
		CombatEngaged,
		DisabledAlarmFound,
		DisabledSecuritySystemFound,
		FoundAssassinateNPCBody,
		FoundStunnedBody,
		FoundHiddenBody,
		MissingImportantPerson,
		HVT,
		MVT,
		LVT,
		BeenPickPocketed,
		DisabledTurretFound,
		HackedTurretFound
	};

	/// <summary>
	/// Groups each event into a category. NoThreat and CustomThreat have no entry, so a lookup for
	/// them finds nothing.
	/// </summary>
	public static Dictionary<ThreatEvent, ThreatCategory> ThreatEventCategories = new Dictionary<ThreatEvent, ThreatCategory>(ThreatEventEqualityComparer.Default)
	{
		{ ThreatEvent.FoundDeadBody,					ThreatCategory.Body},
		{ ThreatEvent.AlarmActivated,					ThreatCategory.Alarm},
		{ ThreatEvent.SeenOnCamera,						ThreatCategory.Camera},
		{ ThreatEvent.HeardThreat,						ThreatCategory.Spotted},
		{ ThreatEvent.SuspiciousActivity,				ThreatCategory.Spotted},
		{ ThreatEvent.CombatEngaged,					ThreatCategory.Combat},
		{ ThreatEvent.DisabledAlarmFound,				ThreatCategory.Spotted},
		{ ThreatEvent.DisabledSecuritySystemFound,		ThreatCategory.Spotted},
		{ ThreatEvent.FoundAssassinateNPCBody,			ThreatCategory.Body},
		{ ThreatEvent.FoundStunnedBody,					ThreatCategory.Body},
		{ ThreatEvent.FoundHiddenBody,					ThreatCategory.Body},
		{ ThreatEvent.MissingImportantPerson,			ThreatCategory.HVT},
		{ ThreatEvent.HVT,								ThreatCategory.HVT},
		{ ThreatEvent.MVT,								ThreatCategory.HVT},
		{ ThreatEvent.LVT,								ThreatCategory.HVT},
		{ ThreatEvent.BeenPickPocketed,					ThreatCategory.HVT},
		{ ThreatEvent.DisabledTurretFound,				ThreatCategory.Spotted},
		{ ThreatEvent.HackedTurretFound,				ThreatCategory.Spotted}
	};

	/// <summary>
	/// Points per event, one column per threat level; GetThreatEventValue picks the column for the
	/// current level. Every entry is 1 until LoadTuneableThreatData replaces the rows with values
	/// from the tuneables file.
	/// </summary>
	private static Dictionary<ThreatEvent, int[]> m_threatPointsForEvents = new Dictionary<ThreatEvent, int[]>(ThreatEventEqualityComparer.Default)
	{
		//																	Threat1		Threat2		Threat3		Threat4
		{ ThreatEvent.FoundDeadBody,						new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.AlarmActivated,						new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.SeenOnCamera,							new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.HeardThreat,							new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.SuspiciousActivity,					new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.CombatEngaged,						new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.DisabledAlarmFound,					new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.DisabledSecuritySystemFound,			new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.FoundAssassinateNPCBody,				new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.FoundStunnedBody,						new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.FoundHiddenBody,						new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.MissingImportantPerson,				new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.HVT,									new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.MVT,									new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.LVT,									new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.BeenPickPocketed,						new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.DisabledTurretFound,					new int[] {					1,   		1,  		1,   		1 }},
		{ ThreatEvent.HackedTurretFound,					new int[] {					1,   		1,  		1,   		1 }}
	};

	/// <summary>
	/// Counts how many reporters are currently about to report one threat id. The count starts at 1
	/// because the first reporter creates the entry.
	/// </summary>
	class InProgressEventReport
	{
		public AIThreatId m_threatID;
		public int m_inProgressCount;

		public InProgressEventReport(AIThreatId threatID)
		{
			m_threatID = threatID;
			m_inProgressCount = 1;
		}
	}

	/// <summary>
	/// Combat ids are handed out from kInvalidCombatId + 1 upward, so 0 never names a real session;
	/// CombatId returns it when a player has no active session.
	/// </summary>
	public static long kInvalidCombatId = 0;

	/// <summary>
	/// One combat session per targeted player. The attacker set only grows, so Attackers filters it
	/// each time to AIs that are alive and still targeting this session's player.
	/// </summary>
	class CombatSessionData
	{
		private long m_uniqueId;
		private float m_startTime;
		private float m_lastInCombatTime;
		private float m_lastGrenadeThrownTime;
		private PlayerControl m_target;
		private AISet m_attackers;

		public CombatSessionData(PlayerControl target, long uniqueId)
		{
			m_target = target;
			m_uniqueId = uniqueId;
			m_startTime = Time.timeSinceLevelLoad;
			m_lastInCombatTime = m_startTime;
			m_attackers = new AISet();
			// Starting far in the past makes TimeSinceGrenadeThrownAtPlayer large before any
			// grenade is thrown, e.g. 5 s into the level it reads 1005.
			m_lastGrenadeThrownTime = -1000f;
		}

		/// <summary>
		/// Refreshes the session's last-in-combat time even when attacker is null;
		/// UpdateCombatSessions uses that time to decide when the session has gone dormant.
		/// </summary>
		public void SetInCombat(AI attacker)
		{
			m_lastInCombatTime = Time.timeSinceLevelLoad;
			if (attacker != null)
			{
				m_attackers.Add(attacker);
			}
		}

		public long GetUniqueId()
		{
			return m_uniqueId;
		}

		public float GetTimeSinceStart()
		{
			return Time.timeSinceLevelLoad - m_startTime;
		}

		public float GetTimeSinceLastInCombat()
		{
			return Time.timeSinceLevelLoad - m_lastInCombatTime;
		}
		
		/// <summary>
		/// True only if the AI is alive, has joined this session, and its current combat or chase
		/// target is this session's player. An AI that switched targets stays in the set but is not
		/// counted.
		/// </summary>
		public bool IsAttacking(AI ai)
		{
			if (ai.GetHealthComponent().Alive())
			{
				if (m_attackers.Contains(ai))
				{
					VisionSenseTarget target = CombatSessionData.GetAttackTarget(ai);
					if (target)
					{
						if (target.IsPlayer() && target.GetPlayer() == m_target)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Lazily filtered through IsAttacking, so every Count or Contains call on the result
		/// re-checks health and the current target of each stored attacker.
		/// </summary>
		public IEnumerable<AI> Attackers()
		{
			foreach (AI ai in m_attackers)
			{
				if (IsAttacking(ai))
				{
					yield return ai;
				}
			}
		}

		/// <summary>
		/// Reads the target only when the top behaviour is CombatBehaviour or Chase. For any other
		/// top behaviour, or a missing behaviour stack, it returns null.
		/// </summary>
		public static VisionSenseTarget GetAttackTarget(AI ai)
		{
			VisionSenseTarget target = null;
			BehaviourStack behaviourStack = ai.BehaviourStack;
			if (behaviourStack)
			{
				if (behaviourStack.CurrentBehaviourIsType<CombatBehaviour>())
				{
					CombatBehaviour combatState = behaviourStack.CurrentBehaviour() as CombatBehaviour;
					target = combatState.Target;
				}
				else if (behaviourStack.CurrentBehaviourIsType<Chase>())
				{
					Chase chaseBehaviour = behaviourStack.CurrentBehaviour() as Chase;
					target = chaseBehaviour.GetTarget();
				}
			}
			return target;
		}

		public void SetGrenadeThrownAtPlayer()
		{
			m_lastGrenadeThrownTime = Time.timeSinceLevelLoad;
		}

		public float TimeSinceGrenadeThrownAtPlayer()
		{
			return Time.timeSinceLevelLoad - m_lastGrenadeThrownTime;
		}
	}

	/// <summary>
	/// Upper bound on the extra searchers AddBackupToSearch adds beside the search leader.
	/// </summary>
	private const int m_maxNumBackupToAdd = 2;
	/// <summary>
	/// A session is dropped once this many seconds pass without any AI refreshing it via
	/// SetInCombat.
	/// </summary>
	private const float kMaxTimeSinceCombatToMaintainCombatSession = 2f;

	/// <summary>
	/// Tracks what happened to one AI during one search. Each flag latches true once its event is
	/// seen after the session start, or within the recent window before it.
	/// </summary>
	public class SearchSessionData
	{
		public const float m_recentEventsBeforeSearchSessionTime = 10f; // Event that occured before this long before the search started are considered as things that triggered the search

		private AI m_ai;
		public bool PlayedSearchStartedVO { get; set; }
		private bool m_seenPlayerThisSearchSession = false;
		private bool m_seenBodyThisSearchSession = false;
		private bool m_reportedBodyThisSearchSession = false;
		private bool m_beenInCombatOrChaseThisSearchSession = false;
		private bool m_beenStunnedThisSearchSession = false;
		private float m_searchSessionStartTime;

		public SearchSessionData(AI ai)
		{
			m_ai = ai;
			m_searchSessionStartTime = Time.timeSinceLevelLoad;

			// Find out why the search started out as an important part of the search - this is considered 'currently happining'
			// If these occured recently before the search started then they probably triggered the search and shouldn't 'count' as things happening this search session
			m_seenPlayerThisSearchSession = ai.TimeSinceSensedAPlayer <= m_recentEventsBeforeSearchSessionTime;
			m_seenBodyThisSearchSession = ai.TimeSinceSensedABody <= m_recentEventsBeforeSearchSessionTime;
			m_reportedBodyThisSearchSession = ai.TimeSinceReportedABody <= m_recentEventsBeforeSearchSessionTime;
			m_beenInCombatOrChaseThisSearchSession = ai.TimeSinceLastInCombat <= m_recentEventsBeforeSearchSessionTime || ai.TimeSinceLastInChase <= m_recentEventsBeforeSearchSessionTime;
			// Requires HasBeenStunned as well, so the recovery time is consulted only for an AI
			// that has actually been stunned.
			m_beenStunnedThisSearchSession = m_ai.GetHealthComponent().HasBeenStunned && ai.GetHealthComponent().TimeSinceRecoveredFromBeingStunned <= m_recentEventsBeforeSearchSessionTime;
		}

		public float GetTimeSinceStart()
		{
			return Time.timeSinceLevelLoad - m_searchSessionStartTime;
		}

		/// <summary>
		/// Once true it stays true. Until then it checks whether the last sensing is newer than the
		/// session's age. Example: a session started at t=100 is read at t=130, giving an age of
		/// 30; a TimeSinceSensedAPlayer of 12 means the sensing happened at 118, inside the
		/// session.
		/// </summary>
		public bool ReactedToPlayerThisSearchSession
		{ 
			get 
			{ 
				if (!m_seenPlayerThisSearchSession)
				{
					m_seenPlayerThisSearchSession = m_ai.TimeSinceSensedAPlayer < (Time.timeSinceLevelLoad - m_searchSessionStartTime);
				}
				return m_seenPlayerThisSearchSession; 
			} 
		}
		/// <summary>
		/// Re-checks both body timers only while neither flag is set; after that the OR of the
		/// latched flags is returned.
		/// </summary>
		public bool ReactedToBodyThisSearchSession 
		{ 
			get 
			{
				if (!m_seenBodyThisSearchSession && !m_reportedBodyThisSearchSession)
				{
					m_seenBodyThisSearchSession = m_ai.TimeSinceSensedABody < (Time.timeSinceLevelLoad - m_searchSessionStartTime);
					m_reportedBodyThisSearchSession = m_ai.TimeSinceReportedABody < (Time.timeSinceLevelLoad - m_searchSessionStartTime);
				}
				return m_seenBodyThisSearchSession || m_reportedBodyThisSearchSession; 
			} 
		}
		/// <summary>
		/// Combat and chase share one flag, so either kind of engagement after the session start
		/// sets it.
		/// </summary>
		public bool BeenInCombatOrChaseThisSearchSession 
		{ 
			get 
			{ 
				if (!m_beenInCombatOrChaseThisSearchSession)
				{
					m_beenInCombatOrChaseThisSearchSession = m_ai.TimeSinceLastInCombat < (Time.timeSinceLevelLoad - m_searchSessionStartTime) || m_ai.TimeSinceLastInChase < (Time.timeSinceLevelLoad - m_searchSessionStartTime);
				}
				return m_beenInCombatOrChaseThisSearchSession; 
			} 
		}
		/// <summary>
		/// Uses the same age comparison as the other properties, applied to the time since the AI
		/// recovered from a stun.
		/// </summary>
		public bool BeenStunnedThisSearchSession
		{ 
			get 
			{ 
				if (!m_beenStunnedThisSearchSession)
				{
					m_beenStunnedThisSearchSession = m_ai.GetHealthComponent().HasBeenStunned && m_ai.GetHealthComponent().TimeSinceRecoveredFromBeingStunned < (Time.timeSinceLevelLoad - m_searchSessionStartTime);
				}
				return m_beenStunnedThisSearchSession; 
			} 
		}
	} // class SearchSessionData

	/// <summary>
	/// Runs only on the Loaded state. It reads the kill threshold for sending searchers and the
	/// guard tannoy chance from level data; the tannoy chance stays at 40 if its key is absent.
	/// </summary>
	void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		if(state == LevelData.LevelLoadState.Loaded)
		{
			m_levelData.TryGetValue("ThreatLevelSearchKillCount/KillCount", out m_killsWithoutSearchingAILimit);
			float percentageChance;
			if (m_levelData.TryGetValue("VOChances/PercentageChanceGuardPlayerDeathTannoyVO", out percentageChance)) m_percentageChanceGuardPlayerDeathTannoyVO = percentageChance;
			UserManager userManagerInstance = UserManager.Instance;
			if (userManagerInstance != null)
			{
				using (IEnumerator<UserManager.Player> playerEnumerator = userManagerInstance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
				{
					while (playerEnumerator.MoveNext())
					{
						UserManager.Player currentPlayer = playerEnumerator.Current;

						// Health listeners get removed automatically when the object is destroyed.
						if (currentPlayer.Health)
						{
							currentPlayer.Health.AddHealthChangeListener(this);
						}

						if (Helpers.IsInGameplayScene())
						{
							NetAnalytics.Instance.LogGameAnalytics(new GameAnalytics.MissionStart(currentPlayer));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Ignores every change that does not leave the entity dead. A player death tries the tannoy
	/// line on each NPC in turn, then on guards; any other death feeds the kill counter that drives
	/// UpdateSendSearchersAfterKills.
	/// </summary>
	void IHealthListener.HealthChanged( Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint )
	{
		if (health.Dead())
		{
			if(health.MovingEntity is PlayerControl)
			{
				bool playedVO = false;

				// Stops at the first NPC that reports it played the line, so at most one NPC line
				// plays per death.
				for(int i = 0, numAIs = AIManager.all_NPCs.Length; i < numAIs && !playedVO; ++i)
				{
					playedVO = AIManager.all_NPCs[i].PlayPlayerDiedTannoyVOIfCan();
				}

				// The guards get a chance only when no NPC played, gated by a roll against the
				// percentage; with the default 40, rolls up to 40 out of 100 pass.
				if(!playedVO && m_random.Range(0.0f, 100.0f) <= m_percentageChanceGuardPlayerDeathTannoyVO)
				{
					for(int i = 0, numAIs = AIManager.all_Guards.Length; i < numAIs && !playedVO; ++i)
					{
						playedVO = AIManager.all_Guards[i].PlayPlayerDiedTannoyVOIfCan();
					}
				}
			}
			else
			{
				++m_killsWithoutSearchingAI;

				// Update the HUD in the case of there being an Elite Still Alive - this is checked elsewhere,
				// so this is really just to see if there was a recent elite survivor but might be expanded in the future
				if(UserManager.Instance.HUDGlobal.m_threatMeter.ShowHitSquadIcon)
				{
					bool aliveElite = false;

					foreach(AI ai in AIManager.all_AI)
					{
						if(ai.ClassType != null &&
						   ai.ClassType.StartingType == ClassType.type.type5 &&
						   !ai.GetHealthComponent().Dead())
						{
							aliveElite = true;
							break;
						}
					}

					UserManager.Instance.HUDGlobal.m_threatMeter.ShowHitSquadIcon = aliveElite;
				}
			}
		}
	}

	/// <summary>
	/// Only the regular update pass is enabled; fixed and late passes are off.
	/// </summary>
	public override bool DoFixedUpdate 	{ get { return false; } }
	public override bool DoLateUpdate 	{ get { return false; } }
	public override bool DoUpdate 		{ get { return true; } }

	private AIManager m_aiManager;
	private UserManager m_userManager;
	private LevelData m_levelData;
	/// <summary>
	/// Used by UpdateSearchAISinceKills, which reads AnyAISearching every update without a null
	/// check; Start only logs an error when it is missing.
	/// </summary>
	private SearchOverlord m_searchOverlord;
	
	/// <summary>
	/// Posts where guards are stationed once the threat level reaches Threat4.
	/// </summary>
	private List<GuardPoint> m_guardPoints = new List<GuardPoint>();

	private int m_currentThreatPoints = 0;

	private EscapePoint[] m_escapePoints = new EscapePoint[0];

	public AIRequirement m_searchingGuardsRequirement;
	public AIRequirement m_exitGuardsRequirement;

	/// <summary>
	/// AIs whose disposition was switched to Guard at Threat4, so that any lower-level change can
	/// restore them.
	/// </summary>
	private HashSet<AI> m_aiWithModifiedBehaviour = new HashSet<AI>();

	private IThreatEventListener[] m_threatEventListeners = new IThreatEventListener[0];
	private IThreatLevelListener[] m_threatLevelListeners = new IThreatLevelListener[0];

	/// <summary>
	/// Ids of threat events already fully reported; ReportAIThreatEvent and
	/// AboutToReportThreatEvent refuse any event whose id is here.
	/// </summary>
	private ThreatHashSet m_reportedThreatEventIDs = new ThreatHashSet();
	/// <summary>
	/// ReportAIThreatEvent does not decrement these counts; only CancelAboutToReportThreatEvent
	/// does.
	/// </summary>
	private List<InProgressEventReport> m_eventsBeingReported  = new List<InProgressEventReport>();

	private BasicRand m_random;

	private float m_percentageChanceGuardPlayerDeathTannoyVO = 40.0f;

	/// <summary>
	/// Loaded from level data; the send-searchers coroutine acts once m_killsWithoutSearchingAI
	/// reaches this value.
	/// </summary>
	int m_killsWithoutSearchingAILimit;

	long m_nextCombatId = kInvalidCombatId + 1; // Just keep counting
	Dictionary<PlayerControl, CombatSessionData> m_activeCombatSessions = new Dictionary<PlayerControl, CombatSessionData>();

	/// <summary>
	/// Holds keys of dormant sessions so they can be removed after the dictionary enumeration ends,
	/// because a Dictionary cannot be modified while it is being enumerated.
	/// </summary>
	PlayerControl[] m_toRemoveScratch = new PlayerControl[32];

	Dictionary<AI, SearchSessionData> m_activeSearchSessions = new Dictionary<AI, SearchSessionData>();
	/// <summary>
	/// Keeps each AI's last ended search session; the next session that ends for that AI overwrites
	/// it.
	/// </summary>
	Dictionary<AI, SearchSessionData> m_mostRecentSearchSessions = new Dictionary<AI, SearchSessionData>();

	/// <summary>
	/// Set by SetBackupLocationFromReporter whenever the threat level changes.
	/// </summary>
	public Vector3 CurrentBackupRequestLocation { get; private set;}

	public static Dictionary<ThreatEvent, int[]> ThreatPointsForEvents
	{
		get { return m_threatPointsForEvents; }
	}

	public ThreatLevel CurrentThreatLevel
	{
		get { return GetThreatLevel(m_currentThreatPoints); }
	}

	public int CurrentThreatPoints
	{
		get { return m_currentThreatPoints; }
	}

	/// <summary>
	/// Returns the event's points for the current level's column: at Threat3, column index 2. An
	/// event with no row returns 0.
	/// </summary>
	public int GetThreatEventValue(ThreatEvent threatEvent)
	{
		int[] threatLevelValues;
		ThreatPointsForEvents.TryGetValue(threatEvent, out threatLevelValues);
		return threatLevelValues != null ? threatLevelValues[ (int)CurrentThreatLevel ] : 0;
	}

	/// <summary>
	/// Checks every threshold and keeps the highest level reached, so the result does not depend on
	/// the dictionary's enumeration order. With the default thresholds, 25 points gives Threat3 (20
	/// ≤ 25 &lt; 30), and any negative total stays at Threat1.
	/// </summary>
	public static ThreatLevel GetThreatLevel(int threatPoints)
	{
		ThreatLevel level = ThreatLevel.Threat1;
		Dictionary<ThreatLevel, int>.Enumerator ptl = m_threatPointsForLevels.GetEnumerator();

		while (ptl.MoveNext())
		{
			if (threatPoints >= ptl.Current.Value)
			{
				if (ptl.Current.Key > level)
				{
					level = ptl.Current.Key;
				}
			}
		}

		return level;
	}

	/// <summary>
	/// Logs an error and returns 0 when the level has no entry in the threshold table.
	/// </summary>
	public static int GetThreatLevelLowerBound(ThreatLevel threatLevel)
	{
		int threatPoints;
		if (m_threatPointsForLevels.TryGetValue(threatLevel, out threatPoints))
		{
			return threatPoints;
		}
		else
		{
			Debug.LogError("Couldn't find threat points bound for threat level: " + threatLevel.ToString());
		}
		return 0;
	}

	/// <summary>
	/// The next level's threshold minus one: Threat2 gives 20 - 1 = 19. Threat4 has no level above
	/// it, so it returns its own threshold, 30.
	/// </summary>
	public static int GetThreatLevelUpperBound(ThreatLevel threatLevel)
	{
		if (threatLevel == ThreatLevel.Threat4)
		{
			return GetThreatLevelLowerBound(threatLevel);
		}
		return GetThreatLevelLowerBound(threatLevel + 1) - 1;
	}
	
	public EscapePoint[] EscapePoints
	{
		get { return m_escapePoints; }
	}
	
	/// <summary>
	/// Three kinds of reporter are accepted: a moving entity (its own position), a security camera
	/// (the ground up to 3 units below it), or an event trigger target (its event location). If the
	/// camera ray hits nothing, or the reporter is none of these, the previous location stays.
	/// </summary>
	private void SetBackupLocationFromReporter(GameObject reporter)
	{
		if (MovingEntity.GetMovingEntity(reporter, true) != null)
		{
			CurrentBackupRequestLocation = reporter.transform.position;
		}
		else if (SecurityCameraBehaviour.AllSecurityCameraGOs.Contains(reporter))
		{
			RaycastHit hit;
			if (Physics.Raycast(reporter.transform.position, Vector3.down, out hit, 3.0f))
			{
				CurrentBackupRequestLocation = hit.point;
			}
		}
		else
		{
			AIThreatEventTriggerTarget eventTriggerTarget = AIThreatEventTriggerTarget.GetAIThreatEventTriggerTarget(reporter, true);
			if (eventTriggerTarget != null)
			{
				CurrentBackupRequestLocation = eventTriggerTarget.m_aiThreatEvent.m_eventLocation.transform.position;
			}
			else
			{
				Debug.LogError("Threat reporter isn't a moving entity or a camera, don't know how to get backup location", reporter);
			}
		}
	}
	
	/// <summary>
	/// Linear scan comparing each stored id with Equals.
	/// </summary>
	public bool ThreatEventReported(AIThreatEvent threatEvent)
	{
		foreach(AIThreatId id in m_reportedThreatEventIDs)
		{
			if(id.Equals(threatEvent.m_threatId))
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// True only while some reporter holds a positive in-progress count for this event's id.
	/// </summary>
	public bool ThreatEventBeingReported(AIThreatEvent threatEvent)
	{
		foreach(InProgressEventReport eventReport in m_eventsBeingReported)
		{
			if(eventReport.m_threatID.Equals(threatEvent.m_threatId) && eventReport.m_inProgressCount > 0)
			{
				return true;
			}
		}
	
		return false;
	}

	/// <summary>
	/// Returns false for an id that is already reported. Otherwise it registers one more in-flight
	/// reporter: two guards starting on the same id leave a count of 2.
	/// </summary>
	public bool AboutToReportThreatEvent(AIThreatEvent aiThreatEvent, GameObject reporter)
	{
		if(ThreatEventReported(aiThreatEvent))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "Not about to report threat event: {0} from time: {1} as already reported.", aiThreatEvent.m_threatEvent, aiThreatEvent.m_eventTime);
			return false;
		}
		
		InProgressEventReport existingEventReport = null;
		
		foreach(InProgressEventReport eventReport in m_eventsBeingReported)
		{
			if(eventReport.m_threatID.Equals(aiThreatEvent.m_threatId))
			{
				existingEventReport = eventReport;
				break;
			}
		}

		if(existingEventReport != null)
		{
			++existingEventReport.m_inProgressCount;

			DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "About to report threat event: {0} from time: {1} which was already about to be reported.", aiThreatEvent.m_threatEvent, aiThreatEvent.m_eventTime);
		}
		else
		{
			m_eventsBeingReported.Add(new InProgressEventReport(aiThreatEvent.m_threatId));

			DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "About to report threat event: {0} from time: {1}.", aiThreatEvent.m_threatEvent, aiThreatEvent.m_eventTime);
		}

		return true;
	}
	
	/// <summary>
	/// Pairs with AboutToReportThreatEvent. The entry is removed only when its count reaches 0, so
	/// with two reporters the id stays "being reported" until both cancel. An unknown id does
	/// nothing.
	/// </summary>
	public void CancelAboutToReportThreatEvent(AIThreatEvent aiThreatEvent, GameObject reporter)
	{
		InProgressEventReport eventReportToDecrement = null;
		
		foreach(InProgressEventReport eventReport in m_eventsBeingReported)
		{
			if(eventReport.m_threatID.Equals(aiThreatEvent.m_threatId))
			{
				eventReportToDecrement = eventReport;
				break;
			}
		}
		
		if(eventReportToDecrement != null)
		{
			--eventReportToDecrement.m_inProgressCount;
			
			if(eventReportToDecrement.m_inProgressCount == 0)
			{
				m_eventsBeingReported.Remove(eventReportToDecrement);

				DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "Cancelling about to report threat event: {0} from time: {1}.", aiThreatEvent.m_threatEvent, aiThreatEvent.m_eventTime);
			}
		}
	}

	/// <summary>
	/// Returns false and changes nothing for an id already reported. The id is recorded only after
	/// listeners have run, at the end of the method.
	/// </summary>
	public bool ReportAIThreatEvent(AIThreatEvent aiThreatEvent, GameObject reporter)
	{
		if(ThreatEventReported(aiThreatEvent))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "Threat event: {0} from time: {1} discarded as already reported.", aiThreatEvent.m_threatEvent, aiThreatEvent.m_eventTime);
			return false;
		}

		if(aiThreatEvent.m_responsibilityObject != null)
		{
			GameObject responsibilityObject = AIResponsibility.ResolveActualResponsibilityObject(aiThreatEvent.m_responsibilityObject);
			if(responsibilityObject != null)
			{
				AIResponsibility.ReportResponsibilityObjectNotOK(responsibilityObject);
			}
		}
		ThreatLevel oldThreatLevel = CurrentThreatLevel;
		// The points come from the event itself; this method does not consult the per-level points
		// table.
		m_currentThreatPoints += aiThreatEvent.m_threatPoints;

		if(m_levelData != null && m_currentThreatPoints > 0)
		{
			m_levelData.StartLevelMusic();
		}

		ThreatLevel newThreatLevel = CurrentThreatLevel;

		// Steps upward one level at a time, so every intermediate level gets its own
		// ThreatLevelChanged call. Going from Threat1 at 5 points to 25 points calls (Threat2,
		// Threat3) and then (Threat3, Threat3).
		if(newThreatLevel != oldThreatLevel)
		{
			// Must run before the level-change calls so that listeners see the new backup
			// location.
			SetBackupLocationFromReporter(reporter);

			do
			{
				++oldThreatLevel;
				ThreatLevelChanged(oldThreatLevel, newThreatLevel, aiThreatEvent.m_eventLocation);
			} 
			while(oldThreatLevel != newThreatLevel);
		}

		for(int i = 0, numListeners = m_threatEventListeners.Length; i < numListeners; ++i)
		{
			m_threatEventListeners[i].AIThreatEventReceived(aiThreatEvent);
		}

		aiThreatEvent.m_eventReportTime = Time.time;
		m_reportedThreatEventIDs.Add(aiThreatEvent.m_threatId);
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.ThreatEvents, reporter, "Threat event: {0} from time: {1} reported by: {2}", aiThreatEvent.m_threatEvent, aiThreatEvent.m_eventTime, reporter.name);
		return true;
	}
	
	/// <summary>
	/// Sets the points to the chosen level's threshold, then notifies the same way
	/// ReportAIThreatEvent does. It uses the local lead player as the backup reporter and the
	/// director itself as the event location.
	/// </summary>
	public void DebugSetThreatLevel(ThreatLevel threatLevel)
	{
		ThreatLevel oldThreatLevel = CurrentThreatLevel;

		if(CurrentThreatLevel < threatLevel)
		{
			m_currentThreatPoints = m_threatPointsForLevels[threatLevel];
		}
		else
		{
			m_currentThreatPoints = m_threatPointsForLevels[threatLevel];
		}

		if(m_levelData != null)
		{
			if(m_currentThreatPoints > 0)
			{
				m_levelData.StartLevelMusic();
			}
			else
			{
				m_levelData.StopLevelMusic();
			}
		}

		ThreatLevel newThreatLevel = CurrentThreatLevel;

		SetBackupLocationFromReporter(m_userManager.GetLocalLeadPlayer(false).PlayerGO);

		// Stepping happens only upward. A lower or equal target sends one notification for the new
		// level instead.
		if(oldThreatLevel < newThreatLevel)
		{
			do
			{
				++oldThreatLevel;
				ThreatLevelChanged(oldThreatLevel, newThreatLevel, gameObject);
			} 
			while(oldThreatLevel != newThreatLevel);
		}
		else
		{
			// Still send the event even if nothing has changed when running from the debug console
			ThreatLevelChanged(newThreatLevel, newThreatLevel, gameObject);
		}
	}

	/// <summary>
	/// Accepts negative amounts and clamps the total at 0. Unlike ReportAIThreatEvent, it also
	/// stops the level music when the total reaches 0.
	/// </summary>
	public void AdjustThreatLevel(int adjustAmount)
	{
		ThreatLevel oldThreatLevel = CurrentThreatLevel;
		m_currentThreatPoints += adjustAmount;
		
		if(m_currentThreatPoints < 0)
		{
			m_currentThreatPoints = 0;
		}
		
		if(m_levelData != null)
		{
			if(m_currentThreatPoints > 0)
			{
				m_levelData.StartLevelMusic();
			}
			else
			{
				m_levelData.StopLevelMusic();
			}
		}
		
		ThreatLevel newThreatLevel = CurrentThreatLevel;
		
		if(newThreatLevel != oldThreatLevel)
		{
			// The sign of the adjustment picks the stepping direction. Going from 25 points with
			// -20 to 5 drops Threat3 to Threat1, calling (Threat2, Threat1) and then (Threat1,
			// Threat1).
			if (Mathf.Sign(adjustAmount) > 0)
			{
				do
				{
					++oldThreatLevel;
					ThreatLevelChanged(oldThreatLevel, newThreatLevel, null);
				} 
				while(oldThreatLevel != newThreatLevel);
			}
			else
			{
				do
				{
					--oldThreatLevel;
					ThreatLevelChanged(oldThreatLevel, newThreatLevel, null);
				} 
				while(oldThreatLevel != newThreatLevel);
			}
		}
	}

	/// <summary>
	/// Overwrites the static tables from the "Global_Threat_Events" tuneables. A missing level
	/// threshold keeps its old value, but each event row is rebuilt from a zeroed array, so a
	/// missing per-level value becomes 0 rather than the default 1. If the file cannot be read,
	/// nothing changes.
	/// </summary>
	private void LoadTuneableThreatData()
	{
		TuneableReader tuneableReader = new TuneableReader(null);

		Dictionary<string, object> threatEventsData;
		threatEventsData = tuneableReader.ReadFile("Global_Threat_Events");

		if (threatEventsData != null)
		{
			foreach(ThreatLevel level in System.Enum.GetValues(typeof(ThreatLevel)))
			{
				int threatPoints = 0;
				if(TunableHelpers.TryGetValue(threatEventsData, "ThreatLevels/" + level.ToString(), out threatPoints))
				{
					m_threatPointsForLevels[level] = threatPoints;
				}
			}

			foreach(ThreatEvent threatEvent in System.Enum.GetValues(typeof(ThreatEvent)))
			{
				int currentValue = 0;
				int[] threatPoints = new int[4];

				for(int i = 0; i < 4; ++i)
				{
					if(TunableHelpers.TryGetValue(threatEventsData, "EventPointsThreat" + (i + 1) + "/" + threatEvent.ToString(), out currentValue))
					{
						threatPoints[i] = currentValue;
					}
				}

				m_threatPointsForEvents[threatEvent] = threatPoints;
			}
		}
	}
	
	/// <summary>
	/// Runs once per level passed while stepping, with the level just reached and the final target.
	/// Reaching Threat4 posts guards; reaching any other level undoes those postings. Stepping from
	/// Threat1 to Threat4 therefore restores at Threat2 and Threat3 before posting at Threat4.
	/// </summary>
	private void ThreatLevelChanged(ThreatLevel newThreatLevel, ThreatLevel targetThreatLevel, GameObject triggerEventLocation)
	{
		for(int i = 0, numListeners = m_threatLevelListeners.Length; i < numListeners; ++i)
		{
			m_threatLevelListeners[i].AIThreatLevelChanged(newThreatLevel, targetThreatLevel);
		}

		if(newThreatLevel == ThreatLevel.Threat4)
		{
			StatEventSystem.ReportStat(StatsEvent.InThreatLevel4, null, null);
			
			if(m_guardPoints == null 
			   || m_guardPoints.Count == 0)
			{
				Debug.Log("AIDirector can't send guards to guard point because no guard points are registered.", this);
			}
			else
			{
				for(int i = 0, numPoints = m_guardPoints.Count; i < numPoints; ++i)
				{
					GuardPoint guardPoint = m_guardPoints[i];
					// Both locals hold the same point and are declared inside the loop, so each
					// callback captures the point from its own iteration.
					GuardPoint currentGuardPoint = guardPoint;
					
					// Candidates are offered closest by path length and filtered by
					// AICanBeSummoned. The callback fills the point only up to
					// m_numRequestedGuards and records each posted AI for later restoration.
					m_aiManager.ProcessClosestAIsByPathLength(guardPoint.gameObject, true, m_exitGuardsRequirement, delegate(List<Helpers.ProcessObject<AI>> ais)
						{
							if(ais != null && (guardPoint.Guards.Count < currentGuardPoint.m_numRequestedGuards))
							{
								foreach(var aiProcess in ais)
								{
									AI ai = aiProcess.m_object;
									
									ai.BehaviourStack.dispositionBehaviour.GuardLocation = currentGuardPoint;
									ai.BehaviourStack.dispositionBehaviour.SetDisposition(DispositionOptions.Disposition.Guard);
									currentGuardPoint.Guards.Add(ai);
									m_aiWithModifiedBehaviour.Add(ai);
									
									if(currentGuardPoint.Guards.Count == currentGuardPoint.m_numRequestedGuards)
									{
										break;
									}
								}
							}
						}, AICanBeSummoned);
				}
			}
		}
		else
		{
			// Only active AIs that are alive and not downed get their original disposition back.
			// The whole set is cleared regardless, so skipped AIs are forgotten.
			for(int i = 0, numAI = AIManager.all_AI.Length; i < numAI; ++i)
			{
				AI ai = AIManager.all_AI[i];
				
				if(ai != null)
				{
					if(ai.gameObject.activeInHierarchy
					   && ai.IsAliveNotDowned() 
					   && m_aiWithModifiedBehaviour.Contains(ai))
					{
						ai.BehaviourStack.dispositionBehaviour.RestoreOriginalDisposition();
					}
				}
			}
			
			m_aiWithModifiedBehaviour.Clear();
		}
	}

	/// <summary>
	/// Excludes AIs that are unconscious or stunned, that their disposition or responsibilities
	/// keep in place, that are already posted at a guard point, or that carry keys.
	/// </summary>
	private bool AICanBeSummoned(AI ai)
	{
		return  ai.IsConsciousNotStunned()
			&& ai.BehaviourStack.dispositionBehaviour.CanBeSummonedFromDisposition
				&& !ai.HasResponsibilitiesThatRestrictMovement()
				&& !IsExitGuard(ai)
				&& !IsKeyHolder(ai);
	}

	private bool IsExitGuard(AI ai)
	{
		if(m_guardPoints != null)
		{
			foreach (GuardPoint gp in m_guardPoints)
			{
				if (gp.Guards.Contains(ai))
				{
					return true;
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Any collectable of type Keys marks the AI as a key holder.
	/// </summary>
	private bool IsKeyHolder(AI ai)
	{
		IEnumerable<Item> collectables = ai.Inventory.GetCollectables(false);

		foreach (CollectableItem item in collectables)
		{
			if (item.m_itemType == ItemKing.Item.Keys)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Caches the manager singletons. The send-searchers coroutine is not started in the safe
	/// house, so the kill counter there never triggers a search.
	/// </summary>
	protected override void Start()
	{
		base.Start();

		m_aiManager = (AIManager)PersistentScripts.AIManager;
		m_userManager = UserManager.Instance;
		m_levelData = (LevelData)PersistentScripts.LevelData;
		m_searchOverlord = (SearchOverlord)GameLogic.SearchOverlord;
		
		if(m_searchOverlord == null)
		{
			Debug.LogError("Missing SearchOverlord", this);
		}

		if (!Helpers.IsInSafeHouse())
		{
			StartCoroutine (UpdateSendSearchersAfterKills ());
		}
		m_random = new BasicRand();
		m_random.Init();
	}

	/// <summary>
	/// The tuneables-loaded subscription lives only while the component is enabled, so disabling it
	/// means reloaded tuneables are not applied.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		LevelData.OnTuneablesLoaded += LevelData_OnTuneablesLoaded;
	}

	protected override void OnDisable()
	{
		LevelData.OnTuneablesLoaded -= LevelData_OnTuneablesLoaded;
		base.OnDisable();
	}
	
	/// <summary>
	/// Disposes the random source, unsubscribes from every player's health, and clears all session
	/// tables before the base teardown.
	/// </summary>
	protected override void OnDestroy()
	{
		if(m_random != null)
		{
			m_random.Dispose();
			m_random = null;
		}

		UserManager userManagerInstance = UserManager.Instance;
		if (userManagerInstance != null)
		{
			using (IEnumerator<UserManager.Player> playerEnumerator = userManagerInstance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
				while (playerEnumerator.MoveNext())
				{
					UserManager.Player currentPlayer = playerEnumerator.Current;
					if (currentPlayer != null)
					{
						if (currentPlayer.Health)
						{ // Unsubscribe the health change events from Health objects so we don't get called again
							currentPlayer.Health.RemoveHealthChangeListener(this);
						}
					}
				}
			}
		}

		m_activeCombatSessions.Clear();
		m_activeSearchSessions.Clear();
		m_mostRecentSearchSessions.Clear();
		
		base.OnDestroy();
	}

	private void LevelData_OnTuneablesLoaded(LevelData levelData)
	{
		LoadTuneableThreatData();
	}

	public void AddGuardPoint(GuardPoint guardPoint)
	{
		m_guardPoints.Add(guardPoint);
	}

	public void RemoveGuardPoint(GuardPoint guardPoint)
	{
		m_guardPoints.Remove(guardPoint);
	}
	
	public void AddEscapePoint(EscapePoint escapePoint)
	{
		Helpers.AddToArray(ref m_escapePoints, escapePoint);
	}
	
	public void RemoveEscapePoint(EscapePoint escapePoint)
	{
		Helpers.RemoveFromArrayQuick(ref m_escapePoints, escapePoint);
	}

	public void AddThreatEventListener(IThreatEventListener listener)
	{
		Helpers.AddToArray(ref m_threatEventListeners, listener);
	}

	public void RemoveThreatEventListener(IThreatEventListener listener)
	{
		Helpers.RemoveFromArrayQuick(ref m_threatEventListeners, listener);
	}
	
	public void AddThreatLevelListener(IThreatLevelListener listener)
	{
		Helpers.AddToArray(ref m_threatLevelListeners, listener);
	}
	
	public void RemoveThreatLevelListener(IThreatLevelListener listener)
	{
		Helpers.RemoveFromArrayQuick(ref m_threatLevelListeners, listener);
	}

	/// <summary>
	/// Per-frame work happens only once the level is loaded. Combat sessions are refreshed before
	/// the heard-threat systems run.
	/// </summary>
	public override void DUOUpdate ()
	{
		base.DUOUpdate();
		if(LevelData.levelLoadState == LevelData.LevelLoadState.Loaded)
		{
			UpdateCombatSessions ();
			UpdateSearchAISinceKills();
			HeardThreatInvestigate.StaticUpdate(this);
			HeardThreatFlee.StaticUpdate();
			HeardCombatJoinIn.StaticUpdate();
		}
	}

	/// <summary>
	/// Zeroes the kill count whenever any AI is searching; this is the only place the count goes
	/// back down.
	/// </summary>
	void UpdateSearchAISinceKills()
	{
		if(m_searchOverlord.AnyAISearching)
		{
			m_killsWithoutSearchingAI = 0;
		}
	}

	/// <summary>
	/// Loops for the component's lifetime, checking every 5 seconds once loaded and every frame
	/// before that. It picks one eligible AI, preferring class type1 over type2, type2 over type3
	/// and type3 over type4, and within the chosen type the one furthest from its nearest player.
	/// Sending that AI does not reset the kill count here.
	/// </summary>
	IEnumerator UpdateSendSearchersAfterKills()
	{
		while(true)
		{
			if(LevelData.levelLoadState == LevelData.LevelLoadState.Loaded)
			{
				if(m_killsWithoutSearchingAI >= m_killsWithoutSearchingAILimit)
				{
					float furthestSqrDistToClass1 = float.MinValue;
					float furthestSqrDistToClass2 = float.MinValue;
					float furthestSqrDistToClass3 = float.MinValue;
					float furthestSqrDistToClass4 = float.MinValue;

					AI furthestClass1 = null;
					AI furthestClass2 = null;
					AI furthestClass3 = null;
					AI furthestClass4 = null;

					foreach(AI ai in AIManager.all_AI)
					{
						if(ai != null)
						{
							// Only AIs that could be added as backup are considered, meaning they
							// are summonable and standing still, wandering or patrolling.
							if(ai.gameObject.activeInHierarchy
							   && AICanBeAddedAsBackup(ai))
							{
								ClassType aiClassType = ai.ClassType; // Just get the class type component once rather than whenever
								if(aiClassType != null)
								{
									switch(aiClassType.StartingType)
									{
										case ClassType.type.type1:
										{
											float sqrDist = GetSqrDistToNearestPlayer(ai);
											if(sqrDist > furthestSqrDistToClass1)
											{
												furthestSqrDistToClass1 = sqrDist;
												furthestClass1 = ai;
											}

											break;
										}
										case ClassType.type.type2:
										{	
											// No point in checking this if we've already found a type 1
											if(furthestClass1 == null)
											{
												float sqrDist = GetSqrDistToNearestPlayer(ai);
												if(sqrDist > furthestSqrDistToClass2)
												{
													furthestSqrDistToClass2 = sqrDist;
													furthestClass2 = ai;
												}
											}
											
											break;
										}
										case ClassType.type.type3:
										{
											// These guards only skip work: even if a lower type
											// was recorded before a type1 appeared, the selection
											// below still prefers the higher type. With A (type2,
											// sqrDist 100) and B (type1, sqrDist 50), B is chosen.
											if(furthestClass1 == null && furthestClass2 == null)
											{
												float sqrDist = GetSqrDistToNearestPlayer(ai);
												if(sqrDist > furthestSqrDistToClass3)
												{
													furthestSqrDistToClass3 = sqrDist;
													furthestClass3 = ai;
												}
											}
											
											break;
										}
										case ClassType.type.type4:
										{
											if(furthestClass1 == null && furthestClass2 == null && furthestClass3 == null)
											{
												float sqrDist = GetSqrDistToNearestPlayer(ai);
												if(sqrDist > furthestSqrDistToClass4)
												{
													furthestSqrDistToClass4 = sqrDist;
													furthestClass4 = ai;
												}
											}
											
											break;
										}
									}
								}
							}
						}
					}

					AI aiToSendOnSearch = furthestClass1 != null ? furthestClass1 : furthestClass2 != null ? furthestClass2 : furthestClass3 != null ? furthestClass3 : furthestClass4;
					
					if(aiToSendOnSearch != null)
					{
						// Shows the chosen AI to the player through a camera show before switching
						// its disposition to SearchMap.
						CameraShow.Create(aiToSendOnSearch.gameObject, aiToSendOnSearch.VisionSenseTarget.Colliders,
							new float[]{ 0f }, 4, 2, CameraShow.CameraPullType.OnlyIfSingleLocalPlayer, LocalisationID.PIPREASON_GUARDSEARCH, CameraShow.CameraShowPriority.Normal);
						aiToSendOnSearch.BehaviourStack.dispositionBehaviour.SetDisposition(DispositionOptions.Disposition.SearchMap);
					}
				}
				
				yield return new WaitForSeconds(5);
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}
	
	/// <summary>
	/// Incremented for each non-player death in HealthChanged and reset by
	/// UpdateSearchAISinceKills.
	/// </summary>
	public int m_killsWithoutSearchingAI { get; set; }
	
	/// <summary>
	/// Smallest squared distance to any player; it returns float.MaxValue when there are no
	/// players.
	/// </summary>
	float GetSqrDistToNearestPlayer(AI ai)
	{
		float closestSqrDist = float.MaxValue;
		
		using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
		{
			while (players.MoveNext())
			{
				UserManager.Player player = players.Current;
				float sqrDist = (player.PlayerGO.transform.position - ai.transform.position).sqrMagnitude;
				if (sqrDist < closestSqrDist)
				{
					closestSqrDist = sqrDist;
				}
			}
		}
		
		return closestSqrDist;
	}

	/// <summary>
	/// Switches up to m_maxNumBackupToAdd of the closest eligible AIs, other than the leader, to
	/// SearchMap.
	/// </summary>
	public void AddBackupToSearch(AI searchLeader)
	{
		// Get guards that are close to the ai that started searching
		m_aiManager.ProcessClosestAIsByPathLength(searchLeader.gameObject, true, m_searchingGuardsRequirement, delegate(List<Helpers.ProcessObject<AI>> ais)
		{
			if(ais != null) // Find two AI to put into the search rather than just one
			{
				int numAddedAsBackup = 0;

				foreach(var aiProcess in ais)
				{
					AI ai = aiProcess.m_object;

					if(ai != searchLeader) // Don't want the caller to get a second set of skills!
					{
						ai.BehaviourStack.dispositionBehaviour.SetDisposition(DispositionOptions.Disposition.SearchMap);

						if(++numAddedAsBackup == m_maxNumBackupToAdd)
						{
							break;
						}
					}
				}
			}
		}, AICanBeAddedAsBackup);
	}

	/// <summary>
	/// Summonable AIs qualify only while their disposition is Still, Wander or Patrol, so AIs that
	/// are already guarding or searching are left alone.
	/// </summary>
	private bool AICanBeAddedAsBackup(AI ai)
	{
		if(AICanBeSummoned(ai))
		{
			DispositionOptions.Disposition disposition = ai.BehaviourStack.dispositionBehaviour.GetCurrentDisposition();
			if(disposition == DispositionOptions.Disposition.Still 
			   || disposition == DispositionOptions.Disposition.Wander 
			   || disposition == DispositionOptions.Disposition.Patrol)
			{
				return true;
			}
		}

		return false;
	}

	public bool CombatInprogress()
	{
		return m_activeCombatSessions.Count > 0;
	}

	/// <summary>
	/// A player qualifies as soon as it has a session, whatever minCombatSessionDuration is. An AI
	/// must currently be attacking in some session that is older than that duration.
	/// </summary>
	public bool InvolvedInCombat(MovingEntity m, float minCombatSessionDuration = 0f)
	{
		AI maybeAI = m as AI;

		foreach(KeyValuePair<PlayerControl, CombatSessionData> session in m_activeCombatSessions)
		{
			// The kind of combat this 'entity' is involved in
			if(m == session.Key)
			{
				return true;
			}
			else if(maybeAI != null)
			{
				// If the entity is an AI then there is no combat session with it directly - its in a session with the player it is attacking
				// so see if its attacking that player

				if(session.Value.Attackers().Contains(maybeAI))
				{
					if(session.Value.GetTimeSinceStart() > minCombatSessionDuration)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns the first session in which the AI currently counts as an attacker, or null when
	/// there is none or the AI is null.
	/// </summary>
	private CombatSessionData GetCombatSessionForAI(AI ai)
	{
		CombatSessionData session = null;

		foreach(KeyValuePair<PlayerControl, CombatSessionData> entry in m_activeCombatSessions)
		{
			if (ai != null)
			{
				// If the session contains the entity, then that's our combat session
				if (entry.Value.Attackers().Contains(ai))
				{
					return entry.Value;
				}
			}
		}
		return session;
	}

	public int GetNumberOfAIInCombatSession(AI ai)
	{
		CombatSessionData session = GetCombatSessionForAI(ai);
		if(session != null)
		{
			return session.Attackers().Count();
		}
		return 0;
	}

	public float TimeSinceGrenadeThrownAtPlayer(PlayerControl player)
	{
		CombatSessionData session;
		if(m_activeCombatSessions.TryGetValue(player, out session))
		{
			return session.TimeSinceGrenadeThrownAtPlayer();
		}

		return float.MaxValue;
	}

	public void SetGrenadeThrownAtPlayer(PlayerControl player)
	{
		CombatSessionData session;
		if(m_activeCombatSessions.TryGetValue(player, out session))
		{
			session.SetGrenadeThrownAtPlayer();
		}
	}

	public long CombatId(PlayerControl player)
	{
		CombatSessionData session;
		if(m_activeCombatSessions.TryGetValue(player, out session))
		{
			return session.GetUniqueId();
		}
		return kInvalidCombatId;
	}

	/// <summary>
	/// Only a call with initialAdd set can open a session. Later calls with initialAdd false just
	/// refresh an existing one. The return value is true only when this call created the session.
	/// </summary>
	public bool SetInCombat(PlayerControl player, AI ai, bool initialAdd)
	{
		// If not adding the first combat in a session, that means this ai is retaliting
		bool createSessionData = initialAdd; 
		bool addedCombatSession = false;

		CombatSessionData session = null;

		if(!(m_activeCombatSessions.TryGetValue(player, out session)))
		{
			if(createSessionData)
			{
				session = new CombatSessionData(player, m_nextCombatId++);
				m_activeCombatSessions.Add(player, session);
				addedCombatSession = true;
			}
		}

		if(session != null)
		{
			session.SetInCombat(ai);

			// The music starts only once the session is at least half a second old.
			if(m_levelData != null && session.GetTimeSinceStart() >= 0.5f) // Be a bit careful with these state changing values so we don't flush with ai coughing
			{
				m_levelData.StartLevelMusic();
			}
		}

		return addedCombatSession;
	}

	/// <summary>
	/// First pass: every AI whose combat or chase target is a player refreshes that player's
	/// session, without creating new ones. Second pass: sessions with no current attacker, or more
	/// than 2 s since their last refresh, are removed.
	/// </summary>
	void UpdateCombatSessions()
	{
		if(m_aiManager != null)
		{
			// First just mark the session as still happening up with anyone the player is still engaged with
			for(int i = 0; i < AIManager.all_AI.Length; ++i)
			{
				VisionSenseTarget vsTarget = CombatSessionData.GetAttackTarget(AIManager.all_AI[i]);
				if(vsTarget && vsTarget.IsPlayer())
				{
					SetInCombat(vsTarget.GetPlayer(), AIManager.all_AI[i], false);
				}
			}

			int numToRemove = 0;
			// Now remove the sessions that are dormant
			foreach(KeyValuePair<PlayerControl, CombatSessionData> session in m_activeCombatSessions)
			{
				if(session.Value.Attackers().Count() == 0 || session.Value.GetTimeSinceLastInCombat() > kMaxTimeSinceCombatToMaintainCombatSession)
				{
					// The first 32 dormant sessions are removed this update; any beyond that are
					// logged and stay until a later update.
					if(numToRemove < 32)
					{
						m_toRemoveScratch[numToRemove++] = session.Key;
					}
					else
					{
						Debug.LogError("This should not happen");
					}
				}
			}

			for(int j = 0; j < numToRemove; ++j)
			{
				m_activeCombatSessions.Remove(m_toRemoveScratch[j]);
			}
		}
		else
		{
			m_activeCombatSessions.Clear();
		}
	}

	/// <summary>
	/// Empty when the player has no active session.
	/// </summary>
	public IEnumerable<AI> GetAIForCombatSession(PlayerControl sessionPlayer)
	{
		CombatSessionData theSession;
		if (m_activeCombatSessions.TryGetValue(sessionPlayer, out theSession))
		{
			foreach (AI ai in theSession.Attackers())
			{
				yield return ai;
			}
		}
	}

	/// <summary>
	/// Returns the player whose session counts this AI as a current attacker, or null.
	/// </summary>
	public PlayerControl GetPlayerForCombatSession(AI sessionAI)
	{
		foreach (KeyValuePair<PlayerControl, CombatSessionData> entry in m_activeCombatSessions)
		{
			if (entry.Value.Attackers().Contains(sessionAI))
			{
				return entry.Key;
			}
		}
		return null;
	}

	public bool SearchInprogress()
	{
		return m_activeSearchSessions.Count > 0;
	}

	public bool CurrentlySearching(AI ai)
	{
		return m_activeSearchSessions.ContainsKey(ai);
	}

	/// <summary>
	/// Prefers the AI's active session. When currentSessionsOnly is false and no session is active,
	/// it falls back to the AI's last ended session.
	/// </summary>
	public SearchSessionData GetSearchSessionForAI(AI ai, bool currentSessionsOnly)
	{
		SearchSessionData session = null;

		m_activeSearchSessions.TryGetValue(ai, out session);

		if(session == null && !currentSessionsOnly)
		{
			m_mostRecentSearchSessions.TryGetValue(ai, out session);
		}

		return session;
	}

	/// <summary>
	/// Returns true only when a new session is opened. An AI already searching keeps its existing
	/// session and start time.
	/// </summary>
	public bool SearchBehaviourStarted(AI ai)
	{
		bool wasSearching = true;
		if( ! m_activeSearchSessions.ContainsKey(ai))
		{
			wasSearching = false;

			SearchSessionData session = new SearchSessionData(ai);

			m_activeSearchSessions.Add(ai, session);
		}

		return !wasSearching;
	}

	/// <summary>
	/// Closes the session only when none of Investigate, LocalSearch or SearchMap remains in the
	/// AI's behaviour stack. Closing moves it to the most-recent table and returns true.
	/// </summary>
	public bool SearchBehaviourEnded(AI ai)
	{
		if (m_activeSearchSessions.ContainsKey(ai) && !ai.BehaviourStack.BehaviourTypeInStack<Investigate>() && !ai.BehaviourStack.BehaviourTypeInStack<LocalSearch>() && !ai.BehaviourStack.BehaviourTypeInStack<SearchMap>())
		{
			SearchSessionData session = null;
			m_activeSearchSessions.TryGetValue(ai, out session);
			m_mostRecentSearchSessions[ai] = session;
			m_activeSearchSessions.Remove(ai);
			return true;
		}

		return false;
	}

}
