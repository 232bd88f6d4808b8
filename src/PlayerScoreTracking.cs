/*
 * Tracks money, XP, objective completions and end-of-mission credits for each player slot and for
 * one shared record during a level. Score events and tiers carry default values in attributes on
 * their enums, and level data read on load can replace those defaults through static override
 * tables. Gameplay code reports events through AddScore, AddScoreMultiplied, RemoveScore and
 * SetObjectiveComplete. These route shared money to the shared PlayerScoreData, and individual
 * money and XP to the player found by net view ID. Level-load notifications drive the lifecycle:
 * Unloading drops registered objectives, and Loaded resets all totals, lifts the load-time scoring
 * block and reads overrides and objective descriptions. Credit queries and AwardCredits then
 * combine loot totals, objective completions and job rewards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements ILevelState so the level loader can notify it. Each instance holds its own player
/// records, but the override tables, enum caches and objective credit amounts are static and shared
/// by every instance.
/// </summary>
public class PlayerScoreTracking : MonoBehaviour, ILevelState
{
    #region LevelLoadingMessages

    /// <summary>
    /// Only Unloading and Loaded are acted on. On Loaded, Reset(true) runs first because it sets
    /// m_blockScoringUntilLevelLoad, and clearing that flag afterwards is what re-enables scoring.
    /// ReadLevelData then refills the descriptions that Reset has just emptied.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        if (state == LevelData.LevelLoadState.Unloading)
        {
            // Registered Objective components belong to the level being left. Reset does not clear
            // m_objectives, so this is the only place they are dropped before the next level
            // registers its own.
            ClearRegisteredObjectives();
        }
        
        if (state == LevelData.LevelLoadState.Loaded)
        {
            Reset(true);
            m_blockScoringUntilLevelLoad = false;
            ReadLevelData();
        }
    }

    #endregion

    #region EditorSupport

    /// <summary>
    /// Reads each attribute field of every ScoreEvent into a local that is then discarded, so the
    /// only effect is whatever ScoreEventCache.Get and EnumHelpers.GetAttribute do themselves. The
    /// loop passes indices 0 to count-1, which match ScoreEvent's values because no member sets one
    /// explicitly.
    /// </summary>
    public static void PrePopulateScoreEventCache()
    {
        int numScoreEnumValues = Enum.GetValues(typeof (ScoreEvent)).Length;
        for (int index = 0; index < numScoreEnumValues; index++)
        {
            Enum scoreEvent = ScoreEventCache.Get(index);
            string name = EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEvent).Name;
            int sharedMoney = EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEvent).SharedMoney;
            int individualMoney = EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEvent).IndividualMoney;
            int xp = EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEvent).XP;
            int repeatXP = EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEvent).RepeatXP;
            ScoreCategory category = EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEvent).Category;
        }
    }

    /// <summary>
    /// Uses the same pattern for Tier: indices 0 to 14 are visited, and each attribute field is
    /// read and thrown away.
    /// </summary>
    public static void PrePopulateTierCache()
    {
        int numTierEnumValues = Enum.GetValues(typeof(Tier)).Length;
        for (int index = 0; index < numTierEnumValues; index++)
        {
            Enum tier = TierCache.Get(index);
            string name = EnumHelpers.GetAttribute<TierAttribute>(ref tier).Name;
            int lowerXPBound = EnumHelpers.GetAttribute<TierAttribute>(ref tier).LowerXPBound;
            LocalisationID unlockString = EnumHelpers.GetAttribute<TierAttribute>(ref tier).UnlockString;
        }
    }

    #endregion

    #region Scores & XP

    /// <summary>
    /// Player number -1. It falls outside the 0-based slot range that AddScoreMultiplied and
    /// SetObjectiveComplete check for, so neither of them treats it as a player slot.
    /// </summary>
    public const UserManager.PlayerNumber SharedScore = (UserManager.PlayerNumber) (-1);

    /// <summary>
    /// Compares ScoreCategory values directly and hashes each one to its integer value, so every
    /// member gets a distinct hash. The instance is created on first use of Default and reused
    /// after that.
    /// </summary>
    private class ScoreCategoryEqualityComparer : IEqualityComparer<ScoreCategory>
    {
        private static ScoreCategoryEqualityComparer defaultInstance;
        public static ScoreCategoryEqualityComparer Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new ScoreCategoryEqualityComparer();
                }
                return defaultInstance;
            }
        }

        public bool Equals(ScoreCategory x, ScoreCategory y)
        {
            return x == y;
        }

        public int GetHashCode(ScoreCategory obj)
        {
            return (int)obj;
        }
    }
    /// <summary>
    /// Picks the XP bucket for an event's category in AddScoreMultiplied. Categories mapped to
    /// XPCategory.NumCategories have their XP dropped, because PlayerScoreData.AddXP ignores that
    /// index. NumCategories is itself a key, so an event with no category, whose lookup gives
    /// NumCategories, does not throw KeyNotFoundException here.
    /// </summary>
    public static Dictionary<ScoreCategory, XPCategory> ScoreCategoryToXPCategory = new Dictionary<ScoreCategory, XPCategory>(ScoreCategoryEqualityComparer.Default)
	{
        {ScoreCategory.Objectives, XPCategory.Objectives},
	    {ScoreCategory.Weapons, XPCategory.NumCategories},
	    {ScoreCategory.Collectables, XPCategory.Loot},
	    {ScoreCategory.CarryItems, XPCategory.Loot},
	    {ScoreCategory.Kills, XPCategory.NumCategories},
	    {ScoreCategory.Takedowns, XPCategory.NumCategories},
	    {ScoreCategory.Bonus, XPCategory.Bonus},
	    {ScoreCategory.CoOp, XPCategory.NumCategories},
	    {ScoreCategory.Time, XPCategory.NumCategories},
	    {ScoreCategory.Punishment, XPCategory.NumCategories},
        {ScoreCategory.NumCategories, XPCategory.NumCategories},
	};

    /// <summary>
    /// Every attribute lookup below indexes this cache by (int)ScoreEvent.
    /// </summary>
    public static EnumCacheContiguous<ScoreEvent> ScoreEventCache = new EnumCacheContiguous<ScoreEvent>();
    /// <summary>
    /// Each member's attribute gives its defaults. Shared money goes to the team record, while
    /// individual money and XP go to the player who caused the event; repeat XP replaces XP when
    /// the caller sets useRepeatXP. Members take values from 0 upward in declaration order, so
    /// inserting one shifts every later value the caches index by.
    /// </summary>
    public enum ScoreEvent
    {
        /// <summary>
        /// An objective completion gives XP but no money unless a level override supplies money or
        /// credits. The repeat value is also 6000, so a second completion earns the same XP as the
        /// first.
        /// </summary>
        [ScoreEventAttribute("Objective_Primary", sharedMoney: 0, individualMoney: 0, xp: 6000, repeatXP: 6000, category: ScoreCategory.Objectives)]      
        ObjectivePrimary,
        [ScoreEventAttribute("Objective_Secondary", sharedMoney: 0, individualMoney: 0, xp: 600, repeatXP: 600, category: ScoreCategory.Objectives)]
        ObjectiveSecondary,
        [ScoreEventAttribute("Objective_Bonus", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Objectives)]
        ObjectiveBonus,
        
        /// <summary>
        /// These Weapons events pay nothing, but they still matter: PlayerScoreData.AddMoney counts
        /// HitEnemy and HitObject as hits and WeaponMiss as a miss, which feeds the player's
        /// GetAccuracy.
        /// </summary>
        [ScoreEventAttribute("Hit_Enemy", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Weapons)]
        HitEnemy,
        [ScoreEventAttribute("Hit_Object", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Weapons)]
        HitObject,
        [ScoreEventAttribute("Weapon_Miss", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Weapons)]
        WeaponMiss, 

        /// <summary>
        /// Collectables money goes to the shared record by default. GetLootCredits later divides
        /// that category's total by the loot-score-per-credit ratio.
        /// </summary>
        [ScoreEventAttribute("Diamonds", sharedMoney: 50000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
		Diamonds,
        [ScoreEventAttribute("Cash", sharedMoney: 5000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
		Cash,
        [ScoreEventAttribute("Jewellery", sharedMoney: 10000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
		Jewellery,
        /// <summary>
        /// CarryItems is summed separately from Collectables and paid out through
        /// GetCarryableCredits.
        /// </summary>
        [ScoreEventAttribute("Gold_Bag", sharedMoney: 25000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.CarryItems)]
		GoldBag,
             
        /// <summary>
        /// Kill events pay the player who scored them. Their XP is 0, and Kills maps to no XP
        /// bucket anyway.
        /// </summary>
        [ScoreEventAttribute("Kill_Class1", sharedMoney: 0, individualMoney: 1000, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        KillClass1,
        [ScoreEventAttribute("Kill_Class2", sharedMoney: 0, individualMoney: 1250, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        KillClass2,
        [ScoreEventAttribute("Kill_Class3", sharedMoney: 0, individualMoney: 2500, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        KillClass3,
        [ScoreEventAttribute("Kill_Class4", sharedMoney: 0, individualMoney: 3000, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        KillClass4,
        /// <summary>
        /// A negative amount subtracts from the player's Kills total, so both the category total
        /// and the overall money can drop below zero.
        /// </summary>
        [ScoreEventAttribute("Kill_NPC", sharedMoney: 0, individualMoney: -200, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        KillNPC,

        /// <summary>
        /// The parameterless attribute names the event Unused and gives it category NumCategories,
        /// so AddScoreMultiplied records neither money nor XP for these members.
        /// </summary>
        [ScoreEventAttribute()]
        TakedownClass1,
        [ScoreEventAttribute()]
        TakedownClass2,
        [ScoreEventAttribute()]
        TakedownClass3,
        [ScoreEventAttribute()]
        TakedownClass4,
        [ScoreEventAttribute()]
        TakedownNPC,

        /// <summary>
        /// Category NumCategories makes this event a no-op in AddScoreMultiplied. It is also
        /// AddMoney's default scoreEvent, for which no shot is counted.
        /// </summary>
        [ScoreEventAttribute("NoScore", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.NumCategories)]
        NoScore,

        [ScoreEventAttribute("Hit_Friendly", sharedMoney: 0, individualMoney: -250, xp: 0, repeatXP: 0, category: ScoreCategory.Weapons)]  
        HitFriendly,
        [ScoreEventAttribute()]
        HitNPC,
        [ScoreEventAttribute()]
        KillFriendly,
        
		[ScoreEventAttribute("SmallCash", sharedMoney: 1020, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
		SmallCash,
        [ScoreEventAttribute("MedCash", sharedMoney: 2000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
		MedCash,
        [ScoreEventAttribute("Kill_Assassinate_NPC", sharedMoney: 0, individualMoney: 1000, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        KillAssassinateNPC,
        [ScoreEventAttribute("Interrogate_Player", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        InterrogatePlayer,
        [ScoreEventAttribute("Player_Hit", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Weapons)]
        PlayerHit,
        [ScoreEventAttribute("Player_Downed", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        PlayerDowned,
        [ScoreEventAttribute("Player_Died", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        PlayerDied,
        [ScoreEventAttribute("Player_Seen_Camera", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        PlayerSeenByCamera,
        [ScoreEventAttribute("Alarm_Triggered", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        AlarmTriggered,
        [ScoreEventAttribute("Lasers_Triggered", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        LasersTriggered,
        [ScoreEventAttribute("Turrets_Triggered", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        TurretsTriggered,
        /// <summary>
        /// Bonus events pay shared money, and Bonus is one of the few categories that maps to an XP
        /// bucket.
        /// </summary>
        [ScoreEventAttribute("Not_Seen_Bonus", sharedMoney: 100000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Bonus)]
        NotSeenBonus,
        [ScoreEventAttribute("No_Alarms_Bonus", sharedMoney: 25000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Bonus)]
        NoAlarmsBonus,
        [ScoreEventAttribute("No_Damage_Bonus", sharedMoney: 50000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Bonus)]
        NoDamageBonus,
        [ScoreEventAttribute("Clean_Break_Bonus", sharedMoney: 50000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Bonus)]
        CleanBreakBonus,
        [ScoreEventAttribute("Escaped_Bonus", sharedMoney: 10000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.CoOp)]
        EscapedBonus,
        [ScoreEventAttribute("Takedown_Kill", sharedMoney: 0, individualMoney: 5000, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        TakedownKill,
        [ScoreEventAttribute("Silent_Kill", sharedMoney: 0, individualMoney: 1000, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        SilentKill,
        [ScoreEventAttribute("Explosive_Kill", sharedMoney: 0, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        ExplosiveKill,
        [ScoreEventAttribute("Under_Par_Bonus", sharedMoney: 100, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Time)]
        UnderParBonus,
        [ScoreEventAttribute("Kill_Class5", sharedMoney: 0, individualMoney: 4000, xp: 0, repeatXP: 0, category: ScoreCategory.Kills)]
        KillClass5,
        /// <summary>
        /// A negative shared amount: with the default multiplier of 1, it takes 10000 off the
        /// team's Punishment total.
        /// </summary>
        [ScoreEventAttribute("DeathPenalty", sharedMoney: -10000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Punishment)]
        DeathPenalty,
        /// <summary>
        /// The only event outside the objectives with default XP; that XP goes to the Bonus bucket.
        /// </summary>
        [ScoreEventAttribute("ShowedUpAndPlayed", sharedMoney: 0, individualMoney: 0, xp: 100, repeatXP: 100, category: ScoreCategory.Bonus)]
        ShowedUpAndPlayed,

        /// <summary>
        /// Cash pickups in Collectables. Their values reach GetLootCredits through GetSharedMoney,
        /// so a level override changes what they pay.
        /// </summary>
        [ScoreEventAttribute("CashJunk1", sharedMoney: 1100, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashJunk1,
        [ScoreEventAttribute("CashJunk2", sharedMoney: 1005, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashJunk2,
        [ScoreEventAttribute("CashJunk3", sharedMoney: 1015, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashJunk3,
        [ScoreEventAttribute("CashJunk4", sharedMoney: 1000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashJunk4,

        [ScoreEventAttribute("CashElectronics1", sharedMoney: 1250, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashElectronics1,
        [ScoreEventAttribute("CashElectronics2", sharedMoney: 1800, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashElectronics2,

        [ScoreEventAttribute("CashJewellery1", sharedMoney: 2000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashJewellery1,
        [ScoreEventAttribute("CashJewellery2", sharedMoney: 5000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashJewellery2,

        [ScoreEventAttribute("CashValuables1", sharedMoney: 3000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashValuables1,
        [ScoreEventAttribute("CashValuables2", sharedMoney: 3500, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashValuables2,

        [ScoreEventAttribute("CashSafe1", sharedMoney: 7500, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafe1,
        [ScoreEventAttribute("CashSafe2", sharedMoney: 8000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafe2,
        [ScoreEventAttribute("CashSafe3", sharedMoney: 10000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafe3,
        [ScoreEventAttribute("CashSafe4", sharedMoney: 11000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafe4,

        [ScoreEventAttribute("CashSafeHigh1", sharedMoney: 18000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafeHigh1,
        [ScoreEventAttribute("CashSafeHigh2", sharedMoney: 22000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafeHigh2,
        [ScoreEventAttribute("CashSafeHigh3", sharedMoney: 25000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafeHigh3,
        [ScoreEventAttribute("CashSafeHigh4", sharedMoney: 27500, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]
        CashSafeHigh4,
        [ScoreEventAttribute("CashSafeHigh5", sharedMoney: 50000, individualMoney: 0, xp: 0, repeatXP: 0, category: ScoreCategory.Collectables)]        
        CashSafeHigh5,
	}

    /// <summary>
    /// Indexes the money arrays in PlayerScoreData. NumCategories is both the array length and the
    /// marker for no category.
    /// </summary>
    public enum ScoreCategory
    {
        Objectives,
        Weapons,
        Collectables,
		CarryItems,
        Kills,
        Takedowns,
        Bonus,
	    CoOp,
	    Time,
	    Punishment,
        NumCategories,
    }

    /// <summary>
    /// Indexes the XP arrays, and NumCategories marks XP to discard. Jobs is reached only through
    /// AddCredits, never through ScoreCategoryToXPCategory.
    /// </summary>
    public enum XPCategory
    {
        Objectives,
        Loot,
        Jobs,
        Bonus, 
        NumCategories, 
    }

    /// <summary>
    /// Holds the totals for one player slot, or for the shared record when Init is given an invalid
    /// number. It keeps money per ScoreCategory, XP per XPCategory, shot counts and job credits. It
    /// also keeps two completion tables per ObjectiveType: one with every completion and one with
    /// only those not marked as cheating.
    /// </summary>
    public class PlayerScoreData
    {
        public PlayerScoreData()
        {
            // Jagged arrays with one row per ObjectiveType. Each row is indexed by mission id and
            // grown on demand by CheckResizeObjectivesCompleteArray.
            m_completedObjectives_PossiblyCheating = new bool[(int) ObjectiveType.NumObjectiveTypes][];
            m_completedObjectives_Validated = new bool[(int)ObjectiveType.NumObjectiveTypes][];
            for (int objectiveTypeIndex = 0; objectiveTypeIndex < (int)ObjectiveType.NumObjectiveTypes; ++objectiveTypeIndex)
            {
                m_completedObjectives_PossiblyCheating[objectiveTypeIndex] = new bool[0];
                m_completedObjectives_Validated[objectiveTypeIndex] = new bool[0];
            }
            // Field initializers have already created the money and XP arrays, so Reset can zero
            // them here.
            Reset();
        }

        /// <summary>
        /// Exposes only the validated table, so completions recorded with cheating true are not
        /// visible through it.
        /// </summary>
        public bool[][] CompletedObjectives
        {
            get { return this.m_completedObjectives_Validated; }
            set
            {
                m_completedObjectives_Validated = value;
            }
        }

        public int[] TotalMoneyArray
        {
            get { return m_totalMoneyArray; }
            set { m_totalMoneyArray = value; }
        }

        public int[] TotalXPArray
        {
            get { return m_totalXPArray; }
            set { m_totalXPArray = value; }
        }

        public int CreditsForJobs
        {
            get { return m_creditsForJobs; }
            set { m_creditsForJobs = value; }
        }

        /// <summary>
        /// Set for every completion.
        /// </summary>
        private bool[][] m_completedObjectives_PossiblyCheating;
        /// <summary>
        /// Set only when a completion is recorded with cheating false; callers pass
        /// ScoringBlocked() as that flag.
        /// </summary>
        private bool[][] m_completedObjectives_Validated;

        private int[] m_totalMoneyArray = new int[(int)ScoreCategory.NumCategories];
        private int[] m_totalXPArray = new int[(int)XPCategory.NumCategories];

        private int m_creditsForJobs;

        private int m_weaponHits;
        private int m_weaponMisses;

        private UserManager.PlayerNumber m_playerNumber;
        /// <summary>
        /// AddCredits and HasCompletedObjectiveBefore read or write this profile object, while
        /// every other total lives only in this instance.
        /// </summary>
        private PlayerStats m_playerStats;

        /// <summary>
        /// Looks up PlayerStats with silentFail. When there is no manager or player, m_playerStats
        /// stays null and the profile queries return 0 or false.
        /// </summary>
        public void Init(UserManager.PlayerNumber playerNumber)
        {
            m_playerNumber = playerNumber;
            // Cleared first, so a re-Init whose lookup fails keeps no stats from an earlier
            // lookup.
            m_playerStats = null;
            UserManager userManager = UserManager.Instance;
            if (userManager != null)
            {
                UserManager.Player player = userManager.GetPlayer(playerNumber, silentFail: true);
                if (player != null)
                {
                    m_playerStats = player.PlayerStats;
                }
            }
        }

        /// <summary>
        /// Sums all categories, and negative events can make the result negative. Example: Cash
        /// 5000 plus DeathPenalty -10000 gives -5000.
        /// </summary>
        public int TotalMoney
        {
            get
            {
                int totalMoney = 0;
                foreach(int money in m_totalMoneyArray)
                {
                    totalMoney += money;
                }

                return totalMoney;
            }
        }

        /// <summary>
        /// NumCategories returns 0 instead of indexing past the end of the array.
        /// </summary>
        public int GetTotalMoneyForCategory(ScoreCategory category)
        {
            if (category < ScoreCategory.NumCategories)
                return m_totalMoneyArray[(int) category];

            return 0;
        }

        public int GetCreditsForJobs()
        {
            return m_creditsForJobs;
        }

        public int TotalXP
        {
            get
            {
                int total = 0;
                foreach (int xp in m_totalXPArray)
                {
                    total += xp;
                }

                return total;
            }
        }

        /// <summary>
        /// NumCategories returns 0, just as in GetTotalMoneyForCategory.
        /// </summary>
        public int GetTotalXPForCategory(XPCategory category)
        {
            if (category < XPCategory.NumCategories)
                return m_totalXPArray[(int) category];

            return 0;
        }

        public int GetXPAtMissionStart()
        {
            if (m_playerStats != null)
            {
                return m_playerStats.GetXPAtMissionStart();
            }

            return 0;
        }

        public int GetProfileXP()
        {
            if (m_playerStats != null)
            {
                return m_playerStats.GetCurrentXP();
            }

            return 0;
        }

        /// <summary>
        /// Returns the hit percentage truncated toward zero. Example: 2 hits and 1 miss give
        /// 2/3*100 = 66.67, returned as 66. With no shots it returns 0 rather than dividing by
        /// zero.
        /// </summary>
        public int GetAccuracy()
        {
            int totalShots = m_weaponHits + m_weaponMisses;
            if (totalShots == 0)
            {
                return 0;
            }
            return (int)((float)(m_weaponHits) / (float)(totalShots) * 100.0f);
        }

        public UserManager.PlayerNumber PlayerNumber
        {
            get { return m_playerNumber; }
        }

        /// <summary>
        /// Replaces each completion row with a new empty array rather than clearing it, so a row
        /// array obtained earlier keeps its old flags. Only Objectives XP is zeroed; Loot and Bonus
        /// XP and all money are left as they are.
        /// </summary>
        public void ResetObjectiveCompletionAndXP()
        {
            for (int objectiveTypeIndex = 0; objectiveTypeIndex < (int)ObjectiveType.NumObjectiveTypes; ++objectiveTypeIndex)
            {
                m_completedObjectives_PossiblyCheating[objectiveTypeIndex] = new bool[0];
                m_completedObjectives_Validated[objectiveTypeIndex] = new bool[0];
            }
            m_totalXPArray[(int)XPCategory.Objectives] = 0;
        }

        /// <summary>
        /// Clears everything for a new level: completions and Objectives XP through the call above,
        /// then money, job credits, shot counts and the rest of XP.
        /// </summary>
        public void Reset()
        {
            ResetObjectiveCompletionAndXP();

            for (int i = 0; i < (int)ScoreCategory.NumCategories; ++i)
            {
                m_totalMoneyArray[i] = 0;
            }
            m_creditsForJobs = 0;

            m_weaponHits = 0;
            m_weaponMisses = 0;

            for (int i = 0; i < (int)XPCategory.NumCategories; ++i)
            {
                m_totalXPArray[i] = 0;
            }
        }

        /// <summary>
        /// Asks the profile rather than this level's tables, so the answer reflects completions
        /// from earlier missions.
        /// </summary>
        public bool HasCompletedObjectiveBefore(ObjectiveType type, int missionId)
        {
            return m_playerStats != null && m_playerStats.HasCompletedObjective(type, missionId);
        }

        // return true if this is the first time the player has completed this objective      
        public bool AddObjectiveComplete(ObjectiveType type, int missionId, bool cheating)
        {
            // Grows both rows so that missionId is a valid index. Example: missionId 2 on an empty
            // row resizes it to length 3, leaving indices 0 and 1 false.
            CheckResizeObjectivesCompleteArray(type, missionId);
            m_completedObjectives_PossiblyCheating[(int) type][missionId] = true;
            if (!cheating)
            {
                m_completedObjectives_Validated[(int)type][missionId] = true;
            }
            // The flags just set do not affect this result. The answer depends only on the
            // profile, and it is true when there is no profile.
            return !HasCompletedObjectiveBefore(type, missionId);
          
        }

        /// <summary>
        /// Resizes even on a query, so asking about an id beyond the row grows the row and returns
        /// false.
        /// </summary>
        public bool HasCompletedObjective(ObjectiveType type, int missionId, bool allowCheating)
        {
            CheckResizeObjectivesCompleteArray(type, missionId);
            return allowCheating ? m_completedObjectives_PossiblyCheating[(int) type][missionId] : m_completedObjectives_Validated[(int)type][missionId];      
        }

        private void CheckResizeObjectivesCompleteArray(ObjectiveType type, int objectiveId)
        {
            // Each row is checked on its own because the CompletedObjectives setter can replace
            // the validated table independently.
            if (m_completedObjectives_PossiblyCheating[(int) type].Length <= objectiveId)
            {
                Array.Resize(ref m_completedObjectives_PossiblyCheating[(int) type], newSize: objectiveId + 1);
            }
            if (m_completedObjectives_Validated[(int)type].Length <= objectiveId)
            {
                Array.Resize(ref m_completedObjectives_Validated[(int)type], newSize: objectiveId + 1);
            }
        }

        /// <summary>
        /// Counts true flags. Ids never passed to AddObjectiveComplete or HasCompletedObjective
        /// have no slot and add nothing.
        /// </summary>
        public int GetObjectiveCompleteCount(ObjectiveType type, bool allowCheating)
        {
            return allowCheating ?            
                CountCompletedObjectives(m_completedObjectives_PossiblyCheating[(int)type]) :            
                CountCompletedObjectives(m_completedObjectives_Validated[(int)type]);            
        }

        private int CountCompletedObjectives(bool[] objectiveCompleteFlags)
        {
            int numCompleted = 0;
            for (int objectiveId = 0; objectiveId < objectiveCompleteFlags.Length; objectiveId++)
            {
                if (objectiveCompleteFlags[objectiveId])
                {
                    numCompleted++;
                }
            }
            return numCompleted;
        }

        /// <summary>
        /// Weapons events given as scoreEvent also count shots: WeaponMiss as a miss, HitEnemy and
        /// HitObject as a hit. Other events, such as friendly fire, change money but count neither;
        /// the shared record is given no event and counts no shots.
        /// </summary>
        public void AddMoney(ScoreCategory category, int money, ScoreEvent scoreEvent = ScoreEvent.NoScore)
        {
            if (money != 0)
            {
                // category indexes the array directly, so callers must pass a real category.
                // AddScoreMultiplied ensures this by skipping NumCategories.
                m_totalMoneyArray[(int) category] += money;
            }

            if (category == ScoreCategory.Weapons)
            {
                if (scoreEvent == ScoreEvent.WeaponMiss)
                {
                    // miss
                    m_weaponMisses++;
                }
                else if (scoreEvent == ScoreEvent.HitEnemy || scoreEvent == ScoreEvent.HitObject)
                {
                    // hit
                    m_weaponHits++;
                }
            }
        }

        public void AddXP(XPCategory category, int xp)
        {
            if (xp != 0)
            {
                // Discards XP mapped to NumCategories. xp may be negative, which is how
                // RemoveScore takes XP back.
                if (category < XPCategory.NumCategories)
                {
                    m_totalXPArray[(int) category] += xp;
                }
            }
        }

        public void AddCredits(XPCategory category, int credits)
        {
            // Every credit goes to the profile when there is one. Only Jobs credits are also
            // tallied in m_creditsForJobs, which GetTotalCredits reads back.
            if (m_playerStats != null)
            {
                m_playerStats.AddCredits(credits);
            }

            if (category == XPCategory.Jobs)
            {
                m_creditsForJobs += credits;
            }
        }

        public override string ToString()
        {
            // Example: 1500 money and 100 XP format as £1500, 100XP.
            return string.Format("£{0}, {1}XP", TotalMoney, TotalXP);
        }
    }

    /// <summary>
    /// Holds level-data values that replace an event's attribute defaults. When an override exists,
    /// each getter returns its field even if the level data never set it, so an override giving
    /// only XP leaves both money amounts at 0. Credit has no attribute counterpart.
    /// </summary>
    private class ScoreOverride
    {
        #region Properties
        
        public int SharedMoney { get; set; }
        public int IndividualMoney { get; set; }
        public int XP { get; set; }
        public int RepeatXP { get; set; }
		public int Credit { get; set; }

        #endregion
    }

    /// <summary>
    /// Holds the defaults for one ScoreEvent member, read through EnumHelpers.GetAttribute.
    /// </summary>
    public class ScoreEventAttribute : Attribute
    {
        /// <summary>
        /// Default for members that carry no values: zero amounts and category NumCategories, which
        /// the scoring path treats as nothing to record.
        /// </summary>
        public ScoreEventAttribute()
        {
            Name = "Unused";
            SharedMoney = 0;
            IndividualMoney = 0;
            XP = 0;
            RepeatXP = 0;
            Category = ScoreCategory.NumCategories;
        }

        public ScoreEventAttribute(string name, int sharedMoney, int individualMoney, int xp, int repeatXP, ScoreCategory category)
        {
            Name = name;
            SharedMoney = sharedMoney;
            IndividualMoney = individualMoney;
            XP = xp;
            RepeatXP = repeatXP;
            Category = category;
        }

        #region Properties

        public string Name { get; set; }
        public int SharedMoney { get; set; }
        public int IndividualMoney { get; set; }
        public int XP { get; set; }
        public int RepeatXP { get; set; }
        /// <summary>
        /// Private setter, so only the constructors can set the category.
        /// </summary>
        public ScoreCategory Category { get; private set; }

        #endregion
    }

    /// <summary>
    /// Uses the same direct comparison and integer hash as ScoreCategoryEqualityComparer, for the
    /// ScoreEvent keys of the override table.
    /// </summary>
    private class ScoreEventEqualityComparer : IEqualityComparer<ScoreEvent>
    {
        private static ScoreEventEqualityComparer defaultInstance;
        public static ScoreEventEqualityComparer Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new ScoreEventEqualityComparer();
                }
                return defaultInstance;
            }
        }

        public bool Equals(ScoreEvent x, ScoreEvent y)
        {
            return x == y;
        }

        public int GetHashCode(ScoreEvent obj)
        {
            return (int)obj;
        }
    }

    // cache of score overrides
    private static Dictionary<ScoreEvent, ScoreOverride> m_scoreOverrides = new Dictionary<ScoreEvent, ScoreOverride>(ScoreEventEqualityComparer.Default);

    /// <summary>
    /// The name comes from the attribute only; overrides do not rename events. Any exception from
    /// the lookup is logged and an empty string is returned.
    /// </summary>
    public static string GetName(ScoreEvent scoreEvent)
    {
        try
        {
            Enum scoreEventEnum = ScoreEventCache.Get((int)scoreEvent);
            return EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEventEnum).Name;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks the override first, then the attribute, and a failed attribute lookup is logged and
    /// counts as 0. GetIndividualMoney, GetXP and GetRepeatXP follow the same order.
    /// </summary>
    public static int GetSharedMoney(ScoreEvent scoreEvent)
    {
        ScoreOverride scoreOverride;
        if (m_scoreOverrides.TryGetValue(scoreEvent, out scoreOverride))
        {
            return scoreOverride.SharedMoney;
        }

        try
        {
            Enum scoreEventEnum = ScoreEventCache.Get((int)scoreEvent);
            return EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEventEnum).SharedMoney;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return 0;
        }
    }

    public static int GetIndividualMoney(ScoreEvent scoreEvent)
    {
        ScoreOverride scoreOverride;
        if (m_scoreOverrides.TryGetValue(scoreEvent, out scoreOverride))
        {
            return scoreOverride.IndividualMoney;
        }

        try
        {
            Enum scoreEventEnum = ScoreEventCache.Get((int)scoreEvent);
            return EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEventEnum).IndividualMoney;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return 0;
        }
    }

    public static int GetXP(ScoreEvent scoreEvent)
    {
        ScoreOverride scoreOverride;
        if (m_scoreOverrides.TryGetValue(scoreEvent, out scoreOverride))
        {
            return scoreOverride.XP;
        }

        try
        {
            Enum scoreEventEnum = ScoreEventCache.Get((int)scoreEvent);
            return EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEventEnum).XP;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return 0;
        }
    }

    /// <summary>
    /// Credits exist only in overrides, so without one every event is worth 0 credits.
    /// </summary>
    public static int GetCredit(ScoreEvent scoreEvent)
    {
        ScoreOverride scoreOverride;
        if (m_scoreOverrides.TryGetValue(scoreEvent, out scoreOverride))
        {
            return scoreOverride.Credit;
        }

        return 0;
    }

    public static int GetRepeatXP(ScoreEvent scoreEvent)
    {
        ScoreOverride scoreOverride;
        if (m_scoreOverrides.TryGetValue(scoreEvent, out scoreOverride))
        {
            return scoreOverride.RepeatXP;
        }

        try
        {
            Enum scoreEventEnum = ScoreEventCache.Get((int)scoreEvent);
            return EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEventEnum).RepeatXP;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return 0;
        }
    }

    /// <summary>
    /// Returns NumCategories on failure, which makes AddScoreMultiplied record no money and no XP
    /// for the event.
    /// </summary>
    public static ScoreCategory GetScoreCategory(ScoreEvent scoreEvent)
    {
        try
        {
            Enum scoreEventEnum = ScoreEventCache.Get((int)scoreEvent);
            return EnumHelpers.GetAttribute<ScoreEventAttribute>(ref scoreEventEnum).Category;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return ScoreCategory.NumCategories;
        }
    }

    /// <summary>
    /// Lower bounds rise with each tier. GetTierUpperBound and GetTierForXP rely on that order and
    /// on values running from 0 to 14.
    /// </summary>
    public enum Tier
    {
        [TierAttribute("Tier 0", lowerXPBound: 0, unlockString: LocalisationID.ARMORY_UNLOCK_RANK1)]
        Tier0,
        [TierAttribute("Tier 1", lowerXPBound: 6530, unlockString: LocalisationID.ARMORY_UNLOCK_RANK2)]
        Tier1,
        [TierAttribute("Tier 2", lowerXPBound: 14690, unlockString: LocalisationID.ARMORY_UNLOCK_RANK3)]
        Tier2,
        [TierAttribute("Tier 3", lowerXPBound: 23260, unlockString: LocalisationID.ARMORY_UNLOCK_RANK4)]
        Tier3,
        [TierAttribute("Tier 4", lowerXPBound: 32240, unlockString: LocalisationID.ARMORY_UNLOCK_RANK5)]
        Tier4,
        [TierAttribute("Tier 5", lowerXPBound: 41200, unlockString: LocalisationID.ARMORY_UNLOCK_RANK6)]
        Tier5,
        [TierAttribute("Tier 6", lowerXPBound: 51840, unlockString: LocalisationID.ARMORY_UNLOCK_RANK7)]
        Tier6,
        [TierAttribute("Tier 7", lowerXPBound: 62460, unlockString: LocalisationID.ARMORY_UNLOCK_RANK8)]
        Tier7,
        [TierAttribute("Tier 8", lowerXPBound: 73090, unlockString: LocalisationID.ARMORY_UNLOCK_RANK9)]
        Tier8,
        [TierAttribute("Tier 9", lowerXPBound: 83700, unlockString: LocalisationID.ARMORY_UNLOCK_RANK10)]
        Tier9,
        [TierAttribute("Tier 10", lowerXPBound: 96270, unlockString: LocalisationID.ARMORY_UNLOCK_RANK11)]
        Tier10,
        [TierAttribute("Tier 11", lowerXPBound: 112090, unlockString: LocalisationID.ARMORY_UNLOCK_RANK12)]
        Tier11,
        [TierAttribute("Tier 12", lowerXPBound: 128030, unlockString: LocalisationID.ARMORY_UNLOCK_RANK13)]
        Tier12,
        [TierAttribute("Tier 13", lowerXPBound: 144090, unlockString: LocalisationID.ARMORY_UNLOCK_RANK14)]
        Tier13,
        [TierAttribute("Tier 14", lowerXPBound: 160260, unlockString: LocalisationID.ARMORY_UNLOCK_RANK15)] 
        Tier14
    }

    /// <summary>
    /// Replaces a tier's lower XP bound. An override entry without LowerXPBound sets the bound to
    /// 0.
    /// </summary>
    private class TierOverride
    {
        #region Properties
        
        public int LowerXPBound { get; set; }

        #endregion
    }

    /// <summary>
    /// Private setters, so values come only from the attribute arguments.
    /// </summary>
    public class TierAttribute : Attribute
    {
        public TierAttribute(string name, int lowerXPBound, LocalisationID unlockString)
        {
            Name = name;
            LowerXPBound = lowerXPBound;
            UnlockString = unlockString;
        }

        #region Properties

        public string Name { get; private set; }
        public int LowerXPBound { get; private set; }
        public LocalisationID UnlockString { get; private set; }
        
        #endregion
    }

    /// <summary>
    /// Integer-hash comparer for the keys of m_tierOverrides, as for the other enums.
    /// </summary>
    private class TierEqualityComparer : IEqualityComparer<Tier>
    {
        private static TierEqualityComparer defaultInstance;
        public static TierEqualityComparer Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new TierEqualityComparer();
                }
                return defaultInstance;
            }
        }

        public bool Equals(Tier x, Tier y)
        {
            return x == y;
        }

        public int GetHashCode(Tier obj)
        {
            return (int)obj;
        }
    }

    // cache of tier overrides
    private static Dictionary<Tier, TierOverride> m_tierOverrides = new Dictionary<Tier, TierOverride>(TierEqualityComparer.Default);
    /// <summary>
    /// The tier lookups index this cache by (int)Tier.
    /// </summary>
    public static EnumCacheContiguous<Tier> TierCache = new EnumCacheContiguous<Tier>();
    private static Tier[] m_cachedTierEnum = null;
    private static Tier[] cachedTierEnum
    {
        get
        {
            // note: System.Enum.GetValues() creates new instance of array every time it is called
            // therefore we should cache it
            if (m_cachedTierEnum == null)
            {
                m_cachedTierEnum = (Tier[])System.Enum.GetValues(typeof(Tier));             
            }
            return m_cachedTierEnum;
        }
    }

    /// <summary>
    /// Returns 15 with the members shown, Tier0 through Tier14.
    /// </summary>
    public static int GetNumTiers()
    {
        return cachedTierEnum.Length;
    }

    /// <summary>
    /// Reads the attribute only; errors are logged and give an empty string.
    /// </summary>
    public static string GetTierName(Tier tier)
    {
        try
        {
            Enum tierEnum = TierCache.Get((int)tier);
            return EnumHelpers.GetAttribute<TierAttribute>(ref tierEnum).Name;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks the override first. On a failed attribute lookup it returns int.MaxValue, so the
    /// tier's range starts above any real XP total.
    /// </summary>
    public static int GetTierLowerBound(Tier tier)
    {
        TierOverride tierOverride;
        if (m_tierOverrides.TryGetValue(tier, out tierOverride))
        {
            return tierOverride.LowerXPBound;
        }

        try
        {
            Enum tierEnum = TierCache.Get((int)tier);
            return EnumHelpers.GetAttribute<TierAttribute>(ref tierEnum).LowerXPBound;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return int.MaxValue;
        }
    }

    /// <summary>
    /// Returns one below the next tier's lower bound, including any override on that next tier.
    /// Example: Tier3 gives 32240 - 1 = 32239. Tier14 has no next tier and returns its own lower
    /// bound, 160260.
    /// </summary>
    public static int GetTierUpperBound(Tier tier)
    {
        try
        {
            if (tier == Tier.Tier14)
            {
                return GetTierLowerBound(Tier.Tier14);
            }
            return GetTierLowerBound((Tier)((int)tier + 1)) - 1;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return 0;
        }
    }

    /// <summary>
    /// Zero or negative XP gives Tier0. Otherwise tiers are scanned in ascending order, and the
    /// first whose upper bound is at least xp wins. Example: 6530 fails Tier0 (upper bound 6529)
    /// and stops at Tier1 (upper bound 14689). XP above 160260 never breaks the loop, which ends
    /// holding Tier14.
    /// </summary>
    public static Tier GetTierForXP(int xp)
    {
        Tier result = Tier.Tier0;
        if (xp > 0)
        {
            foreach (Tier tier in cachedTierEnum)
            {
                result = tier;
                if (GetTierUpperBound(tier) >= xp)
                {
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Errors are logged and give EMPTY_STRING.
    /// </summary>
    public static LocalisationID GetTierUnlockString(Tier tier)
    {
        try
        {
            Enum tierEnum = TierCache.Get((int)tier);
            return EnumHelpers.GetAttribute<TierAttribute>(ref tierEnum).UnlockString;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return LocalisationID.EMPTY_STRING;
        }
    }

    /// <summary>
    /// Zeroed by Reset and rebuilt by GetTotalsFromSceneObjects.
    /// </summary>
    private int m_targetTotalLootScore = 0;          // score required to collect all loot in level

    #endregion

    #region Objectives

    /// <summary>
    /// The explicit values double as indices into every per-type array, and NumObjectiveTypes is
    /// the row count.
    /// </summary>
    public enum ObjectiveType
    {
        Primary = 0,
        Secondary = 1,
		Bonus = 2,

        NumObjectiveTypes = 3,
    }

    /// <summary>
    /// Integer-hash comparer for the keys of ObjectiveTypeToScoreEvent.
    /// </summary>
    private class ObjectiveTypeEqualityComparer : IEqualityComparer<ObjectiveType>
    {
        private static ObjectiveTypeEqualityComparer defaultInstance;
        public static ObjectiveTypeEqualityComparer Default
        {
            get
            {
                if (defaultInstance == null)
                {
                    defaultInstance = new ObjectiveTypeEqualityComparer();
                }
                return defaultInstance;
            }
        }

        public bool Equals(ObjectiveType x, ObjectiveType y)
        {
            return x == y;
        }

        public int GetHashCode(ObjectiveType obj)
        {
            return (int)obj;
        }
    }

    /// <summary>
    /// Turns a completed objective's type into the event whose XP and override credits it earns.
    /// NumObjectiveTypes has no entry, so indexing with it throws.
    /// </summary>
    public static Dictionary<ObjectiveType, ScoreEvent> ObjectiveTypeToScoreEvent = new Dictionary<ObjectiveType, ScoreEvent>(ObjectiveTypeEqualityComparer.Default)
    {
        { ObjectiveType.Primary,    ScoreEvent.ObjectivePrimary },
        { ObjectiveType.Secondary,  ScoreEvent.ObjectiveSecondary },
        { ObjectiveType.Bonus,      ScoreEvent.ObjectiveBonus },
    };

    /// <summary>
    /// Localisation ids read from level data, per type, indexed by mission id. Their count defines
    /// how many objectives of a type exist when credits and XP are summed.
    /// </summary>
    public LocalisationID[][] m_objectiveDescriptions = new LocalisationID[(int) ObjectiveType.NumObjectiveTypes][];
    /// <summary>
    /// Objective components registered at run time, per type, in registration order. GetObjective
    /// finds one by its m_objectiveIndex rather than by its position.
    /// </summary>
    public Objective[][] m_objectives = new Objective[(int) ObjectiveType.NumObjectiveTypes][];

    /// <summary>
    /// Counts described objectives, not registered components.
    /// </summary>
    public int GetNumberOfObjectives(ObjectiveType type)
    {
        return m_objectiveDescriptions[(int) type].Length;
    }

    public string GetObjectiveDescriptionFromId(ObjectiveType type, int missionId)
    {
        // Ids past the end return null; only the upper bound is checked.
        if (m_objectiveDescriptions[(int) type].Length > missionId)
        {
            return LocalisationSystem.GetText(m_objectiveDescriptions[(int) type][missionId]);
        }

        return null;
    }

    public LocalisationID GetObjectiveLocalisationIDFromId(ObjectiveType type, int missionId)
    {
        // This value is returned unchanged when missionId is past the end of the row.
        LocalisationID id = LocalisationID.ANTIQUE_BANK;
        if (m_objectiveDescriptions[(int) type].Length > missionId)
        {
            id = m_objectiveDescriptions[(int) type][missionId];
        }

        return id;
    }

    /// <summary>
    /// Returns true if the shared record or any player slot has the completion, checked in that
    /// order; allowCheating chooses which table each record reads.
    /// includeCriteriaMetPendingCompletion also accepts a registered objective whose criteriaMet is
    /// set but not yet recorded.
    /// </summary>
    public bool GetObjectiveComplete(ObjectiveType type, int missionId, bool allowCheating = false, bool includeCriteriaMetPendingCompletion = false)
    {
        if (m_sharedScore.HasCompletedObjective(type, missionId, allowCheating))
            return true;

        // Before AllocatePlayers has run, there are no slots to check.
        if (m_playerData == null)
            return false;

        foreach (PlayerScoreData psd in m_playerData)
        {
            if (psd.HasCompletedObjective(type, missionId, allowCheating))
                return true;
        }

        if (includeCriteriaMetPendingCompletion)
        {
            Objective o = GetObjective(type, missionId);
            if ((o != null) && o.criteriaMet)
            {
                return true;
            }
        }

        return false;
    }

    public bool GetAllObjectivesCompleted(bool allowCheating, bool includeCriteriaMetPendingCompletion)
    {
        // The loop bound NumObjectiveTypes - 1 covers Primary and Secondary only, so Bonus
        // objectives are not required. Mission ids are taken as positions 0 to Length-1 of the
        // registered objectives. A type with none registered passes, so having no registered
        // objectives at all gives true.
        for (int objectiveType = 0; objectiveType < (int)ObjectiveType.NumObjectiveTypes-1; objectiveType++)
        {
            for (int missionId = 0; missionId < m_objectives[objectiveType].Length; missionId++)
            {
                if (GetObjectiveComplete((ObjectiveType)objectiveType, missionId, allowCheating, includeCriteriaMetPendingCompletion) == false)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public Objective GetObjective(ObjectiveType type, int missionId)
    {
        // Searches linearly and returns null when no registered objective has that index.
        Objective[] objectives = m_objectives[(int) type];
        int numObjectives = objectives.Length;
        for (int i = 0; i < numObjectives; i++)
        {
            if (objectives[i].m_objectiveIndex == missionId)
            {
                return objectives[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Records an objective for each listed player and scores it. The money multiplier is 1 only
    /// for the first listed player, and only if the shared record did not already have the
    /// objective, so money is paid at most once. Every player gets full XP, or the repeat value
    /// when their profile already shows the objective. The shared record is updated last so that
    /// its earlier state drives the first check.
    /// </summary>
    public void SetObjectiveComplete(int[] playerViewIDs, ObjectiveType type, int missionIndex)
    {
        // Passing ScoringBlocked() as allowCheating means that, while scoring is blocked,
        // completions recorded under the block also count as done.
        bool previouslyCompleted = m_sharedScore.HasCompletedObjective(type, missionIndex, ScoringBlocked());

        foreach (int playerViewID in playerViewIDs)
        {
            int playerIndex = (int) (m_userManager != null
                ? m_userManager.GetPlayerNumberByNetViewID(playerViewID)
                : UserManager.PlayerNumber.Invalid);
            // A player number outside 0..Length-1 skips that view ID.
            if (playerIndex >= 0 && playerIndex < m_playerData.Length)
            {
                // The completion is recorded even while scoring is blocked, but only as possibly
                // cheating. AddScoreMultiplied below then adds nothing, because it checks the same
                // block.
                bool firstTimeCompleted = m_playerData[playerIndex].AddObjectiveComplete(type, missionIndex, ScoringBlocked());
                AddScoreMultiplied(ObjectiveTypeToScoreEvent[type], playerViewID, 
                    scoreMultiplier: previouslyCompleted ? 0.0f : 1.0f, xpMultiplier: 1.0f, useRepeatXP: !firstTimeCompleted);

                if (type == ObjectiveType.Primary)
                {
                    // Stat reports go out for Primary and Secondary but not Bonus, and they are
                    // sent whether or not scoring is blocked.
                    StatEventSystem.ReportStat(StatsEvent.HVTCompleted,
                        m_userManager.GetPlayer((UserManager.PlayerNumber) playerIndex, false).PlayerControl,
                        new StringStatEventMetaData(Helpers.GetLoadedSceneName()));
                }
                else if (type == ObjectiveType.Secondary)
                {
                    StatEventSystem.ReportStat(StatsEvent.MVTCompleted,
                        m_userManager.GetPlayer((UserManager.PlayerNumber) playerIndex, false).PlayerControl,
                        new StringStatEventMetaData(Helpers.GetLoadedSceneName()));
                }

                // Later players in the list get a money multiplier of 0.
                previouslyCompleted = true;
            }
        }
        
        // Uses the same cheating flag as the player records, so a blocked completion reaches only
        // the shared possibly-cheating table.
        m_sharedScore.AddObjectiveComplete(type, missionIndex, ScoringBlocked());
    }

    #endregion

    /// <summary>
    /// Per-objective credit amounts taken from the overrides' Credit field in ReadScoreOverrides.
    /// They are static, so every instance sees the last level read.
    /// </summary>
    private static int m_creditsToAwardPrimary;
    private static int m_creditsToAwardSecondary;

    /// <summary>
    /// Set by BlockScoring and cleared only by Reset.
    /// </summary>
    private bool m_scoringBlocked;
	/// <summary>
	/// Set by Reset and cleared on the Loaded notification, so scoring stays off from a reset until
	/// the next load finishes.
	/// </summary>
	private bool m_blockScoringUntilLevelLoad;

    /// <summary>
    /// Indexed by (int)PlayerNumber. Allocated once and re-initialised on every Reset.
    /// </summary>
    private PlayerScoreData[] m_playerData;
    /// <summary>
    /// Holds shared money and objective completions. It never receives XP from AddScoreMultiplied.
    /// </summary>
    private PlayerScoreData m_sharedScore;
    /// <summary>
    /// Divisor that turns loot money into credits. It is read from level data, with 1 as the
    /// default.
    /// </summary>
    private int m_lootScorePerCredit;
    private int m_failCredits;   
    private string m_sceneName;
    private UserManager m_userManager;
    protected NetView m_netView;     

    /// <summary>
    /// Integer division drops the remainder: 25500 of Collectables money at 1000 per credit gives
    /// 25. A ratio of 0 returns the money unchanged instead of dividing by zero.
    /// </summary>
    public int GetLootCredits()
    {
        int lootCashTotal = m_sharedScore.GetTotalMoneyForCategory(ScoreCategory.Collectables);
        return m_lootScorePerCredit == 0 ? lootCashTotal : lootCashTotal / m_lootScorePerCredit;
    }

    /// <summary>
    /// Applies the same conversion to the CarryItems total. Example: one GoldBag at 25000 with a
    /// ratio of 1000 gives 25.
    /// </summary>
    public int GetCarryableCredits()
    {
        int carriableCashTotal = m_sharedScore.GetTotalMoneyForCategory(ScoreCategory.CarryItems);
        return m_lootScorePerCredit == 0 ? carriableCashTotal : carriableCashTotal / m_lootScorePerCredit;
    }

    /// <summary>
    /// Only Primary and Secondary earn credits; Bonus completions add nothing.
    /// </summary>
    public int GetObjectivesCredits(bool includeCriteriaMetPendingCompletion = false)
    {
        int objectivesCredits = NumOfCreditsForCompletedObjectivesOfType(ObjectiveType.Primary, includeCriteriaMetPendingCompletion);
        objectivesCredits += NumOfCreditsForCompletedObjectivesOfType(ObjectiveType.Secondary, includeCriteriaMetPendingCompletion);
     	
        return objectivesCredits;
    }

    public int GetShowedUpAndPlayedCredits()
    {
        return m_failCredits;
    }
    
    /// <summary>
    /// Returns loot credits plus the job rewards pending for the player; carryables and objectives
    /// are not included.
    /// </summary>
    public int GetPendingCredits(UserManager.PlayerNumber playerNumber)
    {
        JobsSystem jobSystem = ((JobsSystem) GameLogic.JobsSystem);
        return GetLootCredits() + jobSystem.GetPendingRewardForCompletedJobs(playerNumber);
    }

    /// <summary>
    /// Starts from the job credits already tallied for the player, then adds either the success
    /// credits or the fail credits. Example: 10 job credits with 50 objective, 25 carryable and 25
    /// loot give 110 on success; on failure with MissionFailCredits 20 the result is 30. Job
    /// credits appear in the tally only after AddCredits is called with the Jobs category.
    /// </summary>
    public int GetTotalCredits(UserManager.PlayerNumber playerNumber, bool missionSuccessful)
    {
        int totalCredits = GetScoreDataForPlayer(playerNumber).GetCreditsForJobs();
        
        if (missionSuccessful)
        {
            totalCredits += GetObjectivesCredits() + GetCarryableCredits() + GetLootCredits();
        }
        else
        {
            totalCredits += GetShowedUpAndPlayedCredits();
        }

        return totalCredits;
    }

    /// <summary>
    /// Every player slot gets the same shared amounts, each added through AddCredits so they reach
    /// the profile. None use the Jobs category, so m_creditsForJobs is unchanged. On failure only
    /// the fail credits are non-zero.
    /// </summary>
    public void AwardCredits(bool missionSuccessful)
    {
        int objectivesCredits = missionSuccessful ? GetObjectivesCredits() : 0;
        int carryableCredits = missionSuccessful ? GetCarryableCredits() : 0;
        int lootCredits = missionSuccessful ? GetLootCredits() : 0;
        int failCredits = missionSuccessful ? 0 : GetShowedUpAndPlayedCredits();
        
        foreach (PlayerScoreData data in m_playerData)
        {
            if (data != null)
            {
                data.AddCredits(XPCategory.Loot, lootCredits);
                data.AddCredits(XPCategory.Objectives, objectivesCredits);
                data.AddCredits(XPCategory.Loot, carryableCredits);
                data.AddCredits(XPCategory.Loot, failCredits);
            }
        }
    }

    /// <summary>
    /// Adds the level's per-objective credit for each completed described objective, counting
    /// validated completions only. Example: Credit 50 on ObjectivePrimary with one completed
    /// primary gives 50.
    /// </summary>
    private int NumOfCreditsForCompletedObjectivesOfType(ObjectiveType objectiveType, bool includeCriteriaMetPendingCompletion)
    {
        int credits = 0;
        int numObjectives = GetNumberOfObjectives(objectiveType);
        for(int objectiveId = 0; objectiveId < numObjectives; ++objectiveId)
        {
            if (GetObjectiveComplete(objectiveType, objectiveId, allowCheating: false, includeCriteriaMetPendingCompletion: includeCriteriaMetPendingCompletion))
            {
                if (objectiveType == ObjectiveType.Primary)
                {
                    credits += m_creditsToAwardPrimary;
                }
                else if (objectiveType == ObjectiveType.Secondary)
                {
                    credits += m_creditsToAwardSecondary;
                }
            }
        }
        return credits;
    }

    /// <summary>
    /// Sums the XP a player would get for completed objectives of a type, counting pending ones
    /// too. Each objective earns repeat XP if the player's profile already shows it, and first-time
    /// XP otherwise; with an override of XP 1000 and no RepeatXP, a repeat is worth 100.
    /// playerNumber indexes m_playerData directly, so it must be a real slot.
    /// </summary>
    public int NumOfXPForCompletedObjectivesOfType(ObjectiveType objectiveType, UserManager.PlayerNumber playerNumber)
    {
        int xp = 0;
        int numObjectives = GetNumberOfObjectives(objectiveType);
        for (int objectiveId = 0; objectiveId < numObjectives; ++objectiveId)
        {
            if (GetObjectiveComplete(objectiveType, objectiveId, allowCheating: false, includeCriteriaMetPendingCompletion: true))
            {
                bool hasCompletedBefore = m_playerData[(int)playerNumber].HasCompletedObjectiveBefore(objectiveType, objectiveId);
                if (hasCompletedBefore)
                {
                    xp += GetRepeatXP(ObjectiveTypeToScoreEvent[objectiveType]);
                }
                else
                {
                    xp += GetXP(ObjectiveTypeToScoreEvent[objectiveType]);
                }
            }
        }
        return xp;
    }

    #region MonoBehaviour

    /// <summary>
    /// Empty rows let objective queries run before any level data is read. Allocating players here
    /// means the slots exist before any Reset.
    /// </summary>
    private void Awake()
    {
        for (int objectiveTypeIndex = 0; objectiveTypeIndex < (int)ObjectiveType.NumObjectiveTypes; ++objectiveTypeIndex)
        {
            m_objectiveDescriptions[objectiveTypeIndex] = new LocalisationID[0];
            m_objectives[objectiveTypeIndex] = new Objective[0];
        }

        m_userManager = UserManager.Instance;

        // A missing NetView is only checked and logged here.
        m_netView = GetComponent<NetView>();
        if (m_netView == null)
        {
            DebugHelpers.LogErrorFormatOnceOnly(this, "PlayerScoreTracking.Awake : NetView component missing from {0}", gameObject.name);
        }

        AllocatePlayers();
    }

    #endregion

    #region Players

    /// <summary>
    /// Allocates one slot per player number, plus the shared record, on the first call only. Later
    /// calls re-run Init so each slot looks up its player's current stats. Each member of
    /// UserManager.PlayerNumbers must cast to an index below Count.
    /// </summary>
    private void AllocatePlayers()
    {
        int numPlayers = UserManager.PlayerNumbers.Count;
        if (m_playerData == null)
        {
            m_playerData = new PlayerScoreData[numPlayers];
            for (int playerIndex = 0; playerIndex < numPlayers; playerIndex++)
            {
                m_playerData[playerIndex] = new PlayerScoreData();
            }
            m_sharedScore = new PlayerScoreData();
        }

        foreach (UserManager.PlayerNumber playerNumFlag in UserManager.PlayerNumbers)
        {
            m_playerData[(int)playerNumFlag].Init(playerNumFlag);
        }
        // The shared record is initialised with PlayerNumber.Invalid.
        m_sharedScore.Init(UserManager.PlayerNumber.Invalid);
    }

    public int GetNumPlayers
    {
        get
        {
            return m_playerData != null ? m_playerData.Length : 0;
        }
    }

    /// <summary>
    /// Numbers that IsValid rejects get the shared record instead of a slot.
    /// </summary>
    public PlayerScoreData GetScoreDataForPlayer(UserManager.PlayerNumber playerNumber)
    {
        return playerNumber.IsValid() ? m_playerData[(int)playerNumber] : m_sharedScore;
    }

    /// <summary>
    /// Returns the shared total plus the player's own. GetTotalMoneyForCategory, GetTotalXP and
    /// GetTotalXPForCategory combine the same two records.
    /// </summary>
    public int GetTotalMoney(UserManager.PlayerNumber playerNumber)
    {
        return m_sharedScore.TotalMoney + GetScoreDataForPlayer(playerNumber).TotalMoney;
    }

    public int GetTotalMoneyForCategory(ScoreCategory category, UserManager.PlayerNumber playerNumber)
    {
        return m_sharedScore.GetTotalMoneyForCategory(category) +
               GetScoreDataForPlayer(playerNumber).GetTotalMoneyForCategory(category);
    }

    public int GetTotalXP(UserManager.PlayerNumber playerNumber)
    {
        return m_sharedScore.TotalXP + GetScoreDataForPlayer(playerNumber).TotalXP;
    }

    public int GetTotalXPForCategory(XPCategory category, UserManager.PlayerNumber playerNumber)
    {
        return m_sharedScore.GetTotalXPForCategory(category) +
               GetScoreDataForPlayer(playerNumber).GetTotalXPForCategory(category);
    }


    #endregion

    #region Scoring API

    /// <summary>
    /// Applies full money and XP with multipliers of 1.
    /// </summary>
    public void AddScore(ScoreEvent scoreEvent, int netViewID, bool useRepeatXP = false)
    {
        AddScoreMultiplied(scoreEvent, netViewID, scoreMultiplier: 1.0f, xpMultiplier: 1.0f, useRepeatXP: useRepeatXP);
    }

    /// <summary>
    /// Does nothing while scoring is blocked. A netViewID of -1, or one with no slot, still pays
    /// the shared money; individual money and XP need a slot. Amounts are multiplied and then
    /// floored: IndividualMoney 1250 at 0.5 gives 625, and 1020 at 0.3 gives 306.
    /// </summary>
    public void AddScoreMultiplied(ScoreEvent scoreEvent, int netViewID, float scoreMultiplier, float xpMultiplier, bool useRepeatXP = false)
    {
        if (!ScoringBlocked())
        {
            UserManager.PlayerNumber playerNum = UserManager.PlayerNumber.Invalid;
            // -1 means no player, so the lookup is skipped.
            if (netViewID != -1 && m_userManager != null)
            {
                playerNum = m_userManager.GetPlayerNumberByNetViewID(netViewID);
            }
            int playerIndex = (int) playerNum;
            // True when the number maps to a slot in m_playerData.
            bool isLocal = playerIndex >= 0 && playerIndex < m_playerData.Length;

            ScoreCategory category = GetScoreCategory(scoreEvent);
            // Events with no category add no money, and their XP lookup below maps to
            // NumCategories and is discarded.
            if (category < ScoreCategory.NumCategories)
            {
                m_sharedScore.AddMoney(category, money: Mathf.FloorToInt(GetSharedMoney(scoreEvent) * scoreMultiplier));
                if (isLocal)
                {
                    m_playerData[playerIndex].AddMoney(category, money: Mathf.FloorToInt(GetIndividualMoney(scoreEvent) * scoreMultiplier), scoreEvent: scoreEvent);
                }
            }

            if (isLocal)
            {
                // XP goes only to the player, never to the shared record.
                XPCategory xpCategory = ScoreCategoryToXPCategory[category];
                if (useRepeatXP)
                {
                    m_playerData[playerIndex].AddXP(xpCategory, xp: Mathf.FloorToInt(GetRepeatXP(scoreEvent) * xpMultiplier));
                }
                else
                {
                    m_playerData[playerIndex].AddXP(xpCategory, xp: Mathf.FloorToInt(GetXP(scoreEvent) * xpMultiplier));
                }
            }
        }
    }

    public void RemoveScore(ScoreEvent scoreEvent, int netViewID, bool allowXPAward = false)
    {
        // Runs the same path with both multipliers at -1, so the event's amounts are subtracted;
        // for example, KillClass1 takes 1000 back. allowXPAward is passed on as useRepeatXP, so
        // true subtracts the repeat XP value instead of the first-time value.
        AddScoreMultiplied(scoreEvent, netViewID, scoreMultiplier: -1.0f, xpMultiplier: -1.0f, useRepeatXP: allowXPAward);
    }

    public void BlockScoring()
    {
        // Stays in effect until the next Reset.
        m_scoringBlocked = true;
    }

    private bool ScoringBlocked()
    {
        // Either flag blocks scoring. Objective completions made while blocked are also stored as
        // possibly cheating.
        return m_scoringBlocked || m_blockScoringUntilLevelLoad;
    }

    public int LootScorePerCreditRatio
    {
        get { return m_lootScorePerCredit; }
    }

    #endregion

    #region Persistence

    /// <summary>
    /// Applies the per-record reset to every slot and to the shared record, leaving money, loot XP
    /// and credits intact.
    /// </summary>
    public void ResetObjectiveCompletionAndXP()
    {
        foreach (PlayerScoreData psd in m_playerData)
        {
            if (psd != null)
            {
                psd.ResetObjectiveCompletionAndXP();
            }
        }

        m_sharedScore.ResetObjectiveCompletionAndXP();
    }

    /// <summary>
    /// Order matters: the load block is set before players are reset, and on a normal load
    /// LevelLoadStateChanged clears it only after this returns. clearObjectives empties the
    /// descriptions only; registered Objective components are kept until Unloading.
    /// </summary>
    public void Reset(bool clearObjectives)
    {
        m_scoringBlocked = false;
		m_blockScoringUntilLevelLoad = true;

        // Re-runs Init on every slot so stats come from the current players.
        AllocatePlayers();

        m_targetTotalLootScore = 0;

        foreach (PlayerScoreData psd in m_playerData)
        {
            if (psd != null)
            {
                psd.Reset();
            }
        }

        m_sharedScore.Reset();
        if (clearObjectives)
        {
            for (int objectiveType = 0; objectiveType < (int)ObjectiveType.NumObjectiveTypes; ++objectiveType)
            {
                m_objectiveDescriptions[objectiveType] = new LocalisationID[0];
            }
        }
    }

    public void RegisterObjective(Objective objective)
    {
        // Appends to the row for the objective's own type; duplicates are not filtered.
        Helpers.AddToArray(ref m_objectives[(int) objective.m_objectiveType], val: objective);
    }

    private void ClearRegisteredObjectives()
    {
        for (int objectiveType = 0; objectiveType < (int)ObjectiveType.NumObjectiveTypes; ++objectiveType)
        {
            m_objectives[objectiveType] = new Objective[0];
        }
    }

    #endregion

    #region Level Data

    /// <summary>
    /// Overrides must be read before anything asks for amounts in the new level, and
    /// ReadScoreOverrides also sets the static credit amounts from them. Objective descriptions are
    /// appended to rows that Reset(true) has emptied.
    /// </summary>
    void ReadLevelData()
    {
        m_sceneName = Helpers.GetLoadedSceneName();
        LevelData levelData = (LevelData)PersistentScripts.LevelData; 

        ReadLootXP(levelData);
        ReadFailCreditsAmount(levelData);        
        ReadScoreOverrides(levelData);    
        ReadTierOverrides(levelData);
        ReadObjectiveDB(levelData);
    }

    void ReadLootXP(LevelData levelData)
    {
        // Defaults to 1 both when there is no level data and when the key is missing. The reset
        // after a failed TryGetValue is needed because the out parameter has been overwritten. A
        // stored 0 is kept, and GetLootCredits handles it.
        m_lootScorePerCredit = 1;

        if (levelData != null && levelData.TryGetValue("level/LootScorePerCredit", out m_lootScorePerCredit) == false)
        {
            m_lootScorePerCredit = 1;
        }
    }

    void ReadFailCreditsAmount(LevelData levelData)
    {
        // Feeds GetShowedUpAndPlayedCredits, the credit amount for a failed mission.
        m_failCredits = 0;
        if (levelData != null)
        {
            levelData.TryGetValue("level/MissionFailCredits", out m_failCredits);
        }
    }

    /// <summary>
    /// Rebuilds the static override table from the level's ScoreOverrides list. Each entry needs a
    /// ScoreEvent name, matched case-insensitively. Missing amount fields stay 0, and a missing
    /// RepeatXP becomes a tenth of XP with integer division, so XP 600 gives 60 and XP 5 gives 0.
    /// </summary>
    void ReadScoreOverrides(LevelData levelData)
    {
        // Cleared first so overrides from the previous level never carry over, even when the new
        // level has none.
        m_scoreOverrides.Clear();
        List<object> scoreOverridesList;
        if (levelData.TryGetValue("ScoreOverrides", out scoreOverridesList))
        {
            for (int i = 0; i < scoreOverridesList.Count; i++)
            {
                Dictionary<string, object> override_ = scoreOverridesList[i] as Dictionary<string, object>;

                object val;
                if (override_.TryGetValue("ScoreEvent", out val))
                {
                    try
                    {
                        ScoreEvent scoreEvent = (ScoreEvent) Enum.Parse(typeof(ScoreEvent), val.ToString(), ignoreCase: true);

                        ScoreOverride scoreOverride = new ScoreOverride();
                        if (override_.TryGetValue("IndividualScore", out val))
                        {
                            scoreOverride.IndividualMoney = System.Convert.ToInt32(val);
                        }
                        if (override_.TryGetValue("SharedScore", out val))
                        {
                            scoreOverride.SharedMoney = System.Convert.ToInt32(val);
                        }
                        if (override_.TryGetValue("XP", out val))
                        {
                            scoreOverride.XP = System.Convert.ToInt32(val);
                        }
                        if (override_.TryGetValue("RepeatXP", out val))
                        {
                            scoreOverride.RepeatXP = System.Convert.ToInt32(val);
                        }
                        else
                        {
                            // default repeat xp is a tenth of the first time xp
                            scoreOverride.RepeatXP = scoreOverride.XP / 10;
                        }
                        if (override_.TryGetValue("Credit", out val))
						{
							scoreOverride.Credit = System.Convert.ToInt32(val);
						}

                        // Add throws ArgumentException for a second entry of the same event. The
                        // catch below takes it and logs, so the first entry is kept.
                        m_scoreOverrides.Add(scoreEvent, scoreOverride);
                    }
                    catch (ArgumentException)
                    {
                        Debug.LogError("Score Event: " + val + " is not a ScoreEvent");
                    }
                }
            }
        }

        // Read after the table is filled. Without a Credit override these are 0, and objectives
        // then earn no credits.
        m_creditsToAwardPrimary = GetCredit(ScoreEvent.ObjectivePrimary);
        m_creditsToAwardSecondary = GetCredit(ScoreEvent.ObjectiveSecondary);
    }

    /// <summary>
    /// Follows the same scheme for tiers: the Tier name is matched case-insensitively and
    /// duplicates keep the first entry. Because the table is cleared, a level without TierOverrides
    /// uses the attribute bounds.
    /// </summary>
    void ReadTierOverrides(LevelData levelData)
    {
        m_tierOverrides.Clear();
        List<object> tierOverridesList;
        if (levelData.TryGetValue("TierOverrides", out tierOverridesList))
        {
            for (int i = 0; i < tierOverridesList.Count; i++)
            {
                Dictionary<string, object> override_ = tierOverridesList[i] as Dictionary<string, object>;

                object val;
                if (override_.TryGetValue("Tier", out val))
                {
                    try
                    {
                        Tier tier = (Tier)Enum.Parse(typeof(Tier), val.ToString(), ignoreCase: true);

                        TierOverride tierOverride = new TierOverride();
                        if (override_.TryGetValue("LowerXPBound", out val))
                        {
                            tierOverride.LowerXPBound = System.Convert.ToInt32(val);
                        }
                        
						m_tierOverrides.Add(tier, tierOverride);
                    }
                    catch (ArgumentException)
                    {
                        Debug.LogError("Tier: " + val + " is not a Tier");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sums the shared money of every listed loot item whose event falls in Collectables or
    /// CarryItems, overrides included, into m_targetTotalLootScore. Items that map to other
    /// categories are skipped.
    /// </summary>
    void GetTotalsFromSceneObjects() 
    {
		var loot_List = Item.loot_List;
        m_targetTotalLootScore = 0;
		if (loot_List != null)
		{
			foreach (Item loot in loot_List)
			{
				ScoreEvent scoreEvent = ItemKing.GetItemScoreEvent(loot.m_itemType);
				ScoreCategory scoreCategory = GetScoreCategory(scoreEvent);
				if (scoreCategory == ScoreCategory.Collectables || scoreCategory == ScoreCategory.CarryItems)
				{
					m_targetTotalLootScore += GetSharedMoney(ItemKing.GetItemScoreEvent(loot.m_itemType));
				}
			}
		}      
    }

    /// <summary>
    /// Keys are built from the type name, for example Objectives/Primary, and the loop reads
    /// Primary, Secondary and Bonus in that order.
    /// </summary>
    void ReadObjectiveDB(LevelData levelData)
    {
        if (levelData != null)
        {
            for (int objectiveTypeIndex = 0; objectiveTypeIndex < (int)ObjectiveType.NumObjectiveTypes; ++objectiveTypeIndex)
            {
                ObjectiveType objectiveType = (ObjectiveType) objectiveTypeIndex;
                ReadObjectives(levelData, "Objectives/" + objectiveType, objectiveType, ObjectiveTypeToScoreEvent[objectiveType]);
            }
        }

        // now make sure we don't have more than one primary objective
        if (m_objectiveDescriptions[0].Length > 1)
        {
            Debug.LogError("This mission has " + m_objectiveDescriptions[0].Length +
                           " Primary Objectives. We only support having 1. Please fix.");
        }
    }

    /// <summary>
    /// Parses each entry's string form case-sensitively as a LocalisationID and appends it. A bad
    /// entry is logged and skipped, so later entries take the next free mission id.
    /// </summary>
    private void ReadObjectives(LevelData levelData, string objectivesKey, ObjectiveType type, ScoreEvent scoreEvent)
    {
        List<object> objectivesList;
        if (levelData.TryGetValue(objectivesKey, out objectivesList))
        {
            foreach (object objective in objectivesList)
            {
                try
                {
                    LocalisationID id = (LocalisationID)Enum.Parse(typeof(LocalisationID), objective.ToString());
                    Helpers.AddToArray<LocalisationID>(ref m_objectiveDescriptions[(int) type], id);
                }
                catch (ArgumentException)
                {
                    Debug.LogError("Objective description: " + objective + " is not a LocalisationID");
                }
            }
        }
    }

    #endregion

    #region Misc

    public string GetLevelName()
    {
        // Scene name captured in ReadLevelData; null until the first level has loaded.
        return m_sceneName;
    }

    #endregion
}
