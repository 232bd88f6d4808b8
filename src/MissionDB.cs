/*
 * Builds a catalogue of missions keyed by name, with one entry for each text asset in the
 * Resources "TuneableFiles" folder. Each file is read through TuneableReader, and chosen "level/",
 * "Objectives/", "ObjectiveIcons/" and "Jobs" values are copied into a MissionData. The
 * constructor fills the catalogue, loads objective sprites into a static map shared by all
 * instances, and subscribes to LevelData.OnTuneablesLoaded so that every later tuneables load
 * clears and rebuilds the catalogue. Missing keys fall back to defaults, and names that fail to
 * parse as an enum are logged and leave that field at its default.
 */
using System.Collections.Generic;
using Assets.Scripts.TuneableData;
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// MissionDB contains all the information required to populate the Mission Screen.
/// </summary>
public class MissionDB
{   
    /// <summary>
    /// Values are read from "level/Type" with Enum.Parse on the raw string, so tuneable text must
    /// match these member names exactly, including case.
    /// </summary>
    public enum MissionType
    {
        [EnumValueInt(-1, LocalisationID.EMPTY_STRING)]
        Steal,
        [EnumValueInt(-1, LocalisationID.EMPTY_STRING)]
        Assassinate,
        [EnumValueInt(-1, LocalisationID.EMPTY_STRING)]
        Sabotage
    }

    /// <summary>
    /// Location menu indices. FirstBank holds flat mission index 12 (UI_LevelSelectScreenController
    /// m_firstBankMissionIndex) at three missions a location, so it is the fifth entry.
    /// </summary>
    public enum Location
    {
        FirstBank = 4
    }

	/// <summary>
	/// Object structure holding level information for use on the mission screen and to check user's progress on completing levels.
	/// </summary>
	public class MissionData
	{
        /// <summary>
        /// Both arrays hold three lists, one for each PlayerScoreTracking.ObjectiveType cast to 0,
        /// 1 or 2. LoadLevelData and GetNumberOfObjectives index them that way, so the size must
        /// stay in step with those loops.
        /// </summary>
        public MissionData()
        {
            m_objectiveIcons    = new List<string>[3];
            m_objectives        = new List<LocalisationID>[3];
            for (int i = 0; i < 3; ++i)
            {
                m_objectives[i]     = new List<LocalisationID>();
                m_objectiveIcons[i] = new List<string>();
            }
            m_jobs              = new List<string>();
        }

        public bool                     m_availableInBuild  = false;
        /// <summary>
        /// LoadLevelData sets this and the next flag to false whenever their keys are missing, so
        /// only an explicit true unlocks them.
        /// </summary>
        public bool                     m_initalUnlockedLevel = false;
        public bool                     m_finalLevel = false;
        public int                      m_requiredRank      = 0;
        public string                   m_missionName       = null;
        /// <summary>
        /// Becomes an empty string rather than null when the tuneable key is missing, but only for
        /// data built by LoadLevelData.
        /// </summary>
        public string                   m_requiredMissionCompleted     = null;
        /// <summary>
        /// These four fields stay at default(LocalisationID) when their key is missing or its text
        /// is not a LocalisationID name.
        /// </summary>
        public LocalisationID           m_locationDescription;
        public LocalisationID           m_missionTitle;
        public LocalisationID           m_missionDescription;
        public LocalisationID           m_missionLocation;
        public MissionType              m_missionType       = MissionType.Steal;
        public List<LocalisationID>[]   m_objectives;
        public List<string>[]           m_objectiveIcons;
        public List<string>             m_jobs;
        public int                      m_numOfWeaponTokens = 0;
        public int                      m_numOfGearTokens = 0;
        public int                      m_allLootXP = 0;
        /// <summary>
        /// Date and time are kept as the raw tuneable strings, with an empty string when absent.
        /// </summary>
        public string                   m_date              = null;
        public string                   m_time              = null;
	}

    /// <summary>
    /// Keyed by the tuneable asset name with ordinal comparison, so lookups are case-sensitive and
    /// must match the file name exactly.
    /// </summary>
    private Dictionary<String, MissionData>          m_missionDB = new Dictionary<String, MissionData>((IEqualityComparer<String>)StringComparer.Ordinal);

    public MissionDB()
    {
        PopulateMissionDB();
        PreloadObjectiveIcons();
        // The event's LevelData argument is ignored: any tuneables load rebuilds the whole
        // catalogue from Resources.
        LevelData.OnTuneablesLoaded += (LevelData levelData) => PopulateMissionDB();
    }

    /// <summary>
    /// Static and shared by every MissionDB; each constructor call sets entries by name, so a later
    /// sprite with the same name replaces an earlier one.
    /// </summary>
    static private Dictionary<String, Sprite> m_objectiveIcons = new Dictionary<String, Sprite>((IEqualityComparer<String>)StringComparer.Ordinal);
    private void PreloadObjectiveIcons()
    {
        // Loads every sprite under the folder. A sprite whose name is not in this map later makes
        // TryGetObjectiveIcon log an error.
        Sprite[] missionIcons = Resources.LoadAll<Sprite>("ObjectiveIcons/");
        foreach(Sprite icon in missionIcons)
        {
            m_objectiveIcons[icon.name] = icon;
        }
    }

    /// <summary>
    /// Returns null silently for a null or empty name, and logs an error and returns null for a
    /// name that was never loaded.
    /// </summary>
    static public Sprite TryGetObjectiveIcon(string icon)
    {
        if(!string.IsNullOrEmpty(icon))
        {
            Sprite objective = null;
            if(m_objectiveIcons.TryGetValue(icon, out objective))
            {
                return objective;
            }
            else
            {
                Debug.LogError("Trying to load invalid objective icon" + icon);
            }
        }
        return null;
    }

    private void PopulateMissionDB()
    {
        //Clear Old Mission Data
        m_missionDB.Clear();

        // Each asset's name is used both as the mission key and as the file name handed to the
        // reader.
        UnityEngine.Object[] levelDataFiles = Resources.LoadAll("TuneableFiles", typeof(TextAsset));
        foreach(UnityEngine.Object file in levelDataFiles)
        {
            // LoadLevelData inserts with Dictionary.Add, so two text assets with the same name
            // would throw on the second and stop the remaining loads.
            LoadLevelData(file.name);
        } 
	}

    /// <summary>
    /// Returns null for an unknown name. A null name throws, because Dictionary does not accept
    /// null keys.
    /// </summary>
    public MissionData GetMissionData(string missionName)
    {
        MissionData missionData = null;
        m_missionDB.TryGetValue(missionName, out missionData);
        return missionData;
    }

    //A generator method to return all mission data.
    public IEnumerable<MissionData> Missions(bool onlyAvailableInBuild = true)
    {
        // Runs lazily as the caller enumerates. With the default true it yields only missions
        // flagged available in build; with false it yields every mission. A rebuild during
        // enumeration changes the dictionary and makes the enumerator throw.
        foreach(KeyValuePair<String,MissionData> missionKeyVal in m_missionDB)
        {
            if (missionKeyVal.Value.m_availableInBuild == true || onlyAvailableInBuild == false)
            {
                yield return missionKeyVal.Value;
            }
        }
    }
    
    private void LoadLevelData(string missionName)
    {
        TuneableReader reader = new TuneableReader(null);
        // A null result skips the file, so that mission never appears in the catalogue.
        Dictionary<String, object> tuneableDictionary = reader.ReadFile(missionName);       
        
        if ( tuneableDictionary != null )
        {
            MissionData newMission = new MissionData();

			// The starting value is overwritten on both branches: a missing key makes the mission
			// unavailable in build.
			bool availableInBuild = true;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/AvailableInBuild", out availableInBuild))
                newMission.m_availableInBuild = availableInBuild;
            else
                newMission.m_availableInBuild = false;

            bool initalUnlockedLevel = false;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/InitialUnlockedLevel", out initalUnlockedLevel))
                newMission.m_initalUnlockedLevel = initalUnlockedLevel;
            else
                newMission.m_initalUnlockedLevel = false;

            bool finalLevel = false;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/FinalLevel", out finalLevel))
                newMission.m_finalLevel = finalLevel;
            else
                newMission.m_finalLevel = false;


            newMission.m_missionName = missionName;

            int requiredRank = 0;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/RequiredRank", out requiredRank) )
                newMission.m_requiredRank = requiredRank;
            else
                newMission.m_requiredRank = 0;

			string requiredMission = string.Empty;
			// A missing key leaves no prerequisite, stored as an empty string.
			if( !TunableHelpers.TryGetValue(tuneableDictionary, "level/RequiredMissionCompleted", out requiredMission) )
			    requiredMission = string.Empty;
			   
			newMission.m_requiredMissionCompleted = requiredMission;
			
            string LevelLocationDescription;
            // If the key is missing, the warning is raised only for missions available in build,
            // since hidden levels may omit presentation text.
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/LocationDescription", out LevelLocationDescription))
            {
                try { newMission.m_locationDescription = (LocalisationID)Enum.Parse(typeof(LocalisationID), LevelLocationDescription); }
                catch (ArgumentException) { Debug.LogError("Location Description: " + LevelLocationDescription + " is not a LocalisationID " + missionName); } 
            }
            else if (newMission.m_availableInBuild)
            {
                Debug.LogWarning("Location Description is not specified for " + missionName);
            }

            string LevelTitle;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/Title", out LevelTitle))
            {
                try { newMission.m_missionTitle = (LocalisationID)Enum.Parse(typeof(LocalisationID), LevelTitle); }
                catch (ArgumentException) { Debug.LogError("Level Title: " + LevelTitle + " is not a LocalisationID " + missionName); };
            }
            else if (newMission.m_availableInBuild)
            {
                Debug.LogWarning("Level Title is not specified for " + missionName);
            }

            string LevelDescription;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/Description", out LevelDescription))
            {
                try { newMission.m_missionDescription = (LocalisationID)Enum.Parse(typeof(LocalisationID), LevelDescription); }
                catch (ArgumentException) { Debug.LogError("Level Description: " + LevelDescription + " is not a LocalisationID " + missionName); };
            }
            else if (newMission.m_availableInBuild)
            {
                Debug.LogWarning("Level Description is not specified for " + missionName);
            }

            string LevelLocation;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/Location", out LevelLocation))
            {
                try { newMission.m_missionLocation = (LocalisationID)Enum.Parse(typeof(LocalisationID), LevelLocation); }
                catch (ArgumentException) { Debug.LogError("Level Location: " + LevelLocation + " is not a LocalisationID " + missionName); };
            }
            else if (newMission.m_availableInBuild)
            {
                Debug.LogWarning("Level Location is not specified for " + missionName);
            }

            string missionType;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/Type", out missionType))
            {
                // Falls back to Steal, the field default, when the type is missing or not a
                // MissionType name.
                try { newMission.m_missionType = (MissionType)Enum.Parse(typeof(MissionType), missionType); }
                catch (ArgumentException) { Debug.LogError("MIssion Type: " + missionType + " is not a MissionType " + missionName); }
            }
            else if (newMission.m_availableInBuild)
            {
                Debug.LogWarning("Mission Type is not specified for " + missionName);
            }

            // Walks the three objective types by index, reading "Objectives/<type name>". Each
            // entry is converted with ToString and parsed on its own, so an invalid entry is
            // logged and dropped while the rest of the list is kept. For example, two valid IDs
            // and one typo give a count of two.
            for (int j = 0; j < 3; ++j)
            {
                PlayerScoreTracking.ObjectiveType objectiveType = (PlayerScoreTracking.ObjectiveType)j;
                List<object> objectives;
                if (TunableHelpers.TryGetValue(tuneableDictionary, "Objectives/" + objectiveType.ToString(), out objectives))
                {
                    foreach (object objective in objectives)
                    {
                        try { newMission.m_objectives[j].Add((LocalisationID)Enum.Parse(typeof(LocalisationID), objective.ToString())); }
                        catch (ArgumentException) { Debug.LogError("Objective description: " + objective.ToString() + " is not a LocalisationID " + missionName); };
                    }
                }
            }

            for (int j = 0; j < 3; ++j)
            {
                PlayerScoreTracking.ObjectiveType objectiveType = (PlayerScoreTracking.ObjectiveType)j;
                List<object> objectiveIcons;
                // Icon names are stored unchecked; they are resolved against the preloaded sprites
                // only when TryGetObjectiveIcon is called.
                if (TunableHelpers.TryGetValue(tuneableDictionary, "ObjectiveIcons/" + objectiveType.ToString(), out objectiveIcons))
                {
                    foreach (object objectiveIconName in objectiveIcons)
                    {
                        try { newMission.m_objectiveIcons[j].Add(objectiveIconName.ToString()); }
                        catch (ArgumentException) { }
                    }
                }
            }

            List<object> jobs;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "Jobs", out jobs))
            {
                for (int j = 0; j < jobs.Count; ++j)
                {
                    // A non-string entry becomes null and is still added, so m_jobs keeps one slot
                    // per tuneable entry in the same order.
                    string job = jobs[j] as string;
                    newMission.m_jobs.Add(job);
                }
            }

            int numWeaponTokens = 0;
            // The token and loot XP totals default to zero when absent.
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/TotalWeaponTokens", out numWeaponTokens))
                newMission.m_numOfWeaponTokens = numWeaponTokens;
            else
                newMission.m_numOfWeaponTokens = 0;

            int numGearTokens = 0;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/TotalGearTokens", out numGearTokens))
                newMission.m_numOfGearTokens = numGearTokens;
            else
                newMission.m_numOfGearTokens = 0;

            int allLootXP = 0;
            if (TunableHelpers.TryGetValue(tuneableDictionary, "level/LootXP", out allLootXP))
                newMission.m_allLootXP = allLootXP;
            else
                newMission.m_allLootXP = 0;
            
            string missionDate = string.Empty;
            if (!TunableHelpers.TryGetValue(tuneableDictionary, "level/MissionDate", out missionDate))
                 missionDate = string.Empty;

            newMission.m_date = missionDate;

            string missionTime = string.Empty;
            if (!TunableHelpers.TryGetValue(tuneableDictionary, "level/MissionTime", out missionTime))
                 missionTime = string.Empty;

            newMission.m_time = missionTime;

            // PopulateMissionDB clears the dictionary first, so this Add conflicts only with a
            // same-named file in the same pass.
            m_missionDB.Add(missionName, newMission);            
        }
    }

    //Return all mission names
    public List<string> GetMissionNames()
    {
        // Only missions available in build are listed, in dictionary enumeration order rather than
        // any sorted order.
        List<string> missions = new List<string>();
        foreach(KeyValuePair<string, MissionData> missionKeyVal in m_missionDB)
        {
            if(missionKeyVal.Value.m_availableInBuild)
            {
                String missionName = missionKeyVal.Key;
                missions.Add(missionName);
            }
        }
        return missions;
    }

    public int GetNumberOfObjectives(string mission, PlayerScoreTracking.ObjectiveType objectiveType)
    {
        // The enum value indexes the three-slot array directly; a value outside 0..2 would throw
        // IndexOutOfRangeException.
        int index = (int)objectiveType;

        MissionData missionData = null;
        if (m_missionDB.TryGetValue(mission, out missionData))
        {
            return missionData.m_objectives[index].Count;
        }
        else
        {
            Debug.LogError("Trying to access Number Of Objectives for invalid mission: " + mission);
        }
        // An unknown mission returns 0 after logging, the same count as a known mission with no
        // objectives of that type.
        return 0;
    }

}
