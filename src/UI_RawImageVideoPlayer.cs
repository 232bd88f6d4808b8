/*
 * Plays a video into a RawImage by enabling the camera on the Bootstrap object while active and by
 * switching the screen manager when Advance is called. Advance disables that camera, records the
 * video as watched under m_videoWatchedKey and sets Finished so other code can poll for
 * completion. Music can be stopped when the component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_RawImageVideoPlayer : MonoBehaviour
{
    public UI_CustomEventSystem     m_customEventSystem;
    public UI_ScreenManager         m_screenManager;
    public GameObject               m_skipPrompt;
    public GameObject               m_advanceScreen;
    public Selectable               m_advanceFirstSelectedItem;
    public string                   m_moviePath;
    public RawImage                 m_uiRawImage;
    public string                   m_videoWatchedKey;
    private bool m_videoWatched                 = false;
    public int m_videoWidth                     = 1920;
    public int m_videoHeight                    = 1080;
    public int m_demuxVideoBufferSize           = 1024;
    public bool m_loopVideo                     = false;
    public bool m_stopMusicWhenVideoPlays;
    /// <summary>
    /// Reset to false in each OnEnable and set true by Advance, so it reflects only the current
    /// showing.
    /// </summary>
    public bool Finished { get; private set; }
    Camera m_videoCamera = null;

    private VideoPlayerCommon m_videoPlayerCommon = new VideoPlayerCommon();

    void OnEnable()
    {
        m_videoWatched = m_videoPlayerCommon.GetVideoWatchedFromProfile(m_videoWatchedKey);
        Finished = false;

        if (m_stopMusicWhenVideoPlays)
        {
            m_videoPlayerCommon.StopMusic();
        }

        // The camera is looked up on the Bootstrap object each time the component is enabled and
        // is turned off again in Advance.
        m_videoCamera = Bootstrap.Instance.GetComponent<Camera>();
        if (m_videoCamera != null)
        {
            m_videoCamera.enabled = true;
        }
    }

    private void OnDisable()
    {
    }

    private void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update ()
    {
	}

    /// <summary>
    /// Public so other code can end the video. The order matters: the camera is released first,
    /// then the watched flag is saved, then the screen and selection change.
    /// </summary>
    public void Advance()
    {
        if (m_videoCamera != null)
        {
            m_videoCamera.enabled = false;
        }

        if (m_videoWatched == false)
        {
            m_videoPlayerCommon.SetVideoWatched(m_videoWatchedKey);
        }

        if (m_screenManager != null)
        {
            m_screenManager.CurrentActiveScreen = m_advanceScreen;
        }
        
        if (m_customEventSystem != null && m_advanceFirstSelectedItem != null)
        {
            m_customEventSystem.SetSelectedGameObject(m_advanceFirstSelectedItem.gameObject);
        }

        Finished = true;
    }

    public void PlayVideo(string path)
    {
    }

    /// <summary>
    /// Reads the watched flag from the primary user's profile. With no profile system, no profile
    /// or an empty key, m_videoWatched keeps its current value.
    /// </summary>
    private void GetVideoWatchedFromProfile()
    {
        ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
        if (profilePersistence != null)
        {
            PlayerProfile profile = profilePersistence.GetPrimaryUserProfile();
            if (profile != null && string.IsNullOrEmpty(m_videoWatchedKey) == false)
            {
                m_videoWatched = profile.PlayerStats.GetBoolProfileValue(m_videoWatchedKey, false);
            }
        }
    }
}
