/*
 * Awards PlayStation trophies for undertakings whose names match a Trophy enum member, through
 * SonyNpMain. Each member carries a TrophyAttribute with its Sony NP trophy ID. GetSonyNpTrophyID
 * reads that ID through the shared EnumCacheContiguous and EnumHelpers, returning -1 if the lookup
 * throws. PrePopulateTrophyCache reads the cache and attribute for every value ahead of time.
 * Award parses the undertaking's name into the enum, refuses the platinum trophy and passes any
 * other match to SonyNpMain.
 */
using System;
using UnityEngine;

public class TrophySystem : MonoBehaviour, IAchievementsImplementer
{
    // This is used as a lookup table via an enum.
    // Each item is order sensitive, do not reorganize.
    public enum Trophy
    {
        /// <summary>
        /// GetSonyNpTrophyID returns this attribute value rather than the member's position; for
        /// the current members the two are the same, 0 to 31.
        /// </summary>
        [TrophyAttribute(0)]
        AllTrophies,

        [TrophyAttribute(1)] 
        FirstMissionHVTCompleted,

        [TrophyAttribute(2)] 
        Bank1HVTCompleted,

        [TrophyAttribute(3)] 
        Bank2HVTCompleted,

        [TrophyAttribute(4)] 
        Bank3HVTCompleted,

        [TrophyAttribute(5)] 
        AllMVTs,

        [TrophyAttribute(6)] 
        AllHVTs,

        [TrophyAttribute(7)] 
        AllJobs,

        [TrophyAttribute(8)] 
        TwoLootbagEscape,

        [TrophyAttribute(9)] 
        Rank5,

        [TrophyAttribute(10)] 
        Rank10,

        [TrophyAttribute(11)] 
        Rank15,

        [TrophyAttribute(12)] 
        AllArtifacts,

        [TrophyAttribute(13)] 
        AnyUpgrade,

        [TrophyAttribute(14)] 
        Ghost,

        [TrophyAttribute(15)] 
        Sabotage,

        [TrophyAttribute(16)] 
        Assassinate,

        [TrophyAttribute(17)] 
        DestroyMoneyCounter,

        [TrophyAttribute(18)] 
        RemoteMine,

        [TrophyAttribute(19)] 
        ThrowingKnife,

        [TrophyAttribute(20)] 
        SawnOffMultiKill,

        [TrophyAttribute(21)] 
        MP5,

        [TrophyAttribute(22)] 
        Interrogate,

        [TrophyAttribute(23)] 
        HackTool10Times,

        [TrophyAttribute(24)] 
        ExplosiveDoorBlowUp,

        [TrophyAttribute(25)] 
        HitSquad,

        [TrophyAttribute(26)] 
        StopAlarm,

        [TrophyAttribute(27)] 
        TakedownDistraction,

        [TrophyAttribute(28)] 
        StunnedMeleeKill,

        [TrophyAttribute(29)] 
        RadioJammer5Times,

        [TrophyAttribute(30)]
        GameComplete,

        [TrophyAttribute(31)]
        AllToolsAndUpgrades,
    }

    // This is something of a special case as the platinum trophy is award through addToTotalTrophy
    private const int platinumTrophy = 0;

    bool IAchievementsImplementer.Award(Undertaking undertaking, UserManager.Player player)
    {
        try
        {
            // Enum.Parse is case-sensitive; an unknown or null name throws an ArgumentException,
            // caught below. For example, "Rank5" parses to 9.
            var trophyTypeValue = (int)Enum.Parse(typeof(Trophy), undertaking.m_UndertakingName);

            // A name that parses to AllTrophies (0) skips the award and returns false.
            if (trophyTypeValue != platinumTrophy)
            {
                if (SonyNpMain.Instance != null)
                {
                    SonyNpMain.Instance.AwardTrophy((Trophy)trophyTypeValue, player);
                }

                // Returns true even when SonyNpMain.Instance is null, so true means a non-platinum
                // trophy matched, not that one was granted.
                return true;
            }
        }
        catch (ArgumentException)
        {
            Debug.LogError("TrophySystem.AwardTrophy given an undertaking whose name isn't in the trophy enum. Undertaking is called " + undertaking.m_UndertakingName , this);
        }

        return false;
    }

    #region Attributes

    /// <summary>
    /// Attached to each Trophy member and read back through EnumHelpers.GetAttribute.
    /// </summary>
    public class TrophyAttribute : Attribute
    {
        public TrophyAttribute(Int32 sonyNpTrophyID)
        {
            this.sonyNpTrophyID = sonyNpTrophyID;
        }

        public Int32 sonyNpTrophyID { get; private set; }
    }

    #endregion

    /// <summary>
    /// Shared across all instances; both static methods go through it to turn an int index into the
    /// boxed enum value.
    /// </summary>
    public static EnumCacheContiguous<Trophy> TrophyCache = new EnumCacheContiguous<Trophy>();

    public static void PrePopulateTrophyCache()
    {
        // Walks indices 0 to count-1, which covers every member only while the Trophy values stay
        // contiguous from 0; today there are 32 members, so indices 0 to 31.
        int valueCount = Enum.GetValues(typeof(Trophy)).Length;

        for (int i = 0; i < valueCount; ++i)
        {
            Enum trophy = TrophyCache.Get(i);

            var attr = EnumHelpers.GetAttribute<TrophyAttribute>(ref trophy).sonyNpTrophyID;
        }
    }

    public static int GetSonyNpTrophyID(Trophy trophy)
    {
        int trophyID;

        // Any exception from the cache or the attribute lookup is logged, and the method returns
        // -1 instead of an ID.
        try
        {
            Enum enumValue = TrophyCache.Get((int)trophy);
            trophyID = EnumHelpers.GetAttribute<TrophyAttribute>(ref enumValue).sonyNpTrophyID;

        }
        catch(Exception e)
        {
            Debug.LogException(e);
            trophyID = -1;
        }

        return trophyID;
    }
}
