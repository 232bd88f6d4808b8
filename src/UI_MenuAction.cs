/*
 * Base for actions a menu invokes when an option is confirmed, cancelled or selected, given the
 * option's value, the menu and the option index. It takes no fixed, late or regular deterministic
 * updates.
 */
using UnityEngine;


public abstract class UI_MenuAction : GenericDeterministicUpdateObject
{
    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    public override bool DoUpdate
    {
        get { return false; }
    }

    public abstract void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData);
    public abstract void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData);
    public abstract void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx);
}
