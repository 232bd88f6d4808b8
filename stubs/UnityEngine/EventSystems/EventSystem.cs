// Stand-in for the Unity engine: UnityEngine.EventSystems (EventSystem, event data, handler interfaces, ExecuteEvents, EventTrigger).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_systems = new List<EventSystem>();
        public static EventSystem current { get { s_systems.RemoveAll(s => s == null); return s_systems.Count > 0 ? s_systems[0] : null; } }
        protected override void OnEnable() { base.OnEnable(); s_systems.Add(this); }
        protected override void OnDisable() { s_systems.Remove(this); base.OnDisable(); }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here; Unity's BaseEventData keeps it for its
        /// selection and input module.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, e) => h.OnCancel(e);
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        // Calls the handler on each active, enabled component of target that implements T; true when one did.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            bool any = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!(c is T h) || (c is Behaviour b && !b.isActiveAndEnabled)) continue;
                any = true;
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return any;
        }
    }

    public class EventTrigger : MonoBehaviour
    {
        // Entries (event kind and callbacks) come from scene data; the game's code only copies them between objects.
        public class Entry { }
        public List<Entry> triggers { get; set; } = new List<Entry>();
    }
}
