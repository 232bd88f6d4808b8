/*
 * Toggles a highlight image and an activated icon. The highlight shows only while the button is
 * highlighted and not activated. Both images start hidden, and SetActivated recomputes the
 * highlight from both flags.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_DecoratorButton : MonoBehaviour
{
	enum SelectionState
	{
		Highlighted,
		Selected,
	}

	public Image		m_button;
	public Image		m_activatedIcon;
	private bool		m_highlighted;
	private bool		m_activated;

	private void Awake()
	{
		m_button.enabled		= false;
		m_highlighted			= false;
		m_activated				= false;
		m_activatedIcon.enabled = false;
	}

	public void SetHighlighted(bool highlighted)
	{
		m_highlighted = highlighted;
		if (!highlighted)
		{
			m_button.enabled = false;
		}
		else if(!m_activated)
		{
			m_button.enabled = true;
		}

	}

	public void SetActivated(bool activated)
	{
		m_activated = activated;
		m_activatedIcon.enabled = activated;
		m_button.enabled = !activated && m_highlighted;
	}
}
