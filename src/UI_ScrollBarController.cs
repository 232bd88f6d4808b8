using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrollbar driven by gamepad axes while highlighted, with mirrored fill images, a percentage
/// label and sound cues.
/// </summary>
public class UI_ScrollBarController : Scrollbar
{
	// Exposed
	public float m_adjustAmount = 0.1f;

	public UI_SelectionIndicator[] m_selectionIndicators;
	public Scrollbar m_offScrollBar;
	public Image[] m_fillImages;
	public Text m_fillText;

	/// <summary>
	/// Starting at Disabled means the first frame the bar is highlighted counts as a change and
	/// plays the nav sound.
	/// </summary>
	private Selectable.SelectionState m_previousSelectionState = Selectable.SelectionState.Disabled;

	// Internal
	protected float m_oldValue;
	private UI_CustomEventSystem m_customEventSystem;

	private UI_SelectionGroup.SelectionButton[] m_xAxisButtons;

	protected PlayerControls m_playerControls;

	// This is set by instantiate code, to allow it to set the initial value.
	protected float m_scrollBarValue;
	protected UserManager.PlayerNumber m_playerNum;
	private UI_AudioPlayer m_audioPlayer;

	protected override void Start()
	{
		// Just to be safe.
		value = m_scrollBarValue;

		m_oldValue = value;

		// Takes the first custom event system found in the scene; without one, m_playerControls
		// stays null and Update will fail while highlighted.
		m_customEventSystem = FindObjectOfType<UI_CustomEventSystem>();
		if (m_customEventSystem != null)
		{
			m_playerNum = m_customEventSystem.m_playerNum;
			m_playerControls = UI_Controls_Helper.GetControlsForPlayer(m_playerNum);
		}

		UpdateScrollBar();

		// The d-pad steps once per press with no delay, while the left stick repeats every 0.2
		// seconds while held.
		m_xAxisButtons = new UI_SelectionGroup.SelectionButton[]
		{
			new UI_SelectionGroup.SelectionButton(
			"GUIDPadX",
			UI_SelectionGroup.SelectionButtonType.Axis,
			PlayerControls.ActionType.Pressed,
			0f),

			new UI_SelectionGroup.SelectionButton(
			"GUILeftStickX",
			UI_SelectionGroup.SelectionButtonType.Axis,
			PlayerControls.ActionType.Held,
			0.2f)
		};

		// Audio
		m_audioPlayer = UI_AudioPlayer.Instance;
	}

	void Update()
	{
		if (currentSelectionState == Selectable.SelectionState.Highlighted)
		{
			if (m_previousSelectionState != currentSelectionState)
			{
				m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.Nav);
			}

			// Check to see if they are adjusting the scroll bar
			float currentTime = Time.unscaledTime;
			foreach (var i in m_xAxisButtons)
			{
				var val = m_playerControls.GetValue(i.Action, i.m_actionType);

				// Is enough time passed since last double?
				if (currentTime - i.m_lastPressedTime >= i.m_repeatDelay)
				{
					// Half deflection is the dead zone, and the break lets at most one input
					// adjust the value per frame.
					if (val < -0.5f)
					{
						// Left
						value -= m_adjustAmount;

						// Mark a last read time.
						i.m_lastPressedTime = currentTime;
						break;
					}
					else if (val > 0.5f)
					{
						// Right
						value += m_adjustAmount;

						// Mark a last read time.
						i.m_lastPressedTime = currentTime;
						break;
					}
				}
			}

			// Scrollbar clamps value to 0 to 1, so pushing past an end leaves it unchanged and
			// neither sound nor callback fires.
			if (m_oldValue != value)
			{
				// Play sound.
				m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);

				UpdateScrollBar();

				// Just to be safe.
				m_scrollBarValue = value;

				// Old value is no longer new.
				m_oldValue = value;

				// Callback
				ScrollBarValueChanged();
			}

			// Highlighted state.
			SetSelected();
		}
		else
		{
			// Normal state.
			SetNotSelected();
		}

		m_previousSelectionState = currentSelectionState;
	}

	protected void UpdateScrollBar()
	{
		if (m_offScrollBar != null)
		{
			m_offScrollBar.value = value;
		}

		foreach (var image in m_fillImages)
		{
			image.fillAmount = value;
		}

		if (m_fillText != null)
		{
			// Shows the value as a whole percent, for example 0.7 displays as "70%".
			m_fillText.text = Mathf.RoundToInt(value * 100) + "%";
		}
	}

	protected virtual void SetSelected()
	{
		foreach (var selectionIndicator in m_selectionIndicators)
		{
			selectionIndicator.SetHighlightedState();
		}
	}

	protected virtual void SetNotSelected()
	{
		foreach (var selectionIndicator in m_selectionIndicators)
		{
			selectionIndicator.SetNormalState();
		}
	}

	/// <summary>
	/// Hook called once per change after the visuals and stored value are updated.
	/// </summary>
	protected virtual void ScrollBarValueChanged()
	{

	}
}
