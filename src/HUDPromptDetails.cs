/*
 * Holds a serialized list of button prompts for player actions, one entry for each action and
 * action type. Awake turns the inspector's action and localisation strings into their enum values
 * and marks entries whose action is bound to R1 or L1. GetButtonPromptDetails then finds an entry
 * by action and action type, so lookups are only valid after Awake has run.
 */
using System;
using UnityEngine;


public class HUDPromptDetails : MonoBehaviour
{
	[Serializable]
	public class ButtonPromptDetails
	{
		public enum Button
		{
			Triangle,
			Circle,
			Cross,
			Square,
			R1,
			L3,
		}

		/// <summary>
		/// Hidden from the inspector because Awake fills it from m_actionString.
		/// </summary>
		[HideInInspector]
		public PlayerControls.ActionMapEntry	m_action = 0;
		public string							m_actionString;
		public PlayerControls.ActionType		m_actionType = 0;

		[HideInInspector]
		public LocalisationID					m_promptText = 0;
		public string							m_promptTextLocalisationID;

		public ButtonPromptDetails.Button		m_button = 0;
		[HideInInspector] public bool m_isShoulderButton; // Needed for layer button prompt International button swap feature

		public ButtonPromptDetails()
		{
		}

		/// <summary>
		/// Copies the parsed enum fields as well as the strings, so a copy made after Awake is
		/// usable without parsing again.
		/// </summary>
		public ButtonPromptDetails(ButtonPromptDetails other)
		{
			m_actionString = other.m_actionString;
			m_actionType = other.m_actionType;
			m_promptTextLocalisationID = other.m_promptTextLocalisationID;
			m_button = other.m_button;
			m_isShoulderButton = other.m_isShoulderButton;
			m_action = other.m_action;
			m_promptText = other.m_promptText;
		}
	};


	public ButtonPromptDetails[] m_buttonPromptDetails = new ButtonPromptDetails[0];


	public void Awake()
	{
		foreach ( ButtonPromptDetails details in m_buttonPromptDetails )
		{
			try
			{
				// Enum.Parse matches names case-sensitively. If the string matches no name, the
				// error is logged, m_action keeps its previous value (0 by default), and the loop
				// goes on to the next entry.
				details.m_action = ( PlayerControls.ActionMapEntry )Enum.Parse(typeof(PlayerControls.ActionMapEntry), details.m_actionString);
			}
			catch(ArgumentException)
			{
				Debug.LogError("ButtonPromptDetails has an Action String that doesn't match any enum value.", this);
			}

			try
			{
				details.m_promptText = ( LocalisationID )Enum.Parse(typeof(LocalisationID), details.m_promptTextLocalisationID);
			}
			catch(ArgumentException)
			{
				Debug.LogError("ButtonPromptDetails has a Localisation ID string that doesn't match any enum value.", this);
			}

			// Check if the action maps to a shoulder button
			Enum actionMapEntry = PlayerControls.ActionMapEntryCache.Get((int)details.m_action);
			// The entry is a shoulder button when the action's attribute names its button exactly
			// "R1" or "L1". Note that this reads the action's binding, not m_button.
			details.m_isShoulderButton = EnumHelpers.GetAttribute<PlayerControls.ActionMapEntryAttribute>(ref actionMapEntry).ButtonName.CompareTo("R1") == 0 ||
										 EnumHelpers.GetAttribute<PlayerControls.ActionMapEntryAttribute>(ref actionMapEntry).ButtonName.CompareTo("L1") == 0;
		}
	}

	public ButtonPromptDetails GetButtonPromptDetails( PlayerControls.ActionMapEntry action, PlayerControls.ActionType actionType )
	{
		foreach ( ButtonPromptDetails details in m_buttonPromptDetails )
		{
			// The first matching entry wins. When none matches, the method logs the error and
			// returns null, which callers must handle.
			if ( details.m_action == action && details.m_actionType == actionType )
			{
				return details;
			}
		}

		Debug.LogError( "Couldn't find button prompt details for action: " + action + " and actionType: " + actionType + " won't be able to display prompt." );
		return null;
	}
}
