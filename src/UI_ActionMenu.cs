/*
 * Routes input on an action menu's options to a UI_MenuAction component found on each option's
 * context object. Awake first gives every non-null option this menu and its position. Button
 * presses, cancels and selection changes then each look up that component and pass it the option's
 * value, this menu and the current selectedIndex. Options with no context object are ignored,
 * while a context object that lacks the component is logged as an error.
 */
using UnityEngine;

public class UI_ActionMenu : UI_Menu
{
	protected override void Awake()
	{
		base.Awake();

		// Each option is told its position in menuOptions, so a null entry is skipped but still
		// uses up its index.
		for (int idx = 0; idx < menuOptions.Length; ++idx)
		{
			UI_MenuOption option = menuOptions[idx];
			if (option != null)
			{
				option.MapActionMenuData(this, idx);
			}
		}
	}

	protected override void OnButtonPress(UI_CustomEventData eventData, UI_MenuOption selectedOption)
	{
		// Having no context object means the option has no action, so this returns without
		// logging, unlike the missing-component case below.
		if (selectedOption.m_contextGameObject == null)
		{
			return;
		}

		UI_MenuAction menuAction = selectedOption.m_contextGameObject.GetComponent<UI_MenuAction>();
		if (menuAction != null)
		{
			menuAction.MenuAction(selectedOption.m_value, this, selectedIndex, eventData);
		}
		else
		{
			Debug.LogError("Action Menu has a menu option whose context object doesn't have a MenuAction component.", selectedOption.m_contextGameObject);
		}
	}

	/// <summary>
	/// Mirrors OnButtonPress, but forwards to MenuCancel.
	/// </summary>
	protected override void OnCancelPress(UI_CustomEventData eventData, UI_MenuOption selectedOption)
	{
		if (selectedOption.m_contextGameObject == null)
		{
			return;
		}

		UI_MenuAction menuAction = selectedOption.m_contextGameObject.GetComponent<UI_MenuAction>();
		if (menuAction != null)
		{
			menuAction.MenuCancel(selectedOption.m_value, this, selectedIndex, eventData);
		}
		else
		{
			Debug.LogError("Action Menu has a menu option whose context object doesn't have a MenuAction component.", selectedOption.m_contextGameObject);
		}
	}

	/// <summary>
	/// Unlike press and cancel, selection changes carry no event data to the action.
	/// </summary>
	protected override void OnOptionSelected(UI_MenuOption selectedOption)
	{
		if (selectedOption.m_contextGameObject == null)
		{
			return;
		}

		UI_MenuAction menuAction = selectedOption.m_contextGameObject.GetComponent<UI_MenuAction>();
		if (menuAction != null)
		{
			menuAction.SelectedOption(selectedOption.m_value, this, selectedIndex);
		}
		else
		{
			Debug.LogError("Action Menu has a menu option whose context object doesn't have a MenuAction component.", selectedOption.m_contextGameObject);
		}
	}

	/// <summary>
	/// Public wrapper that lets outside code move the selection to a given index.
	/// </summary>
	public void DirectlySelectOption(int Index)
	{
		SetSelectedIndexDirectly(Index);
	}
}
