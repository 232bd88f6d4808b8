/*
 * When the level is ready, this component can override its per-player-count spawn limits from
 * level JSON data. It then collects the scene's ItemSpawners and sorts them by component
 * identifier. Spawning runs in three phases: weapons, then items, each up to a randomly drawn
 * count, and then loot until a score budget is used up. m_numInProgressSpawns is 1 while that
 * coroutine runs and 0 once it finishes. All random draws use m_random, so spawning has to happen
 * after Awake creates it and before OnDestroy disposes it.
 */
using System;
using Patchable;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExtensionMethods;

[RequireComponent(typeof(GuidComponent))]
public class ItemSpawnerManager : Spawner, IRandContainer
{    
    /// <summary>
    /// Count range for one category; Spawn draws a count with m_min and m_max + 1 as the bounds.
    /// </summary>
    [Serializable]
    public struct MinMax
    {
        public int m_min;
        public int m_max;
    }

    [Serializable]
    public struct MinMaxTypes
    {
        public MinMax m_weapons;
        public MinMax m_items;
    }

    /// <summary>
    /// Indexed by player count: the coroutine picks the entry matching UserManager's player count
    /// from 1 to 4.
    /// </summary>
    [Serializable]
    public struct MinMaxTypesPlayers
    {
        public MinMaxTypes m_1Player;
        public MinMaxTypes m_2Players;
        public MinMaxTypes m_3Players;
        public MinMaxTypes m_4Players;
    }

    /// <summary>
    /// A class, not a struct, so the override loop can change the instance already held in m_loot
    /// through a reference. m_value is the total loot score budget, while m_MinValue and m_MaxValue
    /// bound the value of each piece of loot.
    /// </summary>
    [Serializable]
    public class LootConstraint
    {
        public int m_value = 0;
        public int m_MinValue = 0;
        public int m_MaxValue = 100000;
    }

    [Serializable]
    public struct LootConstraintPlayers
    {
        public LootConstraint m_1Player;
        public LootConstraint m_2Players;
        public LootConstraint m_3Players;
        public LootConstraint m_4Players;
    }

    public MinMaxTypesPlayers m_minMax;

    public LootConstraintPlayers m_loot;

    /// <summary>
    /// Created once in InitialiseRand; the null checks let InitialiseRand and DestroyRand be called
    /// repeatedly without creating or disposing twice.
    /// </summary>
    Rand m_random;
    /// <summary>
    /// Reported by GetNumInProgressSpawns so other code can tell whether spawning has finished.
    /// </summary>
    int m_numInProgressSpawns = 0;


    void IRandContainer.InitialiseRand()
    {
        if (m_random == null)
        {
            m_random = new Rand();
			m_random.Init(this);
        }
    }

    void IRandContainer.DestroyRand()
    {
        if (m_random != null)
        {
            m_random.Dispose();
            m_random = null;
        }
    }

    public override int GetNumInProgressSpawns()
    {
        return m_numInProgressSpawns;
    }

    protected override void Awake()
    {
        base.Awake();
        ((IRandContainer)this).InitialiseRand();
    }

    protected override void OnDestroy()
    {
        ((IRandContainer)this).DestroyRand();
        base.OnDestroy();
    }

    /// <summary>
    /// The coroutine is started by its name as a string, so renaming ItemSpawnerManagerCoroutine
    /// stops it from starting without a compile error.
    /// </summary>
    public override void DUOLevelReady()
    {
        base.DUOLevelReady();
        StartCoroutine("ItemSpawnerManagerCoroutine");
    }

    IEnumerator ItemSpawnerManagerCoroutine()
    {
        // Set before the first yield so the spawn counts as in progress from the moment the
        // coroutine starts.
        m_numInProgressSpawns = 1;

        // Do the data-driven overriding of the delegate data
        LevelData levelData = PersistentScripts.LevelData;
        if (levelData != null)
        {
            Dictionary<string, object> itemSpawnerManagerData;
            if (levelData.TryGetValue("ItemSpawnerManager", out itemSpawnerManagerData))
            {
                bool overridenSomething = false;

                // Both "MinMax" and "Loot" must be present once the section exists, because the
                // dictionary indexer throws on a missing key.
                List<object> minMaxs = itemSpawnerManagerData["MinMax"] as List<object>;
                if (minMaxs != null && minMaxs.Count == 4)
                {
                    // Index 0 to 3 maps to 1 to 4 players. An entry missing Weapons or Items is
                    // logged and its serialized values are kept.
                    for (int idx = 0; idx < 4; ++idx)
                    {
                        Dictionary<string, object> minMaxEntry = minMaxs[idx] as Dictionary<string, object>;
                        Dictionary<string, object> weapons = minMaxEntry["Weapons"] as Dictionary<string, object>;
                        Dictionary<string, object> items = minMaxEntry["Items"] as Dictionary<string, object>;

                        if (weapons != null && items != null)
                        {
                            MinMaxTypes minMaxTypes = new MinMaxTypes();
                            // Convert.ToInt32 accepts whatever boxed numeric type the JSON parser
                            // produced, such as long or double.
                            minMaxTypes.m_weapons.m_min = Convert.ToInt32(weapons["Min"]);
                            minMaxTypes.m_weapons.m_max = Convert.ToInt32(weapons["Max"]);
                            minMaxTypes.m_items.m_min = Convert.ToInt32(items["Min"]);
                            minMaxTypes.m_items.m_max = Convert.ToInt32(items["Max"]);

                            switch (idx)
                            {
                                case 0:
                                    m_minMax.m_1Player = minMaxTypes; // struct copy
                                    break;
                                case 1:
                                    m_minMax.m_2Players = minMaxTypes;
                                    break;
                                case 2:
                                    m_minMax.m_3Players = minMaxTypes;
                                    break;
                                case 3:
                                    m_minMax.m_4Players = minMaxTypes;
                                    break;
                            }

                            overridenSomething = true;
                        }
                        else
                        {
                            Debug.LogError("Badly formed ItemSpawnerManager data");
                        }
                    }
                }
                else
                {
                    Debug.LogError("Badly formed ItemSpawnerManager data");
                }

                List<object> lootValues = itemSpawnerManagerData["Loot"] as List<object>;
                if (lootValues != null && lootValues.Count == 4)
                {
                    for (int idx = 0; idx < 4; ++idx)
                    {
                        Dictionary<string, object> lootValue = lootValues[idx] as Dictionary<string, object>;
                        if (lootValue != null)
                        {
                            // LootConstraint is a reference type, so the writes below change
                            // m_loot directly, whereas the MinMaxTypes struct above had to be
                            // assigned back.
                            LootConstraint lootConstraintEntry = null;
                            switch (idx)
                            {
                                case 0:
                                    lootConstraintEntry = m_loot.m_1Player;
                                    break;
                                case 1:
                                    lootConstraintEntry = m_loot.m_2Players;
                                    break;
                                case 2:
                                    lootConstraintEntry = m_loot.m_3Players;
                                    break;
                                case 3:
                                    lootConstraintEntry = m_loot.m_4Players;
                                    break;
                            }
                            lootConstraintEntry.m_value = Convert.ToInt32(lootValue["Value"]);
                            lootConstraintEntry.m_MinValue = Convert.ToInt32(lootValue["Min"]);
                            lootConstraintEntry.m_MaxValue = Convert.ToInt32(lootValue["Max"]);

                            overridenSomething = true;
                        }
                        else
                        {
                            Debug.LogError("Badly formed ItemSpawnerManager data");
                        }
                    }
                }
                else
                {
                    Debug.LogError("Badly formed ItemSpawnerManager data");
                }

                if (overridenSomething)
                {
                    Debug.Log("Overridden ItemSpawnerManager data from json");
                }
            }
        }
        yield return Patchable.System.WaitForIt();

        // FindObjectsOfType only returns active objects, so spawners that are inactive at this
        // point take no part in any phase.
        List<ItemSpawner> allItemSpawners = FindObjectsOfType<ItemSpawner>().ToList();

        yield return Patchable.System.WaitForIt();

        SortItemSpawners(allItemSpawners);

        yield return Patchable.System.WaitForIt();

        UserManager um = UserManager.Instance;
        // Any count outside 1 to 4 logs an error and leaves minMax null, which skips the weapon
        // and item phases.
        int numPlayers = um.GetNumPlayers (UserManager.PlayerKind.Any);
        MinMaxTypes? minMax = null;
        LootConstraint lootConstraint = null;
        switch (numPlayers)
        {
        case 1:
            minMax = m_minMax.m_1Player;
            lootConstraint = m_loot.m_1Player;
            break;
        case 2:
            minMax = m_minMax.m_2Players;
            lootConstraint = m_loot.m_2Players;
            break;
        case 3:
            minMax = m_minMax.m_3Players;
            lootConstraint = m_loot.m_3Players;
            break;
        case 4:
            minMax = m_minMax.m_4Players;
            lootConstraint = m_loot.m_4Players;
            break;
        default:
            Debug.LogError("Unsupported number of players: " + numPlayers, this);
            break;
        }

        if (minMax != null)
        {
            // Each phase is awaited before the next begins, so weapons are placed first, then
            // items, then loot. The lambda limits a phase to spawners with a positive probability
            // for that category.
            yield return StartCoroutine(Spawn(allItemSpawners, ItemKing.ItemCategory.Weapon, spawner => spawner.m_weaponProbability > 0f, minMax.Value.m_weapons));
            yield return StartCoroutine(Spawn(allItemSpawners, ItemKing.ItemCategory.Item,   spawner => spawner.m_itemProbability > 0f,     minMax.Value.m_items));
        }
		
        yield return StartCoroutine(Spawn(allItemSpawners, ItemKing.ItemCategory.Loot, spawner => spawner.m_lootProbability > 0f, lootConstraint));
        // SpawnLoot removes spawners from this same list when they receive loot, so this loop only
        // visits spawners that got no loot.
        foreach (var spawner in allItemSpawners)
        {
            if (spawner.m_alwaysSpawn && NetManager.offlineMode)
            {
                Debug.LogError("Spawner was marked as must spawn yet we were not allowed to [click me]", spawner);
            }

            // A spawner that received nothing from any phase has NoItemDisableScripts called on
            // it.
            if (spawner.SpawnedItems.Count == 0)
            {
                spawner.NoItemDisableScripts();
            }
        }

        // Cleared only at the very end, after every nested spawn coroutine has completed.
        m_numInProgressSpawns = 0;
    }

    /// <summary>
    /// Sorts the list in place by each spawner's component identifier string, then logs spawners
    /// that share an identifier without removing them. Spawners whose identifier cannot be
    /// generated all get "&lt;BAD_ID&gt;", so two or more such spawners are also reported as
    /// duplicates.
    /// </summary>
    void SortItemSpawners(List<ItemSpawner> allItemSpawners)
    {
        // Make a backup list of IDs
        int listCount = allItemSpawners.Count;
        Dictionary<ItemSpawner, string> componentIDLookup = new Dictionary<ItemSpawner, string>(listCount);
        foreach (ItemSpawner itemSpawner in allItemSpawners)
        {
            string componentID;
            if (ComponentIdentifier.GenerateComponentIdentifier(itemSpawner, out componentID))
            {
                componentIDLookup.Add(itemSpawner, componentID);
            }
            else
            {
                componentIDLookup.Add(itemSpawner, "<BAD_ID>");
                Debug.LogError("ItemSpawnerManager.DUOLevelReady - GenerateComponentIdentifier failed for " + itemSpawner.name);
            }
        }

        // Sort by component ID
        allItemSpawners.Sort((ItemSpawner a, ItemSpawner b) => { return componentIDLookup[a].CompareTo(componentIDLookup[b]); });

        // Duplicate check
        List<ItemSpawner> sortedList = new List<ItemSpawner>(listCount);
        // sortedList holds only spawners already reported as a duplicate. With IDs A, B, B, the
        // first B finds the second, adds it and logs once; the second B is then skipped.
        foreach (ItemSpawner itemSpawner in allItemSpawners)
        {
            if (!sortedList.Contains(itemSpawner))
            {
                string itemSpawnerCompID = componentIDLookup[itemSpawner];

                bool foundDuplicate = false;

                foreach (ItemSpawner checker in allItemSpawners)
                {
                    if (!sortedList.Contains(checker))
                    {
                        if (checker != itemSpawner)
                        {
                            string checkerCompID = componentIDLookup[checker];

                            if (string.Compare(itemSpawnerCompID, checkerCompID) == 0)
                            {
                                foundDuplicate = true;

                                // Add the duplicate, it will also be flagged as a dupe and not added a second time
                                sortedList.Add(checker);
                                break;
                            }
                        }
                    }
                }

                if (foundDuplicate)
                {
                    Debug.LogError("Duplicate named spawn point " + itemSpawner.name, itemSpawner.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// The spawn count is drawn once per phase. For example, m_min 2 and m_max 4 pass 2 and 5 to
    /// m_random.Range.
    /// </summary>
    IEnumerator Spawn(List<ItemSpawner> globalSpawnersList, ItemKing.ItemCategory category, Accept accept, MinMax minMax)
    {
        List<ItemSpawner> spawnersSubset = globalSpawnersList.Where(spawner => accept.Invoke(spawner)).ToList();
        var spawnSubset = this.StartCoroutine<object>(Spawn(spawnersSubset, globalSpawnersList, category, m_random.Range(minMax.m_min, minMax.m_max + 1)));
        yield return spawnSubset.coroutine;
    }

    /// <summary>
    /// Walks the spawners in sorted order and spawns from the first one that returns an item. It
    /// then recurses from the start of the same list with one fewer to spawn, so a spawner can
    /// receive several items. It stops when the count reaches zero or a whole pass finds no item.
    /// </summary>
    IEnumerator Spawn(List<ItemSpawner> spawners, List<ItemSpawner> globalSpawnersList, ItemKing.ItemCategory category, int numToSpawn)
    {
        foreach (ItemSpawner spawner in spawners)
        {
            if (numToSpawn <= 0)
            {
                break;
            }
            // A value range of 0 to 100000 places no practical limit on weapons and items, unlike
            // the loot phase.
            ItemKing.Item item = spawner.ChooseRandomItem(category, 0, 100000, false);
            if (item != ItemKing.Item.Empty)
            {
                spawner.SpawnItem(item);
                yield return Patchable.System.WaitForIt(); // update the probabilities before deciding if we spawn the next item in the same prefab

                --numToSpawn;
                yield return StartCoroutine(Spawn(spawners, globalSpawnersList, category, numToSpawn));
                break;
            }
        }
    }

    /// <summary>
    /// Unpacks the constraint into a starting budget and per-item bounds for SpawnLoot.
    /// </summary>
    IEnumerator Spawn(List<ItemSpawner> globalSpawnersList, ItemKing.ItemCategory category, Accept accept, LootConstraint lootConstraint)
    {
        List<ItemSpawner> spawnersSubset = globalSpawnersList.Where(spawner => accept.Invoke(spawner)).ToList();
        var spawnSubset = this.StartCoroutine<object>(SpawnLoot(spawnersSubset, globalSpawnersList, category, lootConstraint.m_value, lootConstraint.m_MinValue, lootConstraint.m_MaxValue));
        yield return spawnSubset.coroutine;
    }

    /// <summary>
    /// Each call places at most one loot item, subtracts its score from remainingValue and
    /// recurses. It stops once the budget is zero or less, falls below minValue, or no spawner can
    /// supply an item.
    /// </summary>
    IEnumerator SpawnLoot(List<ItemSpawner> spawners, List<ItemSpawner> globalSpawnersList, ItemKing.ItemCategory category, int remainingValue, float minValue, float maxValue)
    {
        if(remainingValue > 0 && remainingValue >= minValue)
        {
            int numSpawners = spawners.Count;
            if(numSpawners > 0)
            {
                // For example, a budget of 300 with maxValue 600 gives a cap of 300, so no single
                // item can exceed what remains.
                float maxValueClamped = Mathf.Min((float)remainingValue, maxValue);
                // For example, a budget of 1000 over 4 spawners gives an ideal share of 250 each,
                // which MinLootValueToUse may use as the minimum item value.
                float idealShare = remainingValue / (float)numSpawners;

                // Find if any spawner is explicitly configured to spawn items and sum of probability of any one spawner to be chosen
                bool someoneMustSpawn = false;
                float probabilitySum = 0;
                foreach (ItemSpawner spawner in spawners)
                {
                    probabilitySum += spawner.GetProbability(category, MinLootValueToUse(minValue, idealShare, spawner), maxValueClamped);
                    someoneMustSpawn |= spawner.m_alwaysSpawn;
                }

                // Find the spawner chosen
                float rng = m_random.Range(0, probabilitySum);
                float currentSum = 0;
                int spawnerIndex = 0;
                bool chosen = false;

                for (spawnerIndex = 0; spawnerIndex < numSpawners; ++spawnerIndex)
                {
                    ItemSpawner spawnerCandidate = spawners[spawnerIndex];

                    // When any spawner has m_alwaysSpawn set, the first such spawner in list order
                    // is chosen and the random draw is ignored.
                    if (someoneMustSpawn)
                    {
                        chosen = spawnerCandidate.m_alwaysSpawn;
                    }
                    else
                    {
                        currentSum += spawnerCandidate.GetProbability(category, MinLootValueToUse(minValue, idealShare, spawnerCandidate), maxValueClamped);
                        // Weighted pick. With probabilities 0.2, 0.5 and 0.3 and a draw of 0.6,
                        // the running sum reaches 0.2 and then 0.7, so the second spawner is
                        // chosen. If every probability is zero, nothing exceeds the draw and no
                        // loot is spawned.
                        chosen = currentSum > rng;
                    }
                    
                    if (chosen)
                    {
                        break;
                    }
                }

                // For example, with 4 spawners and index 2 chosen, the loop tries 2, 3, 0 and then
                // 1.
                if (chosen)
                {
                    // Find the item chosen. Start at the random spawner and work forwards if it fails.
                    for (int i = 0; i < numSpawners; ++i)
                    {
                        ItemSpawner spawner = spawners[(spawnerIndex + i) % numSpawners];
                        ItemKing.Item item = spawner.ChooseRandomItem(category, MinLootValueToUse(minValue, idealShare, spawner), maxValueClamped, true);
                        if (item != ItemKing.Item.Empty)
                        {
                            // Update the lists to reduce the cost of successful spawns to prevent a single spawner
                            // grabbing all the available loot
                            spawners.Remove(spawner);
                            globalSpawnersList.Remove(spawner);

							PlayerScoreTracking.ScoreEvent scoreEvent = ItemKing.GetItemScoreEvent(item);
							// This score is what gets subtracted from the budget. For example, a
							// remaining 1000 and an item worth 250 leave 750 for the next call.
							int itemScore = PlayerScoreTracking.GetSharedMoney(scoreEvent);

                            // Spawn the item
                            spawner.SpawnItem(item);

                            // yield until we've registered the item
                            yield return Patchable.System.WaitForIt();

                            yield return StartCoroutine(SpawnLoot(spawners, globalSpawnersList, category, remainingValue - itemScore, minValue, maxValue));
                            break;
                        }
                    }
                }
            }
            else
            {
                // Reached only when loot budget remains but no accepted spawners are left.
                Debug.LogError("Couldn't spawn target loot amount. Need more loot spawners or to increase the value of individual spawners. Amount remaining: " + remainingValue);
            }
        }
    }

    /// <summary>
    /// Chooses the minimum item value to request from a spawner. With a level minimum of 50, an
    /// ideal share of 250 and a spawner range of 100 to 200, the share exceeds the range, so 200 is
    /// used. A range of 100 to 400 gives 250. A range of 300 to 500 falls through to 50. A level
    /// minimum of 300 always wins, because it exceeds the share.
    /// </summary>
    float MinLootValueToUse(float levelMin, float idealShareMin, ItemSpawner spawner)
    {
        if (levelMin > idealShareMin)
        {
            return levelMin;
        }
        if (idealShareMin >= spawner.m_lootMinValue && idealShareMin <= spawner.m_lootMaxValue)
        {
            return idealShareMin;
        }
        if (idealShareMin > spawner.m_lootMaxValue)
        {
            return spawner.m_lootMaxValue > levelMin ? spawner.m_lootMaxValue : levelMin;
        }
        return levelMin;
    }

    /// <summary>
    /// Filter used to select which spawners take part in a phase.
    /// </summary>
    delegate bool Accept(ItemSpawner spawner);
}
