/*
 * Holds the plan for a co-op mission: the location and mission strings, the hardcore flag, and
 * each player's weapon and gear slots, traits, character model and skin index, all inside one
 * SerializableData object that is serialized to JSON as a whole. Each public setter writes
 * locally. On a non-host client it also sends an RPC to the master client, whose handler checks
 * the bytes and applies the change again. Any change made on the host or offline raises
 * m_updateCustomProperty, and DUOUpdate later publishes the full JSON as a room custom property.
 * Awake builds fresh data and then loads the model, skin and loadout choices from saved profiles.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The NetView is fetched in Awake and carries every client-to-host RPC sent below.
/// </summary>
[RequireComponent(typeof(NetView))]
public class PlanDetails : GenericDeterministicUpdateObject, ILevelDataSerializable
{
    #region Serializeable Data Container
    /// <summary>
    /// Holds every piece of plan state shared between peers; Newtonsoft serializes its public
    /// fields, including the two-dimensional arrays indexed [player, slot]. The constructor indexes
    /// each array with (int)player for every entry of UserManager.PlayerNumbers, so every player
    /// number must be below PlayerNumbers.Count.
    /// </summary>
    public class SerializableData
    {
        //Choose gear stuff
        public PlanDetialsSlotItem[,] InventoryWeaponSlots;
        public PlanDetialsSlotItem[,] InventoryGearSlots;
        /// <summary>
        /// Per player, this is set to true once a saved profile loadout has been applied; after
        /// that, default level loadouts only fill slots that are still empty.
        /// </summary>
        public bool[] m_hasCustomInventory;
        public string m_locationString;
        public string m_missionString;

        public bool m_hardcoreMode;

        public PlayerTraitSlots m_playerTraitSlots;
        public PlayerControl.CharacterMeshKing[] m_chosenModel;
        public Int32[] m_chosenSkinIndex;

        public SerializableData()
        {
            InventoryWeaponSlots = new PlanDetialsSlotItem[UserManager.PlayerNumbers.Count, 2];
            InventoryGearSlots = new PlanDetialsSlotItem[UserManager.PlayerNumbers.Count, 2];
            m_hasCustomInventory = new bool[UserManager.PlayerNumbers.Count];

            //CoopStuff
            m_chosenModel = new PlayerControl.CharacterMeshKing[UserManager.PlayerNumbers.Count];
            m_chosenSkinIndex = new Int32[UserManager.PlayerNumbers.Count];
            foreach (UserManager.PlayerNumber player in UserManager.PlayerNumbers)
            {
                ResetToVanillaValues(player);
                // Models cycle through the enum by player index. For example, with 4 players and 3
                // model values, players 0 to 3 get models 0, 1, 2 and 0, and each player's skin
                // index equals their player index.
                m_chosenModel[(int)player] = (PlayerControl.CharacterMeshKing)((int)player % Enum.GetValues(typeof(PlayerControl.CharacterMeshKing)).Length);
                m_chosenSkinIndex[(int)player] = (int)player;
            }

            m_playerTraitSlots = new PlayerTraitSlots();
        }

        /// <summary>
        /// Replaces both weapon slots and both gear slots of one player with new Empty,
        /// non-upgraded items and clears that player's custom-inventory flag. It also sets the
        /// plan-wide hardcore flag to false, so resetting any one player turns hardcore mode off
        /// for everyone.
        /// </summary>
        internal void ResetToVanillaValues(UserManager.PlayerNumber playerNumber)
        {
            //init temp empty items
            for (int i = 0; i < 2; i++)
            {
                // A new instance is needed because entries in an array of a class type start as
                // null, and the getters read .m_item directly.
                InventoryWeaponSlots[(int)playerNumber, i] = new PlanDetialsSlotItem();
                InventoryWeaponSlots[(int)playerNumber, i].m_item = ItemKing.Item.Empty;
            }

            for (int i = 0; i < 2; i++)
            {
                InventoryGearSlots[(int)playerNumber, i] = new PlanDetialsSlotItem();
                InventoryGearSlots[(int)playerNumber, i].m_item = ItemKing.Item.Empty;
            }

            m_hasCustomInventory[(int)playerNumber] = false;

            m_hardcoreMode = false;
        }

        /// <summary>
        /// Two trait slots per player, each starting as Traits.Null, stored in the same [player,
        /// slot] layout as the inventory.
        /// </summary>
        public class PlayerTraitSlots
        {
            public PlayerClassStats.Traits[,] m_traits;

            public PlayerTraitSlots()
            {
                m_traits = new PlayerClassStats.Traits[UserManager.PlayerNumbers.Count, 2];

                for (int playerNumber = 0; playerNumber < UserManager.PlayerNumbers.Count; ++playerNumber)
                {
                    for (int slot = 0; slot < 2; ++slot)
                    {
                        m_traits[playerNumber, slot] = PlayerClassStats.Traits.Null;
                    }
                }
            }
        }
    }

    #endregion
    
    /// <summary>
    /// Dirty flag; DUOUpdate reads and clears it to decide whether to publish the plan JSON again.
    /// </summary>
    private bool m_updateCustomProperty = false;

    private NetView m_netView = null;
    private UserManager m_userManager = null;

    private SerializableData m_serializableData = null;

    public override bool DoFixedUpdate { get { return false; } }
    public override bool DoLateUpdate { get { return false; } }
    public override bool DoUpdate { get { return true; } }

    /// <summary>
    /// The two strings are joined with no separator, so location "Harbor" and mission "2" give
    /// "Harbor2".
    /// </summary>
    public string m_currentLevelName { get { return m_serializableData.m_locationString + m_serializableData.m_missionString; } }

    public string m_locationString
    {
        get { return m_serializableData.m_locationString; }
        // Unlike the per-player setters, this setter sends no RPC, so a value set on a client
        // stays local to that client.
        set { m_serializableData.m_locationString = value; m_updateCustomProperty = NetManager.offlineMode || NetManager.isMasterClient; }
    }

    public string m_missionString
    {
        get { return m_serializableData.m_missionString; }
        set { m_serializableData.m_missionString = value; m_updateCustomProperty = NetManager.offlineMode || NetManager.isMasterClient; }
    }

    public bool m_hardcoreMode
    {
        get { return m_serializableData.m_hardcoreMode; }
        // Like the other plan setters, only the host or an offline game marks the plan dirty.
        set { m_serializableData.m_hardcoreMode = value; m_updateCustomProperty = NetManager.offlineMode || NetManager.isMasterClient; }
    }

    #region Equipment Data
    /// <summary>
    /// Convenience overload that discards the upgrade flag.
    /// </summary>
    public ItemKing.Item GetSlotItem(UserManager.PlayerNumber playerNumber, int itemSlot, ItemKing.ItemInventorySlotType inventorySlotType)
    {
        bool isUpgraded;
        
        return GetSlotItem(playerNumber, itemSlot, inventorySlotType, out isUpgraded);
    }
    
    /// <summary>
    /// Returns Empty with isUpgraded false when the slot is negative or 2 or more, when the player
    /// is invalid, or when the slot type is neither Weapon nor Gear.
    /// </summary>
    public ItemKing.Item GetSlotItem(UserManager.PlayerNumber playerNumber, int itemSlot, ItemKing.ItemInventorySlotType inventorySlotType, out bool isUpgraded)
    {
        ItemKing.Item slotItem = ItemKing.Item.Empty;
        isUpgraded = false;

        if (itemSlot >= 0 && playerNumber.IsValid())
        {
            if (inventorySlotType == ItemKing.ItemInventorySlotType.Weapon && itemSlot < 2)
            {
                slotItem = m_serializableData.InventoryWeaponSlots[(int)playerNumber, itemSlot].m_item;
                isUpgraded = m_serializableData.InventoryWeaponSlots[(int)playerNumber, itemSlot].m_isUpgraded;
            }
            else if (inventorySlotType == ItemKing.ItemInventorySlotType.Gear && itemSlot < 2)
            {
                slotItem = m_serializableData.InventoryGearSlots[(int)playerNumber, itemSlot].m_item;
                isUpgraded = m_serializableData.InventoryGearSlots[(int)playerNumber, itemSlot].m_isUpgraded;
            }
        }

        return slotItem;
    }

    /// <summary>
    /// Works out the upgrade flag, can store the choice in the player's profile stats, writes the
    /// slot locally, and on a non-host client forwards the result to the master client. The data is
    /// marked dirty locally only on the host or offline; a client relies on the host's handler to
    /// do that.
    /// </summary>
    public void SetSlotItem(UserManager.PlayerNumber playerNumber, int itemSlot, ItemKing.Item slotItem, ItemKing.ItemInventorySlotType inventorySlotType, 
        bool upgraded = false, bool storeToProfile = true)
    {
        bool isMaster = NetManager.offlineMode || NetManager.isMasterClient;
        // If no player object is found, the profile work below is skipped and the caller's
        // upgraded value is used as given.
        UserManager.Player p = m_userManager.GetPlayer(playerNumber, true);

        bool itemIsUpgraded = upgraded;

        if (p != null)
        {
            //Never downgrade status
            if (!upgraded && p.PlayerStats != null && p.PlayerStats.GetCurrentUpgradeTierForItem(slotItem) > 0)
            {
                // For example, if upgraded=false is passed for an item whose upgrade tier is 1,
                // true is still stored.
                itemIsUpgraded = true;
            }

            if (p.PlayerStats != null && storeToProfile)
            {
                p.PlayerStats.SetChosenLoadoutItem(inventorySlotType, itemSlot, slotItem);
            }
        }
        
        // The local write happens before the RPC, so the client reads its own choice at once
        // instead of waiting for the host.
        SetSlotItemInternal(playerNumber, itemSlot, slotItem, inventorySlotType, isMaster, itemIsUpgraded);

        if (!isMaster && m_netView != null)
        {
            // Every value is narrowed to a byte; the host's handler checks each enum value before
            // casting it back.
            m_netView.RPC("RPC_PlanDetailsSetSlotItem", NetTargets.MasterClient,
                        (byte)playerNumber, (byte)itemSlot, (byte)slotItem, (byte)inventorySlotType, itemIsUpgraded);
        }
    }

    /// <summary>
    /// Runs on the master client. It checks the player, item and slot-type bytes with
    /// Enum.IsDefined, and SetSlotItemInternal checks the slot range. It always marks the plan
    /// dirty and never touches profiles.
    /// </summary>
    [PunRPC]
    public void RPC_PlanDetailsSetSlotItem(byte playerNumberAsByte, byte itemSlot, byte slotItemAsByte, byte inventorySlotTypeAsByte, bool itemIsUpgraded)
    {
        if (Enum.IsDefined(typeof(UserManager.PlayerNumber), (int)playerNumberAsByte) &&
            Enum.IsDefined(typeof(ItemKing.Item), (int)slotItemAsByte) &&
            Enum.IsDefined(typeof(ItemKing.ItemInventorySlotType), (int)inventorySlotTypeAsByte))
        {
            UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;
            ItemKing.Item slotItem = (ItemKing.Item)slotItemAsByte;
            ItemKing.ItemInventorySlotType inventorySlotType = (ItemKing.ItemInventorySlotType)inventorySlotTypeAsByte;

            SetSlotItemInternal(playerNumber, itemSlot, slotItem, inventorySlotType, true, itemIsUpgraded);
        }
    }

    /// <summary>
    /// A negative or out-of-range slot, or an invalid player, is ignored and the data is not marked
    /// dirty.
    /// </summary>
    void SetSlotItemInternal(UserManager.PlayerNumber playerNumber, int itemSlot, ItemKing.Item slotItem, ItemKing.ItemInventorySlotType inventorySlotType, bool updateCustomProperty, bool itemIsUpgraded)
    {
        if (itemSlot >= 0 && playerNumber.IsValid())
        {
            if (inventorySlotType == ItemKing.ItemInventorySlotType.Weapon && itemSlot < 2)
            {
                m_serializableData.InventoryWeaponSlots[(int)playerNumber, itemSlot].m_item = slotItem;
                m_serializableData.InventoryWeaponSlots[(int)playerNumber, itemSlot].m_isUpgraded = itemIsUpgraded;
            }
            else if (inventorySlotType == ItemKing.ItemInventorySlotType.Gear && itemSlot < 2)
            {
                m_serializableData.InventoryGearSlots[(int)playerNumber, itemSlot].m_item = slotItem;
                m_serializableData.InventoryGearSlots[(int)playerNumber, itemSlot].m_isUpgraded = itemIsUpgraded;
            }

            // Using |= means a call with false never clears a publish that is already pending.
            m_updateCustomProperty |= updateCustomProperty;
        }
    }

    /// <summary>
    /// Returns false for an invalid player.
    /// </summary>
    public bool GetHasCustomInventory(UserManager.PlayerNumber playerNumber)
    {
        bool value = false;

        if (playerNumber.IsValid())
        {
            value = m_serializableData.m_hasCustomInventory[(int)playerNumber];
        }

        return value;
    }

    /// <summary>
    /// Follows the same pattern as SetSlotItem: a local write, dirty only on the host or offline,
    /// plus an RPC from a client.
    /// </summary>
    public void SetHasCustomInventory(UserManager.PlayerNumber playerNumber, bool value)
    {
        bool isMaster = NetManager.offlineMode || NetManager.isMasterClient;

        SetHasCustomInventory(playerNumber, value, isMaster);

        if (!isMaster && m_netView != null)
        {
            m_netView.RPC("RPC_PlanDetailsSetHasCustomInventory", NetTargets.MasterClient, (byte)playerNumber, value);
        }
    }
    
    /// <summary>
    /// Finds the first slot in the item's category that holds this item and sets it again as
    /// upgraded, which also stores it to the profile. It changes only the first match, and any item
    /// whose type is not Weapon is searched in the gear slots.
    /// </summary>
    public void UpdateUpgradeStatusOfItem(ItemKing.Item slotItem, UserManager.PlayerNumber player)
    {
        // Check Weapons
        if (ItemKing.GetItemInventorySlotType(slotItem) == ItemKing.ItemInventorySlotType.Weapon)
        {
            for (int slot = 0; slot < 2; slot++)
            {
                if (m_serializableData.InventoryWeaponSlots[(int)player, slot].m_item == slotItem)
                {
                    // The two true arguments mean upgraded and storeToProfile.
                    SetSlotItem(player, slot, slotItem, ItemKing.GetItemInventorySlotType(slotItem), true, true);
                    break;
                }
            }
        }

        // Check Gear
        else
        {
            for (int slot = 0; slot < 2; slot++)
            {
                if (m_serializableData.InventoryGearSlots[(int)player, slot].m_item == slotItem)
                {
                    SetSlotItem(player, slot, slotItem, ItemKing.GetItemInventorySlotType(slotItem), true, true);
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Host-side handler; it checks only the player byte, because the value is already a bool.
    /// </summary>
    [PunRPC]
    public void RPC_PlanDetailsSetHasCustomInventory(byte playerNumberAsByte, bool value)
    {
        if (Enum.IsDefined(typeof(UserManager.PlayerNumber), (int)playerNumberAsByte))
        {
            UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;
            SetHasCustomInventory(playerNumber, value, true);
        }
    }
    
    /// <summary>
    /// Private overload used by both the public setter and the RPC, with the dirty flag passed in
    /// by the caller.
    /// </summary>
    void SetHasCustomInventory(UserManager.PlayerNumber playerNumber, bool value, bool updateCustomProperty)
    {
        if (playerNumber.IsValid())
        {
            m_serializableData.m_hasCustomInventory[(int)playerNumber] = value;
            m_updateCustomProperty |= updateCustomProperty;
        }
    }

    /// <summary>
    /// Stores no data; for a valid player it only marks the plan to be published again.
    /// </summary>
    [PunRPC]
    public void RPC_PlanDetailsSetStartingClass(byte playerNumberAsByte)
    {
        if (Enum.IsDefined(typeof(UserManager.PlayerNumber), (int)playerNumberAsByte))
        {
            UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;
            SetStartingClass(playerNumber, true);
        }
    }

    void SetStartingClass(UserManager.PlayerNumber playerNumber, bool updateCustomProperty)
    {
        if (playerNumber.IsValid())
        {
            m_updateCustomProperty |= updateCustomProperty;
        }
    }
    #endregion

    #region Trait Data
    /// <summary>
    /// Returns Traits.Null for an out-of-range slot or an invalid player.
    /// </summary>
    public PlayerClassStats.Traits GetSlotTrait(UserManager.PlayerNumber playerNumber, int slot)
    {
        if (slot >= 0 && slot < 2 && playerNumber.IsValid())
        {
            return m_serializableData.m_playerTraitSlots.m_traits[(int)playerNumber, slot];
        }

        return PlayerClassStats.Traits.Null;
    }

    /// <summary>
    /// Same flow as the other setters; the slot and the trait are sent as bytes.
    /// </summary>
    public void SetSlotTrait(UserManager.PlayerNumber playerNumber, int slot, PlayerClassStats.Traits slotTrait)
    {
        bool isMaster = NetManager.offlineMode || NetManager.isMasterClient;

        SetSlotTrait(playerNumber, slot, slotTrait, isMaster);

        if (!isMaster && m_netView != null)
        {
            m_netView.RPC("RPC_PlanDetailsSetSlotTrait", NetTargets.MasterClient, (byte)playerNumber, (byte)slot, (byte)slotTrait);
        }
    }

    /// <summary>
    /// The slot byte is not checked here; the private overload applies the 0 to 1 range check.
    /// </summary>
    [PunRPC]
    public void RPC_PlanDetailsSetSlotTrait(byte playerNumberAsByte, byte slot, byte slotTraitAsByte)
    {
        if (Enum.IsDefined(typeof(UserManager.PlayerNumber), (int)playerNumberAsByte) &&
            Enum.IsDefined(typeof(PlayerClassStats.Traits), (int)slotTraitAsByte))
        {
            UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;
            PlayerClassStats.Traits slotTrait = (PlayerClassStats.Traits)slotTraitAsByte;

            SetSlotTrait(playerNumber, slot, slotTrait, true);
        }
    }

    /// <summary>
    /// Ignores an out-of-range slot or an invalid player without marking the data dirty.
    /// </summary>
    void SetSlotTrait(UserManager.PlayerNumber playerNumber, int slot, PlayerClassStats.Traits slotTrait, bool updateCustomProperty)
    {
        if (slot >= 0 && slot < 2 && playerNumber.IsValid())
        {
            m_serializableData.m_playerTraitSlots.m_traits[(int)playerNumber, slot] = slotTrait;
            m_updateCustomProperty |= updateCustomProperty;
        }
    }
    #endregion

    #region Character Model/SkinData
    /// <summary>
    /// An invalid player gets PlayerMale1.
    /// </summary>
    public PlayerControl.CharacterMeshKing GetPlayerModel(UserManager.PlayerNumber playerNumber)
    {
        if (playerNumber.IsValid())
        {
            return m_serializableData.m_chosenModel[(int)playerNumber];
        }

        return PlayerControl.CharacterMeshKing.PlayerMale1;
    }

    public void SetPlayerModel(UserManager.PlayerNumber playerNumber, PlayerControl.CharacterMeshKing model)
    {
        bool isMaster = NetManager.offlineMode || NetManager.isMasterClient;

        SetPlayerModel(playerNumber, model, isMaster);

        if (!isMaster && m_netView != null)
        {
            m_netView.RPC("RPC_PlanDetailsSetPlayerModel", NetTargets.MasterClient, (byte)playerNumber, (byte)model);
        }
    }

    /// <summary>
    /// The live character is rebuilt only when the stored model actually changed, so sending the
    /// same model twice does nothing.
    /// </summary>
    [PunRPC]
    public void RPC_PlanDetailsSetPlayerModel(byte playerNumberAsByte, byte modelAsByte)
    {
        if (Enum.IsDefined(typeof(UserManager.PlayerNumber), (int)playerNumberAsByte) &&
            Enum.IsDefined(typeof(PlayerControl.CharacterMeshKing), (int)modelAsByte))
        {
            UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;
            PlayerControl.CharacterMeshKing model = (PlayerControl.CharacterMeshKing)modelAsByte;

            if (SetPlayerModel(playerNumber, model, true))
            {
                UserManager.Player player = UserManager.Instance.GetPlayer(playerNumber, true);
                if (player != null && player.PlayerControl != null)
                {
                    player.PlayerControl.SetUpCharacter(model, MovingEntity.ModelChangeReason.CharacterAssign, true);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the value changes; setting the same model leaves the dirty flag
    /// unchanged.
    /// </summary>
    bool SetPlayerModel(UserManager.PlayerNumber playerNumber, PlayerControl.CharacterMeshKing model, bool updateCustomProperty)
    {
        bool value = false;

        if (playerNumber.IsValid() && m_serializableData.m_chosenModel[(int)playerNumber] != model)
        {
            m_serializableData.m_chosenModel[(int)playerNumber] = model;
            m_updateCustomProperty |= updateCustomProperty;
            value = true;
        }

        return value;
    }
    
    /// <summary>
    /// Returns 0 for an invalid player.
    /// </summary>
    public int GetPlayerChosenSkinIndex(UserManager.PlayerNumber playerNumber)
    {
        if (playerNumber.IsValid())
        {
            return m_serializableData.m_chosenSkinIndex[(int)playerNumber];
        }

        return 0;
    }

    /// <summary>
    /// The index is sent as a byte, so the host receives the value modulo 256.
    /// </summary>
    public void SetPlayerChosenSkinIndex(UserManager.PlayerNumber playerNumber, int index)
    {
        bool isMaster = NetManager.offlineMode || NetManager.isMasterClient;

        SetPlayerChosenSkinIndex(playerNumber, index, isMaster);

        if (!isMaster && m_netView != null)
        {
            m_netView.RPC("RPC_PlanDetailsSetPlayerChosenSkinIndex", NetTargets.MasterClient, (byte)playerNumber, (byte)index);
        }
    }

    [PunRPC]
    public void RPC_PlanDetailsSetPlayerChosenSkinIndex(byte playerNumberAsByte, byte index)
    {
        if (Enum.IsDefined(typeof(UserManager.PlayerNumber), (int)playerNumberAsByte))
        {
            UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)playerNumberAsByte;

            // After a skin change, the character is rebuilt with the player's current stored
            // model.
            if (SetPlayerChosenSkinIndex(playerNumber, index, true))
            {
                UserManager.Player player = UserManager.Instance.GetPlayer(playerNumber, true);
                if (player != null && player.PlayerControl != null)
                {
                    player.PlayerControl.SetUpCharacter(GetPlayerModel(playerNumber), MovingEntity.ModelChangeReason.CharacterAssign, false);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the index changes, and that result is what triggers the character
    /// rebuild in the handler.
    /// </summary>
    bool SetPlayerChosenSkinIndex(UserManager.PlayerNumber playerNumber, int index, bool updateCustomProperty)
    {
        bool value = false;

        if (playerNumber.IsValid() && m_serializableData.m_chosenSkinIndex[(int)playerNumber] != index)
        {
            m_serializableData.m_chosenSkinIndex[(int)playerNumber] = index;
            m_updateCustomProperty |= updateCustomProperty;
            value = true;
        }

        return value;
    }
    #endregion

    #region Character Loadout Data
    /// <summary>
    /// Reads the level's default weapon and gear lists, cuts each down to 2 items (for example, 3
    /// listed weapons keep only the first 2), and applies them. An empty list leaves that category
    /// as it is. Whether existing slots are kept depends on the player's custom-inventory flag.
    /// </summary>
    public void ApplyDefaultLoadoutIfNotCustomInventory(LevelData levelData, UserManager.PlayerNumber playerNumber)
    {
        List<ItemKing.Item> muscleItems = LoadDefaultItems(levelData, "default_weapons");
        if (muscleItems.Count > 2)
        {
            Debug.LogError("Too many inventory items in default_weapons loadout");
            muscleItems.RemoveRange(2, muscleItems.Count - 2);
        }

        List<ItemKing.Item> gearItems = LoadDefaultItems(levelData, "default_gear");
        if (gearItems.Count > 2)
        {
            Debug.LogError("Too many inventory items in default_gear loadout");
            gearItems.RemoveRange(2, gearItems.Count - 2);
        }

        bool hasCustomInventory = GetHasCustomInventory(playerNumber);

        if (muscleItems.Count > 0)
        {
            SetItemsToInventory(playerNumber, muscleItems, ItemKing.ItemInventorySlotType.Weapon, hasCustomInventory);
        }

        if (gearItems.Count > 0)
        {
            SetItemsToInventory(playerNumber, gearItems, ItemKing.ItemInventorySlotType.Gear, hasCustomInventory);
        }
    }

    /// <summary>
    /// Looks up defaultKey in the level data. Inside that dictionary only the entry keyed "muscle"
    /// is read, as a list of item names. An entry that fails to parse is logged and skipped. A
    /// value that is not a List&lt;object&gt; throws, and the outer catch logs it and moves on to
    /// the next key.
    /// </summary>
    private List<ItemKing.Item> LoadDefaultItems(LevelData levelData, string defaultKey)
    {
        List<ItemKing.Item> defaultItems = new List<ItemKing.Item>();

        Dictionary<string, object> jsonDefaultWeapons;
        if (levelData.TryGetValue(defaultKey, out jsonDefaultWeapons))
        {
            Dictionary<string, object>.Enumerator it = jsonDefaultWeapons.GetEnumerator();
            while (it.MoveNext())
            {
                try
                {
                    if (!string.IsNullOrEmpty(it.Current.Key))
                    {
                        if (it.Current.Value != null)
                        {
                            // Default weapons spesified
                            if (it.Current.Key == "muscle")
                            {
                                List<object> weaponItems = it.Current.Value as List<object>;
                                int weaponsCount = weaponItems.Count;
                                for (int i = 0; i < weaponsCount; ++i)
                                {
                                    object weaponItem = weaponItems[i];
                                    if (weaponItem != null)
                                    {
                                        try
                                        {
                                            // Enum.Parse is called with ignoreCase true, so the
                                            // item names match regardless of letter case.
                                            ItemKing.Item weapon = (ItemKing.Item)Convert.ToInt32(Enum.Parse(typeof(ItemKing.Item), weaponItem.ToString(), true));
                                            defaultItems.Add(weapon);
                                        }
                                        catch (Exception e)
                                        {
                                            Debug.LogException(e);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        return defaultItems;
    }

    /// <summary>
    /// Writes the listed items into slots 0, 1 and so on, up to 2 for Weapon or Gear; any other
    /// slot type allows 0 items, so nothing is written. The items are not stored to the profile.
    /// SetSlotItem can still mark them upgraded based on the player's stats.
    /// </summary>
    private void SetItemsToInventory(UserManager.PlayerNumber playerNumber, List<ItemKing.Item> inventoryItems, ItemKing.ItemInventorySlotType inventorySlotType, bool hasCustomInventory)
    {
        int inventoryItemIndex = 0;
        int maximumItems = 0;
        switch (inventorySlotType)
        {
            case ItemKing.ItemInventorySlotType.Weapon:
                maximumItems = 2;
                break;
            case ItemKing.ItemInventorySlotType.Gear:
                maximumItems = 2;
                break;
            default:
                break;
        }

        if (inventoryItems != null)
        {
            while (inventoryItemIndex < inventoryItems.Count && inventoryItemIndex < maximumItems)
            {
                // With a custom inventory, only empty slots are filled; without one, every listed
                // item overwrites its slot.
                if (!hasCustomInventory || GetSlotItem(playerNumber, inventoryItemIndex, inventorySlotType) == ItemKing.Item.Empty)
                {
                    SetSlotItem(playerNumber, inventoryItemIndex, inventoryItems[inventoryItemIndex], inventorySlotType, false, false);
                }

                inventoryItemIndex++;
            }
        }

        // Without a custom inventory, the slots after the listed items are cleared. For example,
        // one default weapon gives slot 0 that weapon and slot 1 Empty.
        if (!hasCustomInventory)
        {
            while (inventoryItemIndex < maximumItems)
            {
                SetSlotItem(playerNumber, inventoryItemIndex, ItemKing.Item.Empty, inventorySlotType, false, false);
                inventoryItemIndex++;
            }
        }
    }
    #endregion

    protected override void Awake()
    {
        base.Awake();

        m_userManager = UserManager.Instance;

        // The reset runs before m_netView is assigned. The profile setters called during it
        // therefore can't send RPCs, and SetSlotItem depends on m_userManager already being set.
        ResetPlan();

        // Once this is set, client-side setters also forward their changes to the host.
        m_netView = GetComponent<NetView>();
    }

    /// <summary>
    /// Replaces the whole data object, so every player goes back to the constructor defaults. It
    /// then applies saved model and skin choices, followed by saved loadouts. When called after
    /// Awake on a client, each of these setters also sends an RPC.
    /// </summary>
    public void ResetPlan()
    {
        m_serializableData = new SerializableData();

        GetProfileCharacterChoices();
        GetProfileLoadout();
    }

    /// <summary>
    /// The entire SerializableData is sent every time, not just the fields that changed.
    /// </summary>
    public string SerializeToJson()
    {
        return JsonConvert.SerializeObject(m_serializableData);
    }

    /// <summary>
    /// Replaces the data as a whole. Only the host or an offline game marks it dirty, so a client
    /// that applies received JSON does not publish it back.
    /// </summary>
    public void SerializeFromJson(string json)
    {
        m_serializableData = JsonConvert.DeserializeObject<SerializableData>(json);

        m_updateCustomProperty = NetManager.offlineMode || NetManager.isMasterClient;
    }

    /// <summary>
    /// Publishes only when online/offline networking is enabled and this peer is the master. The
    /// flag is cleared in every case, so a change that was not eligible is not published later
    /// unless another change sets the flag again.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        if (m_updateCustomProperty)
        {
            if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient)
            {
                NetRoomGameView.Instance.SetCustomProperty(NetRoomGameView.CustomProperty.PlanDetails, SerializeToJson());
            }

            m_updateCustomProperty = false;
        }
    }

    /// <summary>
    /// Unlike the setters, this marks the data dirty whatever the peer's role; DUOUpdate still
    /// publishes only from the master.
    /// </summary>
    internal void ResetToVanillaValues(UserManager.PlayerNumber playerNumber)
    {
        if (playerNumber.IsValid())
        {
            m_serializableData.ResetToVanillaValues(playerNumber);
            m_updateCustomProperty = true;
        }
    }

    /// <summary>
    /// For each player with a profile, reads the saved "ChosenModel" and "ChosenSkin" values and
    /// passes them through the public setters, so they follow the same host and RPC path.
    /// </summary>
    void GetProfileCharacterChoices()
    {
        ProfilePersistence profilePersistance = PersistentScripts.ProfilePersistence.value(true);
        if (profilePersistance != null)
        {
            foreach (UserManager.PlayerNumber playerNumber in UserManager.PlayerNumbers)
            {
                PlayerProfile profile = profilePersistance.GetProfile(playerNumber);
                if (profile != null)
                {
                    // When a profile exists, its values replace the constructor's per-player
                    // defaults, and an unset value reads as 0.
                    PlayerControl.CharacterMeshKing model = (PlayerControl.CharacterMeshKing)profile.PlayerStats.GetIntProfileValue("ChosenModel", 0);
                    Int32 skinIndex = profile.PlayerStats.GetIntProfileValue("ChosenSkin", 0);
                    SetPlayerModel(playerNumber, model);
                    SetPlayerChosenSkinIndex(playerNumber, skinIndex);
                }
            }
        }
    }

    void GetProfileLoadout()
    {
        foreach (UserManager.PlayerNumber playerNumber in UserManager.PlayerNumbers)
        {
            ApplyProfileLoadoutForPlayer(playerNumber);
        }
    }

    /// <summary>
    /// Sets all four slots to Empty without storing to the profile; the custom-inventory flag is
    /// left unchanged.
    /// </summary>
    public void ClearLoadoutForPlayer(UserManager.PlayerNumber playerNumber)
    {
        for (int i = 0; i < 2; i++)
        {
            SetSlotItem(playerNumber, i, ItemKing.Item.Empty, ItemKing.ItemInventorySlotType.Weapon, false, false);
        }

        for (int i = 0; i < 2; i++)
        {
            SetSlotItem(playerNumber, i, ItemKing.Item.Empty, ItemKing.ItemInventorySlotType.Gear, false, false);
        }
    }

    /// <summary>
    /// Copies the profile's saved weapon and gear choices into the matching slots. Each item counts
    /// as upgraded when its "UpgradeTier" is above 0. A saved slot that is Empty leaves the current
    /// slot untouched. If any saved slot is filled, the player is marked as having a custom
    /// inventory, and this method never clears that flag.
    /// </summary>
    public void ApplyProfileLoadoutForPlayer(UserManager.PlayerNumber playerNumber)
    {
        ProfilePersistence profilePersistance = PersistentScripts.ProfilePersistence.value(true);
        if (profilePersistance != null)
        {
            PlayerProfile profile = profilePersistance.GetProfile(playerNumber);
            if (profile != null)
            {
                bool hasLoadoutValues = false;

                for (int i = 0; i < 2; i++)
                {
                    ItemKing.Item muscle = (ItemKing.Item)profile.PlayerStats.GetIntProfileValue(ProfileKeys.BuildLoadoutKey(ItemKing.ItemInventorySlotType.Weapon, i), 0);

                    if (muscle != ItemKing.Item.Empty)
                    {
                        bool upgraded = profile.GetStatsForItem(ItemKing.GetName(muscle)).GetIntProfileValue("UpgradeTier", 0) > 0;
                        // storeToProfile is false because the value was just read from the
                        // profile.
                        SetSlotItem(playerNumber, i, muscle, ItemKing.ItemInventorySlotType.Weapon, upgraded, false);
                        hasLoadoutValues = true;
                    }
                }
                for (int i = 0; i < 2; i++)
                {
                    ItemKing.Item tech = (ItemKing.Item)profile.PlayerStats.GetIntProfileValue(ProfileKeys.BuildLoadoutKey(ItemKing.ItemInventorySlotType.Gear, i), 0);

                    if (tech != ItemKing.Item.Empty)
                    {
                        bool upgraded = profile.GetStatsForItem(ItemKing.GetName(tech)).GetIntProfileValue("UpgradeTier", 0) > 0;
                        SetSlotItem(playerNumber, i, tech, ItemKing.ItemInventorySlotType.Gear, upgraded, false);
                        hasLoadoutValues = true;
                    }
                }

                if (hasLoadoutValues)
                {
                    SetHasCustomInventory(playerNumber, true);
                }
            }
        }
    }
}
/// <summary>
/// A mutable holder for one inventory slot; the plan arrays hold references to these objects, and
/// Newtonsoft serializes both fields.
/// </summary>
public class PlanDetialsSlotItem
{
    public ItemKing.Item m_item;
    public bool m_isUpgraded;
}
