/*
 * Drives an AVPro MediaPlayer on the same GameObject and its DisplayUGUI, keeping the display
 * hidden until the first frame is ready. The video advances to the next screen when playback
 * finishes or when the configured continue input arrives. Advance records the video as watched in
 * the player profile, switches the screen manager, sets the selection and raises Finished. The
 * camera on the Bootstrap object is enabled while this component is enabled.
 */
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using UnityEngine.UI;

public class UI_VideoController : MonoBehaviour
{
    /// <summary>
    /// AcceptKey advances on any Accept press. AnyKey advances on any key, but only for an
    /// already-watched, non-looping video.
    /// </summary>
    public enum ContinueEventType
    {
        AcceptKey,
        AnyKey
    }

    public UI_CustomEventSystem     m_customEventSystem;
    public UI_ScreenManager         m_screenManager;
    public ContinueEventType        m_ContinueEventType;
    public GameObject               m_skipPrompt;
    public GameObject               m_advanceScreen;
    public Selectable               m_advanceFirstSelectedItem;
    public string                   m_videoWatchedKey;
    private bool m_videoWatched                 = false;
    /// <summary>
    /// Set true in OnEnable, so the profile reload at the top of Update runs only if something sets
    /// it back to false.
    /// </summary>
    private bool m_setVideoWatched              = false;
    private bool m_playing                      = false;
    public bool m_stopMusicWhenVideoPlays;
    public bool Finished { get; private set; }
    Camera m_videoCamera = null;
    MediaPlayer m_mediaPlayer                   = null;
    DisplayUGUI m_display                       = null;

    private VideoPlayerCommon m_videoPlayerCommon = new VideoPlayerCommon();

    void OnEnable()
    {
        m_mediaPlayer = gameObject.GetComponent<MediaPlayer>();
        // Video events such as FirstFrameReady and FinishedPlaying reach OnVideoEvent through this
        // listener.
        m_mediaPlayer.Events.AddListener(OnVideoEvent);

        m_display = gameObject.GetComponent<DisplayUGUI>();
        // Hidden until FirstFrameReady, so nothing is drawn before the video has a frame to show.
        m_display.enabled = false;

        m_videoWatched = m_videoPlayerCommon.GetVideoWatchedFromProfile(m_videoWatchedKey);
        m_setVideoWatched = true;
        m_playing = false;
        Finished = false;

        if (m_stopMusicWhenVideoPlays)
        {
            m_videoPlayerCommon.StopMusic();
        }
            
        m_videoCamera = Bootstrap.Instance.GetComponent<Camera>();
        if (m_videoCamera != null)
        {
            m_videoCamera.enabled = true;
        }
    }

    void OnDisable()
    {

        if (m_videoCamera != null)
        {
            m_videoCamera.enabled = false;
        }
    }

    /// <summary>
    /// When a video finishes, Advance is called the same way as skipping, so screen switching and
    /// the watched flag behave identically in both cases.
    /// </summary>
    public void OnVideoEvent(MediaPlayer mediaPlayer, MediaPlayerEvent.EventType eventType, ErrorCode errorCode)
    {
        switch (eventType)
        {
            // The first frame has been rendered
            case MediaPlayerEvent.EventType.FirstFrameReady:
                m_playing = true;
                if (m_display != null)
                {
                    m_display.enabled = true;
                }
                break;

            // The end of the file has been reached
            case MediaPlayerEvent.EventType.FinishedPlaying:
                Advance();
                break;
        }
    }


    void Update ()
    {
        if (m_setVideoWatched == false)
        {
            GetVideoWatchedFromProfile();
        }

        if (m_skipPrompt)
        {
            // The prompt reflects the watched state read when the component was enabled. It is
            // shown every frame whether or not the video has started.
            m_skipPrompt.SetActive(m_videoWatched);
        }

        // In AcceptKey mode the watched and looping checks do not apply, so Accept always
        // advances. The looping check treats a missing player as not looping.
        if ((m_ContinueEventType == ContinueEventType.AcceptKey && PlayerControls.ButtonPressed(PlayerControls.Buttons.Accept) != PlayerControls.DeviceType.Unset)
            || (m_ContinueEventType == ContinueEventType.AnyKey && Input.anyKeyDown && m_videoWatched && (m_mediaPlayer == null || m_mediaPlayer.Control.IsLooping() == false))
            )
        {
            Advance();
        }
	}

    /// <summary>
    /// Closes the current video before opening the new one from a path relative to StreamingAssets,
    /// with playback starting automatically. The display is hidden again until the new video's
    /// first frame is ready.
    /// </summary>
    public void PlayVideo(string path)
    {
        if (m_mediaPlayer != null)
        {
            m_mediaPlayer.CloseVideo();
            m_mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder, path, true);
            m_playing = false;

            if (m_display != null)
            {
                m_display.enabled = false;
            }
        }
    }

    /// <summary>
    /// Marks the video watched only the first time through, then shows m_advanceScreen and selects
    /// the configured item. It can be called by input, by the FinishedPlaying event or by other
    /// code.
    /// </summary>
    public void Advance()
    {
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
