/*
 * Collectable pickup that joins the shared loot list, gathers off-screen indicators from its
 * children, and adjusts player score on pickup and drop. Init runs from Awake, Start and Pickup;
 * its null checks and the isInitialised flag make repeat calls fill only what is still missing and
 * add the item to the loot list once. Pickup awards the item's score event to the owning player
 * and may report a collection stat. Drop takes that score back before the base drop, then
 * re-enables the collider. OnDestroy removes the item from the loot list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CollectableItem : RelocatingItem
{
    protected PlayerScoreTracking.PlayerScoreData data = null;
    protected PlayerScoreTracking scoreTracking;

    //Allows us to disable self-destruct (by turning off) - This is used for the token boss, for example, when they are meant to stay until that games over.
    public bool self_Destruct;

	public enum PickupGroups
	{
		Empty = 0,
		VaultRoom,
		Safe,
		GreedRoom,
	};
	/// <summary>
	/// Write-only from outside; any value other than Empty forces the collection stat in Pickup.
	/// </summary>
	private PickupGroups m_pickupGroup;
    private bool isInitialised;
    public OffScreenIndicator[] m_offScreenIndicators = new OffScreenIndicator[0];

    private GameObject m_indicatorsGameObject;

    public GameObject IndicatorsGameObject { get { return m_indicatorsGameObject; } }
	public PickupGroups PickupGroup { set { m_pickupGroup = value; } }

	protected override void Awake()
    {
        base.Awake();
        Init();
    }
    protected override void Start()
    {
        Init();
        base.Start();
    }
    protected override void Init()
    {
        base.Init();

        if(scoreTracking == null)
        {
            scoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;
        }

        // The search repeats on each Init while no valid child indicator has been found, so a
        // collectable whose only indicators are on its own object logs the error again every time.
        if(m_indicatorsGameObject == null)
        {
            // Passing true includes indicators on inactive children.
            OffScreenIndicator[] indicators = this.GetComponentsInChildren<OffScreenIndicator>(true);

            if(indicators != null)
            {
                foreach (OffScreenIndicator indicator in indicators)
                {
                    if (indicator.gameObject == this.gameObject)
                    {
                        Debug.LogError("Collectable Has OffScreenIndicator on it's own gameobject. Please move it to a child so it can be handed to any AI who pick it up.", this);
                        continue;
                    }

                    // The first accepted child fixes the indicator object; indicators on any other
                    // child are logged and left out of the array.
                    if(m_indicatorsGameObject != null && (m_indicatorsGameObject != indicator.gameObject))
                    {
                        Debug.LogError("Collectable Has OffScreenIndicators on more than one of it's children. Please place them all on the same GameObject.", this);
                        continue;
                    }

                    m_indicatorsGameObject = indicator.gameObject;
                    Helpers.AddToArray(ref m_offScreenIndicators, indicator);
                }

                // Does nothing when no indicator was accepted, since the array stays empty.
                SetIndicatorsVisible(true);
            }
        }
        if(!this.isInitialised)
        {
            Item.loot_List.Add(this);
            isInitialised = true;
        }
    }

    public void SetIndicatorsVisible(bool visible)
    {
        int count = m_offScreenIndicators.Length;
        for (int i = 0; i < count; ++i)
        {
            m_offScreenIndicators[i].Draw = visible;
        }
    }

    public override void Pickup()
    {
        base.Pickup();

        // Runs after base.Pickup and makes sure scoreTracking is set before it is used below.
        Init();

        if (m_ownerIsPlayer)
        {
            PlayerScoreTracking.ScoreEvent itemScoreEvent = ItemKing.GetItemScoreEvent(m_itemType);
            scoreTracking.AddScore(itemScoreEvent, m_playerViewID);
	        // && binds tighter than ||, so this reads as (Collectables category with shared money
	        // above 0) or any pickup group; a VaultRoom item reports even outside the Collectables
	        // category.
	        if (PlayerScoreTracking.GetScoreCategory(itemScoreEvent) == PlayerScoreTracking.ScoreCategory.Collectables &&
		        PlayerScoreTracking.GetSharedMoney(itemScoreEvent) > 0 || m_pickupGroup != PickupGroups.Empty )
	        {
		        // The metadata carries the group's enum value, e.g. Safe is 2 and Empty is 0.
		        StatEventSystem.ReportStat(StatsEvent.LVTCollected, (PlayerControl)(object)m_currentOrLastOwnerMovingEntity, new IntegerStatEventMetaData((int)m_pickupGroup));
	        }
        }
    }

    public override void Drop(bool destroyOnDrop)
    {
        if (m_ownerIsPlayer)
        {
            // Mirrors the AddScore in Pickup, using the same score event and player view ID.
            scoreTracking.RemoveScore(ItemKing.GetItemScoreEvent(m_itemType), m_playerViewID);
        }

        base.Drop(destroyOnDrop);
        SetColliderState(true);
    }

    protected override void OnDestroy()
    {
        loot_List.Remove(this);

        base.OnDestroy();
    }
}
