/*
 * Plays a MovieTexture assigned to a RawImage along with an AudioSource, then moves the screen
 * manager to a follow-up screen. Skipping with Accept is allowed only after the video has been
 * watched once, as recorded in the player profile under m_videoWatchedKey. If the image holds no
 * MovieTexture, the player advances straight away.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PCVideoPlayer : MonoBehaviour
{
    public RawImage m_rawTexture;
    public AudioSource m_movieAudio;
    public UI_ScreenManager m_screenManager;
    public UI_CustomEventSystem m_customEventSystem;
    public Selectable m_advanceFirstSelectedItem;
    public GameObject m_advanceScreen;
    public string m_videoWatchedKey;
    public bool m_stopMusicWhenVideoPlays;
    public GameObject m_skipPrompt;
    public bool m_loopVideo = false;

    private MovieTexture m_movieTexture = null;
    private bool m_videoPlaying = false;
    private bool m_videoWatched = false;
    private VideoPlayerCommon m_videoPlayerCommon = new VideoPlayerCommon();
    
    private void OnEnable()
    {
        m_videoWatched = m_videoPlayerCommon.GetVideoWatchedFromProfile(m_videoWatchedKey);
        // The MovieTexture is taken from the image's texture. Any other texture type, or none,
        // skips playback and switches screens in the same OnEnable.
        if (m_rawTexture.mainTexture != null && m_rawTexture.mainTexture is MovieTexture)
        {
            m_movieTexture = m_rawTexture.mainTexture as MovieTexture;
            Play();
        }
        else
        {
            Advance();
        }
    }


    private void Play()
    {
        if (m_movieTexture != null) { m_movieTexture.Play(); }
        m_movieAudio.Play();
        if (m_stopMusicWhenVideoPlays) { m_videoPlayerCommon.StopMusic(); }
        m_videoPlaying = true;
    }
    
    private void Update()
    {
        if (m_videoPlaying)
        {
            if (m_skipPrompt)
            {
                // The skip prompt is visible only when this video was already marked watched
                // before it started.
                m_skipPrompt.SetActive(m_videoWatched);
            }
            // A looping video never advances from here, either by input or by reaching its end, so
            // another component must switch screens.
            if (PlayerControls.ButtonPressed(PlayerControls.Buttons.Accept) != PlayerControls.DeviceType.Unset && m_videoWatched && !m_loopVideo)
            {
                Advance();
            }
            if (m_movieTexture != null && !m_movieTexture.isPlaying && !m_loopVideo)
            {
                Advance();
            }
        }
    }

    /// <summary>
    /// Records the video as watched the first time through, so the next play allows skipping. It
    /// then shows m_advanceScreen and selects the configured item.
    /// </summary>
    private void Advance()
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
    }
}
