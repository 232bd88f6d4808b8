/*
 * Loot bag that adjusts score while players handle it. A player's pickup adds the item's score
 * event, a drop removes it, and stashing adds it again and tells every LootBagObjective about the
 * last holder. Carrying the bag out of the level also notifies the objectives. LootBagInit caches
 * the score tracker and objectives on first call and runs at the start of each override, so they
 * work in whatever order they run.
 */
using UnityEngine;
using System.Collections.Generic;

public class LootBag : Carryable
{
  private PlayerScoreTracking scoreTracking = null;
  private LootBagObjective[] m_lootBagObjectives;

  protected override void Start()
  {
    base.Start();
    // Registered in loot_List until OnDestroy.
    loot_List.Add(this);

    LootBagInit ();
  }

  private void LootBagInit()
  {
    if(scoreTracking == null) {
      scoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
      // Objectives are found once, at first init, so any created later are not included.
      m_lootBagObjectives = GameObject.FindObjectsOfType<LootBagObjective>();
    }
  }

  protected override void OnDestroy()
  {
    loot_List.Remove(this);
    base.OnDestroy();
  }

  public override void Pickup()
  {
    base.Pickup();

    LootBagInit ();

    if (m_ownerIsPlayer)
    {
      scoreTracking.AddScore(ItemKing.GetItemScoreEvent(m_itemType), m_playerViewID);
    }
  }

  public override void Use()
  {
    LootBagInit ();
    if( m_playerStats != null )
      m_playerStats.ItemUsed( m_itemType );
    base.Use();

  }

  public override void Drop (bool destroyOnDrop )
  {
    LootBagInit ();
    if (m_ownerIsPlayer)
    {
      // Removes the score that Pickup added.
      scoreTracking.RemoveScore(ItemKing.GetItemScoreEvent(m_itemType), m_playerViewID);
    }
    base.Drop (destroyOnDrop);
  }

  public override void Stashed()
  {
    base.Stashed();

    LootBagInit ();

    // A last holder is needed to find the player to notify.
    if (m_lastPlayerToHold != null && m_ownerIsPlayer)
    {
      scoreTracking.AddScore(ItemKing.GetItemScoreEvent(m_itemType), m_playerViewID);
      UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, m_lastPlayerToHold);
      foreach( LootBagObjective objective in m_lootBagObjectives )
      {
        objective.OnLootBagStashed( player );
      }
    }
  }

  public override void CarriedOutOfLevel()
  {
    base.CarriedOutOfLevel();

    LootBagInit ();

    if(m_ownerIsPlayer)
    {
      UserManager.Player player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, m_lastPlayerToHold);
      foreach( LootBagObjective objective in m_lootBagObjectives )
      {
        objective.OnLootBagStashed( player );
      }
    }
  }
}
