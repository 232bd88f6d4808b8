/*
 * Backs the credits panel in the PC options menu, where accepting and highlighting do nothing and
 * cancel leaves the panel. The panel is shown and hidden by toggling every object in
 * m_creditsPanelObjects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_PCOptionsCreditsController : UI_MenuAction , UI_IPlayerNumberDependent
{
    // PUBLIC
    public UI_OptionsMenuPC m_optionsMenuPC;
    public UI_ActionMenu m_creditsMenu;

    // Referened by notes and splitscreen manager
    private UserManager.Player m_player;

    private UI_CustomEventSystem m_customEventSystem;
    /// <summary>
    /// Panel objects contains all of the objects that make up the credits panel
    /// </summary>
    public GameObject[] m_creditsPanelObjects;

    // Text prompt reference (middle of bottom of screen)
    public Text m_CircleTextPrompt;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
    {
        UserManager userManager = UserManager.Instance;
        m_player = userManager.GetPlayer(playerNumber);
    }

    protected override void Awake()
    {
        base.Awake();
        // The event system is looked up on this object and its parents, so the panel must sit
        // under the UI_CustomEventSystem that owns its player's selection.
        m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
    }

    public override void MenuAction (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // No action when credits selected
    }

    public override void MenuCancel (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
    {
        // Leaving undoes the options menu darkening, returns selection to the options menu, hides
        // every credits object and restores the exit prompt text.
        m_optionsMenuPC.DisableDarken();
        m_customEventSystem.SetSelectedGameObject(m_optionsMenuPC.m_optionsMenu.gameObject);

        foreach(GameObject creditsPanelObject in m_creditsPanelObjects)
        {
            creditsPanelObject.SetActive(false);
        }

        LocalisationSystem.SetUIText( m_CircleTextPrompt, LocalisationID.PROMPT_EXIT);
    }

    public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
    {
        // No selected action taken
    }

    public void OpenCreditsSubMenu ()
    {
        SetOpen (true);
    }

    public void CloseCreditsSubMenu ()
    {
        SetOpen (false);
    }

    private void SetOpen (bool open)
    {
        // A missing array makes both open and close do nothing rather than throw.
        if(m_creditsPanelObjects != null)
        {
            foreach(GameObject creditsPanelObject in m_creditsPanelObjects)
            {
                creditsPanelObject.SetActive(open);
            }
        }
    }   
}
