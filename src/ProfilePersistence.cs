/*
 * Keeps each player's profile in memory, keyed by player name, and moves it to and from JSON files
 * through asynchronous load and save jobs. ProfileKeys holds the fixed key names stored inside
 * profiles, plus builders that form keys from enums, object names and strings. At Start the
 * PlayerN profiles are loaded one after another. After that, any MarkAsDirty call sets a shared
 * static flag, and DUOUpdate turns that flag into one save pass over every loaded profile. The
 * m_loadInProgress and m_saveInProgress flags, each checked under its own lock, keep a load, a
 * save pass and an unload from overlapping.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using ExtensionMethods;
using Debug = UnityEngine.Debug;

/// <summary>
/// Each constant is the key under which one value is kept in a profile table; game options use
/// slash-separated group names.
/// </summary>
internal struct ProfileKeys
{
	public const string AttemptsKey = "Attempts";
	public const string SuccessesKey = "Successes";
	public const string FailsKey = "Fails";
	public const string UseCountKey = "UseCount";
	public const string MostUsedItemKey = "MostUsedItem";
	public const string TotalSharedMoneyForMissionKey = "TotalSharedMoney";
	public const string TotalIndividualMoneyForMissionKey = "TotalIndividualMoney";
	public const string BestScoreForMissionKey = "BestScore";
	public const string TotalXPForMissionKey = "TotalXP";
	public const string BestXPForMissionKey = "BestXP";
	public const string TotalXPKey = "XP";
	public const string TotalMoneyKey = "TotalMoney"; // All the money the player has ever earned in total across all missions
	public const string XPAtMissionStartKey = "XPAtStart";
	public const string TraitSeenInSafeHouse = "TraitSeenInSafeHouse";
	public const string ItemSeenInSafeHouse = "ItemSeenInSafeHouse";
	public const string MissionSeenInSafeHouse = "MissionSeenInSafeHouse";
	public const string PurchasedKey = "Purchased";
	public const string UpgradeTierKey = "UpgradeTier";
	public const string TotalGearTokens = "TotalGearTokens";
	public const string TotalWeaponTokens = "TotalWeaponTokens";
	public const string ArtifactCollected = "ArtifactCollected";
	public const string ArtifactCollectedAtMissionStart = "ArtifactCollectedAtStart";
	public const string TotalMissionJobsCompleted = "JobsCompleted";
	public const string ChosenCharacterModelKey = "ChosenModel";
	public const string ChosenCharacterSkinKey = "ChosenSkin";
	public const string GameOptions_Audio_MusicVolume = "Audio/MusicVolume";
	public const string GameOptions_Gameplay_MusicToggle = "Audio/MusicToggle";
	public const string GameOptions_Audio_SFXVolume = "Audio/SFXVolume";
	public const string GameOptions_Gameplay_SFXToggle = "Audio/SFXToggle";
	public const string GameOptions_Audio_VOVolume = "Audio/VOVolume";
	public const string GameOptions_Audio_UIVolume = "Audio/UIVolume";
	public const string GameOptions_Gameplay_ToggleCrouch = "Gameplay/ToggleCrouch";
	public const string GameOptions_Gameplay_VibrationToggle = "Gameplay/VibrationToggle";
	public const string GameOptions_Video_Gamma = "Video/Gamma";
	public const string GameOptions_Video_VSync = "Video/VSync";
	public const string Credits = "Credits";
	public const string IntroVideoWatchedKey = "IntroVideoWatched";
	public const string OutroVideoWatchedKey = "OutroVideoWatched";
	public const string ShowSafeHouseEndGamePopup = "ShowSafeHouseEndGamePopup";
	public const string SeenVaultDoorOpen = "SeenVaultDoorOpen";
	public const string FirstTimeInSafeHouse = "FirstTimeInSafeHouse";
	public const string FirstTimeInMissionSelected = "FirstTimeMissionSelected";
	public const string FirstTimeTutorial = "FirstTimeTutorial";
	public const string LastMissionLocationSelected = "LastMissionLocationSelected";
	public const string FirstTimeMissionSelect = "FirstTimeMissionSelect";
	public const string PreferredInputDeviceType = "PreferredInputDeviceType";
	public const string PreferredKeyboardLayout = "PreferredKeyboardLayout";
	public const string PreferredJoystickLayout = "PreferredJoystickLayout";

	// Cached because BuildIndividualObjectiveCompleteKey would otherwise allocate a new string on every call.
	private static string[][] ObjectiveCompleteKeys = new string[3][];
	public static string BuildBestSharedMoneyForMissionKey(PlayerScoreTracking.ScoreCategory cat) { return "Best" + cat + "SharedMoney"; }
	public static string BuildBestIndividualMoneyForMissionKey(PlayerScoreTracking.ScoreCategory cat) { return "Best" + cat + "IndividualMoney"; }
	public static string BuildBestSharedObjectivesCompleteForMissionKey(PlayerScoreTracking.ObjectiveType objectiveType) { return "Best" + objectiveType + "SharedObjectivesComplete"; }
	public static string BuildBestIndividualObjectivesCompleteForMissionKey(PlayerScoreTracking.ObjectiveType objectiveType) { return "Best" + objectiveType + "IndividualObjectivesComplete"; }
	public static string BuildSharedObjectiveCompleteKey(PlayerScoreTracking.ObjectiveType objectiveType, int objectiveId) { return "SharedObjectiveComplete_" + objectiveType + "_" + objectiveId; }
	/// <summary>
	/// Keys are cached per objective type, indexed by (int)objectiveType, so that cast must lie
	/// between 0 and 2 or the outer lookup throws; a repeated call returns the same cached string.
	/// </summary>
	public static string BuildIndividualObjectiveCompleteKey(PlayerScoreTracking.ObjectiveType objectiveType, int objectiveId)
	{
		if (ObjectiveCompleteKeys[(int)objectiveType] == null)
		{
			ObjectiveCompleteKeys[(int)objectiveType] = new string[objectiveId + 1];
		}
		else if (ObjectiveCompleteKeys[(int)objectiveType].Length <= objectiveId)
		{
			// The inner array grows to objectiveId + 1. A first call with id 4 makes a length-5
			// array, and a later id 7 resizes it to 8 while keeping the strings already cached.
			Array.Resize(ref ObjectiveCompleteKeys[(int)objectiveType], objectiveId + 1);
		}

		if (ObjectiveCompleteKeys[(int)objectiveType][objectiveId] == null)
		{
			ObjectiveCompleteKeys[(int)objectiveType][objectiveId] = "IndividualObjectiveComplete_" + objectiveType + "_" + objectiveId;
		}

		return ObjectiveCompleteKeys[(int)objectiveType][objectiveId];
	}
	public static string BuildArtifactCollectedKey(GameObject artifactObject) { return "ArtifactCollected_" + artifactObject.name; }
	public static string BuildArtifactCollectionNotifiedKey(GameObject artifactObject) { return "ArtifactCollectionNotified_" + artifactObject.name; }

	/// <summary>
	/// Appends every mission name followed by an underscore, in array order. So ["A", "B"] gives
	/// "ArtifactSetCollectionNotified_A_B_", a different order gives a different key, and an empty
	/// array gives just the prefix.
	/// </summary>
	public static string BuildArtifactSetCollectionNotifiedKey(string[] missions) 
	{
		string key = "ArtifactSetCollectionNotified_";
		for (int i = 0, count = missions.Length; i < count; ++i)
		{
			key += missions[i];
			key += "_";
		}
		return key;
	}

	public static string BuildTierUnlocksNotifiedKey(PlayerScoreTracking.Tier tier) { return "TierUnlocksNotified_" + tier; }
	public static string BuildTierRankUpShownNotifiedKey(PlayerScoreTracking.Tier tier) { return "TierRankUpNotified_" + tier; }
	public static string BuildTierRankUpHasFiredStatEvent(PlayerScoreTracking.Tier tier) { return "TierRankUpHasFiredStatEvent" + tier; }
	public static string BuildTokenCollectedKey(GameObject tokenObject) { return "TokenCollected_" + tokenObject.name; }
	public static string BuildMissionUnlockedNotifiedKey(string missionName) { return "MissionUnlockNotified_" + missionName; }
	public static string BuildJobCompletedKey(string jobName, string levelName) { return "JobCompleted_" + jobName + levelName; }
	public static string BuildLoadoutKey(ItemKing.ItemInventorySlotType inventorySlotType, int itemSlot) { return "Loadout_" + inventorySlotType + itemSlot; }
	public static string BuildHeardFirstArtifactVO(string location) { return "HeardFirstArtifactVO_" + location; }
}

public class ProfilePersistence : GenericDeterministicUpdateObject
{
	/// <summary>
	/// Only the update flag is true; DUOUpdate is where dirty profiles get scheduled for saving.
	/// </summary>
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return true; } }

	/// <summary>
	/// Static so the static MarkAsDirty can set it without an instance; it is read and written only
	/// under m_dirtyMutex.
	/// </summary>
	private static bool m_profilesDirty = false;
	/// <summary>
	/// True from the moment a LoadProfileAsync claims the slot until it has stored its profile;
	/// saves wait for it and unloads are refused.
	/// </summary>
	private bool m_loadInProgress = false;
	private string m_currentlyLoadingProfile;
	/// <summary>
	/// Set by DUOUpdate before a save starts and cleared at the end of WaitSaveProfiles or
	/// SaveProfilesAsync; while it is set, loads wait and unloads are refused.
	/// </summary>
	private bool m_saveInProgress = false;

	/// <summary>
	/// Pairs a profile with the user id it was loaded for, so a later save writes it back under the
	/// same user.
	/// </summary>
	class LoadedPlayerProfile
	{
		public LoadedPlayerProfile(PlayerProfile PlayerProfile, int UserID)
		{
			this.PlayerProfile = PlayerProfile;
			this.UserID = UserID;
		}

		public PlayerProfile PlayerProfile { get; private set; }
		public int UserID { get; private set; }
	}

	public static bool AllowSaving { get { return m_allowSaving; } set { m_allowSaving = value; } }

	/// <summary>
	/// Names already passed to PreLoadProfile; UnloadProfile removes a name so it can be preloaded
	/// again.
	/// </summary>
	private HashSet<string> m_preLoadedProfiles = new HashSet<string>();
	private Dictionary<string, LoadedPlayerProfile> m_profiles = new Dictionary<string, LoadedPlayerProfile>(StringComparer.Ordinal);

	/// <summary>
	/// Empty arrays used only as lock targets for the matching flags.
	/// </summary>
	private object[] m_loadingMutex = new object[0];
	private object[] m_savingMutex = new object[0];
	private static bool m_allowSaving = true;

	private static object[] m_dirtyMutex = new object[0];

	protected override void Start()
	{
		base.Start();
		// The flag is static, so saving is re-enabled on start even if it was turned off earlier.
		AllowSaving = true;
		StartCoroutine(LoadDefaultProfilesAsync());
	}

	protected IEnumerator LoadDefaultProfilesAsync()
	{
		// Indexes by (int)playerNumber, so the player numbers must run from 0 to Count - 1;
		// numbers 0 and 1 give "Player1" and "Player2".
		var strings = new string[UserManager.PlayerNumbers.Count];
		foreach (UserManager.PlayerNumber playerNumber in UserManager.PlayerNumbers)
		{
			strings[(int)playerNumber] = string.Format("Player{0}", (int)playerNumber + 1);
		}
		
		foreach (string str in strings)
		{
			string playerName = str;
			// Loads run under user id 0, and each is awaited before the next starts.
			var coroutine = this.StartCoroutine<PlayerProfile>(LoadProfileAsync(0, playerName));
			yield return coroutine.coroutine;
		}

		// Dirtiness raised while the defaults were loading is dropped, so DUOUpdate does not save
		// the freshly loaded profiles straight away.
		lock (m_dirtyMutex)
		{
			m_profilesDirty = false;
		}
	}

	public void PreLoadProfile(int userId, string playerName)
	{
		// The check is by name only: repeat calls are ignored until UnloadProfile removes the
		// name, even if they pass another userId.
		if (m_preLoadedProfiles.Contains(playerName))
			return;
		m_preLoadedProfiles.Add(playerName);
		StartCoroutine(LoadProfileAsync(userId, playerName));
	}

	protected IEnumerator LoadProfileAsync(int userId, string playerName)
	{
		bool canBeginLoad = false;
		// Polls until neither a save nor another load is running, then claims the load slot by
		// setting the flag and name under both locks; it still yields once more after claiming.
		do
		{
			// wait for a save to complete before starting a load
			lock (m_savingMutex)
			{
				if (!m_saveInProgress)
				{
					lock (m_loadingMutex)
					{
						if (!m_loadInProgress)
						{
							canBeginLoad = true;
							m_loadInProgress = true;
							m_currentlyLoadingProfile = playerName;
						}
					}
				}
			}
			yield return Patchable.System.WaitForIt();
		}
		while (!canBeginLoad);

		// Dropping the old entry first means GetProfile returns null for this name until the new
		// copy is stored.
		if (m_profiles.ContainsKey(playerName))
		{
			m_profiles.Remove(playerName);
		}

		// The data coroutine ends by yielding the loaded text, which is read back here through
		// routine.Value.
		var routine = this.StartCoroutine<string>(LoadProfileDataAsync(userId, playerName));
		yield return routine.coroutine;

		// Parse routine.Value as JSON
		PlayerProfile profile = null;
		// Missing, empty or unparsable data all end with a new default PlayerProfile, so the name
		// is present in m_profiles after every load; parse errors are only logged.
		try
		{
			string data = routine.Value;
			if (!string.IsNullOrEmpty(data))
			{
				using (StringReader sr = new StringReader(data))
				{
					var serializer = new JsonSerializer() { Converters = { new ProfileInt32Converter() } };
					profile = (PlayerProfile)serializer.Deserialize(sr, typeof(PlayerProfile));
				}
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex);
			profile = null;
		}

		if (profile == null)
		{
			profile = new PlayerProfile();
		}

		if (profile != null)
		{
			m_profiles[playerName] = new LoadedPlayerProfile(profile, userId);
		}

		// Releasing the slot lets waiting loads and saves go ahead.
		lock (m_loadingMutex)
		{
			m_loadInProgress = false;
			m_currentlyLoadingProfile = string.Empty;
		}

		// The profile is the coroutine's last yielded value, which callers using the typed
		// StartCoroutine read back.
		yield return profile;
	}

	IEnumerator LoadProfileDataAsync(int userId, string playerName)
	{
		// Reads FileName(playerName), e.g. "Player1.json", from the "ProfileData" directory of the
		// save-data mount for this user, polling until the job reports finished.
		LoadDataAsync loadDataAsync = new LoadDataAsync(mountPoint.saveData, userId, DirectoryName(), FileName(playerName));
		while (!loadDataAsync.Finished())
		{
			yield return Patchable.System.WaitForIt();
		}

		yield return loadDataAsync.data;
	}

	/// <summary>
	/// Entered with m_saveInProgress already set by DUOUpdate. After one wait the dirty flag is
	/// checked again, and both branches end with the save flag cleared, here or at the end of
	/// SaveProfilesAsync, so DUOUpdate can schedule the next save.
	/// </summary>
	IEnumerator WaitSaveProfiles()
	{
		yield return Patchable.System.WaitForIt();

		bool profilesDirty = false;
		lock (m_dirtyMutex)
		{
			profilesDirty = m_profilesDirty;
		}

		if (profilesDirty)
		{
			var routine = this.StartCoroutine<bool>(SaveProfilesAsync());
			yield return routine.coroutine;
		}
		else
		{
			lock (m_savingMutex)
			{
				m_saveInProgress = false;
			}
		}
	}

	/// <summary>
	/// Waits for any running load, clears the dirty flag, then writes every loaded profile one after
	/// another and clears the save flag. This method never sets m_saveInProgress; it only clears it.
	/// </summary>
	public IEnumerator SaveProfilesAsync()
	{
		if (m_profiles.Count == 0)
		{
			Debug.LogWarning("Unable to save profile as it hasn't been created yet.");
			yield return false;
		}

		bool canBeginSave = false;
		// Waits only for a running load; the save flag is not checked here.
		do
		{
			lock (m_loadingMutex)
			{
				if (!m_loadInProgress)
				{
					canBeginSave = true;
				}
			}
			yield return Patchable.System.WaitForIt();
		}
		while(!canBeginSave);

		// Clearing before the writes means a MarkAsDirty during the writes sets the flag again,
		// and DUOUpdate starts another pass once this one clears m_saveInProgress.
		lock (m_dirtyMutex)
		{
			m_profilesDirty = false;
		}

		// Profiles are written one after another, each under the user id it was loaded with. When
		// entered through WaitSaveProfiles the save flag is set, which holds off LoadProfileAsync
		// and UnloadProfile, so m_profiles is not changed while this loop yields.
		foreach (var profilesKeyValuePair in m_profiles)
		{
			var routine = this.StartCoroutine<bool>(SaveProfileAsync(profilesKeyValuePair.Value.UserID, profilesKeyValuePair.Key, profilesKeyValuePair.Value.PlayerProfile));
			yield return routine.coroutine;
		}

		lock (m_savingMutex)
		{
			m_saveInProgress = false;
		}
	}
	
	public IEnumerator SaveProfileAsync(int userId, string playerName, PlayerProfile profile)
	{
		// Serializes the whole profile as indented JSON and hands the text to a save job, polling
		// until it finishes.
		using (StringWriter sw = new StringWriter())
		{
			JsonTextWriter jsonTextWriter = new JsonTextWriter(sw);
			JsonSerializerSettings JSSettings = new JsonSerializerSettings();
			jsonTextWriter.Formatting = Newtonsoft.Json.Formatting.Indented;

			JsonSerializer serializer = JsonSerializer.Create(JSSettings);
			serializer.Serialize(jsonTextWriter, profile);

			SaveDataAsync saveDataAsync = new SaveDataAsync(mountPoint.saveData, userId, DirectoryName(), FileName(playerName), sw.ToString());
			while (!saveDataAsync.Finished())
			{
				yield return Patchable.System.WaitForIt();
			}

			// A failed write is only logged. The dirty flag stays cleared, so the profile is
			// written again only after the next MarkAsDirty.
			if (!saveDataAsync.success)
			{
				Debug.LogWarning("SaveProfile failed.");
			}

			yield return saveDataAsync.success;
		}
	}

	/// <summary>
	/// "Player1" by default, or the Steam user id as text when Steam is initialized.
	/// </summary>
	string GetPrimaryPlayerName()
	{
		var name = "Player1";
		if (SteamManager.Initialized) { name = Steamworks.SteamUser.GetSteamID().ToString(); }
		return name;
	}

	public PlayerProfile GetPrimaryUserProfile()
	{
		var playerName = GetPrimaryPlayerName();
		return GetProfile(playerName);
	}

	/// <summary>
	/// With no players registered this falls back to the primary profile. Otherwise only a local
	/// player gets a profile, and a remote or missing player gives null.
	/// </summary>
	public PlayerProfile GetProfile(UserManager.PlayerNumber playerNumber)
	{
		PlayerProfile playerProfile = null;
		if (UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Any) == 0)
		{
			playerProfile = GetPrimaryUserProfile();
		}
		else
		{
			var player = UserManager.Instance.GetPlayer(playerNumber, true);
			if (player != null && player.IsLocal)
			{
				playerProfile = GetProfile(GetPlayerName(playerNumber));
			}
		}
		return playerProfile;
	}

	public PlayerProfile GetProfile(string playerName)
	{
		// The empty lock waits only while another thread holds m_loadingMutex. It does not wait
		// for a running load, during which the name being reloaded returns null.
		lock (m_loadingMutex)
		{
		}

		LoadedPlayerProfile result;
		return m_profiles.TryGetValue(playerName, out result) ? result.PlayerProfile : null;
	}

	/// <summary>
	/// Starts at most one save coroutine at a time: the save flag is set under the lock before
	/// WaitSaveProfiles starts, so later frames skip until it clears. With AllowSaving false the
	/// dirty flag stays set and is saved once saving is allowed again.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();
		if (AllowSaving)
		{
			bool profilesDirtyValue = false;
			lock (m_dirtyMutex)
			{
				profilesDirtyValue = m_profilesDirty;
			}

			if (profilesDirtyValue)
			{
				lock (m_savingMutex)
				{
					if(!m_saveInProgress)
					{
						m_saveInProgress = true;
						StartCoroutine(WaitSaveProfiles());
					}
				}
			}
		}
	}

	public string GetPlayerName(UserManager.PlayerNumber playerNumber)
	{
		// NOTE: The player name must contain NO punctuation for accessing player preferences on PS4
		var playerName = string.Format("Player{0}", (int)playerNumber + 1);

		// With no players this matches GetPrimaryPlayerName. Otherwise, under Steam, only the
		// local lead player is named by Steam id and the rest keep "PlayerN" (player number 1
		// gives "Player2"). Start loads only PlayerN names, so a Steam-id profile exists only once
		// something such as PreLoadProfile loads it.
		if (UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Any) == 0)
		{
			playerName = GetPrimaryPlayerName();
		}
		else if (SteamManager.Initialized)
		{
			var leadUser = UserManager.Instance.GetLocalLeadPlayer(false);
			if (leadUser.PlayerNumber == playerNumber)
			{
				playerName = Steamworks.SteamUser.GetSteamID().ToString();
			}
		}

		return playerName;
	}

	/// <summary>
	/// deviceType is not used; every call logs a warning and returns the primary player name.
	/// </summary>
	public string GetPlayerNameForDevice(PlayerControls.DeviceType deviceType)
	{
		Debug.LogWarning("GetPlayerNameForControllerIndex only really works on PS4");
		return GetPrimaryPlayerName();
	}

	private static string DirectoryName()
	{
		return "ProfileData";
	}

	private string FileName(string playerName)
	{
		return playerName + ".json";
	}

	/// <summary>
	/// Static so profile tables can flag a change without a reference to this component; the write
	/// itself happens in a later DUOUpdate.
	/// </summary>
	internal static void MarkAsDirty()
	{
		lock (m_dirtyMutex)
		{
			m_profilesDirty = true;
		}
	}

	/// <summary>
	/// While a save or load runs, this logs an error and leaves the profile loaded. Otherwise it
	/// drops the profile from memory and from the preloaded set, logging the loaded names before
	/// and after. Later save passes no longer write any of its unsaved changes.
	/// </summary>
	internal void UnloadProfile(string playerName)
	{
		lock (m_savingMutex)
		{
			if (!m_saveInProgress)
			{
				lock (m_loadingMutex)
				{
					if (!m_loadInProgress)
					{
						OnScreenLog.Add(string.Format("UnloadProfile playerName = {0}", playerName));
						foreach (var entry in m_profiles)
						{
							OnScreenLog.Add(string.Format("UnloadProfile m_profiles BEFORE entry = {0}", entry.Key));
						}

						if (m_profiles.ContainsKey(playerName))
						{
							m_profiles.Remove(playerName);
						}
						
						m_preLoadedProfiles.Remove(playerName);

						foreach (var entry in m_profiles)
						{
							OnScreenLog.Add(string.Format("UnloadProfile m_profiles AFTER entry = {0}", entry.Key));
						}
					}
					else
					{
						Debug.LogError("UnloadProfile called during loading.");
					}
				}
			}
			else
			{
				Debug.LogError("UnloadProfile called during saving.");
			}
		}
	}
}
