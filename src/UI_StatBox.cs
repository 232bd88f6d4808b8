/*
 * Stays hidden from Awake until SetStat fills its label and value and shows it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StatBox : MonoBehaviour
{
	private void Awake()
	{
		base.gameObject.SetActive(false);
	}

	public void SetStat(string label, string value)
	{
		base.gameObject.SetActive(true);
		m_label.text = label;
		m_value.text = value;
	}

	public Text m_label;
	public Text m_value;
}
