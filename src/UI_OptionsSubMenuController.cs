/*
 * Runs an options submenu opened from a parent UI_ActionMenu. SetInteractable(true) moves
 * selection to the first listed selectable and makes every on/off controller among them hold off
 * until the accept button is released. While the submenu runs, a GUIBack press returns selection
 * to the parent menu and fires every registered SubMenuClosed handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_OptionsSubMenuController : MonoBehaviour 
{
    private UI_ActionMenu m_parentMenu;
    public UI_ActionMenu ParentMenu { set {m_parentMenu = value;} } 

    /// <summary>
    /// Selectables that need to be activated when turned on (OnOffController)
    /// </summary>
    public Selectable[] m_menuSelectables; 

    private UI_CustomEventSystem m_customEventSystem;
    private PlayerControls m_playerControls;

    private UI_AudioPlayer m_audioPlayer;

    void Start()
    {
        if(m_parentMenu == null)
        {
            Debug.LogError("Missing parent UI_ActionMenu on UI_OptionsSubMenuController [CLICK ME]", this.gameObject);
        }

        // With false the loop selects and resets nothing, so the event system, which is not yet
        // looked up here, is not touched.
        SetInteractable(false);


        m_customEventSystem = FindObjectOfType<UI_CustomEventSystem>();

        if(m_customEventSystem == null)
        {
            Debug.LogError("Missing UI_CustomEventSystem in UI_OptionsSubMenuController [CLICK ME]", this.gameObject);
        }

        if(m_customEventSystem != null)
        {
            m_playerControls = UI_Controls_Helper.GetControlsForPlayer(m_customEventSystem.m_playerNum);
        }

        m_audioPlayer = UI_AudioPlayer.Instance;

    }   

    void Update()
    {
        // Stays inert when no event system was found, because the controls come from its player
        // number.
        if(m_playerControls != null)
        {
            if(m_playerControls.GetValue(PlayerControls.ActionMapEntry.GUIBack, PlayerControls.ActionType.Pressed) > 0.0f)
            {

                m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.SelectGlobal, null, AudioManager.Category.UI);

                m_customEventSystem.SetSelectedGameObject(m_parentMenu.gameObject);
                SetInteractable(false);


                if(SubMenuClosed != null)
                {
                    SubMenuClosed();
                }
            }
        }

    }

    public void SetInteractable(bool interactable)
    {
        if(m_menuSelectables.Length > 0)
        {
            bool setFirstSelected = true;

            foreach(var selectable in m_menuSelectables)
            {

                if(setFirstSelected && interactable)
                {
                    // Only the first entry gets selection; clearing the flag stops later entries
                    // from taking it.
                    m_customEventSystem.SetSelectedGameObject(selectable.gameObject);
                    setFirstSelected = false;
                }


                if(interactable) // Used to reinitialize on off controller data
                {
                    UI_OnOffController control = selectable as UI_OnOffController;
                    if(control)
                    {
                        // Makes the controller skip toggling while accept reads above zero and
                        // resume once it reads zero, so a press still held when the submenu opens
                        // does not flip it.
                        control.SetInteractableSetup();
                    }
                }


            }
        }
    }

    /// <summary>
    /// SET SUBMENU CLOSED DELEGATE
    /// </summary>
    public delegate void SubMenuClosedDelegate();
    private SubMenuClosedDelegate SubMenuClosed;

    public void RegisterSubMenuClosed( SubMenuClosedDelegate del)
    {
        // Delegates are multicast, so registering the same handler twice makes it run twice per
        // close.
        this.SubMenuClosed += del;
    }

    public void UnregisterSubMenuClosed( SubMenuClosedDelegate del )
    {
        this.SubMenuClosed -= del;
    }


}
