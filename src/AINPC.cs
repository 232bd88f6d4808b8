/*
 * Scores player kills of NPC characters and runs their tannoy VO during high alert. Each enabled
 * NPC registers in AIManager.all_NPCs and leaves it on disable. A static slot shared by all NPCs
 * lets only one of them own tannoy VO at a time: UpdateTannoyVO claims it after a random wait and
 * releases it once the line ends, and PlayPlayerDiedTannoyVOIfCan claims it at once for the
 * player-died line. NPCs marked Assassinate give different scores and start a camera show on
 * death.
 */
using UnityEngine;

public class AINPC : AI
{
    /// <summary>
    /// Bounds in seconds for the random wait between tannoy lines; a draw of 42 means 42 seconds of
    /// waiting once the slot is free.
    /// </summary>
    protected const float kMinTimeBetweenTannoyVO = 30.0f;
    protected const float kMaxTimeBetweenTannoyVO = 60.0f;
    
    public enum NPCType
    {
        Normal,
        Assassinate,
        NeedToKnow
    }

    public enum NPCVOType
    {
        NPC_VO_1,    
        NPC_VO_2
    }

	#region Fields

    public bool m_fetchGuard;

    private NPCType m_npcType;

    private NPCVOType m_voType;

    /// <summary>
    /// Shared by every AINPC; non-null while one NPC's tannoy line is playing, which blocks all the
    /// others.
    /// </summary>
    private static AINPC m_npcPlayingTannoyVO = null;
    
	#endregion

	#region Properties

    public NPCType npcType
    {
        get { return m_npcType; }
        set { m_npcType = value; }
    }
    
    public NPCVOType voType
    {
        get { return m_voType; }
        set { m_voType = value; }
    }

    #endregion

    #region AI_NPC_Functions

	public override void HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint) {
        base.HealthChanged(health, oldHealth, newHealth, stunTime, doneBy, damageType, itemType, damagePoint);

        // Only a kill by a player is scored.
        if (doneBy.IsPlayer && health.Dead())
        {
            if (m_npcType == NPCType.Assassinate)
            {
                // Takedowns of an Assassinate target score only TakedownKill; any other killing
                // blow scores KillAssassinateNPC plus a silent or explosive bonus where the damage
                // type matches.
                if (DamageDealer.DamageType.QuietTakedown == damageType
                    || DamageDealer.DamageType.LoudTakedown == damageType
                    || DamageDealer.DamageType.QuietTakedownSeated == damageType
                    || DamageDealer.DamageType.LoudTakedownSeated == damageType)
                {
					playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.TakedownKill, doneBy.PlayerViewID);
                }
                else
                {
					playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.KillAssassinateNPC, doneBy.PlayerViewID);

                    switch (damageType)
                    {
                        case DamageDealer.DamageType.Silent:
						    playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.SilentKill, doneBy.PlayerViewID);
                            break;
                        case DamageDealer.DamageType.Explosive:
						    playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.ExplosiveKill, doneBy.PlayerViewID);
                            break;
                        default:
                            break;
                    }
                    // One-shot stat: a weapon kill where the health before this hit still equalled
                    // the starting health, so the target died to a single hit.
                    if (ItemKing.ItemCategory.Weapon == ItemKing.GetItemCategory(itemType)
                        && oldHealth == health.m_initialHealth
                        && doneBy.IsPlayer)
                    {
                        StatEventSystem.ReportStat(StatsEvent.AssassinateInOneShot, doneBy.Player.PlayerControl);
                    }
                }
                
                // The camera show runs for every player kill of an Assassinate target, takedown or
                // not.
                CameraShow.Create(gameObject, VisionSenseTarget.Colliders, new float[1], 4.0f, 2.0f, CameraShow.CameraPullType.Allow, LocalisationID.PIPREASON_NPCDEAD, CameraShow.CameraShowPriority.Normal);
            }
            else
            {
				playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.KillNPC, doneBy.PlayerViewID);
			}
        }
    }
    
	#endregion

	#region MonoBehaviour Functions

	protected override void Awake() {
		base.Awake();
        
        BipedAnimComponent = GetComponent<AnimatedObject>();
	}

    protected override void OnEnable()
    {
        base.OnEnable();
        Helpers.AddToArray<AINPC>(ref AIManager.all_NPCs, this);
    }

    protected override void OnDisable()
    {
        Helpers.RemoveFromArrayQuick<AINPC>(ref AIManager.all_NPCs, this);
        // Frees the tannoy slot if this NPC held it, so a disabled NPC cannot keep tannoy VO
        // blocked for the rest.
        if (m_npcPlayingTannoyVO == this)
        {
            m_npcPlayingTannoyVO = null;
        }
        base.OnDisable();
    }

    #endregion

    #region AI Functions

    protected override void SetClassVO() {
        // With the enum's default values, NPC_VO_1 gives range 0 and NPC_VO_2 gives range 1.
        m_classVORange = (int) m_voType; // this is in the prefab but is set here manually, bypassing the ClassType component, which doesn't appear to be on AI npcs
        m_classVORangeSet = true;
    }

    protected override void UpdateTannoyVO()
    {
        // Below orange threat no tannoy VO runs and both timers are left unchanged.
        if (AIVO == null || m_aiDirector.CurrentThreatLevel < AlertStates.m_orange) {
                return;
        }
        
        if (m_npcPlayingTannoyVO != null)
        {
            // While any NPC holds the slot the wait timer stays at zero, so the wait only starts
            // counting after the slot is freed.
            m_timeWaitedForTannoyVO = 0f;

            // The owner releases the slot once neither of its tannoy lines is still playing.
            if (m_npcPlayingTannoyVO == this && !AIVO.IsPlayingVO(VOManager.VO.NPCTannoy) && !AIVO.IsPlayingVO(VOManager.VO.NPCTannoyPlayerDead))
            {
                m_npcPlayingTannoyVO = null;
            }
        }
        else
        {
            m_timeWaitedForTannoyVO += Time.deltaTime;
            // A line starts only when the wait has passed and this NPC is alive, not stunned,
            // silent and off screen; the next wait is then drawn between 30 and 60 seconds.
            if (m_timeWaitedForTannoyVO >= m_timeToNextTannoyVO && m_HealthComponent.Alive() && !m_HealthComponent.Stunned()
                && (!AIVO.IsPlayingAnyVO()) && IsOffScreen(GetCollider(ColliderType.Collision)))
            {
                AIVO.RequestPlayVO(VOManager.VO.NPCTannoy, 0);
                m_npcPlayingTannoyVO = this;
                m_timeToNextTannoyVO = m_random.Range(kMinTimeBetweenTannoyVO, kMaxTimeBetweenTannoyVO);
            }
        }
    }

    public bool PlayPlayerDiedTannoyVOIfCan()
    {
        // Unlike the timed line this ignores the wait timer; it returns true only when it played
        // the line and took the slot.
        if (AIVO != null && m_npcPlayingTannoyVO == null && m_aiDirector.CurrentThreatLevel >= AlertStates.m_orange && m_HealthComponent.Alive()
            && !m_HealthComponent.Stunned() && (!AIVO.IsPlayingAnyVO()) && IsOffScreen(GetCollider(ColliderType.Collision)))
        {
            AIVO.RequestPlayVO(VOManager.VO.NPCTannoyPlayerDead, 0);
            m_npcPlayingTannoyVO = this;
            return true;
        }
        
        return false;
    }
    
    #endregion
}
