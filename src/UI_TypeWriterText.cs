using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reveals the text of the Text beside it one character at a time. Counts unscaled time, so it
/// also types while the game is paused (the pause menu uses it).
/// </summary>
public class UI_TypeWriterText : MonoBehaviour
{
	public float m_charactersPerSecond = 30.0f;

	Text m_textItem;
	string m_targetText = "";
	float m_revealedCount = 0.0f;

	/// <summary>
	/// Starts again from an empty text and types in the given one.
	/// </summary>
	public void StartTypeWriterText(string text)
	{
		m_targetText = text ?? "";
		m_revealedCount = 0.0f;
		ShowRevealedText();
	}

	/// <summary>
	/// Swaps the text being typed (e.g. after a language change) and keeps the characters revealed
	/// so far; a text that had finished typing shows the new one whole.
	/// </summary>
	public void ChangeTargetText(string text)
	{
		bool finished = m_revealedCount >= m_targetText.Length;
		m_targetText = text ?? "";
		m_revealedCount = finished ? m_targetText.Length : Mathf.Min(m_revealedCount, m_targetText.Length);
		ShowRevealedText();
	}

	void Update()
	{
		if (m_revealedCount < m_targetText.Length)
		{
			m_revealedCount = Mathf.Min(m_revealedCount + m_charactersPerSecond * Time.unscaledDeltaTime, m_targetText.Length);
			ShowRevealedText();
		}
	}

	void ShowRevealedText()
	{
		// Fetched here rather than in Awake: UI_LocalisedText may call ChangeTargetText from its
		// OnEnable before this component's Awake has run.
		if (m_textItem == null)
		{
			m_textItem = GetComponent<Text>();
			if (m_textItem == null)
			{
				Debug.LogError("UI_TypeWriterText isn't on a GameObject with a Text Component", this);
				return;
			}
		}
		m_textItem.text = m_targetText.Substring(0, (int)m_revealedCount);
	}
}
