/*
 * Slides every object in m_targets by a fixed offset from where it stood at Awake, driven by
 * player button presses and holds, and mirrors each activation to other networked peers. A hold
 * moves the targets in step with how long the button is held, winds them back if the hold is
 * cancelled, and on completion snaps them to the far end. A press moves them over
 * m_PressTravelTime with no further input. Activate and the RPC both go through _Activate, which
 * sets the direction, timing and m_fallBack flags that DUOUpdate reads each frame. Without
 * m_pingPong the targets make one move and then stay put.
 */
using UnityEngine;

//
// Moves some objects based on the actions of the player.
//

public class TransformTriggerTarget : GenericPlayerActionTriggerTarget
{
	/// <summary>
	/// Offset added to each start position to get that target's far end; every target uses the same
	/// offset.
	/// </summary>
	public Vector3 	 m_transformAmount;
	public bool      m_pingPong = false;							// Should it return to where it's started from

	// Animation stuff
	public float	 m_PressTravelTime;

  
	/// <summary>
	/// Positions captured in Awake; every lerp and snap works from these, never from a target's
	/// current position.
	/// </summary>
	private Vector3[]   m_startPositions;
	private Vector3[]   m_previousPositions;
	/// <summary>
	/// While false, DUOUpdate returns before moving anything; it is cleared after a one-way hold
	/// completes or when a one-way press finishes travelling.
	/// </summary>
	private bool		m_fallBack = true;
	/// <summary>
	/// Direction of the current move: true runs from start toward start plus offset, false the
	/// reverse. Flipped when a hold completes or a press finishes travelling.
	/// </summary>
	private bool		m_moveTowardsTarget = true;
	private float       m_previousHoldTime = 0.0f;
	private bool        m_holdBegun = false;
	/// <summary>
	/// Duration of the current move in seconds and the divisor of every lerp ratio; taken from the
	/// condition's hold time for holds and from m_PressTravelTime for presses.
	/// </summary>
	private float       m_conditionHoldTime = 0.0f;
	private float       m_currentHoldTime = 0.0f;
	private bool		m_PressTravelling = false;
	public  TriggerInteractAudio m_triggerInteractAudio;

	/// <summary>
	/// Returns true where the base returns false, opting this target into per-frame updates.
	/// </summary>
	public override bool DoUpdate { get { return true; } }

	protected override void Awake()
    {
        base.Awake();
		
		// Both arrays are sized from m_targets, so the targets must be assigned before Awake and
		// their count must not change later, since DUOUpdate indexes all three in step.
		m_startPositions = new Vector3[m_targets.Length];
		m_previousPositions = new Vector3[m_targets.Length];

		for (var i = 0; i < m_targets.Length; i++)
		{
			m_startPositions[i] = m_targets[i].transform.position;
		}
    }

	protected override void Start()
	{
		base.Start();

	}

	/// <summary>
	/// Shared by local Activate and the RPC so both sides make the same state changes. A press arms
	/// a timed travel; a hold has already moved the targets while held, so it only flips direction.
	/// Direction, snapping and ping-pong handling are skipped while a press is still travelling.
	/// </summary>
	private void _Activate(TriggerCondition.TriggerType triggerType)
	{
		bool instant = false;
		bool wasPressTravelling = m_PressTravelling;
		if (triggerType == TriggerCondition.TriggerType.ButtonPress)
		{
			m_conditionHoldTime = m_PressTravelTime;
			m_PressTravelling = true;
			m_holdBegun = true;
		}
		else if (triggerType == TriggerCondition.TriggerType.ButtonHold)
		{
			instant = true;
		}

		if (wasPressTravelling == false)
		{
			if (instant)
			{
				m_holdBegun = false;
				m_moveTowardsTarget = !m_moveTowardsTarget;
			}

			// Snaps to the start of the move now in force: after a hold's flip that is the end the
			// hold just reached, so a completed forward hold lands every target exactly on start
			// plus offset.
			if (m_fallBack)
			{
				SnapPositionToTargetPosition();
			}


			// Ping-pong zeroes the timers so the next hold starts its lerp from zero and no
			// wind-back runs. A one-way hold clears m_fallBack here, freezing the targets where
			// they were snapped.
			if (m_pingPong)
			{
				m_currentHoldTime = 0.0f;
				m_previousHoldTime = 0.0f;
			}
			else if (m_PressTravelling == false)
			{
				// A press clears it once its travel ends, so the one move still happens.
				m_fallBack = false;
			}
		}
	}

	/// <summary>
	/// Runs _Activate before the base, which decrements the hold count for Hold activations, then
	/// sends the object's name hash, the activator's net view ID as a short and the trigger type as
	/// a byte to the other peers.
	/// </summary>
	override public void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		_Activate(conditionMet.m_triggerType);

		base.Activate(activator, reason, conditionMet);

        // Sync that we're using an interactible
        if (m_netView != null && NetManager.NetOnlineMode)
		{
            m_netView.RPC("RPC_TransformTriggerTarget_Activate", NetTargets.Others, NetHelpers.GetNameHash(gameObject.name), (short)activator.CollideeNetViewID, (byte)conditionMet.m_triggerType);
        }

        if(m_triggerInteractAudio != null)
        {
            m_triggerInteractAudio.TriggerActivated();
        }
	}

	// Called we decided to activate a condition, in order to show hold animation and similar stuff
	public override void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
	{
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTransformTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTransformTriggerTarget, "LeverTriggerTarget:BeginHoldActivate : m_netView {0} netViewID={1} : triggerColliderState = {2} conditionMet = {3}",
                    m_netView.name, m_netView.netViewID, triggerColliderState.ToString(), conditionMet.m_conditionName);
        }

        // Keeps m_conditionHoldTime and the base hold count from being set up twice for one hold.
        if (m_holdBegun)
        {
            Debug.LogError("Transform Trigger Target received multiple BeginHoldActivate calls in a row. Ignoring later calls.", this);
            return;
        }
  
        m_holdBegun = true;

        m_conditionHoldTime = conditionMet.GetHoldTime(conditionMet.ConditionMetKey);

		// Ok, we need to give player control of hold time now
		triggerColliderState.m_playerControl.m_leaverHoldTime = m_conditionHoldTime;

        base.BeginHoldActivate(triggerColliderState, conditionMet);

        if(m_triggerInteractAudio != null)
        {
            m_triggerInteractAudio.TriggerHoldBegun();
        }
	}

	public override void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
	{
		// Clears the flag without zeroing the timers, so DUOUpdate winds the targets back from
		// wherever the hold reached.
		m_holdBegun = false;

		base.CancelHoldActivate(triggerColliderState, conditionMet);
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();

		if (m_targets == null || m_targets.Length == 0)
		{
			// oh well.
			return;
		}

		if (m_fallBack == false)
		{
			return;
		}

		// Runs during a hold or a press travel, since a press also sets m_holdBegun. Example:
		// m_conditionHoldTime 2 and 0.5 s elapsed gives a ratio of 0.25, a quarter of the way
		// along the offset; Vector3.Lerp clamps the ratio at 1, so overrunning the time leaves
		// targets at the end.
		if (m_holdBegun)
		{
			m_currentHoldTime += Time.deltaTime;

			for (var i = 0; i < m_targets.Length; i++)
			{
				Vector3 newPos = Vector3.zero;

				if (m_moveTowardsTarget)
				{
					newPos = Vector3.Lerp(m_startPositions[i], m_startPositions[i] + m_transformAmount, m_currentHoldTime / m_conditionHoldTime);
				}
				else
				{
					newPos = Vector3.Lerp(m_startPositions[i] + m_transformAmount, m_startPositions[i], m_currentHoldTime / m_conditionHoldTime);
				}

				m_targets[i].transform.position = newPos;
				m_previousPositions[i] = newPos;
			}

			// Records how far the hold got so the wind-back branch can retreat from that point.
			m_previousHoldTime = m_currentHoldTime;
		}
		else if (m_previousHoldTime > 0.0f)
		{
			// Hold cancelled part way: m_previousHoldTime counts down each frame, so targets
			// retrace their path at the speed they advanced; 0.5 s held takes 0.5 s to return.
			m_currentHoldTime -= Time.deltaTime;

			for (var i = 0; i < m_targets.Length; i++)
			{
				Vector3 newPos = Vector3.zero;

				if (m_moveTowardsTarget)
				{
					newPos = Vector3.Lerp(m_startPositions[i], m_startPositions[i] + m_transformAmount, m_previousHoldTime / m_conditionHoldTime);
				}
				else
				{
					newPos = Vector3.Lerp(m_startPositions[i] + m_transformAmount, m_startPositions[i], m_previousHoldTime / m_conditionHoldTime);
				}

				m_targets[i].transform.position = newPos;
				m_previousPositions[i] = newPos;
			}

			m_previousHoldTime -= Time.deltaTime;

			// Fires once, on the frame the countdown crosses zero, because the branch is not
			// entered again after that.
			if(m_triggerInteractAudio != null && m_previousHoldTime <= 0.0f)
            {
                m_triggerInteractAudio.TriggerHoldCancelled();
            }
		}

		// A press finishes only when every target is within 0.1 units (squared distance 0.01) of
		// the end of the current direction; the loop stops at the first target still short.
		if (m_PressTravelling)
		{
			int maxTravelledTargets = 0;
			for (int i = 0; i < m_targets.Length; i++)
			{
				var targetPos = m_startPositions[i];

				if (m_moveTowardsTarget)
				{
					targetPos += m_transformAmount;
				}

				//Giving a little wiggle room for floating point errors whilst checking that all the targets aren't equal
				if ((m_targets[i].transform.position - targetPos).sqrMagnitude > 0.01f)
				{
					// hasn't yet travelled all the way to the target
					maxTravelledTargets++;
					break;
				}
			}

			// If all the moving targets have reached their designated location
			if (maxTravelledTargets == 0)
			{
				// time to reset hold so that we can travel back
				m_holdBegun = false;
				// Resets timers and flags so the next press or hold starts fresh in the opposite
				// direction; without m_pingPong, m_fallBack goes false and DUOUpdate moves nothing
				// more.
				m_currentHoldTime = 0.0f;
				m_previousHoldTime = 0.0f;
				m_PressTravelling = false;
				// A one-way move stops here.
				m_fallBack = m_pingPong;

				//flip movement direction
				m_moveTowardsTarget = !m_moveTowardsTarget;
			}
		}

	}

	/// <summary>
	/// Places each target at the origin of the move given by m_moveTowardsTarget: its start
	/// position when moving forward, start plus offset when moving back.
	/// </summary>
	private void SnapPositionToTargetPosition()
	{
		// re-set back to initial position
		for (int i = 0; i < m_targets.Length; i++)
		{
			if (m_moveTowardsTarget)
			{
				m_targets[i].transform.position = m_startPositions[i];
			}
			else
			{
				m_targets[i].transform.position = m_startPositions[i] + m_transformAmount;
			}
		}
	}

	public override void OnStayTriggerNonEmpty()
	{
		// nothing
	}

	/// <summary>
	/// Adds no condition of its own, so this target always allows the trigger to fire.
	/// </summary>
	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		return true;
	}

    [PunRPC]
    public void RPC_TransformTriggerTarget_Activate(int goTargetNameHash, short playerNetViewID, byte triggerType)
    {
        // Only the object whose name matches the sent hash reacts. It calls _Activate alone, so
        // the remote side mirrors the movement state without re-broadcasting, touching hold counts
        // or playing audio.
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTransformTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTransformTriggerTarget, "RPC_LeverTriggerTarget_Activate m_netView={0} playerNetViewID={1}, goTargetName={2} triggerType={3}",
                    m_netView.netViewID, playerNetViewID, gameObject.name, triggerType);
            }

            TriggerCondition.TriggerType triggerAction = (TriggerCondition.TriggerType)triggerType;
            _Activate(triggerAction);

            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTransformTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTransformTriggerTarget, "RPC_TransformTriggerTarget_Activate: UPDATE : {0} - netViewID {1} triggerAction={2}",
                                gameObject.name, playerNetViewID, triggerAction.ToString());
            }
        }
    }

}
