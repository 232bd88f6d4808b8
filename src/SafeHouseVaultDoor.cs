/*
 * Drives a safe-house vault door each frame. Once any player enters this trigger or the
 * inside-vault trigger, that fact is latched. In offline mode the locked state is then read once
 * from the lead player's stats, unlocking after any mission has been attempted. While unlocked, an
 * opening timer rotates the door in steps; on the first opening frame it plays a voice line and
 * may start a camera tour under a UI action map. While locked, online play, or a player who has
 * already seen it open, snaps the door fully open.
 */
using UnityEngine;

public class SafeHouseVaultDoor : PlayerTrackingTrigger
{
    public float m_timeToOpen = 5.0f;
    private bool m_vaultLocked = true;
    public GameObject m_vaultDoor;
    public PlayerTrackingTrigger m_insideVaultTrigger;
    public Animator m_vaultLightAnimator;

    public float m_startingRotationDegrees;
    public float m_endingRotationDegrees;

    // Has the vault locked state been checked (i.e. has that state been set).
    private bool m_checkedWhetherVaultLocked = false;

    /// <summary>
    /// Latched true and never reset, so leaving the triggers does not close the door.
    /// </summary>
    private bool m_playerHasEnteredTrigger = false;
    private bool m_vaultHasBegunOpening = false;
    private float m_currentOpeningTime = 0.0f;
    /// <summary>
    /// Rotation already applied to the door; it starts at 0, so the first step also applies
    /// m_startingRotationDegrees itself.
    /// </summary>
    private float m_previousRotation = 0.0f;

    public SafeHouseCameraPanTour m_vaultCameraPanTour = null;

    void Update ()
    {
        if(!m_playerHasEnteredTrigger)
        {
            m_playerHasEnteredTrigger = PlayersInTrigger || m_insideVaultTrigger.PlayersInTrigger;
        }

        if(m_userManager == null)
        {
            m_userManager = UserManager.Instance;
        }

        // May be null before UserManager exists; each use below checks for that.
        UserManager.Player player = (m_userManager != null) ? m_userManager.GetLocalLeadPlayer(true) : null;

        // Check whether we should fetch the vault locked state
        if (!m_checkedWhetherVaultLocked && m_playerHasEnteredTrigger)
        {
            // Online the vault stays locked here, so the else branch snaps the door open without
            // animation.
            m_checkedWhetherVaultLocked = true;
            // Different behaviour in offline mode to online mode
            if (NetManager.offlineMode && player != null)
            { 
                // The vault will be closed until the first mission has been attempted
                m_vaultLocked = !player.PlayerStats.GetAnyMissionAttempted();
            }
        }

        if (!m_vaultLocked)
        {
            // The vault only unlocks after the entry latch is set, so the timer grows here each
            // frame up to m_timeToOpen.
            m_currentOpeningTime = Mathf.Clamp(m_playerHasEnteredTrigger ? m_currentOpeningTime + Time.deltaTime : m_currentOpeningTime - Time.deltaTime, 0.0f, m_timeToOpen);
            float fNewRotation = Mathf.Lerp(m_startingRotationDegrees, m_endingRotationDegrees, m_currentOpeningTime / m_timeToOpen);
            // Rotate adds to the current rotation, so only the change since last frame is applied;
            // e.g. start 0, end 90, time 5: at 2.5 s the target is 45, and the door turns by 45
            // minus the previous value.
            m_vaultDoor.transform.Rotate(Vector3.up, fNewRotation - m_previousRotation);
            m_previousRotation = fNewRotation;

            // Exact equality holds because Clamp returns m_timeToOpen itself at the cap; the stat
            // is then set on every later frame.
            if(m_currentOpeningTime == m_timeToOpen)
            {
                if(player != null)
                {
                    player.PlayerStats.SetSeenVaultDoorOpen();
                }
            }

            if(m_vaultLightAnimator != null)
            {
                m_vaultLightAnimator.enabled = true;
            }

            if(!m_vaultHasBegunOpening)
            {
                // Guards the voice line and tour so they start once; the snap-open branch also
                // sets it.
                m_vaultHasBegunOpening = true;
                AudioManager audioManager = (AudioManager)PersistentScripts.AudioManager;
                audioManager.Play("VO_RonnieVault", AudioManager.Category.VO, false, PooledObject<AudioLocation>.GetInstance().Construct(true));            

                if(player != null && m_vaultCameraPanTour != null)
                {
                    // The UI map pushed here is popped by TourEnded when the tour reports its end.
                    SafeHouseGameLogic.Instance.PushActionMap(player.PlayerControls, PlayerControls.ActionMap.UI, 30);
                    PlayerControls.SetCursor(PlayerControls.CursorType.None);
                    m_vaultCameraPanTour.RegisterEndTourCallBack(TourEnded);
                    m_vaultCameraPanTour.StartTour(player.PlayerControl);
                }
            }
        }
        else
        {
            if(!NetManager.offlineMode || (player != null && player.PlayerStats.GetSeenVaultDoorOpen()))
            {
                // Comparing against the end angle makes the snap run once, after which
                // m_previousRotation matches.
                if(m_previousRotation != m_endingRotationDegrees)
                {
                    m_vaultDoor.transform.Rotate(Vector3.up, m_endingRotationDegrees - m_previousRotation);
                    m_currentOpeningTime = m_timeToOpen;
                    m_previousRotation = m_endingRotationDegrees;
                    m_vaultHasBegunOpening = true;
                }
            }
        }
    }

    private void TourEnded()
    {
        SafeHouseGameLogic.Instance.PopActionMap();
    }
}
