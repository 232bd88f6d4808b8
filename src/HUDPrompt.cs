using System.Collections.Generic;
using UnityEngine;


public class HUDPrompt : MonoBehaviour
{
	public ButtonPromptDisplay m_trianglePromptDisplay = null;
	public ButtonPromptDisplay m_circlePromptDisplay = null;
	public ButtonPromptDisplay m_crossPromptDisplay = null;
	public ButtonPromptDisplay m_squarePromptDisplay = null;
	public ButtonPromptDisplay m_r1PromptDisplay = null;
	public ButtonPromptDisplay m_l3PromptDisplay = null;

	public enum PromptType
	{
		// These should be in priority order, where PickPocket has the highest priority and is displayed over all others, and Item has the lowest priority.
		PickPocket,	// Includes daggering
		Melee,
		Key,
		Environment, // Includes daggering.
		Item, 
		/// <summary>
		/// Used both as the array size for the waiting lists and as the "unset" type.
		/// </summary>
		NumPromptTypes
	}
	public class PromptParams
	{
		public PromptType               m_promptType = PromptType.NumPromptTypes;
		public HUDPromptDetails.ButtonPromptDetails[]     m_buttonPromptDetails = null;
		public PromptHandle				m_promptHandle = null;
		public float[]					m_fillProgress = null;
		public ButtonPromptDisplay[]	m_buttonAssigned = null;

		public PromptParams(PromptType promptType, HUDPromptDetails.ButtonPromptDetails[] buttonPromptDetails)
		{
			m_promptType = promptType;
			m_buttonPromptDetails = buttonPromptDetails;
			m_promptHandle = null;
			m_fillProgress = new float[buttonPromptDetails.Length];
			m_buttonAssigned = new ButtonPromptDisplay[buttonPromptDetails.Length];
		}
	}

	/// <summary>
	/// One waiting list per prompt type, indexed by the enum value, for prompts that could not get
	/// their buttons.
	/// </summary>
	private List< PromptParams >[]	m_promptLists = new List< PromptParams >[ (int)PromptType.NumPromptTypes ];
	private PromptParams[]			m_currentPrompts = new PromptParams[0];


	public float					m_canvasWidth = 1920.0f;
	public float					m_canvasHeight = 1080.0f;
	public float					m_promptYOffset = -40.0f;
	public float m_promptXOffSet;
	[HideInInspector] public UserManager.PlayerNumber PlayerNumber = UserManager.PlayerNumber.Invalid;
	
	private UserManager				m_userManager = null;
	private RectTransform			m_transform = null;

	public void Awake()
	{
		m_userManager = UserManager.Instance;

		for ( int i = 0; i < (int)PromptType.NumPromptTypes; ++i )
		{
			m_promptLists[i] = new List< PromptParams >();
		}

		m_trianglePromptDisplay.Hide(true,GetPlayersCurrentActionMapType());
		m_circlePromptDisplay.Hide(true,GetPlayersCurrentActionMapType());
		m_crossPromptDisplay.Hide(true,GetPlayersCurrentActionMapType());
		m_squarePromptDisplay.Hide(true,GetPlayersCurrentActionMapType());
		m_r1PromptDisplay.Hide(true,GetPlayersCurrentActionMapType());
		m_l3PromptDisplay.Hide(true,GetPlayersCurrentActionMapType());

		m_transform = transform as RectTransform;
	}

	public void UpdatePosition( UserManager.Player player )
	{
		Camera camera = player.Camera;

		Vector3 pos = camera.WorldToScreenPoint( player.PlayerGO.transform.position );

		// fix issue where if on same screen as camera hidden behind (inFrontOf < 0). force it to the correct position.
		if ( pos.z < 0.0f )
		{
			// A point behind the camera comes back mirrored; negating it puts the prompt on the
			// correct side.
			pos *= -1.0f;
		}

		// transform w/selected screen resolution
		pos.x = ( pos.x / camera.pixelWidth ) * m_canvasWidth + m_promptXOffSet;
		pos.y = ( pos.y / camera.pixelHeight ) * m_canvasHeight + m_promptYOffset;
		m_transform.anchoredPosition = new Vector2( pos.x, pos.y );
	}

	public void ShowUIPrompt( PromptType promptType, HUDPromptDetails.ButtonPromptDetails[] buttons, ref PromptHandle promptHandle )
	{
		PromptParams promptParams = new PromptParams( promptType, buttons );
		// The handle is returned to the caller even if the prompt only goes into a waiting list.
		promptParams.m_promptHandle = promptHandle = PromptHandle.Acquire();

		if ( m_currentPrompts.Length == 0 )
		{
			PutPromptOnScreen( promptParams );
		}
		// there is at least 1 prompt on screen, see if we can put this one on screen
		else
		{
			if ( PutPromptOnScreenIfPossible( promptParams ) == false )
			{
				// add to waiting list
				m_promptLists[(int)promptParams.m_promptType].Add( promptParams );
			}
		}
	}

	private bool PutPromptOnScreenIfPossible( PromptParams promptParams )
	{
		bool addedToScreen = false;

		int numButtons = promptParams.m_buttonPromptDetails.Length;
		bool spareButtons = true;

		// first check if any of our buttons are in use at all
		// if all buttons are not in use we can put it on straight away
		for ( int i = 0; i < numButtons; ++i )
		{
			ButtonPromptDisplay bpd = GetButtonPromptDisplay(promptParams.m_buttonPromptDetails[i].m_button);
			if(bpd.m_inUse)
			{
				spareButtons = false;
				break;
			}
		}

		// put the prompt on screen if all buttons are not in use
		if ( spareButtons )
		{
			PutPromptOnScreen( promptParams );
			addedToScreen = true;
		}
		else
		// some of the buttons are in use
		{
			// see if there are any buttons clashes on the screen and if we want to overwrite with our new prompts
			addedToScreen = PutPromptOnScreenIfNoButtonClashes( promptParams );
		}

		return addedToScreen;
	}

	private bool PutPromptOnScreenIfNoButtonClashes( PromptParams promptParams )
	{
		bool addedToScreen = true;

		List< PromptParams> promptsToMove = new List< PromptParams>();

		// go through my buttons checking for others using the same buttons
		foreach ( HUDPromptDetails.ButtonPromptDetails bpd in promptParams.m_buttonPromptDetails )
		{
			ButtonPromptDisplay button = GetButtonPromptDisplay( bpd.m_button );
			if(button.m_inUse)
			{
				// check prompts on screen
				foreach ( PromptParams onScreenPromptParams in m_currentPrompts )
				{
					// check buttons on that prompt
					foreach ( HUDPromptDetails.ButtonPromptDetails details in onScreenPromptParams.m_buttonPromptDetails )
					{
						if ( details.m_button == bpd.m_button )
						{
							// The new prompt takes the button only if its type has a higher
							// priority than the prompt using it; an equal type never takes it.
							if ( promptParams.m_promptType < onScreenPromptParams.m_promptType )
							{
								promptsToMove.Add( onScreenPromptParams );
							}
							else
							{
								addedToScreen = false;
								// This break only leaves the inner loop over buttons, so the
								// remaining buttons are still checked.
								break;
							}
						}
					}
				}
			}
		}
			
		if ( addedToScreen )
		{
			// A copy is iterated because RemoveCurrentPrompt changes m_currentPrompts.
			foreach ( PromptParams movePromptParams in new List<PromptParams>(m_currentPrompts) )
			{
				if ( promptsToMove.Contains(movePromptParams) )
				{
					RemoveCurrentPrompt( movePromptParams );
					// Displaced prompts go to the front of their waiting list, so they are the
					// first to come back.
					m_promptLists[(int)movePromptParams.m_promptType].Insert(0, movePromptParams );
				}
			}
			PutPromptOnScreen( promptParams );
		}
		return addedToScreen;
	}

	private void AddCurrentPrompt( PromptParams promptParams )
	{
        Helpers.AddToArray<PromptParams>(ref m_currentPrompts, promptParams );
	}

	private void RemoveCurrentPrompt( PromptParams currentPrompt )
	{
		if ( currentPrompt != null )
		{
			// hide buttons
			foreach(ButtonPromptDisplay btnPrompt in currentPrompt.m_buttonAssigned)
			{
				btnPrompt.Hide(false,GetPlayersCurrentActionMapType());
			}
			// remove from array - we should have checked a prompt was on screen before calling this
			Helpers.RemoveFromArrayQuick<PromptParams>(ref m_currentPrompts, currentPrompt);

			// check no prompts left on screen (and completely disable gameobjects)
			if ( m_currentPrompts.Length == 0 )
			{
				HideAllNotInUsePrompts(true);
			}
		}
	}

	public void UpdatePromptHoldProgress( ref PromptHandle promptHandle, int buttonIdx, float progress )
	{
		if ( PromptHandle.IsValid(promptHandle) )
		{
			bool updatedHoldTimer = false;
			foreach ( PromptParams currentParams in m_currentPrompts )
			{
				if ( currentParams != null )
				{
					if ( promptHandle == currentParams.m_promptHandle )
					{
						// buttonIdx must be within the prompt's button count, or this throws.
						currentParams.m_buttonAssigned[buttonIdx].SetHoldProgress(progress);
						updatedHoldTimer = true;
						break;
					}
				}
			}

			if ( updatedHoldTimer == false )
			{
				bool updatedProgressTimer = false;

				for ( int i = 0; i < (int) PromptType.NumPromptTypes && !updatedProgressTimer; ++i )
				{
					List< PromptParams > promptList = m_promptLists[i];
					if ( promptList != null )
					{
						foreach ( PromptParams currentParams in promptList )
						{
							if ( promptHandle == currentParams.m_promptHandle )
							{
								// Waiting prompts store the progress so PutPromptOnScreen can
								// restore it when they appear.
								currentParams.m_fillProgress[buttonIdx] = progress;
								updatedProgressTimer = true;
								break;
							}	
						}
					}
				}
			}
		}
	}

	private void PutPromptOnScreen( PromptParams promptParams )
	{
		int numButtons = promptParams.m_buttonPromptDetails.Length;
		int numButtonsAssigned = 0;

		for ( int i = 0; i < numButtons; ++i )
		{
			ButtonPromptDisplay promptDisplay = GetButtonPromptDisplay( promptParams.m_buttonPromptDetails[i].m_button );
			if(promptDisplay != null)
			{
				if ( !promptDisplay.m_inUse )
				{
					// Details and fill are indexed by the assigned count, not i, keeping them
					// aligned with m_buttonAssigned.
					promptDisplay.Show( promptParams.m_buttonPromptDetails[numButtonsAssigned], GetPlayersCurrentActionMapType() );
					promptDisplay.SetHoldProgress( promptParams.m_fillProgress[numButtonsAssigned] );
					promptParams.m_buttonAssigned[numButtonsAssigned] = promptDisplay;

					// early exit - we've setup all buttons required for this prompt
					if ( ++numButtonsAssigned == numButtons )
					{
						break;
					}
				}
			}
			else
			{
				Debug.LogError("Unable to put prompt on screen, couldn't find ButtonPromptDisplay for button: " + promptParams.m_buttonPromptDetails[i].m_button);
			}
		}

		// at this point something went wrong because this function is only called if we have the space on the screen
		if ( numButtonsAssigned < numButtons )
		{
			Debug.LogError( "Unable to display prompt. Requires " + numButtons + " buttons, we only have display space for " + numButtonsAssigned, this );
			// hide buttons (move out if loop to flickering)
			for ( int i = 0; i < numButtons; ++i )
			{
				if ( promptParams.m_buttonAssigned[i] != null )
				{
					promptParams.m_buttonAssigned[i].Hide( false, GetPlayersCurrentActionMapType() );
				}
			}

			return;
		}
		
		// we've put all buttons on screen, hide all other buttons
		HideAllNotInUsePrompts( false );

		AddCurrentPrompt( promptParams );
	}

	public void HideUIPrompt( ref PromptHandle promptHandle )
	{
		if ( PromptHandle.IsValid(promptHandle) )
		{
			bool foundPrompt = false;
			foreach ( PromptParams currentPrompt in m_currentPrompts )
			{
				if ( currentPrompt != null )
				{
					if ( promptHandle == currentPrompt.m_promptHandle )
					{
						RemoveCurrentPrompt(currentPrompt);
						foundPrompt = true;
						break;
					}
				}
			}

			if ( foundPrompt )
			{

				// Only the first waiting prompt that fits is promoted, checked from the
				// highest-priority type down.
				for ( int i = 0; i < (int) PromptType.NumPromptTypes; ++i )
				{
					List< PromptParams > promptList = m_promptLists[i];
					
					// prompts waiting for screen space?
					if ( promptList != null && promptList.Count > 0 )
					{
						// get from top of array, this should be the most important so will be first to get on screen
						PromptParams promptParams = promptList[0];

						bool addedToScreen = PutPromptOnScreenIfPossible( promptParams );
						if ( addedToScreen )
						{
							// remove from waiting list
							promptList.Remove( promptParams );
							break;
						}
					}
				}
			}
			else
			// we couldn't find the prompt on screen so instead it must be waiting to get on the screen
			{
				// look to see if it's waiting
				bool foundVisiblePrompt = false;
				for ( int i = 0; i < (int) PromptType.NumPromptTypes && !foundVisiblePrompt; ++i ) // early exit once found
				{
					List< PromptParams > promptList = m_promptLists[i];
					for ( int j = 0; j < promptList.Count && !foundVisiblePrompt; ++j ) // early exit if found
					{
						PromptParams promptParams = promptList[j];
						if ( promptParams.m_promptHandle == promptHandle )
						{					
							promptList.Remove( promptParams );
							foundVisiblePrompt = true;
						}
					}
				}
			}


			// The handle is invalidated whether or not the prompt was found.
			promptHandle.Invalidate();
		}
	}

	public bool PromptIsOnScreen( PromptHandle promptHandle )
	{
		foreach ( PromptParams currentParams in m_currentPrompts )
		{
			if ( currentParams != null )
			{
				if ( promptHandle == currentParams.m_promptHandle )
				{
					return true;
				}
			}
		}

		return false;
	}

	private ButtonPromptDisplay GetButtonPromptDisplay(HUDPromptDetails.ButtonPromptDetails.Button button)
	{
		switch(button)
		{
		case HUDPromptDetails.ButtonPromptDetails.Button.Triangle:
			return m_trianglePromptDisplay;
		case HUDPromptDetails.ButtonPromptDetails.Button.Circle:
			return m_circlePromptDisplay;
		case HUDPromptDetails.ButtonPromptDetails.Button.Cross:
			return m_crossPromptDisplay;
		case HUDPromptDetails.ButtonPromptDetails.Button.Square:
			return m_squarePromptDisplay;
		case HUDPromptDetails.ButtonPromptDetails.Button.R1:
			return m_r1PromptDisplay;
		case HUDPromptDetails.ButtonPromptDetails.Button.L3:
			return m_l3PromptDisplay;
		}
		return null;
	}

	private void HideAllNotInUsePrompts( bool completelyDisable )
	{
		m_trianglePromptDisplay.HideIfNotInUse(completelyDisable,GetPlayersCurrentActionMapType());
		m_circlePromptDisplay.HideIfNotInUse(completelyDisable,GetPlayersCurrentActionMapType());
		m_crossPromptDisplay.HideIfNotInUse(completelyDisable,GetPlayersCurrentActionMapType());
		m_squarePromptDisplay.HideIfNotInUse(completelyDisable,GetPlayersCurrentActionMapType());
		m_r1PromptDisplay.HideIfNotInUse(completelyDisable,GetPlayersCurrentActionMapType());
		m_l3PromptDisplay.HideIfNotInUse(completelyDisable,GetPlayersCurrentActionMapType());
	}

	private PlayerControls.ActionMapType GetPlayersCurrentActionMapType()
	{
		UserManager.Player player = m_userManager.GetPlayer(PlayerNumber, true);
		if ( player != null && player.PlayerControls != null )
		{
			return player.PlayerControls.actionMapType;
		}
		else
		{
			// Without a player or controls, the default action map is used.
			return PlayerControls.ActionMapType.Default_PC_DS4;
		}
	}
}
