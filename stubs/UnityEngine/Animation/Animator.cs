// Stand-in for the Unity engine: Animator (plays a RuntimeAnimatorController: parameters, states, transitions, StateMachineBehaviours, animation events), StateMachineBehaviour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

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
        internal int m_fullHash;
        internal float m_time;
        internal float m_length;
        public int shortNameHash { get { return m_hash; } }
        public int fullPathHash { get { return m_fullHash; } }
        public float normalizedTime { get { return m_length > 0f ? m_time / m_length : 0f; } }
        public float length { get { return m_length; } }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    // A controller asset, as its .controller file (JSON) gives it:
    //   "parameters": [{ "name", "type": Float | Int | Bool, "default" }]
    //   "layers": [{ "name", "states": [state, ...] (the first is the default), "anyState": [transition, ...] }]
    //   state: { "name", "length" (seconds, 1 if not given), "behaviours": [{ "type", field: value, ... }],
    //            "events": [{ "time" (seconds), "function", "arg" }], "transitions": [transition, ...] }
    //   transition: { "to", "when": ["Param" | "!Param" | "Param == 1" | "Param != 0" | "Param > 0.5" | "Param < 1"], "exitTime" (normalized) }
    public class RuntimeAnimatorController : Object
    {
        [JsonProperty] internal List<ParameterDef> parameters = new List<ParameterDef>();
        [JsonProperty] internal List<LayerDef> layers = new List<LayerDef>();
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];

        internal sealed class ParameterDef { public string name; public AnimatorControllerParameterType type; public JToken @default; }
        internal sealed class LayerDef { public string name; public List<StateDef> states = new List<StateDef>(); public List<TransitionDef> anyState = new List<TransitionDef>(); }
        internal sealed class StateDef
        {
            public string name;
            public float length = 1f;
            public List<JObject> behaviours = new List<JObject>();
            public List<EventDef> events = new List<EventDef>();
            public List<TransitionDef> transitions = new List<TransitionDef>();
        }
        internal sealed class EventDef { public float time; public string function; public JToken arg; }
        internal sealed class TransitionDef
        {
            public string to;
            public List<string> when = new List<string>();
            public float? exitTime;
            [JsonIgnore] internal Condition[] m_conditions;
            internal Condition[] Conditions
            {
                get
                {
                    if (m_conditions != null) return m_conditions;
                    m_conditions = new Condition[when.Count];
                    for (int i = 0; i < when.Count; i++)
                    {
                        string[] w = when[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        bool not = w.Length == 1 && w[0].StartsWith("!");
                        string p = not ? w[0].Substring(1) : w[0];
                        m_conditions[i] = new Condition { id = Animator.StringToHash(p), op = w.Length == 3 ? w[1] : not ? "!" : "", value = w.Length == 3 ? float.Parse(w[2], CultureInfo.InvariantCulture) : 0f };
                    }
                    return m_conditions;
                }
            }
        }
        internal struct Condition { public int id; public string op; public float value; }
    }

    public class Avatar : Object { }

    public class Animator : Behaviour
    {
        internal static readonly List<Animator> s_all = new List<Animator>();
        public Animator() { s_all.Add(this); }

        class Param { public AnimatorControllerParameter p; public float f; public int i; public bool b; }
        class Layer
        {
            public RuntimeAnimatorController.LayerDef def;
            public RuntimeAnimatorController.StateDef state, pending;
            public float time, pendingTime, fadeLeft;
            public bool entered, fresh;
        }
        // What playing the controller keeps for this animator (a copy made by Instantiate starts its own, as in Unity).
        class Playback
        {
            public Animator owner;
            public RuntimeAnimatorController controller;
            public readonly Dictionary<int, Param> parameters = new Dictionary<int, Param>();
            public readonly List<Param> order = new List<Param>();
            public Layer[] layers;
            public readonly Dictionary<RuntimeAnimatorController.StateDef, List<StateMachineBehaviour>> behaviours = new Dictionary<RuntimeAnimatorController.StateDef, List<StateMachineBehaviour>>();
        }

        // The controller asset (Unity's serialized m_Controller, which a prefab names).
        internal RuntimeAnimatorController m_Controller;
        // Unity's serialized m_UpdateMode: an UnscaledTime animator plays on while time is scaled (a paused game's menus).
        internal AnimatorUpdateMode m_UpdateMode;
        Playback m_play;

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public Vector3 velocity { get; internal set; }
        public bool isInitialized { get { return m_Controller != null && m_gameObject != null && m_gameObject.activeInHierarchy && enabled; } }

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

        // Without a controller there is nothing to play: parameters and states are empty, as in Unity.
        Playback Run
        {
            get
            {
                if (m_Controller == null) return null;
                if (m_play != null && m_play.owner == this && m_play.controller == m_Controller) return m_play;
                Playback run = new Playback { owner = this, controller = m_Controller };
                foreach (RuntimeAnimatorController.ParameterDef d in m_Controller.parameters)
                {
                    Param p = new Param { p = new AnimatorControllerParameter { name = d.name, type = d.type } };
                    if (d.@default != null && d.@default.Type != JTokenType.Null)
                    {
                        if (d.type == AnimatorControllerParameterType.Bool) p.p.defaultBool = p.b = (bool)d.@default;
                        else if (d.type == AnimatorControllerParameterType.Int) p.p.defaultInt = p.i = (int)d.@default;
                        else p.p.defaultFloat = p.f = (float)d.@default;
                    }
                    run.parameters[StringToHash(d.name)] = p;
                    run.order.Add(p);
                }
                run.layers = m_Controller.layers.ConvertAll(d => new Layer { def = d, state = d.states.Count > 0 ? d.states[0] : null }).ToArray();
                return m_play = run;
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { Playback run = Run; return run == null ? new AnimatorControllerParameter[0] : run.order.ConvertAll(p => p.p).ToArray(); }
        }

        Param Get(int id, AnimatorControllerParameterType type)
        {
            Playback run = Run;
            Param p;
            return run != null && run.parameters.TryGetValue(id, out p) && p.p.type == type ? p : null;
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Param p = Get(id, AnimatorControllerParameterType.Bool); if (p != null) p.b = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { Param p = Get(id, AnimatorControllerParameterType.Bool); return p != null && p.b; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Param p = Get(id, AnimatorControllerParameterType.Int); if (p != null) p.i = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { Param p = Get(id, AnimatorControllerParameterType.Int); return p != null ? p.i : 0; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Param p = Get(id, AnimatorControllerParameterType.Float); if (p != null) p.f = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { Param p = Get(id, AnimatorControllerParameterType.Float); return p != null ? p.f : 0f; }

        Layer LayerAt(int layerIndex)
        {
            Playback run = Run;
            return run != null && layerIndex >= 0 && layerIndex < run.layers.Length ? run.layers[layerIndex] : null;
        }

        static AnimatorStateInfo Info(Layer l)
        {
            if (l == null || l.state == null) return default(AnimatorStateInfo);
            return new AnimatorStateInfo { m_hash = StringToHash(l.state.name), m_fullHash = StringToHash(l.def.name + "." + l.state.name), m_time = l.time, m_length = l.state.length };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Info(LayerAt(layerIndex)); }
        public bool IsInTransition(int layerIndex) { Layer l = LayerAt(layerIndex); return l != null && l.fadeLeft > 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { GoTo(stateNameHash, layer, normalizedTime, 0f); }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { CrossFade(StringToHash(stateName), transitionDuration, layer, normalizedTime); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { GoTo(stateNameHash, layer, normalizedTime, transitionDuration); }

        // The state (by short or full path hash) is entered at the animator's next update, as in Unity.
        void GoTo(int hash, int layer, float normalizedTime, float fade)
        {
            Playback run = Run;
            if (run == null) return;
            for (int li = 0; li < run.layers.Length; li++)
            {
                if (layer >= 0 && li != layer) continue;
                Layer l = run.layers[li];
                RuntimeAnimatorController.StateDef s = l.def.states.Find(d => StringToHash(d.name) == hash || StringToHash(l.def.name + "." + d.name) == hash);
                if (s == null) continue;
                if (s == (l.pending ?? l.state) && float.IsNegativeInfinity(normalizedTime)) return;
                l.pending = s;
                l.pendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * s.length;
                l.fadeLeft = Math.Max(0f, fade) * s.length;
                return;
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
        }

        public void Update(float deltaTime)
        {
            Playback run = Run;
            if (run == null) return;
            for (int li = 0; li < run.layers.Length; li++)
            {
                Layer l = run.layers[li];
                if (l.state == null) continue;
                if (l.pending != null)
                {
                    RuntimeAnimatorController.StateDef to = l.pending;
                    l.pending = null;
                    if (to == l.state && l.entered) l.time = l.pendingTime;
                    else Switch(li, l, to, l.pendingTime);
                }
                else if (!l.entered)
                {
                    Switch(li, l, l.state, 0f);
                }
                else
                {
                    float from = l.time;
                    l.time += deltaTime;
                    l.fadeLeft = Math.Max(0f, l.fadeLeft - deltaTime);
                    foreach (RuntimeAnimatorController.EventDef e in l.state.events)
                        if ((l.fresh ? e.time >= from : e.time > from) && e.time <= l.time) Send(l.state, e);
                    l.fresh = false;
                    RuntimeAnimatorController.TransitionDef t = Next(run, l);
                    if (t != null) Switch(li, l, l.def.states.Find(s => s.name == t.to), 0f);
                }
                foreach (StateMachineBehaviour b in Behaviours(run, l.state)) Callback(() => b.OnStateUpdate(this, Info(l), li));
            }
        }

        // Any-state transitions first (never to the state playing), then the state's own, each in order.
        RuntimeAnimatorController.TransitionDef Next(Playback run, Layer l)
        {
            foreach (RuntimeAnimatorController.TransitionDef t in l.def.anyState)
                if (t.to != l.state.name && Holds(run, l, t)) return t;
            foreach (RuntimeAnimatorController.TransitionDef t in l.state.transitions)
                if (Holds(run, l, t)) return t;
            return null;
        }

        bool Holds(Playback run, Layer l, RuntimeAnimatorController.TransitionDef t)
        {
            if (t.exitTime.HasValue && Info(l).normalizedTime < t.exitTime.Value) return false;
            foreach (RuntimeAnimatorController.Condition c in t.Conditions)
            {
                Param p;
                if (!run.parameters.TryGetValue(c.id, out p)) return false;
                float v = p.p.type == AnimatorControllerParameterType.Int ? p.i : p.f;
                bool holds = c.op == "" ? p.b : c.op == "!" ? !p.b : c.op == "==" ? v == c.value : c.op == "!=" ? v != c.value : c.op == ">" ? v > c.value : c.op == "<" && v < c.value;
                if (!holds) return false;
            }
            return true;
        }

        // As a transition does: the next state's behaviours enter, then the last state's exit.
        void Switch(int li, Layer l, RuntimeAnimatorController.StateDef to, float time)
        {
            if (to == null) return;
            Playback run = m_play;
            RuntimeAnimatorController.StateDef from = l.entered ? l.state : null;
            AnimatorStateInfo fromInfo = Info(l);
            l.state = to;
            l.time = time;
            l.entered = true;
            l.fresh = true;
            foreach (StateMachineBehaviour b in Behaviours(run, to)) Callback(() => b.OnStateEnter(this, Info(l), li));
            if (from != null)
                foreach (StateMachineBehaviour b in Behaviours(run, from)) Callback(() => b.OnStateExit(this, fromInfo, li));
        }

        static void Callback(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        // Each animator has its own instances of its states' behaviours, their fields set as the controller gives them.
        List<StateMachineBehaviour> Behaviours(Playback run, RuntimeAnimatorController.StateDef state)
        {
            List<StateMachineBehaviour> l;
            if (run.behaviours.TryGetValue(state, out l)) return l;
            run.behaviours[state] = l = new List<StateMachineBehaviour>();
            foreach (JObject o in state.behaviours)
            {
                Type t = Resources.Find((string)o["type"]);
                if (t == null || !typeof(StateMachineBehaviour).IsAssignableFrom(t) || t.IsAbstract)
                {
                    Debug.LogWarning("Animator: state " + state.name + " has no behaviour type " + (string)o["type"]);
                    continue;
                }
                StateMachineBehaviour b = (StateMachineBehaviour)ScriptableObject.CreateInstance(t);
                foreach (JProperty p in o.Properties())
                    if (p.Name != "type") PrefabFile.Set(b, p.Name, p.Value, null, "controller " + m_Controller.name);
                l.Add(b);
            }
            return l;
        }

        // An animation event calls its function on every script of the animator's object, with the event's argument.
        void Send(RuntimeAnimatorController.StateDef state, RuntimeAnimatorController.EventDef e)
        {
            bool any = false;
            foreach (Component c in m_gameObject.m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = Messages.Find(c.GetType(), e.function, -1);
                if (m == null) continue;
                any = true;
                ParameterInfo[] ps = m.GetParameters();
                object arg = ps.Length == 0 ? null : e.arg == null || e.arg.Type == JTokenType.Null ? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) : e.arg.ToObject(ps[0].ParameterType);
                Messages.Invoke(c, m, ps.Length == 0 ? null : new[] { arg });
            }
            if (!any) Debug.LogError("AnimationEvent '" + e.function + "' on animation '" + state.name + "' has no receiver!");
        }

        public void SetLookAtWeight(float weight) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
    }
}
