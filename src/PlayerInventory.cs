/*
 * Runs the local player's inventory on top of the shared Inventory base. Each InventoryUpdate
 * first completes any pickup requested on the previous update. For the local, conscious player it
 * then turns input into gear use, throws, carryable drops and slot cycling, before refreshing
 * which held items are visible and the inventory-full icon. Trigger events pass through an added
 * filter component: stay events either auto-pick up matching ammo or show HUD prompts, which are
 * tracked per item in m_itemsShowingPrompt. Shared state changes such as hold resets and vent
 * entry go out as RPCs from the owning view to all clients. Reset builds the starting loadout from
 * plan details, but only offline or on the master client.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Implements IHealthListener so it can register with the player's Health in OnEnable and clear
/// pickup prompts when the player dies.
/// </summary>
public class PlayerInventory : Inventory, IHealthListener
{
    // Controls.
    private PlayerControls controls;
	
	/// <summary>
	/// Turned every update in OSDBehaviour to face the camera's forward direction, flattened onto
	/// the horizontal plane.
	/// </summary>
	public GameObject OSD_Obj;
	/// <summary>
	/// Shown while show_Inv_Icon is set; InventoryFullIcons hides it again once inv_Full_Timer
	/// reaches inv_Timer_Amount.
	/// </summary>
	public GameObject inv_Full_Obj;
	private HUDIndividual m_HUD_Individual;
	/// <summary>
	/// Set by DoItemPickedUp when a targeted pickup is refused, cleared by DropItem and by
	/// InventoryFullIcons when the timer expires.
	/// </summary>
	private bool show_Inv_Icon = false;
	private float inv_Full_Timer = 0f;
    private float inv_Timer_Amount = 1.5f;
    
    /// <summary>
    /// Resolved in Awake, and again in OnEnable if still null, because OnEnable needs it to
    /// register the health listener.
    /// </summary>
    private PlayerControl player;

    PlayerScoreTracking m_playerScoreTracking;

	// References
	PlanDetails m_PlanDetails;
    GameObject m_gameCamera;
	
	LevelData m_levelData;

    UserManager m_userManager;

    /// <summary>
    /// Created on the right hand whenever that hand is assigned; enabled for the duration of a long
    /// throw animation and disabled in ThrowItemAnimationListener.
    /// </summary>
    ThrowPositionCheck m_ThrowPositionCheck;

    /// <summary>
    /// OSDBehaviour keeps the selected weapon visible only while this is below gun_Holster_Amount;
    /// any gear or weapon selection input sets it back to zero.
    /// </summary>
    private float gun_Holster_Timer;

	float	gun_Holster_Amount 	= 3f;
	
	/// <summary>
	/// True while a throwable is being readied or a hold item is in use, which blocks gear cycling
	/// in OSDControls.
	/// </summary>
	public bool IsUsingItem
    {
		get {return m_LockSwapGear;}
	}
	bool m_LockSwapGear;

    public float gunHolsterTime
    {
        get { return gun_Holster_Timer; }
        set { gun_Holster_Timer = value; }
    }

    public bool ShowingPickupPrompt
    {
        // True whenever at least one item has a live pickup prompt entry.
        get { return m_itemsShowingPrompt.Count > 0; }
    }

    public override GameObject m_RightHand
    {
        get { return base.m_RightHand; }
        // Each assignment of a non-null hand adds a new ThrowPositionCheck component to that
        // object; a null hand leaves no check reference.
        set
        {
            base.m_RightHand = value;
            if (value != null)
            {
                m_ThrowPositionCheck = value.AddComponent<ThrowPositionCheck>();
            }
            else
            {
                m_ThrowPositionCheck = null;
            }
        }
    }
    
    /// <summary>
    /// Set and cleared only by the vent RPCs; while set, gear without CanUseInVent cannot be used
    /// and OSDBehaviour stops changing item visibility.
    /// </summary>
    bool m_inVent;
	
    /// <summary>
    /// Latches after one use so a single press or release does not use the item again each frame;
    /// cleared by RPC_ResetHoldItems or when no gear is selected.
    /// </summary>
    bool m_hasUsedItemOnPress;

    /// <summary>
    /// Set when UseItem and FireWeapon are active in the same frame and cleared only once all four
    /// of their held and released values read zero, so neither gun nor gear works until both inputs
    /// are let go.
    /// </summary>
    bool m_gunAndGearUseLocked;

    /// <summary>
    /// A drop fires once per hold, after DropItem has been held for this many seconds;
    /// m_itemDroppedSinceHoldBegan blocks repeats until the button is released.
    /// </summary>
    const float kDropButtonHoldTime = 0.05f;
    bool m_itemDroppedSinceHoldBegan;
    float m_dropHeldTime;

    OnTriggerEnterExitStayFilterSELECTIVE m_onTriggerFilter;

    /// <summary>
    /// Written to and read from the Photon stream in SerializeState.
    /// </summary>
    bool m_NetworkShowThrowableArc;



    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint) {
        // Only a death matters here; events for a Health on another object are logged and ignored.
        if (health.Dead()) {
            if (health.gameObject != gameObject) {
                Debug.LogError( "PlayerInventory received a HealthChanged event for a health that isn't it's own." + health.gameObject.name, health.gameObject);
                return;
            }
        
            RemoveAllItemPickupPrompts();
        }
    }


    /// <summary>
    /// All colliders on this object are handed to the trigger filter, which calls the three
    /// Filtered callbacks in place of raw Unity trigger messages.
    /// </summary>
    protected  override void Awake()
    {
        base.Awake();
        
        Collider[] inventoryColliders = GetComponents<Collider>();
        m_onTriggerFilter = gameObject.AddComponent<OnTriggerEnterExitStayFilterSELECTIVE>();
        m_onTriggerFilter.Init("PlayerInventory", inventoryColliders, FilteredOnTriggerEnter, FilteredOnTriggerExit, FilteredOnTriggerStay);
        
        controls = GetComponent<PlayerControls>();
        player = MovingEntity.GetPlayer(gameObject, false);
        m_playerScoreTracking = PersistentScripts.PlayerScoreTracking;
    }
	
	// Use this for initialization
	void Start ()
    {
        // The camera and HUD come from the UserManager entry matching this object; both stay null
        // when there is no manager or no matching player.
        m_userManager = UserManager.Instance;
        UserManager.Player userPlayer = (m_userManager != null)? m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject) : null;
        m_gameCamera = (userPlayer != null)? userPlayer.CameraGO : null;
        
        m_PlanDetails = PersistentScripts.PlanDetails;
        m_levelData = PersistentScripts.LevelData;
		
        m_HUD_Individual = (userPlayer != null)? userPlayer.Hud : null;
    }
	
	void OnEnable()
    {
		if(player == null)
        {
			player = MovingEntity.GetPlayer(gameObject, false);
		}

        // Paired with the removal in OnDisable, so the listener is registered only while this
        // component is enabled.
        player.GetHealthComponent().AddHealthChangeListener(this);
	}
    
    void OnDisable()
    {
        if (player != null)
        {
            player.GetHealthComponent().RemoveHealthChangeListener(this);
        }
    }

    void RemoveAllItemPickupPrompts()
    {
        // Removing item prompts will delete entries from the dictionary while we are iterating it
        // so make a temp list/iterate the list to remove the prompts
        
        List<Item> items = new List<Item>(m_itemsShowingPrompt.Count);
        // itemCount equals the number of keys copied, so the second loop visits exactly the items
        // that had prompts when it started.
        int itemCount = 0;
        foreach(KeyValuePair<Item, PromptHandle> entry in m_itemsShowingPrompt)
        {
            items.Add(entry.Key);
            ++itemCount;
        }
        
        for (int i = 0; i < itemCount; ++i)
        {
            RemoveItemPickupPrompt(items[i]);
        }
    }

    public override void InventoryUpdate ()
    {
        // Runs first so that a pickup requested during the previous update completes before new
        // input is read.
        DelayedItemPickup();
		
		if(player.IsPlayerLocal)
        {
			if(player.IsConsciousNotStunned())
			{
				m_LockSwapGear = false;
				OSDControls();
				RotateTowardsItem(Time.deltaTime, 10f);
			}
            else
            {
                // A stunned or unconscious local player cancels any throw of the selected gear
                // instead of processing input.
                ThrowableItem throwable = m_StoredGear[m_GearSelectState][0] as ThrowableItem;
                if (throwable != null)
                {
                    throwable.CancelThrow();
                }
            }
		}
		
		// Visibility, reload input and the inventory-full icon are handled for every player, not
		// just the local one.
		OSDBehaviour(Time.deltaTime);
		
		InventoryFullIcons();
		
		base.InventoryUpdate ();
	}
	/// <summary>
	/// Use is blocked while in cover, during a van transition, or while the gun-and-gear input lock
	/// is set.
	/// </summary>
	private bool CommonAllowedToUse () {
        return (player.CurrentCoverStatus == MovingEntity.CoverStatus.None) && (player.m_CurrentVanTransitionController == null) && !m_gunAndGearUseLocked;
	}
    /// <summary>
    /// The cast tests whether the selected gear slot holds a live item, so the gun is blocked while
    /// UseItem is held with gear selected, on top of the common checks.
    /// </summary>
    public bool AllowedToUseGun()
    {
		// Common.

        bool primaryText = (bool)StoredGear[m_GearSelectState][0];
        if (controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) > 0 && primaryText == true) return false;
        return CommonAllowedToUse();
    }
    /// <summary>
    /// Gear is blocked while FireWeapon is held or was released this frame, as well as by the
    /// common checks.
    /// </summary>
    public bool AllowedToUseGear()
    {
		// Common.
		return CommonAllowedToUse ()
            && controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) == 0.0f
            && controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) == 0.0f; //blocks on rate of fire cooldown
    }
    void OSDControls()
    {
        if (controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) != 0 || controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) != 0)
        {
            if (controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) != 0 || controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) != 0)
            {
                m_gunAndGearUseLocked = true;
            }
        }
		
		if(controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) == 0
            && controls.GetValue(PlayerControls.ActionMapEntry.FireWeapon, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) == 0
            && controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) == 0
            && controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) == 0)
        {
            m_gunAndGearUseLocked = false;
        }
        
		
        if (controls.GetValue(PlayerControls.ActionMapEntry.DropItem, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) > 0)
        {
            m_dropHeldTime += Time.deltaTime;
        }
        else
        {
            m_dropHeldTime = 0f;
            m_itemDroppedSinceHoldBegan = false;
        }
        
        // Drops the first occupied carryable slot. For example, with frames of 0.02 s the held
        // time reaches 0.06 on the third frame, which is at least 0.05, so the drop happens then;
        // the latch stops a second drop until the button is released.
        if (!m_itemDroppedSinceHoldBegan && m_dropHeldTime >= kDropButtonHoldTime && player.CurrentCoverStatus == MovingEntity.CoverStatus.None && !player.m_VentPlayerControl.VentInteractionActive && !player.m_LockMovement)
        {
            int firstItemSlot = -1;
            for (int i = 0; i < StoredCarryables.Length; i++)
            {
                Item[] itemSlot = StoredCarryables[i];

                if (itemSlot[0] != null)
                {
                    firstItemSlot = i;
                    break;
                }
            }
            
            if (firstItemSlot != -1)
            {
                DropItem(firstItemSlot, Inventory.StorageList.Carryables, false, false);
                
                m_itemDroppedSinceHoldBegan = true;
            }
        }
		
		//OSD Throwable Controls
		Item tempt_Gear = m_StoredGear[m_GearSelectState][0];
		
		if(tempt_Gear != null){
			
            ThrowableItem temptThrowable = tempt_Gear as ThrowableItem;
			Grenade grenade = tempt_Gear as Grenade;

			if(!player.PerformingAction){
                
                if(!m_inVent || tempt_Gear.CanUseInVent())
                {
					bool allowedToUseGear = AllowedToUseGear();

					//Throwables
					if(tempt_Gear.use_Type == Item.Interaction_Type.press)
					{                        
						PlayerControls.ActionType releaseState = PlayerControls.ActionType.Released;

						if(temptThrowable != null || grenade != null)
						{
							// Holding UseItem on a throwable or grenade readies it: gear swapping
							// is locked, a grenade's fuse is flagged to start, and any gun reload
							// is cancelled.
							if (allowedToUseGear && m_hasUsedItemOnPress != true && !Throwing && controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) > 0)
							{
								m_LockSwapGear = true;

								if (grenade!=null)
								{
									grenade.m_BeginTimer = true;
								}
								CancelReloadGun();
							}
						}
						
						// Releasing UseItem performs the use exactly once, guarded by
						// m_hasUsedItemOnPress, while no throw is already running.
						if (controls.GetValue(PlayerControls.ActionMapEntry.UseItem, releaseState, PlayerControls.CallingContext.Detect) > 0 && m_hasUsedItemOnPress != true && !Throwing && allowedToUseGear)
						{
							if (temptThrowable != null)
							{
                                // Starts the grenade fuse on release if the hold branch did not
                                // already start it.
                                if (grenade != null && grenade.m_TimerStarted == false)
								{
                                    grenade.m_BeginTimer = true;
								}

								// An aiming throw is long and plays through the animator; the
								// actual release comes later from ThrowItemAnimationListener.
								if (temptThrowable.aiming)
								{
                                    temptThrowable.CurrentThrowType = ThrowableItem.ThrowType.Long;
									
									// ThrowType encodes stance and load: 0 standing with no
									// carryable in slot 0, 1 sneaking with none, 2 standing with
									// one, 3 sneaking with one.
									int threwTypeValue = 0;
									if(!player.SneakingEnabled)
									{
										if(HasCarryableInSlot(0))
										{
											threwTypeValue = 2;
										}
										else
										{
											threwTypeValue = 0;
										}
									}
									else
									{
										if(HasCarryableInSlot(0))
										{
											threwTypeValue = 3;
										}
										else
										{
											threwTypeValue = 1;
										}
									}
									
									m_AnimatedObjectComponent.SetAnimationFloat(AnimationID.ThrowType, threwTypeValue);
									m_AnimatedObjectComponent.SetAnimationBool(AnimationID.Throw, true);

        							m_ThrowPositionCheck.enabled = true;
									
									Throwing = true;
								}
								else
                                {
                                    // Without aiming the item is thrown short and used
                                    // immediately, with no throw animation.
                                    temptThrowable.CurrentThrowType = ThrowableItem.ThrowType.Short;
									
									UseItem(m_GearSelectState);
								}
							}
							else
							{
								UseItem(m_GearSelectState);
							}

							m_hasUsedItemOnPress = true;
						}

						// Abandons a readied throwable once use becomes disallowed, unless the
						// throw animation has already started.
						if(!allowedToUseGear && !player.AnimatorComponent.GetBool(AnimationID.Throw) && temptThrowable != null)
						{
							temptThrowable.CancelThrow();
						}
					}
					//Holdables
					else if (tempt_Gear.use_Type == Item.Interaction_Type.hold)
					{
						if (m_HoldItemUsed != true)
						{
							if (controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect) > 0 && allowedToUseGear)
							{
								// Only items whose exact type is PlaceableItem are checked;
								// forward placement needs a wall, and the return leaves
								// OSDControls for this frame, skipping the release reset and slot
								// cycling below.
								if(tempt_Gear.GetType() == typeof(PlaceableItem))
								{
									PlaceableItem placeable = (PlaceableItem)tempt_Gear;

									if(placeable.m_PlaceDirection == PlaceableItem.PlaceDirection.Forward)
									{
										bool nearWall = WallPlaceCheck((PlaceableItem)tempt_Gear);

										if(nearWall == false)
										{return;}
									}
								}
								
								m_hasUsedItemOnPress = true;
								
                                m_LockSwapGear = true;
									
								UseItem(m_GearSelectState);

                                UpdateItemHoldUseProgress(m_GearSelectState);
								
								// Progress is the fraction of the hold time reached, for example
								// 0.5 s held of a 2 s hold gives 0.25; it only shows if the gear
								// item itself has a prompt entry.
								UpdateItemPickupPromptHoldProgress(tempt_Gear, m_CurrentHeldTime / tempt_Gear.m_HoldUseTime);
							}
						}
					}
					
					// Any UseItem release ends a hold, through the networked reset.
					if (controls.GetValue(PlayerControls.ActionMapEntry.UseItem, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) > 0)
					{
						ResetHoldItem();
					}
				}
			}
		}
		else{
			// With no gear selected, all use latches are cleared so the next gear picked starts
			// unlocked.
			m_HoldItemUsed = false;
            m_LockSwapGear = false;
            m_hasUsedItemOnPress = false;
		}
		
		if(Helpers.IsInSafeHouse()==false)
		{
			if(player.m_CurrentVanTransitionController == null)
			{
                // Only one axis acts per frame: a horizontal value cycles gear and takes priority
                // over a vertical value, which cycles weapons.
                float OSDX = controls.GetValue(PlayerControls.ActionMapEntry.OSDX, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect);
				float OSDY = controls.GetValue(PlayerControls.ActionMapEntry.OSDY, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect);
                
				bool playSound=false;
				if(OSDX < 0)
				{	
					if (m_LockSwapGear == false && !Throwing)
					{
						// Gear cycling allows empty slots, so it always moves one slot, wrapping
						// at either end; weapon cycling below skips empty slots.
						m_GearSelectState = FindNextFullSlot(m_StoredGear, m_GearSelectState, false, true);
						playSound=true;
					}
				}
				else if(OSDX > 0)
				{	
					if (m_LockSwapGear == false && !Throwing)
					{
						m_GearSelectState = FindNextFullSlot(m_StoredGear, m_GearSelectState, true, true);
						playSound=true;
					}
				}
				else if(OSDY < 0)
                {
                    if (FindTotalItems(m_StoredWeapons) > 0)
                    {
                        m_WeaponSelectState = FindNextFullSlot(m_StoredWeapons, m_WeaponSelectState, false, false);
                        playSound=true;

                        player.ForceUpdateAimableState();
                    }

                    // A reload is cancelled on any vertical input, even when there are no weapons
                    // to cycle.
                    CancelReloadGun();
                }
				else if(OSDY > 0)
                {
                    if (FindTotalItems(m_StoredWeapons) > 0)
                    {
                        m_WeaponSelectState = FindNextFullSlot(m_StoredWeapons, m_WeaponSelectState, true, false);
                        playSound=true;

                        player.ForceUpdateAimableState();
                    }

                    CancelReloadGun();
                }
				
				if(playSound == true)
				{
					m_AudioManager.Play("UI_ChangeWeapon", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1f, 1f, null, 0);
				}
				
				// The HUD is told about gear input even when swapping is locked, and the holster
				// timer restarts so the weapon is shown again.
				if(OSDX != 0)
                {
                    m_HUD_Individual.GearSelectionChanged(OSDX);

                    gunHolsterTime = 0f;
                }
                else if (OSDY != 0)
                {
                    m_HUD_Individual.WeaponSelectionChanged(OSDY);
                    gunHolsterTime = 0f;
                }
			}
		}
        
    }
    
    protected override void ThrowItemAnimationListener()
    {
        // When the throw position is restricted, the throwable is moved over the player's
        // horizontal position, keeping its own height, before the base releases it.
        if(m_ThrowPositionCheck.m_PositionRestricted)
        {
            ThrowableItem temptThrowable = StoredGear[m_GearSelectState][0] as ThrowableItem;
            if (temptThrowable != null)
            {
                temptThrowable.transform.position = new Vector3(transform.position.x, temptThrowable.transform.position.y, transform.position.z);
            }
        }
        
        base.ThrowItemAnimationListener();

        m_ThrowPositionCheck.enabled = false;
    }

    /// <summary>
    /// Only the owning view sends the RPC, and it reaches all clients, including the sender; on
    /// other instances this call does nothing.
    /// </summary>
    public void ResetHoldItem()
    {
        DebugHelpers.LogFormat (DebugHelpers.LogGroup.PickupExecuteUse, gameObject, "OSDControls - Stop Animation = {0}, ", gameObject.name );
		// Stop Animation	
		if (m_netView != null && m_netView.isMine)
        {
			m_netView.RPC ("RPC_ResetHoldItems", NetTargets.All);
		}
	}
	
	/// <summary>
	/// Clears the hold animation, held time and progress, and both use and swap locks, on every
	/// client.
	/// </summary>
	[PunRPC]
	public void RPC_ResetHoldItems()
	{
		m_AnimatedObjectComponent.SetAnimationInt(AnimationID.AbilityInteraction, 0);	
		HoldAnimationPositionSet = false;
	
		// Reset Timer
		m_HoldItemUsed = false;
		m_CurrentHeldTime = 0;
		UpdateItemHoldUseProgress(m_GearSelectState);
		
		// Unlock Use Press For Use
		m_hasUsedItemOnPress = false;
		
		// Unlock Gear Swap
		m_LockSwapGear = false;
    }
	
	/// <summary>
	/// Counts slots whose first entry is filled; each slot array is indexed without a null check.
	/// </summary>
	int FindTotalItems(Item[][] list)
	{
		int tempt_Total = 0;
		foreach(Item[] it in list)
        {
			if(it[0]!=null)tempt_Total++;
		}
			
		return tempt_Total;
	}
	
	/// <summary>
	/// Steps one slot at a time with wraparound until it finds an occupied slot, or any slot when
	/// canBeEmptySlot is true. With four slots, moving forward from 3 tries 0 first and moving
	/// backward from 0 tries 3 first. When a full loop finds nothing, current is returned.
	/// </summary>
	int FindNextFullSlot (Item[][] itemList, int current, bool forward, bool canBeEmptySlot = false)
	{
		int _next = current;
		if(forward)
        {
	    	do
            {
	    		_next ++;
	    		
	    		if(_next == itemList.Length) _next = 0;
	    		
				if( (itemList[_next] != null && itemList[_next][0]!=null) ||
                    canBeEmptySlot)
                {
	    			return _next;
	    		}
				
            }while(_next != current);
		}
        else
        {
	    	do
            {
	    		_next --;
    		
	    		if(_next < 0) _next = itemList.Length - 1;
	    		
				if( (itemList[_next] != null && itemList[_next][0]!=null) ||
                    canBeEmptySlot)
                {
					return _next;
	    		}
				
            }while(_next != current);
		}
		
		return current;
	}
	
	/// <summary>
	/// Casts forward from one unit above the player for one unit; true only if the hit collider is
	/// tagged StaticObject.
	/// </summary>
	bool WallPlaceCheck(PlaceableItem item)
	{
		Ray wall_ray = new Ray(new Vector3(this.transform.position.x,this.transform.position.y + 1f, this.transform.position.z), this.transform.forward);
			
		RaycastHit wallHit;
	 	wallHit = new RaycastHit();
			
		if(Physics.Raycast(wall_ray, out wallHit, 1f))
		{
			if(wallHit.collider.CompareTag("StaticObject"))
            {return true;}
		}
		else
        {return false;}
		
		return false;
	}
	
	void OSDBehaviour(float dt)
	{
		// The camera's forward vector is flattened by zeroing y and normalised, so the on-screen
		// object only turns around the vertical axis.
		Vector3 fwd = new Vector3(m_gameCamera.transform.forward.x, 0, m_gameCamera.transform.forward.z);
			fwd.Normalize();
		
		OSD_Obj.transform.rotation = Quaternion.LookRotation (fwd, Vector3.up);
		
		// Skipped in a vent or at an interaction position, leaving item visibility as it was.
		if(m_inVent == false && player.m_InteractionPositionActive == false){
			for (int a = 0; a < m_StoredWeapons.Length; a++)
            {
				if (m_StoredWeapons[a][0] != null)
                {
					// The selected weapon is activated while the holster timer is below
					// gun_Holster_Amount; otherwise it is deactivated unless marked
					// remain_In_World.
					if(gunHolsterTime < gun_Holster_Amount && a == m_WeaponSelectState)
					{
						m_StoredWeapons[a][0].gameObject.SetActive(true);
						
						AimableInventoryItem tempt_Aim = m_StoredWeapons[a][0] as AimableInventoryItem;
						if(tempt_Aim != null)
                        {
							tempt_Aim.isVisible = true;
						}
                        else
						{
							AimingAnimationSet(false);
						}
					}
					else
					{
						InventoryItem tempt_Item = m_StoredWeapons[a][0] as InventoryItem;
						if(tempt_Item && !tempt_Item.remain_In_World)
						{
							m_StoredWeapons[a][0].gameObject.SetActive(false);
						}
						
						AimableInventoryItem tempt_Aim = m_StoredWeapons[a][0] as AimableInventoryItem;
						if(tempt_Aim != null)
                        {
							tempt_Aim.isVisible = false;
						}
					}
				}
			}
		
		
			// Of all gear, only the first item in the selected slot is kept active.
			for (int a = 0; a < m_StoredGear.Length; a++)
            {
				for(int b=0; b < m_StoredGear[a].Length; b ++)
				{
					if (StoredGear[a][b] != null){
						if(a == m_GearSelectState){
							if(b == 0){
								StoredGear[a][b].gameObject.SetActive(true);
							}
							else{
								StoredGear[a][b].gameObject.SetActive(false);
							}
						}
						else{
							StoredGear[a][b].gameObject.SetActive(false);
						}
					}
				}
			}
            
			if (controls.GetValue(PlayerControls.ActionMapEntry.Reload, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0)
            {
				Gun currentGun = GetGun(m_WeaponSelectState, false);
				if(currentGun != null) currentGun.Reload();
			}
		}
	}
	
	/// <summary>
	/// Carrying weight rises by the item's weight here and falls by it in SpecificDrop.
	/// </summary>
	public override void PickupItem (Item item)
    {
		base.PickupItem(item);

		InventoryItem inventoryItem = item as InventoryItem;
		if (inventoryItem != null)
		{
			player.IncrementCarryingWeight(inventoryItem.item_Weight);
		}
	}
	
	/// <summary>
	/// The item is reactivated before the base drop so that a hidden item lands visible, and the
	/// inventory-full icon is cleared.
	/// </summary>
	public override void DropItem (int item_Slot, StorageList listType, bool DontDropStack, bool destroyOnDrop)
    {
        Item[][] itemList = m_AllStorageLists[(int)listType];
        
        if (itemList[item_Slot] != null)
        {
            itemList[item_Slot][0].gameObject.SetActive(true);
            show_Inv_Icon = false;
			base.DropItem(item_Slot, listType, DontDropStack, destroyOnDrop);
		}
    }

    /// <summary>
    /// After the base use, hold-type gear accumulates held time on each call; if the selected gear
    /// slot is now empty, selection steps back to the previous occupied slot.
    /// </summary>
    protected override void _UseItem (int item_Slot)
    {
        base._UseItem(item_Slot);
        
        Item tempt_Gear = m_StoredGear[m_GearSelectState][0];
		
        if (tempt_Gear != null)
        {
            if (tempt_Gear.use_Type == Item.Interaction_Type.hold)
            {
                m_CurrentHeldTime += Time.deltaTime;
            }
        }
        else
        {
            m_GearSelectState = FindNextFullSlot(m_StoredGear, m_GearSelectState, false, false);
        }
    }
	
	protected override void SpecificPickup(Item item)
    {
	}
	protected override void SpecificDrop(Item item)
    {
        InventoryItem inventoryItem = item as InventoryItem;
        if (inventoryItem)
        {
            player.IncrementCarryingWeight(-inventoryItem.item_Weight);
        }
	}
	
	protected override void SpecificUse(Item item)
    {
	}
	
	/// <summary>
	/// Integer division truncates: for example, 250 shared money with a ratio of 100 reports 2 loot
	/// credits.
	/// </summary>
	protected override void SpecificPickupCollectable(CollectableItem collectable)
    {
		int _score = PlayerScoreTracking.GetSharedMoney(ItemKing.GetItemScoreEvent(collectable.m_itemType));
		_score /= m_playerScoreTracking.LootScorePerCreditRatio;

        StatEventSystem.ReportStat(StatsEvent.LootCreditsCollected, player, new IntegerStatEventMetaData(_score));
	}

	public override void SpecificDropCollectable(CollectableItem collectable)
    {
	}
	
	/// <summary>
	/// Keys are gathered into a separate list so that enumeration of collectables is complete
	/// before any is moved.
	/// </summary>
	public void GiveKeysToInventory(Inventory destinationInventory)
    {
		List<CollectableItem> keysToMove = new List<CollectableItem>();
        foreach (CollectableItem thisCollectable in collectables)
		{
			if (thisCollectable.m_itemType == ItemKing.Item.Keys)
			{
				keysToMove.Add(thisCollectable);
			}
		}
		
		foreach (CollectableItem thisCollectable in keysToMove)
        {
	    	destinationInventory.PickPocketCollectable(this, thisCollectable);
        }
    }
	
	/// <summary>
	/// Accepts only an unowned item found on the collider or its parents whose object is active
	/// both locally and in the hierarchy.
	/// </summary>
	Item CommonTriggerCheck(Collider collider)
	{
		Item currentItem = collider.GetComponentInParent<Item>();
        
        if (currentItem != null && currentItem.owner == null)
        {
            GameObject root = currentItem.gameObject;

            if (root.activeSelf && root.activeInHierarchy == true)
            {
                return currentItem;
            }
        }

        return null;
    }

    /// <summary>
    /// A tracked collider being destroyed counts as a trigger exit, so its prompt and pickup target
    /// are cleared.
    /// </summary>
    private void TrackedColliderCallback(Collider collider, OnTriggerEnterExitFilterBase.ColliderEvent colliderEvent, System.Object userData)
    {
        if (colliderEvent == OnTriggerEnterExitFilterBase.ColliderEvent.Destroyed)
        {
            FilteredOnTriggerExit(collider);
        }
    }
	
	private void FilteredOnTriggerEnter (Collider collider)
    {
		if (CommonTriggerCheck(collider) != null)
		{
			// Track these on stay messages to deal with the case where the collider
			// enters the trigger and is disabled (i.e. inside a locker, closes the door)
			// then stay has to know that the trigger has been left
			m_onTriggerFilter.TrackTriggerStay (collider);
            
            // The collider's object is passed as user data to the tracked-collider callback.
            m_onTriggerFilter.TrackCollider(collider, TrackedColliderCallback, collider.gameObject);
        }
	}
	
	/// <summary>
	/// For an eligible item, ammo that can merge with carried ammo is picked up at once, and
	/// anything else gets a prompt. Prompt items then react to the Pickup input, either immediately
	/// for press items or through an animation for hold items.
	/// </summary>
	private void FilteredOnTriggerStay (Collider collider)
    {
		Item currentItem = CommonTriggerCheck(collider);
		
		if (currentItem != null)
        {
            if (player != null && player.playerState == PlayerControl.PlayerState.Playing && player.PerformingAction == false
				&& CanPickup(currentItem) && currentItem.CanPickUpRay(gameObject))
            {
				// The result is a flag set, so only the CanPickUp bit is tested.
				if ((PickupAmmoOnSameAmmoType(currentItem, true) & Inventory.PickupResult.CanPickUp) == Inventory.PickupResult.CanPickUp)
                {
					PickupItem(currentItem);
                    
                    // The sound plays here only offline.
                    if (NetManager.offlineMode)
                    {
                        m_AudioManager.Play(currentItem.GetPickupSound(), AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1f, 1f, null, 0);
                    }
                }
                else
                {
                    AddItemPickupPrompt(currentItem);
                }
                
                if(ItemIsCurrentlyShowingPickupPrompt(currentItem))
                {
                    // Height class relative to the player: for example, with the player at y 0 an
                    // item at 0.85 gives 1 and one at 1.2 gives 2. An item at exactly 1.0 matches
                    // neither test and stays 0.
                    int heightType = 0;
                    float itemHeight=currentItem.transform.position.y;
                    float playerHeight=transform.position.y;

                    if(itemHeight>playerHeight+ 0.7f)
                    {
                        if (itemHeight<playerHeight+1f)
                        {
                            heightType=1;
                        }
                    }
                    if(itemHeight>playerHeight+1f)
                    {
                        heightType=2;
                    }
					
					if(currentItem.pickup_Type == Item.Interaction_Type.press)
                    {
						if (controls.GetValue(PlayerControls.ActionMapEntry.Pickup, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0)
                        {
							// Press pickups are deferred: DoItemPickedUp runs at the start of the
							// next InventoryUpdate.
							PickupTarget = currentItem;

                            ItemPickedUp();
                        }
					} else if (currentItem.pickup_Type == Item.Interaction_Type.hold)
                    {
						if (controls.GetValue(PlayerControls.ActionMapEntry.Pickup, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect) > 0)
                        {
							m_AnimatedObjectComponent.SetAnimationBool(AnimationID.PickingUpItem, true);
							m_AnimatedObjectComponent.SetAnimationInt(AnimationID.PickUpHeight, heightType);
							
							if(player.SneakingEnabled)
							{
								m_AnimatedObjectComponent.SetAnimationBool(AnimationID.PreviousSneakValue, true);
							}
							
							// Hold pickups start the animation and turn the player toward the
							// item; releasing the button cancels both and clears the target.
							m_RotatingToItem = true;
							PickupTarget = currentItem;
						}
                        else if (controls.GetValue(PlayerControls.ActionMapEntry.Pickup, PlayerControls.ActionType.Released, PlayerControls.CallingContext.Detect) > 0)
                        {
							m_AnimatedObjectComponent.SetAnimationBool(AnimationID.PickingUpItem, false);
							m_AnimatedObjectComponent.SetAnimationInt(AnimationID.PickUpHeight, 0);
							
							m_AnimatedObjectComponent.SetAnimationBool(AnimationID.PreviousSneakValue, false);

							m_RotatingToItem = false;
							PickupTarget = null;
						}
					}
				}
			}
            else
            {
                // An item that fails any eligibility check loses its prompt, for example when
                // another player starts picking it up.
                RemoveItemPickupPrompt(currentItem);
			}
		}
	}
	
	public bool HasCarryableInSlot(int slotIndex)
	{
		if (StoredCarryables != null && StoredCarryables[slotIndex]!= null)
		{
			return StoredCarryables[slotIndex][0] != null;
		}
		
		return false;
	}
	
	/// <summary>
	/// Filling the second carryable slot ends the pickup animation and rebuilds the character model
	/// for the loot bag.
	/// </summary>
	protected override void OnPickedUpCarryable()
	{
		base.OnPickedUpCarryable();
		
		if (HasCarryableInSlot(1))
		{
			m_AnimatedObjectComponent.SetAnimationBool(AnimationID.PickingUpItem, false);
			m_AnimatedObjectComponent.SetAnimationInt(AnimationID.PickUpHeight, 0);

			player.SetUpCharacter(player.CharacterMeshType, MovingEntity.ModelChangeReason.LootBagInteraction, false);
		}
		carryableCount++;
	}
	
	/// <summary>
	/// The model is rebuilt only when the second carryable slot is empty and the player is alive.
	/// </summary>
	protected override void OnDroppedCarryable()
	{
		base.OnDroppedCarryable();

		if (!HasCarryableInSlot(1) && player.GetHealthComponent().Alive())
		{
			player.SetUpCharacter(player.CharacterMeshType, MovingEntity.ModelChangeReason.LootBagInteraction, true);
		}
	}

    void FilteredOnTriggerExit (Collider collider)
    {
        Item item = collider.GetComponentInParent<Item>();
        
        if (item != null)
        {
            RemoveItemPickupPrompt(item);
        }
        
        // When the collider has no item and there is no target, null equals null, so the animation
        // reset also runs.
        if (item == PickupTarget)
        {
            ResetAnimValues();
			
            PickupTarget = null;
        }
        
        m_onTriggerFilter.StopTrackingCollider (collider);
    }
    
    Item m_pickupTarget;
    /// <summary>
    /// The setter keeps the item's PlayerPickingUp back-reference in step, releasing the old target
    /// and claiming the new one, and does nothing if the value is unchanged.
    /// </summary>
    Item PickupTarget
    {
        get {return m_pickupTarget; }
        set {
            if (m_pickupTarget != value)
            {
                if (m_pickupTarget != null)
                {
                    m_pickupTarget.PlayerPickingUp = null;
                }
                
                m_pickupTarget = value;
                
                if (m_pickupTarget != null)
                {
                    m_pickupTarget.PlayerPickingUp = player;
                }
            }
        }
    }

    bool m_RotatingToItem;
	
	/// <summary>
	/// Interpolates a fraction of DeltaTime times Speed toward the item each frame, for example
	/// about 0.17 at 60 fps with speed 10, ignoring height difference. It stops once the target is
	/// cleared.
	/// </summary>
	private void RotateTowardsItem(float DeltaTime, float Speed)
	{
		if(m_RotatingToItem)
		{
			if(PickupTarget != null)
			{
				Vector3 relativePos = PickupTarget.transform.position - transform.position;
				relativePos.y=0;

				Quaternion targetRotation = Quaternion.LookRotation(relativePos);

				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, DeltaTime * Speed);
			}
			else
			{
				m_RotatingToItem = false;
			}
		}
	}
	
    bool m_doItemPickupNextUpdate;
	/// <summary>
	/// Consumes the flag set by ItemPickedUp, so each request yields at most one pickup attempt.
	/// </summary>
	void DelayedItemPickup()
	{
        if (m_doItemPickupNextUpdate)
        {
            DoItemPickedUp();
            
            m_doItemPickupNextUpdate = false;
        }
    }
    /// <summary>
    /// External entry point for requesting a pickup; like a press pickup, it completes on the next
    /// InventoryUpdate.
    /// </summary>
    public void TargetItemForPickup(Item pickupTarget)
    {
        PickupTarget= pickupTarget;

        ItemPickedUp();
    }
    void ItemPickedUp()
    {
        m_doItemPickupNextUpdate = true;
    }

    /// <summary>
    /// An item another player is picking up is refused; otherwise the base CanPickupItem decides.
    /// </summary>
    public bool CanPickup(Item item)
    {
        if(item != null && (!item.IsBeingPickedUp || item.PlayerPickingUp == player))
        {
            return CanPickupItem(item);
        }
        
        return false;
    }

    /// <summary>
    /// A refused pickup shows the inventory-full icon; in both outcomes the prompt is removed, the
    /// target released and rotation stopped.
    /// </summary>
    void DoItemPickedUp()
    {
        if(PickupTarget != null)
        {
            if (CanPickup(PickupTarget))
            {
                PickupItem(PickupTarget);
                m_AudioManager.Play(PickupTarget.GetPickupSound(), AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, 1f, 1f, null, 0);
            }
            else{
                show_Inv_Icon = true;
                inv_Full_Timer = 0f;
            }

            RemoveItemPickupPrompt(PickupTarget);

            PickupTarget = null;
            m_RotatingToItem = false;
        }
    }
	
	void ResetAnimValues()
	{
		m_AnimatedObjectComponent.SetAnimationBool(AnimationID.PickingUpItem, false);
	}
	
	/// <summary>
	/// One HUD prompt handle per item. Each added entry registers ItemDisableDelegate on its item,
	/// so a disabled item drops its entry.
	/// </summary>
	Dictionary<Item, PromptHandle> m_itemsShowingPrompt = new Dictionary<Item, PromptHandle>();
	
	void AddItemPickupPrompt(Item item)
	{	
		// Prompts are shown only for the local player with a HUD, and never twice for the same
		// item; keys use the Key prompt type.
		if (player != null && player.IsPlayerLocal && m_HUD_Individual != null && m_HUD_Individual.HUDPrompt != null && !m_itemsShowingPrompt.ContainsKey(item))
		{	
			PromptHandle prompt = null;
			m_HUD_Individual.HUDPrompt.ShowUIPrompt(item.m_itemType == ItemKing.Item.Keys ? HUDPrompt.PromptType.Key : HUDPrompt.PromptType.Item, new HUDPromptDetails.ButtonPromptDetails[] { item.GetPickupPromptDetails() }, ref prompt);
			m_itemsShowingPrompt[item] = prompt;
			item.AddItemDisableDelegate(ItemDisableDelegate);
		}
	}
	
	void UpdateItemPickupPromptHoldProgress(Item item, float progress)
	{
		if (m_HUD_Individual != null && m_HUD_Individual.HUDPrompt != null)
		{
			PromptHandle prompt = null;
			if (m_itemsShowingPrompt.TryGetValue(item, out prompt))
			{
				m_HUD_Individual.HUDPrompt.UpdatePromptHoldProgress(ref prompt, 0, progress);
			}
		}
	}
	
	/// <summary>
	/// Undoes AddItemPickupPrompt: hides the prompt, drops the entry and unregisters the disable
	/// delegate.
	/// </summary>
	void RemoveItemPickupPrompt(Item item)
	{
		if (m_HUD_Individual != null && m_HUD_Individual.HUDPrompt != null)
		{
			PromptHandle prompt;
			if (m_itemsShowingPrompt.TryGetValue(item, out prompt))
			{
				m_HUD_Individual.HUDPrompt.HideUIPrompt(ref prompt);
				m_itemsShowingPrompt.Remove(item);
				item.RemoveItemDisableDelegate(ItemDisableDelegate);
			}
		}
	}

	/// <summary>
	/// An entry can exist while the HUD does not currently display it, so presence alone is not
	/// enough.
	/// </summary>
	bool ItemIsCurrentlyShowingPickupPrompt(Item item)
	{
		if (m_HUD_Individual != null && m_HUD_Individual.HUDPrompt != null)
		{
			PromptHandle prompt;
			if (m_itemsShowingPrompt.TryGetValue(item, out prompt))
			{
				return m_HUD_Individual.HUDPrompt.PromptIsOnScreen(prompt);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Called by an item when it is disabled, so its prompt is hidden and its entry removed.
	/// </summary>
	void ItemDisableDelegate(Item item)
	{
		PromptHandle prompt;
		if (m_itemsShowingPrompt.TryGetValue(item, out prompt))
		{
			if(m_HUD_Individual != null)
            {
                m_HUD_Individual.HUDPrompt.HideUIPrompt(ref prompt);
            }
			m_itemsShowingPrompt.Remove(item);
		}
	}
	
	void InventoryFullIcons()
	{
		if(show_Inv_Icon){
			// The icon stays up for inv_Timer_Amount seconds of accumulated frame time, about 90
			// frames at 60 fps, then everything is reset together.
			if(inv_Full_Timer < inv_Timer_Amount){
				inv_Full_Timer += Time.deltaTime;
				inv_Full_Obj.SetActive(true);
			}
			else{
				inv_Full_Timer = 0f;
				show_Inv_Icon = false;
				inv_Full_Obj.SetActive(false);
			}
		}
		else{
			inv_Full_Timer = 0f;
			show_Inv_Icon = false;
			inv_Full_Obj.SetActive(false);
		}
	}
	
	/// <summary>
	/// The loadout is applied only offline or on the master client, and only when ApplyLoadout is
	/// enabled; applyLoadout starts true, and when level data exists the value read from it
	/// decides.
	/// </summary>
	public void Reset()
	{
        bool applyLoadout = true;
        if (m_levelData != null)
        {
            m_levelData.TryGetValue("level/ApplyLoadout", out applyLoadout);
        }
        if (applyLoadout == true && (NetManager.offlineMode || NetManager.isMasterClient))
        {
			if (m_PlanDetails != null)
            {
                UserManager.Player userPlayer = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);
                      
                if (userPlayer != null)
                {
                    UserManager.PlayerNumber playerNumber = userPlayer.PlayerNumber;
                    if (playerNumber.IsValid())
                    {
                        // Create weapons from planDetails
                        for(int slotIndex = 0; slotIndex < 2; ++slotIndex)
                        {
                            bool isItemModded;
                            ItemKing.Item item = m_PlanDetails.GetSlotItem(playerNumber, slotIndex, ItemKing.ItemInventorySlotType.Weapon, out isItemModded);
							CreateAndPickupItem(item, false, isItemModded);
						}
                        
						// Create gear from planDetails
						for (int thirdSlot = 1; thirdSlot >= 0; --thirdSlot)
						{
							bool ussItemModed;
							ItemKing.Item item = m_PlanDetails.GetSlotItem(playerNumber, thirdSlot, ItemKing.ItemInventorySlotType.Gear, out ussItemModed);
							int totalStackSize = 1;
							if(item!= ItemKing.Item.Empty)
							{
								TuneableItemValues data = ItemKing.GetBaseTuneableItemValues(item);
								if(data!=null)
								{
									if (data.m_stackMaxLimit != null)
									{
										totalStackSize = (int)data.m_stackMaxLimit;
									}
									else
									{
										Debug.LogErrorFormat("Error: Trying to give player item {0} without StackMaxLimit set in items.json", item.ToString() );
									}
								}
								else
								{
									Debug.LogErrorFormat("Error: Trying to give player item {0} without baseTuneableValues set in items.json", item.ToString() );
								}
								
								if(ussItemModed)
								{
									TuneableItemValues upgradeTuneableValues = ItemKing.GetUpgradeTuneableItemValues(item);
									if (upgradeTuneableValues.m_stackMaxLimit != null)
									{
										totalStackSize = (int)upgradeTuneableValues.m_stackMaxLimit;
									}
								}
							}
							for(int ii = 0; ii < totalStackSize; ii ++)
							{
								CreateAndPickupItem(item, false, ussItemModed);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops the weapon in the given slot, zeroes its velocity, and teleports it into the
	/// destination volume.
	/// </summary>
	public void PlaceItem(int item_Slot,TeleportDestinationVolume dest)
	{
		if(dest != null)
		{
			Item itemToPlace = m_StoredWeapons[item_Slot][0];
			if(itemToPlace != null)
			{
				DropItem(item_Slot, StorageList.Weapons, false, false);
				itemToPlace.rigidBody.velocity = Vector3.zero;
				TeleportVolume.Teleport(itemToPlace.gameObject,dest);
            }
		}
	}
	
	/// <summary>
	/// Only the owning view broadcasts vent entry to all clients.
	/// </summary>
	public void _EnterVent ()
    {
		if (m_netView != null && m_netView.isMine)
		{
			m_netView.RPC ("RPC_EnterVent", NetTargets.All);
		}		
	}
	
	/// <summary>
	/// In the vent every stored weapon is deactivated, every carryable's renderer is disabled and
	/// all pickup prompts are removed.
	/// </summary>
	[PunRPC]
	public void RPC_EnterVent ()
	{
		m_inVent = true;
			
		for (int i = 0; i < m_StoredWeapons.Length; i++)
        {
			for (int j = 0; j < m_StoredWeapons[i].Length; j++)
            {
				if (m_StoredWeapons[i][j] != null)
                {
					m_StoredWeapons[i][j].gameObject.SetActive(false);
				}
			}
		}
			
		for (int a=0; a<m_StoredCarryables.Length; a++)
		{
			for (int b=0; b<m_StoredCarryables[a].Length; b++)
			{
				if (m_StoredCarryables[a][b] != null)
				{
					m_StoredCarryables[a][b].m_Renderer.enabled = false;
				}
			}
		}
		RemoveAllItemPickupPrompts();
	}
	
	public void _LeaveVent ()
    {
		if (m_netView != null && m_netView.isMine)
		{
			m_netView.RPC("RPC_LeaveVent", NetTargets.All);
		}		
	}
			
	/// <summary>
	/// Carryable renderers come back here; weapons are not reactivated directly, since OSDBehaviour
	/// resumes managing visibility once m_inVent is false.
	/// </summary>
	[PunRPC]
	public void RPC_LeaveVent ()
	{
		m_inVent = false;
			
		for (int a=0; a<m_StoredCarryables.Length; a++)
		{
			for (int b=0; b<m_StoredCarryables[a].Length; b++)
			{
				if (m_StoredCarryables[a][b] != null)
				{
					m_StoredCarryables[a][b].m_Renderer.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// After the base drop, if the selected gear slot is now empty, selection moves back to the
	/// previous occupied slot.
	/// </summary>
	public override void DropItem(Item item, StorageList listType, bool DontDropStack, bool destroyOnDrop)
    {
	    base.DropItem(item, listType, DontDropStack, destroyOnDrop);
		
		Item temptItem = m_StoredGear[m_GearSelectState][0];
			
		if (temptItem == null){
            m_GearSelectState = FindNextFullSlot(m_StoredGear, m_GearSelectState, false, false);
		}
	}

	/// <summary>
	/// Base state is serialized first, then this class's state; the same order is used for writing
	/// and reading.
	/// </summary>
	public override void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
       base.OnPhotonSerializeView(stream, info);
       SerializeState(stream, info);
	}

	void SerializeState(PhotonStream stream, PhotonMessageInfo info)
	{
		stream.Serialize(ref m_NetworkShowThrowableArc);
  	}
}
