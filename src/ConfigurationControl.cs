/*
 * Loads debug and analytics switches from the "ConfigPC" tunable file when the component starts
 * and passes them to the analytics and logging systems. Four enums describe the switches. Each
 * enum member carries a ConfigControl attribute holding a short code and a key path. The
 * Get*Tunable methods read that key back through a per-enum EnumCacheSlow. InitFromTunable looks
 * up each key as a bool, sets the matching bit in one of four static masks, and then, for each
 * area not already set by command-line options or the login manager, clears and re-enables
 * trackers, event categories or log groups from those masks. The masks are static, so every
 * instance and every caller share one set of switches.
 */
using static GameAnalytics.GAHelpers;
using Assets.Scripts.TuneableData;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConfigurationControl : MonoBehaviour
{
	#region config flags

	/// <summary>
	/// Attaches two strings to an enum member: a short code and the key path that is looked up in
	/// the config dictionary.
	/// </summary>
	public class ConfigControl : System.Attribute
	{
		/// <summary>
		/// Stores both arguments unchanged; nothing here checks them for null or emptiness.
		/// </summary>
		public ConfigControl (string abvName, string tunable)
		{
			Abreviated  = abvName;
			Tunable		= tunable;
		}

		public string Abreviated { get; set; }
		/// <summary>
		/// Key path such as "analyticTracker/SCREENS"; InitFromTunable reads the value stored under
		/// it as a bool.
		/// </summary>
		public string Tunable { get; set; }
	}

	#region AnalyticsTrackers

	/// <summary>
	/// Each member is a distinct single bit, so several trackers can be combined in one value.
	/// AT_NONE takes bit 0 (value 1), not zero, so it can be set and tested like any other flag.
	/// </summary>
	[Flags]
	public	enum	AnalyticTrackerFlags
	{
		[ConfigControl("TNONE",  "analyticTracker/NONE")]			AT_NONE				= 1 << 0,
		[ConfigControl("TSCNS",  "analyticTracker/SCREENS")]		AT_SCREENS					= 1 << 1,		
		[ConfigControl("TEXCP",  "analyticTracker/EXCEPTIONS")]		AT_EXCEPTIONS				= 1 << 2,
		[ConfigControl("TSTRT",  "analyticTracker/STARTSESSIONS")]	AT_STARTSESSIONS			= 1 << 3,
		[ConfigControl("TSTOP",  "analyticTracker/STOPSESSIONS")]	AT_STOPSESSIONS				= 1 << 4,
		[ConfigControl("TEVNT",  "analyticTracker/EVENTS")]			AT_EVENTS					= 1 << 5,
		[ConfigControl("TCSTE",  "analyticTracker/CUSTOMEVENTS")]	AT_CUSTOMEVENTS				= 1 << 6,
		[ConfigControl("TSOCL",  "analyticTracker/SOCIAL")]			AT_SOCIAL					= 1 << 7,
		[ConfigControl("TTIME",  "analyticTracker/TIMIMG")]			AT_TIMIMG					= 1 << 8,
		[ConfigControl("TTRAN",  "analyticTracker/TRANSACTIONS")]	AT_TRANSACTIONS				= 1 << 9,
		[ConfigControl("TITEM",  "analyticTracker/ITEMS")]			AT_ITEMS					= 1 << 10,
		[ConfigControl("TGMAL",  "analyticTracker/GAMEANALYTICS")]	AT_GAMEANALYTICS			= 1 << 11,

		//STOP UPDATING BEYOND 1 << 31
	}// AnalyticTrackerFlags
		
	/// <summary>
	/// Cache that GetTrackerTunable and the prepopulate method go through to get the enum value
	/// passed to the attribute lookup.
	/// </summary>
	public static EnumCacheSlow<AnalyticTrackerFlags> AnalyticTrackerFlagsCache = new EnumCacheSlow<ConfigurationControl.AnalyticTrackerFlags>();
	/// <summary>
	/// Mask of enabled trackers, starting empty. AddTracker and RemoveTracker change it, and
	/// InitFromTunable reads it to choose which trackers to switch on.
	/// </summary>
	[EnumFlagAttribute("Analytics Tracker Options")]
	public static AnalyticTrackerFlags m_analyticsTrackers	= 0;

	/// <summary>
	/// Runs every tracker value through the cache and reads both attribute strings. The strings are
	/// held only in locals, so the method's effect lies in the calls to the cache's Get and to the
	/// attribute reader.
	/// </summary>
	public static void	PrePopulateAnalyticTrackerFlagsCache()
	{
		AnalyticTrackerFlags[] analyticsTrackers = (AnalyticTrackerFlags[])Enum.GetValues(typeof(AnalyticTrackerFlags));
		int count = analyticsTrackers.Length;
		for (int i = 0; i < count; i++)
		{
			Enum Meta = AnalyticTrackerFlagsCache.Get(analyticsTrackers[i]);
			string abv = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Abreviated;
			string tunable = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
	}


	/// <summary>
	/// Bitwise OR, so adding a flag that is already set changes nothing. For example, starting from
	/// AT_SCREENS (2) and adding AT_EVENTS (32) gives 34.
	/// </summary>
	public void		AddTracker(AnalyticTrackerFlags trackerToAdd)			{	m_analyticsTrackers |=  trackerToAdd;																	}// AddTracker
	/// <summary>
	/// Clears only the bits of the argument and keeps the rest. Removing a flag that is not set
	/// leaves the mask as it was.
	/// </summary>
	public void		RemoveTracker(AnalyticTrackerFlags trackerToRemove)		{	m_analyticsTrackers = ( m_analyticsTrackers & ~trackerToRemove );										}// RemoveTracker
	/// <summary>
	/// True only when every bit of the argument is set. With the mask at 34, asking for
	/// AT_SCREENS|AT_EVENTS gives true, but AT_SCREENS|AT_SOCIAL (130) gives false. A zero argument
	/// always gives true.
	/// </summary>
	public bool		ActiveTracker(AnalyticTrackerFlags tracker)				{	return ((m_analyticsTrackers & tracker) == tracker);													}// ActiveTracker

	/// <summary>
	/// Returns the key path from the member's ConfigControl attribute. Any exception during the
	/// lookup is logged and turned into an empty string, so InitFromTunable's loop carries on to
	/// the next tracker.
	/// </summary>
	public static string GetTrackerTunable(AnalyticTrackerFlags tracker)
	{
		string retVal;
		try
		{
			Enum Meta = AnalyticTrackerFlagsCache.Get(tracker);
			retVal = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			retVal = string.Empty;
		}
		return retVal;
	}// GetTrackerTunable

	#endregion    
    #region AnalyticsEvents

	/// <summary>
	/// Single-bit values, as with the tracker flags. AE_NONE is bit 0 (value 1), and each bit here
	/// is later cast by number to a NetAnalytics.EventCategory.
	/// </summary>
	[Flags]
	public	enum	AnalyticEventFlags
	{
		[ConfigControl("ENONE",  "analyticEvents/NONE")]	AE_NONE					= 1 << 0,
		[ConfigControl("EACVH",  "analyticEvents/ACHIEVEMENT")]	AE_ACHIEVEMENT					= 1 << 1,		
		[ConfigControl("EATIC",  "analyticEvents/ANALYTICS")]		AE_ANALYTICS					= 1 << 2,
		[ConfigControl("ELDBD",  "analyticEvents/LEADERBOARD")]		AE_LEADERBOARD					= 1 << 3,
		[ConfigControl("ENETW",  "analyticEvents/NETWORK")]		AE_NETWORK					= 1 << 4,
		[ConfigControl("EONLN",  "analyticEvents/ONLINE")]			AE_ONLINE						= 1 << 5,
		[ConfigControl("EUIEV",  "analyticEvents/UI")]				AE_UI						= 1 << 6,
		[ConfigControl("EMISS",  "analyticEvents/MISSION")]			AE_MISSION						= 1 << 7,
		[ConfigControl("EITEM",  "analyticEvents/ITEM")]			AE_ITEM						= 1 << 8,

		//	STOP UPDATING BEYOND 1 << 31
	}// AnalyticEventFlags


	/// <summary>
	/// Cache used by GetEventTunable and PrePopulateAnalyticEventFlags for the attribute lookup.
	/// </summary>
	public static EnumCacheSlow<AnalyticEventFlags> AnalyticEventFlagsCache = new EnumCacheSlow<ConfigurationControl.AnalyticEventFlags>();
	/// <summary>
	/// Mask of enabled event categories, starting empty and shared by all instances.
	/// </summary>
	[EnumFlagAttribute("Analytics Event Category Options")]
	public static AnalyticEventFlags m_analyticsEventsCategory	= 0;
	
	/// <summary>
	/// Same walk as the tracker version: every event value goes through the cache and both
	/// attribute strings are read into locals.
	/// </summary>
	public static void	PrePopulateAnalyticEventFlags()
	{
		AnalyticEventFlags[] analyticsEvents = (AnalyticEventFlags[])Enum.GetValues(typeof(AnalyticEventFlags));
		int count = analyticsEvents.Length;
		for (int i = 0; i < count; i++ )
		{
			Enum Meta = AnalyticEventFlagsCache.Get(analyticsEvents[i]);
			string abv = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Abreviated;
			string tunable = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
	}// PrePopulateAnalyticEventFlags


	public void		AddEventCategory(AnalyticEventFlags eventCategoryToAdd)			{	m_analyticsEventsCategory |=  eventCategoryToAdd;																}// AddEventCategory
	public void		RemoveEventCategory(AnalyticEventFlags eventCategoryToRemove)	{	m_analyticsEventsCategory = ( m_analyticsEventsCategory & ~eventCategoryToRemove );							}// RemoveEventCategory
	/// <summary>
	/// True only when all bits of the argument are set in the category mask.
	/// </summary>
	public bool		ActiveEventCategory(AnalyticEventFlags eventCategory)			{	return ((m_analyticsEventsCategory & eventCategory) == eventCategory);											}// ActiveEventCategory


	/// <summary>
	/// Same pattern as GetTrackerTunable: a failed lookup is logged and yields an empty string.
	/// </summary>
	public static string GetEventTunable(AnalyticEventFlags eventCategory)
	{
		string retVal;
		try
		{
			Enum Meta = AnalyticEventFlagsCache.Get(eventCategory);
			retVal = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			retVal = string.Empty;
		}
		return retVal;
	}// GetEventTunable

	#endregion
	#region NetLog Helpers

	/// <summary>
	/// Unlike the two enums above, these members are numbered 0, 1, 2 and so on, and each number is
	/// a bit position, not a mask. The Add, Remove and Active methods turn it into a bit with 1L
	/// &lt;&lt; value. Positions go up to 45, past the 32 bits of an int enum, which is why the
	/// mask they feed is a long.
	/// </summary>
	[Flags]
	public enum	LogNetGroupFlags
	{
		[ConfigControl( "NPERE", "LogNetGroup/NetPhotonError" )]					NetPhotonError					= 0,
		[ConfigControl( "NPEVT", "LogNetGroup/NetPhotonEvent" )]					NetPhotonEvent					= 1,
		[ConfigControl( "NPPLR", "LogNetGroup/NetPhotonPlayer" )]					NetPhotonPlayer					= 2,
		[ConfigControl( "NPVWL", "LogNetGroup/NetPhotonViewList" )]					NetPhotonViewList				= 3,
		[ConfigControl( "NNCST", "LogNetGroup/NetCustomProperty" )]					NetCustomProperty				= 4,
		[ConfigControl( "NVWID", "LogNetGroup/NetViewID" )]							NetViewID						= 5,
		[ConfigControl( "NCONS", "LogNetGroup/NetConnectionState" )]				NetConnectionState				= 6,
		[ConfigControl( "NLRMS", "LogNetGroup/NetLobbyRoomState" )]					NetLobbyRoomState				= 7,
		[ConfigControl( "NLLST", "LogNetGroup/NetLevelLoadState" )]					NetLevelLoadState				= 8,
		[ConfigControl( "NCDCT", "LogNetGroup/NetClientDisconnect" )]				NetClientDisconnect				= 9,
		[ConfigControl( "NSRPC", "LogNetGroup/NetSendRpcWhenConnected" )]			NetSendRpcWhenConnected			= 10,
		[ConfigControl( "NOREV", "LogNetGroup/NetOpRaiseEvent" )]					NetOpRaiseEvent					= 11,
		[ConfigControl( "NGLOG", "LogNetGroup/NetGaeLogin" )]						NetGaeLogin						= 12,
		[ConfigControl( "NGLBD", "LogNetGroup/NetGaeLeaderBoard" )]					NetGaeLeaderBoard				= 13,
		[ConfigControl( "NGFRD", "LogNetGroup/NetGaeFriends" )]						NetGaeFriends					= 14,
		[ConfigControl( "NGGAS", "LogNetGroup/NetGaeGameAssets" )]					NetGaeGameAssets				= 15,
		[ConfigControl( "NGGCG", "LogNetGroup/NetGaeGaConfig" )]					NetGaeGaConfig					= 16,
		[ConfigControl( "NGPLL", "LogNetGroup/NetGaePlayerLevel" )]					NetGaePlayerLeveL				= 17,
		[ConfigControl( "NANLS", "LogNetGroup/NetAnalytics" )]						NetAnalytics					= 18,			
		[ConfigControl( "NAPO", "LogNetGroup/NetAiPacketOrder" )]					NetAiPacketOrder				= 19,
		[ConfigControl( "NPPO", "LogNetGroup/NetPlayerPacketOrder" )]				NetPlayerPacketOrder			= 20,
		[ConfigControl( "NTTCS", "LogNetGroup/NetTriggerConditionScript" )]			NetTriggerConditionScript		= 21,
		[ConfigControl( "NTTBA", "LogNetGroup/NetTriggerBeginHoldActivate" )]		NetTriggerBeginHoldActivate		= 22,
		[ConfigControl( "NTTPT", "LogNetGroup/NetTriggerColliderPrompt" )]			NetTriggerColliderPrompt		= 23,
		[ConfigControl( "NTTBA", "LogNetGroup/NetTriggerColliderOwnership" )]		NetTriggerColliderOwnersip		= 24,
		[ConfigControl( "NTTRN", "LogNetGroup/NetTransformTriggerTarget" )]			NetTransformTriggerTarget		= 25,
		[ConfigControl( "NTGAT", "LogNetGroup/NetGateTransformTriggerTarget" )]		NetGateTransformTriggerTarget	= 26,
		[ConfigControl( "NTPAC", "LogNetGroup/NetPlayerActionTriggerTarget" )]		NetPlayerActionTriggerTarget	= 27,
		[ConfigControl( "NTVIS", "LogNetGroup/NetVisibilityTriggerTarget" )]		NetVisibilityTriggerTarget		= 28,
		[ConfigControl( "NTTVI", "LogNetGroup/NetTimerVisibilityTT" )]				NetTimerVisibilityTT			= 29,
		[ConfigControl( "NTVEN", "LogNetGroup/NetVentTriggerTarget" )]				NetVentTriggerTarget			= 30,
		[ConfigControl( "NTELV", "LogNetGroup/NetElevatorTriggerTarget" )]			NetElevatorTriggerTarget		= 31,
		[ConfigControl( "NTEVH", "LogNetGroup/NetEscapeVanTriggerTarget" )]			NetEscapeVanTriggerTarget		= 32,
		[ConfigControl( "NTOBJ", "LogNetGroup/NetObjectiveTriggerTarget" )]			NetObjectiveTriggerTarget		= 33,
		[ConfigControl( "NTDOR", "LogNetGroup/NetDoorTriggerTarget" )]				NetDoorTriggerTarget			= 34,
		[ConfigControl( "NTLVR", "LogNetGroup/NetLeverTriggerTarget" )]				NetLeverTriggerTarget			= 35,
		[ConfigControl( "NTDZR", "LogNetGroup/NetDoozerTriggerTarget" )]			NetDoozerTriggerTarget			= 36,
		[ConfigControl( "NTSCL", "LogNetGroup/NetLaserTriggerTarget" )]				NetLaserTriggerTarget			= 37,

		[ConfigControl( "NWPOS", "LogNetGroup/NetworkPlayerPos" )]					NetworkPlayerPos				= 38,
		[ConfigControl( "NWNAI", "LogNetGroup/NetworkAI" )]							NetworkAI						= 39,
		[ConfigControl( "NWAIP", "LogNetGroup/NetworkAIPos" )]						NetworkAIPos					= 40,
		[ConfigControl( "NWMST", "LogNetGroup/NetworkMentalState" )]				NetworkMentalState				= 41,
		[ConfigControl( "NWALM", "LogNetGroup/NetworkAlarm" )]						NetworkAlarm					= 42,
		[ConfigControl( "NWPLY", "LogNetGroup/NetworkPlayers" )]					NetworkPlayers					= 43,
		[ConfigControl( "NWMEL", "LogNetGroup/NetworkMeleeEvent" )]					NetworkMeleeEvent				= 44,
		[ConfigControl( "NWPLA", "LogNetGroup/NetworkPlayerAnimEvent" )]			NetworkPlayerAnimEvent			= 45,
	}
	
	/// <summary>
	/// Cache used by GetLogNetGroupTunable and the prepopulate method below.
	/// </summary>
	public static EnumCacheSlow<LogNetGroupFlags> LogNetGroupFlagsCache = new EnumCacheSlow<ConfigurationControl.LogNetGroupFlags>();
	/// <summary>
	/// Holds one bit per LogNetGroupFlags number, so NetworkPlayerAnimEvent (45) is bit 45. It
	/// starts with no groups enabled.
	/// </summary>
	[EnumFlagAttribute("Log Net Group Options")]
	public static long m_logNetGroupDebugHelper = 0;
	
	/// <summary>
	/// Reads both attribute strings of every net group through the cache into locals.
	/// </summary>
	public static void PrePopulateLogNetGroupFlagsCache()
	{
		LogNetGroupFlags[] logFlags = (LogNetGroupFlags[])Enum.GetValues(typeof(LogNetGroupFlags));
		int count = logFlags.Length;
		for (int i = 0; i < count; i++)
		{
			Enum Meta = LogNetGroupFlagsCache.Get(logFlags[i]);
			string abv = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Abreviated;
			string tunable = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
	}
	#endregion
	#region Log Helpers

	/// <summary>
	/// Also numbered as bit positions for a long mask, as with LogNetGroupFlags. No member has the
	/// number 27, so bit 27 of the mask has no named group.
	/// </summary>
	[Flags]
	public enum	LogGroupFlags
	{
		[ConfigControl( "LPCRT", "LogGroup/PlayerCreate" )]					PlayerCreate				= 0,
		[ConfigControl( "LSAFE", "LogGroup/SafeHouse" )]					SafeHouse					= 1,
		[ConfigControl( "LRDTL", "LogGroup/RandTools" )]					RandTools					= 2,
		[ConfigControl( "LSPWN", "LogGroup/Spawner" )]						Spawner						= 3,
		[ConfigControl( "LHLTH", "LogGroup/Health" )]						Health						= 4,
		[ConfigControl( "LPLAN", "LogGroup/PlanDetails" )]					PlanDetails					= 5,
		[ConfigControl( "LPKDR", "LogGroup/PickupDrop" )]					PickupDrop					= 6,
		[ConfigControl( "LPKPI", "LogGroup/PickupPlaceableItem" )]			PickupPlaceableItem			= 7,
		[ConfigControl( "LPLEX", "LogGroup/PickupExecuteUse" )]				PickupExecuteUse			= 8,
		[ConfigControl( "LTOKN", "LogGroup/Tokens" )]						Tokens						= 9,
		[ConfigControl( "LCMAP", "LogGroup/ControllerMapping" )]			ControllerMapping			= 10,
		[ConfigControl( "LTEVT", "LogGroup/ThreatEvents" )]					ThreatEvents				= 11,
		[ConfigControl( "LFORM", "LogGroup/Formation" )]					Formation					= 12,
		[ConfigControl( "LSOVL", "LogGroup/SearchOverlord" )]				SearchOverlord				= 13,
		[ConfigControl( "LGUID", "LogGroup/Guid" )]							Guid						= 14,
		[ConfigControl( "NNLLU", "LogGroup/LogLevelLoadUnloadAsync" )]		LogLevelLoadUnloadAsync		= 15,
		[ConfigControl( "LLUAS", "LogGroup/LevelLoadUnloadAsync" )]			LevelLoadUnloadAsync		= 16,
		[ConfigControl( "LLUAP", "LogGroup/LevelLoadUnloadAsyncProgress" )]	LevelLoadUnloadAsyncProgress= 17,
		[ConfigControl( "LFFLT", "LogGroup/FloorFilter" )]					FloorFilter					= 18,
		[ConfigControl( "LJENK", "LogGroup/Jenkins" )]						Jenkins						= 19,
		[ConfigControl( "LTSCP", "LogGroup/TestScript" )]					TestScript					= 20,
		[ConfigControl( "LOSLG", "LogGroup/OnScreenLog" )]					OnScreenLog					= 21,
		[ConfigControl( "LWANT", "LogGroup/WrongAnimType" )]				WrongAnimType				= 22,
		[ConfigControl( "LSNTA", "LogGroup/SonyNetAdapter" )]				SonyNetAdapter				= 23,
		[ConfigControl( "LSNPM", "LogGroup/SonyNpMain" )]					SonyNpMain					= 24,
		[ConfigControl( "LSNUR", "LogGroup/SonyNpUser" )]					SonyNpUser					= 25,
		[ConfigControl( "LSNUP", "LogGroup/SonyNpUserProfile" )]			SonyNpUserProfile			= 26,
		[ConfigControl( "LSNPT", "LogGroup/SonyNpTrophy" )]					SonyNpTrophy				= 28,
		[ConfigControl( "LSSVG", "LogGroup/SonySavedGame" )]				SonySavedGame				= 29,
		[ConfigControl( "LQANP", "LogGroup/QueuedAnimParams" )]				QueuedAnimParams			= 30,
		[ConfigControl( "LGREN", "LogGroup/Grenade" )]						Grenade						= 31,
		[ConfigControl( "LGUNS", "LogGroup/Gun" )]							Gun							= 32,
		[ConfigControl( "LSTEV", "LogGroup/StatEventSystem" )]				StatEventSystem				= 33,
		[ConfigControl( "LPTCH", "LogGroup/Patchables" )]					Patchables					= 34,
		[ConfigControl( "LCCGD", "LogGroup/CapsuleColliderGroundDetect" )]	CapsuleColliderGroundDetect = 35,
		[ConfigControl( "LCGIV", "LogGroup/CustomGameInvite" )]				CustomGameInvite			= 36,
		[ConfigControl( "LVNST", "LogGroup/VanState" )]						VanState					= 37,
		[ConfigControl( "LVOMN", "LogGroup/VOManager" )]					VOManager					= 38,
	}
	
	/// <summary>
	/// Cache used by GetLogGroupTunable and PrePopulateLogGroupFlagsCache.
	/// </summary>
	public static EnumCacheSlow<LogGroupFlags> LogGroupFlagsCache = new EnumCacheSlow<ConfigurationControl.LogGroupFlags>();
	/// <summary>
	/// Holds one bit per LogGroupFlags number, for example Gun (32) at bit 32. It starts empty.
	/// </summary>
	[EnumFlagAttribute("Log Group Options")]
	public static long m_logGroupDebugHelper = 0;

	/// <summary>
	/// Reads both attribute strings of every log group through the cache into locals.
	/// </summary>
	public static void PrePopulateLogGroupFlagsCache()
	{
		LogGroupFlags[] logFlags = (LogGroupFlags[])Enum.GetValues(typeof(LogGroupFlags));
		int count = logFlags.Length;
		for (int i = 0; i < count; i++ )
		{
			Enum Meta = LogGroupFlagsCache.Get(logFlags[i]);
			string abv = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Abreviated;
			string tunable = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
	}

	#endregion
	#region Patching Controls
	//----------------------------
	//----- Patching-------------
	//----------------------------
	[EnumFlagAttribute("Patching Override Option")]
	public static bool m_localPatchingOverride = false;
	#endregion

	#region Net Log Helpers - Actives

	/// <summary>
	/// Sets the group's bit in the shared net group mask. For example, NetworkAI (39) sets bit 39,
	/// which adds 549755813888.
	/// </summary>
	public void		AddLogNetGroup(LogNetGroupFlags logNetGroupToAdd)			
	{
		// The long literal matters here. With an int 1, C# masks the shift count to five bits, so
		// position 39 would shift by 7 and set the wrong bit.
		long bitSet = 1L << (int)logNetGroupToAdd;
		m_logNetGroupDebugHelper |= bitSet;			
	}// AddLogNetGroup

	/// <summary>
	/// Clears only that group's bit. Other groups keep their state.
	/// </summary>
	public void		RemoveLogNetGroup(LogNetGroupFlags logNetGroupToRemove)		
	{	
		long bitSet = 1L << (int)logNetGroupToRemove;
		m_logNetGroupDebugHelper &= ~(bitSet);		
	}// RemoveLogNetGroup

	/// <summary>
	/// True when the group's single bit is set in the shared net group mask.
	/// </summary>
	public	bool	ActiveLogNetGroup(LogNetGroupFlags logNetGroup)				
	{	
		long bitSet = 1L << (int)logNetGroup;
		return ( (m_logNetGroupDebugHelper & bitSet) == bitSet);								
	}// ActiveLogNetGroup

	/// <summary>
	/// Returns the key path for a net group, or an empty string after logging when the lookup
	/// throws.
	/// </summary>
	public static string GetLogNetGroupTunable(LogNetGroupFlags logNetGroup)
	{
		string retVal;
		try
		{
			Enum Meta = LogNetGroupFlagsCache.Get(logNetGroup);
			retVal = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			retVal = string.Empty;
		}
		return retVal;
	}// GetLogNetGroupTunable

	#endregion
	#region Log Helpers - Actives

	/// <summary>
	/// Sets the log group's bit in m_logGroupDebugHelper. For example, Grenade (31) sets bit 31.
	/// </summary>
	public void		AddLogGroup(LogGroupFlags logGroupToAdd)				
	{	
		long bitSet = 1L << (int)logGroupToAdd;
		m_logGroupDebugHelper |= bitSet;				
	}// AddLogGroup

	/// <summary>
	/// This overload is chosen when the argument is a LogGroupFlags. It clears the bit in the log
	/// group mask, not the net group mask.
	/// </summary>
	public void		RemoveLogNetGroup(LogGroupFlags logGroupToRemove)		
	{	
		long bitSet = 1L << (int)logGroupToRemove;
		m_logGroupDebugHelper &= ~(bitSet);		
	}// RemoveLogNetGroup

	/// <summary>
	/// True when the log group's bit is set in the shared log group mask.
	/// </summary>
	public	bool	ActiveLogGroup(LogGroupFlags logGroup)					
	{	
		long bitSet = 1L << (int)logGroup;
		return ((m_logGroupDebugHelper & bitSet) == bitSet);				
	}// ActiveLogGroup

	/// <summary>
	/// Returns the key path for a log group. When the lookup throws, it logs the exception and
	/// returns an empty string.
	/// </summary>
	public static string GetLogGroupTunable(LogGroupFlags logGroup)
	{
		string retVal;
		try
		{
			Enum Meta = LogGroupFlagsCache.Get(logGroup);
			retVal = EnumHelpers.GetAttribute<ConfigControl>(ref Meta).Tunable;
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			retVal = string.Empty;
		}
		return retVal;
	}// GetLogGroupTunable

	#endregion

	#endregion config flags

	// Use this for initialization
	void Start ()
	{
		// Unity calls Start once, before the component's first frame update, so the switches are
		// applied at that point.
		InitFromTunable();
	}// Start

	/// <summary>
	/// Works in two phases. First it turns the bool values in the config file into bits of the four
	/// static masks. Then, for each area not supplied elsewhere, it hands those bits to the
	/// analytics and debug systems. The first phase only adds bits, so any bits already set in the
	/// masks stay set.
	/// </summary>
	private void InitFromTunable()
	{
		TuneableReader tuneableReader = new TuneableReader(null);
		// When no dictionary comes back, the four mask loops are skipped and the masks keep their
		// current values.
		Dictionary<string, object> configTunableValues = tuneableReader.ReadFile("ConfigPC");
		
		if ( configTunableValues != null )
		{
			/////////////////////
			/// Analytics Trackers
			AnalyticTrackerFlags[] analyticsTrackers = (AnalyticTrackerFlags[])Enum.GetValues(typeof(AnalyticTrackerFlags));
			// Each tracker's key path is read as a bool, and only a value read as true sets its
			// bit.
			foreach (AnalyticTrackerFlags tracker in analyticsTrackers)
			{
				bool tunableValue = false;
				TunableHelpers.TryGetValue<bool>(configTunableValues, ConfigurationControl.GetTrackerTunable(tracker), out tunableValue);
				if ( tunableValue )
				{
					AddTracker(tracker);
				}// if tunable value active
			}// foreach AnalyticTrackerFlags
			/////////////////////
			/// Analytics Event Categories
			AnalyticEventFlags[] analyticsEvents = (AnalyticEventFlags[])Enum.GetValues(typeof(AnalyticEventFlags));
			// Same rule for event categories: only a true value under the key adds the category.
			foreach (AnalyticEventFlags events in analyticsEvents)
			{
				bool tunableValue = false;
				TunableHelpers.TryGetValue<bool>(configTunableValues, ConfigurationControl.GetEventTunable(events), out tunableValue);
				if (tunableValue)
				{
					AddEventCategory(events);
				}// if tunable value active
			}// foreach AnalyticEventFlags
			/////////////////////
			/// Log Net Group
			LogNetGroupFlags[] logNetGroups = (LogNetGroupFlags[])Enum.GetValues(typeof(LogNetGroupFlags));
			// Same rule for net log groups, which set bit positions in the long mask.
			foreach (LogNetGroupFlags logNetGroup in logNetGroups)
			{
				bool tunableValue = false;
				TunableHelpers.TryGetValue<bool>(configTunableValues, ConfigurationControl.GetLogNetGroupTunable(logNetGroup), out tunableValue);
				if (tunableValue)
				{
					AddLogNetGroup(logNetGroup);
				}// if tunable value active
			}// foreach LogNetGroupFlags
			/////////////////////
			/// Log Groups
			LogGroupFlags[] logGroups = (LogGroupFlags[])Enum.GetValues(typeof(LogGroupFlags));
			// Same rule for log groups.
			foreach (LogGroupFlags logGroup in logGroups)
			{
				bool tunableValue = false;
				TunableHelpers.TryGetValue<bool>(configTunableValues, ConfigurationControl.GetLogGroupTunable(logGroup), out tunableValue);
				if (tunableValue)
				{
					AddLogGroup(logGroup);
				}// if tunable value active
			}// foreach LogGroupFlags
		}// if config tunable data loaded
		// The local patching switch is read after the mask loops. It is copied into the static
		// flag and also passed to NetConfig, so the two agree.
		bool tunableLocalPatching = false;
		TunableHelpers.TryGetValue<bool>(configTunableValues, "PatchingControl/localPatching", out tunableLocalPatching);
		m_localPatchingOverride = tunableLocalPatching;
		NetConfig.SetLocalPatchingControl( m_localPatchingOverride );

		///////////
		// Set Overrides
		//Analytics
		//Trackers
		if (   Bootstrap.CmdLineOptions.AnalyticsTrackers.Count == 0
			&& string.IsNullOrEmpty(NetGaeLoginManager.Instance.LoginAnalyticsTracker))
		{
			// Reached only when neither the command line nor the login manager names trackers. A
			// zero mask, or one with AT_NONE set, wipes the active trackers and turns on only the
			// exceptions tracker, whatever other bits are set. For example, a mask of 3
			// (AT_NONE|AT_SCREENS) still ends with exceptions only.
			if ((int)m_analyticsTrackers == 0 || (m_analyticsTrackers & AnalyticTrackerFlags.AT_NONE) == AnalyticTrackerFlags.AT_NONE)
			{
				ActiveTrackerHelper.ClearActiveTrackers();
				
				NetAnalytics.TrackerActive(NetAnalytics.Tracker.EXCEPTIONS, true);
			}// if Active None
			else
			{
				// Clearing first means only trackers set in the mask are active afterwards.
				ActiveTrackerHelper.ClearActiveTrackers();
				// GetNames gives 12 members, so i runs from 1 through 11 and 1 << i walks from
				// AT_SCREENS (2) to AT_GAMEANALYTICS (2048), skipping AT_NONE at bit 0. This
				// depends on the members being consecutive single bits starting at bit 0.
				int count = Enum.GetNames(typeof(AnalyticTrackerFlags)).Length;
				for (int i = 1; i < count; i++)
				{
					var trackerFlags = (AnalyticTrackerFlags)(1 << i);
					bool isActive = ActiveTracker(trackerFlags);
					if (isActive)
					{
						// The cast keeps the numeric value, so each flag becomes the
						// NetAnalytics.Tracker with the same number. The two enums must agree
						// value for value.
						var tracker = ((NetAnalytics.Tracker)trackerFlags);
						NetAnalytics.TrackerActive(tracker, isActive);
						// Logs the enabled tracker only when the NetAnalytics net group is on.
						if( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetAnalytics ) )
							DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetAnalytics, "InitFromTunable :[{0}] - TRACKER - {1} : {2}", i, tracker.ToString(), isActive);
					}
				}// for each tracker (skipping NONE!)
			}// else Active others
		}// if (Bootstrap.CmdLineOptions.AnalyticsTrackers.Count == 0)
		
		//////
		//Events
		if (    Bootstrap.CmdLineOptions.AnalyticsEvents.Count == 0
			 && string.IsNullOrEmpty(NetGaeLoginManager.Instance.LoginAnalyticsEvents))
		{
			// Same precedence rule as the trackers. Unlike that case, a zero mask or AE_NONE
			// clears the categories and enables none.
			if ((int)m_analyticsEventsCategory == 0 || this.ActiveEventCategory(AnalyticEventFlags.AE_NONE))
				ActiveCategoriesHelper.ClearActiveCategories();
			else
			{
				ActiveCategoriesHelper.ClearActiveCategories();
				// With 9 names, i runs from 1 through 8, covering AE_ACHIEVEMENT (2) to AE_ITEM
				// (256).
				int count = Enum.GetNames(typeof(AnalyticEventFlags)).Length;
				for (var i = 1; i < count; i++)
				{
					AnalyticEventFlags events = (AnalyticEventFlags)(1 << i);
					bool isActive = ActiveEventCategory(events);
					if (isActive)
					{
						// Numeric cast again, so AnalyticEventFlags and NetAnalytics.EventCategory
						// must share values.
						NetAnalytics.EventCategory event_cat = (NetAnalytics.EventCategory)events;
						NetAnalytics.CategoryActive(event_cat, isActive);
						if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetAnalytics))
							DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetAnalytics, "InitFromTunable :[{0}] - EVENT - {1} : {2}", i, event_cat.ToString(), isActive);
					}
				}// for each event (skipping NONE!)
			}// else Active others
		}// if (Bootstrap.CmdLineOptions.AnalyticsEvents.Count == 0)
		//Log Net Group
		if (   Bootstrap.CmdLineOptions.ActiveLogNetGroups.Count == 0
			&& string.IsNullOrEmpty(NetGaeLoginManager.Instance.LoginNetDebugHelper))
		{
			// The members are bit positions, so the loop index is cast straight to a group and
			// tested with ActiveLogNetGroup, running from 0 through the member count.
			var lastLogNetGroup = Enum.GetNames(typeof(LogNetGroupFlags)).Length;
			for (var i = 0; i <= lastLogNetGroup; i++)
			{
				var group = (LogNetGroupFlags)i;
				bool isActive = ActiveLogNetGroup(group);
				if (isActive)
				{
					// The group is cast by number into DebugHelpers.LogNetGroup, so both enums
					// must number their groups the same way.
					var netGroup = (DebugHelpers.LogNetGroup)group;	
					DebugHelpers.LogNetGroupActive( netGroup, isActive);
					// Enabled groups are reported through Debug.LogWarningFormat, not through the
					// DebugHelpers net log used above for analytics.
					Debug.LogWarningFormat("InitFromTunable : LOGNETGROUP[{0}] - {1} : {2}", i, group.ToString(), isActive);
				}
			}// for each NetGroup
		}// if (Bootstrap.CmdLineOptions.ActiveLogNetGroups.Count == 0)
		//Log Group
		if (    Bootstrap.CmdLineOptions.ActiveLogGroups.Count == 0
			 && string.IsNullOrEmpty(NetGaeLoginManager.Instance.LoginDebugHelper ))
		{
			// Same walk for log groups. No member is numbered 27, so the first phase never sets
			// that bit.
			var lastLogGroup = Enum.GetNames(typeof(LogGroupFlags)).Length;
			for (var i = 0; i <= lastLogGroup; i++)
			{
				var group = (LogGroupFlags)i;
				bool isActive = ActiveLogGroup(group);
				if (isActive)
				{
					// The group is cast by number into DebugHelpers.LogGroup, which relies on
					// matching numbering between the two enums.
					var LogGroup = (DebugHelpers.LogGroup)group;
					DebugHelpers.LogGroupActive(	LogGroup, isActive);
					Debug.LogWarningFormat("InitFromTunable : LOGGROUP[{0}] - {1} : {2}", i, LogGroup.ToString(), isActive);
				}
			}// for each Group
		}// if (Bootstrap.CmdLineOptions.ActiveLogGroups.Count == 0)

	}// InitFromTunable
}// ConfigurationControl
