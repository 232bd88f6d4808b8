using System;
using UnityEngine;

/// <summary>
/// Class that defines a selection panel - a Selectable element that has its own internal selection,
/// or a literal group that contains elements, e.g. a RadioSelectGroup or Stepper.  With elements, these have to be ones that are NOT
/// intended to be selected directly, e.g. a Toggle that is intended to be part of a ToggleGroup, otherwise things get weird.
/// </summary>
public abstract class UI_SelectionGroup : UnityEngine.UI.Selectable
{
    // #####################################################################################
    // This defines a button (or 2)   for use in the selection element - The axis preset also has an increment / decrement button
    [Serializable]
    public class SelectionButton : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Axis, Increase or Decrease; tells the panel which way this button drives the selection.
        /// </summary>
        public SelectionButtonType m_selectionButtonType;
        [Popup(typeof(PlayerControls.ActionMapEntry), 6, 15, true)]
        public string m_button;
        private PlayerControls.ActionMapEntry m_action;
        public PlayerControls.ActionType m_actionType;
        public float m_repeatDelay;
        public float m_lastPressedTime;

        /// <summary>
        /// Parameterless constructor kept for Unity serialization, which builds the object before
        /// filling the fields and then calls OnAfterDeserialize.
        /// </summary>
        public SelectionButton()
        {

        }

        public SelectionButton(  string button = "", 
                                 SelectionButtonType selectionButtonType = SelectionButtonType.Axis,
                                 PlayerControls.ActionType actionType = PlayerControls.ActionType.Pressed, 
                                 float repeatDelay = 0.0f
                               )
        {
            this.m_button = button;
            this.m_selectionButtonType = selectionButtonType;
            this.m_actionType = actionType;
            this.m_repeatDelay = repeatDelay;
            this.m_lastPressedTime = 0.0f;
            // Resolve the action now so code that builds a button in script gets a valid Action
            // without waiting for deserialization.
            this.SetActionFromButtonString();
        }

        public void OnBeforeSerialize()
        {
        }
        
        /// <summary>
        /// Only m_button is serialized (m_action is private), so the enum must be rebuilt from the
        /// string after every load.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // after loading from disk update the m_action with the serialised m_button string
            SetActionFromButtonString();
        }

        // this is for a special case when we assign in a menu specifically via text
        public void SetActionFromButtonString()
        {
            // An empty name leaves m_action at its previous or default value and logs nothing.
            if (!string.IsNullOrEmpty(m_button))
            {
                bool found = false;
                foreach (PlayerControls.ActionMapEntry actionMapEntry in Enum.GetValues(typeof(PlayerControls.ActionMapEntry)))
                {
                    Enum action = PlayerControls.ActionMapEntryCache.Get((int)actionMapEntry);
                    PlayerControls.ActionMapEntryAttribute actionMapEntryAttribute = EnumHelpers.GetAttribute<PlayerControls.ActionMapEntryAttribute>(ref action);
                    // Exact, case-sensitive match on the attribute's ActionName; the first
                    // matching entry wins.
                    if (actionMapEntryAttribute.ActionName.CompareTo(m_button) == 0)
                    {
                        m_action = actionMapEntry;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // On failure m_action keeps whatever it held before, so a typo in m_button
                    // silently maps to the default entry.
                    Debug.LogError(string.Format("SelectionButton - failed to find ActionMapEntry for {0}", m_button));
                }
            }
        }

        public PlayerControls.ActionMapEntry Action
        {
            get { return m_action; }
        }
    }

    public enum SelectionButtonType
    {
        Axis,
        Increase,
        Decrease
    }
    // #########################################################################################

    public abstract void IncreaseSelection(PlayerControls.ActionMapEntry selectionButton);
    public abstract void DecreaseSelection(PlayerControls.ActionMapEntry selectionButton);

    // These are virtual so default is xAxis input is allowed for this panel
    public virtual SelectionButton[] GetSelectionButtons()
    {
        // No extra buttons by default; subclasses return their own set to react to
        // increment/decrement actions.
        return new SelectionButton[0];
    }

    /// <summary>
    /// By default the panel consumes horizontal input itself and leaves vertical input to normal
    /// navigation.
    /// </summary>
    public virtual bool OverrideXAxisInput()
    {
        return true;
    }

    public virtual bool OverrideYAxisInput()
    {
        return false;
    }
}
