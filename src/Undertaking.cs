/*
 * Models a challenge made of required requirements and fail requirements, where each requirement
 * counts stat events that pass its optional filters. LoadTuneableUndertakingData builds named
 * undertakings from a tuneable JSON file, and the copy constructor makes independent copies with
 * their own counters. StatsEventHappened passes each event for the owning player to both
 * requirement lists and then re-evaluates the outcome. A completed fail requirement marks the
 * undertaking Failed, while completing every required requirement marks it Completed.
 * ResetIfInProgress clears progress on undertakings that are not yet done so they can start over.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.TuneableData;
using UnityEngine;

public class Undertaking
{
    #region Nested Types
    public enum UndertakingDifficultyLevel
    {
        Bronze, //Easy
        Silver, //Medium
        Gold //Hard
    }

    /// <summary>
    /// One counted condition. The match flags say which filter fields are enforced.
    /// contextSensitiveStatValue defaults to -1, and its meaning depends on the event type: a
    /// minimum, an exact value, or "any".
    /// </summary>
    public class Requirement
    {
        public StatsEvent eventType;
        public int contextSensitiveStatValue = -1;
        public int timesRequired;
        public int timesHappened;
        /// <summary>
        /// Only GreedRoomLootCollected sets this, to the latest integer from the event. The copy
        /// constructor and the reset leave it untouched.
        /// </summary>
        public int? customProgressTracker;
        public bool UITracked;
        public bool completed;
        public string contextSensitiveStatString;

        public bool matchEnemyClassType;
        public ClassType.type enemyClassType;

        public bool matchItemInventorySlotType;
        public ItemKing.ItemInventorySlotType itemInventorySlotType;

        public bool matchItemType;
        public ItemKing.Item itemType;

        public bool matchDamageDealerType;
        public DamageDealer.DamageType damageType;

        public bool matchPlayStyleType;
        public ItemKing.ItemPlaystyle playStyleType;

        public Requirement()
        {
            //blank requirement
        }

        public Requirement(Requirement other)
        {
            // Copies field by field so a copied requirement counts separately from its source.
            eventType = other.eventType;
            timesRequired = other.timesRequired;
            timesHappened = other.timesHappened;
            UITracked = other.UITracked;
            completed = other.completed;
            contextSensitiveStatValue = other.contextSensitiveStatValue;
            contextSensitiveStatString = other.contextSensitiveStatString;
            matchEnemyClassType = other.matchEnemyClassType;
            enemyClassType = other.enemyClassType;
            matchItemInventorySlotType = other.matchItemInventorySlotType;
            itemInventorySlotType = other.itemInventorySlotType;
            matchItemType = other.matchItemType;
            itemType = other.itemType;
            matchDamageDealerType = other.matchDamageDealerType;
            damageType = other.damageType;
            matchPlayStyleType = other.matchPlayStyleType;
            playStyleType = other.playStyleType;
        }
    };
    #endregion

    #region Constructors

    public Undertaking()
    {
    }

    public Undertaking(Undertaking other)
    {
        m_UndertakingName = other.m_UndertakingName;
        m_undertakingDescriptionID = other.m_undertakingDescriptionID;
        m_rewardedCredits = other.m_rewardedCredits;
        Completed = other.Completed;
        PreviouslyCompleted = other.PreviouslyCompleted;
        Failed = other.Failed;
        UndertakingDifficulty = other.UndertakingDifficulty;
        Player = other.Player;

        // The requirement arrays are deep-copied so each copy tracks its own progress instead of
        // sharing counters with the template.
        int numRequiredRequirements = other.m_requiredRequirements.Length;
        Array.Resize(ref m_requiredRequirements, numRequiredRequirements);
        for (int i = 0; i < numRequiredRequirements; i++)
        {
            m_requiredRequirements[i] = new Requirement(other.m_requiredRequirements[i]);
            // Reference equality finds the source's UI-tracked requirement, and the copy at the
            // same index takes its place. If none matches, the field stays null.
            if (other.m_UITrackedRequirement == other.m_requiredRequirements[i])
            {
                m_UITrackedRequirement = m_requiredRequirements[i];
            }
        }

        int numFailRequirements = other.m_failRequirements.Length;
        Array.Resize(ref m_failRequirements, numFailRequirements);
        for (int i = 0; i < numFailRequirements; i++)
        {
            m_failRequirements[i] = new Requirement(other.m_failRequirements[i]);
        }
    }
    #endregion

    #region Fields and Properties
    public string m_UndertakingName { get; set; }
    /// <summary>
    /// Computed on each read by looking up the localised text for the stored description ID.
    /// </summary>
    public string m_UndertakingDescription { get { return GetLocalisedDescription(); } }
    public string m_undertakingDescriptionID;
    public int m_rewardedCredits { get; set; }
    public bool Completed { get; set; }
    public bool PreviouslyCompleted { get; set; }
    public bool Failed { get; set; }
    public UndertakingDifficultyLevel UndertakingDifficulty { get; set; }
    public PlayerControl Player { get; set; }
    /// <summary>
    /// Both arrays start empty so the loops and Length checks work on undertakings that define no
    /// requirements.
    /// </summary>
    public Requirement[] m_requiredRequirements = new Requirement[0];
    public Requirement m_UITrackedRequirement;
    public Requirement[] m_failRequirements = new Requirement[0];
    #endregion

    #region Public Functions
    public void StatsEventHappened(StatsEvent eventType, PlayerControl player, StatEventMetaData metaData)
    {
        // Finished undertakings ignore further events. PreviouslyCompleted ones never progress
        // again, even after ResetIfInProgress.
        if (PreviouslyCompleted || Completed || Failed)
        {
            return;
        }

        // An event without a player, or an undertaking without an owner, is always counted;
        // otherwise only the owning player's events count.
        if (player == null || Player == null || player == Player)
        {
            UpdateRequirementsCompletionStatus(m_requiredRequirements, eventType, metaData);
            // One event can advance both lists. The outcome check that follows looks at fail
            // requirements first.
            UpdateRequirementsCompletionStatus(m_failRequirements, eventType, metaData);
            UpdateUndertakingCompletionStatus();
        }
    }

    /// <summary>
    /// undertakings are completed regardless of meta data. this method reset any that are using meta data but have not completed
    /// for next wave
    /// </summary>
    public void ResetIfInProgress()
    {
        // Completed and previously completed undertakings keep their state. Others get Failed
        // cleared and all their counters zeroed.
        if (!Completed && !PreviouslyCompleted)
        {
            Failed = false;
            ResetRequirementCompleteStatus(m_requiredRequirements);
            ResetRequirementCompleteStatus(m_failRequirements);
        }
    }

    public static Dictionary<string, Undertaking> LoadTuneableUndertakingData(string undertakingsFile)
    {
        // Keys are undertaking names compared ordinally, so names that differ only in case are
        // separate entries.
        Dictionary<string, Undertaking> loadedUndertakings = new Dictionary<string, Undertaking>(StringComparer.Ordinal);

        TuneableReader tuneableReader = new TuneableReader(null);
        Dictionary<string, object> jsonFile = tuneableReader.ReadFile(undertakingsFile);
        if (jsonFile != null)
        {
            List<object> undertakings = null;
            // The file needs a top-level "Undertakings" list. Each element is an object mapping
            // undertaking names to their data, and one element may define several undertakings.
            TunableHelpers.TryGetValue(jsonFile, "Undertakings", out undertakings);
            if (undertakings != null)
            {
                for (int i = 0; i < undertakings.Count; i++)
                {
                    Dictionary<string, object> undertakingDict = undertakings[i] as Dictionary<string, object>;
                    foreach (KeyValuePair<string, object> keyValuePair in undertakingDict)
                    {
                        //Create the undertaking itself
                        Dictionary<string, object> singleUndertakingData = keyValuePair.Value as Dictionary<string, object>;
                        Undertaking undertaking = new Undertaking();

                        //undertaking description
                        object specificDatum;
                        singleUndertakingData.TryGetValue("UndertakingDescription", out specificDatum);
                        if(specificDatum != null)
                        {
                            undertaking.m_undertakingDescriptionID = (string)specificDatum;
                            // The name is only set when a description exists. Every entry
                            // therefore needs "UndertakingDescription" to get a non-null key at
                            // the Add below.
                            undertaking.m_UndertakingName = keyValuePair.Key;
                        }

                        //rewarded credits
                        singleUndertakingData.TryGetValue("RewardedCredits", out specificDatum);
                        if (specificDatum != null)
                        {
                            // Convert.ToInt32 accepts whichever numeric type the reader produced
                            // for the value.
                            int rewardedCredits = Convert.ToInt32(specificDatum);
                            undertaking.m_rewardedCredits = rewardedCredits;
                        }

                        //required requirements
                        singleUndertakingData.TryGetValue("RequiredRequirements", out specificDatum);
                        if (specificDatum != null)
                        {
                            List<Requirement> loadedRequirements = CreateRequirementsFromJson(specificDatum);
                            int numRequiredAdded = loadedRequirements.Count;

                            // For a freshly created undertaking the existing length is 0, so the
                            // loaded requirements fill the array from index 0.
                            int existingLength = undertaking.m_requiredRequirements.Length;
                            Array.Resize(ref undertaking.m_requiredRequirements, existingLength + numRequiredAdded);

                            for (int j = 0; j < numRequiredAdded; ++j)
                            {
                                undertaking.m_requiredRequirements[existingLength + j] = loadedRequirements[j];
                            }

                            // The first required requirement flagged UITracked becomes the tracked
                            // one. Fail requirements are never chosen, and with no flagged one the
                            // field stays null.
                            for (int j = 0, loadedRequirementsCount = loadedRequirements.Count; j < loadedRequirementsCount; j++)
                            {
                                Requirement requirement = loadedRequirements[j];
                                if (requirement.UITracked)
                                {
                                    undertaking.m_UITrackedRequirement = requirement;
                                    break;
                                }
                            }
                        }

                        //fail requirements
						singleUndertakingData.TryGetValue("FailRequirements", out specificDatum);
                        if (specificDatum != null)
                        {
                            List<Requirement> loadedRequirements = CreateRequirementsFromJson(specificDatum);
                            int numFailAdded = loadedRequirements.Count;

                            int existingLength = undertaking.m_failRequirements.Length;
                            Array.Resize(ref undertaking.m_failRequirements, existingLength + numFailAdded);

                            for (int j = 0; j < numFailAdded; ++j)
                            {
                                undertaking.m_failRequirements[existingLength + j] = loadedRequirements[j];
                            }
                        }

                        // Dictionary.Add throws on a duplicate name, so names must be unique
                        // across the whole file.
                        loadedUndertakings.Add(undertaking.m_UndertakingName, undertaking);
                    }
                }
            }
        }
        return loadedUndertakings;
    }

    private static List<Requirement> CreateRequirementsFromJson(object jsonObj)
    {
        List<Requirement> loadRequirements = new List<Requirement>();

        Dictionary<string, object> requirementsData = jsonObj as Dictionary<string, object>;
        // The requirements object maps arbitrary keys to requirement data. The keys are not used,
        // and the order follows the dictionary's enumeration.
        foreach (KeyValuePair<string, object> keyValuePair in requirementsData)
        {
            //Read data from json into an undertaking
            object specificRequirementDatum;
            Requirement requirement = new Requirement();
            Dictionary<string, object> requirementData = keyValuePair.Value as Dictionary<string, object>;

            requirementData.TryGetValue("Stat", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                string unsplitReward = (string)specificRequirementDatum;
                // Enum.Parse is case-sensitive and throws on an unknown name. A missing "Stat"
                // only logs an error, and the requirement is still added with the default
                // StatsEvent value.
                requirement.eventType = (StatsEvent)Enum.Parse(typeof(StatsEvent), unsplitReward);
            }
            else
            {
                Debug.LogError("Trying to load undertaking requirement with invalid requirement");
            }

            requirementData.TryGetValue("UITracked", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                // A direct cast, so "UITracked" must be a JSON boolean.
                bool undertakingTracked = (bool)specificRequirementDatum;
                requirement.UITracked = undertakingTracked;
            }

            requirementData.TryGetValue("TimesRequired", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                int timesRequired = Convert.ToInt32(specificRequirementDatum);
                requirement.timesRequired = timesRequired;
            }

            requirementData.TryGetValue("ContextSensitiveStatValue", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                int csstatValue = Convert.ToInt32(specificRequirementDatum);
                requirement.contextSensitiveStatValue = csstatValue;
            }

            requirementData.TryGetValue("ContextSensitiveStatString", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                string csstatString = (string)specificRequirementDatum;
                requirement.contextSensitiveStatString = csstatString;
            }

            requirementData.TryGetValue("ItemType", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                // The "ItemType" key sets the inventory slot filter, not the item filter. Each
                // optional filter turns on its match flag only when its key is present.
                requirement.itemInventorySlotType = (ItemKing.ItemInventorySlotType)Enum.Parse(typeof(ItemKing.ItemInventorySlotType), (string)specificRequirementDatum);
                requirement.matchItemInventorySlotType = true;
            }

            requirementData.TryGetValue("Item", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                requirement.itemType = (ItemKing.Item)Enum.Parse(typeof(ItemKing.Item), (string)specificRequirementDatum);
                requirement.matchItemType = true;
            }

            requirementData.TryGetValue("ClassType", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                requirement.enemyClassType = (ClassType.type)Enum.Parse(typeof(ClassType.type), (string)specificRequirementDatum);
                requirement.matchEnemyClassType = true;
            }

            requirementData.TryGetValue("DamageType", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                requirement.damageType = (DamageDealer.DamageType)Enum.Parse(typeof(DamageDealer.DamageType), (string)specificRequirementDatum);
                requirement.matchDamageDealerType = true;
            }

            requirementData.TryGetValue("PlayStyle", out specificRequirementDatum);
            if (specificRequirementDatum != null)
            {
                requirement.playStyleType = (ItemKing.ItemPlaystyle)Enum.Parse(typeof(ItemKing.ItemPlaystyle), (string)specificRequirementDatum);
                requirement.matchPlayStyleType = true;
            }

            loadRequirements.Add(requirement);
        }

        return loadRequirements;
    }

    private string GetLocalisedDescription()
    {
        string text = string.Empty;

        LocalisationID undertakingID = LocalisationID.ANTIQUE_BANK;
        // The text stays empty unless the stored description ID parses as a LocalisationID.
        if (ExtensionMethods.EnumExtensions.TryParse(undertakingID, m_undertakingDescriptionID, out undertakingID))
        {
            text = LocalisationSystem.GetText(undertakingID);
        }

        return text;
    }
    #endregion

    #region Private Functions
    private void UpdateRequirementsCompletionStatus(Requirement[] requirements, StatsEvent eventType, StatEventMetaData metaData)
    {
        // Already completed requirements stop counting. When timesRequired is 3, the third
        // matching event sets completed, and a value of 0 or less completes on the first match.
        for (int i = requirements.Length, iCount = 0; iCount < i; ++iCount)
        {
            Requirement requirement = requirements[iCount];
            if (requirement.eventType == eventType)
            {
                if (!requirement.completed)
                {
                    if (CheckStatMetaDataRequirement(requirement, eventType, metaData))
                    {
                        ++requirement.timesHappened;
                        if (requirement.timesHappened >= requirement.timesRequired)
                        {
                            requirement.completed = true;
                        }
                    }
                }
            }
        }
    }

    //an event that you need to test against additional meta data to know if an event requirement has completed
    private bool CheckStatMetaDataRequirement(Requirement requirement, StatsEvent eventType, StatEventMetaData metaData)
    {
        // Metadata is cast to the type each event is expected to carry, so a reporter sending
        // another type causes an InvalidCastException. Event types not listed here always pass.
        switch (eventType)
        {
            case StatsEvent.EscapedSuccessfully:
                EscapedSuccessfullyStatEventMetaData escapedMetaData = (EscapedSuccessfullyStatEventMetaData)metaData;

                // A stat value of 0 accepts any score. With a value of 5000, a score of 4800 fails
                // and 5000 passes.
                bool hasMetEscapeScore = requirement.contextSensitiveStatValue == 0 || escapedMetaData.m_score >= requirement.contextSensitiveStatValue;
                bool hasMetEscapeMissionType = true;
                if (!string.IsNullOrEmpty(requirement.contextSensitiveStatString))
                {
                    // The mission type name is parsed on every matching escape event.
                    MissionDB.MissionType expectedMissionType = (MissionDB.MissionType)Enum.Parse(typeof(MissionDB.MissionType), requirement.contextSensitiveStatString);
                    if (expectedMissionType != escapedMetaData.m_missionType)
                    {
                        hasMetEscapeMissionType = false;
                    }
                }

                return hasMetEscapeScore && hasMetEscapeMissionType;

            case StatsEvent.EnemyKilledByExplosive:
                IntegerAndItemMetaData integerAndItemMetaData = (IntegerAndItemMetaData)metaData;

                // With the default of -1, any count of -1 or more passes.
                bool integerCheck = integerAndItemMetaData.m_integer >= requirement.contextSensitiveStatValue;
                bool itemTypeCheck = !requirement.matchItemType || requirement.itemType == integerAndItemMetaData.m_itemType;

                return integerCheck && itemTypeCheck;
            case StatsEvent.EnemyKilled:
                EnemyKilledStatEventMetaData enemyData = (EnemyKilledStatEventMetaData)metaData;

                bool enemyClassTypeCheck = !requirement.matchEnemyClassType || requirement.enemyClassType == enemyData.m_enemyClassType;
                // Each "!match ||" check short-circuits, so the damage dealer is only read when
                // one of its filters is switched on.
                bool itemInventorySlotTypeCheck = !requirement.matchItemInventorySlotType || requirement.itemInventorySlotType == enemyData.m_damageDealer.ItemInventorySlotType;
                bool itemCheck = !requirement.matchItemType || requirement.itemType == enemyData.m_damageDealer.ItemType;
                bool behaviourNameCheck = string.IsNullOrEmpty(requirement.contextSensitiveStatString) || requirement.contextSensitiveStatString == enemyData.m_behaviourName;
                bool damageTypeCheck = !requirement.matchDamageDealerType || requirement.damageType == enemyData.m_damageDealer.CurrentDamageType;
                
                return enemyClassTypeCheck && itemInventorySlotTypeCheck && itemCheck && behaviourNameCheck && damageTypeCheck;
            case StatsEvent.LVTCollected:
                //Its also a "maxStacks" but the way tuneable works we can't pull out raw element pairs we can only send objects
                IntegerStatEventMetaData lvtIntegerData = (IntegerStatEventMetaData)metaData;

                // With the default -1, any LVT counts. Otherwise only an exact value matches, so a
                // requirement of 3 ignores an event carrying 2 or 4.
                if(requirement.contextSensitiveStatValue == -1) //only bank required
                {
                    return true;
                }

                return lvtIntegerData.m_integer == requirement.contextSensitiveStatValue;
            case StatsEvent.GreedRoomLootCollected:
                IntegerStatEventMetaData greedData = (IntegerStatEventMetaData)metaData;
                // The latest loot value is recorded before the threshold check, even when the
                // check then fails.
                requirement.customProgressTracker = greedData.m_integer;

                return IntegerMetaDataIsGreaterThanOrEqualToContextSensitiveStatValue(requirement, metaData);
            case StatsEvent.HVTCompleted:
            case StatsEvent.MVTCompleted:
                return StringMetaDataIsEqualToContextSensitiveStatValue(requirement, metaData);
            case StatsEvent.TakeDown:
                // Without a string filter the check passes without casting, so TakeDown metadata
                // may be of any type then.
                if (!string.IsNullOrEmpty(requirement.contextSensitiveStatString))
                {
                    return StringMetaDataIsEqualToContextSensitiveStatValue(requirement, metaData);
                }

                return true;
            case StatsEvent.NewTier:
                return IntegerMetaDataIsGreaterThanOrEqualToContextSensitiveStatValue(requirement, metaData);
            case StatsEvent.GunKill:
                IntegerAndItemMetaData gunKillIntegerAndItemMetaData = (IntegerAndItemMetaData)metaData;

                bool gunKillIntegerCheck = gunKillIntegerAndItemMetaData.m_integer >= requirement.contextSensitiveStatValue;
                bool gunKillItemTypeCheck = !requirement.matchItemType || requirement.itemType == gunKillIntegerAndItemMetaData.m_itemType;

                return gunKillIntegerCheck && gunKillItemTypeCheck;
            case StatsEvent.ItemUsed:
            case StatsEvent.MoneyCounterDestroyed:
                IntegerAndItemMetaData itemUsedIntegerAndItemMetaData = (IntegerAndItemMetaData)metaData;

                bool itemUsedItemCheck = !requirement.matchItemType || requirement.itemType == itemUsedIntegerAndItemMetaData.m_itemType;
                // The play style is derived from the event's item type and is not sent in the
                // metadata.
                bool itemUsedItemPlayStyleCheck = !requirement.matchPlayStyleType || requirement.playStyleType == ItemKing.GetItemPlaystyle(itemUsedIntegerAndItemMetaData.m_itemType);
                bool itemUsedNumUsedCheck = itemUsedIntegerAndItemMetaData.m_integer >= requirement.contextSensitiveStatValue;

                return itemUsedItemCheck && itemUsedItemPlayStyleCheck && itemUsedNumUsedCheck;
            case StatsEvent.LootCreditsCollected:
                return IntegerMetaDataIsGreaterThanOrEqualToContextSensitiveStatValue(requirement, metaData);
            case StatsEvent.CarryablesTakenOutOfLevel:
                return IntegerMetaDataIsGreaterThanOrEqualToContextSensitiveStatValue(requirement, metaData);
            case StatsEvent.UndamagedKillStreak:
                return IntegerMetaDataIsGreaterThanOrEqualToContextSensitiveStatValue(requirement, metaData);
            default:
                return true;
        }
    }

    private bool IntegerMetaDataIsGreaterThanOrEqualToContextSensitiveStatValue(Requirement requirement, StatEventMetaData metaData)
    {
        IntegerStatEventMetaData integerData = (IntegerStatEventMetaData)metaData;
        // Passes at or above the threshold. With the default of -1, any non-negative integer
        // passes.
        return integerData.m_integer >= requirement.contextSensitiveStatValue;
    }

    private bool StringMetaDataIsEqualToContextSensitiveStatValue(Requirement requirement, StatEventMetaData metaData)
    {
        StringStatEventMetaData stringData = (StringStatEventMetaData)metaData;
        // An empty required string matches any metadata string.
        return (stringData.m_string == requirement.contextSensitiveStatString || string.IsNullOrEmpty(requirement.contextSensitiveStatString));
    }

    private void UpdateUndertakingCompletionStatus()
    {
        // Fail requirements are checked first, so an event that completes both a fail and the last
        // required requirement marks the undertaking Failed.
        for (int i = 0; i < m_failRequirements.Length; ++i)
        {
            Requirement failRequirement = m_failRequirements[i];
            if (failRequirement.completed)
            {
                Failed = true;
                return;
            }
        }

        // With no required requirements, the first event processed without a failure marks the
        // undertaking Completed.
        for (int i = 0; i < m_requiredRequirements.Length; ++i)
        {
            Requirement requirement = m_requiredRequirements[i];
            if (!requirement.completed)
            {
                return;
            }
        }

        Completed = true;
    }

    private void ResetRequirementCompleteStatus(Requirement[] requirements)
    {
        // Clears the counts and completion flags but leaves customProgressTracker as it was.
        for (int i = requirements.Length, iCount = 0; iCount < i; ++iCount)
        {
            Requirement requirement = requirements[iCount];
            requirement.timesHappened = 0;
            requirement.completed = false;
        }
    }
    #endregion
}
