// Stand-in for the Unity engine: Animator (parameters kept and read back; Play and CrossFade set the reported state), StateMachineBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_hash;
        internal float m_time;
        internal float m_length;
        public int shortNameHash { get { return m_hash; } }
        public int fullPathHash { get { return m_hash; } }
        public float normalizedTime { get { return m_length > 0f ? m_time / m_length : 0f; } }
        public float length { get { return m_length; } }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object
    {
        // The behaviours on each state (by state name hash), as a controller asset would hold them.
        internal readonly Dictionary<int, List<StateMachineBehaviour>> m_behaviours = new Dictionary<int, List<StateMachineBehaviour>>();
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class Avatar : Object { }

    public class Animator : Behaviour
    {
        internal static readonly List<Animator> s_all = new List<Animator>();
        public Animator() { s_all.Add(this); }

        class Param { public AnimatorControllerParameter p; public float f; public int i; public bool b; }
        readonly Dictionary<int, Param> m_params = new Dictionary<int, Param>();
        readonly List<Param> m_order = new List<Param>();
        readonly Dictionary<int, string> m_names = new Dictionary<int, string>();
        AnimatorStateInfo m_state;
        float m_fadeLeft;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public Vector3 velocity { get; internal set; }
        public bool isInitialized { get { return m_gameObject != null && m_gameObject.activeInHierarchy && enabled; } }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte c in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= c;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            return (int)~crc;
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return m_order.ConvertAll(p => p.p).ToArray(); }
        }

        Param Get(int id, AnimatorControllerParameterType type)
        {
            if (!m_params.TryGetValue(id, out Param p))
            {
                m_names.TryGetValue(id, out string n);
                p = new Param { p = new AnimatorControllerParameter { name = n ?? id.ToString(), type = type } };
                m_params[id] = p;
                m_order.Add(p);
            }
            return p;
        }
        int Id(string name) { int id = StringToHash(name); m_names[id] = name; return id; }

        public void SetBool(string name, bool value) { SetBool(Id(name), value); }
        public void SetBool(int id, bool value) { Get(id, AnimatorControllerParameterType.Bool).b = value; }
        public bool GetBool(string name) { return GetBool(Id(name)); }
        public bool GetBool(int id) { return m_params.TryGetValue(id, out Param p) && p.b; }
        public void SetInteger(string name, int value) { SetInteger(Id(name), value); }
        public void SetInteger(int id, int value) { Get(id, AnimatorControllerParameterType.Int).i = value; }
        public int GetInteger(string name) { return GetInteger(Id(name)); }
        public int GetInteger(int id) { return m_params.TryGetValue(id, out Param p) ? p.i : 0; }
        public void SetFloat(string name, float value) { SetFloat(Id(name), value); }
        public void SetFloat(int id, float value) { Get(id, AnimatorControllerParameterType.Float).f = value; }
        public float GetFloat(string name) { return GetFloat(Id(name)); }
        public float GetFloat(int id) { return m_params.TryGetValue(id, out Param p) ? p.f : 0f; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_state; }
        public bool IsInTransition(int layerIndex) { return m_fadeLeft > 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            m_fadeLeft = 0f;
            Enter(stateNameHash, normalizedTime);
        }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { CrossFade(StringToHash(stateName), transitionDuration, layer, normalizedTime); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Enter(stateNameHash, normalizedTime);
            m_fadeLeft = Math.Max(0f, transitionDuration) * (m_state.m_length > 0f ? m_state.m_length : 1f);
        }

        List<StateMachineBehaviour> Behaviours(int hash)
        {
            List<StateMachineBehaviour> l = null;
            runtimeAnimatorController?.m_behaviours.TryGetValue(hash, out l);
            return l ?? new List<StateMachineBehaviour>();
        }

        void Enter(int hash, float normalizedTime)
        {
            bool same = hash == m_state.m_hash && m_state.m_length > 0f;
            if (same && float.IsNegativeInfinity(normalizedTime)) return;
            if (same) { m_state.m_time = normalizedTime * m_state.m_length; return; }
            AnimatorStateInfo old = m_state;
            if (old.m_length > 0f)
                foreach (StateMachineBehaviour b in Behaviours(old.m_hash).ToArray()) b.OnStateExit(this, old, 0);
            m_state = new AnimatorStateInfo { m_hash = hash, m_length = 1f };
            if (!float.IsNegativeInfinity(normalizedTime)) m_state.m_time = normalizedTime * m_state.m_length;
            foreach (StateMachineBehaviour b in Behaviours(hash).ToArray()) b.OnStateEnter(this, m_state, 0);
        }

        public void Update(float deltaTime)
        {
            if (m_state.m_length <= 0f) return;
            m_state.m_time += deltaTime;
            m_fadeLeft = Math.Max(0f, m_fadeLeft - deltaTime);
            foreach (StateMachineBehaviour b in Behaviours(m_state.m_hash).ToArray()) b.OnStateUpdate(this, m_state, 0);
        }

        public void SetLookAtWeight(float weight) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
    }
}
