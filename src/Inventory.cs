using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ItemHelpers;

[RequireComponent(typeof(NetView))]
public class Inventory : Photon.MonoBehaviour, IPunObservable
{
	/// <summary>
	/// CanPickUp alone is the result of a test. A real pickup adds PickedUp, or marks an ammo merge
	/// or a collectable.
	/// </summary>
	[Flags]
	public enum PickupResult
	{
		CanPickUp = 0x01,
		PickedUp = 0x02,
		PickedUpAmmoOfSameType = 0x04,
		PickedUpCollectable = 0x08,
	}

	public enum StorageList
	{
		Weapons,
		Gear,
		Carryables
	}

	public const int NumWeaponSlots = 2;
	public const int NumGearSlots = 2;
	public const int NumCarryableSlots = 2;

	public InventoryDropsBag m_inventoryDropsBag;

	int m_CurrentWeaponState = 0;//if the player has two guns or a dual wield...whats in their hand generally, and what will be in use and shown

	int m_CurrentGearState = 0;//what item the player has in their hand generally, and what will be in use and shown

	int m_PreviousWeaponState = -1;//used to check when changing state
	int m_PreviousGearState = -1;//used to check when changing state

	Health m_Health;//Health component of the MovingEntity component in their gameobj

	int m_carryableCount = 0;

	protected float m_CurrentHeldTime = 0.0f;//How long they've been using an ability where they hold the button
	protected bool m_HoldItemUsed = false;//Prevents using it twice

	bool m_localReloading = false;

	bool m_NetworkReloading = false;

	public int numAimedItems { get; set; }

	/// <summary>
	/// Animator blend values for LocomotionType. Pistol and rifle each have a normal and an alert
	/// value.
	/// </summary>
	const float m_PistolNormalLocomotion = 0;
	const float m_RifleNormalLocomotion = 1;
	const float m_PistolAlertLocomotion = 2;
	const float m_RifleAlertLocomotion = 3;

	public GameObject m_LeftHand;//gameobj parent to hold laser position
	protected AnimatedObject m_AnimatedObjectComponent;//animator component
	protected AudioManager m_AudioManager;
	protected MovingEntity m_MovingEntity;//movingentity component gameobj containing this script
	bool isPlayer = false;
	public GameObject DropItemPosition;
	protected NetView m_netView;

	/// <summary>
	/// Measured in seconds against Time.timeSinceLevelLoad.
	/// </summary>
	private float m_LastDropTimeThreshold = 0.8f;	// Time since last 'Drop'/'Pickup' during which the item cannot be picked up

	private float m_WeaponDropForce = 2.5f;
	private float m_CarryableDropForce = 75f;

	List<Item> m_allItemsDropped = new List<Item>();

	AIDirector m_AIDirector;

	private bool m_previousAimingAnimationValue = false;

	Vector3[] m_DirectionsToCheck;

	public Vector3 HoldAnimationPosition = new Vector3();

	float m_CurrentLocomotionType = 0;

	protected Item[][][] m_AllStorageLists = new Item[3][][];//container object for scripts that dertive from InventoryItem which are picked up and carried by the player

	protected Item[][] m_StoredWeapons = new Item[NumWeaponSlots][];
	public Item[][] StoredWeapons { get { return m_StoredWeapons; } }

	protected Item[][] m_StoredGear = new Item[NumGearSlots][];
	/// <summary>
	/// Assigning a new array here does not update m_AllStorageLists[1], so gear drops would still
	/// index the old array.
	/// </summary>
	public Item[][] StoredGear { get { return m_StoredGear; } set { m_StoredGear = value; } }
	protected ItemKing.Item[] m_LastStoredGearItem = new ItemKing.Item[NumGearSlots];
	public ItemKing.Item[] LastStoredGearItem { get { return m_LastStoredGearItem; } set { m_LastStoredGearItem = value; } }

	protected Item[][] m_StoredCarryables = new Item[NumCarryableSlots][];
	public Item[][] StoredCarryables { get { return m_StoredCarryables; } }

	public int carryableCount { get { return m_carryableCount; } set { m_carryableCount = value; } }

	protected List<CollectableItem> collectables = new List<CollectableItem>();
	public List<CollectableItem> Collectables { get { return collectables; } }

	public bool m_ReloadAudioSet { get; set; }

	public int m_WeaponSelectState
	{
		// This returns the slot last applied by RPC_SetWeaponInventoryState, which may not yet
		// match a value just assigned. If m_netView is null, it never changes.
		get { return m_CurrentWeaponState; }
		set
		{
			// m_PreviousWeaponState holds the last value sent, not the last value applied.
			// Assigning the same value twice sends only one RPC.
			if (m_PreviousWeaponState != value)
			{
				m_PreviousWeaponState = value;

				// Get burstFire that have an active timer for reset
				var gun = GetGun(m_PreviousWeaponState);
				// m_PreviousWeaponState already holds the new value here, so the burst reset goes
				// to the gun in the newly selected slot.
				if (gun != null)
				{
					gun.BurstFireReset();
				}

				// Send out update
				if (m_netView != null)
				{
					DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "set_m_WeaponSelectState - Sending from this.gameObject = {0}, m_netView.netViewID = {1}, value = {2}", this.gameObject.name, m_netView.netViewID, value.ToString());
					// The slot is sent as a byte. The receiver ignores any value not below the
					// weapon slot count.
					m_netView.RPC("RPC_SetWeaponInventoryState", NetTargets.All, (byte)value);
				}
				else
				{
					DebugHelpers.LogErrorFormatOnceOnly(this, "set_osd_State : NetView component missing from {0}", this.gameObject.name);
				}
			}
		}
	}

	public int m_GearSelectState
	{
		get { return m_CurrentGearState; }
		set
		{
			if (m_PreviousGearState != value)
			{
				m_PreviousGearState = value;

				// Send out update
				if (m_netView != null)
				{
					DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "set_osd_State - Sending from this.gameObject = {0}, m_netView.netViewID = {1}, value = {2}", this.gameObject.name, m_netView.netViewID, value.ToString());
					m_netView.RPC("RPC_SetGearInventoryState", NetTargets.All, (byte)value);
				}
				else
				{
					DebugHelpers.LogErrorFormatOnceOnly(this, "set_osd_State : NetView component missing from {0}", this.gameObject.name);
				}
			}
		}
	}

	public bool m_Reloading
	{
		// Reads come from the networked copy. On a non-owner, assigning here changes only
		// m_localReloading, and the readable value comes from SerializeState.
		get { return m_NetworkReloading; }
		private set
		{
			m_localReloading = value;

			if (m_netView == null || m_netView.isMine)
			{
				m_NetworkReloading = m_localReloading;
			}
		}
	}

	public Gun m_CurrentReloadingGun { get; private set; }

	public virtual GameObject m_RightHand { get; set; } //gameobj parent to hold weapon model

	public bool Throwing { get; set; }

	protected virtual void Awake ()
	{
		m_netView = GetComponent<NetView>();

		m_AnimatedObjectComponent = GetComponent<AnimatedObject>();
		m_AudioManager = (AudioManager)PersistentScripts.AudioManager;
		m_MovingEntity = GetComponent<MovingEntity>();
		m_AIDirector = FindObjectOfType<AIDirector>();

		isPlayer = m_MovingEntity as PlayerControl;

		m_Health = m_MovingEntity.GetHealthComponent();

		for (int i = 0; i < m_StoredWeapons.Length; i++) 
		{
			// Each slot starts as a one-element array. A pickup replaces it with an array sized by
			// the item's StackAmountLimit.
			m_StoredWeapons[i] = new Item[1];
		}

		for (int i = 0; i < m_StoredGear.Length; i++) 
		{
			m_StoredGear[i] = new Item[1];
			m_LastStoredGearItem[i] = ItemKing.Item.Empty;
		}

		for (int i = 0; i < m_StoredCarryables.Length; i++) 
		{
			m_StoredCarryables[i] = new Item[1];
		}

		// These indices must match the StorageList enum order, because drop code indexes by
		// (int)listType.
		m_AllStorageLists[0] = m_StoredWeapons;
		m_AllStorageLists[1] = m_StoredGear;
		m_AllStorageLists[2] = m_StoredCarryables;
	}

	public virtual void InventoryUpdate ()
	{
		DoDeferredAttachItemToSpawnLocation();
		AnimationControl ();
	}

	public void AimingAnimationSet(bool active)
	{
		if (active != m_previousAimingAnimationValue)
		{
			m_previousAimingAnimationValue = active;
			var value = active ? 1.0f : 0.0f;
			m_AnimatedObjectComponent.SetAnimationBool(AnimationID.AimingGun, active);
			m_AnimatedObjectComponent.SetAnimationFloat(AnimationID.AimingGunFloat, value);
		}
	}

	public void SetupReload(bool ReloadActive, Gun reloadingGun)
	{
		m_Reloading = ReloadActive;
		m_CurrentReloadingGun = reloadingGun;
	}

	public void ReloadGun ()
	{
		//reload amount is set when reload button is pressed and animate for reload calls function when the animation event is called
		if (m_Reloading && m_CurrentReloadingGun != null)
		{
			m_CurrentReloadingGun.m_AmmoCount += m_CurrentReloadingGun.m_ReloadAmount;

			//Certain AI ignore the Bullet Pool, so we don't want these guys to deplete from the Gun's bullet pool
			if(!(m_MovingEntity is AI))
			{
				// AI entities reload without drawing from the pool. Everyone else pays from it,
				// clamped to 0..cap. For example, pool 10 with reload 30 goes to -20 and is
				// clamped to 0.
				m_CurrentReloadingGun.m_BulletPool -= m_CurrentReloadingGun.m_ReloadAmount;
				m_CurrentReloadingGun.m_BulletPool = Mathf.Clamp(m_CurrentReloadingGun.m_BulletPool,0, m_CurrentReloadingGun.m_BulletPoolCap);
			}
			m_CurrentReloadingGun.m_ReloadAmount = 0;
			m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.Reload, 0, true);
			m_ReloadAudioSet = false;

			// This must run before SetupReload(false, null), which clears m_CurrentReloadingGun.
			// Otherwise the magazine would not be shown again.
			MagazineLoadAnimationEvent();
			SetupReload(false, null);
		}
	}

	public void CancelReloadGun()
	{
		if (m_Reloading && m_CurrentReloadingGun != null)
		{
			m_CurrentReloadingGun.StopReloadAudio();
			m_CurrentReloadingGun.m_ReloadAmount = 0;
			m_MovingEntity.AnimatedObjComponent.SetAnimationInt(AnimationID.Reload, 0, true);
			m_ReloadAudioSet = false;

			MagazineLoadAnimationEvent();
			SetupReload(false, null);
		}
	}

	public void MagazineLoadAnimationEvent()
	{
		if (m_CurrentReloadingGun != null)
		{
			m_CurrentReloadingGun.SetMagazineVisibleState(true);
		}
	}

	#region Inventory State Syncro

	[PunRPC]
	public void RPC_SetWeaponInventoryState(byte osdStateAsByte)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "RPC_SetWeaponInventoryState - Received by this.gameObject = {0}, m_netView.netViewID = {1}, osdStateAsByte = {2}", this.gameObject.name, m_netView.netViewID, osdStateAsByte);
		// The byte comes off the network, so any slot outside the weapon array is dropped rather
		// than applied.
		if (osdStateAsByte < m_StoredWeapons.Length)
		{
			m_CurrentWeaponState = osdStateAsByte;
		}
	}

	[PunRPC]
	public void RPC_SetGearInventoryState(byte osdStateAsByte)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "RPC_SetGearInventoryState - Received by this.gameObject = {0}, m_netView.netViewID = {1}, osdStateAsByte = {2}", this.gameObject.name, m_netView.netViewID, osdStateAsByte);
		if (osdStateAsByte < m_StoredGear.Length)
		{
			m_CurrentGearState = osdStateAsByte;
		}
	}

	#endregion Inventory State Syncro

	public bool CanPickupItem(Item item)
	{
		// Runs the full pickup logic in test mode, which changes no inventory state and only
		// reports whether CanPickUp would be set.
		return (PickupItem(item, true) & PickupResult.CanPickUp) == PickupResult.CanPickUp;
	}
	public virtual void PickupItem(Item item)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, item);
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, "PickupItem : item = {0}", item.ToString());

		var token = item as Token;
		if (token != null)
		{
			PickupItem(item, false);
		}
		else
		{
			if (NetManager.offlineMode)
			{
				PickupItem(item, false);
			}
			else
			{
				if (m_netView != null)
				{
					// Player pickups go through the master client so two players can't claim one
					// item. AI pickups are broadcast directly.
					if (isPlayer)
					{
						RequestItemOwnership(m_netView.netViewID, item.NetView.netViewID);
					}
					else
					{
						m_netView.RPC("RPC_PickupItem", NetTargets.All, (short)item.NetView.netViewID);
					}
				}
				else
				{
					Debug.LogErrorFormat(this, "PickupItem : NetView component missing from {0}", this.gameObject.name);
				}
			}
		}
	}

	[PunRPC]
	public void RPC_PickupItem(short itemViewID)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, itemViewID);
		var item = NetView.Find<Item>(itemViewID);
		if(item != null)
		{
			_PickupItem(item);
		}
	}

	private void _PickupItem(Item item)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, item);
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, "_PickupItem: item={0} NetViewId={1}", item.gameObject.name, item.NetView.netViewID);

		var result = PickupItem(item, false);

		if (m_netView != null && m_netView.isMine)
		{
			// Merged ammo and self-destructing collectables are deactivated rather than kept, so
			// ownership is requested only for items that stay in the inventory.
			bool isAmmoOrCollectable = (result & PickupResult.PickedUpAmmoOfSameType) == PickupResult.PickedUpAmmoOfSameType || (result & PickupResult.PickedUpCollectable) == PickupResult.PickedUpCollectable;
			if (!isAmmoOrCollectable)
			{
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.Spawner, "RPC_PickupItem - RequestOwnership {0} {1}", item.name, item.NetView.netViewID);
				NetHelpers.RequestOwnership(item.gameObject);
			}

			if ((result & PickupResult.PickedUpAmmoOfSameType) == PickupResult.PickedUpAmmoOfSameType)
			{
				m_AudioManager.Play(item.GetPickupSound(), AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));
			}
		}
	}

	public void RequestItemOwnership(int playerNetID, int itemNetID)
	{
		// route on master client
		m_netView.RPC("RPC_RequestItemOwnership", NetTargets.MasterClient, (short)playerNetID, (short)itemNetID);
	}

	[PunRPC]
	public void RPC_RequestItemOwnership(short playerNetID, short itemNetID)
	{
		var item = NetView.Find<Item>(itemNetID);
		// Runs on the master. An ownership id of -1 means unclaimed, so the first request wins and
		// later requests for the same item are silently ignored.
		if(item != null && item.GetOwnershipID() == -1)
		{
			item.SetOwnershipID(playerNetID);

			m_netView.RPC("RPC_RequestItemOwnershipResponse", NetTargets.All, playerNetID, (short)item.NetView.netViewID);
		}
	}

	[PunRPC]
	public void RPC_RequestItemOwnershipResponse(short playerNetID, short itemNetID)
	{
		var item = NetView.Find<Item>(itemNetID);
		if (item != null)
		{
			using (var players = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
				while (players.MoveNext())
				{
					var player = players.Current;
					// Every client receives this, but only the client that owns this inventory's
					// view sends the pickup RPC, so the pickup is broadcast once.
					if (player.NetView.netViewID == playerNetID)
					{
						// only the player whose ownership is changed can do the pickup
						if (m_netView != null && m_netView.isMine)
						{
							m_netView.RPC("RPC_PickupItem", NetTargets.All, (short)item.NetView.netViewID);
						}
					}
				}
			}
		}
	}

	PickupResult PickupItem(Item item, bool testOnly)
	{
		PickupResult result = 0;

		float timeNow = Time.timeSinceLevelLoad;

		// An item dropped less than 0.8 s ago can't be picked up. A LastDropTimeStamp of -1 means
		// there is no drop time to wait on.
		if (timeNow - item.LastDropTimeStamp >= m_LastDropTimeThreshold || item.LastDropTimeStamp == -1.0f)
		{
			// A downed or stunned holder gets a result of 0, meaning nothing can be picked up.
			if (!m_Health.Downed && !m_Health.Stunned())
			{
				int storageSlot = -1;

				CollectableItem collectable = item as CollectableItem;
				// Collectables can always be picked up and never go into the three slot lists.
				if (collectable != null)
				{
					result |= PickupResult.CanPickUp;

					if (!testOnly)
					{
						PickupItemInternal(item);
						result |= PickupCollectable(collectable);
					}

					return result;
				}

				Gun gun = item as Gun;
				if (gun != null)
				{
					// Guns that are fading out are refused with a result of 0.
					if (!gun.m_FadingOut)
					{
						// An ammo merge is tried first. If it sets CanPickUp, the gun is not
						// stored in a slot.
						result = PickupAmmoOnSameAmmoType(item, testOnly);

						// While reloading, a gun can't enter a slot unless model swapping is
						// active.
						if (!m_Reloading || m_MovingEntity.m_ModelSwappingActive)
						{
							if ((result & PickupResult.CanPickUp) != PickupResult.CanPickUp)
							{
								//If inventory doesn't have an item in slots just place firearm in it
								result |= PickupResult.CanPickUp;
								for (int i = 0; i < m_StoredWeapons.Length; i++)
								{
									if (m_StoredWeapons[i][0] == null)
									{
										storageSlot = i;
										break;
									}
								}

								if (storageSlot > -1)
								{
									//where there is space in slots
									foreach (Item[] weaponSlot in m_StoredWeapons)
									{
										if (weaponSlot != null && weaponSlot.Length > 0)
										{
											Item arrItem = weaponSlot[0];
											// Only one gun of each item type can be held. A match
											// clears CanPickUp, even though there is a free slot.
											if (arrItem != null && gun.m_itemType == arrItem.m_itemType) //can't carry two same guns
											{
												result &= ~PickupResult.CanPickUp;
												break;
											}
										}
									}

									if ((result & PickupResult.CanPickUp) == PickupResult.CanPickUp && !testOnly)
									{
										// A gun picked up into an empty slot does not change
										// m_WeaponSelectState.
										result |= PickupResult.PickedUp;
										//when gun type different than one held add to inventory (in the two slot set place in default 'left' slot)
										m_StoredWeapons[storageSlot] = new Item[item.StackAmountLimit()];
										DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, "StoreItemToInventorySlot(m_StoredWeapons[{0}], {1}, 0, SpawnLocation.rightHand)", storageSlot, item.ToString());
										StoreItemToInventorySlot(m_StoredWeapons[storageSlot], item, 0, SpawnLocation.rightHand);
										item.m_CurrentStoredList = StorageList.Weapons;
									}
								}
								else
								{
									//this where a gun is selected from a full weapon slot set, in which you pick up then a type different to what you already have in your hand.
									//for now you can't do that and must swap to have an empty slot to do it, because drop is not currently a tap

									foreach (Item[] weaponSlot in m_StoredWeapons)
									{
										foreach (Item arrItm in weaponSlot)
										{
											if (arrItm != null && gun.m_itemType == arrItm.m_itemType) //can't carry two same guns
											{
												result &= ~PickupResult.CanPickUp;
												break;
											}
										}
									}

									if ((result & PickupResult.CanPickUp) == PickupResult.CanPickUp && !testOnly)
									{
										// With all slots full, the gun in the selected slot is
										// swapped out. Its ammo moves over first if the ammo types
										// match, then it is dropped and replaced.
										result |= PickupResult.PickedUp;
										//transfer ammo between types from current gun in dominant hand to new purchase and drop gun
										TransferAmmo(gun);
										_DropItem(m_WeaponSelectState, StorageList.Weapons, false, false);
										m_StoredWeapons[m_WeaponSelectState] = new Item[item.StackAmountLimit()];
										DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, "StoreItemToInventorySlot(m_StoredWeapons[m_WeaponSelectState = {0}], {1}, 0, SpawnLocation.rightHand)", m_WeaponSelectState, item.ToString());
										StoreItemToInventorySlot(m_StoredWeapons[m_WeaponSelectState], item, 0, SpawnLocation.rightHand);
										item.m_CurrentStoredList = StorageList.Weapons;
									}
								}
							}
						}
					}

					return result;
				}

				//Throwing Items (grenades, knives, pbombs, etc)
				Carryable carryable = item as Carryable;
				if (carryable != null)
				{
					result |= PickupResult.CanPickUp;

					if (!testOnly)
					{
						result |= PickupResult.PickedUp;

						// check if there is an open storage slot and store it there
						int slot = -1;
						// While below the carryable cap, the first empty slot is used. At the cap,
						// the item in slot 0 is dropped and slot 0 is reused.
						if (carryableCount < NumCarryableSlots)
						{
							for(int i=0; i<StoredCarryables.Length; ++i)
							{
								var storedSlot = StoredCarryables[i];
								if(storedSlot[0] == null)
								{
									slot = i;
									break;
								}
							}
						}
						else
						{
							// drop item currently held and store new item there
							slot = 0;
							_DropItem(slot, StorageList.Carryables, true, false);
						}
						// A body bag always takes slot 0. A body bag already there is dropped. Any
						// other carryable is moved to slot 1 and hidden.
						if(item.m_itemType == ItemKing.Item.BodyBag && slot != 0)
						{
							var tmpItem = StoredCarryables[0][0];
							// slot != 0 means slot 0 was not found empty, so tmpItem is not null
							// here.
							if(tmpItem.m_itemType == ItemKing.Item.BodyBag)
							{
								_DropItem(0, StorageList.Carryables, true, false);
							}
							else
							{
								StoredCarryables[0][0] = null;
								StoredCarryables[1][0] = tmpItem;
								tmpItem.gameObject.SetActive(false);
							}
							StoreItemToInventorySlot(StoredCarryables[0], item, 0, SpawnLocation.leftHand);
							item.m_CurrentStoredList = StorageList.Carryables;
							OnPickedUpCarryable();
						}
						else if (slot != -1)
						{
							StoreItemToInventorySlot(StoredCarryables[slot], item, 0, SpawnLocation.leftHand);
							item.m_CurrentStoredList = StorageList.Carryables;
							
							// deactivate the second one always as we can only carry two
							if (slot == 1)
							{
								// Only the carryable in slot 0 is shown, so anything stored in
								// slot 1 is hidden.
								item.gameObject.SetActive(false);
							}

							OnPickedUpCarryable();
						}
					}

					return result;
				}

				// Code for all other (gear)
				//look for the first slot in the gear array
				for (int i = 0; i < m_StoredGear.Length; i++)
				{
					// A gear slot accepts items of its current type. When empty, it accepts the
					// type last stored in it, so an emptied slot is reclaimed by the same item
					// type first.
					Item itm = m_StoredGear[i][0];
					//if the item is already in an array
					if ((itm != null && itm.m_itemType == item.m_itemType) || (itm == null && m_LastStoredGearItem[i] == item.m_itemType))
					{
						//for each slot in the next array
						for (int j = 0; j < m_StoredGear[i].Length; j++)
						{
							//if slot is free
							if (m_StoredGear[i][j] == null)
							{
								// Stacks into the first free index of that slot's array.
								result |= PickupResult.CanPickUp;
								if (!testOnly)
								{
									result |= PickupResult.PickedUp;
									//storing item in that slot
									storageSlot = j;
									StoreItemToInventorySlot(m_StoredGear[i], item, storageSlot, SpawnLocation.rightHand);
									item.m_CurrentStoredList = StorageList.Gear;
								}

								// When the matching slot's array is full, the pickup is refused.
								// It does not fall through to another empty slot.
								return result;
							}//else continue
						}
						//then the next array is full == dont carry
						return result;
					}
				}

				//if not find first whole array
				for (int i = 0; i < m_StoredGear.Length; i++)
				{
					// No matching slot was found, so the first slot with nothing at index 0 is
					// used, whatever type it last held.
					if (m_StoredGear[i][0] == null)
					{
						storageSlot = i;
						break;
					}
				}

				if (storageSlot != -1)
				{
					result |= PickupResult.CanPickUp;

					if (!testOnly)
					{
						// The slot array is rebuilt at the item's StackAmountLimit, the slot is
						// selected, and its type is remembered in m_LastStoredGearItem.
						result |= PickupResult.PickedUp;

						//add to its slot
						m_StoredGear[storageSlot] = new Item[item.StackAmountLimit()];
						StoreItemToInventorySlot(m_StoredGear[storageSlot], item, 0, SpawnLocation.rightHand);
						item.m_CurrentStoredList = StorageList.Gear;
						//and sets it to current item
						m_GearSelectState = storageSlot;

						//set the added item as the render thrown item
						UpdateStoredGearItem(item.m_itemType, storageSlot);
					}
				}
				else
				{
					//if there is no spot, throw the item held in the current slot, then add the new item to the current slot
					result |= PickupResult.CanPickUp;

					if (!testOnly)
					{
						result |= PickupResult.PickedUp;

						// All gear slots are full, so the selected slot's whole stack is dropped
						// and replaced by the new item.
						_DropItem(m_GearSelectState, StorageList.Gear, false, false);
						m_StoredGear[m_GearSelectState] = new Item[item.StackAmountLimit()];
						StoreItemToInventorySlot(m_StoredGear[m_GearSelectState], item, 0, SpawnLocation.rightHand);
						item.m_CurrentStoredList = StorageList.Gear;
						//sets this to last thrown item
						UpdateStoredGearItem(item.m_itemType, m_GearSelectState);
					}
				}
			}
		}

		return result;
	}

	protected virtual void OnPickedUpCarryable() { }
	protected virtual void OnDroppedCarryable() { }

	public void AttemptAutoGunSwap()
	{
		// Only the owner, or an entity with no NetView, switches guns. The scan starts at slot 0
		// and may reselect the current slot.
		if(m_netView == null || m_netView.isMine)
		{
			//cycles the current held weapon slot set to get a gun with ammo
			//still gear section
			for (int i = 0; i < m_StoredWeapons.Length; i++)
			{
				var gun = GetItem(0, m_StoredWeapons[i]) as Gun;
				//if current inventory hand gun array is not empty
				if (gun != null)
				{
					//if their is any ammo
					if (gun.m_AmmoCount > 0 || gun.m_BulletPool > 0)
					{
						//set that weapon slot to active
						m_WeaponSelectState = i;
						//and stop the delay on the use of the weapon
						gun.last_Shot = gun.m_FireRate;
						// Setting last_Shot to m_FireRate lets the newly selected gun fire at
						// once, without the fire-rate delay.
						m_AudioManager.Play("UI_ChangeWeapon", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true));

						if (gun.m_isSemiAutomatic )
						{
							gun.SetFireReleasedState();
						}
						break;
					}
				}
			}
		}
	}

	virtual protected void ThrowItemAnimationListener()
	{
		if(m_netView == null || m_netView.isMine)
		{
			//throws the item when the animation event 'ThrowItem' is called
			UseItem(m_GearSelectState);
		}
	}

	public PickupResult PickupAmmoOnSameAmmoType(Item item, bool testOnly)
	{
		PickupResult result = 0;

		Gun testedItem = item as Gun;
		Gun heldGun = GetItem(0, m_StoredWeapons[m_CurrentWeaponState]) as Gun;

		bool emptySlotFound = false;
		for (int i = 0; i < m_StoredWeapons.Length; ++i)
		{
			Gun storedGun = GetItem(0, m_StoredWeapons[i]) as Gun;

			if (storedGun == null)
			{
				emptySlotFound = true;
				break;
			}
        }

		bool disableGun = false;
		// Ammo merging is only considered when every weapon slot holds a gun. With a free slot,
		// the gun is stored instead.
		if (!emptySlotFound)
		{
			// The gun in hand is preferred. Otherwise the first slot with a matching ammo type, a
			// pool below cap and a loaded picked-up gun takes the ammo.
			if (testedItem != null && heldGun != null)
			{
				//if bulletpool isn't full and they own a gun of the same ammo type, add to the bullet pool
				if (testedItem.m_AmmoType == heldGun.m_AmmoType)
				{
					if(heldGun.m_BulletPool < heldGun.m_BulletPoolCap && testedItem.m_AmmoCount > 0)
					{
						result |= PickupResult.CanPickUp;

						if (!testOnly)
						{
							// A picked-up gun of the same item type is consumed and hidden. One of
							// a different type stays in the world, emptied, without PickedUp, so
							// no ownership is requested for it.
							disableGun = (testedItem.m_itemType == heldGun.m_itemType);
							if (disableGun)
							{
								result |= PickupResult.PickedUp | PickupResult.PickedUpAmmoOfSameType;
							}
							else
							{
								result |= PickupResult.CanPickUp | PickupResult.PickedUpAmmoOfSameType;
							}

							AddAmmo(heldGun, testedItem, disableGun);
						}

						return result;
					}
				}
			}


			//Look for gun of the same ammo type across all conceivable slots
			for (int i = 0; i < m_StoredWeapons.Length; i++)
			{
				heldGun = GetItem(0, m_StoredWeapons[i]) as Gun;
				if (testedItem != null && heldGun != null)
				{
					if (testedItem.m_AmmoType == heldGun.m_AmmoType)
					{
						if (heldGun.m_BulletPool < heldGun.m_BulletPoolCap && testedItem.m_AmmoCount > 0)
						{
							result |= PickupResult.CanPickUp;

							if (!testOnly)
							{
								disableGun = (testedItem.m_itemType == heldGun.m_itemType);
								if (disableGun)
								{
									result |= PickupResult.PickedUp | PickupResult.PickedUpAmmoOfSameType;
								}
								else
								{
									result |= PickupResult.CanPickUp | PickupResult.PickedUpAmmoOfSameType;
								}

								// In test mode the loop does not return early. CanPickUp is
								// already set, so the caller sees the same answer.
								AddAmmo(heldGun, testedItem, disableGun);
								return result;
							}
						}
					}
				}
            }
        }

        return result;
    }

	private void AddAmmo(Gun heldGun, Gun testedItem, bool disableGun)
	{
		// Ammo beyond the cap is lost. For example, pool 80 with cap 100 taking a 30-round gun
		// ends at 100, and 10 rounds are discarded.
		heldGun.m_BulletPool += testedItem.m_AmmoCount;
		heldGun.m_BulletPool = Mathf.Clamp(heldGun.m_BulletPool, 0, heldGun.m_BulletPoolCap);

		if (disableGun)
		{
			testedItem.gameObject.SetActive(false);
		}
		else
		{
			testedItem.m_AmmoCount = 0;
			testedItem.m_BulletPool = 0;
		}

		InventoryItem inventoryItem = testedItem;
		if (inventoryItem != null)
		{
			// The emptied or hidden gun is given zero weight.
			inventoryItem.item_Weight = 0;
		}
	}

	void TransferAmmo(Gun testedItem)
	{
		//this function will transfer the ammo between different ammo type guns
		//this occurs because the weapon slot only allows one gun at a time in the variable m_StoredWeapons
		Gun heldGun = GetItem(0, m_StoredWeapons[m_CurrentWeaponState]) as Gun;

		if (heldGun != null)
		{
			if (testedItem.m_AmmoType == heldGun.m_AmmoType)
			{
				//add the ammo to the new gun equal to the gun that currently in seat in hand
				testedItem.m_AmmoCount = heldGun.m_AmmoCount;
				testedItem.m_BulletPool = heldGun.m_BulletPool;

				// The held gun's ammo replaces, rather than adds to, the new gun's own ammo,
				// clamped to the new gun's caps. For example, 25 rounds loaded into a gun with a
				// cap of 20 become 20, and the other 5 are lost. The held gun is then emptied
				// before it is dropped.
				testedItem.m_AmmoCount = Mathf.Clamp(testedItem.m_AmmoCount, 0, testedItem.m_AmmoCap);
				testedItem.m_BulletPool = Mathf.Clamp(testedItem.m_BulletPool, 0, testedItem.m_BulletPoolCap);

				//delete the parent gun
				heldGun.m_AmmoCount = 0;
				heldGun.m_BulletPool = 0;
			}
		}
	}

	private ItemToSpawnLocationAttacher m_itemToSpawnLocationAttacher = new ItemToSpawnLocationAttacher();

	public void DoDeferredAttachItemToSpawnLocation()
	{
		m_itemToSpawnLocationAttacher.DoDeferred();
	}

	/// <summary>
	/// Attaches items to a hand object. If that hand is not assigned yet, the attach is retried on
	/// every InventoryUpdate until it succeeds.
	/// </summary>
	class ItemToSpawnLocationAttacher
	{
		class DefferedEntry
		{
			private readonly Item m_item;
			private readonly SpawnLocation m_spawnLocation;
			private readonly Inventory m_inventory;

			public DefferedEntry(Inventory inventory, Item item, SpawnLocation loc)
			{
				m_inventory = inventory;
				m_item = item;
				m_spawnLocation = loc;
			}

			internal bool DoDeferred()
			{
				return Attach(m_inventory, m_item, m_spawnLocation);
			}
		}

		List<DefferedEntry> m_defferedEntries = new List<DefferedEntry>(4);

		internal void Defer(Inventory inventory, Item item, SpawnLocation loc)
		{
			m_defferedEntries.Add(new DefferedEntry(inventory, item, loc));
		}

		internal void DoDeferred()
		{
			// Walks backwards so RemoveAt does not skip the entry after the one just removed.
			for (int i= m_defferedEntries.Count - 1; i >= 0; --i)
			{
				if (m_defferedEntries[i].DoDeferred())
				{
					m_defferedEntries.RemoveAt(i);
				}
			}
		}

		internal static bool Attach(Inventory inventory, Item item, SpawnLocation loc)
		{
			bool attached = false;

			GameObject spawnLocObj = null;
			switch (loc)
			{
				case SpawnLocation.rightHand:
					spawnLocObj = inventory.m_RightHand;
					break;

				case SpawnLocation.leftHand:
					spawnLocObj = inventory.m_LeftHand;
					break;

				default:
					Debug.LogException(new Exception(string.Format("AttachItemToSpawnLocation.Attach - unhandled switch condition {0}", loc.ToString())));
					break;
			}

			if (spawnLocObj != null)
			{
				// Position and rotation are set before parenting, so the item keeps the hand's
				// pose with a zero local offset.
				item.transform.position = spawnLocObj.transform.position;
				item.transform.rotation = spawnLocObj.transform.rotation;
				item.transform.parent = spawnLocObj.transform;
				attached = true;
			}

			return attached;
		}

		internal void AttachWhenPossible(Inventory inventory, Item item, SpawnLocation loc)
		{
			// An unknown SpawnLocation logs an exception and is deferred, so it is retried every
			// update.
			if (!Attach(inventory, item, loc))
			{
				Defer(inventory, item, loc);
			}
		}
	}

	private void AttachItemToSpawnLocation(Item item, SpawnLocation loc)
	{
		m_itemToSpawnLocationAttacher.AttachWhenPossible(this, item, loc);
	}

	public enum SpawnLocation
	{
		rightHand,
		leftHand
	}

	private void StoreItemToInventorySlot(Item[] storeList, Item item, int itemSlot, SpawnLocation loc)
	{
		//add to array
		storeList[itemSlot] = item;
		//run attach function to get into right spawn location
		AttachItemToSpawnLocation(item, loc);
		// The item is placed in the slot array before the attach and pickup steps, so
		// SpecificPickup overrides already see it stored.
		PickupItemInternal(item);

		SpecificPickup(item);
	}

	void UpdateStoredGearItem(ItemKing.Item m_itemType, int gearSlot)
	{
		m_LastStoredGearItem [gearSlot] = m_itemType;
	}

	void PickupItemInternal(Item item)
	{
		// Held items are made kinematic with collisions off, so they don't fall or push against
		// their holder.
		if (item.rigidBody)
		{
			item.rigidBody.isKinematic = true;
			item.rigidBody.detectCollisions = false;
		}

		item.owner = transform.gameObject;
		//position, rotated and parented in separate function

		item.Pickup();
	}

	void ShiftItemsInList(Item[][] itemList, int listSlot)
	{
		List<Item> tempValidItems = new List<Item>();
		for (int j = 0; j < itemList[listSlot].Length; j++) 
		{
			if (itemList[listSlot][j] != null)
			{
				tempValidItems.Add(itemList[listSlot][j]);
			}
		}

		// Moves the remaining items to the front. For example, [null, A, B] becomes [A, B, null],
		// with the array resized to A's StackAmountLimit. An all-null slot keeps its old array, so
		// it still reads as empty at index 0.
		if(tempValidItems.Count > 0)
		{
			itemList [listSlot] = new Item[tempValidItems[0].StackAmountLimit()];

			for (int j = 0; j < tempValidItems.Count; j++) 
			{
				itemList[listSlot][j] = tempValidItems[j];
			}
		}
	}

	public virtual void DropItem(int item_Slot, StorageList listType, bool DontDropStack, bool destroyOnDrop)
    {
		// Offline drops apply at once. Online, drops arrive through RPC_InventoryDropItem on every
		// client.
		if (NetManager.offlineMode)
		{
			_DropItem(item_Slot, listType, DontDropStack, destroyOnDrop);
		}
		else
		{
			if (m_netView != null)
			{
				// Online, only the owner sends the drop. Calls made on other copies do nothing.
				if (m_netView.isMine)
				{
					DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "DropItem - Sending from this.gameObject = {0}, m_netView.netViewID = {1}, item_Slot = {2} destroyOnDrop={3}", this.gameObject.name, m_netView.netViewID, item_Slot, destroyOnDrop);
					m_netView.RPC("RPC_InventoryDropItem", NetTargets.All, (byte)item_Slot, (byte)listType, DontDropStack, destroyOnDrop);
				}
			}
			else
			{
				Debug.LogErrorFormat(this, "DropItem : NetView component missing from {0}", this.gameObject.name);
			}
		}
	}

	//NetView [RPC]
	[PunRPC]
	public void RPC_InventoryDropItem(byte item_Slot, byte listTypeAsByte, bool DontDropStack, bool destroyOnDrop)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "RPC_InventoryDropItem - Received by this.gameObject = {0}, m_netView.netViewID = {1}, item_Slot = {2} DontDropStack={3}, dropOnDestroy={4}", this.gameObject.name, m_netView.netViewID, item_Slot, DontDropStack, destroyOnDrop);
		// The list type and slot come off the network as bytes and are checked before any array is
		// indexed.
		if (Enum.IsDefined(typeof(StorageList), (int)listTypeAsByte) && item_Slot < m_AllStorageLists[listTypeAsByte].Length)
		{
			_DropItem(item_Slot, (StorageList)listTypeAsByte, DontDropStack, destroyOnDrop);
		}
	}

	void _DropItem(int ListSlot, StorageList listType, bool DontDropStack, bool destroyOnDrop)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "_DropItem - this.gameObject = {0}, listType = {1}, item_Slot = {2}", this.gameObject.name, listType.ToString(), ListSlot);
		//called generally from pickup of other general gear and guns but also from DropItem from the interface.

		//re-enables collider
		//throws item

		Item[][] itemList = m_AllStorageLists[(int)listType];

		// Either the whole stack in the slot is dropped, or only index 0. In the second case,
		// ShiftItemsInList moves the next item up into index 0.
		if (!DontDropStack)
		{
			for (int j = 0; j < itemList[ListSlot].Length; j++)//the slot in the array that is selected from the main list
			{
				if (itemList[ListSlot][j] != null)
				{
					Item currentItem = itemList[ListSlot][j];

					if (currentItem != null)
						ItemDropBehaviour(currentItem, itemList, ListSlot, j, destroyOnDrop);
				}
			}
		}
		else
		{
			//dont drop whole stack, just however many slots equal the items stackamount
			Item currentItem = itemList[ListSlot][0];
			if (currentItem != null)
				ItemDropBehaviour(currentItem, itemList, ListSlot, 0, destroyOnDrop);
		}

		ShiftItemsInList(itemList, ListSlot);
	}

	void ItemDropBehaviour(Item itemBase, Item[][] itemStoredList, int itemStoresListSlot, int itemStoredSlot, bool destroyOnDrop)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, this.gameObject, "ItemDropBehaviour - {0}, Item={1}:{2}, itemStoresListSlot={3} itemStoredSlot={4}", this.gameObject.name, itemBase.gameObject.name, itemBase.NetView.netViewID, itemStoresListSlot, itemStoredSlot);

		//activates the object
		itemBase.gameObject.SetActive(true);
		//turns off the rigidbody functionality of picked up inventory 
		if (itemBase.rigidBody != null)
		{
			// Physics is turned back on before the item is moved and pushed, so the impulse takes
			// effect.
			itemBase.rigidBody.isKinematic = false;
			itemBase.rigidBody.detectCollisions = true;
		}

		SpecificDrop(itemBase);
		itemBase.Drop(destroyOnDrop);

		//move source
		Vector3 HoldAnimationPosition = GetDirectionToFire ();

		bool isCarryable = false;
		float dropForce = 0f;
		// Carryables other than body bags are dropped at the holder's own x/z, at the drop point's
		// height, with a much larger impulse (75 against 2.5).
		if (itemBase as Carryable && itemBase.m_itemType != ItemKing.Item.BodyBag)
		{
			isCarryable = true;
			dropForce = m_CarryableDropForce;
			itemBase.transform.position = new Vector3(transform.position.x, DropItemPosition.transform.position.y, transform.position.z);
			itemBase.transform.rotation = DropItemPosition.transform.rotation;
		}
		else
		{
			//position after the laser check or it might think its colliding with the character
			//or the surface it was standing on, in which case wont drop
			itemBase.transform.position = DropItemPosition.transform.position;
			// The position is set after GetDirectionToFire has cast its rays, so the item can't
			// block them.
			dropForce = m_WeaponDropForce;
		}

		//throws item
		if (itemBase.rigidBody != null)
		{
			itemBase.rigidBody.AddForce(HoldAnimationPosition * dropForce, ForceMode.Impulse);
		}

		// The item is unparented after the impulse is applied.
		itemBase.transform.parent = PersistentScripts.nullTransform;//new vector3 is required due to going through anim box

		CharacterDetails details = null;
		// owner is read here before being cleared below. The item is then lifted to 1.1 units
		// above the owner's CharacterDetails object.
		if(itemBase.owner != null)
		{
			details = itemBase.owner.GetComponentInChildren<CharacterDetails> ();
		}

		if (details != null && itemBase.transform != null)
		{
			itemBase.transform.position = new Vector3(itemBase.transform.position.x, details.gameObject.transform.position.y + 1.1f, itemBase.transform.position.z);
		}

		itemBase.owner = null;

		//clear slot
		itemStoredList[itemStoresListSlot][itemStoredSlot] = null;

		if(itemBase is Carryable)
		{
			OnDroppedCarryable();
		}
	}

	private Vector3 GetDirectionToFire ()
	{
		// Checks forward, back, right and left in that order, from 1 unit above the feet, and
		// picks the first direction with no hit within 1 unit.
		m_DirectionsToCheck = new Vector3[]
		{
			transform.forward,
			-transform.forward,
			transform.right,
			-transform.right
		};
		Vector3 HoldAnimationPosition = Vector3.zero;
		Vector3 rayOrigin = transform.position + Vector3.up;
		for (int i = 0; i < m_DirectionsToCheck.Length; i++)
		{
			RaycastHit tempHit = new RaycastHit();

			if (!Physics.Raycast (rayOrigin, m_DirectionsToCheck[i], out tempHit, 1))
			{
				HoldAnimationPosition = m_DirectionsToCheck[i];
				break;
			}
		}

		// If all four directions are blocked, the result is zero, so a dropped item gets no push.
		return HoldAnimationPosition;
	}

	public virtual void DropItem(Item item, StorageList listType, bool DontDropStack, bool destroyOnDrop = false)
    {
		// Finds the item's outer slot and drops through the index path, so online drops still go
		// out as an RPC.
		Item[][] storedList = m_AllStorageLists [(int)listType];

		for (int i = 0; i < storedList.Length; i++) 
		{
			for (int j = 0; j < storedList [i].Length; j++) 
			{
				if (storedList [i][j] == item) 
				{
					DropItem (i, listType, DontDropStack, destroyOnDrop);
					return;
				}
			}
		}

		Debug.LogWarning ("Asked to drop item that wasn't in the inventory.", item);
	}

	public void DropInventory(bool dropToBag=false)
    {
        // m_allItemsDropped collects everything dropped by this call. It is consumed by the bag
        // and collision steps, then cleared at the end.
        m_allItemsDropped.Clear();
        DropAllItems();

		//if succeeded in dropping a collectable, and there is a valid dropsbag to be dropped, do it now.
		bool collectablesDropped = DropAllCollectables();
		// The bag only appears when asked for, when at least one collectable was valid to drop,
		// and when a bag is assigned.
		if (dropToBag && collectablesDropped && m_inventoryDropsBag != null)
		{
			// A view id is allocated only on the master client. On other clients this call does
			// nothing.
			AssignInventoryDropBagNetViewID();

			m_inventoryDropsBag.gameObject.SetActive (true);
			m_inventoryDropsBag.gameObject.transform.parent = PersistentScripts.nullTransform;
			m_inventoryDropsBag.gameObject.transform.position = new Vector3(m_MovingEntity.gameObject.transform.position.x, m_MovingEntity.gameObject.transform.position.y + 1.1f, m_MovingEntity.gameObject.transform.position.z);

			if (m_inventoryDropsBag.m_rigidBody != null)
			{
				m_inventoryDropsBag.m_rigidBody.isKinematic = false;
				m_inventoryDropsBag.m_rigidBody.detectCollisions = true;
				m_inventoryDropsBag.m_rigidBody.useGravity = true;
				m_inventoryDropsBag.m_rigidBody.AddForce(GetDirectionToFire() * m_CarryableDropForce, ForceMode.Impulse);
			}

			if (m_inventoryDropsBag.m_boxCollider != null)
			{
				m_inventoryDropsBag.m_boxCollider.enabled = true;
			}

			if (m_inventoryDropsBag.m_triggerBoxCollider != null)
			{
				m_inventoryDropsBag.m_triggerBoxCollider.enabled = true;
			}

			// Only collectables that pass ValidDropCollectable go into the bag. Weapons and gear
			// stay loose.
			MoveAllBagItemsToBag(m_inventoryDropsBag);
		}

		// Stops dropped items from colliding with each other while they scatter from one point.
		IgnoreCollisionsBetweenDroppedItems();
    }

	public virtual void DropAllItems()
    {
		//drop all gear and weapons carried by the playerModel
		for (int i = 0; i < m_StoredGear.Length; i++) 
		{
			if (m_StoredGear [i][0] != null)
            {
                m_allItemsDropped.Add(m_StoredGear[i][0]);
				// Gear is dropped with destroyOnDrop set, while weapons and carryables are not.
				// The whole stack is dropped, but only index 0 is recorded.
				DropItem(m_StoredGear [i][0], StorageList.Gear, false, true);    
			}
		}

		for (int i = 0; i < m_StoredWeapons.Length; i++) 
		{
			if (m_StoredWeapons [i][0] != null)
            {
                m_allItemsDropped.Add(m_StoredWeapons[i][0]);
				DropItem(m_StoredWeapons [i][0], StorageList.Weapons, false, false);
			}
		}

		for (int i = 0; i < m_StoredCarryables.Length; i++) 
		{
			if (m_StoredCarryables [i][0] != null)
            {
                m_allItemsDropped.Add(m_StoredCarryables[i][0]);
				DropItem(m_StoredCarryables [i][0], StorageList.Carryables, false, false);    
			}
		}
	}

	Vector3 HoldAnimation(Item itemBase)
	{
		//animation dependant on what type of object is holding
		PlaceableItem placeable = itemBase as PlaceableItem;
		// The default reach is 1 unit. PlaceableItem.ForwardRay may replace it.
		float distanceToPlace = 1f;//normal distance in which a placeable object can be placed
		bool placeOnSurface = false;

		if (placeable != null)//if a placeable object
		{
			if (placeable.m_PlaceDirection == PlaceableItem.PlaceDirection.DownAndForward)
			{
				Vector3 rayOrigin = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y + 1, gameObject.transform.position.z);
				Vector3 rayDirection;

				PlaceableItem.ForwardRay (gameObject, out rayDirection, out distanceToPlace);

				RaycastHit placeLocationHit = PlaceableItem.FindValidPlaceLocation (rayDirection, rayOrigin, distanceToPlace);

				if (placeLocationHit.collider != null)
				{
					placeOnSurface = true;
					// The target point is at the player's own height, half a unit back toward the
					// player from the hit point. The per-frame lerp in _UseItem walks toward it.
					if (placeLocationHit.collider.CompareTag ("StaticObject"))
					{
						//if despite the raytest of the ground it raytests favoribaly infront of the player, it looks for an object to place it onto instead of
						//placing it it mid-air.
						HoldAnimationPositionSet = true;
						m_AnimatedObjectComponent.SetAnimationInt (AnimationID.AbilityInteraction, 2);
						return new Vector3 (placeLocationHit.point.x, 
							this.transform.position.y,
							placeLocationHit.point.z) - transform.forward / 2.0f;
					}
				}
			}
			if (placeable.m_PlaceDirection == PlaceableItem.PlaceDirection.Down || (placeable.m_PlaceDirection == PlaceableItem.PlaceDirection.DownAndForward && !placeOnSurface))
			{
				//if it can only be placed at the players feet (place down in front) which is done in the character logic within PlaceableItem.cs
				HoldAnimationPositionSet = true;
				// Down placement, and DownAndForward with no surface found, use the bending
				// animation and return the current position, so the player does not move.
				m_AnimatedObjectComponent.SetAnimationInt(AnimationID.AbilityInteraction, 3);
			}
		}
		else if (itemBase.m_itemType == ItemKing.Item.BodyHider)
		{
			//bodyhider always bends over no matter what.
			HoldAnimationPositionSet = true;
			m_AnimatedObjectComponent.SetAnimationInt(AnimationID.AbilityInteraction, 3);
		}

		return this.transform.position;
	}

	public bool HoldAnimationPositionSet { get; set; }

	#region USE ITEM

	//buttons call inventory functions to initiate item use per item slot from controls ipute
	public void UseItem(int itemSlot)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "UseItem - Sending from this.gameObject = {0}, m_netView.netViewID = {1}, itemSlot = {2} isMine = {3}", this.gameObject.name, m_netView.netViewID, itemSlot, m_netView.isMine);
		// Offline, and on copies not owned here, the item is used locally without sending. The
		// owner broadcasts to all clients instead.
		if (NetManager.offlineMode || !m_netView.isMine)
		{
			_UseItem(itemSlot);
		}
		else
		{
			if (m_netView != null)
			{
				DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "UseItem - Sending from this.gameObject = {0}, m_netView.netViewID = {1}, itemSlot = {2}", this.gameObject.name, m_netView.netViewID, itemSlot);
				m_netView.RPC("RPC_InventoryUseItem", NetTargets.All, (byte)itemSlot);
			}
			else
			{
				Debug.LogErrorFormat(this, "UseItem : NetView component missing from {0}", this.gameObject.name);
			}
		}
	}

	/// NetView [RPC]
	[PunRPC]
	public void RPC_InventoryUseItem(byte itemSlot)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, this.gameObject, "RPC_InventoryUseItem - Received by this.gameObject = {0}, m_netView.netViewID = {1}, item_Slot = {2}", this.gameObject.name, m_netView.netViewID, itemSlot);

		// The slot byte comes off the network and is range-checked before use.
		if (itemSlot < m_StoredGear.Length)
		{
			_UseItem(itemSlot);
		}
	}

	protected virtual void _UseItem(int item_Slot)
	{
		//if the slot is occupied
		if (m_StoredGear[item_Slot][0] != null)
		{
			//check things later, set item and checks everything its coded to do
			Item storedItem = m_StoredGear[item_Slot][0];

			// Items that can't be used are ignored, whatever their use type.
			if (storedItem.CanUse()) 
			{
				//instant use items fork off here
				if (storedItem.use_Type == Item.Interaction_Type.press)
				{
					if (storedItem.CanUse ()) 
					{
						ExecuteUseItem (storedItem, item_Slot);
					}
					
				}
				//hold use items fork off here
				else if (storedItem.use_Type == Item.Interaction_Type.hold) 
				{
					//one of the hold types can be placed in front of the foot or using a raycast on the ground
					//that set is armed though in this function
					if (!HoldAnimationPositionSet) 
					{
						// The hold target is computed once per hold. HoldAnimationPositionSet
						// stays true until RPC_ResetHold clears it.
						HoldAnimationPosition = HoldAnimation (storedItem);
					}

					//if in the owners possession
					if(m_netView != null && m_netView.isMine)
					{
						//while the player button is held down for half a second the player will walk slowly along with it 
						//to look like they are placing it out in front of them
						transform.position = Vector3.Lerp (transform.position, HoldAnimationPosition, 8 * Time.deltaTime);
					}
					
					//when the hold progress is hit the item activates
					if (m_CurrentHeldTime >= storedItem.m_HoldUseTime) 
					{
						// The held time is compared with the item's m_HoldUseTime. Only the owner
						// resets the hold for everyone and executes the use.
						DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, this.gameObject, "_UseItem - HoldTrigger {0}, Item.netViewID = {1}, item_Slot = {2}", this.gameObject.name, storedItem.NetView.netViewID, item_Slot);
						// Exit the kneeling animation
						m_AnimatedObjectComponent.SetAnimationInt(AnimationID.AbilityInteraction, 0);

						if (m_netView != null && m_netView.isMine)
						{
							DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, this.gameObject, "_UseItem - Owner - ExecuteUseItem = {0}, Item.netViewID = {1}, item_Slot = {2}", this.gameObject.name, storedItem.NetView.netViewID, item_Slot);
							m_netView.RPC ("RPC_ResetHold", NetTargets.All);
							ExecuteUseItem (storedItem, item_Slot);
						}
					}
				}
			} 
		}
	}

	/// NetView [RPC]
	[PunRPC]
	public void RPC_ResetHold()
	{
		HoldAnimationPositionSet = false;
		m_HoldItemUsed = true;//ensures no multiple use and doesnt activate until hold is finished
		m_CurrentHeldTime = 0;//timer
	}

	private void ExecuteUseItem(Item itembase, int itemSlot)
	{
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupExecuteUse, "ExecuteUseItem - this.gameObject = {0}, itembase = {1} itembase.netViewID = {2}, item_Slot = {3}", this.gameObject.name, itembase.name, itembase.NetView.netViewID, itemSlot);

		//every item has its own functionality which is provided through override functions
		//each item will have the use function of Item or InventoryItem its dervived from. If a specific logic falls within it the item has a override
		//function for it that will do all it uses.
		SpecificUse(itembase);
		// SpecificUse runs before the item's own Use.
		itembase.Use();

		//when an item they are carrying is used, it will remove it from the slot
		InventoryItem inventoryItem = itembase as InventoryItem;
		//until it has a variable called multi_Shot_Item which means it can have multiple uses it is destroyed
		if (inventoryItem != null && !inventoryItem.multi_Shot_Item)
		{
            // Single-use items leave index 0 and the stack is compacted. m_LastStoredGearItem
            // keeps the type, so the slot is reclaimed by the same type later.
            m_StoredGear[itemSlot][0] = null;
			ShiftItemsInList(m_StoredGear, itemSlot);
		}
	}

	protected void UpdateItemHoldUseProgress(int item_Slot)
	{
		if (m_StoredGear[item_Slot][0] != null)
		{
			Item storedItem = m_StoredGear[item_Slot][0];
			if (storedItem.CanUse () && storedItem.use_Type == Item.Interaction_Type.hold) //if more use types than instant and hold are added it could become dangerous
			{
				storedItem.UpdateItemHoldUseProgress(m_CurrentHeldTime);
			}
		}
	}

	#endregion USE ITEM

	#region Collectables

	PickupResult PickupCollectable(CollectableItem collectable)
	{
		PickupResult result = PickupResult.PickedUp;

		// Self-destructing collectables are hidden and flagged PickedUpCollectable so no ownership
		// is requested. Other collectables are parented to the right hand and hidden, and they do
		// get an ownership request.
		if (collectable.self_Destruct)
		{
			collectable.gameObject.SetActive(false);

			//if it self collects, you won't see it later accumulate onto the results screen.
			result |= PickupResult.PickedUpCollectable; // PickedUpCollectable used to ignore if this was an 'Ammo of same type' pickup 
		}
		else
		{
			//else reparent it to pass to and store it
			AttachItemToSpawnLocation(collectable, SpawnLocation.rightHand);
			collectable.gameObject.SetActive(false);
		}

		// Both kinds are listed as held, even when hidden.
		collectables.Add(collectable);

		SpecificPickupCollectable(collectable);

		return result;
	}

	internal void PickPocketCollectable(Inventory fromInventory, CollectableItem collectable)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, collectable);
		if (NetManager.offlineMode)
		{
			_PickPocketCollectable(fromInventory, collectable);
		}
		else
		{
			if (m_netView != null)
			{
				// Sent to all clients, so every copy moves the collectable between the two
				// inventories.
				m_netView.RPC("RPC_PickPocketCollectable", NetTargets.All, (short)fromInventory.m_netView.netViewID, (short)collectable.NetView.netViewID);
			}
			else
			{
				Debug.LogErrorFormat(this, "PickPocketCollectable : NetView component missing from {0}", this.gameObject.name);
			}
		}
	}

	[PunRPC]
	public void RPC_PickPocketCollectable(short inventoryViewID, short collectableViewID)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, inventoryViewID, collectableViewID);
		var inventory = NetView.Find<Inventory>(inventoryViewID);
		var collectable = NetView.Find<CollectableItem>(collectableViewID);
		if (inventory != null && collectable != null)
		{
			_PickPocketCollectable(inventory, collectable);
		}
	}

	public void _PickPocketCollectable(Inventory fromInventory, CollectableItem collectable)
	{
		//NOTE:	This is a little dodgy, but it works. I don't think this part was done well and this is a hack around a lack of foresight.
		//		Collectables utilise a timer, in which after you drop one, it disallows "picking" (if applicable to the collecable) or parenting
		//		it. When dropping a collectable from one player, we need to clear the LastDropTimeStamp so the act of a new player "picking"
		//		up the collectable can actually register - otherwise it will just be silently rejected and cause lots of pain :).
	
		fromInventory._DropCollectable(collectable);
		collectable.LastDropTimeStamp = -1.0f;
		_PickupItem(collectable);
	}

	public void DropCollectable(CollectableItem collectable)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, collectable);
		if (NetManager.offlineMode)
		{
			_DropCollectable(collectable);
		}
		else
		{
			if (m_netView != null)
			{
				m_netView.RPC("RPC_DropCollectable", NetTargets.All, (short)collectable.NetView.netViewID);
			}
			else
			{
				Debug.LogErrorFormat(this, "DropCollectable : NetView component missing from {0}", this.gameObject.name);
			}
		}
	}

	[PunRPC]
	public void RPC_DropCollectable(short collectableViewID)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, collectableViewID);
		var collectable = NetView.Find<CollectableItem>(collectableViewID);
		if (collectable != null)
		{
			_DropCollectable(collectable);
		}
	}

	public void _DropCollectable(CollectableItem collectable)
	{
		// Collectables not held by this inventory are ignored, so a repeated drop RPC does
		// nothing.
		if (collectables.Contains(collectable))
		{
			SpecificDropCollectable(collectable);
			collectable.Drop(false);
			collectable.transform.parent = PersistentScripts.nullTransform;
			collectable.gameObject.SetActive(true);
			collectable.rigidBody.useGravity = true;
			collectable.rigidBody.isKinematic = false;
			collectable.rigidBody.detectCollisions = true;
			collectable.rigidBody.AddForce(transform.forward * 2.5f, ForceMode.Impulse);
			collectable.owner = null;

			collectables.Remove(collectable);
		}
	}

	//Warning: mega return problem.
	//	1. Overall checks for valid collectables.
	//	2. Picks up valid ones collectables.
	//	3. m_allItemsDropped picks up items that equal valid collectables, in addition to weapons or gear picked up.
	// 
	// If there is no return ... there are:
	//	1. no valid collectables
	//	2. no collectables or gear or weapons...

	public bool DropAllCollectables()
	{
		bool bSuccess = false;

		//collectable version specifically, look for collectables to drop, drop them. then true.
		List<CollectableItem> removeList = new List<CollectableItem>();//collectables to remove from collectableslist
		// Valid collectables are gathered first and dropped in a second pass, because an offline
		// drop removes entries from collectables while it is being iterated.
		foreach (var collectable in collectables)
		{
			if (ValidDropCollectable(collectable))
			{
				removeList.Add(collectable);

				m_allItemsDropped.Add(collectable);
				bSuccess = true;
			}
		}

		foreach (var collectable in removeList)
		{
			DropCollectable(collectable);
		}

		return bSuccess;
	}

	private bool ValidDropCollectable(CollectableItem collectable)
	{
		// Consumed consumables and self-destructing collectables are never dropped.
		return (!collectable.Consumable || !collectable.Consumed) && !collectable.self_Destruct;
	}

	private void MoveAllBagItemsToBag(InventoryDropsBag bag)
    {
        foreach(var item in m_allItemsDropped)
        {
			var collectable = item as CollectableItem;
			if (collectable != null && ValidDropCollectable (collectable))
			{
				bag.AddItemToBag (collectable);
			}
        }
    }

    private void IgnoreCollisionsBetweenDroppedItems()
    {
        // Every pair of dropped items is set to ignore collisions, with each pair visited twice.
        foreach(var a in m_allItemsDropped)
        {
            if(a != null && a.itemCollider != null)
            {
                foreach(var b in m_allItemsDropped)
                {
                    if(b != null && b != a && b.itemCollider)
                        Helpers.IgnoreCollision(a.itemCollider, b.itemCollider, true);
                }
            }
        }

        m_allItemsDropped.Clear();
    }

	public bool HasCollectable(CollectableItem collectable, bool includeConsumed = false)
	{
		return collectable != null && (includeConsumed || !collectable.Consumed) && collectables.Contains(collectable);
	}

	#endregion

	protected virtual void SpecificPickup(Item item) {}
	protected virtual void SpecificDrop(Item item) {}
	protected virtual void SpecificUse(Item item){}
	protected virtual void SpecificPickupCollectable(CollectableItem collectable) {}
	public virtual void SpecificDropCollectable(CollectableItem collectable) {}

	public Item GetItem(int slot, Item[] list)
	{   
		// Indices past the end return null. A negative slot throws.
		if (slot < list.Length)
		{
			return list[slot];
		}

		return null;
	}

	public IEnumerable<Item> GetAllKindsOfEverything(bool includeCollectables = false, bool includeSelfDestructCollectables = false)
	{
        foreach (var item in GetWeapons())
            yield return item;

        foreach (var item in GetGear())
            yield return item;

        foreach (var item in GetCarryables())
            yield return item;

        if (includeCollectables)
        {
            foreach (var item in GetCollectables(includeSelfDestructCollectables))
                yield return item;
        }
	}

	public IEnumerable<Item> GetWeapons()
	{
		foreach (var itemList in m_StoredWeapons)
			foreach (var item in itemList)
				if (item != null)
					yield return item;
	}

	public IEnumerable<Item> GetGear()
	{
		foreach (var itemList in m_StoredGear) 
			foreach (var item in itemList) 
				if (item != null)
					yield return item;
	}

	public IEnumerable<Item> GetCarryables()
	{
		for (int i = 0, count = m_StoredCarryables.Length; i < count; i++)
		{
			Item[] arr = m_StoredCarryables[i];
			for (int j = 0, innerCount = arr.Length; j < innerCount; j++)
			{
				if (arr[j] != null)
					yield return arr[j];
			}
		}
	}

	public bool IsCarryingCarryable(Item item)
	{
		for (int i = 0, count = m_StoredCarryables.Length; i < count; i++)
		{
			Item[] arr = m_StoredCarryables[i];
			for (int j = 0, innerCount = arr.Length; j < innerCount; j++)
			{
				if (arr[j] == item)
					return true;
			}
		}
		return false;
	}

	public IEnumerable<Item> GetCollectables(bool getSelfDestruct = false)
	{
		foreach (var collectable in collectables)
			if (collectable != null)
				if (!collectable.self_Destruct || (getSelfDestruct && collectable.self_Destruct))
					yield return collectable;
	}

	public ThrowableItem GetThrowableInventoryItem(int slot)
	{   
		Item item = GetItem(0, m_StoredGear[slot]);

		return item != null ? item as ThrowableItem : null;
	}

	public AimableInventoryItem GetAimableInventoryItem(int slot)
	{
		Item item = GetItem(0, m_StoredGear[slot]);

		return item != null ? item as AimableInventoryItem : null;
	}

	public Gun GetGun(int slot, bool considerAllSlots = false)
	{
		//get the current weapon in hand
		Gun heldGun = null;
		int numWeaponSlots = m_StoredWeapons.Length;

		// Check all slots if
		//	- The caller wants to query all slots at once.
		// OR
        //	- The main slot didn't have a gun.
		for (int count = considerAllSlots ? numWeaponSlots : 1, i = 0; heldGun == null && i < count; ++i)
        {
            // The index wraps around. For example, with 2 slots, slot 1 and considerAllSlots
            // checks slot 1 and then slot 0.
            int index = (slot + i) % numWeaponSlots;
            var item = GetItem(0, m_StoredWeapons[index]);
            if (item != null)
			    heldGun = item as Gun;
        }

        return heldGun;
    }

	public bool m_RequestedLocomotionAnimation { get; set; }

	int m_heldWeaponType = -1;
	private void SetHeldWeaponType(int type)
	{
		// The animator int is only set when the type changes.
		if (type != m_heldWeaponType)
		{
			m_AnimatedObjectComponent.SetAnimationInt (AnimationID.HeldWeaponType, type);
			m_heldWeaponType = type;
		}
	}

	void AnimationControl ()
	{
		//handles animations that have booleans and floats but not ints

		float intendedLocomotionType = 0;
		//aim control for guns
		if (m_StoredWeapons[m_WeaponSelectState] != null)
		{
			Gun gun = GetGun (m_WeaponSelectState);
			if (gun != null)
			{
				switch (gun.holdType)
				{
					case ItemKing.WeaponHoldType.SingleHand:
						{
							SetHeldWeaponType(0);
							// Alert locomotion is used only by non-players, and only when the
							// threat is above Threat1 or the locomotion animation was requested.
							if ((m_AIDirector.CurrentThreatLevel > AIDirector.ThreatLevel.Threat1 || m_RequestedLocomotionAnimation) && !isPlayer) {
								intendedLocomotionType = m_PistolAlertLocomotion;
							} else {
								intendedLocomotionType = m_PistolNormalLocomotion;
							}

							break;
						}
					case ItemKing.WeaponHoldType.BothHands:
						{
							SetHeldWeaponType(2);
							if ((m_AIDirector.CurrentThreatLevel > AIDirector.ThreatLevel.Threat1 || m_RequestedLocomotionAnimation) && !isPlayer) {
								intendedLocomotionType = m_RifleAlertLocomotion;
							} else {
								intendedLocomotionType = m_RifleNormalLocomotion;
							}

							break;
						}
				}
			}
			else
			{
				SetHeldWeaponType(0);
			}
		}
		else
		{
			SetHeldWeaponType(0);
		}

		// Eases toward the target at 15 × deltaTime. At 60 fps, that covers about a quarter of the
		// remaining gap each frame.
		var newLocomotionValue = Mathf.Lerp (m_CurrentLocomotionType, intendedLocomotionType, 15 * Time.deltaTime);
		if(newLocomotionValue != m_CurrentLocomotionType)
		{
			m_CurrentLocomotionType = newLocomotionValue;
			m_AnimatedObjectComponent.SetAnimationFloat(AnimationID.LocomotionType, m_CurrentLocomotionType, true);
		}
	}

	void ReloadWeaponAnimationListener ()
	{
		//plays sound function of equiped gun
		Gun heldGun = GetGun (m_WeaponSelectState);
		if (heldGun != null)
		{
			heldGun.ReloadAudio ();
		}
	}

	public void CreateAndPickupItem(ItemKing.Item slotItem, bool ownerIsAI = false, bool itemIsUpgraded = false)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, slotItem, ownerIsAI);
		// Creation is done by the master, or offline, so the name counter and scene view id come
		// from a single source.
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			RPC_CreateAndPickupItemOnMaster((byte)slotItem, ownerIsAI, itemIsUpgraded);
		}
		else
		{
			if (m_netView != null)
			{
				m_netView.RPC("RPC_CreateAndPickupItemOnMaster", NetTargets.MasterClient, (byte)slotItem, ownerIsAI, itemIsUpgraded);
			}
			else
			{
				Debug.LogErrorFormat(this, "CreateAndPickupItem : NetView component missing from {0}", this.gameObject.name);
			}
		}
	}

	[PunRPC]
	public void RPC_CreateAndPickupItemOnMaster(byte slotItemAsByte, bool ownerIsAI, bool itemIsUpgraded)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, slotItemAsByte, ownerIsAI);
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			// The item type travels as a byte, so only enum values up to 255 can be created, and
			// undefined values are rejected.
			if (Enum.IsDefined(typeof(ItemKing.Item), (int)slotItemAsByte))
			{
				ItemKing.Item slotItemAsEnum = (ItemKing.Item)slotItemAsByte;

				string name = ItemKing.GetName(slotItemAsEnum);
				if (!string.IsNullOrEmpty(name) && slotItemAsEnum != ItemKing.Item.Empty)
				{
					// upgrades are already on objects picked up in selection screen, as are token
					if (m_netView != null)
					{
						// The static counter makes the object name unique on the master. The
						// allocated scene view id gives every client the same view for the new
						// object.
						m_netView.RPC("RPC_CreateAndPickupItem", NetTargets.All, slotItemAsByte, name + m_spawnNum++ + (ownerIsAI ? "(AI)" : "(PlayerInventory)"), (short)NetManager.AllocateSceneViewID(), itemIsUpgraded, ownerIsAI);
					}
					else
					{
						Debug.LogErrorFormat(this, "RPC_CreateAndPickupItemOnMaster : NetView component missing from {0}", this.gameObject.name);
					}
				}
			}
			else
			{
				Debug.LogError(String.Format("RPC_CreateAndPickupItemOnMaster: {0} is not a defined value for enum ItemKing.Item", (int)slotItemAsByte));
			}
		}
	}

	/// <summary>
	/// Shared by all inventories. Only the master advances it.
	/// </summary>
	static int m_spawnNum = 0;

	[PunRPC]
	public void RPC_CreateAndPickupItem(byte slotItemAsByte, string name, short sceneViewID, bool itemIsUpgraded, bool ownerIsAI)
	{
		DebugHelpers.LogMethod(DebugHelpers.LogGroup.PickupDrop, slotItemAsByte, name, sceneViewID);
		DebugHelpers.LogFormat(DebugHelpers.LogGroup.PickupDrop, "RPC_CreateAndPickupItem: slotItemAsInt={0}, name={1}, sceneViewID={2}", slotItemAsByte, name, sceneViewID);
		if (Enum.IsDefined(typeof(ItemKing.Item), (int)slotItemAsByte))
		{
			ItemKing.Item slotItemAsEnum = (ItemKing.Item)slotItemAsByte;
			if (!string.IsNullOrEmpty(name) && slotItemAsEnum != ItemKing.Item.Empty)
			{
				UnityEngine.Object itemPrefab = ItemKing.GetItemPrefab(slotItemAsEnum);

				if (itemPrefab)
				{
					GameObject itemGameObject = null;
					try
					{
						// upgrades are already on objects picked up in selection screen, as are token
						DeterministicUpdateObjectData.SetNextName(name);
						// The name set just before must be used by this instantiate, and
						// ValidateNameUsed checks this right after.
						itemGameObject = NetHelpers.Instantiate(sceneViewID, itemPrefab, Vector3.zero, Quaternion.identity);
						DeterministicUpdateObjectData.ValidateNameUsed();

						Item item = itemGameObject.GetComponent<Item>();
						if (item)
						{
							if (itemIsUpgraded)
							{
								item.ApplyUpgradeProperties();
							}

							InventoryItem invItem = item as InventoryItem;
							// If the prefab's Item is not an InventoryItem, invItem is null and
							// the exception is caught below, which destroys the object.
							invItem.OriginallyAPlayerItem = !ownerIsAI;

							// Every client creates the object, but only the master, or offline,
							// picks it up. That pickup then goes through the normal network path.
							if (NetManager.offlineMode || NetManager.isMasterClient)
							{
								PickupItem(item);
							}
						}
					}
					catch (Exception ex)
					{
						Debug.LogError("Failed to instantiate " + name + " correctly.\nDoes prefab contain both 'InventoryItem' and 'Item' components?\n" + ex.Message);
						if (itemGameObject != null)
							Destroy(itemGameObject);
					}
				}
				else
				{
					Debug.LogError("Prefab doesn't exist for inventory or the UI name was wrong in selection screen (" + name + ").");
				}
			}
		}
		else
		{
			Debug.LogError(String.Format("RPC_CreateAndPickupItem: {0} is not a defined value for enum ItemKing.Item", (int)slotItemAsByte));
		}
	}

	public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		// Nothing is written or read until the room reports it is ready.
		if (NetRoomManager.Instance.NetworkReadyForRpcAndSerialisation())
		{
			SerializeState(stream, info);
		}
	}

	void SerializeState(PhotonStream stream, PhotonMessageInfo info)
	{
		// Only the reload flag is synchronised. The owner writes it, and the other copies read it
		// into m_NetworkReloading.
		stream.Serialize(ref m_NetworkReloading);
	}

	public void AssignInventoryDropBagNetViewID()
	{
		if (NetManager.isMasterClient)
		{
			if (m_netView != null)
			{
				m_netView.RPC("RPC_AssignInventoryDropBagNetViewID", NetTargets.All, (short)NetManager.AllocateSceneViewID());
			}
			else
			{
				Debug.LogErrorFormat(this, "Inventory.RPC_AssignInventoryDropBagNetViewID : NetView component missing from {0}", this.gameObject.name);
			}
		}
	}

	[PunRPC]
	public void RPC_AssignInventoryDropBagNetViewID(short netViewID)
	{
		_AssignInventoryDropBagNetViewID (netViewID);
	}

	private void _AssignInventoryDropBagNetViewID(int netViewID)
	{
		if (m_inventoryDropsBag != null && m_inventoryDropsBag.m_triggerBoxCollider != null)
		{
			PhotonView photonView = m_inventoryDropsBag.m_triggerBoxCollider.GetComponent<PhotonView> ();
			if (photonView != null)
			{
				// Every client sets the same view id on the bag's trigger collider, so RPCs to the
				// bag reach the same object everywhere.
				photonView.viewID = netViewID;
			}
		}
	}
}
