/*
 * Moves one gate object between its start position and that position plus m_transformAmount.
 * Button presses, held buttons and AI Stay triggers drive it, and each activation is mirrored to
 * other clients by RPC. Activate and BeginHoldActivate set shared state (direction, hold time,
 * travel and hold flags). DUOUpdate then interpolates the gate each frame, swaps it to a
 * see-through material with its colliders off while a press travel runs, and ends the travel once
 * every target is within 0.1 units of its destination. Awake must run first: it records start
 * positions, builds a kinematic ragdoll collider child and gathers the gate's colliders.
 */
using UnityEngine;
using System.Collections.Generic;

public class GateTransformTriggerTarget : TriggerTarget
{
    /// <summary>
    /// Every enabled gate: entries are added in OnEnable and removed in OnDisable, so disabled
    /// gates are not listed.
    /// </summary>
    public static List<GateTransformTriggerTarget> AllGateTransforms = new List<GateTransformTriggerTarget>();
    /// <summary>
    /// Maps a gate's BoxCollider GameObject to its owner, filled in Awake only for gates whose
    /// target has a BoxCollider. OnDestroy of any one gate clears the whole map, other gates'
    /// entries included.
    /// </summary>
    public static Dictionary<GameObject, GateTransformTriggerTarget> AllGateModels = new Dictionary<GameObject, GateTransformTriggerTarget>();
    
    private BoxCollider gateCollider;

    #region Transform Variables

    /// <summary>
    /// World-space offset from each recorded start position to the far end of travel; every lerp
    /// and snap uses start and start + this.
    /// </summary>
    [HideInInspector]
    public Vector3 m_transformAmount;
    public bool m_pingPong;
    /// <summary>
    /// Seconds one press or AI travel takes; copied into m_conditionHoldTime for those triggers,
    /// while held buttons take their duration from the condition instead.
    /// </summary>
    public float m_PressTravelTime;

    /// <summary>
    /// World positions of the targets captured once in Awake; they stay the fixed ends of all
    /// movement afterwards.
    /// </summary>
    private Vector3[] m_startPositions;
    private Vector3[] m_previousPositions;
    /// <summary>
    /// Progress in seconds reached while holding; after release it counts down so the gate rewinds
    /// at the rate it advanced.
    /// </summary>
    private float m_previousHoldTime;
    private bool m_holdBegun = false;
    private float m_conditionHoldTime = 0f;
    /// <summary>
    /// Elapsed time of the current hold or travel; divided by m_conditionHoldTime to get the lerp
    /// fraction.
    /// </summary>
    private float m_currentHoldTime = 0f;
    /// <summary>
    /// True from the start of a press or AI travel until every target reaches its destination in
    /// DUOUpdate; while set the gate is see-through and passable and players cannot trigger it.
    /// </summary>
    private bool m_PressTravelling = false;

    /// <summary>
    /// While false, DUOUpdate returns early and the gate stops updating entirely.
    /// </summary>
    private
        bool m_fallBack = true;
    /// <summary>
    /// Direction of the current or next travel: true goes from start toward start +
    /// m_transformAmount, false goes back. It flips when a travel finishes, so at rest it names the
    /// move the gate will make next.
    /// </summary>
    private bool m_moveTowardsTarget = true;

    public Material m_NormalGateMaterial;
    public Material m_TransparentGateMaterial;

    public GameObject m_gatewayAudio; 

    /// <summary>
    /// Renderer on the first target whose material is swapped in DUOUpdate; stays null if that
    /// target has none, which also turns off the collider toggling there.
    /// </summary>
    private Renderer m_TargetRenderers;
    /// <summary>
    /// Colliders on the first target and its children, minus the ragdoll collider; switched off
    /// while a travel runs.
    /// </summary>
    private Collider[] m_TargetCollisions;
    /// <summary>
    /// Child BoxCollider matching the gate's BoxCollider on the Ignore Raycast layer; a trigger
    /// while the gate rests and solid while it travels.
    /// </summary>
    public BoxCollider m_RagdollCollider { get; private set; }

    // hand IK
    HandIKPoint m_HandIKPoint;
    #endregion

    // triggerComponent
    TriggerConditionComponent triggerComponent;
    #region Private Methods

    protected override void OnEnable()
    {
        base.OnEnable();
        AllGateTransforms.Add(this);
    }

    protected override void OnDisable()
    {
        AllGateTransforms.Remove(this);
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        if (AllGateModels.Count > 0)
            AllGateModels.Clear();
        // Stops this gate's sound instance so it does not keep playing after the gate is gone.
        if (m_audioManager != null && m_audioClipInstance != null)
            m_audioManager.Stop(m_audioClipInstance, false);
        base.OnDestroy();
    }

    protected override void Awake()
    {
        base.Awake();

        // Only a single target is supported; with more than one, the setup in the else branch is
        // skipped.
        if (m_targets.Length > 1)
        {
            Debug.LogError("We have more than one object as a gate to move in the trigger target, this isnt supported", this.gameObject);
        }
        else
        {
            gateCollider = m_targets[0].GetComponent<BoxCollider>();

            if (gateCollider != null)
            {
                // The ragdoll collider is posed at the gate before parenting, so it lines up with
                // the gate collider and then follows the gate as it moves.
                GameObject gateRagdollCollider = new GameObject();
                gateRagdollCollider.layer = LayerMask.NameToLayer("Ignore Raycast"); // the gate ragdoll collider should never block the ragdoll
                gateRagdollCollider.name = "RagdollCollider";
                gateRagdollCollider.transform.position = gateCollider.transform.position;
                gateRagdollCollider.transform.rotation = gateCollider.transform.rotation;
                gateRagdollCollider.transform.parent = gateCollider.transform;

                m_RagdollCollider = gateRagdollCollider.AddComponent<BoxCollider>();
                m_RagdollCollider.center = gateCollider.center;
                m_RagdollCollider.size = gateCollider.size;

                // A kinematic, gravity-free Rigidbody lets the collider move with the gate without
                // being pushed by physics.
                Rigidbody colliderRigidBody = gateRagdollCollider.AddComponent<Rigidbody>();
                colliderRigidBody.isKinematic = true;
                colliderRigidBody.useGravity = false;
                AllGateModels.Add(gateCollider.gameObject, this);
            }

            m_startPositions = new Vector3[m_targets.Length];
            m_previousPositions = new Vector3[m_targets.Length];
            for (int ii = 0; ii < m_targets.Length; ii++)
            {
                m_startPositions[ii] = m_targets[ii].transform.position;
            }

            Renderer gateRenderer = m_targets[0].GetComponent<Renderer>();

            if (gateRenderer != null)
                m_TargetRenderers = gateRenderer;

            // The ragdoll collider child was created above, so it is picked up here and has to be
            // removed below.
            m_TargetCollisions = m_targets[0].GetComponentsInChildren<Collider>();
        }

        m_HandIKPoint = GetComponent<HandIKPoint>();
        triggerComponent = GetComponent<TriggerConditionComponent>();
        
        //remove my ragdoll collider from the collisions
        Collider collider = null;
        // Dropping the ragdoll collider keeps DUOUpdate's enable/disable pass off it; its state is
        // driven separately through isTrigger.
        for(int i = 0; i < m_TargetCollisions.Length; ++i)
        {
            if(m_RagdollCollider != null && m_RagdollCollider == m_TargetCollisions[i])
            {
                collider = m_TargetCollisions[i];
                break;
            }
        }

        if (collider != null)
            Helpers.RemoveFromArrayQuick(ref m_TargetCollisions, collider);
    }

    protected override void Start()
    {
        base.Start();

        // Missing materials are only logged; DUOUpdate then skips the material and collider swap.
        if (m_NormalGateMaterial == null)
        {
            Debug.LogError("This gate needs the normal gate material mapping to this trigger object", this.gameObject);
        }

        if (m_TransparentGateMaterial == null)
        {
            Debug.LogError("This gate needs the transparent gate material mapping to this trigger object", this.gameObject);
        }
        // Sound calls use this manager, so they rely on Start having run.
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
    }

    AudioManager m_audioManager;

    void _Activate(bool holdactivate)
    {
        if (!m_PressTravelling)
        {
            if (holdactivate)
            {
                m_holdBegun = false;
                m_moveTowardsTarget = !m_moveTowardsTarget;
            }

            if (m_fallBack)
                SnapPositionToTargetPosition();

            if (m_pingPong)
            {
                m_currentHoldTime = 0f;
                m_previousHoldTime = 0f;
            }
            else
            {
                m_fallBack = false;
            }
        }
    }

    //bounce back when activated by ai
    bool m_AIOpened = false;
    int m_AIInTrigger = 0;
    /// <summary>
    /// A button press starts or reverses a travel of m_PressTravelTime seconds and clears any
    /// collectable lock. A Stay condition opens the gate on Enter and closes it when the last
    /// occupant exits. After updating state it calls the base and sends the resulting flags to
    /// other clients.
    /// </summary>
    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        bool unlockedGate = false;
        bool playOpenSound = false;
        if (conditionMet.m_triggerType == TriggerCondition.TriggerType.ButtonPress)
        {
            PlayerControl pc = activator.m_playerControl;
            // Only a player whose first inventory slot holds no carryable gets the grab animation,
            // with the left hand placed on the nearest IK point.
            if (pc != null && m_HandIKPoint != null && !pc.PlayerInventory.HasCarryableInSlot(0))
            {
                pc.AnimatedObjComponent.SetAnimationFloat(AnimationID.IKGrabAnimationType, 1, false);
                pc.m_LeftHandIKTarget = m_HandIKPoint.GetClosestIKPoint();
            }

            m_conditionHoldTime = m_PressTravelTime;
            // Pressing mid-travel turns the gate around in place by mirroring the elapsed time.
            // With a 2 s travel and 0.5 s elapsed toward the target (25% open), elapsed becomes
            // 1.5 s the other way, and lerping back from the far end by 0.75 gives the same 25%
            // position.
            if (m_PressTravelling)
            {
                m_moveTowardsTarget = !m_moveTowardsTarget;
                m_currentHoldTime = m_conditionHoldTime - m_currentHoldTime;
            }
            else
                m_PressTravelling = true;
            
            // A press satisfies the collectable requirement once and clears it, so later presses
            // need no collectable; the flag tells remote copies to clear it too.
            if (triggerComponent != null && triggerComponent.m_triggerCondition.m_CollectableClassType != TriggerCondition.CollectableClassType.none)
            {
                //remove
                triggerComponent.m_triggerCondition.m_CollectableClassType = TriggerCondition.CollectableClassType.none;
                unlockedGate = true;
            }

            m_holdBegun = true;

            PlayGateOpenSound();
            playOpenSound = true;
        }
        else if(conditionMet.m_triggerType == TriggerCondition.TriggerType.Stay)
        {
            m_conditionHoldTime = m_PressTravelTime;
            
            bool direction = false;

            // Enter counts AI occupants and marks the gate as AI-opened, which shuts players out
            // in SpecificShouldTrigger.
            if (reason == TriggerCollider.ActivateReason.Enter)
            {
                direction = true;
                m_AIOpened = true;
                ++m_AIInTrigger;
            }
            else if (reason == TriggerCollider.ActivateReason.Exit)
            {
                // An Exit while others remain inside does nothing, not even the base call or the
                // RPC. Any other reason leaves direction false without touching the count.
                direction = false;
                --m_AIInTrigger;
                if (m_AIInTrigger > 0)
                    return;
                m_AIOpened = false;
            }

            // Mid-travel, the gate turns around with the mirrored time only if the requested
            // direction differs.
            if (m_PressTravelling)
            {
                if (direction != m_moveTowardsTarget)
                {
                    m_moveTowardsTarget = !m_moveTowardsTarget;
                    m_currentHoldTime = m_conditionHoldTime - m_currentHoldTime;
                }
            }
            else if(m_moveTowardsTarget == direction)
            {
                m_holdBegun = true;
                m_PressTravelling = true;
                PlayGateOpenSound();
                playOpenSound = true;
            }
            else
            {
                return;
            }
        }
        base.Activate(activator, reason, conditionMet);


        // Remote copies get the resulting flags, not the trigger itself, so they do not repeat the
        // occupant counting.
        if (m_netView != null && NetManager.NetOnlineMode)
        {
            m_netView.RPC("RPC_GateTransformTriggerTarget_Activate",
                          NetTargets.Others,
                          NetHelpers.GetNameHash(gameObject.name),
                          (short)activator.CollideeNetViewID,
                          m_holdBegun,
                          m_PressTravelling,
                          m_moveTowardsTarget,
                          unlockedGate,
                          playOpenSound);
        }
    }

    /// <summary>
    /// Restarts the gate sound with its parameter at 0 unless it is already playing at 0. The
    /// arrival sound sets the parameter to 1.1, so a press after arrival restarts it, while
    /// repeated presses during one travel do not.
    /// </summary>
    void PlayGateOpenSound()
    {
        if (!string.IsNullOrEmpty(m_audioClipName))
        {
            float oldValue = m_audioManager.GetAudioParameter(m_audioClipInstance, m_audioParamName);

            if (oldValue != 0f || !m_audioManager.IsPlaying(m_audioClipInstance))
            {
                m_audioManager.Stop(m_audioClipInstance, false);

                m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(m_audioParamName, new AudioParameterValue().SetFloat(0f));

                m_audioManager.Play(m_audioClipName, AudioManager.Category.SFX, true,
                    PooledObject<AudioLocation>.GetInstance().Construct(m_targets[0].gameObject, true, -1f, 2f, false),
                    false, m_audioClipInstance, null, 1f, 1f, m_audioParams);
            }
        }
    }

    /// <summary>
    /// One-element buffer shared by every gate; each Play call overwrites slot 0 just before it is
    /// used.
    /// </summary>
    static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];
    public string m_audioClipName = "Act_Gates";
    public string m_audioParamName = "Progress";
    /// <summary>
    /// Sound instance reused for every play and stop of this gate.
    /// </summary>
    AudioClipInstance m_audioClipInstance = new AudioClipInstance();

    public override void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGateTransformTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGateTransformTriggerTarget,
                                   "LeverTriggerTarget:BeginHoldActivate : m_netView {0} netViewID={1} : triggerColliderState = {2} conditionMet = {3}",
                                   m_netView.name,
                                   m_netView.netViewID,
                                   triggerColliderState.ToString(),
                                   conditionMet.m_conditionName);
        }

        // A second begin before a cancel or finished travel is logged and ignored, keeping the
        // running hold intact; a press also sets m_holdBegun, so holds are refused during its
        // travel.
        if (m_holdBegun)
        {
            Debug.LogError("Transform Trigger Target received multiple BeginHoldActivate calls in a row. Ignoring later calls.", this);
            return;
        }

        m_holdBegun = true;
        // Hold duration comes from the condition, not m_PressTravelTime, and is also written to
        // the player's m_leaverHoldTime.
        m_conditionHoldTime = conditionMet.GetHoldTime(conditionMet.ConditionMetKey);
        triggerColliderState.m_playerControl.m_leaverHoldTime = m_conditionHoldTime;
        base.BeginHoldActivate(triggerColliderState, conditionMet);
    }

    public override void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        // Clearing the flag makes DUOUpdate rewind the gate from wherever the hold reached.
        m_holdBegun = false;
        base.CancelHoldActivate(triggerColliderState, conditionMet);
    }

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Runs each frame. It swaps material and colliders, then moves the targets in one of three
    /// modes: advancing while m_holdBegun, rewinding while m_previousHoldTime &gt; 0, otherwise
    /// snapping to the rest end. It then checks whether a travel has arrived and sets the ragdoll
    /// collider's trigger flag.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (m_targets == null || m_targets.Length == 0)
            return;

        if (!m_fallBack)
        {
            return;
        }

        // we should do this in activate, but the target does lerping in duoupdate, also doesnt have renderer references...
        if (m_NormalGateMaterial != null && m_TransparentGateMaterial != null && m_TargetRenderers != null)
        {
            Material gateMaterial = m_NormalGateMaterial;
            // During travel the gate turns see-through, all its colliders switch off so it can be
            // passed through, and the gateway audio object is switched on.
            if (m_PressTravelling == true)
            {
                gateMaterial = m_TransparentGateMaterial;

                foreach (Collider collider in m_TargetCollisions)
                    collider.enabled = false;

                if (m_gatewayAudio != null)
                    m_gatewayAudio.SetActive(true);
            }
            else
            {
                foreach (Collider collider in m_TargetCollisions)
                    collider.enabled = true;
            }
            m_TargetRenderers.material = gateMaterial;
        }

        if (m_holdBegun)
        {
            // Vector3.Lerp clamps the fraction to 0..1, so time past m_conditionHoldTime holds the
            // gate at the end; e.g. 1 s into a 2 s hold gives 0.5, halfway.
            m_currentHoldTime += Time.deltaTime;

            for (int ii = 0; ii < m_targets.Length; ii++)
            {
                Vector3 newPosition = Vector3.zero;
                if (m_moveTowardsTarget)
                {
                    newPosition = Vector3.Lerp(m_startPositions[ii], m_startPositions[ii] + m_transformAmount, m_currentHoldTime / m_conditionHoldTime);
                }
                else
                {
                    newPosition = Vector3.Lerp(m_startPositions[ii] + m_transformAmount, m_startPositions[ii], m_currentHoldTime / m_conditionHoldTime);
                }

                m_targets[ii].transform.position = newPosition;

                m_previousPositions[ii] = newPosition;
            }

            // Remembered so that a release rewinds from this point.
            m_previousHoldTime = m_currentHoldTime;
        }
        else if (m_previousHoldTime > 0)
        {
            // Both counters fall together, so a new hold resumes from the rewound point. Released
            // at 1.5 s of 2 s, the gate slides from 75% back to its start over 1.5 s.
            m_currentHoldTime -= Time.deltaTime;

            for (int ii = 0; ii < m_targets.Length; ii++)
            {
                Vector3 newPosition = Vector3.zero;
                if (m_moveTowardsTarget)
                {
                    newPosition = Vector3.Lerp(m_startPositions[ii], m_startPositions[ii] + m_transformAmount, m_previousHoldTime / m_conditionHoldTime);
                }
                else
                {
                    newPosition = Vector3.Lerp(m_startPositions[ii] + m_transformAmount, m_startPositions[ii], m_previousHoldTime / m_conditionHoldTime);
                }

                m_targets[ii].transform.position = newPosition;

                m_previousPositions[ii] = newPosition;
            }

            m_previousHoldTime -= Time.deltaTime;
        }
        else
        {
            // At rest the gate is pinned each frame to the end opposite its next direction.
            SnapPositionToTargetPosition();
        }

        if (m_PressTravelling)
        {
            // Despite its name, counts targets still more than 0.1 units (squared distance 0.01)
            // from their destination; zero means the travel has arrived.
            int NumberOfGatesAtDestination = 0;

            for (int ii = 0; ii < m_targets.Length; ii++)
            {
                Vector3 CheckPosition = Vector3.zero;
                if (m_moveTowardsTarget)
                {
                    CheckPosition = m_startPositions[ii] + m_transformAmount;
                }
                else
                {
                    CheckPosition = m_startPositions[ii];
                }
                Vector3 currentDiff = m_targets[ii].transform.position - CheckPosition;
                if (currentDiff.sqrMagnitude > 0.01f)
                {
                    NumberOfGatesAtDestination++;
                }
            }

            if (NumberOfGatesAtDestination == 0)
            {
                // Arrival resets all timing, ends the travel, leaves the gateway audio object on
                // only if the gate just reached the far end, and flips the direction for the next
                // travel.
                m_holdBegun = false;
                m_currentHoldTime = 0f;
                m_previousHoldTime = 0f;
                m_PressTravelling = false;

                if (m_gatewayAudio != null)
                    m_gatewayAudio.SetActive(m_moveTowardsTarget);

                m_moveTowardsTarget = !m_moveTowardsTarget;

                if (!string.IsNullOrEmpty(m_audioClipName))
                {
                    m_audioManager.Stop(m_audioClipInstance, false);

                    // The arrival sound carries the parameter at 1.1, which is what lets the next
                    // PlayGateOpenSound restart the sound.
                    m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>(m_audioParamName, new AudioParameterValue().SetFloat(1.1f));

                    m_audioManager.Play(m_audioClipName, AudioManager.Category.SFX, false,
                        PooledObject<AudioLocation>.GetInstance().Construct(m_targets[0], true, -1f, 2f, false),
                        false, m_audioClipInstance, null, 1f, 1f, m_audioParams);
                }
            }
        }

        // Solid only while travelling, when the gate's own colliders are off; a trigger at rest.
        if(m_RagdollCollider != null)
            m_RagdollCollider.isTrigger = !m_PressTravelling;
    }

    /// <summary>
    /// Places each target at the rest end for its next direction: the start if the next move goes
    /// toward the target, else start + m_transformAmount.
    /// </summary>
    private void SnapPositionToTargetPosition()
    {
        for (int ii = 0; ii < m_targets.Length; ii++)
        {
            if (m_moveTowardsTarget)
            {
                m_targets[ii].transform.position = m_startPositions[ii];
            }
            else
            {
                m_targets[ii].transform.position = m_startPositions[ii] + m_transformAmount;
            }
        }
    }
    public override void OnStayTriggerNonEmpty()
    {
    }

    /// <summary>
    /// Players are refused while a travel runs or while an AI holds the gate open; any non-player
    /// state passes.
    /// </summary>
    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        if (triggerColliderState.m_player != null)
        {
            if (m_PressTravelling )
                return false;

            //dont trigger again if we already trigged from an ai
            if(m_AIOpened)
                return false;
        }

        return true;
    }
    #endregion

    #region RPC

    /// <summary>
    /// Runs only on the object whose name hashes to the sent value. It copies the sender's
    /// direction and flags and uses the press travel time as duration, so this copy's DUOUpdate
    /// moves the gate the same way.
    /// </summary>
    [PunRPC]
    public void RPC_GateTransformTriggerTarget_Activate(int goTargetNameHash, short playerNetViewID, bool holdBegin, bool pressTravelling, bool direction, bool unlockGate, bool playOpenSound)
    {
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGateTransformTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGateTransformTriggerTarget,
                                       "RPC_GateTransformTriggerTarget_Activate: {0}:[{1}] actorViewID= {2} holdBegin={3} pressTravelling = {4} direction={5} unlockGate={6} playOpenSound={7}",
                                       gameObject.name,
                                       m_netView.netViewID,
                                       playerNetViewID,
                                       holdBegin,
                                       pressTravelling,
                                       direction,
                                       unlockGate,
                                       playOpenSound);
            }

            m_moveTowardsTarget = direction;
            m_holdBegun = holdBegin;
            m_PressTravelling = pressTravelling;
            m_conditionHoldTime = m_PressTravelTime;

            // Clears the collectable lock locally when the sender unlocked it.
            if (unlockGate && triggerComponent != null)
            {
                if (triggerComponent.m_triggerCondition.m_CollectableClassType != TriggerCondition.CollectableClassType.none)
                    triggerComponent.m_triggerCondition.m_CollectableClassType = TriggerCondition.CollectableClassType.none;
            }

            if (playOpenSound)
                PlayGateOpenSound();
        }
        
    }

    #endregion
}
