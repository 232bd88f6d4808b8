/*
 * Shows a menu item's selection state. Each Set*State method instantly tints the target graphic
 * and text with the matching ColorBlock colour and plays the matching clip. The Normal clip loops
 * and the others play once, and the state is recorded. OnEnable may swap in the override colour
 * block when the player's device category matches, and marks the next Update to reapply the
 * recorded state with those colours. The state starts as None, so nothing is applied until a
 * Set*State call.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_SelectionIndicator : MonoBehaviour
{
	private enum SelectionState
	{
		Normal,
		Highlighted,
		Pressed,
		Disabled,
		None
	}

	/// <summary>
	/// None means no Set*State call has happened yet, and then Update applies nothing.
	/// </summary>
	private SelectionState m_selectionState = SelectionState.None;

	public Graphic m_targetGraphic;

	public Animation m_targetAnimation;

	public AnimationClip m_normalAnimation;

	public AnimationClip m_highlightedAnimation;

	public AnimationClip m_pressedAnimation;

	public AnimationClip m_disabledAnimation;

	public Text m_targetText;

	public ColorBlock m_colours;

	private UI_SelectionIndicatorColourOverride m_OverrideColours;

	private UI_MenuOption m_UIMenuOption;

	private bool m_firstUpdate = true;

	private void Awake()
	{
		// Cached in Awake because OnEnable, which runs before Start, reads them.
		this.m_UIMenuOption = GetComponent<UI_MenuOption>();
		this.m_OverrideColours = GetComponent<UI_SelectionIndicatorColourOverride>();
	}

	private void Start()
	{
		// Repeats the device override check at Start, after the Awake calls of other components
		// have run.
		OnEnable();
		if (this.m_targetAnimation != null)
		{
			if (this.m_normalAnimation != null)
			{
				// These clip names must match the strings passed to Play in the Set*State methods.
				this.m_targetAnimation.AddClip(this.m_normalAnimation, "Normal");
			}
			if (this.m_highlightedAnimation != null)
			{
				this.m_targetAnimation.AddClip(this.m_highlightedAnimation, "Highlighted");
			}
			if (this.m_pressedAnimation != null)
			{
				this.m_targetAnimation.AddClip(this.m_pressedAnimation, "Pressed");
			}
			if (this.m_disabledAnimation != null)
			{
				this.m_targetAnimation.AddClip(this.m_disabledAnimation, "Disabled");
			}
		}
	}

    private void OnEnable()
    {
		m_firstUpdate = true;
		if (this.m_OverrideColours != null && this.m_UIMenuOption != null && this.m_UIMenuOption.m_UICustomEventSystem != null)
		{
			// GetPlayer's result is dereferenced directly, so a player must exist for this event
			// system's player number.
			PlayerControls PlayerControls = UserManager.Instance.GetPlayer(m_UIMenuOption.m_UICustomEventSystem.m_playerNum).PlayerControls;
			if (PlayerControls.deviceCategory == m_OverrideColours.m_OverrideIfType)
			{
				// A later mismatch does not restore the inspector colours; the override stays in
				// m_colours.
				m_colours = this.m_OverrideColours.m_colours;
			}
		}
    }

    private void Update()
	{
		// Only the first Update after each enable does any work.
		if(m_firstUpdate == false)
		{
			return;
		}
		m_firstUpdate = false;
		switch (this.m_selectionState)
		{
		case SelectionState.Normal:
			this.SetNormalState();
			break;
		case SelectionState.Highlighted:
			this.SetHighlightedState();
			break;
		case SelectionState.Pressed:
			this.SetPressedState();
			break;
		case SelectionState.Disabled:
			this.SetDisabledState();
			break;
		}
	}

	public void SetNormalState()
	{
		if (this.m_targetGraphic != null)
		{
			// Zero duration makes the change instant; the true arguments ignore timeScale and also
			// fade alpha.
			this.m_targetGraphic.CrossFadeColor(this.m_colours.normalColor, 0f, true, true);
		}
		if (this.m_targetAnimation != null)
		{
			this.m_targetAnimation.Stop();
			if (this.m_normalAnimation != null)
			{
				this.m_targetAnimation.Play("Normal");
				this.m_targetAnimation.wrapMode = WrapMode.Loop;
			}
		}
		if (this.m_targetText != null)
		{
			// The text gets the same colour directly rather than through a cross-fade.
			this.m_targetText.color = this.m_colours.normalColor;
		}
		this.m_selectionState = SelectionState.Normal;
	}

	public void SetHighlightedState()
	{
		if (this.m_targetGraphic != null)
		{
			this.m_targetGraphic.CrossFadeColor(this.m_colours.highlightedColor, 0f, true, true);
		}
		if (this.m_targetAnimation != null)
		{
			this.m_targetAnimation.Stop();
			if (this.m_highlightedAnimation != null)
			{
				this.m_targetAnimation.Play("Highlighted");
				this.m_targetAnimation.wrapMode = WrapMode.Once;
			}
		}
		if (this.m_targetText != null)
		{
			this.m_targetText.color = this.m_colours.highlightedColor;
		}
		this.m_selectionState = SelectionState.Highlighted;
	}

	public void SetPressedState()
	{
		if (this.m_targetGraphic != null)
		{
			this.m_targetGraphic.CrossFadeColor(this.m_colours.pressedColor, 0f, true, true);
		}
		if (this.m_targetAnimation != null)
		{
			this.m_targetAnimation.Stop();
			if (this.m_pressedAnimation != null)
			{
				this.m_targetAnimation.Play("Pressed");
				this.m_targetAnimation.wrapMode = WrapMode.Once;
			}
		}
		if (this.m_targetText != null)
		{
			this.m_targetText.color = this.m_colours.pressedColor;
		}
		this.m_selectionState = SelectionState.Pressed;
	}

	public void SetDisabledState()
	{
		if (this.m_targetGraphic != null)
		{
			this.m_targetGraphic.CrossFadeColor(this.m_colours.disabledColor, 0f, true, true);
		}
		if (this.m_targetAnimation != null)
		{
			this.m_targetAnimation.Stop();
			if (this.m_disabledAnimation != null)
			{
				this.m_targetAnimation.Play("Disabled");
				this.m_targetAnimation.wrapMode = WrapMode.Once;
			}
		}
		if (this.m_targetText != null)
		{
			this.m_targetText.color = this.m_colours.disabledColor;
		}
		this.m_selectionState = SelectionState.Disabled;
	}
}
