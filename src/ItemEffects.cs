using UnityEngine;

/// <summary>
/// Component to add to the effects (e.g. a particle system) for an Item.
/// Registers the effect's game object so audio played from it can be associated with the Item.
/// </summary>
public class ItemEffects : MonoBehaviour, IItemSoundOwner
{
    public Item m_item;

    private int m_itemGameObjectInstanceID;
    private bool m_itemIsGrenade;
    private MovingEntity m_currentOrLastOwnerMovingEntity;    // The entity that currently has, or last had, this item equipped.

    /*******************************************************************************************************************
     * IItemSoundOwner
     *******************************************************************************************************************/
    #region IItemSoundOwner functions
    int IItemSoundOwner.GetItemGameObjectInstanceID()
    {
        return m_itemGameObjectInstanceID;
    }

    bool IItemSoundOwner.ItemIsGrenade()
    {
        return m_itemIsGrenade;
    }

    MovingEntity IItemSoundOwner.GetCurrentOrLastOwnerMovingEntity()
    {
        return m_currentOrLastOwnerMovingEntity;
    }
    #endregion

    /// <summary>
    /// Caches the item's id, grenade flag and owner once, so the sound-owner queries still answer
    /// after the item changes or goes away; the owner stays current through ownerChanged.
    /// </summary>
    private void Awake()
    {
        if (m_item != null)
        {
            m_itemGameObjectInstanceID = m_item.gameObject.GetInstanceID();
            m_itemIsGrenade = m_item is Grenade;

            m_currentOrLastOwnerMovingEntity = m_item.m_currentOrLastOwnerMovingEntity;
            m_item.ownerChanged += OwnerChanged;
        }
        else
        {
            Debug.LogError("No item so cannot implement IItemSoundOwner");
        }

        // Registered even when m_item is missing, so the queries then return zero, false and null.
        // Adding the same game object twice would throw from the dictionary-style Add.
        Item.ownedAudio.Add(gameObject, this);
    }

    private void OnDestroy()
    {
        Item.ownedAudio.Remove(gameObject);
    }

    private void OwnerChanged(Item item)
    {
        m_currentOrLastOwnerMovingEntity = item.m_currentOrLastOwnerMovingEntity;
    }
}
