/*
 * Holds the designer settings for one trigger condition and decides whether a given collider state
 * may fire it. CanTrigger first applies the fire-once flag, button-hold ownership and the player,
 * AI or both rule (by collider tag), then MeetsRequirements checks collectables, key class, items,
 * player and AI traits, waypoint progress, exclusions and door keypads. When the trigger fires,
 * Activate records fire-once state and consumes required collectables, keys and traits. The other
 * methods manage hold times, custom prompt localisation IDs, objects shown while a button is held,
 * and copying settings between instances.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;
using Pathfinding;
using ExtensionMethods;

[Serializable]
public class TriggerCondition
{
    public enum TriggerType
    {
        Enter,
        Exit,
        EnterAndExit,
        ButtonPress,
        ButtonHold,
        ButtonHoldTriggerOnRelease,
        Stay,
        Scripted,
        AnimationEndTrigger
    }

    public GameObject m_AnimationLocation;


    public enum AnimationToPlay
    {
        KeyboardTyping,
        KeypadTouch,
        ButtonPress,
        ButtonPressLow,
    };

    [SerializeField]
    public string m_conditionName;

    public TriggerType m_triggerType;

    public AnimationToPlay m_AnimationToPlay;

    public enum CollectableClassType
    {
        none,
        type1,
        type2,
        type3
    }

    /// <summary>
    /// When set, Activate turns on m_preventFurtherActivations, which makes CanTrigger reject every
    /// later attempt.
    /// </summary>
    public bool m_onlyFireOnce;
    public bool m_preventFurtherActivations;

    /// <summary>
    /// When true, InitParseCustomLocalisationID parses m_customPromptIDText into m_customPromptID.
    /// </summary>
    public bool m_hasCustomPromptText = false;
    public LocalisationID m_customPromptText;
    public string m_customPromptIDText;
    public LocalisationID m_customPromptID;

    public bool m_hasCustomExtraButtonPromptText = false;
    public string m_customExtraButtonPromptIDText;
    public LocalisationID m_customExtraButtonPromptID;

    /// <summary>
    /// Turned on only by the ExtraButtonHoldTime setter; until then GetHoldTime returns m_holdTime
    /// for every key.
    /// </summary>
    private bool m_extraButtonHoldTimeSet = false;

    public enum TriggerBy
    {
        Player,
        AI,
        Both
    }

    public TriggerBy m_triggerBy = TriggerBy.Player;

    [SerializeField]
    protected GameObject[] m_activeWhilstButtonHeld;
    private bool m_ActivateActiveWhilstButtonHeld = false;

    public CollectableClassType m_CollectableClassType = CollectableClassType.none;
    public bool m_consumeRequiredCollectables = false;

    [EnumFlag("Traits ALL")]
    public PlayerClassStats.Traits m_traitsRequiredAllOf;
    [EnumFlag("Traits ANY")]
    public PlayerClassStats.Traits m_traitsRequiredAnyOf;
    public bool m_consumeRequiredTraits;

    [EnumFlag("AI Traits ALL")]
    public AITraits.Traits m_aiTraitsRequiredAllOf;
    [EnumFlag("AI Traits ANY")]
    public AITraits.Traits m_aiTraitsRequiredAnyOf;

    //AlertZone
    public AlertZone[] m_aiFromAlertZones = new AlertZone[0];

    public ProxyItem[] m_requiredCollectables = new ProxyItem[0];

    WaypointManager m_waypointManager;
    /// <summary>
    /// The four waypoint fields use -1 to mean no check; any other value is compared with the
    /// waypoint manager's current waypoint number in MeetsRequirements.
    /// </summary>
    public int m_requiredCurrentWaypointNumber = -1;
    public int m_requiredPassedWaypointNumber = -1;

    public int m_excludedCurrentWaypointNumber = -1;
    public int m_excludedPassedWaypointNumber = -1;

    [EnumFlag("Traits Excluded")]
    public PlayerClassStats.Traits m_traitsNoneOf;
    [EnumFlag("AI Traits Excluded")]
    public AITraits.Traits m_aiTraitsNoneOf;

    public ProxyItem[] m_excludedCollectables = new ProxyItem[0];
    public Item[] m_requiredItems = new Item[0];
    public Item[] m_excludedItems = new Item[0];

    public DoorKeypad m_doorKeypad;
	public DoorKeypad[] m_additionalDoorKeypads;

    PlayerControls.ActionMapEntry m_conditionMetKey;

    [SerializeField]
    private float m_holdTime = 3.3333333f;
    private float m_extraButtonHoldTime = 3.3333333f;

    /// <summary>
    /// Built with the ActionMapEntry equality comparer; AddKeyHoldTime keeps one time per key.
    /// </summary>
    Dictionary<PlayerControls.ActionMapEntry, float> m_holdTimeKeyMap = new Dictionary<PlayerControls.ActionMapEntry, float>(PlayerControls.ActionMapEntryEqualityComparer.Default);
    public float HoldTime
    {
        set { m_holdTime = value; }
    }

    public float ExtraButtonHoldTime
    {
        set
        {
            m_extraButtonHoldTime = value;
            m_extraButtonHoldTimeSet = true;
        }
    }

    public PlayerControls.ActionMapEntry ConditionMetKey
    {
        get { return m_conditionMetKey; }
        set { m_conditionMetKey = value; }
    }

    /// <summary>
    /// True when the trait shares any bit with either the all-of or the any-of mask; Activate uses
    /// it to pick which traits to consume.
    /// </summary>
    public bool HasTraitRequirement(PlayerClassStats.Traits trait)
    {
        return (m_traitsRequiredAllOf & trait) != 0 || (m_traitsRequiredAnyOf & trait) != 0;
    }

    public void ActivateActiveWhilstButtonHeld(bool active)
    {
        // Only a change of state touches the listed objects, so repeated calls with the same value
        // do nothing; null entries are skipped.
        if (m_ActivateActiveWhilstButtonHeld != active)
        {
            m_ActivateActiveWhilstButtonHeld = active;
            if (m_activeWhilstButtonHeld != null)
            {
                foreach (GameObject go in m_activeWhilstButtonHeld)
                {
                    if (go != null)
                    {
                        go.SetActive(m_ActivateActiveWhilstButtonHeld);
                    }
                }
            }
        }
    }


    /// <summary>
    /// A player can trigger only when the state carries a PlayerControl, tested with Unity's object
    /// truth check, that is in the Playing state.
    /// </summary>
    bool PlayerCanTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        bool canTrigger = true;

        if (!triggerColliderState.m_playerControl)
        {
            canTrigger = false;
        }

        if (canTrigger
            && triggerColliderState.m_playerControl.playerState != PlayerControl.PlayerState.Playing)
        {
            canTrigger = false;
        }
        return canTrigger;
    }

    /// <summary>
    /// Checks run in order and the first one that fails returns false. A check that needs the
    /// inventory is passed when the state has none, while a check that needs PlayerClassStats or
    /// AITraits fails when they are missing.
    /// </summary>
    bool MeetsRequirements(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        if (m_requiredCollectables.Length != 0)
        {
            Inventory inventory = triggerColliderState.m_inventory;
            if (inventory != null)
            {
                foreach (ProxyItem item in m_requiredCollectables)
                {
                    // Misconfigured proxies are logged and skipped instead of failing the
                    // condition.
                    if (item == null)
                    {
                        Debug.LogError("Trigger Condition has a null collectable proxy. Please fix. " + m_conditionName);
                        continue;
                    }
                    if (item.m_FinalSpawnedCollectable == null)
                    {
                        Debug.LogError("Collectable proxy hasn't spawned it's item. Please check it's setup correctly: " + item.name, item);
                        continue;
                    }
                    if (!inventory.HasCollectable(item.m_FinalSpawnedCollectable))
                    {
                        return false;
                    }
                }
            }
        }

        if (m_CollectableClassType != TriggerCondition.CollectableClassType.none)
        {
            Inventory inventory = triggerColliderState.m_inventory;
            Keys triggeredByKey = null;
            if (inventory != null && inventory.Collectables.Count > 0)
            {
                foreach (CollectableItem item in inventory.Collectables)
                {
                    // Only an unconsumed Keys item counts, and its key class is compared with the
                    // collectable class by casting, so the two enums match by underlying value,
                    // e.g. type2 matches the key class with the same number.
                    if (!item.Consumed && item.GetType() == typeof(Keys))
                    {
                        Keys key = item as Keys;
                        if (key.m_KeyClassType == (Keys.KeyClassType)m_CollectableClassType)
                        {
                            triggeredByKey = key;
                            break;
                        }
                    }
                }
            }

            if (triggeredByKey == null)
            {
                return false;
            }
        }

        if (m_requiredItems.Length != 0)
        {
            Inventory inventory = triggerColliderState.m_inventory;
            if (inventory != null)
            {
                foreach (Item item in m_requiredItems)
                {
                    bool hasItem = false;
                    // The full item list is fetched again for each required item and compared by
                    // reference; every required item must be present.
                    IEnumerable<Item> allItems = inventory.GetAllKindsOfEverything();
                    foreach (Item invItem in allItems)
                    {
                        if (invItem == item)
                        {
                            hasItem = true;
                            break;
                        }
                    }
                    if (!hasItem)
                        return false;
                }
            }
        }

        if (m_traitsRequiredAllOf != 0)
        {
            PlayerClassStats playerClassStats = triggerColliderState.m_playerClassStats;
            if (playerClassStats != null)
            {
                // The whole all-of mask is passed to HasTrait in one call.
                if (!playerClassStats.HasTrait(m_traitsRequiredAllOf))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        if (m_traitsRequiredAnyOf != 0)
        {
            PlayerClassStats playerClassStats = triggerColliderState.m_playerClassStats;
            if (playerClassStats != null)
            {
                bool hasAnyTrait = false;
                // Each enum value whose bits all lie inside the any-of mask is tested on its own,
                // and the first one the player has satisfies the check; with an any-of mask of
                // A|B, a player having only B passes.
                foreach (PlayerClassStats.Traits trait in PlayerClassStats.cachedTraitsEnum)
                {
                    if ((trait & m_traitsRequiredAnyOf) == trait)
                    {
                        if (playerClassStats.HasTrait(trait))
                        {
                            hasAnyTrait = true;
                            break;
                        }
                    }
                }

                if (!hasAnyTrait)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // AI

        if (m_aiTraitsRequiredAllOf != 0)
        {
            AITraits aiTraits = triggerColliderState.m_aiTraits;
            if (aiTraits != null)
            {
                if (!aiTraits.HasTrait(m_aiTraitsRequiredAllOf))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        if (m_aiTraitsRequiredAnyOf != 0)
        {
            AITraits aiTraits = triggerColliderState.m_aiTraits;
            if (aiTraits != null)
            {
                bool hasAnyTrait = false;
                // Same any-of scan as for player traits, using the AI trait enum.
                foreach (AITraits.Traits trait in AITraits.cachedTraitsEnum)
                {
                    if ((trait & m_aiTraitsRequiredAnyOf) == trait)
                    {
                        if (aiTraits.HasTrait(trait))
                        {
                            hasAnyTrait = true;
                            break;
                        }
                    }
                }

                if (!hasAnyTrait)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        // End AI

        if (m_requiredCurrentWaypointNumber != -1 || m_requiredPassedWaypointNumber != -1 || m_excludedCurrentWaypointNumber != -1 || m_excludedPassedWaypointNumber != -1)
        {
            // The waypoint manager is looked up lazily and cached; if it cannot be found, all four
            // waypoint checks are skipped.
            if (m_waypointManager == null)
            {
                m_waypointManager = (WaypointManager)GameLogic.WaypointManager;
            }
            if (m_waypointManager != null)
            {
                if (m_requiredCurrentWaypointNumber != -1 && m_waypointManager.CurrentWaypointNumber != m_requiredCurrentWaypointNumber)
                {
                    return false;
                }
                // The current number must be strictly greater: with 3 required as passed, current
                // 4 passes and current 3 fails.
                if (m_requiredPassedWaypointNumber != -1 && m_waypointManager.CurrentWaypointNumber <= m_requiredPassedWaypointNumber)
                {
                    return false;
                }
                if (m_excludedCurrentWaypointNumber != -1 && m_waypointManager.CurrentWaypointNumber == m_excludedCurrentWaypointNumber)
                {
                    return false;
                }
                // This fails once the current number goes beyond the excluded one: with 5
                // excluded, current 5 passes and current 6 fails.
                if (m_excludedPassedWaypointNumber != -1 && m_waypointManager.CurrentWaypointNumber > m_excludedPassedWaypointNumber)
                {
                    return false;
                }
            }
        }

        if (m_traitsNoneOf != 0)
        {
            PlayerClassStats playerClassStats = triggerColliderState.m_playerClassStats;
            if (playerClassStats != null)
            {
                // A match against the excluded mask, as HasTrait reports it, fails the condition,
                // as does a missing PlayerClassStats.
                if (playerClassStats.HasTrait(m_traitsNoneOf))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        if (m_aiTraitsNoneOf != 0)
        {
            AITraits aiTraits = triggerColliderState.m_aiTraits;
            if (aiTraits != null)
            {
                if (aiTraits.HasTrait(m_aiTraitsNoneOf))
                {
                    
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        if (m_excludedCollectables.Length != 0)
        {
            Inventory inventory = triggerColliderState.m_inventory;
            if (inventory != null)
            {
                foreach (ProxyItem item in m_excludedCollectables)
                {
                    if (inventory.HasCollectable(item.m_FinalSpawnedCollectable))
                    {
                        return false;
                    }
                }
            }
        }

        if (m_excludedItems.Length != 0)
        {
            Inventory inventory = triggerColliderState.m_inventory;
            if (inventory != null)
            {
                foreach (Item item in m_excludedItems)
                {
                    bool hasItem = false;
                    // Same scan as for required items, but finding any excluded item fails the
                    // condition.
                    IEnumerable<Item> allItems = inventory.GetAllKindsOfEverything();
                    foreach (Item invItem in allItems)
                    {
                        if (invItem == item)
                        {
                            hasItem = true;
                            break;
                        }
                    }
                    if (hasItem)
                        return false;
                }
            }
        }

        if (m_doorKeypad != null)
        {
            return false;
        }

        if (m_additionalDoorKeypads != null && m_additionalDoorKeypads.Count() > 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The fast gates run before MeetsRequirements: fire-once, button-hold ownership, the
    /// trigger-by rule and the AI trigger-collider rule.
    /// </summary>
    public virtual bool CanTrigger(TriggerCollider.TriggerColliderState triggerColliderState, PlayerControls currentButtonHoldPlayerControls)
    {
        if (m_preventFurtherActivations)
        {
            return false;
        }

        if (m_triggerType == TriggerCondition.TriggerType.ButtonHold || m_triggerType == TriggerCondition.TriggerType.ButtonHoldTriggerOnRelease)
        {
            // While some PlayerControls is already holding the button, only that same controls can
            // satisfy a hold condition; with no current holder anyone may start.
            if (currentButtonHoldPlayerControls != null && currentButtonHoldPlayerControls != triggerColliderState.m_controls)
            {
                return false;
            }
        }

        // With no collider the state counts as neither player nor AI, so every trigger-by case
        // rejects it.
        bool hasCollider = triggerColliderState.m_collider != null;
        bool isPlayer = hasCollider && triggerColliderState.m_collider.CompareTag("Player");
        bool isAI = hasCollider && triggerColliderState.m_collider.CompareTag("AI");

        // An AI whose current behaviour is InteractingWithAI cannot fire an animation-end trigger.
        if(m_triggerType == TriggerCondition.TriggerType.AnimationEndTrigger && isAI && triggerColliderState.m_ai.BehaviourStack.CurrentBehaviourIsType<InteractingWithAI>())
        {
            return false;
        }

        switch (m_triggerBy)
        {
            case TriggerCondition.TriggerBy.Player:
                {
                    if (!isPlayer)
                    {
                        return false;
                    }

                    if (!PlayerCanTrigger(triggerColliderState))
                    {
                        return false;
                    }
                }
                break;

            case TriggerCondition.TriggerBy.AI:
                {
                    if (!isAI)
                    {
                        return false;
                    }
                }
                break;

            case TriggerCondition.TriggerBy.Both:
                {
                    // Both accepts either tag, but a player must still pass PlayerCanTrigger.
                    if (!isPlayer && !isAI)
                    {
                        return false;
                    }

                    if (isPlayer)
                    {
                        if (!PlayerCanTrigger(triggerColliderState))
                        {
                            return false;
                        }
                    }
                    else if (!isAI)
                    {
                        return false;
                    }
                }
                break;
        }

        // Colliders marked as triggers are rejected for AI, so only an AI's solid collider can
        // fire the condition.
        if (isAI && triggerColliderState.m_collider.isTrigger)
        {
            return false;
        }
        

        if (!MeetsRequirements(triggerColliderState))
            return false;

        return true;
    }

    /// <summary>
    /// Applies the side effects of a successful fire; it does not recheck CanTrigger, so callers
    /// are expected to have done that first.
    /// </summary>
    internal void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason)
    {
        // This is what makes m_onlyFireOnce take effect, since CanTrigger checks the prevent flag
        // first.
        if (m_onlyFireOnce)
        {
            m_preventFurtherActivations = true;
        }

        if (m_consumeRequiredCollectables)
        {
            Inventory inventory = activator.m_inventory;
            if (m_requiredCollectables.Length != 0)
            {
                if (inventory != null)
                {
                    foreach (ProxyItem item in m_requiredCollectables)
                    {
                        // Each required collectable still in the inventory is used once; a proxy
                        // with no spawned item is skipped.
                        if (item.m_FinalSpawnedCollectable != null && inventory.HasCollectable(item.m_FinalSpawnedCollectable))
                            item.m_FinalSpawnedCollectable.Use();
                    }
                }
            }

            if (m_CollectableClassType != TriggerCondition.CollectableClassType.none)
            {
                if (inventory.Collectables.Count > 0)
                {
                    // Every key in the inventory whose class matches is used.
                    foreach (CollectableItem item in inventory.Collectables)
                    {
                        if (item.GetType() == typeof(Keys))
                        {
                            Keys key = item as Keys;
                            if (key.m_KeyClassType == (Keys.KeyClassType)m_CollectableClassType)
                            {
                                key.Use();
                            }
                        }
                    }
                }
            }
        }


        if (m_consumeRequiredTraits && (m_traitsRequiredAllOf != 0 || m_traitsRequiredAnyOf != 0))
        {
            if (activator != null)
            {
                if (activator.m_playerClassStats != null)
                {
                    // Every trait that touches either required mask is consumed, even when the
                    // any-of requirement was met by just one of them.
                    foreach (PlayerClassStats.Traits trait in PlayerClassStats.cachedTraitsEnum)
                    {
                        if (HasTraitRequirement(trait))
                        {
                            activator.m_playerClassStats.UseTrait(trait);
                        }
                    }
                }
            }
        }
    }

    internal void Init(TriggerCondition other)
    {
        // Copies every instance field, public and private, of this runtime type from other by
        // reflection. Reference-type fields such as the arrays and m_holdTimeKeyMap are assigned,
        // not cloned, so both instances then share them.
        FieldInfo[] fields = GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        foreach (FieldInfo var in fields)
        {
            var.SetValue(this, var.GetValue(other));
        }
    }

    public float GetHoldTime(PlayerControls.ActionMapEntry key)
    {
        float holdTime = m_holdTime;

        // Interact always gets m_holdTime, and any other key gets m_extraButtonHoldTime only after
        // ExtraButtonHoldTime was set; with a hold time of 2 and an extra time of 5, Interact
        // gives 2 and another key gives 5, and before the setter runs every key gives 2.
        if(key != PlayerControls.ActionMapEntry.Interact && m_extraButtonHoldTimeSet)
        {
            holdTime = m_extraButtonHoldTime;
        }
        return holdTime;
    }

    public void AddKeyHoldTime(PlayerControls.ActionMapEntry key, float time)
    {
        float value;
        // TryGetValue followed by the indexer or Add gives insert-or-overwrite for the key.
        if (m_holdTimeKeyMap.TryGetValue(key, out value))
        {
            m_holdTimeKeyMap[key] = time;
        }
        else
        {
            m_holdTimeKeyMap.Add(key, time);
        }
    }

    /// <summary>
    /// Returns true when no custom prompt is set, or when the ID text parses, in which case the
    /// parsed ID is stored. On a failed parse an ID that is already non-default is kept and true is
    /// returned; only a still-default ID is set to EMPTY_STRING with false returned.
    /// </summary>
    public bool InitParseCustomLocalisationID()
    {
        if (m_hasCustomPromptText)
        {
            LocalisationID result = LocalisationID.ANTIQUE_BANK;
            if (result.TryParse(m_customPromptIDText, out result))
            {
                m_customPromptID = result;
                return true;
            }
            else
            {
                {
                    if (m_customPromptID == default(LocalisationID))
                    {
                        m_customPromptID = LocalisationID.EMPTY_STRING;
                        return false;
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Follows the same rules as InitParseCustomLocalisationID, applied to the extra-button prompt
    /// fields.
    /// </summary>
    public bool InitParseCustomExtraButtonLocalisationID()
    {
        if (m_hasCustomExtraButtonPromptText)
        {
            LocalisationID result = LocalisationID.ANTIQUE_BANK;
            if (result.TryParse(m_customExtraButtonPromptIDText, out result))
            {
                m_customExtraButtonPromptID = result;
                return true;
            }
            else
            {
                {
                    if (m_customExtraButtonPromptID == default(LocalisationID))
                    {
                        m_customExtraButtonPromptID = LocalisationID.EMPTY_STRING;
                        return false;
                    }
                }
            }
        }
        return true;
    }
}
