using Tests.SceneValidation;
using UnityEngine;

/// <summary>
/// Completes its objective once when triggered and tells other players over the network, so each
/// machine completes the same objective locally.
/// </summary>
[AddComponentMenu("New Triggers/Targets/Mission/Objective Trigger Target")]
public class ObjectiveTriggerTarget : TriggerTarget
{
	// Continuing on from the target, this gives an example of a trigger target that will allow the player to complete an Objective
	// By storing game play setting on the persistant scene, and referencing them from an objectivetrigger target, it allows setting of an
	// objective on one scrips (independent of the managing manifest asset), if we didn't want to do this, we would have to set some manifest
	// asset reference which may not be easy to locate. We could also store the objective in this level manager, and have a generator add all
	// the objectives located in it's subtree to the persistant objectives, this way the programmer would be responsible for locating the
	// objective. At this stage it's probably a case by case decision.
	// Wont be serialized now, might change with the persistant scene
	PlayerScoreTracking		m_playerScoreTracking;
	public Objective		m_objective;
	
	/// <summary>
	/// Bump this when serialized fields change shape, so MigrateLegacyValues runs again on every
	/// saved instance.
	/// </summary>
	private const int currentVersion = 1;
	[HideInInspector] public GameObject			m_objectiveLocation;
	[TestNullGameObjectReferences] public GameObject[] m_objectiveLocations;

	private UserManager		m_userManager;
	[HideInInspector] public int				m_legacyVersion;

	public ObjectiveTriggerTarget()
	{}

	/// <summary>
	/// Copies the single legacy location into the array form once per version change. Returns true
	/// only when the stored version differed.
	/// </summary>
	internal bool MigrateLegacyValues()
	{
		bool changed = false;
		if (m_legacyVersion != currentVersion)
		{
			changed = true;
			m_legacyVersion = currentVersion;

			// fix up properties here
			if (m_objectiveLocation != null)
			{
				// With no legacy location, only the version changes and the array keeps whatever
				// was set before.
				m_objectiveLocations = new GameObject[1];
				m_objectiveLocations [0] = m_objectiveLocation;
			}
		}

		return changed;
	}

	/// <summary>
	/// Runs in the editor on load and on every inspector change, so existing scenes migrate without
	/// a manual step.
	/// </summary>
	private void OnValidate()
	{
		MigrateLegacyValues();
	}


	protected override void Start()
	{
		// Call super Start with the respective variables (should share a common party in the end)
		base.Start();

		// An empty or null location list falls back to this object's own position, so the
		// objective always has at least one location.
		if (m_objectiveLocations != null && m_objectiveLocations.Length > 0)
		{
			m_objective.SetLocations(m_objectiveLocations);
		}
		else
		{
			m_objective.SetLocations(new GameObject[] { base.gameObject });
		}
		
		// Grabbing the shared play data & objectives
		m_playerScoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;

		if (m_playerScoreTracking != null)
		{
			// This is a bit of a dual hack,
			//1) We can add the objective here, because the objective holds the collider location, and also it will be deactivated by default
			//   (and Start on the objectives will never be called).
			m_playerScoreTracking.RegisterObjective (m_objective);
		}

		// May be null this early, so Activate and the RPC look it up again.
		m_userManager = UserManager.Instance;
	}


	public override void Activate (TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		base.Activate(activator, reason, conditionMet);
		
		if (m_userManager == null)
		{
			m_userManager = UserManager.Instance;
		}

		// A missing objective is logged, but the completion RPC is still sent.
		if (m_objective != null)
		{
			// Notes: Any is here because player 1 might have added an objective trigger. And there isn't a way of displaying ALL objectives until
			// Co-op is supported.
			m_objective.CompleteObjective (UserManager.PlayerKind.Any);
		}
		else
		{
			Debug.LogError ("Missing objective [click me]", this);
		}

		// MPNET:
		// An RPC tells the other players that this objective target has been completed
		if(m_netView != null)
		{
			// Send this to all other players
			SetObjectiveCompletedRPC(NetHelpers.GetNameHash(gameObject.name));
		}
	}

	public override void OnStayTriggerNonEmpty()
	{
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		// Once the objective is completed this target stops triggering, which keeps it from
		// completing twice.
		return !m_objective.completed;
	}
	
	// MPNET:
	//Character satus RPCs:
	private void SetObjectiveCompletedRPC(int goTargetNameHash)
	{
		// Offline there are no other players to tell, so no RPC is sent.
		if (NetManager.NetOnlineMode)
		{
			m_netView.RPC("RPC_SetObjectiveCompleted", NetTargets.Others, goTargetNameHash);
		}
	}

	[PunRPC]
	public void RPC_SetObjectiveCompleted(int goTargetNameHash)
	{
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetObjectiveTriggerTarget))
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetObjectiveTriggerTarget, "RPC_SetObjectiveCompleted m_netView = {0}, goTargetName = {1}", m_netView.netViewID, gameObject.name );

		// The receiver checks the name hash against its own object name, so a call only acts on
		// the target with the same name.
		if(NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
		{
			if (m_userManager == null)
			{
				m_userManager = UserManager.Instance;
			}
		
			m_objective.CompleteObjective(UserManager.PlayerKind.Any);
		}
	}
}
