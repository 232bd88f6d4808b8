/*
 * Makes an AI run to a target player. Once within one unit, and with the target reporting
 * ReadyForInterrogation, it holds the target in a melee interrogation, swaps its gun for an
 * interrogation pistol and stops pathfinding. For ten seconds it faces the target and adds a score
 * event about once a second, then paths to a randomly chosen living player and ends on arrival.
 * Start caches the score tracker, player index, starting gun and AINormal cast that later steps
 * use, so it must run first. LeavingTopOfStack undoes the target, gun, animation and pathfinding
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Interrogate : AIBehaviour {
    public Interrogate() : base(AIBehaviour.Type.Interrogate) {
	}

	private SimpleNode			m_targetSimpleNode;
	

	private float				m_Interrogatetimer;
	/// <summary>
	/// Seconds of interrogation before the AI heads for a random player's position;
	/// m_Interrogatetimer counts up to this value.
	/// </summary>
	private float				m_Interrogatetime = 10.0f;
	private float				m_MoneyDecreaseTimer;
	/// <summary>
	/// Interval for score events. The counter resets only on the frame after it reaches 1, so at
	/// deltaTime 0.25 it reads 0.25, 0.5, 0.75 and 1.0, then scores on the fifth frame, every 1.25
	/// s.
	/// </summary>
	private float				m_MoneyDecreaseTime = 1.0f;
	
	private bool				m_InterrogateLocationSet;

	private Vector3 			m_InterrogateLocationPosition;	

	private bool				m_AnimationSet;
	/// <summary>
	/// -1 means this behaviour holds no pathfinding disable; any other value is the key returned by
	/// DisablePathFinding.
	/// </summary>
	private int					m_pathFindingDisabledKey = -1;

    // Player tracking for interrogate
    private PlayerScoreTracking scoreTracking;
    /// <summary>
    /// PlayerNetViewID of the target, passed to each score event; it stays 0 if Start cannot find
    /// the target's player.
    /// </summary>
    private int					playerIndex;

	private Gun					m_StartingGun;

	private AINormal m_AINormal;

	private GameObject			m_pipObject;
	
	private bool				m_playerExecuted;

	private float				m_LastPlayedVOTime;
	private float				m_PlayVOCooldownTime = 6f;
	
	
	public	PlayerControl 	m_InterrogateTarget {get; set;}
	public override AIManager.MovementSpeed 	GetMovementSpeed() 	{ return AIManager.MovementSpeed.RunningSpeed; }
	
	public override AIBehaviour.StateOfMind		GetStateOfMind() 	{ return StateOfMind.Agro; }

	protected override float StoppingDistance()
	{
		return StoppingDistClose;
	}

	/// <summary>
	/// Builds a fresh SimpleNode on each call and populates the target node list only when the node
	/// accepts the position; the callers here ignore the result.
	/// </summary>
	private bool SetObjectivePositionCheckReturnValue(Vector3 position)
	{
		m_targetSimpleNode = new SimpleNode();

		if (m_targetSimpleNode.SetTargetPositionCheckReturnValue( position ) )
		{
			PopulateTargetNodeList(m_targetSimpleNode );
			return true;
		}
		else return false;
	}

	public override void Start () 
	{
		base.Start();

        // Initialize player tracking
        scoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;

        // Get the player index from the target player
        UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, m_InterrogateTarget.gameObject);
        if (player != null)
        {
            playerIndex = player.PlayerNetViewID;
        }

		// Set here and cleared in LeavingTopOfStack; CanBeAddedToStack checks it, so a second
		// interrogation of the same target is refused.
		m_InterrogateTarget.BeingInterrogated = true;

		// The gun selected at start is hidden while interrogating and shown again on leaving.
		m_StartingGun = AIObj.inventory.GetGun(AIObj.inventory.m_WeaponSelectState);

		m_AINormal = AIObj as AINormal;
	}



	public override void LeavingTopOfStack()
	{
		base.LeavingTopOfStack();

		m_InterrogateTarget.BeingInterrogated = false;
		AIObj.AnimatedObjComponent.SetAnimationInt( AnimationID.MeleeInteraction, 0 );
		m_InterrogateTarget.AnimatedObjComponent.SetAnimationInt( AnimationID.MeleeReaction, 0, true );

		m_StartingGun.netStateRendererEnabled = true;
		m_AINormal.netStateInterrogatePistolEnabled = false;

		// Re-enables pathfinding only if this behaviour disabled it, then resets the key so a
		// later call cannot enable it twice.
		if (m_pathFindingDisabledKey != -1)
		{
			AIObj.EnablePathFinding(m_pathFindingDisabledKey);
		}

		m_pathFindingDisabledKey = -1;

		// The pip is destroyed two seconds later by a coroutine on a separate CoroutineHoster,
		// because this behaviour calls KillSelf below.
		CoroutineHoster coHost = CoroutineHoster.Create("DestroyInterrogatePip");

		if (coHost != null)
		{
			coHost.Run(waitToDestroyPip(m_pipObject));
		}

		if (AIObj.AIVO != null)
		{
            AIObj.AIVO.RequestStopVO(VOManager.VO.Interrogate);
		}

        KillSelf();
	}

	IEnumerator waitToDestroyPip(GameObject pipObject)
	{
		yield return new WaitForSeconds(2f);

		if (pipObject != null)
		{
			UnityEngine.Object.Destroy(pipObject);
		}
	}

	public override	void ExecuteBehaviour(UpdateTime updateTime)
	{
		base.ExecuteBehaviour(updateTime);

		// This is a squared distance, so the check below means closer than 1 unit.
		float distance = (AIObj.transform.position - m_InterrogateTarget.transform.position).sqrMagnitude;

		if (distance < 1.0f && m_InterrogateTarget.ReadyForInterrogation == true)
		{
			AIObj.m_aiCombat.AssignMeleeAttack( m_InterrogateTarget, Combat.AttackType.Interrogate);

			// These run on every in-range frame, not just once: the target's rigidbody is frozen
			// and the pistol swap is applied again.
			m_InterrogateTarget.rigidBody.isKinematic = true;
			m_InterrogateTarget.rigidBody.useGravity = false;

			m_StartingGun.netStateRendererEnabled = false;
			m_AINormal.netStateInterrogatePistolEnabled = true;

			// One-time setup on the first in-range frame. Pathfinding is disabled, and if there is
			// exactly one local player who is not downed, a picture-in-picture camera on the
			// target is created.
			if (!m_AnimationSet)
			{
				m_pathFindingDisabledKey = AIObj.DisablePathFinding("Interrogating");

				int player = m_userManager.GetNumPlayers( UserManager.PlayerKind.Local );

				if (player == 1)
				{
					using (IEnumerator<UserManager.Player> iter = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local) )
					{
						while(iter.MoveNext() )
						{
							UserManager.Player p = iter.Current;

							if (p.Health.Downed == false)
							{
								m_pipObject = CameraShow.Create( m_InterrogateTarget.gameObject,
									m_InterrogateTarget.VisionSenseTarget.Colliders,
									new float [1],
									Mathf.Infinity,
									2f,
									CameraShow.CameraPullType.OnlyIfSingleLocalPlayer,
									LocalisationID.PIPREASON_INTERROGATE,
									CameraShow.CameraShowPriority.Interrogate);
							}
						}
					}
				}
				m_AnimationSet = true;
			}

			if (m_Interrogatetimer < m_Interrogatetime)
			{
				m_Interrogatetimer += updateTime.deltaTime;
				if (m_MoneyDecreaseTimer < m_MoneyDecreaseTime)
				{
					m_MoneyDecreaseTimer += updateTime.deltaTime;

				}
				else
				{
					// Use score tracking instead of money deduction
					scoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.InterrogatePlayer, playerIndex);
					m_MoneyDecreaseTimer = 0;
				}

				Quaternion lookat = Quaternion.LookRotation(m_InterrogateTarget.transform.position - AIObj.transform.position );

				// Turns toward the target by a fraction of 10 × deltaTime of the remaining
				// rotation; at a deltaTime of 0.02 that is 20% per frame.
				Quaternion lookrot = Quaternion.Slerp(AIObj.transform.rotation, lookat, 10f * updateTime.deltaTime);

				AIObj.transform.rotation = lookrot;
			}
			else
			{
				// Interrogation time is up, so gather every alive, not-downed player of any kind.
				List <GameObject> playerList = new List<GameObject>();

				using (IEnumerator<UserManager.Player> iter = m_userManager.GetPlayerEnumerator( UserManager.PlayerKind.Any))
				{
					while(iter.MoveNext() )
					{
						PlayerControl controller = iter.Current.PlayerControl;

						if (controller.IsAliveNotDowned() )
						{
							playerList.Add( controller.gameObject );
						}
					}
				}

				// The destination is chosen only once; if no player qualifies, the check repeats
				// next frame.
				if (playerList.Count > 0 && m_InterrogateLocationSet == false)
				{
					int index = AIObj.CreateRand().Range( 0, playerList.Count);

					m_InterrogateLocationPosition = playerList[index].transform.position;

					SetObjectivePositionCheckReturnValue( m_InterrogateLocationPosition);

					m_InterrogateLocationSet = true;
				}
			}
		}
		else 
		{
			// The target is out of range or not ready, so re-aim at its current position every
			// frame to make the route follow it.
			SetObjectivePositionCheckReturnValue( m_InterrogateTarget.transform.position );
		}

		// Ends once the AI nearly reaches the randomly chosen player's position.
		if (m_InterrogateLocationSet == true && 
			IsAlmostAtStoppingDistance(m_InterrogateLocationPosition, 0))
		{
			EndBehaviour();
		}

		// The voice line plays only after the interrogation has begun, and at most once every 6 s;
		// because m_LastPlayedVOTime starts at 0, none plays before Time.time passes 6.
		if (m_AnimationSet && AIObj.AIVO != null && Time.time > m_LastPlayedVOTime + m_PlayVOCooldownTime)
		{
			AIObj.AIVO.RequestPlayVO(VOManager.VO.Interrogate, 0, true);
			m_LastPlayedVOTime = Time.time;
		}

		// Checked every frame regardless of range, so the target's death or suicide ends the
		// behaviour at any stage.
		Health health = m_InterrogateTarget.GetHealthComponent();

		if (health != null)
		{
			if (health.Dead() || health.CommittedSuicide)
			{
				EndBehaviour();
			}
		}
	}

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);

		// The execute animation event fires the interrogation pistol's sound and flash, zeroes the
		// target's health and records the execution for EndBehaviour.
		if (behaviourAnimation == BehaviourAnimationEnum.InterrogationExecute)
		{
			m_AINormal.m_InterrogatePistol.PlayShotAudio();
			m_AINormal.m_InterrogatePistol.MuzzleFlash();
			m_InterrogateTarget.GetHealthComponent().SetHealth( 0f, 0f, AIObj.GetDamageDealer() ); // attacker and weapon are irrelevant as the target shouldn't be capable of dying
			m_playerExecuted	= true;
		}
	} 

	/// <summary>
	/// If the target was executed and the AI's starting class is not type5, this creates an
	/// Investigate toward each alive, not-downed player. Each uses threat 1.5, LocalSearch on
	/// failure and PostInterrogate as reason. Each one that initialises is added with this
	/// behaviour preserved, and each one that fails is destroyed. If none was added, the behaviour
	/// kills itself.
	/// </summary>
	private void EndBehaviour()
	{
		bool investigateMade = false;

		if ((m_playerExecuted) && (AIObj.ClassType.StartingType != ClassType.type.type5))
		{
			using (IEnumerator<UserManager.Player> iter = m_userManager.GetPlayerEnumerator( UserManager.PlayerKind.Any))
			{
				while(iter.MoveNext() )
				{
					UserManager.Player player = iter.Current;

					PlayerControl playerController = player.PlayerControl;

					if (playerController.IsAliveNotDowned())
					{
						Investigate invObj = ScriptableObject.CreateInstance <Investigate>();

						if (invObj.InitCheckReturnValue( playerController.transform.position, 
							Investigate.SearchType.MoveToTarget,
							Investigate.EndBehaviour.LocalSearch,
							1.5f,
							Investigate.Reason.PostInterrogate,
							null,
							playerController))
						{
							AIObj.BehaviourStack.AddToStackWithPreservation(this, invObj);

							investigateMade = true;
						}
						else UnityEngine.Object.Destroy (invObj);
					}
				}
			}
		}

		if (investigateMade == false)
		{
			KillSelf ();
		}
	}

    /// <summary>
    /// Refuses a missing target, or one already being interrogated, before deferring to the base
    /// check.
    /// </summary>
    public override bool CanBeAddedToStack()
    {
        if (m_InterrogateTarget == null)
            return false;
        else if (m_InterrogateTarget.BeingInterrogated == true)
            return false;

        return base.CanBeAddedToStack();
    }
}
