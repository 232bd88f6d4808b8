using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("New Triggers/Targets/Mission/Summon AI Trigger Target")]
public class SummonAITriggerTarget : TriggerTarget
{
	public ShadowVolume[] m_summonAIFromShadowVolumes;              // summoned AI will be required to be in at least one of these shadow volumes to react. If no shadow volumes are assigned, AI from any shadow volume can be summoned.
	public SuspiciousVolume[] m_summonAIFromSuspiciousVolumes;      // summoned AI will be required to be in at least one of these suspicious volumes to react. If no suspicious volumes are assigned, AI from any suspicious volume can be summoned.
	public AIRequirement m_aiRequirement = new AIRequirement();     // AI requirements that the chosen AI must meet (e.g. skill, type (regular, female, rifle), status). Life/Stun/Suspicious status is checked internally regardless of these settings.
	public MoveToObjective.EndBehaviour m_behaviourOnReachingTarget;   // what the summoned NPC will do once it reaches the target location
	public float m_distractedAtTargetTime;                          // the time the NPC will stand distracted at the target (only has an effect if m_behaviourOnReachingTarget is set to "Distracted")

	private AIManager m_aiManager;
	private HashSet<AI> m_summonedAI = new HashSet<AI>();
	private bool m_summonCoroutineRunning = false;

	protected override void Start()
	{
		base.Start();

		m_aiManager = (AIManager)PersistentScripts.AIManager;
	}

	/// <summary>
	/// Needs exactly one entry in m_targets, the locator the AI is sent to; anything else logs an
	/// error and summons nobody.
	/// </summary>
	override public void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		base.Activate(activator, reason, conditionMet);

		if (m_targets == null || m_targets.Length != 1)
		{
			Debug.LogError("SummonAITriggerTarget should have 1 target which is the locator to summon the AI to, can't activate this summon.", this);
			return;
		}

		// If SummonAITrigger is ignoring activates due to a trigger (SummonAITrigger is new to new triggers system so it won't have activated without a player collider), then don't bother waiting a frame or anything, just bail early
		if (activator.m_ai != null							
			&& 	conditionMet.m_triggerType == TriggerCondition.TriggerType.Stay 	
			&& reason == TriggerCollider.ActivateReason.Exit)
		{
			return;
		}

		// The flag is set after StartCoroutine, so a coroutine that finished within this call
		// would leave it stuck true, but WaitSummonAI always yields before clearing it.
		StartCoroutine(WaitSummonAI());
		m_summonCoroutineRunning = true;
	}

	/// <summary>
	/// Waits one physics step and one frame before querying AI, then hands the candidates to the AI
	/// manager with AICanBeSummoned as the filter.
	/// </summary>
	private IEnumerator WaitSummonAI()
	{
		yield return new WaitForFixedUpdate();
		yield return null;

		m_aiManager.ProcessClosestAIsByPathLength(m_targets[0], true, m_aiRequirement, (ais) =>
		{
			if (ais != null)
			{
				foreach (Helpers.ProcessObject<AI> aiToMove in ais)
				{
					if (aiToMove.m_object != null)
					{
						PositionalActionRequested decision = aiToMove.m_object.DecisionManager.GetDecisionOfType<PositionalActionRequested>();
						if (decision)
						{
							MoveToObjective newBehaviour = ScriptableObject.CreateInstance<MoveToObjective>();
							newBehaviour.SetKillDistance(0.01f);
							if (newBehaviour.InitCheckReturnValue(m_targets[0].transform, m_behaviourOnReachingTarget, m_distractedAtTargetTime))
							{
								decision.SetBehaviour(newBehaviour);
								// Only the first candidate whose MoveToObjective initialises is
								// summoned; the break stops further AI from also responding.
								m_summonedAI.Add(aiToMove.m_object);
								break;
							}
							else
							{
								// If init behaviour fails (due to missing patrol points, pathing issues, whatever) then destroy this so it doesn't leak.
								GameObject.Destroy(newBehaviour);
								Debug.LogWarning("AI not being summoned as we failed to initialise a MoveToObjective behaviour", this);
							}
						}
					}
				}
			}

			// Cleared even when no AI was found, so the trigger can fire again on a later
			// activate.
			m_summonCoroutineRunning = false;
		}, AICanBeSummoned);
    }

	/// <summary>
	/// An AI qualifies only if alive, not stunned, calm or suspicious, and inside the configured
	/// volumes.
	/// </summary>
	private bool AICanBeSummoned(AI ai)
	{
		return ai.GetHealthComponent().Alive() && 
			!ai.GetHealthComponent().Stunned() &&
			(ai.stateOfMind == AIBehaviour.StateOfMind.Calm || ai.stateOfMind == AIBehaviour.StateOfMind.Suspicious) &&
			AIMeetsVolumeRequirement(ai);
	}

	/// <summary>
	/// Prunes AI that have dropped the summons, so a guard that gave up or was destroyed no longer
	/// blocks new summons.
	/// </summary>
	private bool AnyAIResponding()
	{
		m_summonedAI.RemoveWhere(AIIgnoringSummons);
		return m_summonedAI.Count > 0;
	}

	/// <summary>
	/// An AI still counts as responding while it is moving to the objective, distracted there, or
	/// has a positional action requested.
	/// </summary>
	private bool AIIgnoringSummons(AI ai)
	{
		if (ai == null)
		{
			return true;
		}

		if (!ai.BehaviourStack.CurrentBehaviourIsType<MoveToObjective>() && !ai.BehaviourStack.CurrentBehaviourIsType<Distracted>())
		{
			PositionalActionRequested decision = ai.DecisionManager.GetDecisionOfType<PositionalActionRequested>();
			if (decision == null || !decision.ActionRequested)
			{
				return true;
			}
		}

		return false;
	}

	public override void OnStayTriggerNonEmpty()
	{
		// nothing
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		// Blocks re-triggering while a summon is pending or any summoned AI is still on its way or
		// distracted.
		return !m_summonCoroutineRunning && !AnyAIResponding();
	}

	/// <summary>
	/// Both checks must pass; an empty or null list for a volume type accepts any AI for that type.
	/// </summary>
	private bool AIMeetsVolumeRequirement(AI ai)
	{
		bool inShadowVolume = false;
		bool inSuspiciousVolume = false;

		if (m_summonAIFromShadowVolumes == null || m_summonAIFromShadowVolumes.Length == 0)
		{
			// any shadow volume
			inShadowVolume = true;
		}
		else if (TrackingVolume<ShadowVolumeT>.TrackableInAnyVolume(ai, false, null))
		{
			foreach (ShadowVolume shadowVolume in m_summonAIFromShadowVolumes)
			{
				if (shadowVolume.TrackableInThisVolume(ai))
				{
					inShadowVolume = true;
					break;
				}
			}
		}

		if (m_summonAIFromSuspiciousVolumes == null || m_summonAIFromSuspiciousVolumes.Length == 0)
		{
			// any suspicious volume
			inSuspiciousVolume = true;
		}
		else if (TrackingVolume<SuspiciousVolumeT>.TrackableInAnyVolume(ai, false, null))
		{
			foreach (SuspiciousVolume suspiciousVolume in m_summonAIFromSuspiciousVolumes)
			{
				if (suspiciousVolume.TrackableInThisVolume(ai))
				{
					inSuspiciousVolume = true;
					break;
				}
			}
		}

		return inShadowVolume && inSuspiciousVolume;
	}
}
