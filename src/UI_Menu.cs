/*
 * A selection group that keeps one selected index into an array of menu options and moves it past
 * disabled options. It sets UI_SelectionIndicator arrays to Normal, Highlighted, Pressed or
 * Disabled to show which option has focus. Increase and decrease requests run a coroutine that
 * steps through the overridable GetNewSelectedIndex, plays a sound when the index changes and
 * briefly shows the direction indicators as Pressed. Submit and cancel events are forwarded to the
 * abstract OnButtonPress and OnCancelPress. Keyboard-and-mouse presses count only while
 * MouseStateChange has reported the pointer on an option. With receive-input-when-not-selected
 * set, the enabled menu registers with the parent UI_CustomEventSystem as a persistent input
 * group.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class UI_Menu : UI_SelectionGroup, ISubmitHandler, ICancelHandler
{
    /// <summary>
    /// Menu-wide indicators. They follow the group's selection state and are shown as Pressed for
    /// each submit.
    /// </summary>
    [SerializeField]
    private UI_SelectionIndicator[]  m_selectionIndicators;

    /// <summary>
    /// Shown as Pressed for 0.1 seconds after the selection steps forward, then restored to the
    /// group state.
    /// </summary>
    [SerializeField]
    private UI_SelectionIndicator[] m_increaseSelectionIndicators;

    /// <summary>
    /// Shown as Pressed for 0.1 seconds after the selection steps backward, then restored to the
    /// group state.
    /// </summary>
    [SerializeField]
    private UI_SelectionIndicator[] m_decreaseSelectionIndicators;

    [SerializeField]
    private UI_MenuOption[] m_menuOptions;

    /// <summary>
    /// Inputs that move the selection. When left empty, InitSelectionButtons fills in defaults at
    /// Start.
    /// </summary>
    [SerializeField]
    protected SelectionButton[] m_selectionButtons;

    [SerializeField]
    private bool m_receiveInputWhenNotSelected;

    private int m_selectedIndex;

    /// <summary>
    /// Set when SetSelectedIndexDirectly is asked for a disabled option. While it is set, turning
    /// Highlighted does not re-highlight the current option. Only an enabled direct selection
    /// clears it.
    /// </summary>
    private bool m_RequestedSelectedIndexDisabled;

    /// <summary>
    /// When true, the selected option stays highlighted even while the menu itself is not
    /// highlighted.
    /// </summary>
    public bool m_showSelectedItemWhenNotHighlighted;

    public UI_AudioPlayer.UISound m_selectionChangedSound;

    private UI_CustomEventSystem m_eventSystem;

    protected UI_AudioPlayer m_audioPlayer;

    /// <summary>
    /// Lets the base GetNewSelectedIndex wrap between the last and first option instead of stopping
    /// at the ends.
    /// </summary>
    public bool m_navigationLoop;

    // used to force keyboard to disable accept button on menu activation until mouse enters
    private bool m_MousePointerOnButton = false;

    /// <summary>
    /// Runs PressButton as a coroutine so the Pressed look can be held for 0.1 seconds before it is
    /// restored.
    /// </summary>
    void ISubmitHandler.OnSubmit(BaseEventData eventData)
    {
        StartCoroutine(PressButton(eventData as UI_CustomEventData));
    }

    void ICancelHandler.OnCancel(BaseEventData eventData)
    {
        // Cancel is forwarded only when the current index lies inside the option array.
        if (selectedIndex < m_menuOptions.Length)
        {
            OnCancelPress(eventData as UI_CustomEventData, m_menuOptions[selectedIndex]);
        }
    }

    public UI_MenuOption[] menuOptions
    {
        set
        {
            m_menuOptions = value;
        }

        get
        {
            return m_menuOptions;
        }
    }

    public bool ReceiveInputWhenNotSelected
    {
        set 
        {
            m_receiveInputWhenNotSelected = value;
            // The event system is looked up from the parents only on first need. Registration
            // changes at once only while the menu is enabled; otherwise OnEnable and OnDisable
            // handle it.
            if (m_receiveInputWhenNotSelected && m_eventSystem == null)
            {
                m_eventSystem = GetComponentInParent<UI_CustomEventSystem>();
            }
            if (enabled && (m_eventSystem != null))
            {
                if (m_receiveInputWhenNotSelected)
                {
                    m_eventSystem.AddPersistentInputSelectionGroup(this);
                }
                else
                {
                    m_eventSystem.RemovePersistentInputSelectionGroup(this);
                }
            }
        }

        get 
        {
            return m_receiveInputWhenNotSelected;
        }
    }

    public int selectedIndex
    {
        set 
        {
            // Avoid infinite loop if we are given garbage. 
            int originalIndex = value;
            // value is used directly as an index, so it must lie within menuOptions.
            int nextIndex = value;

            // Restore the old option's indicators before m_selectedIndex is overwritten.
            DeselectCurrentOption();
            // Walks forward from value, wrapping to 0, until an enabled option is found or every
            // other index has been tried. Example with 4 options where 2 and 3 are disabled and
            // value is 2: it tries 2, then 3, wraps and stops on 0.
            do 
            {
                m_selectedIndex = nextIndex++;
                if (nextIndex == menuOptions.Length)
                {
                    nextIndex = 0;
                }
            } while (menuOptions[m_selectedIndex].m_disabled && nextIndex != originalIndex);

            // When every option is disabled the loop ends on the index just before value
            // (wrapping), which is itself disabled.
            if (menuOptions[selectedIndex].m_disabled)
            {
                Debug.LogWarning("Attempting to select an index on a menu where all the options are disabled.", this);
            }

            SelectCurrentOption();
        }

        get 
        {
            return m_selectedIndex;
        }
    }

    /// <summary>
    /// Unlike the selectedIndex setter, this does not search for an enabled option. For a disabled
    /// index the old option is still deselected, but m_selectedIndex keeps its old value.
    /// </summary>
    public void SetSelectedIndexDirectly(int index)
    {
        DeselectCurrentOption();
        if (!menuOptions[index].m_disabled)
        {
            m_RequestedSelectedIndexDisabled = false;
            m_selectedIndex = index;
            SelectCurrentOption();
        }
        else
        {
            m_RequestedSelectedIndexDisabled = true;
        }
    }
     
    protected override void Start()
    {
        base.Start();
        // Runs after base.Start, so the default buttons exist from the first frame.
        InitSelectionButtons();
    }

    protected virtual void InitSelectionButtons()
    {
        // By default only the horizontal D-pad and left-stick inputs are used, so the base menu
        // navigates along X alone. Configured buttons instead resolve their action from their
        // stored button string.
        if (m_selectionButtons == null || m_selectionButtons.Length == 0)
        {
            m_selectionButtons = new SelectionButton[2];           
            m_selectionButtons[0] = new SelectionButton("GUIDPadX", SelectionButtonType.Axis, PlayerControls.ActionType.Pressed, 0.0f);
            m_selectionButtons[1] = new SelectionButton("GUILeftStickX", SelectionButtonType.Axis, PlayerControls.ActionType.Held, 0.2f);
        }
        else
        {
            foreach (SelectionButton sb in m_selectionButtons)
            {
                sb.SetActionFromButtonString();
            }
        }
    }

    /// <summary>
    /// True if any configured button is an X-axis action. With no buttons configured, the base
    /// class decides.
    /// </summary>
    public override bool OverrideXAxisInput()
    {
        if (m_selectionButtons == null || m_selectionButtons.Length == 0)
        {
            return base.OverrideXAxisInput();
        }

        foreach (SelectionButton sb in m_selectionButtons)
        {                    
            if (sb.Action == PlayerControls.ActionMapEntry.GUIDPadX || sb.Action == PlayerControls.ActionMapEntry.GUILeftStickX)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True if any configured button is a Y-axis action. With no buttons configured, the base class
    /// decides.
    /// </summary>
    public override bool OverrideYAxisInput()
    {
        if (m_selectionButtons == null || m_selectionButtons.Length == 0)
        {
            return base.OverrideYAxisInput();
        }

        foreach (SelectionButton sb in m_selectionButtons)
        {
            if (sb.Action == PlayerControls.ActionMapEntry.GUIDPadY || sb.Action == PlayerControls.ActionMapEntry.GUILeftStickY)
            {
                return true;
            }
        }

        return false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();   

        // The audio player is fetched on each enable, so a null here only silences selection
        // sounds.
        m_audioPlayer = UI_AudioPlayer.Instance;

        if (m_receiveInputWhenNotSelected)
        {
            m_eventSystem = GetComponentInParent<UI_CustomEventSystem>();
            if (m_eventSystem != null)
            {
                m_eventSystem.AddPersistentInputSelectionGroup(this);
            }
        }

        RefreshSelectionIndicators();
        // Assigning the stored index back through the setter re-highlights it and moves it off an
        // option that has since been disabled.
        if (Application.isPlaying)
        {
            if (m_showSelectedItemWhenNotHighlighted && m_menuOptions.Length > 0)
            {
                selectedIndex = m_selectedIndex;
            }
        }
    }   

    protected override void OnDisable()
    {
        base.OnDisable();

        // Mirrors the registration made in OnEnable.
        if (m_receiveInputWhenNotSelected && m_eventSystem != null)
        {
            m_eventSystem.RemovePersistentInputSelectionGroup(this);
        }
    }

    public override void IncreaseSelection(PlayerControls.ActionMapEntry selectionButton)
    {
        StartCoroutine(ChangeSelectionAnimate(true, selectionButton));
    }

    public override void DecreaseSelection(PlayerControls.ActionMapEntry selectionButton)
    {
        StartCoroutine(ChangeSelectionAnimate(false, selectionButton));
    }

    IEnumerator ChangeSelectionAnimate(bool increase, PlayerControls.ActionMapEntry selectionButton)
    {
        // With no options, nothing changes and no indicator flashes.
        if (m_menuOptions.Length > 0)
        {
            DeselectCurrentOption();

            // Kept so the loop can fall back to it, and to decide whether the change sound plays.
            int oldSelectedIndex = m_selectedIndex;

            // Keeps stepping in one direction past disabled options. If a step does not move, or
            // comes back to the start, and lands on a disabled option, it returns to the starting option.
            do 
            {
                // Example, non-looping with 3 options, at index 1 with option 2 disabled,
                // increasing: the first step lands on 2, which is disabled. The next step clamps
                // at 2 again, equal to previousIndex, so the selection returns to 1.
                int previousIndex = m_selectedIndex;
                m_selectedIndex = GetNewSelectedIndex(increase, selectionButton);                
                if ((m_selectedIndex == previousIndex || m_selectedIndex == oldSelectedIndex) && menuOptions[m_selectedIndex].m_disabled)
                {
                    m_selectedIndex = oldSelectedIndex;
                    break;
                }
            } 
            while (menuOptions[m_selectedIndex].m_disabled);

            // The sound plays only when the selection actually moved.
            if (m_audioPlayer != null && m_selectedIndex != oldSelectedIndex)
            {
                m_audioPlayer.PlayUISound(m_selectionChangedSound);
            }

            SelectCurrentOption();

            var indicators = increase ? m_increaseSelectionIndicators : m_decreaseSelectionIndicators;
            ApplyStateToIndicators(indicators, Selectable.SelectionState.Pressed);
            yield return new WaitForSeconds(0.1f);

            // Restores the direction indicators to the group's state as it is at this moment,
            // which may have changed during the wait.
            ApplyStateToIndicators(indicators, currentSelectionState);
        }
    }

    /// <summary>
    /// Example with 5 options: increasing from 4 gives 0 when looping and 4 otherwise, and
    /// decreasing from 0 gives 4 when looping and 0 otherwise. An empty menu returns -1.
    /// </summary>
    protected virtual int GetNewSelectedIndex(bool increase, PlayerControls.ActionMapEntry selectionButton)
    {
        if (m_menuOptions.Length > 0)
        {            
            if (increase)
            {
                int newSelectedIndex = m_selectedIndex + 1;

                if (m_navigationLoop)
                {
                    return newSelectedIndex == menuOptions.Length ? 0 : newSelectedIndex;
                }

                return newSelectedIndex == menuOptions.Length ? menuOptions.Length - 1 : newSelectedIndex;
            }
            else
            {
                int newSelectedIndex = m_selectedIndex - 1;

                if (m_navigationLoop)
                {
                    return newSelectedIndex < 0 ? menuOptions.Length - 1 : newSelectedIndex;
                }

                return newSelectedIndex < 0 ? 0 : newSelectedIndex;
            }
        }

        return -1;
    }

    public override SelectionButton[] GetSelectionButtons()
    {
        return m_selectionButtons;
    }

    // Updates UI for the option that is currently in focus.
    public void DeselectCurrentOption()
    {
        // The option is shown as Disabled or Normal according to its own flag.
        if (selectedIndex >= 0 && selectedIndex < m_menuOptions.Length && m_menuOptions[selectedIndex] != null)
        {
            ApplyStateToIndicators(m_menuOptions[selectedIndex].m_selectionIndicators, m_menuOptions[selectedIndex].m_disabled ? Selectable.SelectionState.Disabled : Selectable.SelectionState.Normal);
        }
    }

    // Updates UI for the current option in focus.
    public void SelectCurrentOption()
    {
        if (m_menuOptions.Length > 0)
        {
            // Only select if we need the indicators updated because we will also want to keep the option selected
            if (m_showSelectedItemWhenNotHighlighted || currentSelectionState == Selectable.SelectionState.Highlighted)
            {                
                // Indexes without a bounds check, so selectedIndex must already be valid here.
                ApplyStateToIndicators(m_menuOptions[selectedIndex].m_selectionIndicators, Selectable.SelectionState.Highlighted);
            }

            // Subclasses are notified even when the indicators were not changed.
            OnOptionSelected(m_menuOptions[selectedIndex]);
        }
    }

    // Called by hitting the KeyCode.Return and KeyCode.JoystickButton0 keys.
    IEnumerator PressButton(UI_CustomEventData eventData)
    {
        // Keyboard-and-mouse presses are dropped unless the pointer was last reported on an
        // option. Other devices always pass.
        var pControl = UI_Controls_Helper.GetControlsForPlayer(eventData.playerNumber, false);
        if (!CanProcessButtonPress(pControl.deviceCategory))
        {
            yield break;
        }

        // Captured because the selection can move during the 0.1 second wait.
        int originalSelectedIndex = m_selectedIndex;

        if (m_menuOptions.Length > 0 && originalSelectedIndex < m_menuOptions.Length)
        {            
            ApplyStateToIndicators(m_menuOptions[originalSelectedIndex].m_selectionIndicators, Selectable.SelectionState.Pressed);
            ApplyStateToIndicators(m_selectionIndicators, Selectable.SelectionState.Pressed);
            OnButtonPress(eventData, m_menuOptions[originalSelectedIndex]);

            yield return new WaitForSeconds(0.1f);

            // Only select if we still want to
            if (originalSelectedIndex == m_selectedIndex && (m_showSelectedItemWhenNotHighlighted || currentSelectionState == Selectable.SelectionState.Highlighted))
            {
                ApplyStateToIndicators(m_menuOptions[originalSelectedIndex].m_selectionIndicators, Selectable.SelectionState.Highlighted);
            }
            else
            {
                // Reached when the selection moved during the wait or the highlight should no
                // longer show, so the pressed option goes back to Normal or Disabled.
                ApplyStateToIndicators(m_menuOptions[originalSelectedIndex].m_selectionIndicators, m_menuOptions[originalSelectedIndex].m_disabled ? Selectable.SelectionState.Disabled : Selectable.SelectionState.Normal);
            }
            
            // Restores the menu-wide indicators from the group's state after the press.
            ApplyStateToIndicators(m_selectionIndicators, currentSelectionState);
        }
    }

    public void MouseStateChange(bool allowPress)
    {
        // UI_MenuOption passes true when the pointer enters an enabled option and false when it
        // leaves one.
        m_MousePointerOnButton = allowPress;
    }

    private bool CanProcessButtonPress(PlayerControls.DeviceCategory device)
    {
        if (device == PlayerControls.DeviceCategory.KeyboardMouse)
        {
            return m_MousePointerOnButton;
        }

        return true;
    }

    // Child functions.
    protected abstract void OnOptionSelected(UI_MenuOption selectedOption);

    /// <summary>
    /// this only happens when mouse goes off of the option
    /// </summary>
    public virtual void OnOptionDeselected(UI_MenuOption selectedOption)
    {
        // Puts the current option back to Normal or Disabled. The option passed in is not used.
        DeselectCurrentOption();
    }

    protected abstract void OnButtonPress(UI_CustomEventData eventData, UI_MenuOption selectedOption);
    protected abstract void OnCancelPress(UI_CustomEventData eventData, UI_MenuOption selectedOption);

    public void RefreshSelectionIndicators()
    {
        // The menu-wide arrays are iterated directly, so they must not be null.
        ApplyStateToIndicators(m_selectionIndicators, currentSelectionState);
        ApplyStateToIndicators(m_increaseSelectionIndicators, currentSelectionState);
        ApplyStateToIndicators(m_decreaseSelectionIndicators, currentSelectionState);

        for (int index = 0; index < m_menuOptions.Length; ++index)
        {
            // Options with no indicator array are skipped. A selected option that should show its
            // highlight wins over its disabled flag.
            if (m_menuOptions[index].m_selectionIndicators != null)
            {
                if (index == selectedIndex && (currentSelectionState == Selectable.SelectionState.Highlighted || m_showSelectedItemWhenNotHighlighted))
                {
                    ApplyStateToIndicators(m_menuOptions[index].m_selectionIndicators, Selectable.SelectionState.Highlighted);
                }
                else if (m_menuOptions[index].m_disabled)
                {
                    ApplyStateToIndicators(m_menuOptions[index].m_selectionIndicators, Selectable.SelectionState.Disabled);
                }
                else
                {
                    ApplyStateToIndicators(m_menuOptions[index].m_selectionIndicators, Selectable.SelectionState.Normal);
                }
            }
        }
    }

    protected override void DoStateTransition(Selectable.SelectionState state, bool instant)
    {
        // The menu-wide and direction indicators all mirror the group's new state.
        base.DoStateTransition(state, instant);
        ApplyStateToIndicators(m_selectionIndicators, state);
        ApplyStateToIndicators(m_increaseSelectionIndicators, state);
        ApplyStateToIndicators(m_decreaseSelectionIndicators, state);

        // Becoming highlighted re-highlights the current option unless a disabled index was last
        // requested directly.
        if (state == Selectable.SelectionState.Highlighted && !m_RequestedSelectedIndexDisabled)
        {
            SelectCurrentOption();
        }

        // Leaving the highlight clears the option's highlight unless it is meant to stay visible.
        if (!m_showSelectedItemWhenNotHighlighted && (state == Selectable.SelectionState.Normal || state == Selectable.SelectionState.Disabled))
        {
            DeselectCurrentOption();
        }
    }

    void ApplyStateToIndicators(UI_SelectionIndicator[] indicators, Selectable.SelectionState state)
    {
        // States without a case here leave the indicators unchanged.
        switch (state)
        {
            case Selectable.SelectionState.Normal:
                {
                    foreach (var indicator in indicators)
                    {
                        indicator.SetNormalState();
                    }
                }
                break;
            case Selectable.SelectionState.Highlighted:
                {
                    foreach (var indicator in indicators)
                    {
                        indicator.SetHighlightedState();
                    }
                }
                break;
            case Selectable.SelectionState.Pressed:
                {
                    foreach (var indicator in indicators)
                    {
                        indicator.SetPressedState();
                    }
                }
                break;
            case Selectable.SelectionState.Disabled:
                {
                    foreach (var indicator in indicators)
                    {
                        indicator.SetDisabledState();
                    }
                }
                break;
        }
    }
}
