using System;
using UnityEngine;
using Xunit;

// Sounds through the game's AudioManager and music manager, over the FMOD stand-in and Resources/Audio/AudioClips.
public class AudioTests : IDisposable
{
	// A destroyed level leaves the static load state at Unloading, in which CoroutineHoster (the audio clips' set-up) refuses to start.
	static void ResetLevelState()
	{
		typeof(LevelData).GetField("m_levelLoadState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, LevelData.LevelLoadState.Unloaded);
	}

	public AudioTests()
	{
		EngineLoop.Reset();
		ResetLevelState();
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		// The menu level is loaded (level-ready silences music the level does not name).
		for (int i = 0; i < 300 && LevelData.levelLoadState != LevelData.LevelLoadState.Loaded; i++)
		{
			EngineLoop.RunFrame();
		}
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		ResetLevelState();
	}

	static AudioManager Audio { get { return (AudioManager)PersistentScripts.AudioManager; } }

	static void Run(int frames)
	{
		for (int i = 0; i < frames; i++)
		{
			EngineLoop.RunFrame();
		}
	}

	static AudioClipInstance Play(string clipName, bool loop)
	{
		AudioClipInstance instance = new AudioClipInstance();
		Audio.Play(clipName, AudioManager.Category.SFX, loop, PooledObject<AudioLocation>.GetInstance().Construct(true), false, instance);
		return instance;
	}

	[Fact]
	public void ASoundPlaysAndStops()
	{
		AudioClipInstance oneShot = Play("UI_Revive", false);
		AudioClipInstance pip = Play("UI_PIP", true);
		Assert.True(Audio.IsPlaying(oneShot));
		Run(31);
		Assert.False(Audio.IsPlaying(oneShot));
		Assert.True(Audio.IsPlaying(pip));
		Assert.True(Audio.Stop(pip));
		Assert.False(Audio.IsPlaying(pip));
		Assert.Equal(0, Audio.NumActive());
	}

	[Fact]
	public void AnUnlistedSoundPlaysTheFallback()
	{
		Assert.Null(Audio.GetClip("NoSuchSound"));
		Assert.True(Audio.IsPlaying(Play("NoSuchSound", false)));
	}

	[Fact]
	public void MusicSwitchesTrack()
	{
		SimpleMusicManager music = (SimpleMusicManager)PersistentScripts.SimpleMusicManager;
		Assert.True(music.StartMusic("Music_Menu", 1f, 0.2f));
		Run(120);
		Assert.Equal(1, Audio.NumActive());
		Assert.True(music.StartMusic("Music_Mission", 1f, 0.2f));
		Assert.True(music.ChangingMusic);
		Run(120);
		Assert.False(music.ChangingMusic);
		Assert.Equal("Music_Mission", music.CurrentMusicClipName);
		Assert.Equal(1, Audio.NumActive());
	}

	[Fact]
	public void ASoundKeepsTheUsersVolume()
	{
		// At half the user's SFX volume a looping sound stays at half its clip's volume.
		Audio.SetUserVolume(AudioManager.Category.SFX, 0.5f);
		Play("UI_PIP", true);
		Run(60);
		FMODAudioClip clip = (FMODAudioClip)Audio.GetClip("UI_PIP");
		float volume;
		clip.GetEventInstance(0).getVolume(out volume);
		Assert.InRange(volume, 0.49f * clip.GetVolume(), 0.51f * clip.GetVolume());
	}
}
