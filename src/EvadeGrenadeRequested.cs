/*
 * Delays an external grenade-evade request by a time read from level data, then passes an
 * EvadeGrenade behaviour to the base request slot through SetBehaviour. The two delay times and
 * their flag are static and shared by all instances, so the first Start that reads them
 * successfully fills them for every AI. A coroutine host created in Start runs the delay and is
 * stopped in OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class EvadeGrenadeRequested : ExternalActionRequested
{
    static float m_grenadeEvadeTimeUnawareOfThrower;
    static float m_grenadeEvadeTimeAwareOfThrower = 0;
    static bool m_grenadeEvadeTimeSet;
    /// <summary>
    /// True while a delay coroutine is waiting; any new request is ignored until it finishes.
    /// </summary>
    bool m_requestDelayInProgress;
    CoroutineHoster m_coroutineHoster;

    public bool RequestDelayInProgress{ get{ return m_requestDelayInProgress; } }

    public override void Start()
    {
        base.Start();

        if (!m_grenadeEvadeTimeSet)
        {
            LevelData levelData = PersistentScripts.LevelData.value ();
            if (levelData != null &&
                levelData.TryGetValue<float>("AIGrenadeDelayTimeAwareOfThrower", out m_grenadeEvadeTimeAwareOfThrower) &&
                levelData.TryGetValue<float>("AIGrenadeDelayTimeUnawareOfThrower", out m_grenadeEvadeTimeUnawareOfThrower)) {
                m_grenadeEvadeTimeSet = true;
            } else {
                // The flag stays false here, so the next instance's Start tries the level data
                // read again.
                Debug.LogError("Failed to get grenade evade times, AI will be evading immediatly as a result");
            }
        }

        m_coroutineHoster = CoroutineHoster.Create ("EvadeGrenadeRequested", true, true);
    }

    private void OnDestroy()
    {
        if (m_coroutineHoster != null) {
            m_coroutineHoster.Stop ();
            m_coroutineHoster = null;
        }
    }

    public void RequestEvadeAfterDelay(Grenade grenade, bool awareOfThrower)
    {
        if (!m_requestDelayInProgress) {
            VisionSenseTarget returnToCombatTarget = null;

            // Remembers the current combat target, if there is one, so that EvadeGrenade is
            // initialised with a target to return to.
            CombatBehaviour combatBehaviour = Owner.BehaviourStack.GetBehaviourOfType<CombatBehaviour> ();

            if (combatBehaviour != null) {
                returnToCombatTarget = combatBehaviour.Target;
            }

            // Before Start or after OnDestroy there is no host, and the request is silently
            // dropped.
            if (m_coroutineHoster != null) {
                m_coroutineHoster.Run (DelayThenRequestEvade (grenade, awareOfThrower, returnToCombatTarget));
            }
        }
    }

    IEnumerator DelayThenRequestEvade(Grenade grenade, bool awareOfThrower, VisionSenseTarget returnToCombatTarget)
    {
        // The flag is set inside the coroutine, so it rises only once the host begins running it.
        m_requestDelayInProgress = true;

        yield return new WaitForSeconds (awareOfThrower ? m_grenadeEvadeTimeAwareOfThrower : m_grenadeEvadeTimeUnawareOfThrower);

        EvadeGrenade evadeGrenade = ScriptableObject.CreateInstance<EvadeGrenade> ();
        evadeGrenade.InitEvadeGrenade (grenade, returnToCombatTarget);
        SetBehaviour (evadeGrenade);

        m_requestDelayInProgress = false;
    }
}
