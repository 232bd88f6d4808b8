/*
 * Runs a guided camera tour through an ordered array of nodes. StartTour raises the safe-house
 * tour flag and starts a coroutine that may play an intro voice clip over the first node, then
 * waits at least 1.2 seconds and until audio has been silent for half a second before showing the
 * next node. Update then advances to the next node only when both the node's dwell time has passed
 * and the voice audio has been quiet for long enough. After the last node, EndTour frees the
 * camera, turns player control back on, marks every player as having visited, clears the flag and
 * calls the registered callbacks. SwapNode moves the camera for the tour type, switches voice
 * clips, sets the localised text and outlines, and starts the node's animator after one second.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SafeHouseCameraPanTour : MonoBehaviour
{
    public enum CameraTourType
    {
        SoleFocus,
        PointOfInterest,
    }

    public delegate void EndTourCallBack();
 
    public float m_timeAtEachNode = 5;
    public CameraTourType m_cameraTourType;
    public Animator m_notifcationBoxAnimator;
    public Text m_titleText;
    public Text m_informationText;
    public string m_tourIntroAudioClip;
    public SafeHouseCameraPanNode[] m_cameraPanNodes;
    public GameObject m_screenPrompt;
    
    /// <summary>
    /// Gates the advancing in Update; set only once the intro wait has finished, so nodes cannot be
    /// skipped during it.
    /// </summary>
    bool m_doingTour = false;
    CameraBehaviour m_tourCamera;
    PlayerControl m_tourPlayerControl;
    int m_currentNodeIndex = 0;
    /// <summary>
    /// Real time of the last SwapNode, measured against m_timeAtEachNode.
    /// </summary>
    float m_lastChangeTimeStamp = 0;
    /// <summary>
    /// Counts scaled frame time while no voice clip is playing and is reset to 0 when a clip
    /// starts; advancing needs at least kWaitTimeAfterAudioStops.
    /// </summary>
    float m_timeSinceAudioStopped = 0;
    /// <summary>
    /// Shared by both coroutines and overwritten by every SwapNode, so a pending animator delay
    /// restarts when the node changes.
    /// </summary>
    float m_startedWaitingTime = 0;
    const float kWaitTimeAfterAudioStops = 0.5f;
    GameObject m_currentNodePointOfInterest;
    AudioManager m_audioManager;
    /// <summary>
    /// A single instance reused by every Play call, so IsPlaying and Stop always refer to the most
    /// recent clip.
    /// </summary>
    AudioClipInstance m_audioClipInstance = new AudioClipInstance();
    EndTourCallBack m_endTourCallBack;

    void Update()
    {
        if (m_doingTour)
        {
            if (!UI_Helpers.ExclusiveOverlayEnabled)
            {
                // Measured in real time, so time spent under an exclusive overlay still counts and
                // the node can advance right after the overlay closes.
                float secondsSinceLastChange = Time.realtimeSinceStartup - m_lastChangeTimeStamp;

                if (m_audioClipInstance == null || !m_audioClipInstance.Valid || !m_audioManager.IsPlaying(m_audioClipInstance))
                {
                    m_timeSinceAudioStopped += Time.deltaTime;
                }

                // Example with m_timeAtEachNode 5: a node whose clip lasts 8 s advances at about
                // 8.5 s, while a node without a clip keeps the earlier silence count and can
                // advance just after 5 s.
                if (secondsSinceLastChange > m_timeAtEachNode && m_timeSinceAudioStopped >= kWaitTimeAfterAudioStops)
                {
                    ProgressToNextNode();
                }
            } 
        }
    }

    void ProgressToNextNode()
    {
        // Example with three nodes: the index goes 0 to 1 to 2, and the next call while it is 2
        // ends the tour.
        if (m_currentNodeIndex < m_cameraPanNodes.Length - 1)
        {
            m_currentNodeIndex++;
            SwapNode(m_currentNodeIndex);
        }
        else // end of tour
        {
            EndTour();
        }
    }

    public void StartTour(PlayerControl playerControl)
    {
        // Raised straight away, before the delayed start.
        SafeHouseGameLogic.Instance.DoingTour = true;
        m_startedWaitingTime = Time.realtimeSinceStartup;
        StartCoroutine(StartTourAfterDelay(playerControl.player));
    }

/*
 * @brief Coroutine alows us to pause Update() while we wait for animations to start,
 * otherwise we risk ending the tour before any of the nodes start being swapped.
*/
    IEnumerator StartTourAfterDelay(UserManager.Player player)
    {
        m_tourCamera = player.cameraBehaviour;
        m_tourPlayerControl = player.PlayerControl;
        // With an intro clip, node 0 is shown under the intro without stopping it and the index
        // moves on, so the swap after the wait shows node 1.
        m_currentNodeIndex = 0;

        if (!string.IsNullOrEmpty(m_tourIntroAudioClip))
        {
            m_timeSinceAudioStopped = 0;

            if (m_audioManager == null)
            {
                m_audioManager = (AudioManager) PersistentScripts.AudioManager;
            }

            m_audioManager.Play(m_tourIntroAudioClip, AudioManager.Category.VO, false, PooledObject<AudioLocation>.GetInstance().Construct(true),false,m_audioClipInstance);
            SwapNode(m_currentNodeIndex, false);
            ++m_currentNodeIndex;
        }

        // Example: started at 10 s, the loop ends no earlier than 11.2 s and only after 0.5 s of
        // silence.
        while (Time.realtimeSinceStartup < (m_startedWaitingTime + 1.2f) || (m_timeSinceAudioStopped < kWaitTimeAfterAudioStops))
        {
            if (m_audioClipInstance == null || !m_audioClipInstance.Valid || !m_audioManager.IsPlaying(m_audioClipInstance))
            {
                m_timeSinceAudioStopped += Time.deltaTime;
            }

            yield return new WaitForEndOfFrame();
        }

        // With an intro clip and a single node, that node has already been shown.
        if (m_currentNodeIndex >= m_cameraPanNodes.Length)
        {
            // Clamps the index so EndTour hides the outlines of the node actually on screen.
            m_currentNodeIndex = m_cameraPanNodes.Length - 1;
            EndTour();
            yield break;
        }

        // Set only now, so Update starts timing nodes after the intro.
        m_doingTour = true;

        if (m_notifcationBoxAnimator != null)
        {
            m_notifcationBoxAnimator.SetBool("SlideIn", true);
        }

        // Also stamps m_lastChangeTimeStamp, so the first dwell period starts here.
        SwapNode(m_currentNodeIndex);
    }

    void EndTour()
    {
        // Hides the outlines of the node being shown when the tour ends.
        TurnOffNodeLineRenderers(m_currentNodeIndex);
        m_doingTour = false;

        switch(m_cameraTourType)
        {
            case CameraTourType.SoleFocus:
                m_tourCamera.SetFakePlayer(null, null);
                break;

            case CameraTourType.PointOfInterest:
                if (m_currentNodePointOfInterest != null)
                {
                    GameCamera.RemovePointOfInterest(m_currentNodePointOfInterest, UserManager.PlayerNumber.P1);
                    m_currentNodePointOfInterest = null;
                }
                break;
        }

        m_tourPlayerControl.enabled = true;
        if (m_notifcationBoxAnimator != null)
        {
            m_notifcationBoxAnimator.SetBool("SlideIn", false);
        }

        // clear the flag to allow the safehouse intro cut scene to run.
        using (System.Collections.Generic.IEnumerator<UserManager.Player> playerIt = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
        {
            while (playerIt.MoveNext())
            {
                UserManager.Player p = playerIt.Current;
                p.PlayerStats.SetFirstTimeInSafeHouse();
            }
        }

        SafeHouseGameLogic.Instance.DoingTour = false;

        if (m_endTourCallBack != null)
        {
            m_endTourCallBack();
        }
    }

    public void RegisterEndTourCallBack(EndTourCallBack endTourCallBack)
    {
        // Delegates combine, so each registration is called once per EndTour, and registering the
        // same method twice calls it twice.
        m_endTourCallBack += endTourCallBack;
    }

    public void SwapNode(int index, bool stopAudio = true)
    {
        switch(m_cameraTourType)
        {
            case CameraTourType.SoleFocus:
                m_tourCamera.SetFakePlayer(m_cameraPanNodes[index].gameObject, new GameCamera.CameraSmoothnessParams(m_cameraPanNodes[index].m_cameraSmoothness));
                break;

            case CameraTourType.PointOfInterest:
                // Only one point of interest is kept at a time; the previous node's is removed
                // first.
                if (m_currentNodePointOfInterest != null)
                {
                    GameCamera.RemovePointOfInterest(m_currentNodePointOfInterest, UserManager.PlayerNumber.P1);
                    m_currentNodePointOfInterest = null;
                }
                m_currentNodePointOfInterest = GameCamera.AddPointOfInterest(m_cameraPanNodes[index].gameObject, UserManager.PlayerNumber.P1);
                break;
        }
            
        // The intro path passes false here, so the intro clip keeps playing over the first node.
        if (m_audioClipInstance != null && m_audioClipInstance.Valid && stopAudio)
        {
            m_audioManager.Stop(m_audioClipInstance);
        }

        if (!string.IsNullOrEmpty(m_cameraPanNodes[index].m_audioClipName))
        {
            if (m_audioManager == null)
            {
                m_audioManager = (AudioManager) PersistentScripts.AudioManager;
            }

            m_audioManager.Play(m_cameraPanNodes[index].m_audioClipName, AudioManager.Category.VO, false, PooledObject<AudioLocation>.GetInstance().Construct(true),false,m_audioClipInstance);
            // Reset only when this node plays a clip; otherwise the silence count carries over
            // from before.
            m_timeSinceAudioStopped = 0;
        }

        if (m_titleText != null)
        {
            m_titleText.text = LocalisationSystem.GetText(GetIDFromString(m_cameraPanNodes[index].m_titleBoxTextLocalisationID));
        }

        if (m_informationText != null)
        {
            m_informationText.text = LocalisationSystem.GetText(GetIDFromString(m_cameraPanNodes[index].m_informationBoxTextLocalisationID));
        }

        foreach(RenderOutline r in m_cameraPanNodes[index].m_targetOutlines)
        {
            r.enabled = true;
        }

        // For index 0 this passes -1, which TurnOffNodeLineRenderers ignores.
        TurnOffNodeLineRenderers(index-1);

        m_startedWaitingTime = Time.realtimeSinceStartup;
        if (m_cameraPanNodes[index].m_animator != null)
        {
            // The node's behaviour array is passed as-is and looped over after the delay.
            StartCoroutine(StartAnimationAfterDelay(m_cameraPanNodes[index].m_animator, m_cameraPanNodes[index].m_ActivateComponents));
        }

        m_lastChangeTimeStamp = Time.realtimeSinceStartup;
    }

    void TurnOffNodeLineRenderers(int index)
    {
        if (index >= 0)
        {
            foreach(RenderOutline r in m_cameraPanNodes[index].m_targetOutlines)
            {
                r.enabled = false;
            }
        }
    }

    LocalisationID GetIDFromString(string str)
    {
        if (!string.IsNullOrEmpty(str))
        {
            try
            {
                // Enum.Parse matches names case-sensitively here and throws ArgumentException for
                // unknown names, which falls through to EMPTY_STRING.
                return (LocalisationID)System.Enum.Parse(typeof(LocalisationID), str);
            }
		    catch(System.ArgumentException)
            {
                Debug.LogErrorFormat("ERROR: SafehouseCameraPanTour has node with invalid localisation id {0} ",str);    
            }
		}

        return LocalisationID.EMPTY_STRING;
    }

    IEnumerator StartAnimationAfterDelay(Animator animator, Behaviour[] behavioursToEnable = null)
    {
        // Re-reads m_startedWaitingTime each frame, waiting one real second after the most recent
        // swap.
        while (Time.realtimeSinceStartup < m_startedWaitingTime + 1)
        {
            yield return new WaitForEndOfFrame();
        }

        animator.enabled = true;
        for (int i = 0; i < behavioursToEnable.Length; ++i)
        {
            behavioursToEnable[i].enabled = true;
        }
    }
}
