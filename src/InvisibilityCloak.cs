using UnityEngine;
public class InvisibilityCloak : InventoryItem
{
    PlayerControl m_ownerPlayerControls = null;     // The player this item is connected to.
    GameObject m_ownerLastFrame = null;            // The Current player the item is attached to...

    //Item Tuning
    public int m_ammoCrateAmount = 0;               // The amount of ammo gained from collected an ammo crate in this items Guise...
    public float m_invisibilityLength = 10.0f;      // The length of time the user will become invisible:

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    protected override void Start()
    {
        base.Start();

        GetOwnerComponents();
    }

    void GetOwnerComponents()
    {
        if (owner != null)
        {
            m_ownerPlayerControls = m_currentMovingEntity as PlayerControl;
        }
    }

    /// <summary>
    /// Owner components are only refetched when the owner goes from none to some; a direct switch
    /// from one owner to another keeps the old PlayerControl.
    /// </summary>
    public override void DUOUpdate()
    {
        base.DUOUpdate();
        //Get the components if the owner has changed since last frame:
        if (m_ownerLastFrame == null && owner != null)
        {
            GetOwnerComponents();
        }

        m_ownerLastFrame = owner;
    }

    public override bool UseBreaksInvisibility()
    {
        return false;
    }

    /// <summary>
    /// Assumes an owner that is a PlayerControl was found; with none, m_ownerPlayerControls is null
    /// and this call throws before base.Use runs.
    /// </summary>
    public override void Use()
    {
        m_ownerPlayerControls.SetInvisibilityItemUsed(m_invisibilityLength);
        base.Use();
    }

    public override bool CanUseInVent()
    {
        return true;
    }

    protected override void ApplyTuneableItemValues(TuneableItemValues tuneableItemsValues)
    {
        base.ApplyTuneableItemValues(tuneableItemsValues);
        // Only values the tuning set actually carries overwrite the inspector default, so an unset
        // ammo amount keeps m_ammoCrateAmount.
        if (tuneableItemsValues.m_ammoCrateAmout.HasValue)
        {
            m_ammoCrateAmount = tuneableItemsValues.m_ammoCrateAmout.Value;
        }
    }

    /// <summary>
    /// Fills gaps in the tuning set with this item's current values, leaving any value already
    /// present untouched.
    /// </summary>
    protected override void GetUntunedTunableValues(TuneableItemValues tuneableItemsValues)
    {
        base.GetUntunedTunableValues(tuneableItemsValues);

        if (tuneableItemsValues != null)
        {
            if (!tuneableItemsValues.m_ammoCrateAmout.HasValue)
            {
                tuneableItemsValues.m_ammoCrateAmout = m_ammoCrateAmount;
            }
        }
    }
}
