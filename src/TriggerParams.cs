/*
 * Serializable settings for a trigger: its type, fire-once flag, who may trigger it, hold time,
 * per-requirement traits and collectables, and objects toggled while a button is held. The
 * constructor creates one default requirement entry, and ActivateActiveWhilstButtonHeld switches
 * the held-button objects only when their state changes.
 */
using System;
using UnityEngine;

[Serializable]
public class TriggerParams
{
    [Flags]
    public enum TriggerPlayer
    {
        Player1 = 0x1,
        Player2 = 0x2,
        Player3 = 0x4,
        Player4 = 0x8,
    }

    /// <summary>
    /// Players combine as bit flags; AnyPlayer has all four bits set, which is 0xF.
    /// </summary>
    public const TriggerPlayer AnyPlayer = TriggerPlayer.Player1 | TriggerPlayer.Player2 | TriggerPlayer.Player3 | TriggerPlayer.Player4;

    public enum TriggerType
    {
        Enter,
        Exit,
        EnterAndExit,
        ButtonPress,
        ButtonHold,
        ButtonHoldTriggerOnRelease,
        Stay,
        Scripted,
    }

    public TriggerType m_triggerType;

    public bool m_onlyFireOnce;

    [Serializable]
    public class TriggerRequirement
    {
        public bool m_consumeRequiredCollectables;

        [EnumFlag("Traits ALL")]
        [Space(10)]
        [Tooltip("Requires ALL of the selected traits")]
        public PlayerClassStats.Traits m_traitsRequiredAllOf;
        [EnumFlag("Traits ANY")]
        [Tooltip("Requires ANY of the selected traits")]
        public PlayerClassStats.Traits m_traitsRequiredAnyOf;
        public bool m_consumeRequiredTraits;

        [Header("Requirements")]
        public AlertZone[] m_aiFromAlertZones = new AlertZone[0];

        public ProxyItem[] m_requiredCollectables = new ProxyItem[0];

        /// <summary>
        /// True if the trait shares a bit with either mask, so a trait that appears only in the
        /// any-of mask still counts.
        /// </summary>
        public bool HasTraitRequirement(PlayerClassStats.Traits trait)
        {
            return (m_traitsRequiredAllOf & trait) != 0 || (m_traitsRequiredAnyOf & trait) != 0;
        }
    }

    public TriggerRequirement[] m_triggerRequirements;

    public enum TriggerBy
    {
        Player,
        AI,
        Both
    }
    public TriggerBy m_triggerBy = TriggerBy.Player;

    [SerializeField]
    protected GameObject[] m_activeWhilstButtonHeld;
    private bool m_ActivateActiveWhilstButtonHeld = false;

    public float m_holdTime = 3.3333333f;

    public TriggerParams()
    {
        // A new instance starts with exactly one empty requirement, so index 0 exists until the
        // array is replaced.
        m_triggerRequirements = new TriggerRequirement[1];
        m_triggerRequirements[0] = new TriggerRequirement();
    }

    public void ActivateActiveWhilstButtonHeld(bool active)
    {
        // Repeated calls with the same value do nothing, and null entries in the list are skipped.
        if (m_ActivateActiveWhilstButtonHeld != active)
        {
            m_ActivateActiveWhilstButtonHeld = active;
            if (m_activeWhilstButtonHeld != null)
            {
                foreach (GameObject go in m_activeWhilstButtonHeld)
                {
                    if (go != null)
                    {
                        go.SetActive(m_ActivateActiveWhilstButtonHeld);
                    }
                }
            }
        }
    }
}
