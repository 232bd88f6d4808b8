/*
 * When enabled, asks the level data to start the named music track. When disabled, it can stop the
 * music, but only if that same track is still playing and no music change is in progress.
 */
using UnityEngine;

public class StartMusicTrack : MonoBehaviour
{
	private SimpleMusicManager m_MusicManager;
	private LevelData m_LevelData;

	public string m_OnEnableMusicName;
	public bool m_StopPlayingOnDisable = false;

	void OnEnable ()
	{
		if(m_LevelData == null)
		{
			m_LevelData = (LevelData)PersistentScripts.LevelData;
		}

		if(m_MusicManager == null)
		{
			m_MusicManager = (SimpleMusicManager)PersistentScripts.SimpleMusicManager;
		}

		// An empty name skips the request, as does either persistent script being missing.
		if ( m_OnEnableMusicName != string.Empty && m_LevelData != null && m_MusicManager != null )
		{
			m_LevelData.StartLevelMusic(m_OnEnableMusicName);
		}
	}

	void OnDisable()
	{
		if(m_StopPlayingOnDisable && m_MusicManager != null &&
		   !m_MusicManager.ChangingMusic && m_MusicManager.CurrentMusicClipName == m_OnEnableMusicName)
		{
			// Passing a null clip with zero times is how this code stops the music.
			m_MusicManager.StartMusic(null, 0.0f, 0.0f);
		}
	}
}
