/*
 * Decides whether one AI meets a serialized set of conditions: guard-only, starting class, traits
 * and carried items. MeetsRequirement runs the checks in a fixed order and returns false at the
 * first one that fails. A check whose field is false, zero, null or empty is skipped, so a default
 * instance accepts every AI.
 */
using System;
using UnityEngine;

[Serializable]
public class AIRequirement
{
    /// <summary>
    /// When true, the AI must be an AINormal and must have a ClassType.
    /// </summary>
    public bool m_onlyGuards;
    /// <summary>
    /// Matched against ai.ClassType.StartingType; one match is enough.
    /// </summary>
    public ClassType.type[] m_classRequiredAnyOf;
    /// <summary>
    /// Bit flags; the whole mask goes to HasTrait in a single call.
    /// </summary>
    public AITraits.Traits m_traitsRequiredAllOf;
    /// <summary>
    /// Bit flags; the AI passes if it owns any one cached trait value that lies wholly inside this
    /// mask.
    /// </summary>
    public AITraits.Traits m_traitsRequiredAnyOf;
    /// <summary>
    /// An entry with an m_FinalSpawnedCollectable is checked as that collectable; otherwise the
    /// proxy object itself is looked for among the inventory items.
    /// </summary>
    public ProxyItem[] m_itemsRequiredAllOf;
    public ProxyItem[] m_itemsRequiredAnyOf;

    public AIRequirement() { }

    /// <summary>
    /// Leaves m_classRequiredAnyOf null, so instances built this way never run the class check.
    /// </summary>
    public AIRequirement(bool onlyGuards, AITraits.Traits traitsRequiredAllOf, AITraits.Traits traitsRequiredAnyOf, ProxyItem[] itemsRequiredAllOf, ProxyItem[] itemsRequiredAnyOf)
    {
        m_onlyGuards = onlyGuards;
        m_traitsRequiredAllOf = traitsRequiredAllOf;
        m_traitsRequiredAnyOf = traitsRequiredAnyOf;
        m_itemsRequiredAllOf = itemsRequiredAllOf;
        m_itemsRequiredAnyOf = itemsRequiredAnyOf;
    }

    public bool MeetsRequirement(AI ai)
    {
        // Check is AI guard type
        if(m_onlyGuards && !(ai is AINormal))
        {
            return false;
        }

        // AI must have a class type assigned to it
        if(m_onlyGuards && ai.ClassType == null)
        {
            return false;
        }

        // Check is the "AI class type" one of any class on the required list
        if (m_classRequiredAnyOf != null && m_classRequiredAnyOf.Length > 0)
        {
            // AI must have a class type assigned to it
            if (ai.ClassType == null)
            {
                return false;
            }

            bool valid = false;

            // Linear scan that stops at the first StartingType match.
            foreach(ClassType.type requiredClass in m_classRequiredAnyOf)
            {
                if(ai.ClassType.StartingType == requiredClass)
                {
                    valid = true;
                    break;
                }
            }

            if (!valid)
            {
                return false;
            }
        }

        // Check if AI has all traits on required list
        if (m_traitsRequiredAllOf != 0 && !ai.AITraits.HasTrait(m_traitsRequiredAllOf))
        {
            return false;
        }

        // Checking if AI has at least one of the traits on required list
        if (m_traitsRequiredAnyOf != 0)
        {
            bool valid = false;
            // Each cached enum value is tested on its own and counts only if all its bits lie in
            // the mask. For example, with mask A|B the values A and B are tested, but a value A|C
            // is not. Owning one tested value passes.
            foreach(AITraits.Traits trait in AITraits.cachedTraitsEnum)
            {
                if((trait & m_traitsRequiredAnyOf) == trait && ai.AITraits.HasTrait(trait))
                {
                    valid = true;
                    break;
                }
            }
            if(!valid)
            {
                return false;
            }
        }

        if (m_itemsRequiredAllOf != null && m_itemsRequiredAllOf.Length > 0)
        {
            foreach (ProxyItem requiredItem in m_itemsRequiredAllOf)
            {
                // With a spawned collectable the inventory is asked for it; otherwise the proxy
                // reference is searched for below.
                CollectableItem collItemIfSpawning = requiredItem.m_FinalSpawnedCollectable;

                if (collItemIfSpawning != null)
                {
                    if (!ai.inventory.HasCollectable(collItemIfSpawning))
                        return false;
                }
                else
                {
                    bool found = false;
                    // Compares references against every item from GetAllKindsOfEverything(false,
                    // false); the list is fetched again for each required item.
                    foreach (Item proxyAIItem in ai.inventory.GetAllKindsOfEverything(false, false))
                    {
                        if (proxyAIItem == requiredItem)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        return false;
                }
            }
        }

        // Checking if AI has at least one of the items on required list
        if (m_itemsRequiredAnyOf != null && m_itemsRequiredAnyOf.Length > 0)
        {
            bool valid = false;
            // Uses the same two lookups as the all-of loop, but the first item found satisfies the
            // whole list.
            foreach (ProxyItem requiredItem in m_itemsRequiredAnyOf)
            {
                CollectableItem collItemIfSpawning = requiredItem.m_FinalSpawnedCollectable;

                if (collItemIfSpawning != null)
                {
                    if (ai.inventory.HasCollectable(collItemIfSpawning))
                    {
                        valid = true;
                        break;
                    }
                }
                else
                {
                    bool found = false;
                    foreach (Item proxyAIItem in ai.inventory.GetAllKindsOfEverything(false, false))
                    {
                        if (proxyAIItem == requiredItem)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        valid = true;
                        break;
                    }
                }
            }

            if (!valid)
            {
                return false;
            }
        }

        // Reached only when every enabled check has passed.
        return true;
    }
}
