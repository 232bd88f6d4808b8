/*
 * An inventory item that hides dead AI bodies near its owner. Each DUOUpdate scans Health.m_all
 * for a dead, not-hidden, unbagged AI body within m_useRange and in line of sight. While one
 * exists and the owner is not stunned, downed or performing an action, it shows a held HideBody
 * prompt. Use repeats the search on the owning client and, through RPC_BodyHiderExecuteUse, on the
 * other clients. Only the master or an offline game runs the hide coroutine and broadcasts
 * RPC_BodyHiderShazam. On every client that RPC spawns the effect and spends a charge.
 * m_hideBodyPromptHandle is shared prompt state: it is non-null exactly while a prompt is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ExtensionMethods;


//This class is responsible for providing the player with the body hider item 
public class BodyHider : InventoryItem
{
    /// <summary>
    /// Capacity of the static hits buffer that RaycastVision reads ray hits into.
    /// </summary>
    const int MaxRaycastHits = 32;
    /// <summary>
    /// World-space radius. It is used for the strict less-than distance check in
    /// CheckCanHideHealthComponent and for the effect's sphere collider radius.
    /// </summary>
    public float m_useRange = 2f;
	/// <summary>
	/// Remaining charges. Each _Shazam subtracts one and destroys the item once the count drops
	/// below 1, so the default of 1 allows a single use.
	/// </summary>
	public float m_initalAmmoCount = 1f;

	public int m_ammoCrateAmount;

    /// <summary>
    /// Seconds that bodies spend in the hiding state before EnemiesDisappear marks them hidden.
    /// </summary>
    public float m_DisapearTimeAfterActivate;
    private HUDIndividual m_HUD_Individual = null;
    private PlayerControls m_PlayerControls = null;
    private PlayerControl m_playerControl;
    /// <summary>
    /// Non-null only while the prompt is on screen. ShowPrompt does nothing while it is set and
    /// HidePrompt clears it, so the prompt is not recreated every update.
    /// </summary>
    private PromptHandle m_hideBodyPromptHandle = null;
    private GameObject m_bodyHiderEffectPrefab;
    
    /// <summary>
    /// Created in Start; runs EnemiesDisappear and is stopped when that coroutine finishes.
    /// </summary>
    private CoroutineHoster m_coroutineHoster = null;

    /// <summary>
    /// Cached lazily in DUOUpdate and cleared by OwnerChanged, so a new owner's Health is looked up
    /// again.
    /// </summary>
    private Health m_ownerHealth = null;
    /// <summary>
    /// Layer index resolved in Start; _Shazam leaves effect children on this layer untouched.
    /// </summary>
    int ignoreRaycastLayer;
    /// <summary>
    /// Result of the latest DUOUpdate scan. CanUse returns it rather than searching again.
    /// </summary>
    bool m_validBodyToHideInRange;
    public override bool DoUpdate { get { return true; } }
    
	protected override void Awake()
	{
		base.Awake();
		// Using `as` leaves the prefab null if the resource is missing or is not a GameObject.
		m_bodyHiderEffectPrefab = Resources.Load("Prefabs/Items/BodyHiderEffect") as GameObject;

		ownerChanged += OwnerChanged;
	}

	protected override void Start()
	{
		base.Start();

		// An item spawned without an owner gets its owner components later through Pickup.
		if (owner != null)
		{
            GetOwnerComponents();
		}

        m_coroutineHoster = CoroutineHoster.Create("Body Hider Remove Bodies", true, true);
        ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
	}

    protected override void OnDisable()
    {
        base.OnDisable();
        // Removes any shown prompt so it does not stay on the HUD after the item is disabled.
        HidePrompt(ref m_hideBodyPromptHandle);
    }

	private void OwnerChanged(Item item)
	{
        m_ownerHealth = null;
	}

	//called when this item is picked up
	public override void Pickup()
	{
		base.Pickup();
		GetOwnerComponents();
	}

    /// <summary>
    /// Static, so every BodyHider shares one buffer; its contents are only meaningful until the
    /// next RaycastVision call.
    /// </summary>
    static RaycastHit[] hits = new RaycastHit[MaxRaycastHits];
	public override void DUOUpdate()
	{ 
        base.DUOUpdate();

		if (owner != null)
		{ 
            if (m_ownerHealth == null)
            {
                m_ownerHealth = Health.GetHealth(owner.gameObject);
            }

            // Reset every update, so a stunned or downed owner never keeps a stale true.
            m_validBodyToHideInRange = false;
            if (m_ownerHealth != null && !m_ownerHealth.Stunned() && !m_ownerHealth.Downed)
            {
                // Only the existence of a hideable body matters here, so the scan stops at the
                // first match.
                foreach (Health bodyToHide in Health.m_all)
                {
                    if (CheckCanHideHealthComponent(bodyToHide, owner))
                    {
                        m_validBodyToHideInRange = true;
                        break;
                    }
                }
            }

            if (m_validBodyToHideInRange && m_playerControl != null && !m_playerControl.PerformingAction)
            {
                // Refreshes controls and HUD references before showing the prompt, so the prompt
                // goes to the current owner's HUD.
                GetOwnerComponents();
                ShowPrompt(HUDPrompt.PromptType.Environment, PlayerControls.ActionMapEntry.HideBody, PlayerControls.ActionType.Held, ref m_hideBodyPromptHandle);
            }
            else
            {
                HidePrompt(ref m_hideBodyPromptHandle);
            }
        }
		else
		{
            HidePrompt(ref m_hideBodyPromptHandle);
		} 
	} 

    public override bool CanUse()
    {
        return m_validBodyToHideInRange;
    }

    /// <summary>
    /// Collects every hideable body around playerOwner. This runs on the using client from Use and
    /// on other clients from RPC_BodyHiderExecuteUse. Only the master or an offline game starts the
    /// hide coroutine, and Shazam is gated the same way.
    /// </summary>
    private void _BodyHiderUse(GameObject playerOwner)
    { 
        if (playerOwner != null)
        { 
            MovingEntity ownerMovingEntity = MovingEntity.GetMovingEntity(playerOwner);
            if (ownerMovingEntity != null)
            {
                // The array grows by one per match through Helpers.AddToArray.
                Health[] bodyToHides = new Health[0];
                foreach (Health bodyToHide in Health.m_all)
                {
                    if (CheckCanHideHealthComponent(bodyToHide, playerOwner))
                    {
                        Helpers.AddToArray(ref bodyToHides, bodyToHide);
                    }
                }

                if (bodyToHides.Length > 0)
                {
                    if (NetManager.offlineMode || NetManager.isMasterClient)
                    {
                        if (m_coroutineHoster != null)
                        {
                            m_coroutineHoster.Run(EnemiesDisappear(bodyToHides));
                        }
                    }
                    Shazam(ownerMovingEntity);
                } 
            } 
        } 
    }

    /// <summary>
    /// Broadcasts to all clients, the sender included, with this item's name hash and the owner's
    /// net view ID. Receivers use them to find the item and the player. The owner's NetView comes
    /// from m_currentOrLastOwnerMovingEntity.
    /// </summary>
    void Shazam(MovingEntity ownerMovingEntity)
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            if (NetView != null)
            {
                NetView ownerNetView = m_currentOrLastOwnerMovingEntity.NetView;
                if (ownerNetView == null)
                {
                    DebugHelpers.LogErrorFormatOnceOnly(this, "BodyHider.Shazam : NetView component missing from {0}", gameObject.name);
                    return;
                }
                NetView.RPC("RPC_BodyHiderShazam", NetTargets.All, NetHelpers.GetNameHash(gameObject.name), (short)ownerNetView.netViewID);
            }
        }
    }

    /// <summary>
    /// Runs on each client from RPC_BodyHiderShazam. It spawns the effect at the owner, sizes its
    /// sphere to m_useRange and moves the collected child objects onto the owner's layer. Children
    /// on Ignore Raycast are left as they are. It then calls base.Use and spends a charge.
    /// </summary>
    void _Shazam(MovingEntity ownerMovingEntity)
    {
        GameObject bodyHiderEffectGO = GameObject.Instantiate(
                                        m_bodyHiderEffectPrefab, 
                                        ownerMovingEntity.gameObject.transform.position, 
                                        Quaternion.identity);

        SphereCollider BodyHiderSphereCollider = bodyHiderEffectGO.GetComponent<SphereCollider>();

        BodyHiderSphereCollider.radius = m_useRange;

        Transform[] transforms = null;

        Helpers.GetComponentsInChildrenUsingStopLayer(ref transforms, bodyHiderEffectGO.transform);

        for(int i = 0;i < transforms.Length;i++)
        {
            GameObject go = transforms[i].gameObject;
            if (go.layer != ignoreRaycastLayer)
            {
                go.layer = ownerMovingEntity.gameObject.layer;
            }
            
        }

        // The base item's Use runs here, once the effect has been applied, rather than in the Use
        // override.
        base.Use();
		m_initalAmmoCount--;

		// With 1 charge: 1 - 1 = 0, and 0 < 1, so the item is dropped and destroyed.
		if (m_initalAmmoCount < 1)
		{
			DropAndDestroy();
		}
        HidePrompt(ref m_hideBodyPromptHandle);
    }

    /// <summary>
    /// True only for a dead, not-hidden AI body that is not in a bagged body bag, is closer than
    /// m_useRange and can be seen from the player's lower spine. The sight line runs to the body's
    /// lower spine and ignores the body's own CharacterDetails hierarchy. Any exception during the
    /// sight test yields false.
    /// </summary>
    private bool CheckCanHideHealthComponent(Health health, GameObject playerOwner)
    { 

        if (playerOwner!= null && health != null && health.bodyHiddenState == Health.BodyHiddenState.notHidden && !health.Alive())
        {
            MovingEntity ME = health.MovingEntity;
            AI aI = ME as AI;
            if (aI!= null)
            {
                if (aI.BodyBag == null || aI.BodyBag.AIBagged == false)
                {
                    // The range check uses transform positions, while the sight ray below runs
                    // between the two lower-spine bones.
                    float distance = Vector3.Distance(playerOwner.transform.position, health.transform.position);
                    if (distance < m_useRange)
                    {
                        MovingEntity playerME = MovingEntity.GetMovingEntity(playerOwner, false);
                        if (playerME != null && playerME.CharacterDetails != null && playerME.CharacterDetails.lowerSpine != null && ME.CharacterDetails != null && ME.CharacterDetails.lowerSpine != null)
                        {
                            try
                            {
                                Vector3 playerPosition = playerME.CharacterDetails.lowerSpine.position;
                                Vector3 direction = ME.CharacterDetails.lowerSpine.position - playerPosition;
                                float distanceToTarget;
                                // distanceToTarget from this ExtensionMethods call serves as the
                                // ray length, so the ray stops at the body.
                                direction.Normalize(out distanceToTarget);
                                if (RaycastVision(playerPosition, direction, distanceToTarget, null, ME.CharacterDetails.gameObject))
                                {
                                    return true;
                                }
                            }
                            catch (System.Exception)
                            {
                                return false;
                            }
                        }
                    } 
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Marks every non-null body as hiding, waits m_DisapearTimeAfterActivate seconds and then
    /// marks them hidden. Entries destroyed during the wait are skipped in the second pass.
    /// </summary>
    IEnumerator EnemiesDisappear(Health[] enemies)
    { 
        for (int i = 0; i < enemies.Length; i ++)
        {
            Health aHealth = enemies[i];

            if (aHealth != null)
            {
                aHealth.SetBodyHiddenState(Health.BodyHiddenState.hiding);
            }
        }
        yield return new WaitForSeconds(m_DisapearTimeAfterActivate);

        for (int i = 0; i < enemies.Length; i++)
        {
            Health aHealth = enemies[i];

            if (aHealth != null)
            {
                aHealth.SetBodyHiddenState(Health.BodyHiddenState.hidden);
            }
        }

        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
        }

    }

    /// <summary>
    /// Offline, the search runs locally only. Online, only the client whose NetView isMine acts: it
    /// searches locally and then sends its owner's position to the other clients. If NetView is
    /// null online, nothing happens.
    /// </summary>
    public override void Use()
    {
        if (NetManager.NetOfflineMode)
        {
            _BodyHiderUse(owner);
            return;
        }

        if (NetView != null && NetView.isMine)
        {
            _BodyHiderUse(owner);
            NetView ownerNetView = m_currentOrLastOwnerMovingEntity.NetView;
            if (ownerNetView == null)
            {
                DebugHelpers.LogErrorFormatOnceOnly(this, "BodyHider.use : NetView component missing from {0}", gameObject.name);
                return;
            }
            // Sending the owner's position lets the receivers move that player there before
            // searching, so their range and sight checks start from the sender's position.
            NetView.RPC("RPC_BodyHiderExecuteUse", NetTargets.Others, NetHelpers.GetNameHash(gameObject.name), (short)ownerNetView.netViewID, ownerNetView.transform.position);
        }
    }

    /// <summary>
    /// The prompt fill is the fraction useHeldTime / m_HoldUseTime; for example, 0.5 s held against
    /// a 1 s hold time gives 0.5.
    /// </summary>
    public override void UpdateItemHoldUseProgress(float useHeldTime)
    {
       base.UpdateItemHoldUseProgress(useHeldTime);

       UpdatePromptHoldProgress(useHeldTime, ref m_hideBodyPromptHandle);
    }

    /// <summary>
    /// Builds a single-button prompt from the global prompt details. It needs the HUD, its
    /// HUDPrompt and the controls, and acts only while no prompt is shown.
    /// </summary>
    private void ShowPrompt(HUDPrompt.PromptType promptType, PlayerControls.ActionMapEntry action, PlayerControls.ActionType actionType, ref PromptHandle promptHandle)
    {
        if
            (
                m_HUD_Individual != null &&
                m_HUD_Individual.HUDPrompt != null &&
                m_PlayerControls != null &&
                promptHandle == null
                )
        {
            m_HUD_Individual.HUDPrompt.ShowUIPrompt(
                                        promptType,
                                        new HUDPromptDetails.ButtonPromptDetails[] 
                                        { 
                                            m_userManager.HUDGlobal.HUDPromptDetails.GetButtonPromptDetails(action, actionType)
                                        },
                                        ref promptHandle
                                    );
        }
    }

    private void UpdatePromptHoldProgress(float holdTime, ref PromptHandle promptHandle)
    {
        if
            (
            m_HUD_Individual != null &&
            m_HUD_Individual.HUDPrompt != null &&
            m_PlayerControls != null &&
            promptHandle != null
            )
        {
            m_HUD_Individual.HUDPrompt.UpdatePromptHoldProgress(ref promptHandle, 0, holdTime / base.m_HoldUseTime);
        }
    }

    private void HidePrompt(ref PromptHandle promptHandle)
    {
        if (
            m_HUD_Individual != null &&
            promptHandle != null
            )
        {
            m_HUD_Individual.HUDPrompt.HideUIPrompt(ref promptHandle);
            // Clearing the caller's handle lets ShowPrompt show the prompt again later.
            promptHandle = null;
        }
    }

    /// <summary>
    /// Derives PlayerControl from the current moving entity. Non-player owners leave the controls
    /// null, which blocks the prompt. If no player is found, the previous HUD reference is kept.
    /// </summary>
    private void GetOwnerComponents()
    {
		m_playerControl = m_currentMovingEntity as PlayerControl;
		
        m_PlayerControls = m_playerControl != null
                                        ? m_playerControl.m_controls
                                        : null;

        if (m_PlayerControls != null)
        {
            UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, m_PlayerControls.gameObject);

            if (player != null)
            {
                m_HUD_Individual = player.Hud;
            }
            else
            {
                Debug.LogError("Error: No player found on body hider owner");
            }

            if (m_PlayerControls == null)
            {
                Debug.LogError("Error: No player controls on body hider owner");
            }
        }
    }

    /// <summary>
    /// Walks the ray hits and returns false at the first non-trigger collider that blocks sight.
    /// Registered MovingEntity colliders, ragdoll colliders and anything under
    /// ignoreObjectGameObject never block. When ignoreColliders is set, hits on other colliders are
    /// skipped. If nothing blocks, including when there are no hits, it returns true.
    /// </summary>
    public static bool RaycastVision(
            Vector3 origin,
            Vector3 direction,
            float maxDistance,
            Collider ignoreColliders = null,
            GameObject ignoreObjectGameObject = null)
    {
        int hitsCount = PhysicsHelper.RaycastAllInOrder(origin, direction, maxDistance, hits, false);

        for (int hit = 0; hit < hitsCount; ++hit)
        {
            RaycastHit hitInfo = hits[hit];

            if (!hitInfo.collider.isTrigger)
            {
                if ((ignoreColliders == null) || (ignoreColliders == hitInfo.collider))
                {
                    // Registered and ragdoll colliders do not block vision
                    if (!ColliderRegistry<MovingEntity>.ColliderIsRegistered(hitInfo.collider) && !MovingEntity.AllRagdollColliders.Contains(hitInfo.collider))
                    {
                        bool ownerPlayerHit = false;

                        // Check if we have hit the object to ignore
                        GameObject objectToSearch = hitInfo.collider.gameObject;
                        // Climbs parent transforms to the root, so a hit on any child of the
                        // ignored object counts as that object.
                        while (objectToSearch)
                        {
                            if (objectToSearch == ignoreObjectGameObject)
                            {
                                ownerPlayerHit = true;
                                break;
                            }

                            objectToSearch = objectToSearch.transform.parent ? objectToSearch.transform.parent.gameObject : null;
                        }

                        // Anything else blocks vision
                        if (!ownerPlayerHit)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        return true;
    }

    protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
    {
        base.ApplyTuneableItemValues(tuneableItemsValues);

        // Only a tuned value that is present overrides the inspector value.
        if (tuneableItemsValues.m_ammoCrateAmout != null)
        {
            m_ammoCrateAmount = tuneableItemsValues.m_ammoCrateAmout.Value;
        }
    }

    protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
    {
        base.GetUntunedTunableValues(tuneableItemsValues);

        if (tuneableItemsValues != null)
        {
            // Records the current inspector value as the default when no tuned value exists.
            if (tuneableItemsValues.m_ammoCrateAmout == null)
            {
                tuneableItemsValues.m_ammoCrateAmout = m_ammoCrateAmount;
            }
        }
    }

    /// <summary>
    /// Received by other clients. The name hash filters out BodyHiders whose GameObject name
    /// differs. The sender's player is teleported to spawnpos before the same search runs. If the
    /// player cannot be resolved from the net view ID, nothing happens.
    /// </summary>
    [PunRPC]
    public void RPC_BodyHiderExecuteUse(int goTargetNameHash, short netPlayerId, Vector3 spawnpos)
    {
        if (!NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
            return;

        UserManager.PlayerNumber playerNumber = UserManager.Instance.GetPlayerNumberByNetViewID(netPlayerId);

        UserManager.Player player = UserManager.Instance.GetPlayer(playerNumber);

        if (player != null)
        {
            player.PlayerGO.transform.position = spawnpos;

            _BodyHiderUse(player.PlayerGO);
        }
    }

    /// <summary>
    /// Received by every client, the master included; the player's moving entity is resolved and
    /// _Shazam runs on it.
    /// </summary>
    [PunRPC]
    public void RPC_BodyHiderShazam(int goTargetNameHash, short netPlayerId)
    {
        if (!NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
            return;

        UserManager.PlayerNumber playerNumber = UserManager.Instance.GetPlayerNumberByNetViewID(netPlayerId);

        UserManager.Player player = UserManager.Instance.GetPlayer(playerNumber);

        if (player != null)
        {
            MovingEntity ownerMovingEntity = MovingEntity.GetMovingEntity(player.PlayerGO);
            _Shazam(ownerMovingEntity);
        }
    }
}
