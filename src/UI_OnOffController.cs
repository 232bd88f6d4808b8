using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Selectable that toggles its own on/off state and reports each change through the registered
/// status-change delegate, which is what persists the value.
/// </summary>
public class UI_OnOffController : Selectable 
{
    //  This script allows a selectable object to have choice between toggle on or toggle off.
    //  The style is similar to a checkbox, but the methodology is slightly different. The
    //  toggle handling is done in a specific script so that the toggle can be handled flexible.
    //  For example, for options, the toggle is updates PlayerProfile data.
    //
    public UI_SelectionIndicator[] m_selectionIndicators;
    public UI_CheckBox m_checkBox;

    private UI_CustomEventSystem m_customEventSystem;

    private PlayerControls m_playerControls;

    private UserManager.PlayerNumber m_playerNum;

    private UI_SelectionGroup.SelectionButton m_toggleButton;
    
    /// <summary>
    /// Starts as Disabled so the first Highlighted frame counts as a change and plays the
    /// navigation sound.
    /// </summary>
    private Selectable.SelectionState m_previousSelectionState = Selectable.SelectionState.Disabled;

    private bool m_toggleStatus = false;
    public bool ToggleStatus { get {return m_toggleStatus;} }

    public string m_profileKey;
    public bool m_profileKeyIsInt = false;

    public delegate void OnOffControllerStatusChange(bool newStatus);
    private OnOffControllerStatusChange m_onOffControllerStatusChangedDelegate;

    // To fix a live split screen bug, when various menus pop up, "A" buttons can overlap and
    // cause this script to toggle malplaced. I am fairly sure this has no effect on the main menu, because
    // this script is not used, however this script is used in the back end of the game. The solution is to take the direct reference
    // from other scripts that register a status change (like options menu - UI_OptionsMenuHelper.cs)
    // and if there is a reference somewhere, listen. Disable otherwise, there is no point in listening if there is nobody to listen to you
    public bool m_poolInputDirectly = true;

    /// <summary>
    /// Reads the saved value for m_profileKey and pushes it through UpdateToggle, so listeners
    /// registered before Start get the loaded state once.
    /// </summary>
    protected override void Start()
	{
        m_customEventSystem = FindObjectOfType<UI_CustomEventSystem>();
        // Without a custom event system m_playerNum keeps its default value and m_playerControls
        // stays null, so Update would throw when polling input.
        if(m_customEventSystem != null)
        {
            m_playerNum = m_customEventSystem.m_playerNum;
            m_playerControls = UI_Controls_Helper.GetControlsForPlayer(m_playerNum);
        }

        m_toggleButton = new UI_SelectionGroup.SelectionButton("GUIAccept", UI_SelectionGroup.SelectionButtonType.Axis, PlayerControls.ActionType.Pressed);


        // Set up toggle status from profile
        UserManager.Player thePlayer = UserManager.Instance.GetPlayer( m_playerNum );
        if(thePlayer != null)
        {
            PlayerProfile playerProfile = thePlayer.PlayerStats.Profile;
            if(playerProfile != null)
            {
                // Int profile values count any non-zero number as on, so 2 or -1 both load as
                // true.
                if(!m_profileKeyIsInt)
                {
                    m_toggleStatus = playerProfile.GameOptions.GetBoolProfileValue( m_profileKey );

                }
                else
                {
                    int temp = playerProfile.GameOptions.GetIntProfileValue( m_profileKey );
                    m_toggleStatus = temp == 0? false : true;

                }
            }
        }

        m_audioPlayer = UI_AudioPlayer.Instance;

        // UpdateToggle also plays the select sound and invokes the delegate, if anything has
        // registered yet.
        UpdateToggle(m_toggleStatus);
    }

    private bool m_waitTillButtonRelease = false;

    private UI_AudioPlayer m_audioPlayer;

    void Update()
    {
        // When false this control ignores input and its indicators are left as they are; toggling
        // then happens only through Toggle().
        if ( m_poolInputDirectly )
        {
            if(currentSelectionState == Selectable.SelectionState.Highlighted)
            {
                if(m_previousSelectionState != currentSelectionState)
                    m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.Nav, null, AudioManager.Category.UI);


                // Highlighting is reapplied every frame the control stays highlighted, not only on
                // entry.
                this.SetSelected();


                // While the accept button is held, the value flips on every frame unless
                // m_waitTillButtonRelease is set; only releasing the button clears that flag.
                if(m_playerControls.GetValue(m_toggleButton.Action, m_toggleButton.m_actionType) > 0.0f)
                {
                    if(!m_waitTillButtonRelease)
                    {
                        this.UpdateToggle(!m_toggleStatus);

                    }
                }
                else
                {
                    m_waitTillButtonRelease = false;
                }


            }
            else
            {
                this.SetNotSelected();
            }
        }

        // Recorded even when input polling is off, so the sound check compares against the real
        // last state.
        m_previousSelectionState = currentSelectionState;
    }

    private void SetSelected()
    {
        for(int i = 0; i < m_selectionIndicators.Length; ++i)
        {
            m_selectionIndicators[i].SetHighlightedState();
        }
    }

    private void SetNotSelected()
    {
        for(int i = 0; i < m_selectionIndicators.Length; ++i)
        {
            m_selectionIndicators[i].SetNormalState();
        }
    }

    public void Toggle()
    {
        this.UpdateToggle(!m_toggleStatus);

    }

    /// <summary>
    /// The order matters: sound, stored status, checkbox visual, then listeners, so a listener
    /// reading ToggleStatus sees the new value.
    /// </summary>
    private void UpdateToggle(bool toggle)
    {
        m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.SelectGlobal, null, AudioManager.Category.UI);


        m_toggleStatus = toggle;
        m_checkBox.SetChecked(toggle);
        // Skipped if no delegate has been registered.
        if(m_onOffControllerStatusChangedDelegate != null)
            m_onOffControllerStatusChangedDelegate(toggle);
    }

    public void RegisterStatusChangeDelegate( OnOffControllerStatusChange onOffDelegate)
    {
        m_onOffControllerStatusChangedDelegate += onOffDelegate;
    }

    /// <summary>
    /// Makes the control ignore the accept press still held from opening the submenu until that
    /// button is released.
    /// </summary>
    public void SetInteractableSetup()
    {
        m_waitTillButtonRelease = true;
    }
}
