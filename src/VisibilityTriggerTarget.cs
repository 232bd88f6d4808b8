using ExtensionMethods;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows or hides its targets when triggered, optionally toggling back by hand or after
/// m_toggleTime, and keeps every client in step through RPCs keyed by name hashes.
/// </summary>
[AddComponentMenu("New Triggers/Targets/Visibility/Visibility Trigger Target")]
public class VisibilityTriggerTarget : TriggerTarget
{
    public enum VisibilityAction
    {
        On,
        Off
    };

    public enum ToggleType
    {
        None,
        ToggleOnTrigger,
        ToggleOnTimer
    };

    public VisibilityAction m_visibilityAction;
    public ToggleType m_toggleType;
    public float m_toggleTime;

    /// <summary>
    /// Holds the visibility to apply on the next Activate, not the targets' present visibility.
    /// </summary>
    protected bool m_active;

    private ITriggerActionTarget[] m_iTriggerActionTargetsIncludingInactive = new ITriggerActionTarget[0];
    /// <summary>
    /// Last visibility this trigger applied to its targets; starts as the opposite of m_active so
    /// the first activation counts as a change.
    /// </summary>
    protected bool m_targetsCurrentActiveState; // Current state of trigger targets

    /// <summary>
    /// Set while a timer toggle is pending; SpecificShouldTrigger refuses new triggers until it
    /// clears.
    /// </summary>
    private bool m_waitingForTimerToggle;

    /// RPC CoRoutine helpers
    private List<int> m_rpcCoRoutineExecutedList;
    /// <summary>
    /// Shared across clients by RPC_UpdateCoRoutineID so each timer toggle gets an ID every client
    /// can recognise.
    /// </summary>
    private int m_rpcCoRoutineID = 1;

    protected override void Start()
    {
        base.Start();

        // Must run after the inspector values are loaded, since it derives m_active and
        // m_targetsCurrentActiveState from m_visibilityAction.
        SetVisibilityAction(m_visibilityAction);

        m_rpcCoRoutineExecutedList = new List<int>();

        // Get all trigger action targets including inactive
        for (int i = 0, iMax = m_targets.Length; i < iMax; i++)
        {
            if (m_targets[i] != null)
            {
                // Passing true also collects interfaces on inactive children, so hidden targets
                // still get OnActivateTrigger once they become active.
                ITriggerActionTarget[] iTriggerActionTargetsIncludingInactive = m_targets[i].GetInterfacesInChildren<ITriggerActionTarget>(true);
                foreach (var it in iTriggerActionTargetsIncludingInactive)
                {
                    Helpers.AddToArray(ref m_iTriggerActionTargetsIncludingInactive, it);
                }
            }
        }
    }

    /// <summary>
    /// Resets both state flags from the action: On gives m_active true and
    /// m_targetsCurrentActiveState false, Off gives the reverse.
    /// </summary>
    public void SetVisibilityAction(VisibilityAction visibilityAction)
    {
        m_visibilityAction = visibilityAction;
        m_active = m_visibilityAction == VisibilityAction.On;
        m_targetsCurrentActiveState = !m_active;
    }

    // Previously, toggle trigger worked off it's own active variable. 
    // Now many different classes can activate targets of the toggle trigger, so this is not the case anymore. 
    // So instead, check targets for validity of their state.
    protected virtual void CheckAndCatchUpToggleState()
    {
        bool shouldFlip = false;
        bool shouldStayTheSame = false;
        for (int i = 0, iMax = m_targets.Length; i < iMax; i++)
        {
            if (m_targets[i] != null) // Could be null in pre-c26 levels
            {
                // Any target whose activeSelf differs from the recorded state was changed by
                // something other than this trigger.
                if (m_targets[i].activeSelf == m_targetsCurrentActiveState)
                {
                    shouldStayTheSame = true;
                }
                else
                {
                    shouldFlip = true;
                }
            }
        }

        // Something changed
        if (shouldFlip)
        {
            // A mix of changed and unchanged targets leaves no single state to adopt, so the flags
            // are left as they were.
            if (shouldStayTheSame)
            {
                // Some of the targets changed, but not all of them. 
                // No case for this yet, and no way how to fix this.
                Debug.LogError("Toggle trigger has had some of it's targets toggled by somebody else. But not all of them. No way I can recover from this. This needs to be fixed by design.", this);
            }
            else
            {
                // All targets were flipped elsewhere, so both flags flip to match and the next
                // press toggles from the real state.
                m_targetsCurrentActiveState = !m_targetsCurrentActiveState;
                m_active = !m_active;
            }
        }
    }

    // Logic to catch the toggle state when toggled by timeout somewhere different (client after master client has toggled it)
    private bool getNextActiveValue(TriggerCollider.ActivateReason reason)
    {
        if (m_toggleType == ToggleType.ToggleOnTrigger)
        {
            // On Exit the targets return to the action's own state; otherwise a trigger toggle
            // alternates the last value.
            if (reason == TriggerCollider.ActivateReason.Exit)
            {
                return m_visibilityAction == VisibilityAction.On;
            }
            else
            {
                return !m_active;
            }
        }
        else
        {
            // None and ToggleOnTimer always restore the configured action for the next activation,
            // so a timer toggle applies the opposite once and then resets.
            return m_visibilityAction == VisibilityAction.On;
        }
    }

    // Helper for toggle visibility
    private IEnumerator ActivateAfterTime(TriggerCollider.TriggerColliderState activator, float time, TriggerCondition conditionMet, int coRoutineID)
    {
        // Blocks further triggers until the timer fires; Activate clears it again.
        m_waitingForTimerToggle = true;

        yield return new WaitForSeconds(time);

        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "{0}:{1} : ActivateAfterTime : activator={2} time = {3} conditionMet={4} coRoutineID={5}", gameObject.name, m_netView.netViewID, activator.ToString(), time, conditionMet.ToString(), coRoutineID);

        // Broadcast CoRoutine executed
        Visibility_ExecutedCoRoutineRPC(coRoutineID);

        // We started the coroutine ( by pressing the trigger ), catch back the toggle state
        m_active = !(m_visibilityAction == VisibilityAction.On);

        // TimerToggle is the only reason allowed through while m_waitingForTimerToggle is set, and
        // it does not start another timer.
        Activate(activator, TriggerCollider.ActivateReason.TimerToggle, conditionMet);
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        // Any reason other than TimerToggle while a timer is pending is rejected, so the pending
        // toggle is not overridden.
        if (m_waitingForTimerToggle && reason != TriggerCollider.ActivateReason.TimerToggle)
        {
            Debug.LogError("VisibilityTriggerAction with timer toggle tried to activate while waiting for timer toggle. This shouldn't be possible.", this);
            return;
        }

        m_waitingForTimerToggle = false;

        if (m_toggleType == ToggleType.ToggleOnTrigger)
        {
            // User can press the button to toggle visibility
            if (reason == TriggerCollider.ActivateReason.Press || reason == TriggerCollider.ActivateReason.Hold)
            {
                // Only Press and Hold catch up with external changes before toggling; other
                // reasons apply m_active as stored.
                CheckAndCatchUpToggleState();
            }
        }

        int numTargets = m_targets.Length;

        // Toggle targets
        for (int i = 0; i < numTargets; i++)
        {
            if (m_targets[i] != null)
            {
                SetVisibilityRPC(m_targets[i], m_active);
            }
        }

        // Send Visibility Event to ITriggerActionTarget interfaces
        for (int i = 0, iMax = m_iTriggerActionTargetsIncludingInactive.Length; i < iMax; i++)
        {
            var behavior = m_iTriggerActionTargetsIncludingInactive[i] as Behaviour;
            // Check all behaviors, and only if they are active
            if (behavior == null || (behavior.enabled && behavior.gameObject != null && behavior.gameObject.activeInHierarchy))
            {
                m_iTriggerActionTargetsIncludingInactive[i].OnActivateTrigger(activator.m_gameObject, m_active);
            }
        }

        // Recorded before m_active advances, so it reflects what was just applied to the targets.
        m_targetsCurrentActiveState = m_active;

        // Store active state for next toggle. 
        m_active = getNextActiveValue(reason);

        // Toggle automatically after some time, start coroutine
        if (m_toggleType == ToggleType.ToggleOnTimer && reason != TriggerCollider.ActivateReason.TimerToggle)
        {
            // Keeps a valid ID for the RPC even when the debug path below skips starting the
            // coroutine.
            int coRoutineId = m_rpcCoRoutineID; // if we want to skip AllocationCoRoutineId, we still want to have correct id for RPC

            if ( ! NetConfig.NetForceCoRoutineVisibiltyError)
            {
                // Allocate ID for RPC
                coRoutineId = AllocateCoRoutineIdRPC();

                // Start CoRoutine
                StartCoroutine(ActivateAfterTime(activator, m_toggleTime, conditionMet, coRoutineId));
            }
            else
            {
                // Do not start the CoRoutine so we force the recovery path on other clients
                // This is debug feature that allows us to test NetConfig.NetForceCoRoutineVisibiltyError
                coRoutineId = AllocateCoRoutineIdRPC();
            }

            // Start RPC preventing double timeout on another clients
            for (int i = 0; i < numTargets; i++)
            {
                if (m_targets[i] == null) // Could be null in pre-c26 levels
                {
                    continue;
                }
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "Activate: {0}:{1} : Visibility_StartCoRoutineRPC : coRoutineID={2}", gameObject.name, m_netView.netViewID, coRoutineId);
                // Each other client starts a recovery coroutine for this target that fires 1
                // second after the originator's timer, in case the originator leaves.
                Visibility_StartCoRoutineRPC(m_targets[i].name, m_toggleTime, m_targetsCurrentActiveState, m_active, coRoutineId);
            }
        }
    }

    public override void OnStayTriggerNonEmpty()
    {
        // Since every object can be a server by it's own, this method is not restricted by ismaster()
        for (int i = 0, iMax = m_targets.Length; i < iMax; i++)
        {
            if (m_targets[i] != null)
            {
                if (m_targets[i].activeSelf != m_targetsCurrentActiveState)
                {
                    SetVisibilityRPC(m_targets[i], m_targetsCurrentActiveState);
                }
            }
            else
            {
                Debug.LogError("[click me] Missing target in list for VisibilityTriggerTarget", this);
            }
        }
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        // Returning false while a timer toggle is pending blocks activation from colliders.
        if (m_waitingForTimerToggle)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Recovery path on non-originating clients: if no executed-ID broadcast arrived for
    /// coRoutineId by the deadline, this client applies the timer toggle itself.
    /// </summary>
    IEnumerator ActivateAfterTimeFromRPC(float delaytime, int objectNameHash, int targetNameHash, bool targetsCurrentActiveState, bool active, int coRoutineId)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "ActivateAfterTimeFromRPC {0}:{1} : delaytime={2} objectName={3} targetName={4} targetsCurrentActiveState={5} active={6} coRoutineId={7}", gameObject.name, m_netView.netViewID, delaytime, objectNameHash, targetNameHash, targetsCurrentActiveState, m_active, coRoutineId);

        // delaytime already includes the extra 1 second, e.g. a 5 s toggle waits 6 s here.
        yield return new WaitForSeconds(delaytime);

        // Check if coRoutineId matches executedIdList ( true ){ skip } else { takeControl }
        if (!CheckCoRoutineIdExists(coRoutineId))
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "ActivateAfterTimeFromRPC {0} : Take Control, Originator disappeared", gameObject.name);

            m_targetsCurrentActiveState = targetsCurrentActiveState;
            m_waitingForTimerToggle = false;
            // Same reset as ActivateAfterTime: with action On the targets are switched off.
            m_active = !(m_visibilityAction == VisibilityAction.On);

            int numTargets = m_targets.Length;
            for (int i = 0; i < numTargets; i++)
            {
                // Only the target whose name hash was sent is changed; other targets get their own
                // RPC.
                if (m_targets[i] != null && m_targets[i] != null && NetHelpers.HashMatchesName(m_targets[i].name, targetNameHash))
                {
                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "ActivateAfterTimeFromRPC {0}:{1} : TargetGo={2} targetsCurrentActiveState = {3} active={4}", gameObject.name, m_netView.netViewID, m_targets[i].name, targetsCurrentActiveState, m_active);
                    SetVisibilityRPC(m_targets[i], m_active);
                }
            }
        }
        else
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "ActivateAfterTimeFromRPC {0} : Skip responsibility, happened on Originator", gameObject.name);
        }

        yield break;
    }

    // Coroutine ID
    public int AllocateCoRoutineIdRPC()
    {
        // Advances the local counter and sends the new ID to others; the caller uses
        // the returned value, e.g. counter 4 returns 5.
        m_rpcCoRoutineID++;
        Visibility_UpdateCoRoutineIdRPC(m_rpcCoRoutineID);
        return m_rpcCoRoutineID;
    }

    public bool CheckCoRoutineIdExists(int coRoutineId)
    {
        for (int i = 0; i < m_rpcCoRoutineExecutedList.Count; i++)
        {
            if (m_rpcCoRoutineExecutedList[i] == coRoutineId)
            {
                return true;
            }
        }

        return false;
    }

    // Update CoRoutineID RPC
    private void Visibility_UpdateCoRoutineIdRPC(int coRoutineId)
    {
        if (NetManager.NetOnlineMode)
        {
            m_netView.RPC("RPC_UpdateCoRoutineID", NetTargets.Others, NetHelpers.GetNameHash(gameObject.name), coRoutineId);
        }
    }

    [PunRPC]
    public void RPC_UpdateCoRoutineID(int goTargetNameHash, int coRoutineId)
    {
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            // IDs only move forward; a smaller incoming ID counts as a clash.
            if (coRoutineId >= m_rpcCoRoutineID)
            {
                m_rpcCoRoutineID = coRoutineId;
            }
            else // Handle clash
            {
                Debug.LogErrorFormat("RPC_UpdateCoRoutineID: coRoutineId - CLASH - m_rpcCoRoutineID={0} coRoutineID={1}", m_rpcCoRoutineID, coRoutineId);

                // Incoming coRoutineId is smaller than current m_rpcCoRoutineID
                // Master client broadcasts the next ID again.
                if (NetManager.isMasterClient)
                {
                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "RPC_UpdateCoRoutineID {0}:{1} : CLASH : goObjectName={2} m_rpcCoRoutineID={3} coRoutineId={4}", gameObject.name, m_netView.netViewID, gameObject.name, m_rpcCoRoutineID, coRoutineId);
                    AllocateCoRoutineIdRPC();
                }
            }
        }
    }

    // Was CoroutineExecuted already
    private void Visibility_ExecutedCoRoutineRPC(int coRoutineId)
    {
        if (NetManager.NetOnlineMode)
        {
            // Sent to All including the sender, so the originator records its own ID as well; the
            // check below stops a double entry.
            m_netView.RPC("RPC_Visibility_ExecutedCoRoutine", NetTargets.All, NetHelpers.GetNameHash(gameObject.name), coRoutineId);
        }
    }

    [PunRPC]
    public void RPC_Visibility_ExecutedCoRoutine(int goTargetNameHash, int coRoutineId)
    {
        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            if (CheckCoRoutineIdExists(coRoutineId))
            {
                // CoRoutine with this ID was already executed, do not execute it again
                // This happens because RPC is sent to originator as well, and originator would execute twice
            }
            else
            {
                if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "RPC_Visibility_ExecutedCoRoutine {0}:{1} CREATE : goObjectName={2} coRoutineId={3}", gameObject.name, m_netView.netViewID, gameObject.name, coRoutineId);

                // Record that coRoutine was executed
                m_rpcCoRoutineExecutedList.Add(coRoutineId);
            }
        }
    }

    // Sending delayed commands with coRoutines
    private void Visibility_StartCoRoutineRPC(string goTargetName, float toggleTime, bool targetsCurrentActiveState, bool active, int coRoutineId)
    {
        if (NetManager.NetOnlineMode)
        {
            if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "Visibility_StartCoRoutineRPC: {0}:{1} goTargetName={2} toggleTime={3} targetsCurrentActiveState={4} active={5} coRoutineId={6}", gameObject.name, m_netView.netViewID, goTargetName, toggleTime, targetsCurrentActiveState, active, coRoutineId);
            m_netView.RPC("RPC_Visibility_StartCoRoutine", NetTargets.Others, NetHelpers.GetNameHash(gameObject.name), NetHelpers.GetNameHash(goTargetName), toggleTime, targetsCurrentActiveState, active, coRoutineId);
        }
    }

    [PunRPC]
    public void RPC_Visibility_StartCoRoutine(int goObjectNameHash, int goTargetNameHash, float toggleTime, bool targetsCurrentActiveState, bool active, int coRoutineId)
    {
        if (NetHelpers.HashMatchesName(gameObject.name, goObjectNameHash))
        {
            for (int i = 0, iMax = m_targets.Length; i < iMax; i++)
            {
                // Targets are matched by name hash, so two targets with the same name would both
                // match.
                if (m_targets[i] != null && NetHelpers.HashMatchesName(m_targets[i].name, goTargetNameHash))
                {
                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetTimerVisibilityTT)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetTimerVisibilityTT, "RPC_Visibility_StartCoRoutine: {0}:{1} goObjectName={2} goTargetName={3} toggleTime={4} targetsCurrentActiveState={5} active={6} coRoutineId={7}", gameObject.name, m_netView.netViewID, gameObject.name, m_targets[i].name, toggleTime, targetsCurrentActiveState, active, coRoutineId);

                    // Starting recovery coroutine with 1s delay
                    StartCoroutine(ActivateAfterTimeFromRPC(toggleTime + 1.0f, goObjectNameHash, goTargetNameHash, targetsCurrentActiveState, active, coRoutineId));
                }
            }
        }
    }

    protected virtual void SetVisibilityRPC(GameObject go, bool visibleFlag)
    {
        // Local, i.e m_netView are not set
        if (m_netView == null)
        {
            go.SetActive(visibleFlag);
        }
        else
        {
            int nameHash = NetHelpers.GetNameHash(go.name);

            if (NetManager.NetOnlineMode)
            {
                // Both branches apply the change locally first and then send it to the others.
                if ( NetManager.isMasterClient && m_netView.name.Contains("AI_Trigger") )
                {
                    // Originator set rpc, so it doesn't need to change anything
                    RPC_SetVisibilityFlag(nameHash, visibleFlag);

                    // Send RPC to tell others about change
                    m_netView.RPC("RPC_SetVisibilityFlag", NetTargets.Others, nameHash, visibleFlag);
                }
                else
                {
                    // Local player pressed the switch. Execute locally, we can be master client.
                    RPC_SetVisibilityFlag(nameHash, visibleFlag);
                    m_netView.RPC("RPC_SetVisibilityFlag", NetTargets.Others, nameHash, visibleFlag);
                }
            }
            else
            {
                // Local player pressed the switch. Execute locally, we can be master client.
                RPC_SetVisibilityFlag(nameHash, visibleFlag);
            }
        }
    }

    [PunRPC]
    public void RPC_SetVisibilityFlag(int goTargetNameHash, bool flag)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetVisibilityTriggerTarget)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetVisibilityTriggerTarget, "RPC_SetVisibilityFlag: goTargetName={0} flag={1}", goTargetNameHash, flag);

        SetVisibilityFlagRPCImplementation(goTargetNameHash, flag);
    }

    /// <summary>
    /// Applies the flag to every non-null target whose name matches the hash, skipping those
    /// already in that state.
    /// </summary>
    protected virtual void SetVisibilityFlagRPCImplementation(int goTargetNameHash, bool flag)
    {
        int numSetTargets = 0;

        // Toggle all targets
        for (int i = 0, iMax = m_targets.Length; i < iMax; i++)
        {
            if (m_targets[i] != null && NetHelpers.HashMatchesName(m_targets[i].name, goTargetNameHash))
            {
                if (m_targets[i].activeSelf != flag)
                {
                    m_targets[i].SetActive(flag);

                    if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetVisibilityTriggerTarget)) DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetVisibilityTriggerTarget, "SetVisibilityFlagRPCImplementation: UPDATE : Target {0}  =  Active = {1}", m_targets[i].name, flag);
                }

                numSetTargets++;
            }
        }
    }
}
