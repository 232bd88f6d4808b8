/*
 * Helper for the mission summary screen: it decides whether the mission succeeded, starts a retry
 * or a scene change (telling the network room first when this client is master) and works out what
 * was newly unlocked. The tier and mission checks read and write one-shot boolean flags in the
 * player profile, so a notification found once is marked and not reported again. Callers are
 * expected to take the sets and lists returned by GetNewTiersForPlayer and GetUnlockItemsForPlayer
 * and feed them to SetNewTiersNotified and GetUnlockedString.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_MissionSummaryHelper
{
    public bool GetMissionSuccessful(UserManager userManager)
    {
        // The mission counts as a success as soon as any player of any kind has escaped; players
        // without a PlayerControl are skipped, and the using block disposes the enumerator even on
        // the early return.
        System.Collections.Generic.IEnumerator<UserManager.Player> enumerator = userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any);
        using (enumerator)
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.PlayerControl != null && enumerator.Current.PlayerControl.playerState == PlayerControl.PlayerState.Escaped)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void RetryMission(PlayerScoreTracking scoreTracking, FadeinOut fader, UI_AudioPlayer audioPlayer)
    {
        string levelName = scoreTracking.GetLevelName();

        // Only the online master resets the level-loaded flags and announces the level, so the
        // other clients learn the reload before the local fade starts.
        if (NetManager.NetOnlineMode && NetManager.isMasterClient)
        {
            NetRoomManager.Instance.ResetAllPlayersLevelLoaded();
            NetRoomGameView.Instance.MasterSetNextLoadLevel(levelName, GameLogic.Instance.HardcoreMode);
        }

        fader.FadeOut(levelName);

        LevelData data = (LevelData)PersistentScripts.LevelData;

        if (data != null)
        {
            // Marks the reload as a retry, unlike ChangeScene, which clears this flag.
            data.LoadPreviousDataFile = true;
        }

        if (audioPlayer != null)
        {
            audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
        }
    }

    public void ChangeScene(FadeinOut fader, UI_AudioPlayer audioPlayer, string nextScene)
    {
        // Nothing happens unless this client is master, so on other clients the call neither fades
        // nor plays a sound.
        if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.isMasterClient)
        {
            string injectNextLevel = nextScene;

            if (NetManager.NetOnlineMode)
            {
                NetRoomGameView.Instance.MasterSetNextLoadLevel(injectNextLevel, GameLogic.Instance.HardcoreMode);
            }

            // The callback runs when the fade ends and checks master status again, since it may
            // have changed while fading; only then is the room unlocked and reopened.
            fader.FadeOut(injectNextLevel, (string level) =>
            {
                if (NetManager.isMasterClient)
                {
                    NetRoomGameView.Instance.RoomLockedMode = false;
                    NetManager.RoomOpenAndVisible();
                }
            });

            LevelData data = (LevelData)PersistentScripts.LevelData;

            if (data != null)
            {
                data.LoadPreviousDataFile = false;
            }

            if (audioPlayer != null)
            {
                audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
            }
        }
    }

    public HashSet<PlayerScoreTracking.Tier> GetNewTiersForPlayer(PlayerProfile playerProfile, PlayerScoreTracking.Tier currentTier)
    {
        HashSet<PlayerScoreTracking.Tier> newTiers = new HashSet<PlayerScoreTracking.Tier>();

        // Walks every tier from enum value 1 up to the current tier, so value 0 is never returned.
        // For example, with current value 3 and only tier 1 notified, the result holds tiers 2 and
        // 3.
        for (int tierIndex = 1; tierIndex <= (int)currentTier; tierIndex++)
        {
            PlayerScoreTracking.Tier tier = (PlayerScoreTracking.Tier)tierIndex;
            string key = ProfileKeys.BuildTierUnlocksNotifiedKey(tier);
            bool hasUnlockBeenNotified = playerProfile.PlayerStats.GetBoolProfileValue(key);

            if (hasUnlockBeenNotified == false)
            {
                newTiers.Add(tier);
            }
        }

        return newTiers;
    }

    /// <summary>
    /// Marks each given tier as notified so that GetNewTiersForPlayer leaves it out next time.
    /// </summary>
    public void SetNewTiersNotified(PlayerProfile playerProfile, HashSet<PlayerScoreTracking.Tier> tiers)
    {
        foreach (PlayerScoreTracking.Tier tier in tiers)
        {
            string key = ProfileKeys.BuildTierUnlocksNotifiedKey(tier);

            //set complete
            playerProfile.PlayerStats.SetProfileValue(key, true);
        }
    }

    public List<ItemKing.Item> GetUnlockItemsForPlayer(HashSet<PlayerScoreTracking.Tier> newTiers, PlayerScoreTracking.Tier currentTier, bool allowAnyTier=false)
    {
        List<ItemKing.Item> unlockItems = new List<ItemKing.Item>();
        
        if (newTiers.Count > 0)
        {
            // With Tier0 as current tier no items are returned unless allowAnyTier is set; an
            // empty newTiers set also gives an empty list.
            if (currentTier != PlayerScoreTracking.Tier.Tier0 || allowAnyTier)
            {
                foreach (ItemKing.Item item in ItemKing.cachedItemEnum)
                {
                    foreach (PlayerScoreTracking.Tier newTier in newTiers)
                    {
                        if (ItemKing.GetUnlockTier(item) == newTier)
                        {
                            unlockItems.Add(item);
                            // Stops at the first matching tier so an item is added at most once
                            // per pass over the item list.
                            break;
                        }
                    }
                }
            }
        }

        return unlockItems;
    }

    /// <summary>
    /// Both reads and writes: a mission is reported only when it is available to the player and its
    /// notified flag is unset, and the flag is set here, so a second call returns false for the
    /// same missions.
    /// </summary>
    public bool GetAndSetNewMissionsUnlockedForPlayer(MissionDB missionDB, UserManager.Player player, PlayerProfile profile)
    {
        bool missionsUnlocked = false;

        foreach (MissionDB.MissionData data in missionDB.Missions(true))
        {
            // Missions unlocked from the start are never announced.
            if (!data.m_initalUnlockedLevel)
            {
                string keyName = ProfileKeys.BuildMissionUnlockedNotifiedKey(data.m_missionName);

                if (player.PlayerStats.MissionAvailable(data) && profile.PlayerStats.GetBoolProfileValue(keyName) == false)
                {
                    profile.PlayerStats.SetProfileValue(keyName, true);
                    missionsUnlocked = true;
                }
            }
        }
        
        return missionsUnlocked;
    }

    public bool GetArtifactCollectedForPlayer(UserManager.Player player)
    {
        // True only when the artifact was picked up during this mission, not when it was already
        // held at mission start.
        return (player.PlayerStats.GetArtifactCollected() && player.PlayerStats.GetArtifactCollectedAtMissionStart()==false);
    }

    /// <summary>
    /// Joins the localised texts for items, missions and artifacts in that order with " - " between
    /// them; with items and artifact only the result is the items text, " - ", then the artifacts
    /// text, and with nothing unlocked it is empty.
    /// </summary>
    public string GetUnlockedString(List<ItemKing.Item> unlockedItems, bool missionsUnlocked, bool artifactCollected)
    {
        string unlockedString = string.Empty;
        bool firstPrintedUnlock = true;

        if (unlockedItems.Count>0)
        {
            unlockedString += LocalisationSystem.GetText(LocalisationID.ITEMS_UNLOCKED);
            firstPrintedUnlock = false;
        }
        
        if (missionsUnlocked)
        {
            if (firstPrintedUnlock == false)
            {
                unlockedString += " - ";
            }

            unlockedString += LocalisationSystem.GetText(LocalisationID.MISSIONS_UNLOCKED);
            firstPrintedUnlock = false;
        }

        if (artifactCollected)
        {
            if (firstPrintedUnlock == false)
            {
                unlockedString += " - ";
            }

            unlockedString += LocalisationSystem.GetText(LocalisationID.ARTIFACTS_UNLOCKED);
            firstPrintedUnlock = false;
        }

        return unlockedString;
    }

    /// <summary>
    /// Checks three tier bands, each tied to one rank-up flag: Tier4 to Tier8 check the Tier5 flag,
    /// Tier9 to Tier12 the Tier10 flag, and Tier13 upward the Tier14 flag. A player at Tier10 whose
    /// Tier10 flag is unset gets true even if the Tier5 flag is also unset.
    /// </summary>
    public bool PlayerHasKeyRankUp(UserManager.Player player)
    {
        PlayerScoreTracking.Tier tier = player.PlayerStats.GetCurrentTier();
        PlayerProfile profile = player.PlayerStats.Profile;
        bool tier5Shown = profile.PlayerStats.GetBoolProfileValue(ProfileKeys.BuildTierRankUpShownNotifiedKey(PlayerScoreTracking.Tier.Tier5));
        bool tier10Shown = profile.PlayerStats.GetBoolProfileValue(ProfileKeys.BuildTierRankUpShownNotifiedKey(PlayerScoreTracking.Tier.Tier10));
        bool tier14Shown = profile.PlayerStats.GetBoolProfileValue(ProfileKeys.BuildTierRankUpShownNotifiedKey(PlayerScoreTracking.Tier.Tier14));

        // The first clause needs no extra brackets because && binds tighter than ||.
        bool keyRankUp =
          (tier >= PlayerScoreTracking.Tier.Tier4 && tier < PlayerScoreTracking.Tier.Tier9 && !tier5Shown ||
          (tier >= PlayerScoreTracking.Tier.Tier9 && tier < PlayerScoreTracking.Tier.Tier13 && !tier10Shown) ||
          (tier >= PlayerScoreTracking.Tier.Tier13 && !tier14Shown));

        if (keyRankUp)
        {
            return true;
        }
        return false;
    }

    public void GetFinalMissionCompleted(UserManager.Player player, PlayerScoreTracking scoreTracking,
        UI_CreditsScreenController.CreditsScrollFinishedCallback callBack, MissionDB missionDB, UI_CreditsScreenController creditsController,
        out bool finalMissionCompleted, out bool firstTimeFinalMissionCompleted)
    {
        // Both outputs start false so every early exit leaves them defined.
        finalMissionCompleted = firstTimeFinalMissionCompleted = false;

        MissionDB.MissionData missionData = missionDB.GetMissionData(Helpers.GetLoadedSceneName());

        if (missionData.m_finalLevel)
        {
            // Completion is judged by the primary objective at index 0 alone.
            finalMissionCompleted = scoreTracking.GetObjectiveComplete(PlayerScoreTracking.ObjectiveType.Primary, 0);

            if (finalMissionCompleted)
            {
                creditsController.AddCreditsFinishedCallback(callBack);

                // The first completion is detected by the unset OutroVideoWatched flag, which is
                // not set here, so this stays true on later completions until that flag is
                // written.
                if (player.PlayerStats.Profile.PlayerStats.GetBoolProfileValue("OutroVideoWatched") == false)
                {
                    firstTimeFinalMissionCompleted = true;
                    player.PlayerStats.Profile.PlayerStats.SetProfileValue("ShowSafeHouseEndGamePopup", true);
                }
            }
        }
    }

    /// <summary>
    /// Reports the NewTier stat once per tier, guarded by a per-tier profile flag, and logs instead
    /// of throwing when the player, its stats or its profile is null.
    /// </summary>
    public void FireRankUpStatEvent(UserManager.Player player)
    {
        if (player != null)
        {
            if (player.PlayerStats != null)
            {
                PlayerProfile profile = player.PlayerStats.Profile;

                if (profile != null)
                {
                    PlayerScoreTracking.Tier tier = player.PlayerStats.GetCurrentTier();

                    string hasRankUpShownStatEventKey = ProfileKeys.BuildTierRankUpHasFiredStatEvent(tier);

                    bool hasRankUpShownStatEventBeenReported =
                        profile.PlayerStats.GetBoolProfileValue(hasRankUpShownStatEventKey);

                    if (hasRankUpShownStatEventBeenReported == false)
                    {
                        StatEventSystem.ReportStat(StatsEvent.NewTier, player.PlayerControl, new IntegerStatEventMetaData((int)tier));

                        //report completed - only one shot
                        profile.PlayerStats.SetProfileValue(hasRankUpShownStatEventKey, true);

                        string key = ProfileKeys.BuildTierUnlocksNotifiedKey(tier);

                        bool complete = false;

                        // The later checks overwrite the earlier ones, so the key belongs to the
                        // highest of Tier4, Tier9 and Tier13 reached; at Tier14 the key is the
                        // Tier13 key.
                        if (tier >= PlayerScoreTracking.Tier.Tier4)
                        {
                            key = ProfileKeys.BuildTierUnlocksNotifiedKey(PlayerScoreTracking.Tier.Tier4);
                        }

                        if (tier >= PlayerScoreTracking.Tier.Tier9)
                        {
                            key = ProfileKeys.BuildTierUnlocksNotifiedKey(PlayerScoreTracking.Tier.Tier9);
                        }

                        if (tier >= PlayerScoreTracking.Tier.Tier13)
                        {
                            key = ProfileKeys.BuildTierUnlocksNotifiedKey(PlayerScoreTracking.Tier.Tier13);
                        }

                        // we do this so each tier are gated
                        if (tier == PlayerScoreTracking.Tier.Tier4 || 
                            tier == PlayerScoreTracking.Tier.Tier9 || 
                            tier == PlayerScoreTracking.Tier.Tier14)
                        {
                            complete = true;
                        }

                        if (complete)
                        {
                            profile.PlayerStats.SetProfileValue(key, true);
                        }
                    }
                }
                else
                {
                    Debug.Log("Profile was null!");
                }
            }
            else
            {
                Debug.Log("Player stats was null!");
            }
        }
        else
        {
            Debug.Log("Player was null!");
        }
    }
}
