/*
 * Fills the Text on this object with the string for a localisation ID given by name, and refills
 * it whenever the language changes. Awake parses the name into the LocalisationID enum once,
 * falling back to EMPTY_STRING with an error on a typo. OnEnable sets the text if localisations
 * are loaded and subscribes to language changes; OnDisable unsubscribes, so only enabled
 * components react.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class UI_LocalisedText : MonoBehaviour
{
	public string LocalisationID;

	public int SpacePadding;
	
	public bool m_convertToTitleCase = false;

	LocalisationID m_localisationID;
	Text m_textItem;

	UI_TypeWriterText m_typeWriterText;

	void Awake()
	{
		try
		{
			m_localisationID = (LocalisationID)System.Enum.Parse(typeof(LocalisationID), LocalisationID);
		}
		catch ( System.ArgumentException )
		{
			Debug.LogErrorFormat(this, "LocalisedText on component '{0}' has a string '{1}' that doesn't match any enum value. You have a typo, or need to re-export localisations." , this.GetComponentPath('|', false), LocalisationID);
			m_localisationID = global::LocalisationID.EMPTY_STRING;
		}
		m_textItem = gameObject.GetComponent<Text>();
		
		if (m_textItem == null)
		{
			Debug.LogError("LocalisedText isn't on a GameObject with a Text Component", this);
			return;
		}
		
		m_typeWriterText = gameObject.GetComponent<UI_TypeWriterText>();
	}
	
	void OnEnable()
	{
		if (LocalisationSystem.LocalisationsLoaded)
		{
			SetLocalisedText();
		}
		
		LocalisationSystem.AddLanguageChangedCallback( SetLocalisedText );
	}
	
	void OnDisable()
	{
		LocalisationSystem.RemoveLanguageChangedCallback( SetLocalisedText );
	}

	void SetLocalisedText()
	{
		LocalisationSystem.SetUIText( m_textItem, m_localisationID, SpacePadding, m_convertToTitleCase );
		
		if ( m_typeWriterText != null)
		{
			// Keeps a typewriter effect on the same object targeting the newly set text.
			m_typeWriterText.ChangeTargetText( m_textItem.text );
		}
	}
}
