/*
 * Trigger target on a dropped bag. Awake makes the Pickup input activate it instead of Interact.
 * Activation by a player moves every stored item into that player's inventory, then deactivates
 * the bag on all clients, or locally when offline.
 */
using UnityEngine;

public class InventoryDropsBagTriggerTarget : TriggerTarget
{
  public InventoryDropsBag m_inventoryDropsBag;
  public TriggerCollider m_triggerCollider;

  protected override void Awake()
  {
    base.Awake();
    if( m_triggerCollider != null )
    {
      // The input swap happens in Awake, so the bag answers Pickup rather than Interact.
      m_triggerCollider.RemoveInteractInput( PlayerControls.ActionMapEntry.Interact );
      m_triggerCollider.AddInteractInput( PlayerControls.ActionMapEntry.Pickup );
    }
    else
    {
      Debug.LogError( "Error: InvetoryDropsBagTriggerTarget missing reference to triggerCollider [CLICK ME]", this.gameObject );
    }
  }

  public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
  {
    base.Activate(activator, reason, conditionMet);
    
    UserManager.Player player = activator.m_player;
    
    if (player != null)
    {
      PlayerInventory playerInventory = player.Inventory;
      if (playerInventory != null)
      {
        foreach (Item item in m_inventoryDropsBag.StoredItems)
        {
          playerInventory.PickupItem(item);
        }
      }

      // Runs for any player, whether or not an inventory was found.
      DisableBagRPC();
    }
  }

  public void DisableBagRPC()
  {
    if( NetManager.NetOfflineMode )
    {
      // Offline mode calls the handler directly instead of sending an RPC.
      RPC_DisableBag();
    }
    else
    {
      m_netView.RPC( "RPC_DisableBag", NetTargets.All );
    }
  }

  [PunRPC]
  public void RPC_DisableBag()
  {
    m_inventoryDropsBag.gameObject.SetActive( false );

  }

  public override void OnStayTriggerNonEmpty() {    
  }
  
  public override bool SpecificShouldTrigger( TriggerCollider.TriggerColliderState triggerColliderState ) {
    // Any activator is accepted.
    return true;
  }
}
