/*
 * Holds a player's perks as a bitmask of Traits flags, where each member carries a Trait attribute
 * with its name, description, category, unlock tier, usage count, cooldown and debug-menu flag.
 * Start sets every CommonBase trait plus the two traits chosen for this player in the plan
 * details. It then seeds per-trait remaining-use and cooldown tables from the attributes.
 * DUOUpdate counts cooldowns down during gameplay. HasTrait needs the bits set, uses left and a
 * zero cooldown, and UseTrait spends a use and restarts the cooldown. The static getters read
 * attributes through TraitsCache and fall back to a default after logging any exception. The file
 * also keeps a carry-item limit held between 0 and 2.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class PlayerClassStats : GenericDeterministicUpdateObject
{
    /// <summary>
    /// Metadata attached to each Traits member. A usageCount of UsageCountUnlimited means no limit,
    /// and a nonzero showInDebugMenu lists the trait in DebugMenuTraitList.
    /// </summary>
    public class Trait : Attribute
    {
        public Trait(string name, string description, TraitType traitType, PlayerScoreTracking.Tier unlockTier, int usageCount, float cooldownTime, string perkMenuSprite, int showInDebugMenu)
        {
            Name = name;
            Description = description;
            this.TraitType = traitType;
            UsageCount = usageCount;
            CooldownTime = cooldownTime;
            UnlockTier = unlockTier;
            ShowInDebugMenu = showInDebugMenu;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public TraitType TraitType { get; set; }

        public int UsageCount { get; set; }

        public float CooldownTime { get; set; }

        public PlayerScoreTracking.Tier UnlockTier { get; set; }

        public int ShowInDebugMenu { get; set; }
    }

    /// <summary>
    /// Sentinel stored in usage counts: HasTrait does not treat it as exhausted, and UseTrait does
    /// not decrement it.
    /// </summary>
    public const int UsageCountUnlimited = -1;

    public const int NumTraitSlots = 2;

    public enum TraitType
    {
        ThiefBase,
        ThiefUnlocked,

        MuscleBase,
        MuscleUnlocked,

        CommonBase,
        CommonUnlocked
    }

    /// <summary>
    /// Compares Traits by value and hashes by the underlying integer, so KickDoor hashes to 4. The
    /// two per-trait dictionaries use it as their key comparer.
    /// </summary>
    public class TraitsEqualityComparer : IEqualityComparer< Traits >
    {
        static TraitsEqualityComparer defaultInstance = null;

        public TraitsEqualityComparer()
        {
        }

        /// <summary>
        /// Created on first access and reused by every later caller.
        /// </summary>
        public static TraitsEqualityComparer Default
        {
            get
            {
                if( defaultInstance == null )
                {
                    defaultInstance = new TraitsEqualityComparer();
                }

                return defaultInstance;
            }
        }

        public bool Equals( Traits x, Traits y )
        {
            return x == y;
        }

        public int GetHashCode( Traits obj )
        {
            return (int)obj;
        }
    }

    public static EnumCacheSlow< Traits > TraitsCache = new EnumCacheSlow< Traits >();

    /// <summary>
    /// Each member is a single bit, with Null as 1 and the rest as powers of two up to 1 &lt;&lt;
    /// 13, so any set of traits fits in one int and combines with |.
    /// </summary>
    [Flags]
    public enum Traits
    {
        [PlayerClassStats.Trait( "No Perk", "", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "perk_null", 0 )]
        Null = 1,

        [PlayerClassStats.Trait( "PickLock", "Can pick lock doors", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1 )]
        Picklock = 1 << 1,

        [PlayerClassStats.Trait( "KickDoor", "Can pick kick down doors", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1 )]
        KickDoor = 1 << 2,

		[PlayerClassStats.Trait( "Removed Trait", "This trait has been removed, do not use.", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 0 )]
		RemovedTrait = 1 << 3,

        [PlayerClassStats.Trait( "Camera Shy", "Sneak right under the nose of security cameras and they won’t even see you!", TraitType.ThiefUnlocked, PlayerScoreTracking.Tier.Tier1, UsageCountUnlimited, 0.0f, "perk_camera_shy", 1 )]
        InvisibleToCameras = 1 << 4,

        [PlayerClassStats.Trait( "Mechanic", "Have the ability to use heavy equipment and industrial machinery.  Give your crew the advantage and create havoc for enemies.", TraitType.MuscleUnlocked, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "perk_machinery", 1 )]
        CanUseMachinery = 1 << 5,

        [PlayerClassStats.Trait( "Explosive Force", "Locked door? No problem! We’ll sort you out with some plastic explosives to force entry into locked out areas.", TraitType.MuscleUnlocked, PlayerScoreTracking.Tier.Tier1, 1, 0.0f, "perk_plastic_Explosive",1 )]
        CanUseExplosives = 1 << 6,

        [PlayerClassStats.Trait( "ThiefTakeDown", "Can Strangle Enemies", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1 )]

        ThiefTakedown = 1 << 7,
        [PlayerClassStats.Trait( "MuscleTakeDown", "Can kill Enemies with punch", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1 )]
        MuscleTakedown = 1 << 8,
        [PlayerClassStats.Trait( "De-mist-ify", "Can see guards positions inside fog of war", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1 )]
        DeMistIfy = 1 << 9,

        [PlayerClassStats.Trait( "Pick Pocket", "Can steal collectables from people", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1 )]
        PickPocket = 1 << 10,

		[PlayerClassStats.Trait( "Threaten", "Can threaten people to drop collectables", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1 )]
		Threaten = 1 << 11,
        [PlayerClassStats.Trait ("DisableTech", "Can disable some technology", TraitType.ThiefBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1)]
        DisableTech = 1 << 12,

        [PlayerClassStats.Trait ("BagBody", "Can put bodies in bags", TraitType.CommonBase, PlayerScoreTracking.Tier.Tier0, UsageCountUnlimited, 0.0f, "", 1)]
        BagBody = 1 << 13,
    }

    [EnumFlag("Traits (DEBUG)")]
    public Traits m_Traits;

    private PlanDetails m_planDetails;

    /// <summary>
    /// Keyed by every single-flag member: remaining uses (or UsageCountUnlimited) and remaining
    /// cooldown seconds.
    /// </summary>
    Dictionary< Traits, int > m_traitUsageCounts;
    Dictionary< Traits, float > m_traitCooldownTimes;
    UserManager.Player player;

    private int m_CarryItemLimit;


    /// <summary>
    /// The order matters here. Plan details and the player must be fetched before
    /// AssignChosenTraits reads player.PlayerNumber, and the traits are assigned before the use and
    /// cooldown tables are built.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        m_planDetails   = (PlanDetails)PersistentScripts.PlanDetails;

        UserManager userManager = UserManager.Instance;
        player = userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);

        AssignClassPresets();
        AssignChosenTraits(player.PlayerNumber);

        InitTraitUsageCounts();
        InitTraitCooldownTimes();
    }

    /// <summary>
    /// Only the per-frame update is enabled; the fixed and late updates are switched off.
    /// </summary>
    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return true; }
    }

    /// <summary>
    /// The setter stores any value, without the 0 to 2 range check that SetCarryItemLimit applies.
    /// </summary>
    public int CarryItemLimit
    {
        get { return m_CarryItemLimit; }
        set { m_CarryItemLimit = value; }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Outside gameplay scenes cooldowns are not ticked, so they keep their values.
        if ( Helpers.IsInGameplayScene() )
        {
            UpdateTraitCooldownTimes( Time.deltaTime );
        }
    }

    /// <summary>
    /// Lowers each positive cooldown by dt and clamps it at zero. For example, 1.5 with dt 0.02
    /// becomes 1.48, and 0.01 becomes 0. Entries already at zero are left alone.
    /// </summary>
    void UpdateTraitCooldownTimes( float dt )
    {
        var enumerator = m_traitCooldownTimes.GetEnumerator();
        while ( enumerator.MoveNext() )
        {
            if ( enumerator.Current.Value > 0 )
            {
                m_traitCooldownTimes[ enumerator.Current.Key ] = Mathf.Max( 0.0f, enumerator.Current.Value - dt );
            }
        }
    }

    /// <summary>
    /// Every member starts at its attribute cooldown, which is 0.0 for all members here, so each
    /// trait starts usable as far as cooldown goes.
    /// </summary>
    void InitTraitCooldownTimes()
    {
        var enumArray = cachedTraitsEnum;
        m_traitCooldownTimes = new Dictionary< Traits, float >( enumArray.Length, TraitsEqualityComparer.Default );

        foreach ( var trait in enumArray )
        {
            m_traitCooldownTimes.Add( trait, GetCooldownTime( trait ) );
        }
    }

    /// <summary>
    /// Seeds remaining uses from the attributes. For example, CanUseExplosives starts at 1 and the
    /// others at UsageCountUnlimited.
    /// </summary>
    void InitTraitUsageCounts()
    {
        var enumArray = cachedTraitsEnum;
        m_traitUsageCounts = new Dictionary< Traits, int >( enumArray.Length, TraitsEqualityComparer.Default );

        foreach ( var trait in enumArray )
        {
            m_traitUsageCounts.Add( trait, GetUsageCount( trait ) );
        }
    }

    /// <summary>
    /// Adds every member whose TraitType is CommonBase, including Null and RemovedTrait.
    /// </summary>
    void AddPresetTraits()
    {
        AddTraitsOfType( TraitType.CommonBase );
    }

    void RemovePresetTraits()
    {
    }

    void AddTraitsOfType( TraitType traitTypeToAdd )
    {
        foreach ( Traits trait in cachedTraitsEnum )
        {
            TraitType traitType = GetTraitType( trait );
            if ( traitType == traitTypeToAdd )
            {
                AddTrait( trait );
            }
        }
    }

    void RemoveTraitsOfType( TraitType traitTypeToRemove )
    {
        foreach ( Traits trait in cachedTraitsEnum )
        {
            TraitType traitType = GetTraitType( trait );
            if ( traitType == traitTypeToRemove )
            {
                RemoveTrait( trait );
            }
        }
    }

    /// <summary>
    /// Clears the preset traits first and then adds them, so the preset set is applied on top of
    /// whatever m_Traits already holds.
    /// </summary>
    void AssignClassPresets()
    {
        RemovePresetTraits();
        AddPresetTraits();
    }

    /// <summary>
    /// Reads slots 0 and 1 from the plan details and ORs in whatever trait each holds. It does
    /// nothing when there are no plan details or the player number is invalid.
    /// </summary>
    void AssignChosenTraits( UserManager.PlayerNumber playerNumber )
    {
        if ( ( m_planDetails != null ) && playerNumber.IsValid() )
        {
            for ( int i = 0; i < 2; ++i )
            {
                PlayerClassStats.Traits trait = m_planDetails.GetSlotTrait( playerNumber, i );
                AddTrait( trait );
            }
        }
    }

    /// <summary>
    /// Reads every Trait attribute property of each member through TraitsCache and discards the
    /// values. Its only effect is whatever those calls retain on first access.
    /// </summary>
    public static void PrePopulateTraitsCache()
    {
        var enumArray = (Traits[])Enum.GetValues( typeof( Traits ) );
        var len = enumArray.Length;
        for ( int i = 0; i < len; ++i )
        {
            var enumVal = TraitsCache.Get( enumArray[ i ] );
            var name = enumVal.GetAttribute<Trait>().Name;
            name = enumVal.GetAttribute<Trait>().Description;
            var traitType = enumVal.GetAttribute<Trait>().TraitType;
            var usageCount = enumVal.GetAttribute<Trait>().UsageCount;
            var cooldownTime = enumVal.GetAttribute<Trait>().CooldownTime;
            var unlockTier = enumVal.GetAttribute<Trait>().UnlockTier;
            usageCount = enumVal.GetAttribute<Trait>().ShowInDebugMenu;
        }
    }

    private static Traits[] m_cachedTraitsEnum = null;
    /// <summary>
    /// Built once with Enum.GetValues and shared: every caller gets the same array instance, so
    /// writing into it would affect all users.
    /// </summary>
    public static Traits[] cachedTraitsEnum
    {
        get
        {
            if ( m_cachedTraitsEnum == null )
            {
                m_cachedTraitsEnum = (Traits[])Enum.GetValues( typeof( Traits ) );
            }
            return m_cachedTraitsEnum;
        }
    }

	private static String[] m_sDebugMenuTraitList = null;
	/// <summary>
	/// Built on the first call and then reused. It holds the names of members whose debug value is
	/// nonzero, in enum order. Null and RemovedTrait have 0 and are left out, while a lookup
	/// failure returns -1 and so counts as visible.
	/// </summary>
	public static string[] DebugMenuTraitList()
	{
		if (m_sDebugMenuTraitList == null)
		{
			List<string> traitList = new List<string>();
			
			foreach ( Traits trait in cachedTraitsEnum )
			{
				int debugMenuVisible = GetDebugMenuShowValue( trait );
				if ( debugMenuVisible != 0)
				{
					traitList.Add( trait.ToString() );
				}
			}
			m_sDebugMenuTraitList = traitList.ToArray ();		
		}
		return m_sDebugMenuTraitList;
	}

    static int GetDebugMenuShowValue( PlayerClassStats.Traits trait )
    {
        try
        {
            var enumAttributeCached = TraitsCache.Get( trait );
            return enumAttributeCached.GetAttribute< PlayerClassStats.Trait >().ShowInDebugMenu;
        }
        catch ( Exception ex )
        {           
            Debug.LogException( ex );
            return -1;
        }
    }

    /// <summary>
    /// ORing in a combined value sets all of its bits at once.
    /// </summary>
    public void AddTrait( Traits traitToAdd )
    {
        m_Traits |= traitToAdd;
    }

    /// <summary>
    /// Clears every bit of the given value, so removing a combination removes each trait in it.
    /// </summary>
    public void RemoveTrait( Traits traitToRemove )
    {
        m_Traits &= ~traitToRemove;
    }

    /// <summary>
    /// Every bit of trait must be set first. Then each single member flag contained in trait must
    /// have uses left and a cooldown of exactly zero. For example, after one
    /// UseTrait(CanUseExplosives) its count is 0, so this returns false.
    /// </summary>
    public bool HasTrait( Traits trait )
    {
        if ( ( m_Traits & trait ) != trait )
        {
            return false;
        }

        foreach( PlayerClassStats.Traits flag in cachedTraitsEnum )
        {
            if( ( trait & flag ) == flag )
            {
                int usageCount = m_traitUsageCounts[ flag ];
                if (( usageCount != UsageCountUnlimited ) && ( usageCount == 0 ) )
                {
                    return false;
                }

                float cooldown = m_traitCooldownTimes[ flag ];
                if ( cooldown != 0.0f )
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Expects a single member flag, because a combined value is not a key and the indexer throws
    /// KeyNotFoundException. Limited counts drop by one, and the cooldown restarts at the attribute
    /// value.
    /// </summary>
    public void UseTrait( Traits trait )
    {
        if ( m_traitUsageCounts[ trait ] != UsageCountUnlimited )
        {
            --m_traitUsageCounts[ trait ];
        }

        m_traitCooldownTimes[ trait ] = GetCooldownTime( trait );
    }

    /// <summary>
    /// On failure, GetName and GetDescription return an empty string, GetTraitType returns
    /// CommonBase, GetUnlockTier returns Tier0, GetUsageCount returns UsageCountUnlimited and
    /// GetCooldownTime returns 0.
    /// </summary>
    public static string GetName( Traits trait )
    {
        try
        {
            var enumAttributeCached = TraitsCache.Get( trait );
            return enumAttributeCached.GetAttribute< PlayerClassStats.Trait >().Name;
        }
        catch ( Exception ex )
        {           
            Debug.LogException( ex );
            return string.Empty;
        }
    }

    public static string GetDescription( Traits trait )
    {
        try
        {
            var enumAttributeCached = TraitsCache.Get( trait );
            return enumAttributeCached.GetAttribute< PlayerClassStats.Trait >().Description;
        }
        catch ( Exception ex )
        {           
            Debug.LogException( ex );
            return string.Empty;
        }
    }

    public static TraitType GetTraitType( Traits trait )
    {
        try
        {
            var enumAttributeCached = TraitsCache.Get( trait );
            return enumAttributeCached.GetAttribute< PlayerClassStats.Trait >().TraitType;
        }
        catch ( Exception ex )
        {           
            Debug.LogException( ex );
            return TraitType.CommonBase;
        }
    }

    /// <summary>
    /// True only for the ThiefUnlocked and MuscleUnlocked categories. For example,
    /// InvisibleToCameras is unlockable, while DisableTech (ThiefBase) is not.
    /// </summary>
    public static bool IsUnlockable( Traits trait )
    {
        bool unlockable = false;

        switch ( GetTraitType( trait ) )
        {
            case PlayerClassStats.TraitType.ThiefUnlocked:
            case PlayerClassStats.TraitType.MuscleUnlocked:
                unlockable = true;
                break;
        }
        return unlockable;
    }

    public static PlayerScoreTracking.Tier GetUnlockTier( Traits trait )
    {
        try
        {
            var enumAttributeCached = TraitsCache.Get( trait );
            return enumAttributeCached.GetAttribute< PlayerClassStats.Trait >().UnlockTier;
        }
        catch ( Exception ex )
        {           
            Debug.LogException( ex );
            return PlayerScoreTracking.Tier.Tier0;
        }
    }

    public static int GetUsageCount( Traits trait )
    {
        try
        {
            var enumAttributeCached = TraitsCache.Get( trait );
            return enumAttributeCached.GetAttribute< PlayerClassStats.Trait >().UsageCount;
        }
        catch ( Exception ex )
        {           
            Debug.LogException( ex );
            return -1;
        }
    }

    public static float GetCooldownTime( Traits trait )
    {
        try
        {
            var enumAttributeCached = TraitsCache.Get( trait );
            return enumAttributeCached.GetAttribute< PlayerClassStats.Trait >().CooldownTime;
        }
        catch ( Exception ex )
        {           
            Debug.LogException( ex );
            return 0.0f;
        }
    }

    public int GetCarryItemLimit()
    {
        return m_CarryItemLimit;
    }

    /// <summary>
    /// Accepts 0 to 2 inclusive. Any other value logs a warning and keeps the previous limit.
    /// </summary>
    public void SetCarryItemLimit( int limit )
    {
        if (( limit >= 0 ) && ( limit <= 2 ) )
        {
            m_CarryItemLimit = limit;
            return;
        }

        Debug.LogWarning( "Failed to set *m_CarryItemLimit* because the value " + limit + " is higher or lower than the inventory amount", gameObject );
    }

    /// <summary>
    /// Stops at 2. The warning reports the value the limit would have become, for example 3.
    /// </summary>
    public void IncrementCarryItemLimit()
    {
        if( m_CarryItemLimit < 2 )
        {
            ++m_CarryItemLimit;
            return;
        }

        Debug.LogWarning( "Failed to increment *m_CarryItemLimit* because the value " + ( m_CarryItemLimit + 1 ) + " is higher than the inventory amount", gameObject );
    }

    /// <summary>
    /// Stops at 0. The warning reports the value the limit would have become, -1.
    /// </summary>
    public void DecrementCarryItemLimit()
    {
        if ( m_CarryItemLimit > 0 )
        {
            --m_CarryItemLimit;
            return;
        }

        Debug.LogWarning( "Failed to decrement *m_CarryItemLimit* because the value " + ( m_CarryItemLimit - 1 ) + " is lower than the inventory amount", gameObject );
    }
}
