// Stand-in for the Unity engine: UnityEngine.UI controls (Selectable and its navigation and states, Button, Scrollbar, ScrollRect).
using System;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Disabled }

        bool m_interactable = true;
        bool m_hasSelection;

        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public bool interactable
        {
            get { return m_interactable; }
            set { if (m_interactable == value) return; m_interactable = value; if (!value) m_hasSelection = false; Evaluate(false); }
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable()) return SelectionState.Disabled;
                return m_hasSelection ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable()
        {
            if (!m_interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>()) if (g.enabled && !g.interactable) return false;
            return true;
        }

        protected override void OnEnable() { base.OnEnable(); Evaluate(true); }
        protected override void OnDisable() { m_hasSelection = false; base.OnDisable(); }

        void Evaluate(bool instant) { if (isActiveAndEnabled) DoStateTransition(currentSelectionState, instant); }

        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void OnSelect(BaseEventData eventData) { m_hasSelection = true; Evaluate(false); }
        public virtual void OnDeselect(BaseEventData eventData) { m_hasSelection = false; Evaluate(false); }
    }

    public class Button : Selectable, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
    }

    public class Scrollbar : Selectable
    {
        float m_value;
        public float value { get { return m_value; } set { m_value = Mathf.Clamp01(value); } }
    }

    public class ScrollRect : UIBehaviour
    {
        public float horizontalNormalizedPosition { get; set; }
    }
}
