using System;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

// Steam through the game's own managers, over the Steamworks stand-in (one local user, files under the data folder).
public class NetSteamTests : IDisposable
{
	/// <summary>
	/// A fresh folder per test so cloud files from one test never reach another; deleted in
	/// Dispose.
	/// </summary>
	readonly string m_folder = Path.Combine(Path.GetTempPath(), "steam-" + Guid.NewGuid().ToString("N"));

	public NetSteamTests()
	{
		EngineLoop.Reset();
		EngineLoop.SetDataFolder(m_folder);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		EngineLoop.SetDataFolder(Path.Combine(Directory.GetCurrentDirectory(), "PlayerData"));
		// Static choices outlive the run; reset so the next test starts undecided and offline.
		NetConfig.MadeOnlineOrOfflineChoice = false;
		NetConfig.NetOnlineMode = false;
		Directory.Delete(m_folder, true);
	}

	// Steam starts once a run; each boot here is a run of its own.
	static void Boot()
	{
		GameBoot.ResetSteamStarted();
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
	}

	static ProfilePersistence Profiles { get { return (ProfilePersistence)PersistentScripts.ProfilePersistence; } }

	[Fact]
	public void AProfileChangeIsSavedToSteamCloudAndLoadedOnTheNextRun()
	{
		// The cloud file name as the profile save writes it: ProfileData, a backslash, the Steam
		// ID, then .json.
		string file = "ProfileData\\" + SteamUser.GetSteamID() + ".json";
		Boot();
		Assert.True(GameBoot.RunUntil(() => Profiles != null && Profiles.GetPrimaryUserProfile() != null, 300), "no profile");
		Profiles.GetPrimaryUserProfile().PlayerStats.SetProfileValue("XP", 1234);
		Assert.True(GameBoot.RunUntil(() => SteamRemoteStorage.FileExists(file), 300), "not saved");

		// Resets the engine but not the data folder, so the next boot is a new run that finds the
		// saved file.
		EngineLoop.Reset();
		Boot();
		Assert.True(GameBoot.RunUntil(() => Profiles != null && Profiles.GetPrimaryUserProfile() != null, 300), "not loaded");
		Assert.Equal(1234L, Convert.ToInt64(Profiles.GetPrimaryUserProfile().PlayerStats.ProfileValues["XP"]));
	}

	[Fact]
	public void AProfileChangeMadeWhileASaveIsWritingIsSavedToo()
	{
		string file = "ProfileData\\" + SteamUser.GetSteamID() + ".json";
		Boot();
		Assert.True(GameBoot.RunUntil(() => Profiles != null && Profiles.GetPrimaryUserProfile() != null, 300), "no profile");
		Profiles.GetPrimaryUserProfile().PlayerStats.SetProfileValue("XP", 1234);
		Assert.True(GameBoot.RunUntil(() => SteamRemoteStorage.FileExists(file), 300), "not saved");
		// Changed just after the first save shows up; 100 frames let the later save land too.
		Profiles.GetPrimaryUserProfile().PlayerStats.SetProfileValue("XP", 5678);
		GameBoot.RunFrames(100);

		EngineLoop.Reset();
		Boot();
		Assert.True(GameBoot.RunUntil(() => Profiles != null && Profiles.GetPrimaryUserProfile() != null, 300), "not loaded");
		Assert.Equal(5678L, Convert.ToInt64(Profiles.GetPrimaryUserProfile().PlayerStats.ProfileValues["XP"]));
	}
}
