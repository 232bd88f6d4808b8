/*
 * Drives a one-player character select menu. When a player number arrives, it looks up that
 * player, preselects the option whose model and skin match what the plan details already store,
 * and snaps a horizontally scrolling strip so that option is in view. While the screen is open,
 * the per-frame update slides the strip toward its target x and lights direction arrows from pad
 * or stick input. Changing the selection rescales the highlighted entry, dims arrows that point
 * off the grid and may snap the strip. Confirming writes the chosen model and skin to the plan
 * details, player stats, the player's character and the safe house logic, then closes; cancelling
 * only closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_CharacterSelectScreenController : UI_MenuAction, UI_IPlayerNumberDependent
{
	// These specify what model and skin should be used
	[Serializable]
	public class CharacterOption
	{
		public PlayerControl.CharacterMeshKing m_model;
		public int m_skinIndex;
	}

	/// <summary>
	/// Indexed in step with the menu's options: the menu index picks the entry used on confirm, and
	/// the entry matched on open becomes the menu's selected index.
	/// </summary>
	public CharacterOption[] m_characterOptions = null;
	/// <summary>
	/// Set from the option index in SelectedOption and read by MenuAction, so confirming before any
	/// selection uses entry 0.
	/// </summary>
	private int m_chosenCharacterOptionIndex = 0;

	private UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;
	/// <summary>
	/// Until this is true, SelectedOption ignores input.
	/// </summary>
	private bool m_playerNumberSet = false;
	private UserManager.Player m_player;

	private PlanDetails m_planDetails;

	/// <summary>
	/// A second call logs an error but still replaces the number. With no UserManager the player
	/// stays null, so neither the XP bar nor the preselection runs.
	/// </summary>
	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		if (m_playerNumberSet)
		{
			Debug.LogError("UI_CharacterSelectScreenController.SetPlayerIndex - changing playerIndex after it has already been set. Not currently supported.");
		}

		m_playerNumber = playerNumber;
		m_playerNumberSet = true;

		UserManager userManager = UserManager.Instance;
		if (userManager != null)	// Screens can load when we don't have a PlayerManager (for example when running in the editor directly)
		{
			m_player = userManager.GetPlayer(m_playerNumber, true);

			m_NPBarAnimation.StartBarAnimation(0.001f, PlayerStats.GetCurrentXP(), PlayerStats.GetCurrentXP());

			// Runs after the player is fetched and reads the stored model and skin from
			// m_planDetails, which Awake has already set.
			AttemptSelectCurrentChoice();

		}
		else
		{
			m_player = null;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Null when no player was found, so callers that need stats depend on SetPlayerNumber having
	/// found a player.
	/// </summary>
	private PlayerStats PlayerStats
	{
		get { return m_player != null ? m_player.PlayerStats : null; }
	}
	
	public UI_NPBarAnimation m_NPBarAnimation;

	public UI_Menu m_characterSelectMenu;
	public RectTransform m_characterSelectMovingPanel;
	public Image[] m_lineupImages;
	/// <summary>
	/// These three fields track the last selection the scroll logic handled and a three-wide window
	/// of visible options. The window starts at indices 0 to 2, which matches the panel's initial
	/// x.
	/// </summary>
	private int m_previousSelectedCharacterIndex = 0;
	private int m_currentOffsetLeftVisibleCharacterIndex = 0;
	private int m_currentOffsetRightVisibleCharacterIndex = 2;
	/// <summary>
	/// Panel speed in units per second: one character step of 350 takes about 0.3 s (350 /
	/// 1181.25).
	/// </summary>
	private const float PanelMoveRate = 1181.25f;
	private const float OffsetPerCharacter = 350.0f;
	/// <summary>
	/// Panel x that shows indices 0 to 2. Each step the window moves right lowers x by
	/// OffsetPerCharacter.
	/// </summary>
	private const float CharacterSelectPanelInitialXPos = 708.0f;
	private const int NumVisibleCharacters = 3;
	private float m_characterSelectPanelTargetX = CharacterSelectPanelInitialXPos;

	private UI_SizeGrowLerp m_sizeGrowLerp = null;

	private UI_AudioPlayer m_audioPlayer;

	public Image m_leftArrow;
	public Image m_rightArrow;
	public Image m_upArrow;
	public Image m_downArrow;

	public Image m_leftArrowOn;
	public Image m_rightArrowOn;
	public Image m_upArrowOn;
	public Image m_downArrowOn;

	/// <summary>
	/// Set by UpdateArrows and read by UpdateArrowHighlights, so a dimmed arrow never lights up.
	/// </summary>
	bool m_leftArrowDisabled = false;
	bool m_rightArrowDisabled = false;
	bool m_upArrowDisabled = false;
	bool m_downArrowDisabled = false;

	/// <summary>
	/// Time of the last input in each direction, in realtimeSinceStartup seconds, used for the 0.2
	/// s highlight timeout.
	/// </summary>
	float m_leftArrowOnTimeStep = 0.0f;
	float m_rightArrowOnTimeStep = 0.0f;
	float m_upArrowOnTimeStep = 0.0f;
	float m_downArrowOnTimeStep = 0.0f;

	protected override void Awake()
	{
		base.Awake();

		m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;

		// Added at runtime; SelectedOption uses it to pop the highlighted option.
		m_sizeGrowLerp = gameObject.AddComponent<UI_SizeGrowLerp>();

		m_audioPlayer = UI_AudioPlayer.Instance;

		// Set here and cleared in OnDestroy, so the overlay flag stays on for the screen's
		// lifetime.
		UI_Helpers.ExclusiveOverlayEnabled = true;
	}
	
	protected override void OnDestroy()
	{
		UI_Helpers.ExclusiveOverlayEnabled = false;

		LevelData levelData = (LevelData)PersistentScripts.LevelData;
		levelData.MusicSetMenuParameter(false);

		base.OnDestroy();
	}

	public override void MenuAction(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.CharacterSelect );

		// Uses the index recorded by SelectedOption rather than the optionIdx passed to this
		// method.
		PlayerControl.CharacterMeshKing currentPlayerModel = m_characterOptions[m_chosenCharacterOptionIndex].m_model;
		int currentSkinIndex = m_characterOptions[m_chosenCharacterOptionIndex].m_skinIndex;
		m_planDetails.SetPlayerModel(m_playerNumber, currentPlayerModel);
		m_planDetails.SetPlayerChosenSkinIndex(m_playerNumber, currentSkinIndex);
		PlayerStats.SetChosenCharacter( currentPlayerModel, currentSkinIndex );

		// The model is swapped on the spot only if the player already has a control object; plan
		// details and stats are updated either way.
		if (m_player.PlayerControl)
		{
			m_player.PlayerControl.SetUpCharacter(currentPlayerModel, MovingEntity.ModelChangeReason.CharacterAssign, true);
		}
	
		SafeHouseGameLogic.Instance.SafeHousePlayerUpdateCharacter(m_playerNumber, (int)currentPlayerModel);

		CloseCharacterSelectScreen();
	}

	public override void MenuCancel(string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
		CloseCharacterSelectScreen();
	}

	int m_oldIndex = -1;

	public override void SelectedOption(string value, UI_Menu actioningMenu, int optionIdx)
	{
		// Ignore if the player number hasn't been set up (can happen after a game restart as old buttons can still be in the queue)
		if( !m_playerNumberSet )
			return;

		int previousIndex = m_chosenCharacterOptionIndex;

		m_chosenCharacterOptionIndex = optionIdx;

		// Wrapping between the first and last option moves the window across the whole list, so
		// the panel snaps instead of sliding. With 6 options, going from 0 to 5 sets the target to
		// -342 at once. The scroll method reads the menu's selectedIndex, not optionIdx.
		if ( ( ( previousIndex == 0 ) && ( optionIdx == actioningMenu.menuOptions.Length - 1 ) ) ||
			 ( ( previousIndex == actioningMenu.menuOptions.Length - 1 ) && ( optionIdx == 0 ) ) )
		{
			UpdateCharacterSelectPanelScrolling( true );
		}

		// m_oldIndex starts at -1, so the first call always starts the grow. Selecting the same
		// option again does not restart it.
		if( optionIdx != m_oldIndex )
		{
			// Stop any running grow and reset every option to scale 1 before growing only the new
			// one, so the previous option is not left half-enlarged.
			m_sizeGrowLerp.EndLerp();

			for ( int i = 0; i < actioningMenu.menuOptions.Length; i++)
			{
				Vector3 v = new Vector3(1.0f, 1.0f, 1.0f);
				actioningMenu.menuOptions[i].gameObject.transform.localScale = v;
		
				if( i == optionIdx )
				{
					m_sizeGrowLerp.BeginSizeGrow( actioningMenu.menuOptions[i].gameObject, 1.15f, 1.1f, 1.0f, 0.10f, 0.08f);
				}
			}	
		}
	
		UpdateArrows( actioningMenu, optionIdx );

		m_oldIndex = optionIdx;
	}

	/// <summary>
	/// Treats 0 to 3 as the top row and 4 onward as the bottom row. Left dims at 0 and 4, right at
	/// 3 and at the last option, up on the top row, and down on the bottom row. Dimmed arrows get
	/// alpha 0.1.
	/// </summary>
	private void UpdateArrows( UI_Menu actioningMenu, int optionIdx  )
	{
		// All four arrows take the left arrow's RGB; only the alpha is set per arrow.
		Color c = m_leftArrow.color;
		float alpha = 1.0f;
			
		m_leftArrowDisabled = false;
		if( ( optionIdx == 0 ) || 
			( optionIdx == 4 ) )
		{
				alpha = 0.1f;
				m_leftArrowDisabled = true;
		}

		c.a = alpha;
		m_leftArrow.color = c;

		alpha = 1.0f;
		m_rightArrowDisabled = false;
		if( ( optionIdx == actioningMenu.menuOptions.Length - 1 ) ||
			( optionIdx  == 3 ) )
		{
			alpha = 0.1f;
			m_rightArrowDisabled = true;
		}

		c.a = alpha;
		m_rightArrow.color = c;

		alpha = 1.0f;
		m_upArrowDisabled = false;
		if( optionIdx <= 3 )
		{
			alpha = 0.1f;
			m_upArrowDisabled = true;
		}

		c.a = alpha;
		m_upArrow.color = c;

		alpha = 1.0f;
		m_downArrowDisabled = false;
		if( optionIdx > 3 )
		{
			alpha = 0.1f;
			m_downArrowDisabled = true;
		}

		c.a = alpha;
		m_downArrow.color = c;

	}

	/// <summary>
	/// Closing is left to the safe house logic, which plays the Back sound. When no safe house
	/// exists, nothing closes here.
	/// </summary>
	private void CloseCharacterSelectScreen()
	{
		// Not a big fan of this :( - What is openined the menu currently handles closing it
		SafeHouseGameLogic safeHouse = SafeHouseGameLogic.Instance;
		if (safeHouse != null)
		{
			safeHouse.DeactivateSelectedDecorator(UI_AudioPlayer.UISound.Back);
		}
	}

	/// <summary>
	/// Finds the first option whose model and skin both match the stored choice. With no match, the
	/// menu keeps its selection and the panel is not snapped.
	/// </summary>
	private void AttemptSelectCurrentChoice()
	{
		PlayerControl.CharacterMeshKing chosenModel = m_planDetails.GetPlayerModel(m_playerNumber);
		int chosenModelSkin = m_planDetails.GetPlayerChosenSkinIndex(m_playerNumber);
		for( int i = 0; i < m_characterOptions.Length; ++i )
		{
			if (m_characterOptions[i].m_model == chosenModel && m_characterOptions[i].m_skinIndex == chosenModelSkin)
			{
				m_characterSelectMenu.selectedIndex = i;
				UpdateCharacterSelectPanelScrolling( true );
				break;
			}
		}
	}

	/// <summary>
	/// Each frame the panel slides toward its target rather than snapping, and the arrow highlights
	/// are refreshed.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();

		UpdateCharacterSelectPanelScrolling( false );
		UpdateArrowHighlights();
	}


	/// <summary>
	/// An arrow's "on" image lights while the D-pad is pressed, or the stick is held past ±0.5, in
	/// that direction, unless the arrow is disabled. It stays lit until 0.2 s after the last such
	/// input. realtimeSinceStartup keeps this timeout independent of the time scale.
	/// </summary>
	private void UpdateArrowHighlights()
	{
		PlayerControls playerControls = UI_Controls_Helper.GetControlsForPlayer(m_playerNumber, false);
		
		if(((playerControls.GetValue(PlayerControls.ActionMapEntry.GUIDPadX, PlayerControls.ActionType.Pressed) < 0f) || 
		   playerControls.GetValue(PlayerControls.ActionMapEntry.GUILeftStickX, PlayerControls.ActionType.Held) < -0.5f) &&
		   !m_leftArrowDisabled )
		{
			m_leftArrowOn.enabled = true;
			m_leftArrowOnTimeStep = Time.realtimeSinceStartup;
		}
		else if( Time.realtimeSinceStartup - m_leftArrowOnTimeStep > 0.2f )
		{
			m_leftArrowOn.enabled = false;
		}

		
		if(((playerControls.GetValue(PlayerControls.ActionMapEntry.GUIDPadX, PlayerControls.ActionType.Pressed) > 0f) || 
		   playerControls.GetValue(PlayerControls.ActionMapEntry.GUILeftStickX, PlayerControls.ActionType.Held) > 0.5f) &&
		   !m_rightArrowDisabled )
		{
			m_rightArrowOn.enabled = true;
			m_rightArrowOnTimeStep = Time.realtimeSinceStartup;
		}
		else if( Time.realtimeSinceStartup - m_rightArrowOnTimeStep > 0.2f )
		{
			m_rightArrowOn.enabled = false;
		}

		
		if(((playerControls.GetValue(PlayerControls.ActionMapEntry.GUIDPadY, PlayerControls.ActionType.Pressed) > 0f) || 
		   playerControls.GetValue(PlayerControls.ActionMapEntry.GUILeftStickY, PlayerControls.ActionType.Held) > 0.5f) &&
		   !m_upArrowDisabled )
		{
			m_upArrowOn.enabled = true;
			m_upArrowOnTimeStep = Time.realtimeSinceStartup;
		}
		else if( Time.realtimeSinceStartup - m_upArrowOnTimeStep > 0.2f )
		{
			m_upArrowOn.enabled = false;
		}

		if(((playerControls.GetValue(PlayerControls.ActionMapEntry.GUIDPadY, PlayerControls.ActionType.Pressed) < -0f) || 
		   playerControls.GetValue(PlayerControls.ActionMapEntry.GUILeftStickY, PlayerControls.ActionType.Held) < -0.5f) &&
		   !m_downArrowDisabled )
		{
			m_downArrowOn.enabled = true;
			m_downArrowOnTimeStep = Time.realtimeSinceStartup;
		}
		else if( Time.realtimeSinceStartup - m_downArrowOnTimeStep > 0.2f )
		{
			m_downArrowOn.enabled = false;
		}
	}

	/// <summary>
	/// The target is recomputed only when the menu selection has changed, moving the three-wide
	/// window just far enough to include it. Panel x then moves toward the target: at once when
	/// immediate, otherwise by PanelMoveRate * deltaTime.
	/// </summary>
	private void UpdateCharacterSelectPanelScrolling( bool immediate )
	{
		if  ( m_characterSelectMovingPanel != null )
		{
			int selectedIndex = m_characterSelectMenu.selectedIndex;
			if ( selectedIndex != m_previousSelectedCharacterIndex )
			{
				// Lowest panel x, reached when the window shows the last three options. With 6
				// options it is 708 - 350 * 3 = -342.
				float offsetForRightSideIndex = CharacterSelectPanelInitialXPos - OffsetPerCharacter * ( m_characterSelectMenu.menuOptions.Length - NumVisibleCharacters);

				if ( selectedIndex > m_previousSelectedCharacterIndex )
				{
					// Moving right past the window makes the selection the rightmost visible
					// option. From window 0 to 2, selecting 3 gives x = 708 - 350 = 358 and window
					// 1 to 3; targets below the limit clamp to it.
					if ( selectedIndex > m_currentOffsetRightVisibleCharacterIndex )
					{
						float charOffset = CharacterSelectPanelInitialXPos - OffsetPerCharacter * ( selectedIndex - 2 );
						if ( charOffset > offsetForRightSideIndex )
						{
							m_characterSelectPanelTargetX = charOffset;
							m_currentOffsetRightVisibleCharacterIndex = selectedIndex;
						}
						else
						{
							m_characterSelectPanelTargetX = offsetForRightSideIndex;
							m_currentOffsetRightVisibleCharacterIndex = m_characterSelectMenu.menuOptions.Length - 1;
						}
						// Keeps the window exactly three wide.
						m_currentOffsetLeftVisibleCharacterIndex = m_currentOffsetRightVisibleCharacterIndex - 2;
					}
				}
				else if ( selectedIndex < m_currentOffsetLeftVisibleCharacterIndex )
				{
					// Moving left past the window makes the selection the leftmost visible option,
					// and Min keeps the right edge inside the list. From window 1 to 3, selecting
					// 0 gives right index 2 and x = 708.
					int offsetRightIndex = Mathf.Min(selectedIndex + 2, m_characterSelectMenu.menuOptions.Length - 1);
					float charOffset = CharacterSelectPanelInitialXPos - OffsetPerCharacter * ( offsetRightIndex - 2 );
					if ( charOffset > offsetForRightSideIndex )
					{
						m_characterSelectPanelTargetX = charOffset;
						m_currentOffsetRightVisibleCharacterIndex = offsetRightIndex;
					}
					else
					{
						m_characterSelectPanelTargetX = offsetForRightSideIndex;
						m_currentOffsetRightVisibleCharacterIndex = m_characterSelectMenu.menuOptions.Length - 1;
					}
					m_currentOffsetLeftVisibleCharacterIndex = m_currentOffsetRightVisibleCharacterIndex - 2;
				}
				// Recorded even when the window did not move, so the next change is compared
				// against this selection.
				m_previousSelectedCharacterIndex = selectedIndex;
			}

			float anchoredPositionX = m_characterSelectMovingPanel.anchoredPosition.x;
			if ( anchoredPositionX != m_characterSelectPanelTargetX )
			{
				if ( immediate )
				{
					m_characterSelectMovingPanel.anchoredPosition = new Vector2(m_characterSelectPanelTargetX, m_characterSelectMovingPanel.anchoredPosition.y);
				}
				else if ( anchoredPositionX > m_characterSelectPanelTargetX )
				{
					// Max and Min clamp the step so the panel stops exactly on the target instead
					// of overshooting.
					float moveLeftX = Mathf.Max(anchoredPositionX - PanelMoveRate * Time.deltaTime, m_characterSelectPanelTargetX);
					m_characterSelectMovingPanel.anchoredPosition = new Vector2(moveLeftX, m_characterSelectMovingPanel.anchoredPosition.y);
				}
				else if ( anchoredPositionX < m_characterSelectPanelTargetX )
				{
					float moveRightX = Mathf.Min(anchoredPositionX + PanelMoveRate * Time.deltaTime, m_characterSelectPanelTargetX);
					m_characterSelectMovingPanel.anchoredPosition = new Vector2(moveRightX, m_characterSelectMovingPanel.anchoredPosition.y);
				}
			}
		}
	}
}
