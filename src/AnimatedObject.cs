/*
 * Mirrors an object's Animator parameters across the network. The owner writes parameters locally
 * and replicates the changes, and other peers apply what arrives. Awake wraps each Int, Float and
 * Bool parameter in an AnimatorParameter keyed by its animator hash. On the owner, the
 * SetAnimation* methods write the Animator, record the value and push changed parameters onto
 * m_sendList, which CheckAnimatorStateChange drains in DUOUpdate under a per-parameter rate limit.
 * On other peers, the RPC_AnimationStateChanged* methods apply at most one value per parameter per
 * frame and queue the rest in m_queuedList, which ProcessQueuedAnimParams drains one value per
 * parameter per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AnimatedObject : GenericDeterministicUpdateObject
{
    /// <summary>
    /// Decides the role each frame: isMine selects sending or receiving, and a netViewID of 0
    /// blocks both sending and most setting.
    /// </summary>
    private NetView m_netView = null;
    private Animator m_animator = null;
    private AudioManager m_AudioManager = null;
    /// <summary>
    /// Maps an animator parameter hash to its wrapper. It is filled once in
    /// GrabAllAnimatorParameters and used by every setter, RPC and Current* getter.
    /// </summary>
    private Dictionary<int, IAnimatorParameter> m_animatorParameters = null;
    /// <summary>
    /// Wrappers in Animator.parameters order; a slot stays null for a parameter whose type is not
    /// Int, Float or Bool.
    /// </summary>
    private IAnimatorParameter[] m_allAnimatorParameters = null;
    /// <summary>
    /// Owner-side parameters whose value may differ from the last send. Only the first
    /// m_sendListSize slots are live, and one parameter can appear more than once if it was set
    /// several times before the next update.
    /// </summary>
    private IAnimatorParameter[] m_sendList = null;
    private int m_sendListSize = 0;
    /// <summary>
    /// Receiver-side parameters that have values waiting in their own queue. A parameter appears
    /// here once per queued value, so its count in the list matches its queue length.
    /// </summary>
    private IAnimatorParameter[] m_queuedList = null;
    private int m_queuedListSize = 0;


    /// <summary>
    /// Type-erased view of AnimatorParameter&lt;T&gt;, so bool, float and int wrappers can share
    /// one dictionary and two lists. Callers switch on parameterType and cast back to the concrete
    /// type.
    /// </summary>
    public interface IAnimatorParameter
    {
        AnimatorControllerParameterType parameterType { get; }
        int id { get; }
        string animName { get; }
        /// <summary>
        /// Records the current value and the realtime clock as the last sent state, which
        /// CheckAnimatorStateChange compares against.
        /// </summary>
        void UpdatePreviousSent();
    }

    /// <summary>
    /// Tracks one animator parameter: its current value, the value and time of its last send, and a
    /// receive-side FIFO for values that arrive too close together.
    /// </summary>
    public class AnimatorParameter<T> : IAnimatorParameter where T : struct
    {
        /// <summary>
        /// Capacity of the receive queue. Reaching it logs an error in SetCurrentOrQueue, but the
        /// enqueue still runs.
        /// </summary>
        private const int MAX_QUEUED_VALUES = 64;
        private readonly CircularBuffer<T> m_queuedValues = new CircularBuffer<T>(MAX_QUEUED_VALUES);
        private int m_id = 0;
        private AnimatorControllerParameterType m_parameterType = AnimatorControllerParameterType.Bool;

        public AnimatorParameter(int id, AnimatorControllerParameterType parameterType, T current, float maxSendRate)
        {
            m_id = id;
            m_parameterType = parameterType;
            // Current starts at the controller default, and the next call marks it as already
            // sent. A later value equal to the default therefore never enters the send list, and
            // the rate limit counts from construction: with maxSendRate 0.25 and creation at
            // t=1.0, a change made at t=1.1 waits until t=1.25.
            this.current = current;
            (this as IAnimatorParameter).UpdatePreviousSent();
            lastFrame = 0;
            lastFrameAppliedQueuedValue = 0;
            this.maxSendRate = maxSendRate;
        }

        int IAnimatorParameter.id { get { return m_id; } }
        string IAnimatorParameter.animName { get { return AnimationID.ReverseLookup(m_id); } }
        AnimatorControllerParameterType IAnimatorParameter.parameterType { get { return m_parameterType; } }
        void IAnimatorParameter.UpdatePreviousSent() { previousSent = current; previousSentTime = Time.realtimeSinceStartup;}
        public T current { get; private set; }
        public T previousSent { get; private set; }
        public float previousSentTime { get; private set; }
        /// <summary>
        /// Minimum seconds between sends, compared against realtimeSinceStartup minus
        /// previousSentTime; it is set only in the constructor.
        /// </summary>
        public float maxSendRate { get; private set; }
        /// <summary>
        /// Frame of the last direct write; a second write within the same frame is queued by
        /// SetCurrentOrQueue.
        /// </summary>
        public int lastFrame {get; set;}
        /// <summary>
        /// Frame in which a queued value was last applied, which limits dequeues to one per frame.
        /// </summary>
        public int lastFrameAppliedQueuedValue { get; set; }

        

        /// <summary>
        /// Hands out the oldest queued value at most once per frame. Returns false, leaving value
        /// unchanged, when the queue is empty or a value was already taken this frame.
        /// </summary>
        public bool GetQueuedAnimParam(ref T value)
        {
            int frame = Time.frameCount;
            if (lastFrameAppliedQueuedValue != frame && m_queuedValues.Count > 0)
            {
                if (DebugHelpers.LogGroupActive(DebugHelpers.LogGroup.QueuedAnimParams))
                {
                    DebugHelpers.LogFormat(DebugHelpers.LogGroup.QueuedAnimParams, "AnimatorParameter.SetCurrent - Dequeue value {0} on {1}, queued Count = {2}"
                                                                                , m_queuedValues.Peek().ToString()
                                                                                , (this as IAnimatorParameter).animName
                                                                                , m_queuedValues.Count
                                                                                );
                }

                value = m_queuedValues.Dequeue();
                lastFrameAppliedQueuedValue = frame;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes without queuing and stamps the frame, so an RPC for this parameter later in the
        /// same frame is queued behind it.
        /// </summary>
        public void SetCurrentDirect(T value)
        {
            lastFrame = Time.frameCount;
            current = value;
        }

        /// <summary>
        /// Gives false when this parameter was already set this frame or still has values queued; the value is then queued and
        /// the parameter added to queuedList. One parameter can sit in the list once for each value
        /// it has queued.
        /// </summary>
        public bool SetCurrentOrQueue(T value, ref IAnimatorParameter[] queuedList, ref int queuedListSize)
        {
            // Example: a bool receives true, false, true in one frame. The first is applied at
            // once, the other two queue, and the parameter enters queuedList twice, so
            // ProcessQueuedAnimParams replays false and then true on two separate frames.
            if (lastFrame == Time.frameCount || m_queuedValues.Count > 0)
            {
                if (m_queuedValues.Count == MAX_QUEUED_VALUES)
                {
                    DebugHelpers.LogErrorFormatOnceOnly("AnimatorParameter.SetCurrent - m_queued.Count == MAX_QUEUED_VALUES. Better call Dana because this value exploded - " + (this as IAnimatorParameter).animName);
                }

                m_queuedValues.Enqueue(value);
                // Doubles the shared array when it is full; the ref parameters let the caller's
                // field receive the new array.
                if (queuedList.Length == queuedListSize)
                {
                    Array.Resize(ref queuedList, queuedListSize * 2);
                }
                queuedList[queuedListSize++] = this;
                return false;
            }
            
            lastFrame = Time.frameCount;
            current = value;
            return true;
        }


        /// <summary>
        /// Owner-side write that always stores the value. It adds the parameter to the send list
        /// only when changedSincePreviousSent is true and the id is not Speed, VelZ, VelX or
        /// LocomotionType, so those four never go through the RPC path.
        /// </summary>
        public void SetCurrentSend(T value, ref IAnimatorParameter[] sendList, ref int sendListSize, bool changedSincePreviousSent)
        {
            lastFrame = Time.frameCount;
            current = value;
            if (changedSincePreviousSent && 
                m_id != AnimationID.Speed && m_id != AnimationID.VelZ && m_id != AnimationID.VelX && m_id != AnimationID.LocomotionType)
            {
                if (sendList.Length == sendListSize)
                {
                    Array.Resize(ref sendList, sendListSize * 2);
                }
                // There is no duplicate check, so setting a parameter twice before the next update
                // lists it twice. CheckAnimatorStateChange still sends it once, because the first
                // send makes current equal previousSent and the second entry is then dropped.
                sendList[sendListSize++] = this;
            }
        }
    }

    /// <summary>
    /// Inspector toggle: turning it on prints the controller's clip names once, and turning it off
    /// re-arms the print.
    /// </summary>
    public bool m_PrintUsedAnimNames = false;
    private bool m_AnimationNamesPrinted = false;

	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } }
	public override bool DoUpdate { get { return true; } }

    /// <summary>
    /// Reads the last recorded value by animator hash. The hash must be present, or the dictionary
    /// indexer throws KeyNotFoundException, and it must belong to a Bool parameter, or the as-cast
    /// yields null.
    /// </summary>
    public bool CurrentBool(int index)
    {
        AnimatorParameter<bool> apb = (m_animatorParameters[index] as AnimatorParameter<bool>);
        return apb.current;
    }
    /// <summary>
    /// Same lookup rules as CurrentBool, for Float parameters.
    /// </summary>
    public float CurrentFloat(int index)
    {
        AnimatorParameter<float> apb = (m_animatorParameters[index] as AnimatorParameter<float>);
        return apb.current;
    }
    /// <summary>
    /// Same lookup rules as CurrentBool, for Int parameters.
    /// </summary>
    public int CurrentInt(int index)
    {
        AnimatorParameter<int> apb = (m_animatorParameters[index] as AnimatorParameter<int>);
        return apb.current;
    }

    /// <summary>
    /// Shared by every instance. It caches Animator.StringToHash per parameter name with ordinal
    /// comparison, so objects on the same controller reuse hashes already computed.
    /// </summary>
    private static Dictionary<string, int> m_StringToHashLookup = new Dictionary<string, int>(64, StringComparer.Ordinal);

    /// <summary>
    /// Requires an Animator on the same GameObject, because GrabAllAnimatorParameters reads its
    /// parameters directly.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_animator = GetComponent<Animator>();
        m_netView = GetComponent<NetView>();
        GrabAllAnimatorParameters();
    }

    protected override void Start() 
	{
		base.Start();
		// Assigned in Start, so PlayAnimationAudio depends on Start having run.
		m_AudioManager = (AudioManager)PersistentScripts.AudioManager;
	}
    
    protected override void OnDestroy()
    {
        m_animatorParameters = null;
        m_allAnimatorParameters = null;
        m_sendList = null;
        m_queuedList = null;
        base.OnDestroy();
    }

    /// <summary>
    /// Builds one newline-separated string of every clip in the runtime controller and logs it in a
    /// single call.
    /// </summary>
    private void PrintAllUsedAnimations()
    {
        RuntimeAnimatorController controller = m_animator.runtimeAnimatorController;
        
        string sClipNames = string.Empty;

        for(int ii = 0; ii < controller.animationClips.Length; ii++)
        {

            sClipNames = sClipNames + "\n" + controller.animationClips[ii].name;
        }

        Debug.Log(sClipNames);
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        // Sending has to come before the queued values are applied. CheckAnimatorStateChange also
        // trims m_sendList to the entries still held back by the rate limit, and the setters add to
        // it again before the next update.
        CheckAnimatorStateChange();

        ProcessQueuedAnimParams();

        if (m_PrintUsedAnimNames)
        {
            if (!m_AnimationNamesPrinted)
            {
                PrintAllUsedAnimations();
                m_AnimationNamesPrinted = true;
            }
        }
        else
        {
            m_AnimationNamesPrinted = false;
        }

    }

    /// <summary>
    /// Receiver-only: it runs when a NetView exists, this peer is not the owner and the Animator is
    /// initialised. Otherwise queued values keep waiting.
    /// </summary>
    private void ProcessQueuedAnimParams()
    {
        if(m_netView != null && m_netView.isMine == false && m_animator != null && Helpers.IsAnimatorInitialised(m_animator))
        {
            // ii advances only when an entry stays. After a removal, the next entry has shifted
            // into slot ii and m_queuedListSize shrinks. A parameter listed twice yields a value
            // on its first entry and false on its second, so the second waits for a later frame.
            for (int ii = 0; ii < m_queuedListSize; )
            {
                IAnimatorParameter apb = m_queuedList[ii];
                switch (apb.parameterType)
                {
                    case AnimatorControllerParameterType.Bool:
                        {
                            AnimatorParameter<bool> aps = (apb as AnimatorParameter<bool>);
                            bool val = false;
                            if (aps.GetQueuedAnimParam(ref val))
                            {
                                // Applies the value to the Animator and records it through
                                // SetCurrentDirect, which stamps lastFrame so a new RPC this frame
                                // queues behind it.
                                m_animator.SetBool(apb.id, val);
                                aps.SetCurrentDirect(val);
                                Helpers.RemoveFromArrayMaintainOrderDontResize(ref m_queuedList, ii, m_queuedListSize);
                                m_queuedListSize--;
                            }
                            else
                            {
                                ++ii;
                            }
                        }
                        break;
                    case AnimatorControllerParameterType.Float:
                        {
                            AnimatorParameter<float> aps = (apb as AnimatorParameter<float>);
                            float val = 0f;
                            if (aps.GetQueuedAnimParam(ref val))
                            {
                                m_animator.SetFloat(apb.id, val);
                                aps.SetCurrentDirect(val);
                                Helpers.RemoveFromArrayMaintainOrderDontResize(ref m_queuedList, ii, m_queuedListSize);
                                m_queuedListSize--;
                            }
                            else
                            {
                                ++ii;
                            }
                        }
                        break;
                    case AnimatorControllerParameterType.Int:
                        {
                            AnimatorParameter<int> aps = (apb as AnimatorParameter<int>);
                            int val = 0;
                            if (aps.GetQueuedAnimParam(ref val))
                            {
                                m_animator.SetInteger(apb.id, val);
                                aps.SetCurrentDirect(val);
                                Helpers.RemoveFromArrayMaintainOrderDontResize(ref m_queuedList, ii, m_queuedListSize);
                                m_queuedListSize--;
                            }
                            else
                            {
                                ++ii;
                            }
                        }
                        break;
                    default:
                        // Unknown types are logged and skipped, so such an entry stays in the
                        // list.
                        Debug.LogErrorFormat("ProcessQueuedAnimParams: Invalid Param Type - {0} on anim '{1}'", apb.parameterType.ToString(), apb.animName);
                        ++ii;
                        break;
                }
            }
        }

    }

    /// <summary>
    /// Builds the wrappers from the controller's parameter list and sizes the lists: 512 send slots
    /// and 64 queued slots, both doubling on demand.
    /// </summary>
    private void GrabAllAnimatorParameters()
    {
        int paramCount = m_animator.parameters.Length;

        m_animatorParameters = new Dictionary<int, IAnimatorParameter>(paramCount, Helpers.IntEqualityComparer.Default);
       
        m_allAnimatorParameters = new IAnimatorParameter[paramCount];
        m_sendList = new IAnimatorParameter[512];
        m_sendListSize = 0;
        m_queuedList = new IAnimatorParameter[64];
        m_queuedListSize = 0;
        int id = 0;
        for (int i = 0; i < paramCount; ++i)
        {
            AnimatorControllerParameter aap = m_animator.parameters[i];
            string name = aap.name;

            // Only get the hash key once from unity, lookup order instead
            if(!m_StringToHashLookup.TryGetValue(name, out id))
            {
                id = Animator.StringToHash(name);

                // add to lookup
                m_StringToHashLookup.Add(name, id);
            }


            // The send interval comes from AnimationID per id and stays fixed for the wrapper's
            // lifetime.
            float rate = AnimationID.GetMaxSendRate(id);

            if (aap.type == AnimatorControllerParameterType.Int)
            {
                m_allAnimatorParameters[i] = new AnimatorParameter<int>(id, aap.type, aap.defaultInt, rate);
                m_animatorParameters.Add(id, m_allAnimatorParameters[i]);
            }
            else if (aap.type == AnimatorControllerParameterType.Float)
            {
                m_allAnimatorParameters[i] = new AnimatorParameter<float>(id, aap.type, aap.defaultFloat, rate);
                m_animatorParameters.Add(id, m_allAnimatorParameters[i]);
            }
            else if (aap.type == AnimatorControllerParameterType.Bool)
            {
                m_allAnimatorParameters[i] = new AnimatorParameter<bool>(id, aap.type, aap.defaultBool, rate);
                m_animatorParameters.Add(id, m_allAnimatorParameters[i]);
            }
            else
            {
                // Other parameter types, such as Trigger, get no wrapper and no dictionary entry,
                // so setters and RPCs for them log a missing-entry error.
                Debug.LogError("Unsupported type");
            }
        }
    }


    /// <summary>
    /// The owner sends each changed parameter once it has waited maxSendRate seconds since its last
    /// send. A changed parameter skipped here by the rate limit stays in the list for a later
    /// update.
    /// </summary>
    private void CheckAnimatorStateChange()
    {
        // Write index for compacting m_sendList in place; entries to retry are copied to the
        // front.
        int keep = 0;
        if (m_netView != null)
        {
            // If the network is not ready, the view has no id, or this peer is not the owner,
            // nothing is sent. keep then stays 0, so the pending list is discarded rather than
            // held.
            if (NetRoomManager.Instance.NetworkReadyForRpcAndSerialisation() && m_netView.netViewID != 0 && m_netView.isMine)
            {
                float time = Time.realtimeSinceStartup;
                for (int i = 0; i < m_sendListSize; ++i)
                {
                    IAnimatorParameter apb = m_sendList[i];
                    switch (apb.parameterType)
                    {
                        case AnimatorControllerParameterType.Bool:
                            {
                                AnimatorParameter<bool> aps = (apb as AnimatorParameter<bool>);
                                // Sends only a real change whose interval has passed. With
                                // maxSendRate 0.1 and the last send at 5.00, a check at 5.04 keeps
                                // the entry, and a check at 5.12 sends it and resets
                                // previousSentTime. An entry whose value has returned to
                                // previousSent is dropped unsent.
                                if (aps.current != aps.previousSent && (time - aps.previousSentTime) >= aps.maxSendRate)
                                {
                                    bool val = aps.current ? true : false;
                                    // The animator hash is mapped to a compact network id and
                                    // narrowed to a byte; the receiver maps it back with
                                    // ReverseNetIDLookup.
                                    byte id = (byte)AnimationID.NetAnimIDLookup(apb.id);
                                    // Sent to Others only, because the owner already applied the
                                    // value in its setter.
                                    m_netView.RPC("RPC_AnimationStateChangedb", NetTargets.Others, new object[] { id, val });
                                    apb.UpdatePreviousSent();
                                }
                                else if (aps.current != aps.previousSent)
                                {
                                    m_sendList[keep++] = apb;
                                }
                            }
                            break;
                        case AnimatorControllerParameterType.Float:
                            {
                                AnimatorParameter<float> aps = (apb as AnimatorParameter<float>);
                                if (aps.current != aps.previousSent && (time - aps.previousSentTime) >= aps.maxSendRate)
                                {
                                    byte id = (byte)AnimationID.NetAnimIDLookup(apb.id);
                                    m_netView.RPC("RPC_AnimationStateChangedf", NetTargets.Others, new object[] { id, aps.current });
                                    apb.UpdatePreviousSent();
                                }
                                else if (aps.current != aps.previousSent)
                                {
                                    m_sendList[keep++] = apb;
                                }
                            }
                            break;
                        case AnimatorControllerParameterType.Int:
                            {
                                AnimatorParameter<int> aps = (apb as AnimatorParameter<int>);
                                if (aps.current != aps.previousSent && (time - aps.previousSentTime) >= aps.maxSendRate)
                                {
                                    // Ints travel as a short and are widened back to int in
                                    // RPC_AnimationStateChangedi.
                                    short val = (short)aps.current;
                                    byte id = (byte)AnimationID.NetAnimIDLookup(apb.id);

                                    // The error is only logged; the RPC is still sent.
                                    if (aps.current > ushort.MaxValue)
                                    {
                                        Debug.LogErrorFormat("RPC_AnimationStateChangedi, parameter value is: {0}, we only support range 0-65535.", aps.current);
                                    }
                                    m_netView.RPC("RPC_AnimationStateChangedi", NetTargets.Others, new object[] { id, val });
                                    apb.UpdatePreviousSent();
                                }
                                else if (aps.current != aps.previousSent)
                                {
                                    m_sendList[keep++] = apb;
                                }
                            }
                            break;
                        default:
                            // Unknown types are logged and not kept, so they leave the list.
                            Debug.LogErrorFormat("RPC_AnimationStateChanged: Invalid Param Type - {0} on anim '{1}'", apb.parameterType.ToString(), apb.animName);
                            break;
                   }
                }
            }
        }
        else
        {
            // Without a NetView nothing is sent, the error is logged once, and the list is cleared
            // below.
            DebugHelpers.LogErrorFormatOnceOnly(this, "CheckAnimatorStateChange : NetView component missing from {0}", gameObject.name);
        }
        // entries still held back by the rate limit stay for the next update; no need to resize down
        m_sendListSize = keep;
    }

    /// <summary>
    /// Plays the named clip in the SFX category, located through a pooled AudioLocation built on
    /// this GameObject.
    /// </summary>
    public void PlayAnimationAudio(string AudioClipName)
    {
		m_AudioManager.Play(AudioClipName, AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(gameObject, false, -1f, 2f, false, true, false), false, null, null, 1f, 1f);
	}

    /// <summary>
    /// Speed, VelX and VelZ may always be set locally, even on non-owners. Any other id needs
    /// either no NetView at all or an owned view with a nonzero id. Those three are never added to
    /// the send list, so values set for them stay local.
    /// </summary>
    public bool CanSetAnimationParameter(int id)
    {
        return id == AnimationID.Speed || id == AnimationID.VelX || id == AnimationID.VelZ || (m_netView == null || (m_netView.netViewID != 0 && m_netView.isMine));
    }

    /// <summary>
    /// bypassCanSetAnimParam skips the ownership check but not the Animator initialisation check.
    /// </summary>
    public void SetAnimationInt(int id, int value, bool bypassCanSetAnimParam = false)
    {
        if(bypassCanSetAnimParam || CanSetAnimationParameter(id))
        {
            if (m_animator != null && Helpers.IsAnimatorInitialised(m_animator))
            {
                m_animator.SetInteger(id, value);

                IAnimatorParameter val;

				// If the id has no wrapper, the Animator has already changed, but nothing is
				// recorded or queued for sending.
				if(m_animatorParameters.TryGetValue(id, out val))
				{
					AnimatorParameter<int> p = (val as AnimatorParameter<int>);
					// The Animator is set every time. Only whether the parameter goes on the send
					// list depends on the change.
					p.SetCurrentSend(value, ref m_sendList, ref m_sendListSize, (value != p.previousSent));
				}
				else
				{
					DebugHelpers.LogErrorFormatOnceOnly("SetAnimationInt - m_animatorParameters does not contain entry for {0}", AnimationID.ReverseLookup(id));
				}
            }
        }
    }
    /// <summary>
    /// Same flow as SetAnimationInt, for Float parameters.
    /// </summary>
    public void SetAnimationFloat(int id, float value, bool bypassCanSetAnimParam = false)
    {
        if (bypassCanSetAnimParam || CanSetAnimationParameter(id))
        {
            if (m_animator != null && Helpers.IsAnimatorInitialised(m_animator))
            {
                m_animator.SetFloat(id, value);

                IAnimatorParameter val;

				if(m_animatorParameters.TryGetValue(id, out val))
				{
					AnimatorParameter<float> p = (val as AnimatorParameter<float>);
					p.SetCurrentSend(value, ref m_sendList, ref m_sendListSize, (value != p.previousSent));
				}
				else
				{
					DebugHelpers.LogErrorFormatOnceOnly("SetAnimationFloat - m_animatorParameters does not contain entry for {0}", AnimationID.ReverseLookup(id));
				}
            }
        }
    }
    /// <summary>
    /// Same flow as SetAnimationInt, for Bool parameters.
    /// </summary>
    public void SetAnimationBool(int id, bool value, bool bypassCanSetAnimParam = false)
    {
        if (bypassCanSetAnimParam || CanSetAnimationParameter(id))
        {
            if (m_animator != null && Helpers.IsAnimatorInitialised(m_animator))
            {
                m_animator.SetBool(id, value);
                IAnimatorParameter val;

				if(m_animatorParameters.TryGetValue(id, out val))
				{
					AnimatorParameter<bool> p = (val as AnimatorParameter<bool>);
					p.SetCurrentSend(value, ref m_sendList, ref m_sendListSize, (value != p.previousSent));
				}
				else
				{
					DebugHelpers.LogErrorFormatOnceOnly("SetAnimationBool - m_animatorParameters does not contain entry for {0}", AnimationID.ReverseLookup(id));
				}
            }
        }
    }

    /// <summary>
    /// Receiver entry point for float changes. It is ignored on the owner, and a queued value
    /// reaches the Animator later through ProcessQueuedAnimParams.
    /// </summary>
    [PunRPC]
    public void RPC_AnimationStateChangedf(byte netAnimid, float value)
    {
        if (m_netView != null && m_netView.isMine == false)
        {
            // Converts the compact network id back to the animator hash that keys the dictionary.
            var id = AnimationID.ReverseNetIDLookup((AnimationID.NetAnimID)netAnimid);

            IAnimatorParameter val;

            if (m_animatorParameters.TryGetValue(id, out val))
            {
                var p = (val as AnimatorParameter<float>);

                // false means the parameter was already set this frame or has values queued so the new value was queued to apply later
                if (p.SetCurrentOrQueue(value, ref m_queuedList, ref m_queuedListSize))
                {
                    m_animator.SetFloat(id, value);
                }
            }
            else
            {
                DebugHelpers.LogErrorFormatOnceOnly("RPC_AnimationStateChangedf - m_animatorParameters does not contain entry for {0}", AnimationID.ReverseLookup(id));
            }
        }
    }

    /// <summary>
    /// Receiver entry point for int changes, which arrive as a short and are widened back to int
    /// before storing.
    /// </summary>
    [PunRPC]
    public void RPC_AnimationStateChangedi(byte netAnimid, short sValue)
    {
        if (m_netView != null && m_netView.isMine == false)
        {
            var id = AnimationID.ReverseNetIDLookup((AnimationID.NetAnimID)netAnimid);
            int value = sValue;
            IAnimatorParameter val;

            if (m_animatorParameters.TryGetValue(id, out val))
            {
                var p = (val as AnimatorParameter<int>);

                // false means the parameter was already set this frame or has values queued so the new value was queued to apply later
                if (p.SetCurrentOrQueue(value, ref m_queuedList, ref m_queuedListSize))
                {
                    m_animator.SetInteger(id, value);
                }
            }
            else
            {
                DebugHelpers.LogErrorFormatOnceOnly("RPC_AnimationStateChangedi - m_animatorParameters does not contain entry for {0}", AnimationID.ReverseLookup(id));
            }
        }
    }

    /// <summary>
    /// Receiver entry point for bool changes, with the same direct-or-queue rule as the float RPC.
    /// </summary>
    [PunRPC]
    public void RPC_AnimationStateChangedb(byte netAnimid, bool iValue)
    {
        if (m_netView != null && m_netView.isMine == false)
        {
            var id = AnimationID.ReverseNetIDLookup((AnimationID.NetAnimID)netAnimid);
            bool value = iValue;

            IAnimatorParameter val;

            if (m_animatorParameters.TryGetValue(id, out val))
            {
                var p = (val as AnimatorParameter<bool>);

                // false means the parameter was already set this frame or has values queued so the new value was queued to apply later
                if (p.SetCurrentOrQueue(value, ref m_queuedList, ref m_queuedListSize))
                {
                    m_animator.SetBool(id, value);
                }
            }
            else
            {
                DebugHelpers.LogErrorFormatOnceOnly("RPC_AnimationStateChangedb - m_animatorParameters does not contain entry for {0}", AnimationID.ReverseLookup(id));
            }
        }
    }
}
