/*
 * Draws one labelled stat as bars on a 0–10 scale: the fill is value / 10, so a value of 7 fills
 * 0.7. Clear hides the label and the empty bar and zeroes both fills. Each SetStatValue clears
 * first, then shows the label and the bars.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ItemStatDisplay : MonoBehaviour
{
	private const float m_maxStatValue = 10f;
	public Text m_statText;
	public Image m_unfilledValueBar;
	public Image m_statValueBar;
	public Image m_increasedValueBar;

	public void SetStatValue(LocalisationID label, int value)
	{
		Clear();
		SetStatText(label);

		m_unfilledValueBar.enabled = true;
		SetBarFill(m_statValueBar, value);
		// The single-value overload always empties the increase bar.
		SetBarFill(m_increasedValueBar, 0);
	}

	public void SetStatValue(LocalisationID label, int value, int increasedValue)
	{
		Clear();
		SetStatText(label);

		m_unfilledValueBar.enabled = true;
		SetBarFill(m_statValueBar, value);
		SetBarFill(m_increasedValueBar, increasedValue);
	}

	public void Clear()
	{
		m_statText.enabled = false;
		m_unfilledValueBar.enabled = false;
		m_statValueBar.fillAmount = 0f;
		m_increasedValueBar.fillAmount = 0f;
	}

	void SetStatText(LocalisationID label)
	{
		m_statText.enabled = true;
		LocalisationSystem.SetUIText(m_statText, label);
	}

	void SetBarFill(Image progressBar, int value)
	{
		progressBar.fillAmount = value / m_maxStatValue;
	}

}
