/*
 * Serialized NPC spawn settings. Both inventory slots carry a Popup attribute naming ItemKing.Item
 * and IsGearItem. NPCSpawn copies the slots into starting inventory indices 2 and 3, and moves
 * ExtraPickupItems out, then empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class NPCOptions
{
	[Popup(typeof(ItemKing.Item), typeof(ItemKing.ItemAttribute), "IsGearItem", false, false)]
	public ItemKing.Item InventorySlot1;

	[Popup(typeof(ItemKing.Item), typeof(ItemKing.ItemAttribute), "IsGearItem", false, false)]
	public ItemKing.Item InventorySlot2;

	public Waypoint m_wayPoint;

	public AINPC.NPCType npcType;

	public AINPC.NPCVOType npcVOType;

	private List<Item> m_extraPickupItems = new List<Item>();

	public List<Item> ExtraPickupItems
	{
		get
		{
			return m_extraPickupItems;
		}
	}
}
