/*
 * Reads and writes a per-video watched flag in the primary user's profile, and calls the music
 * manager's StartMusic with a null argument. Each method does nothing when its persistent manager
 * or the profile is missing.
 */
using UnityEngine;


public class VideoPlayerCommon
{
	public bool GetVideoWatchedFromProfile( string videoWatchedKey )
	{
		ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		if ( profilePersistence != null )
		{
			PlayerProfile primaryUserProfile = profilePersistence.GetPrimaryUserProfile();
			// Also returns false for a null or empty key.
			if ( primaryUserProfile != null && string.IsNullOrEmpty( videoWatchedKey ) == false )
			{
				return primaryUserProfile.PlayerStats.GetBoolProfileValue( videoWatchedKey, false );
			}
		}
		return false;
	}

	public void SetVideoWatched( string videoWatchedKey )
	{
		ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		if ( profilePersistence != null )
		{
			PlayerProfile primaryUserProfile = profilePersistence.GetPrimaryUserProfile();
			if ( primaryUserProfile != null )
			{
				primaryUserProfile.PlayerStats.SetProfileValue( videoWatchedKey, true, false );
			}
		}
	}

	public void StopMusic()
	{
		SimpleMusicManager simpleMusicManager = (SimpleMusicManager)PersistentScripts.SimpleMusicManager;
		if ( simpleMusicManager != null )
		{
			// Passes null and two zero values to StartMusic.
			simpleMusicManager.StartMusic( null, 0f, 0f );
		}
	}
}
