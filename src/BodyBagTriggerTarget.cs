/*
 * Lets a player pick up a body bag by holding the Pickup input. Init supplies the bag and the AI
 * it belongs to. The static m_allActive list of enabled instances ensures that only the bag
 * nearest the player, on the horizontal plane, offers interaction, and SpecificShouldTrigger
 * further requires inventory room and an unblocked ray to the player. Activate broadcasts
 * _Activated, which shows the bag and bags the AI. It then plays the pickup sound, moves the bag
 * into the activator's inventory and points the player's left hand at an IK point.
 */
using System;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Mission/Body Bag Trigger Target")]
public class BodyBagTriggerTarget  : TriggerTarget
{
    private BodyBag m_bodyBag;
    private AI m_ai;

    private AudioManager m_audioManager;

    private HandIKPoint m_HandIKPoint;
    private GenericInteractionAnimations m_InteractionAnimPositions;

    /// <summary>
    /// The collider state currently mid-hold. It bypasses the line-of-sight test so a started hold
    /// isn't interrupted by obstruction.
    /// </summary>
    private TriggerCollider.TriggerColliderState m_holdingTriggerCollider;

    /// <summary>
    /// Shared by all instances. OnEnable adds to it and OnDisable removes from it, so it holds only
    /// enabled targets.
    /// </summary>
    private static BodyBagTriggerTarget[] m_allActive = new BodyBagTriggerTarget[0];

    public TriggerCollider m_triggerCollider;

    /// <summary>
    /// Reused raycast buffer of 32 entries, so the visibility test allocates nothing per call.
    /// </summary>
    RaycastHit[] hits = new RaycastHit[32];


    protected override void Awake()
    {
        base.Awake();

        m_HandIKPoint = GetComponent<HandIKPoint>();
        m_InteractionAnimPositions = GetComponent<GenericInteractionAnimations>();

        if (m_triggerCollider != null)
        {
            // Swaps the collider's prompt from Interact to Pickup.
            m_triggerCollider.RemoveInteractInput(PlayerControls.ActionMapEntry.Interact);
            m_triggerCollider.AddInteractInput(PlayerControls.ActionMapEntry.Pickup);
        }
        else
        {
            Debug.LogError("Error: InvetoryDropsBagTriggerTarget missing reference to triggerCollider [CLICK ME]", gameObject);
        }

        
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        Helpers.AddToArray<BodyBagTriggerTarget>(ref m_allActive, this);
    }

    protected override void OnDisable()
    {
        Helpers.RemoveFromArrayQuick<BodyBagTriggerTarget>(ref m_allActive, this);

        m_holdingTriggerCollider = null;

        base.OnDisable();
    }

    public void Init(BodyBag bodyBag, AI ai)
    {
        m_bodyBag = bodyBag;
        m_ai = ai;
    }

    public override void BeginHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        base.BeginHoldActivate(triggerColliderState, conditionMet);
        // The interaction animation is aligned to the holding player's own object.
        m_InteractionAnimPositions.m_interactionPoints = new GameObject[] { triggerColliderState.m_gameObject };
        m_holdingTriggerCollider = triggerColliderState;
    }

    public override void CancelHoldActivate(TriggerCollider.TriggerColliderState triggerColliderState, TriggerCondition conditionMet)
    {
        // Only the player who started the hold can clear it, so another player's cancel leaves it
        // intact.
        if (triggerColliderState == m_holdingTriggerCollider)
        {
            m_holdingTriggerCollider = null;
        }
        base.CancelHoldActivate(triggerColliderState, conditionMet);
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        if (!conditionMet.m_onlyFireOnce)
        {
            Debug.LogError("Body Bag trigger target can only be fired once as after that the item will be picked up. Please tick the 'OnlyFireOnce' paramater of the trigger condition.", this);
        }

        // The bag is activated and bagged, on all peers when networked, before it is put into the
        // inventory.
        ActivatedRPC();

        Inventory inventory = activator.m_inventory;
        if (inventory != null && m_bodyBag != null)
        {
            // Looked up lazily on first pickup, then cached.
            if (m_audioManager == null)
            {
                m_audioManager = (AudioManager)PersistentScripts.AudioManager;
            }

            m_audioManager.Play(m_bodyBag.GetPickupSound(),
                                AudioManager.Category.SFX,
                                false,
                                PooledObject<AudioLocation>.GetInstance().Construct(true),
                                false);

            inventory.PickupItem(m_bodyBag);
        }

        PlayerControl playerControl = activator.m_playerControl;
        // The grab IK is set only when the left-hand slot is empty, so an already carried item
        // isn't overridden.
        if (playerControl != null && m_HandIKPoint != null && !playerControl.PlayerInventory.HasCarryableInSlot(InventorySlotType.LeftHand))
        {
            playerControl.AnimatedObjComponent.SetAnimationFloat(AnimationID.IKGrabAnimationType, 0.0f);
            playerControl.m_LeftHandIKTarget = m_HandIKPoint.GetClosestIKPoint();
        }

        // The hold is finished once activation completes, so the line-of-sight bypass ends here.
        m_holdingTriggerCollider = null;
    }

    public override void OnStayTriggerNonEmpty()
    {

    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        Inventory inventory = triggerColliderState.m_inventory;
        // A null inventory skips this check instead of failing it.
        if (inventory != null && m_bodyBag != null && !inventory.CanPickupItem(m_bodyBag))
        {
            return false;
        }

        if (!ClosestBodyBagTrigger(triggerColliderState))
        {
            return false;
        }

        // The holding player keeps access without passing the raycast below.
        if (triggerColliderState != null && triggerColliderState == m_holdingTriggerCollider)
        {
            return true;
        }

        Vector3 toPlayer = new Vector3(
            triggerColliderState.m_gameObject.transform.position.x - transform.position.x,
            triggerColliderState.m_gameObject.transform.position.y - transform.position.y,
            triggerColliderState.m_gameObject.transform.position.z - transform.position.z);

        // The ray length is the distance to the player; the ordered hits
        // are then scanned from the nearest.
        PhysicsHelper.RaycastAllInOrder(transform.position, toPlayer, toPlayer.magnitude, hits, false, -5, QueryTriggerInteraction.UseGlobal);
        // Hits are taken nearest first. The first Player-tagged collider grants access. The first
        // non-trigger collider that isn't a ragdoll blocks access. Triggers and ragdoll colliders
        // are passed over.
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider != null)
            {
                if (hit.collider.CompareTag("Player"))
                {					
                    return true;
                }
                else if (!hit.collider.isTrigger && !MovingEntity.AllRagdollColliders.Contains(hit.collider))
                {
                    return false;
                }
            }
        }

        // If the ray hits neither the player nor a blocker, the trigger is refused.
        return false;
    }

    /// <summary>
    /// Compares squared distances on the XZ plane. For example, if this bag is 3 m from the player
    /// (9) and another is 2 m (4), this one returns false. Equal distances leave both true.
    /// </summary>
    private bool ClosestBodyBagTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        Vector3 myPos = transform.position;
        myPos.y = 0.0f;

        Vector3 pos = triggerColliderState.m_movingEntity.transform.position;
        pos.y = 0.0f;

        float mySqrMag = (myPos - pos).sqrMagnitude;

        int numActive = m_allActive.Length;
        for (int i = 0; i < numActive; i++)
        {
            // Other bags with no BodyBag yet, or whose AI is already bagged, don't compete.
            if (m_allActive[i] != this && m_allActive[i].m_bodyBag != null && !(m_allActive[i].m_bodyBag.AIBagged))
            {
                Vector3 iPos = m_allActive[i].transform.position;
                iPos.y = 0.0f;
                float iSqrMag = (iPos - pos).sqrMagnitude;
                if (iSqrMag < mySqrMag)
                {
                    return false;
                }
            }
        }

        return true;
    }

    private void ActivatedRPC()
    {
        if (m_netView != null)
        {
            // NetTargets.All includes the sender, so this peer also runs _Activated through the
            // RPC rather than directly.
            m_netView.RPC("RPC_Activated", NetTargets.All);
        }
        else
        {
            _Activated();
        }
    }

    [PunRPC]
    public void RPC_Activated()
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetVisibilityTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetVisibilityTriggerTarget, "RPC_Activated:");
        }

        _Activated();
    }

    private void _Activated()
    {
        m_bodyBag.gameObject.SetActive(true);
        m_bodyBag.BagAI(m_ai);
    }
}
