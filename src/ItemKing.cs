/*
 * Central catalogue of every item: each Item enum value carries an ItemAttribute holding its name,
 * sprite resource, subcategory, playstyle, spawn probability, score event, damage type, debug-menu
 * order and localisation ids, and the static getters read those attributes back through ItemCache
 * by numeric value. Subcategories map to broader categories and inventory slots through lookup
 * tables, and ranged weapons map to a hold type. Unlock rules and base and upgrade tuneables are
 * read from the "ItemUnlocking" and "Items" tuneable files into static dictionaries when the
 * component starts and again whenever LevelData raises OnTuneablesLoaded, so the unlock and
 * tuneable getters depend on that load having run. Prefabs are loaded once by PreLoadPrefabs, and
 * pickup prompts are built and cached per item on first request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Object = UnityEngine.Object;

/// <summary>
/// The component instance only triggers loading of tuneables; every dictionary and cache it fills
/// is static, so the data is shared by all callers and by every ItemKing instance.
/// </summary>
public class ItemKing : MonoBehaviour
{
	// Need this to be this enum order for now because of save games
	public enum Item
	{
		/// <summary>
		/// Positional arguments are name, sprite resource, subcategory, playstyle, spawn
		/// probability, score event, damage type, menu order, then the localised name, pickup
		/// prompt and description ids. Members have no explicit values, so Empty is 0 and each
		/// later member is its position; the getters rely on this when they index ItemCache with
		/// (int)item. Empty's menu order of -1 keeps it out of the debug list, and IsValidItem
		/// rejects it by value.
		/// </summary>
		[Item("Empty", "Empty", ItemSubCategory.Empty, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, -1, LocalisationID.ITEMNAME_EMPTY, LocalisationID.ITEMPICKUP_EMPTY, LocalisationID.EMPTY_STRING)]
		Empty,
		/// <summary>
		/// Menu order 1 is shared with LoudPistol; MenuItemsListComparer breaks the tie by
		/// identifier, so LoudPistol is listed before Pistol in the debug menu.
		/// </summary>
		[Item("Pistol", "Silenced_pistol", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Silent, 1, LocalisationID.ITEMNAME_PISTOL, LocalisationID.ITEMPICKUP_PISTOL, LocalisationID.ITEMDETAILS_PISTOL)]
		Pistol,
		[Item("MP5", "MP5", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 0.1f, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 20, LocalisationID.ITEMNAME_MP5, LocalisationID.ITEMPICKUP_MP5, LocalisationID.ITEMDETAILS_MP5)]
		MP5,
		/// <summary>
		/// The parameterless attribute gives Name "Deprecated", subcategory Unused and menu order
		/// -1, so this value keeps its numeric slot while IsValidItem, PreLoadPrefabs and
		/// DebugMenuGiveItemsList all skip it. The same holds for every other member marked with
		/// the bare attribute.
		/// </summary>
		[Item()]
		Gloves,
		[Item()]
		C4,
		[Item()]
		Cableties,
		[Item()]
		RubberBall,
		[Item()]
		BatteringRam,
		[Item()]
		Baton,
		[Item()]
		Bottle,
		/// <summary>
		/// Loot subcategory maps to category Loot and slot None. The sprite resource "Missing"
		/// makes LoadSprites request "Items/Missing" and "Items/Missing_HUD_On" for it, and
		/// GetItemPickupSound gives it the gear pickup sound rather than the collect sound.
		/// </summary>
		[Item("LootBag", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.GoldBag, DamageDealer.DamageType.Normal, 4, LocalisationID.ITEMNAME_LOOTBAG, LocalisationID.ITEMPICKUP_LOOTBAG, LocalisationID.EMPTY_STRING)]
		LootBag,
		[Item()]
		Phone,
		/// <summary>
		/// All three localisation ids are EMPTY_STRING, so GetPickupPromptDetails returns the
		/// shared pickup prompt unchanged for this item.
		/// </summary>
		[Item("Diamonds", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.5f, PlayerScoreTracking.ScoreEvent.Diamonds, DamageDealer.DamageType.Normal, 5, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		Diamonds,
		[Item("Jewellery", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 1.0f, PlayerScoreTracking.ScoreEvent.Jewellery, DamageDealer.DamageType.Normal, 6, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		Jewellery,
		[Item("Money", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.4f, PlayerScoreTracking.ScoreEvent.Cash, DamageDealer.DamageType.Normal, 7, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		Money,
		/// <summary>
		/// Only the pickup prompt id is set; with subcategory Item it falls into category Item and
		/// inventory slot None.
		/// </summary>
		[Item("Keys", "Missing", ItemSubCategory.Item, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 8, LocalisationID.EMPTY_STRING, LocalisationID.ITEMPICKUP_KEY, LocalisationID.EMPTY_STRING)]
		Keys,
		[Item("HEGrenade", "HE_Grenade", ItemSubCategory.ThrowableItem, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Explosive, 8, LocalisationID.ITEMNAME_HEGRENADE, LocalisationID.ITEMPICKUP_HEGRENADE, LocalisationID.ITEMDETAILS_HEGRENADE)]
		HEGrenade,
		[Item("FlashGrenade", "Flash_Grenade", ItemSubCategory.ThrowableItem, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 5, LocalisationID.ITEMNAME_FLASHGRENADE, LocalisationID.ITEMPICKUP_FLASHGRENADE, LocalisationID.ITEMDETAILS_FLASHGRENADE)]
		FlashGrenade,
		[Item()]
		SmokeGrenade,
		[Item("StunGun", "StunGun", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Electric, 18, LocalisationID.ITEMNAME_STUNGUN, LocalisationID.ITEMPICKUP_STUNGUN, LocalisationID.ITEMDETAILS_STUNGUN)]
		StunGun,
		/// <summary>
		/// The attribute Name "ProximityMine" differs from the identifier ProxMine: tuneable keys,
		/// prefab paths and unlock entries are looked up by the Name, while the debug menu list
		/// shows the identifier.
		/// </summary>
		[Item("ProximityMine", "Proxy_Mine", ItemSubCategory.PlacedItem, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Explosive, 27, LocalisationID.ITEMNAME_PROXIMITYMINE, LocalisationID.ITEMPICKUP_PROXIMITYMINE, LocalisationID.ITEMDETAILS_PROXIMITYMINE)]
		ProxMine,
		[Item()]
		CameraJammer,
		/// <summary>
		/// Name "Bossburg120" is what the tuneable files and prefab folders must use. Being
		/// two-handed, it is one of the three items that get the shotgun pickup sound.
		/// </summary>
		[Item("Bossburg120", "Boss_ShotGun", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 17, LocalisationID.ITEMNAME_BOSSBURG120, LocalisationID.ITEMPICKUP_BOSSBURG120, LocalisationID.ITEMDETAILS_BOSSBURG120)]
		Bossburg120Shotgun,
		[Item("Revolver", "Revolver", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 14, LocalisationID.ITEMNAME_REVOLVER, LocalisationID.ITEMPICKUP_REVOLVER, LocalisationID.ITEMDETAILS_REVOLVER)]
		Revolver,
		[Item()]
		Wrench,
		[Item("RemoteMine", "Remote_Mine", ItemSubCategory.PlacedItem, ItemPlaystyle.Assault, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Explosive, 19, LocalisationID.ITEMNAME_REMOTEMINE, LocalisationID.ITEMPICKUP_REMOTEMINE, LocalisationID.ITEMDETAILS_REMOTEMINE)]
		RemoteMine,
		[Item("Artifact", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		Artifact,
		[Item("SmallMoney", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.SmallCash, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		SmallMoney,
		[Item("MedMoney", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.6f, PlayerScoreTracking.ScoreEvent.MedCash, DamageDealer.DamageType.Normal, 20, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		MedMoney,
		[Item("LoudPistol", "Loud_pistol", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 1, LocalisationID.ITEMNAME_LOUDPISTOL, LocalisationID.ITEMPICKUP_LOUDPISTOL, LocalisationID.ITEMDETAILS_LOUDPISTOL)]
		LoudPistol,
		[Item("PistolCrossbow", "Pistol_crossbow", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Silent, 11, LocalisationID.ITEMNAME_PISTOLCROSSBOW, LocalisationID.ITEMPICKUP_PISTOLCROSSBOW, LocalisationID.ITEMDETAILS_PISTOLCROSSBOW)]
		PistolCrossbow,
		[Item("SawnoffShotgun", "Sawn_ShotGun", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 4, LocalisationID.ITEMNAME_SAWNOFFSHOTGUN, LocalisationID.ITEMPICKUP_SAWNOFFSHOTGUN, LocalisationID.ITEMDETAILS_SAWNOFFSHOTGUN)]
		SawnoffShotgun,
		[Item("CombatRifle", "SemiAuto", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 26, LocalisationID.ITEMNAME_SEMIAUTOMATICRIFLE, LocalisationID.ITEMPICKUP_SEMIAUTOMATICRIFLE, LocalisationID.ITEMDETAILS_SEMIAUTOMATICRIFLE)]
		CombatRifle,
		[Item("MachinePistol", "Machine_pistol", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 0.1f, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 2, LocalisationID.ITEMNAME_MACHINEPISTOL, LocalisationID.ITEMPICKUP_MACHINEPISTOL, LocalisationID.ITEMDETAILS_MACHINEPISTOL)]
		MachinePistol,
		[Item()]
		KnuckleDuster,
		[Item()]
		SniperRifle,
		/// <summary>
		/// IsValidItem rejects this value explicitly, so no prefab is loaded for it even though its
		/// subcategory is not Unused.
		/// </summary>
		[Item("GenericCarryable", "Missing", ItemSubCategory.Item, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		GenericCarryable,
		/// <summary>
		/// Rejected by IsValidItem just like GenericCarryable, so GetItemPrefab has no entry for
		/// it.
		/// </summary>
		[Item("MVT", "Missing", ItemSubCategory.Item, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		MVT,
		[Item("diamond_small", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.3f, PlayerScoreTracking.ScoreEvent.Cash, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		SmallDiamonds,
		[Item("metal_silver", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.2f, PlayerScoreTracking.ScoreEvent.Cash, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		PileOfSilver,
		[Item("poker_chips", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.4f, PlayerScoreTracking.ScoreEvent.SmallCash, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		PokerChips,
		[Item("BodyHider", "Body_Hide", ItemSubCategory.PlacedItem, ItemPlaystyle.Tactical, 0.3f, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 23, LocalisationID.ITEMNAME_BODYHIDER, LocalisationID.ITEMPICKUP_BODYHIDER, LocalisationID.ITEMDETAILS_BODYHIDER)]
		BodyHider,
		[Item("EMPGrenade", "Emp_Grenade", ItemSubCategory.ThrowableItem, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 6, LocalisationID.ITEMNAME_EMPGRENADE, LocalisationID.ITEMPICKUP_EMPGRENADE, LocalisationID.ITEMDETAILS_EMPGRENADE)]
		EMPGrenade,
		[Item("RemoteDistraction", "Remote_Distraction", ItemSubCategory.PlacedItem, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 10, LocalisationID.ITEMNAME_REMOTEDISTRACTION, LocalisationID.ITEMPICKUP_REMOTEDISTRACTION, LocalisationID.ITEMDETAILS_REMOTEDISTRACTION)]
		RemoteDistraction,
		[Item("StickyDistraction", "Sticky_Distraction", ItemSubCategory.ThrowableItem, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 7, LocalisationID.ITEMNAME_STICKYDISTRACTION, LocalisationID.ITEMPICKUP_STICKYDISTRACTION, LocalisationID.ITEMDETAILS_STICKYDISTRACTION)]
		StickyDistraction,
		[Item("AssaultRifle", "Assault_rifle", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 25, LocalisationID.ITEMNAME_ASSAULTRIFLE, LocalisationID.ITEMPICKUP_ASSAULTRIFLE, LocalisationID.ITEMDETAILS_ASSAULTRIFLE)]
		AssaultRifle,
		[Item("CombatShotgun", "Assault_Shotgun", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 28, LocalisationID.ITEMNAME_COMBATSHOTGUN, LocalisationID.ITEMPICKUP_COMBATSHOTGUN, LocalisationID.ITEMDETAILS_COMBATSHOTGUN)]
		CombatShotgun,
		[Item("ThrowingKnife", "Throwing_Knife", ItemSubCategory.ThrowableItem, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Silent, 15, LocalisationID.ITEMNAME_THROWINGKNIFE, LocalisationID.ITEMPICKUP_THROWINGKNIFE, LocalisationID.ITEMDETAILS_THROWINGKNIFE)]
		ThrowingKnife,
		/// <summary>
		/// Loot tokens with menu order -1 never appear in the debug give list.
		/// </summary>
		[Item("GearToken", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		GearToken,
		[Item("WeaponToken", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		WeaponToken,
		[Item("AutoCrossbow", "Auto_Crossbow", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Silent, 22, LocalisationID.ITEMNAME_AUTOCROSSBOW, LocalisationID.ITEMPICKUP_AUTOCROSSBOW, LocalisationID.ITEMDETAILS_AUTOCROSSBOW)]
		AutoCrossbow,
		[Item("SilentMachinePistol", "Machine_pistol_Silenced", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 0.1f, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Silent, 16, LocalisationID.ITEMNAME_SILENTMACHINEPISTOL, LocalisationID.ITEMPICKUP_SILENTMACHINEPISTOL, LocalisationID.ITEMDETAILS_SILENTMACHINEPISTOL)]
		SilentMachinePistol,
		[Item("SilentMP5", "MP5_Silenced", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 0.1f, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Silent, 24, LocalisationID.ITEMNAME_SILENTMP5, LocalisationID.ITEMPICKUP_SILENTMP5, LocalisationID.ITEMDETAILS_SILENTMP5)]
		SilentMP5,
		[Item("StunMine", "Stun_Mine", ItemSubCategory.PlacedItem, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Electric, 12, LocalisationID.ITEMNAME_STUNMINE, LocalisationID.ITEMPICKUP_STUNMINE, LocalisationID.ITEMDETAILS_STUNMINE)]
		StunMine,
		[Item("ExplosiveCrossbow", "Explosive_Crossbow", ItemSubCategory.RangedWeapon, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Explosive, 31, LocalisationID.ITEMNAME_EXPLOSIVECROSSBOW, LocalisationID.ITEMPICKUP_EXPLOSIVECROSSBOW, LocalisationID.ITEMDETAILS_EXPLOSIVECROSSBOW)]
		ExplosiveCrossbow,
		[Item("TrapMine", "Trap_Mine", ItemSubCategory.PlacedItem, ItemPlaystyle.Tactical, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Electric, 30, LocalisationID.ITEMNAME_TRAPMINE, LocalisationID.ITEMPICKUP_TRAPMINE, LocalisationID.ITEMDETAILS_TRAPMINE)]
		TrapMine,
		[Item("StickyDistractionGrenade", "Sticky_Grenade", ItemSubCategory.ThrowableItem, ItemPlaystyle.Assault, 1, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Explosive, 13, LocalisationID.ITEMNAME_STICKYDISTRACTIONGRENADE, LocalisationID.ITEMPICKUP_STICKYDISTRACTIONGRENADE, LocalisationID.ITEMDETAILS_STICKYDISTRACTIONGRENADE)]
		StickyDistractionGrenade,
		[Item("RemoteHackGun", "HackGun", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Electric, 3, LocalisationID.ITEMNAME_REMOTEHACKGUN, LocalisationID.ITEMPICKUP_REMOTEHACKGUN, LocalisationID.ITEMDETAILS_REMOTEHACKGUN)]
		RemoteHackGun,
		[Item("InvisibilityCloak", "Invisibility_Cloak", ItemSubCategory.PlacedItem, ItemPlaystyle.Tactical, 0.3f, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 32, LocalisationID.ITEMNAME_INVISIBILITYCLOAK, LocalisationID.ITEMPICKUP_INVISIBILITYCLOAK, LocalisationID.ITEMDETAILS_INVISIBILITYCLOAK)]
		InvisibilityCloak,
		[Item("RadioJammer", "Radio_Jammer", ItemSubCategory.PlacedItem, ItemPlaystyle.Tactical, 0.3f, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, 13, LocalisationID.ITEMNAME_RADIOJAMMER, LocalisationID.ITEMPICKUP_RADIOJAMMER, LocalisationID.ITEMDETAILS_RADIOJAMMER)]
		RadioJammer,
		[Item("Neuraliser", "Neuraliser", ItemSubCategory.RangedWeapon, ItemPlaystyle.Tactical, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Neural, 21, LocalisationID.ITEMNAME_NEURALISER, LocalisationID.ITEMPICKUP_NEURALISER, LocalisationID.ITEMDETAILS_NEURALISER)]
		Neuraliser,
		/// <summary>
		/// Menu order 19 is shared by RemoteMine, SmallMoney and every Cash* member; within that
		/// group the debug list falls back to alphabetical order by identifier, e.g.
		/// CashElectronics1 before CashJunk1 before RemoteMine before SmallMoney.
		/// </summary>
		[Item("CashJunk1", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashJunk1, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashJunk1,
		[Item("CashJunk2", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashJunk2, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashJunk2,
		[Item("CashJunk3", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashJunk3, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashJunk3,
		[Item("CashJunk4", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashJunk4, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashJunk4,
		[Item("CashElectronics1", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashElectronics1, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashElectronics1,
		[Item("CashElectronics2", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashElectronics2, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashElectronics2,
		[Item("CashJewellery1", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashJewellery1, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashJewellery1,
		[Item("CashJewellery2", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashJewellery2, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashJewellery2,
		[Item("CashValuables1", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashValuables1, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashValuables1,
		[Item("CashValuables2", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashValuables2, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashValuables2,
		[Item("CashSafe1", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafe1, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafe1,
		[Item("CashSafe2", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafe2, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafe2,
		[Item("CashSafe3", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafe3, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafe3,
		[Item("CashSafe4", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafe4, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafe4,
		[Item("CashSafeHigh1", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafeHigh1, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafeHigh1,
		[Item("CashSafeHigh2", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafeHigh2, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafeHigh2,
		[Item("CashSafeHigh3", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafeHigh3, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafeHigh3,
		[Item("CashSafeHigh4", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafeHigh4, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafeHigh4,
		[Item("CashSafeHigh5", "Missing", ItemSubCategory.Loot, ItemPlaystyle.None, 0.8f, PlayerScoreTracking.ScoreEvent.CashSafeHigh5, DamageDealer.DamageType.Normal, 19, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		CashSafeHigh5,
		/// <summary>
		/// Last member and so the highest numeric value; appending new members after it leaves
		/// every earlier value unchanged.
		/// </summary>
		[Item("BodyBag", "Missing", ItemSubCategory.Item, ItemPlaystyle.None, 0, PlayerScoreTracking.ScoreEvent.NoScore, DamageDealer.DamageType.Normal, -1, LocalisationID.EMPTY_STRING, LocalisationID.ITEMPICKUP_BODYBAG, LocalisationID.EMPTY_STRING)]
		BodyBag
	}

	/// <summary>
	/// Coarse grouping, derived only from ItemSubCategory through ItemSubCategoryToItemCategory;
	/// Empty also covers the Unused and AIOnly subcategories.
	/// </summary>
	public enum ItemCategory
	{
		Weapon,
		Item,
		Loot,
		Empty
	}

	/// <summary>
	/// Slot derived from the subcategory: RangedWeapon gives Weapon, ThrowableItem and PlacedItem
	/// give Gear, and everything else gives None.
	/// </summary>
	public enum ItemInventorySlotType
	{
		Weapon,
		Gear,
		None
	}

	/// <summary>
	/// Read only through ItemToHoldType; it selects between the one-handed and the two-handed
	/// pickup sounds.
	/// </summary>
	public enum WeaponHoldType
	{
		SingleHand,
		BothHands
	}


	/// <summary>
	/// Stored on each ItemAttribute. Both lookup tables below contain every member, so adding a
	/// member needs an entry in each, or GetItemCategory and GetItemInventorySlotType will throw
	/// KeyNotFoundException for items that use it.
	/// </summary>
	public enum ItemSubCategory
	{
		MeleeWeapon,
		RangedWeapon,
		ThrowableItem,
		PlacedItem,
		Item,
		Loot,
		Unused,
		Empty,
		AIOnly,
	}

	/// <summary>
	/// Stored per item and returned unchanged by GetItemPlaystyle; None is used for loot,
	/// carryables and deprecated entries.
	/// </summary>
	public enum ItemPlaystyle
	{
		Assault,
		Tactical,
		None
	}

	/// <summary>
	/// Compares subcategories by value and hashes them to their underlying int; one lazily created
	/// instance is shared by both subcategory-keyed tables.
	/// </summary>
	private class ItemSubCategoryEqualityComparer : IEqualityComparer<ItemSubCategory>
	{
		private static ItemSubCategoryEqualityComparer defaultInstance = null;

		public static  ItemSubCategoryEqualityComparer Default
		{
			get
			{
				// Created on first access and then reused by every dictionary that asks for
				// Default.
				if ( defaultInstance == null )
				{
					defaultInstance = new ItemSubCategoryEqualityComparer();
				}
				return defaultInstance;
			}
		}
		#region IEqualityComparer implementation
		public bool Equals (ItemSubCategory x, ItemSubCategory y)
		{
			return x == y;
		}

		public int GetHashCode (ItemSubCategory obj)
		{
			// The underlying int is unique for each member, so distinct subcategories never share
			// a hash.
			return (int)obj;
		}
		#endregion
	}
	/// <summary>
	/// Example: StunGun has subcategory RangedWeapon, so GetItemCategory returns Weapon; a
	/// deprecated item has Unused and returns Empty.
	/// </summary>
	public static Dictionary<ItemSubCategory, ItemCategory> ItemSubCategoryToItemCategory = new Dictionary<ItemSubCategory, ItemCategory>(ItemSubCategoryEqualityComparer.Default)
	{

		{ ItemSubCategory.MeleeWeapon, ItemCategory.Weapon},
		{ ItemSubCategory.RangedWeapon, ItemCategory.Weapon},
		{ ItemSubCategory.ThrowableItem, ItemCategory.Item},
		{ ItemSubCategory.PlacedItem, ItemCategory.Item},
		{ ItemSubCategory.Item, ItemCategory.Item},
		{ ItemSubCategory.Unused, ItemCategory.Empty},
		{ ItemSubCategory.Loot, ItemCategory.Loot},
		{ ItemSubCategory.Empty, ItemCategory.Empty},
		{ ItemSubCategory.AIOnly, ItemCategory.Empty},
	};

	/// <summary>
	/// Example: HEGrenade is ThrowableItem and so lands in a Gear slot; a MeleeWeapon would get no
	/// slot at all.
	/// </summary>
	public static  Dictionary<ItemSubCategory, ItemInventorySlotType> ItemSubCategoryToItemInventorySlotType = new Dictionary<ItemSubCategory, ItemInventorySlotType>(ItemSubCategoryEqualityComparer.Default)
	{

		{ ItemSubCategory.MeleeWeapon, ItemInventorySlotType.None},
		{ ItemSubCategory.RangedWeapon, ItemInventorySlotType.Weapon},
		{ ItemSubCategory.ThrowableItem, ItemInventorySlotType.Gear},
		{ ItemSubCategory.PlacedItem, ItemInventorySlotType.Gear},
		{ ItemSubCategory.Item, ItemInventorySlotType.None},
		{ ItemSubCategory.Unused, ItemInventorySlotType.None},
		{ ItemSubCategory.Loot, ItemInventorySlotType.None},
		{ ItemSubCategory.Empty, ItemInventorySlotType.None},
		{ ItemSubCategory.AIOnly, ItemInventorySlotType.None},
	};

	/// <summary>
	/// Same value-based comparison and int hash as the subcategory comparer, applied to Item keys;
	/// its Default instance backs every Item-keyed dictionary in this class.
	/// </summary>
	public class ItemEqualityComparer : IEqualityComparer<Item>
	{
		private static ItemEqualityComparer defaultInstance = null;

		public static  ItemEqualityComparer Default
		{
			get
			{
				if ( defaultInstance == null )
				{
					defaultInstance = new ItemEqualityComparer();
				}
				return defaultInstance;
			}
		}
		#region IEqualityComparer implementation
		public bool Equals (Item x, Item y)
		{
			return x == y;
		}

		public int GetHashCode (Item obj)
		{
			return (int)obj;
		}
		#endregion
	}

	/// <summary>
	/// Holds one entry for each of the 18 RangedWeapon members of Item; any other item passed to
	/// GetWeaponHoldType logs an error and falls back to SingleHand.
	/// </summary>
	public static Dictionary<Item, WeaponHoldType> ItemToHoldType = new Dictionary<Item, WeaponHoldType>(ItemEqualityComparer.Default)
	{
		{ Item.Pistol, WeaponHoldType.SingleHand },
		{ Item.MP5, WeaponHoldType.BothHands },
		{ Item.StunGun, WeaponHoldType.SingleHand },
		{ Item.Bossburg120Shotgun, WeaponHoldType.BothHands },
		{ Item.Revolver, WeaponHoldType.SingleHand },
		{ Item.LoudPistol, WeaponHoldType.SingleHand },
		{ Item.PistolCrossbow, WeaponHoldType.BothHands },
		{ Item.SawnoffShotgun, WeaponHoldType.BothHands },
		{ Item.CombatRifle, WeaponHoldType.BothHands },
		{ Item.MachinePistol, WeaponHoldType.SingleHand },
		{ Item.AssaultRifle, WeaponHoldType.BothHands },
		{ Item.CombatShotgun, WeaponHoldType.BothHands },
		{ Item.AutoCrossbow, WeaponHoldType.BothHands },
		{ Item.SilentMachinePistol, WeaponHoldType.SingleHand },
		{ Item.SilentMP5, WeaponHoldType.BothHands },
		{ Item.ExplosiveCrossbow, WeaponHoldType.BothHands },
		{ Item.RemoteHackGun, WeaponHoldType.SingleHand },
		{ Item.Neuraliser, WeaponHoldType.SingleHand },
	};

	/// <summary>
	/// Unlock data keyed by item, filled by LoadTuneableUnlockItemData. It stays null until an
	/// ItemKing has run LoadTuneables, so the unlock getters that use it directly throw
	/// NullReferenceException before then.
	/// </summary>
	private static Dictionary<Item, ItemUnlockData> m_itemUnlockDataDictionary = null;
	/// <summary>
	/// Values read from each item's "Base/" tuneable section.
	/// </summary>
	private static Dictionary<Item, TuneableItemValues> m_baseTuneableItemValuesDictionary = null;
	/// <summary>
	/// Values read from each item's "Upgrade/" tuneable section, filled in step with the base
	/// dictionary.
	/// </summary>
	private static Dictionary<Item, TuneableItemValues> m_upgradeTuneableItemValuesDictionary = null;
	/// <summary>
	/// Pickup prompts built lazily by GetPickupPromptDetails, one per item, and never cleared.
	/// </summary>
	private static Dictionary<Item, HUDPromptDetails.ButtonPromptDetails> m_itemPickupPromptDetails = null;

	/// <summary>
	/// Boxed enum values indexed by (int)item, which the attribute getters pass to
	/// EnumHelpers.GetAttribute.
	/// </summary>
	public static EnumCacheContiguous<Item> ItemCache = new EnumCacheContiguous<Item>();
	/// <summary>
	/// Backing store for cachedItemEnum.
	/// </summary>
	private static Item[] m_cachedItemEnum = null;

	/// <summary>
	/// Walks every Item value and reads each attribute property, discarding the results; the loop
	/// exists only for the side effects of ItemCache.Get and EnumHelpers.GetAttribute, so that work
	/// happens here rather than at the first real lookup.
	/// </summary>
	public static void PrePopulateItemCache()
	{
		// The loop runs from 0 to the member count, which matches the numeric values only because
		// the enum has no gaps.
		int count = System.Enum.GetValues(typeof(Item)).Length;
		for (int i = 0; i < count; ++i)
		{
			Enum item = ItemCache.Get(i);
			string name = EnumHelpers.GetAttribute<ItemAttribute>(ref item).Name;
			LocalisationID locName = EnumHelpers.GetAttribute<ItemAttribute>(ref item).LocalisedName;
			locName = EnumHelpers.GetAttribute<ItemAttribute>(ref item).LocalisedPickupPrompt;
			locName = EnumHelpers.GetAttribute<ItemAttribute>(ref item).Description;
			ItemSubCategory itemSubCategory = EnumHelpers.GetAttribute<ItemAttribute>(ref item).SubCategory;
			ItemPlaystyle itemPlaystyle = EnumHelpers.GetAttribute<ItemAttribute>(ref item).Playstyle;
			float spawnProbability = EnumHelpers.GetAttribute<ItemAttribute>(ref item).SpawnProbability;
			PlayerScoreTracking.ScoreEvent scoreEvent = EnumHelpers.GetAttribute<ItemAttribute>(ref item).ScoreEvent;
			DamageDealer.DamageType damageType = EnumHelpers.GetAttribute<ItemAttribute>(ref item).DamageType;
			int menuOrder = EnumHelpers.GetAttribute<ItemAttribute>(ref item).MenuOrder;
		}
	}

	/// <summary>
	/// Per-item static data attached to each Item member. Sprites are loaded in the constructor, so
	/// they are fetched whenever the runtime builds an instance of this attribute.
	/// </summary>
	public class ItemAttribute : System.Attribute
	{
		/// <summary>
		/// One sprite per ItemSpriteType, indexed by that type's numeric value.
		/// </summary>
		private Sprite[] Sprites;

		/// <summary>
		/// Stores each argument and loads the Armoury and HUD sprites for spriteResource before the
		/// subcategory check that follows.
		/// </summary>
		public ItemAttribute(string name, string spriteResource,
							 ItemSubCategory itemSubCategory, ItemPlaystyle itemPlaystyle,
							 float spawnProbability,
							 PlayerScoreTracking.ScoreEvent scoreEvent, DamageDealer.DamageType damageType, int menuOrder,
							 LocalisationID locName, LocalisationID locPickupPrompt, LocalisationID desc)
		{
			Name = name;
			LocalisedName = locName;
			LocalisedPickupPrompt = locPickupPrompt;
			Description = desc;
			// LoadSprites runs here, so every constructed attribute triggers Resources.Load calls,
			// including for items with the "Missing" resource.
			Sprites = LoadSprites(spriteResource);
			SubCategory = itemSubCategory;
			Playstyle = itemPlaystyle;
			SpawnProbability = spawnProbability;
			ScoreEvent = scoreEvent;
			DamageType = damageType;
			MenuOrder = menuOrder;

			if (Sprites == null && SubCategory != ItemSubCategory.Item && SubCategory != ItemSubCategory.Loot && SubCategory != ItemSubCategory.Unused)
			{
				Debug.LogError("No sprites specified or found for item: " + Name);
			}
		}

		/// <summary>
		/// Used by the bare [Item()] markers: Name "Deprecated", every localisation id
		/// EMPTY_STRING, subcategory Unused, no spawn chance, no score and menu order -1.
		/// </summary>
		public ItemAttribute()
		{
			Name = "Deprecated";
			LocalisedName = LocalisationID.EMPTY_STRING;
			LocalisedPickupPrompt = LocalisationID.EMPTY_STRING;
			Description = LocalisationID.EMPTY_STRING;
			Sprites = LoadSprites("Missing");
			SubCategory = ItemSubCategory.Unused;
			Playstyle = ItemPlaystyle.None;
			SpawnProbability = 0.0f;
			ScoreEvent = PlayerScoreTracking.ScoreEvent.NoScore;
			DamageType = DamageDealer.DamageType.Normal;
			MenuOrder = -1;
		}

		public string Name
		{
			get; private set;
		}

		public LocalisationID LocalisedName
		{
			get; private set;
		}

		public LocalisationID LocalisedPickupPrompt
		{
			get; private set;
		}

		public LocalisationID Description
		{
			get; private set;
		}

		public ItemSubCategory SubCategory
		{
			get; private set;
		}

		public ItemPlaystyle Playstyle
		{
			get; private set;
		}

		public float SpawnProbability
		{
			get; private set;
		}

		public PlayerScoreTracking.ScoreEvent ScoreEvent
		{
			get; private set;
		}

		public DamageDealer.DamageType DamageType
		{
			get; private set;
		}

		public int MenuOrder
		{
			get; private set;
		}

		/// <summary>
		/// Returns the sprite for spriteType by its numeric value. Example: HUD is 1 and the array
		/// has two slots, so Sprites[1] is returned even if Resources.Load gave null for it; an
		/// error is logged only when the index is past the end of the array.
		/// </summary>
		public Sprite GetSprite(ItemSpriteType spriteType)
		{
			int index = (int)spriteType;
			if (Sprites != null && Sprites.Length > index)
			{
				return Sprites[index];
			}
			else
			{
				Debug.LogError("No sprite loaded found for item: " + Name + " and type " + spriteType);
				return null;
			}
		}

		/// <summary>
		/// Builds an array with one slot per ItemSpriteType and fills each slot from Resources; a
		/// null or empty resource name leaves every slot null without attempting a load.
		/// </summary>
		private Sprite[] LoadSprites(string spriteResource)
		{
			Array itemSpriteTypeValues = Enum.GetValues(typeof(ItemSpriteType));
			Sprite[] sprites = new Sprite[itemSpriteTypeValues.Length];

			foreach (ItemSpriteType item in itemSpriteTypeValues)
			{
				// Example: resource "MP5" loads "Items/MP5" for Armoury (empty postfix) and
				// "Items/MP5_HUD_On" for HUD. The postfix comes from ItemSpriteTypeCache, which is
				// used from inside this attribute's constructor.
				sprites[(int)item] = string.IsNullOrEmpty(spriteResource) ? null : Resources.Load<Sprite>("Items/" + spriteResource + ItemKing.GetSpriteResourcePostfix(item));
			}

			return sprites;
		}

		/// <summary>
		/// Counts Empty as gear alongside throwable and placed items, so an empty entry passes the
		/// same test as a real gear item.
		/// </summary>
		public bool IsGearItem()
		{
			return SubCategory == ItemSubCategory.Empty || SubCategory == ItemSubCategory.ThrowableItem || SubCategory == ItemSubCategory.PlacedItem;
		}

		/// <summary>
		/// Only ranged weapons report ammo; throwables and mines do not, even though the tuneables
		/// can hold ammo counts for them.
		/// </summary>
		public bool HasAmmo
		{
			get
			{
				return SubCategory == ItemSubCategory.RangedWeapon;
			}
		}
	}

	/// <summary>
	/// Each value indexes ItemAttribute.Sprites, and its attribute supplies the suffix added to the
	/// sprite resource name, so the order of members fixes the array layout.
	/// </summary>
	public enum ItemSpriteType
	{
		[ItemSpriteTypeAttribute("")]
		Armoury,
		[ItemSpriteTypeAttribute("_HUD_On")]
		HUD,
	}

	/// <summary>
	/// Boxed ItemSpriteType values indexed by numeric value, read by GetSpriteResourcePostfix.
	/// </summary>
	public static EnumCacheContiguous<ItemSpriteType> ItemSpriteTypeCache = new EnumCacheContiguous<ItemSpriteType>();

	/// <summary>
	/// Reads each sprite type's postfix once and discards it, so the cache and attribute lookups
	/// for all sprite types happen here.
	/// </summary>
	public static void PrePopulateItemSpriteTypeCache()
	{
		int count = System.Enum.GetValues(typeof(ItemSpriteType)).Length;
		for (int i = 0; i < count; ++i)
		{
			Enum item = ItemSpriteTypeCache.Get(i);
			string spriteResoursePostfix = EnumHelpers.GetAttribute<ItemSpriteTypeAttribute>(ref item).SpriteResourcePostfix;
		}
	}

	/// <summary>
	/// Supplies the suffix appended to an item's sprite resource name for one sprite type.
	/// </summary>
	public class ItemSpriteTypeAttribute : System.Attribute
	{
		public ItemSpriteTypeAttribute(string spriteResourcePostfix)
		{
			SpriteResourcePostfix = spriteResourcePostfix;
		}

		public string SpriteResourcePostfix
		{
			get; private set;
		}
	}

	/// <summary>
	/// Image resource name plus localised name and description for one upgrade category.
	/// </summary>
	public class UpgradeCategoryInfo : System.Attribute
	{
		public UpgradeCategoryInfo(string upgradeImage, LocalisationID upgradeName, LocalisationID upgradeDescription)
		{
			UpgradeImage = upgradeImage;
			UpgradeName = upgradeName;
			UpgradeDescription = upgradeDescription;
		}

		public string UpgradeImage
		{
			get; set;
		}

		public LocalisationID UpgradeName
		{
			get; set;
		}

		public LocalisationID UpgradeDescription
		{
			get; set;
		}
	}

	/// <summary>
	/// The tuneable files name these members in their UpgradeCategory fields, and Enum.Parse maps
	/// those strings back to members; empty marks a tier slot with no upgrade.
	/// </summary>
	public enum UpgradeCategory
	{
		[UpgradeCategoryInfo("", LocalisationID.EMPTY_STRING, LocalisationID.EMPTY_STRING)]
		empty,
		[UpgradeCategoryInfo("Upgrade_Ammo", LocalisationID.UPGRADENAME_AMMO, LocalisationID.UPGRADEDESCRIPTION_AMMO)]
		Ammo,
		[UpgradeCategoryInfo("Upgrade_Bullet_Spread", LocalisationID.UPGRADENAME_BULLETSPREAD, LocalisationID.UPGRADEDESCRIPTION_BULLETSPREAD)]
		BulletSpread,
		[UpgradeCategoryInfo("Upgrade_Damage", LocalisationID.UPGRADENAME_DAMAGE, LocalisationID.UPGRADEDESCRIPTION_DAMAGE)]
		Damage,
		[UpgradeCategoryInfo("Upgrade_Radius", LocalisationID.UPGRADENAME_RADIUS, LocalisationID.UPGRADEDESCRIPTION_RADIUS)]
		Radius,
		[UpgradeCategoryInfo("Upgrade_Range", LocalisationID.UPGRADENAME_RANGE, LocalisationID.UPGRADEDESCRIPTION_RANGE)]
		Range,
		[UpgradeCategoryInfo("Upgrade_Stability", LocalisationID.UPGRADENAME_STABILITY, LocalisationID.UPGRADEDESCRIPTION_STABILITY)]
		Stability,
		/// <summary>
		/// StunTime and RateOfFire use the same STATNAME id for both name and description, so both
		/// getters return that id for them.
		/// </summary>
		[UpgradeCategoryInfo("Upgrade_Stun_Time", LocalisationID.STATNAME_STUNTIME, LocalisationID.STATNAME_STUNTIME)]
		StunTime,
		[UpgradeCategoryInfo("Upgrade_Rate_Of_Fire", LocalisationID.STATNAME_RATEOFFIRE, LocalisationID.STATNAME_RATEOFFIRE)]
		RateOfFire
	}

	/// <summary>
	/// Boxed UpgradeCategory values indexed by numeric value.
	/// </summary>
	public static EnumCacheContiguous<UpgradeCategory> UpgradeCategoryCache = new EnumCacheContiguous<UpgradeCategory>();

	/// <summary>
	/// Reads each category's image, name and description once and discards them, so the cache and
	/// attribute lookups happen ahead of use.
	/// </summary>
	public static void PrePopulateUpgradeCategoryCache()
	{
		int count = System.Enum.GetValues(typeof(UpgradeCategory)).Length;
		for (int i = 0; i < count; ++i)
		{
			Enum item = UpgradeCategoryCache.Get(i);
			string imageName = EnumHelpers.GetAttribute<UpgradeCategoryInfo>(ref item).UpgradeImage;
			LocalisationID upgradeName = EnumHelpers.GetAttribute<UpgradeCategoryInfo>(ref item).UpgradeName;
			upgradeName = EnumHelpers.GetAttribute<UpgradeCategoryInfo>(ref item).UpgradeDescription;
		}
	}

	/// <summary>
	/// Returns the category's image resource name, or an empty string after logging if the lookup
	/// throws.
	/// </summary>
	public static string GetUpgradeImage(UpgradeCategory upgradeCategory)
	{
		string image = string.Empty;
		try
		{
			Enum cachedItem = UpgradeCategoryCache.Get((int)upgradeCategory);
			image = EnumHelpers.GetAttribute<UpgradeCategoryInfo>(ref cachedItem).UpgradeImage;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
		return image;
	}

	public static LocalisationID GetUpgradeName(UpgradeCategory upgradeCategory)
	{
		// The fallback returned after a failed lookup is the Ammo upgrade's name, not an empty id.
		LocalisationID name = LocalisationID.UPGRADENAME_AMMO;
		try
		{
			Enum cachedItem = UpgradeCategoryCache.Get((int)upgradeCategory);
			name = EnumHelpers.GetAttribute<UpgradeCategoryInfo>(ref cachedItem).UpgradeName;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
		return name;
	}

	public static LocalisationID GetUpgradeDescription(UpgradeCategory upgradeCategory)
	{
		// As in GetUpgradeName, the fallback after a failed lookup is the Ammo upgrade name id.
		LocalisationID desc = LocalisationID.UPGRADENAME_AMMO;
		try
		{
			Enum cachedItem = UpgradeCategoryCache.Get((int)upgradeCategory);
			desc = EnumHelpers.GetAttribute<UpgradeCategoryInfo>(ref cachedItem).UpgradeDescription;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
		}
		return desc;
	}

	/// <summary>
	/// Enum.GetValues allocates a new array on each call, so the array is created once and the same
	/// instance is returned every time.
	/// </summary>
	public static Item[] cachedItemEnum
	{
		get
		{
			if (m_cachedItemEnum == null)
			{
				m_cachedItemEnum = (Item[])Enum.GetValues(typeof(Item));
			}
			return m_cachedItemEnum;
		}
	}

	/// <summary>
	/// The debug give list, built on the first call to DebugMenuGiveItemsList and then returned
	/// unchanged.
	/// </summary>
	private static string[] m_sDebugMenuGiveItemsList = null;

	/// <summary>
	/// Orders items by menu order, then by identifier, then by numeric value, so two distinct items
	/// never compare equal and SortedList.Add never sees a duplicate key.
	/// </summary>
	public class MenuItemsListComparer : IComparer<Item>
	{
		#region IComparer implementation
		public int Compare(Item x, Item y)
		{
			// Example: Pistol and LoudPistol both have order 1, so the result is 0 and the
			// identifier comparison decides.
			int result = GetMenuOrder(x).CompareTo(GetMenuOrder(y));
			if (result == 0)
			{
				// If the debug menu ordering value is duplicated, order alphabetically
				int nameSort = x.ToString().CompareTo(y.ToString());
				// If the debug menu has 2 items with the same name ordering value is possible they are the same item.
				// Sort by enum order
				if (nameSort == 0)
				{
					// Enum.GetHashCode yields the underlying value, so this falls back to numeric
					// order.
					return x.GetHashCode().CompareTo(y.GetHashCode());
				}
				else
				{
					return nameSort;
				}
			}
			return result;
		}
		#endregion
	}

	// For the debug menu enumerate items returns a list ordered by the
	// value of the menuOrder value in the ItemAttribute.
	public static string[] DebugMenuGiveItemsList()
	{
		// Built only once; a later change to tuneables or attributes does not rebuild it.
		if (m_sDebugMenuGiveItemsList == null)
		{
			// SortedList keeps the keys sorted by the comparer as they are added, so Values comes
			// out in menu order.
			SortedList<Item, string> debugItemList = new SortedList<Item, string>(new MenuItemsListComparer());
			foreach (Item item in cachedItemEnum)
			{
				int debugMenuOrderValue = GetMenuOrder(item);
				// Items with menu order -1 and deprecated Unused items are left out.
				if (debugMenuOrderValue != -1 && ItemKing.GetItemSubCategory(item) != ItemSubCategory.Unused)
				{
					debugItemList.Add(item, item.ToString());
				}
			}
			// The strings are the enum identifiers, not ItemAttribute.Name, e.g. "ProxMine" rather
			// than "ProximityMine".
			m_sDebugMenuGiveItemsList = debugItemList.Values.ToArray();
		}
		return m_sDebugMenuGiveItemsList;
	}

	/// <summary>
	/// Lazily filters every Item by exact subcategory; the scan runs again each time the result is
	/// enumerated.
	/// </summary>
	public static IEnumerable<Item> AllItems(ItemSubCategory subCat)
	{
		foreach (Item item in cachedItemEnum)
		{
			if (GetItemSubCategory(item) == subCat)
			{
				yield return item;
			}
		}
	}

	/// <summary>
	/// Filters by category, derived from each item's subcategory, so asking for Empty yields Empty,
	/// the deprecated items and anything AIOnly.
	/// </summary>
	public static IEnumerable<Item> AllItems(ItemCategory cat)
	{
		foreach (Item item in cachedItemEnum)
		{
			if (GetItemCategory(item) == cat)
			{
				yield return item;
			}
		}
	}

	/// <summary>
	/// Filters by inventory slot; asking for Weapon yields exactly the RangedWeapon items.
	/// </summary>
	public static IEnumerable<Item> AllItems(ItemInventorySlotType type)
	{
		foreach (Item item in cachedItemEnum)
		{
			if (GetItemInventorySlotType(item) == type)
			{
				yield return item;
			}
		}
	}

	/// <summary>
	/// True for any item that is not Empty, GenericCarryable, MVT or a deprecated Unused entry;
	/// this gates prefab loading.
	/// </summary>
	public static bool IsValidItem(Item item)
	{
		return
			item != Item.Empty &&
			item != Item.GenericCarryable &&
			item != Item.MVT &&
			GetItemSubCategory(item) != ItemSubCategory.Unused;
	}

	/// <summary>
	/// Prefab per valid item, filled by PreLoadPrefabs; GetItemPrefab indexes it directly.
	/// </summary>
	private static Dictionary<Item, Object> m_slotItemPrefabs = null;

	/// <summary>
	/// Runs once; later calls do nothing because the dictionary already exists.
	/// </summary>
	public static void PreLoadPrefabs()
	{
		if (m_slotItemPrefabs == null)
		{
			m_slotItemPrefabs = new Dictionary<Item, Object>(ItemEqualityComparer.Default);
			foreach (Item item in cachedItemEnum)
			{
				string itemName = GetName(item);
				// Only valid items with a non-empty name get an entry, so GetItemPrefab throws
				// KeyNotFoundException for the rest.
				if (!string.IsNullOrEmpty(itemName) && IsValidItem(item))
				{
					// Search order is Prefabs/Items, then Prefabs/Collectables, then its LVT and
					// MVT subfolders; the first non-null load wins. Example: LootBag tries
					// "Prefabs/Items/LootBag" first.
					m_slotItemPrefabs[item] = Resources.Load("Prefabs/Items/" + itemName);

					if (m_slotItemPrefabs[item] == null)
					{
						m_slotItemPrefabs[item] = Resources.Load("Prefabs/Collectables/" + itemName);
					}
					if (m_slotItemPrefabs[item] == null)
					{
						m_slotItemPrefabs[item] = Resources.Load("Prefabs/Collectables/LVT/" + itemName);
					}
					if (m_slotItemPrefabs[item] == null)
					{
						m_slotItemPrefabs[item] = Resources.Load("Prefabs/Collectables/MVT/" + itemName);
					}

					// When all four paths fail, the entry stays null and only a warning is logged,
					// so GetItemPrefab returns null for that item instead of throwing.
					if (m_slotItemPrefabs[item] == null)
					{
						Debug.LogWarning("Failed to load prefab for " + itemName);
					}
				}
			}
		}
	}

	/// <summary>
	/// Requires PreLoadPrefabs to have run; before that the dictionary is null and this throws
	/// NullReferenceException.
	/// </summary>
	public static Object GetItemPrefab(Item item)
	{
		return m_slotItemPrefabs[item];
	}

	/// <summary>
	/// Loads tuneables only if no earlier ItemKing has already done so, since the dictionaries are
	/// static.
	/// </summary>
	private void Start()
	{
		if (m_itemUnlockDataDictionary == null)
		{
			LoadTuneables();
		}
	}

	/// <summary>
	/// Creates the three dictionaries the first time, then loads unlock data and item values into
	/// them; on later calls the existing dictionaries are reused and each loader clears them before
	/// refilling.
	/// </summary>
	private void LoadTuneables()
	{
		if (m_itemUnlockDataDictionary == null)
		{
			m_itemUnlockDataDictionary = new Dictionary<Item, ItemUnlockData>(ItemEqualityComparer.Default);
			m_baseTuneableItemValuesDictionary = new Dictionary<Item, TuneableItemValues>(ItemEqualityComparer.Default);
			m_upgradeTuneableItemValuesDictionary = new Dictionary<Item, TuneableItemValues>(ItemEqualityComparer.Default);
		}

		LoadTuneableUnlockItemData();
		LoadTuneableItemValues();
	}

	/// <summary>
	/// Subscribes so that each tuneables reload raised by LevelData refreshes the item data;
	/// OnDisable removes the handler again.
	/// </summary>
	public void OnEnable()
	{
		LevelData.OnTuneablesLoaded += LevelData_OnTuneablesLoaded;
	}

	public void OnDisable()
	{
		LevelData.OnTuneablesLoaded -= LevelData_OnTuneablesLoaded;
	}

	/// <summary>
	/// Reloads from both tuneable files on every LevelData load event.
	/// </summary>
	void LevelData_OnTuneablesLoaded(LevelData levelData)
	{
		LoadTuneables();
	}

	/// <summary>
	/// Needs the tuneables to be loaded and the item to have a base entry; otherwise the indexer
	/// throws.
	/// </summary>
	public static TuneableItemValues GetTuneableItemValuesForItem(Item item, bool upgradedTuneables)
	{
		TuneableItemValues tuneableItemValues = m_baseTuneableItemValuesDictionary[item];

		// Will return false if input non-guns
		if (upgradedTuneables && !m_upgradeTuneableItemValuesDictionary.TryGetValue(item, out tuneableItemValues))
		{
			// TryGetValue writes null to its out argument when the key is missing, so the base
			// values have to be reassigned here.
			tuneableItemValues = m_baseTuneableItemValuesDictionary[item];
		}

		return tuneableItemValues;
	}

	/// <summary>
	/// Builds one ItemUnlockData for each item whose Name is a top-level key in the "ItemUnlocking"
	/// file, with a player tier requirement, a prerequisite item and three upgrade tiers; items
	/// absent from the file get no entry and use the getters' defaults.
	/// </summary>
	private void LoadTuneableUnlockItemData()
	{
		// Number of upgrade tiers read per item: indices 0, 1 and 2.
		int iERROR_UpgradeTierNum = 3;

		Assets.Scripts.TuneableData.TuneableReader tuneableReader = new Assets.Scripts.TuneableData.TuneableReader(null);
		Dictionary<string, object> itemUnlockTunableDictionary = tuneableReader.ReadFile("ItemUnlocking");

		// A null file leaves the previous unlock data in place.
		if (itemUnlockTunableDictionary != null)
		{
			// Clearing first keeps Add below from throwing on a duplicate key when the data is
			// reloaded.
			m_itemUnlockDataDictionary.Clear();

			foreach (Item item in Enum.GetValues(typeof(Item)))
			{
				string itemName = ItemKing.GetName(item);

				if (itemUnlockTunableDictionary.ContainsKey(itemName))
				{
					string tierRequirementStr = "Tier0";
					// Keys are paths under the item's name, e.g. "Pistol/PlayerTierRequirement".
					TunableHelpers.TryGetValue(itemUnlockTunableDictionary, itemName + "/PlayerTierRequirement", out tierRequirementStr);
					string requiredItemStr = "Empty";
					TunableHelpers.TryGetValue(itemUnlockTunableDictionary, itemName + "/RequiredUnlockedItem", out requiredItemStr);

					ItemUnlockData.UpgradeTierData[] upgradeTiers = new ItemUnlockData.UpgradeTierData[iERROR_UpgradeTierNum];
					for (int i = 0; i < iERROR_UpgradeTierNum; i++)
					{
						int creditsRequired = 0;
						// Per-tier keys look like "Pistol/UnlockTier0/CreditsRequired".
						TunableHelpers.TryGetValue(itemUnlockTunableDictionary, itemName + "/UnlockTier" + i + "/CreditsRequired", out creditsRequired);

						int spawnAmount = 0;
						TunableHelpers.TryGetValue(itemUnlockTunableDictionary, itemName + "/UnlockTier" + i + "/SpawnAmount", out spawnAmount);

						string upgradeTypeStr = string.Empty;
						TunableHelpers.TryGetValue(itemUnlockTunableDictionary, itemName + "/UnlockTier" + i + "/UpgradeCategory", out upgradeTypeStr);
						UpgradeCategory upgradeCategory0 = UpgradeCategory.empty;
						if (upgradeTypeStr != null)
						{
							// Enum.Parse throws for a string that names no UpgradeCategory member,
							// and this loop does not catch it, so such a value stops the rest of
							// the load.
							upgradeCategory0 = (UpgradeCategory)System.Enum.Parse(typeof(UpgradeCategory), upgradeTypeStr);
						}

						// Legacy save support
						upgradeTypeStr = string.Empty;
						TunableHelpers.TryGetValue(itemUnlockTunableDictionary, itemName + "/UnlockTier" + i + "/UpgradeCategory1", out upgradeTypeStr);
						UpgradeCategory upgradeCategory1 = UpgradeCategory.empty;
						if (upgradeTypeStr != null)
						{
							upgradeCategory1 = (UpgradeCategory)System.Enum.Parse(typeof(UpgradeCategory), upgradeTypeStr);
						}

						// Legacy save support
						upgradeTypeStr = string.Empty;
						TunableHelpers.TryGetValue(itemUnlockTunableDictionary, itemName + "/UnlockTier" + i + "/UpgradeCategory2", out upgradeTypeStr);
						UpgradeCategory upgradeCategory2 = UpgradeCategory.empty;
						if (upgradeTypeStr != null)
						{
							upgradeCategory2 = (UpgradeCategory)System.Enum.Parse(typeof(UpgradeCategory), upgradeTypeStr);
						}

						// Each tier gets its credits, spawn amount and up to three upgrade
						// categories, with empty in any slot whose field was absent.
						ItemUnlockData.UpgradeTierData upgradeTierData = new ItemUnlockData.UpgradeTierData(creditsRequired, spawnAmount, upgradeCategory0, upgradeCategory1, upgradeCategory2, true);
						upgradeTiers[i] = upgradeTierData;
					}

					PlayerScoreTracking.Tier tierRequirement = PlayerScoreTracking.Tier.Tier0;
					try
					{
						// A tier name that does not match a PlayerScoreTracking.Tier member is
						// logged and the item keeps Tier0.
						tierRequirement = (PlayerScoreTracking.Tier)System.Enum.Parse(typeof(PlayerScoreTracking.Tier), tierRequirementStr);
					}
					catch
					{
						Debug.LogError("Trying to set non existent PlayerTierRequirement '" + tierRequirementStr + "' on item " + itemName + ". PlayerTierRequirement must match a PlayerScoreTracking.Tier enum value exactly");
					}

					Item tierRequiredItem = Item.Empty;
					try
					{
						// A name that does not match an Item member is logged and the prerequisite
						// stays Empty.
						tierRequiredItem = (Item)System.Enum.Parse(typeof(Item), requiredItemStr);
					}
					catch
					{
						Debug.LogError("Trying to set non existent RequiredItem '" + requiredItemStr + "' on item " + itemName + ". RequiredItem must match a ItemKing. Item name value exactly");
					}

					ItemUnlockData itemUnlockData = new ItemUnlockData(tierRequirement, tierRequiredItem, upgradeTiers);

					m_itemUnlockDataDictionary.Add(item, itemUnlockData);
				}
			}
		}
	}

	/// <summary>
	/// For each item whose Name is a key in the "Items" file, stores one TuneableItemValues read
	/// from "Name/Base/" and one from "Name/Upgrade/"; a null file leaves the existing values
	/// untouched.
	/// </summary>
	private void LoadTuneableItemValues()
	{
		Assets.Scripts.TuneableData.TuneableReader tuneableReader = new Assets.Scripts.TuneableData.TuneableReader(null);
		Dictionary<string, object> itemTunableDictionary = tuneableReader.ReadFile("Items");

		if (itemTunableDictionary != null)
		{
			// Both dictionaries are cleared together so that a reload cannot hit a duplicate key
			// in Add.
			m_baseTuneableItemValuesDictionary.Clear();
			m_upgradeTuneableItemValuesDictionary.Clear();

			foreach (Item item in Enum.GetValues(typeof(Item)))
			{
				string itemName = ItemKing.GetName(item);

				if (itemTunableDictionary.ContainsKey(itemName))
				{
					TuneableItemValues tuneableItemValue;
					PopulateTuneableItemValues(itemTunableDictionary, itemName + "/Base/", out tuneableItemValue);
					m_baseTuneableItemValuesDictionary.Add(item, tuneableItemValue);

					TuneableItemValues tuneableUpgradedItemValue;
					PopulateTuneableItemValues(itemTunableDictionary, itemName + "/Upgrade/", out tuneableUpgradedItemValue);
					m_upgradeTuneableItemValuesDictionary.Add(item, tuneableUpgradedItemValue);
				}
			}
		}
	}

	/// <summary>
	/// Starts from a fresh TuneableItemValues and overwrites only the fields whose key exists under
	/// the prefix; absent keys keep the fields' default values. Example: prefix "Pistol/Base/"
	/// reads "Pistol/Base/AmmoCount".
	/// </summary>
	private void PopulateTuneableItemValues(Dictionary<string, object> tuneable, string key, out TuneableItemValues tuneableItemValues)
	{
		tuneableItemValues = new TuneableItemValues();

		int iValue;
		if (TunableHelpers.TryGetValue(tuneable, key + "AmmoCount", out iValue))
		{
			tuneableItemValues.m_ammoCount = iValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "AmmoCap", out iValue))
		{
			tuneableItemValues.m_ammoCap = iValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "BulletPool", out iValue))
		{
			tuneableItemValues.m_bulletPool = iValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "BulletPoolCap", out iValue))
		{
			tuneableItemValues.m_bulletPoolCap = iValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "StackMaxLimit", out iValue))
		{
			tuneableItemValues.m_stackMaxLimit = iValue;
		}
		else
		{
			iValue = 1;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "AmmoCrateBullets", out iValue))
		{
			tuneableItemValues.m_ammoCrateBullets = iValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "AmmoCrateBulletPool", out iValue))
		{
			tuneableItemValues.m_ammoCrateBulletPool = iValue;
		}

		float fValue;
		if (TunableHelpers.TryGetValue(tuneable, key + "MaxRange", out fValue))
		{
			tuneableItemValues.m_maxRange = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "Range", out fValue))
		{
			tuneableItemValues.m_range = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "FalloffRange", out fValue))
		{
			tuneableItemValues.m_falloffRange = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "MinFalloffDamage", out fValue))
		{
			tuneableItemValues.m_minFalloffDamage = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "FireRate", out fValue))
		{
			tuneableItemValues.m_fireRate = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "DamageSpreadDegree", out fValue))
		{
			tuneableItemValues.m_damageSpreadDegree = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "ExplosiveRadius", out fValue))
		{
			tuneableItemValues.m_explosiveRadius = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "AIDamage", out fValue))
		{
			tuneableItemValues.m_aiDamage = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "PlayerDamage", out fValue))
		{
			tuneableItemValues.m_playerDamage = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "AIStunTime", out fValue))
		{
			tuneableItemValues.m_aiStunTime = fValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "PlayerStunTime", out fValue))
		{
			tuneableItemValues.m_playerStunTime = fValue;
		}

		string sValue;
		if (TunableHelpers.TryGetValue(tuneable, key + "DistractionSound", out sValue))
		{
			tuneableItemValues.m_distractionSound = sValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "ExplosiveBulletPrefab", out sValue))
		{
			tuneableItemValues.m_explosiveBulletPrefab = sValue;
		}

		if (TunableHelpers.TryGetValue(tuneable, key + "AmmoCrateAmount", out iValue))
		{
			tuneableItemValues.m_ammoCrateAmout = iValue;
		}

		// The spread data reads from the same prefix, while the UI stats are read from a nested
		// "UIStats/" section, e.g. "Pistol/Base/UIStats/".
		tuneableItemValues.m_itemSpreadData = new ItemSpreadData(tuneable, key);
		tuneableItemValues.m_itemUIStatsData = new ItemUIStatsData(tuneable, key + "UIStats/");
	}

	/// <summary>
	/// Returns the attribute's Name, the key used by the tuneable files and prefab paths; if the
	/// lookup throws, it logs and returns an empty string.
	/// </summary>
	public static string GetName(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).Name;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return string.Empty;
		}
	}

	/// <summary>
	/// Falls back to EMPTY_STRING after logging when the attribute lookup throws.
	/// </summary>
	public static LocalisationID GetLocalisedName(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).LocalisedName;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return LocalisationID.EMPTY_STRING;
		}
	}

	/// <summary>
	/// Falls back to EMPTY_STRING after logging; GetPickupPromptDetails treats that value as having
	/// no custom prompt.
	/// </summary>
	public static LocalisationID GetLocalisedPickupPrompt(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).LocalisedPickupPrompt;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return LocalisationID.EMPTY_STRING;
		}
	}

	/// <summary>
	/// Falls back to EMPTY_STRING after logging if the lookup throws.
	/// </summary>
	public static LocalisationID GetDescription(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).Description;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return LocalisationID.EMPTY_STRING;
		}
	}

	/// <summary>
	/// Used while loading sprites; a failed lookup is logged and gives an empty postfix, so the
	/// Armoury and HUD paths would then match.
	/// </summary>
	public static string GetSpriteResourcePostfix(ItemSpriteType itemSpriteType)
	{
		try
		{
			Enum cachedItem = ItemSpriteTypeCache.Get((int)itemSpriteType);
			return EnumHelpers.GetAttribute<ItemSpriteTypeAttribute>(ref cachedItem).SpriteResourcePostfix;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return string.Empty;
		}
	}

	/// <summary>
	/// Delegates to ItemAttribute.GetSprite; null comes back both from a failed lookup and from an
	/// empty sprite slot.
	/// </summary>
	public static Sprite GetSprite(Item item, ItemSpriteType spriteType)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).GetSprite(spriteType);
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return null;
		}
	}

	/// <summary>
	/// A failed lookup is logged and reported as Empty, which the tables map to category Empty and
	/// slot None.
	/// </summary>
	public static ItemSubCategory GetItemSubCategory(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).SubCategory;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return ItemSubCategory.Empty;
		}
	}

	public static ItemPlaystyle GetItemPlaystyle(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).Playstyle;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return ItemPlaystyle.None;
		}
	}

	/// <summary>
	/// The indexer cannot miss for a declared subcategory, because the table holds every member.
	/// </summary>
	public static ItemCategory GetItemCategory(Item item)
	{
		return ItemSubCategoryToItemCategory[GetItemSubCategory(item)];
	}

	public static ItemInventorySlotType GetItemInventorySlotType(Item item)
	{
		return ItemSubCategoryToItemInventorySlotType[GetItemSubCategory(item)];
	}

	/// <summary>
	/// Errors are logged for anything that is not a ranged weapon, and SingleHand is returned as
	/// the fallback.
	/// </summary>
	public static WeaponHoldType GetWeaponHoldType(Item item)
	{
		WeaponHoldType holdType;
		if (ItemToHoldType.TryGetValue(item, out holdType))
		{
			return holdType;
		}

		Debug.LogError("ItemKing asked for a WeaponHoldType but doesn't have one for " + item);
		return WeaponHoldType.SingleHand;
	}

	/// <summary>
	/// Returns the attribute value unchanged, 0 after a failed lookup.
	/// </summary>
	public static float GetItemSpawnProbability(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).SpawnProbability;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return 0.0f;
		}
	}

	public static PlayerScoreTracking.ScoreEvent GetItemScoreEvent(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).ScoreEvent;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return PlayerScoreTracking.ScoreEvent.NoScore;
		}
	}

	public static DamageDealer.DamageType GetDamageType(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).DamageType;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return DamageDealer.DamageType.Normal;
		}
	}

	/// <summary>
	/// Logs an error and returns null for an item that had no entry in the unlock file; callers
	/// must handle null.
	/// </summary>
	public static ItemUnlockData GetUnlockDataForItem(Item item)
	{
		ItemUnlockData itemUnlockData;
		if (m_itemUnlockDataDictionary.TryGetValue(item, out itemUnlockData))
		{
			return itemUnlockData;
		}
		else
		{
			Debug.LogErrorFormat("Error: Trying to get ItemUnlockData that does not exist for item {0}", item);
			return null;
		}
	}

	/// <summary>
	/// Items without unlock data count as available from Tier0.
	/// </summary>
	public static PlayerScoreTracking.Tier GetUnlockTier(Item item)
	{
		PlayerScoreTracking.Tier tier;
		ItemUnlockData itemUnlockData;
		if (m_itemUnlockDataDictionary.TryGetValue(item, out itemUnlockData))
		{
			tier = itemUnlockData.UnlockTier;
		}
		else
		{
			tier = PlayerScoreTracking.Tier.Tier0;
		}

		return tier;
	}

	/// <summary>
	/// tier indexes the upgrade tiers read at load, 0 to 2.
	/// </summary>
	public static int GetCreditsRequired(Item item, int tier = 0)
	{
		int cost;
		ItemUnlockData itemUnlockData;
		if (m_itemUnlockDataDictionary.TryGetValue(item, out itemUnlockData))
		{
			cost = itemUnlockData.GetUpgradeTierDataForTier(tier).GetCreditsRequired();
		}
		else
		{
			cost = 0; // Free item
		}

		return cost;
	}

	/// <summary>
	/// Items without unlock data can never be upgraded.
	/// </summary>
	public static bool CanBeUpgradedToTier(Item item, int tier)
	{
		ItemUnlockData itemUnlockData;
		if (m_itemUnlockDataDictionary.TryGetValue(item, out itemUnlockData))
		{
			return itemUnlockData.CanBeUpgradedToTier(tier);
		}
		return false;
	}

	/// <summary>
	/// Empty means there is no prerequisite item, either by configuration or because the item has
	/// no unlock data.
	/// </summary>
	public static Item GetRequiredUnlockedItem(Item item)
	{
		Item tierRequiredItem;
		ItemUnlockData itemUnlockData;
		if (m_itemUnlockDataDictionary.TryGetValue(item, out itemUnlockData))
		{
			tierRequiredItem = itemUnlockData.RequiredUnlockedItem;
		}
		else
		{
			tierRequiredItem = Item.Empty;
		}

		return tierRequiredItem;
	}

	/// <summary>
	/// True when some other item names baseItem as its prerequisite. Since items without unlock
	/// data report Empty, asking about Empty is true whenever any other item lacks an entry.
	/// </summary>
	public static bool IsBaseForUpgradesItem(Item baseItem)
	{
		foreach (Item item in cachedItemEnum)
		{
			if (item != baseItem)
			{
				if (ItemKing.GetRequiredUnlockedItem(item) == baseItem)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Items without unlock data spawn one unit at any tier.
	/// </summary>
	public static int GetSpawnAmount(Item item, int tier)
	{
		int spawnAmount;
		ItemUnlockData itemUnlockData;
		if (m_itemUnlockDataDictionary.TryGetValue(item, out itemUnlockData))
		{
			spawnAmount = itemUnlockData.GetUpgradeTierDataForTier(tier).GetSpawnAmount();
		}
		else
		{
			spawnAmount = 1; // Default starting spawn value
		}

		return spawnAmount;
	}

	/// <summary>
	/// Unlike the unlock getters, this checks for a missing dictionary and returns null both before
	/// loading and for items absent from the file.
	/// </summary>
	public static TuneableItemValues GetBaseTuneableItemValues(Item item)
	{
		TuneableItemValues tuneableValues = null;
		if (m_baseTuneableItemValuesDictionary != null)
		{
			m_baseTuneableItemValuesDictionary.TryGetValue(item, out tuneableValues);
		}

		return tuneableValues;
	}

	/// <summary>
	/// Same null handling as the base getter, applied to the upgrade values.
	/// </summary>
	public static TuneableItemValues GetUpgradeTuneableItemValues(Item item)
	{
		TuneableItemValues tuneableValues = null;
		if (m_upgradeTuneableItemValuesDictionary != null)
		{
			m_upgradeTuneableItemValuesDictionary.TryGetValue(item, out tuneableValues);
		}

		return tuneableValues;
	}

	/// <summary>
	/// Gives -1 after a failed lookup, the same value that hides an item from the debug list.
	/// </summary>
	public static int GetMenuOrder(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).MenuOrder;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return -1;
		}
	}

	/// <summary>
	/// False after a failed lookup, matching the non-ranged case.
	/// </summary>
	public static bool HasAmmo(Item item)
	{
		try
		{
			Enum cachedItem = ItemCache.Get((int)item);
			return EnumHelpers.GetAttribute<ItemAttribute>(ref cachedItem).HasAmmo;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			return false;
		}
	}

	/// <summary>
	/// Returns the cached prompt for the item if one exists; otherwise builds it from the global
	/// pickup prompt and caches it.
	/// </summary>
	public static HUDPromptDetails.ButtonPromptDetails GetPickupPromptDetails(Item item)
	{
		HUDPromptDetails.ButtonPromptDetails promptDetails = null;
		// On the first call the new dictionary is empty, so the lookup in the else branch is
		// skipped and the prompt is built.
		if (m_itemPickupPromptDetails == null)
		{
			m_itemPickupPromptDetails = new Dictionary<Item, HUDPromptDetails.ButtonPromptDetails>(ItemEqualityComparer.Default);
		}
		else if (m_itemPickupPromptDetails.TryGetValue(item, out promptDetails))
		{
			return promptDetails;
		}

		promptDetails = UserManager.Instance.HUDGlobal.HUDPromptDetails.GetButtonPromptDetails(PlayerControls.ActionMapEntry.Pickup, PlayerControls.ActionType.Pressed);
		LocalisationID locPickupPrompt = GetLocalisedPickupPrompt(item);
		// Both EMPTY_STRING and ITEMPICKUP_EMPTY mean no custom text, so the shared prompt object
		// is cached and returned as it is.
		if (locPickupPrompt != LocalisationID.EMPTY_STRING && locPickupPrompt != LocalisationID.ITEMPICKUP_EMPTY)
		{
			// A new ButtonPromptDetails is built from the shared one before its text is set, so
			// the text change is made on the new object rather than on the one
			// GetButtonPromptDetails returned.
			promptDetails = new HUDPromptDetails.ButtonPromptDetails(promptDetails);
			promptDetails.m_promptText = locPickupPrompt;
		}

		// Add cannot collide here, because a cached item returns before this point.
		m_itemPickupPromptDetails.Add(item, promptDetails);
		return promptDetails;
	}

	/// <summary>
	/// Chooses a sound event name from the item's category; Empty-category items get null.
	/// </summary>
	public static string GetItemPickupSound(Item item)
	{
		ItemCategory cat = GetItemCategory(item);

		switch (cat)
		{
			case ItemCategory.Weapon:
				// Every ranged weapon has a hold type, so this branch does not reach the error
				// path.
				WeaponHoldType holdType = GetWeaponHoldType(item);
				if (holdType == WeaponHoldType.SingleHand)
				{
					return "UI_OnehandedPickup";
				}
				else
				{
					// Shotguns are recognised by value, so a new shotgun must be added here to get
					// the shotgun sound.
					if (item == Item.Bossburg120Shotgun || item == Item.SawnoffShotgun || item == Item.CombatShotgun)
					{
						return "UI_ShotgunPickup";
					}
					return "UI_TwoHandedPickup";
				}

            case ItemCategory.Item:
	            // Throwables, placed gear and plain carryables share the gear sound, except the
	            // throwing knife.
	            if (item == Item.ThrowingKnife)
	            {
		            return "UI_ThrowingKnifePickup";
	            }
	            return "UI_GearPickup";

            case ItemCategory.Loot:

	            // Example: LootBag gets the gear sound, while Money or any Cash* entry gets the
	            // collect sound.
	            if (item == Item.LootBag || item == Item.Artifact || item == Item.GenericCarryable)
	            {
		            return "UI_GearPickup";
	            }
	            return "UI_CollectItem";

            default:
				return null;
		}
	}
}
