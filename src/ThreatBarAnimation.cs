/*
 * Animates a threat bar from an old to a new threat value. StartBarAnimation stores both values
 * and a duration, and each Update interpolates between them. It then picks the sprites for the
 * threat level that the current value falls in and fills the meter by how far the value sits
 * within that level's bounds. A value at or above the level's top shows the full sprite and hides
 * the meter.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[Serializable]
public class ThreatBarAssets
{
	public Sprite m_backgroundImage;
	public Sprite m_meterImage;
	public Sprite m_fullImage;
}

public class UI_ThreatBarAnimation : MonoBehaviour
{
	/// <summary>
	/// One asset set per AIDirector.ThreatLevel value, indexed by the level's integer value in
	/// Update.
	/// </summary>
	public ThreatBarAssets[] m_threatBarAssets = new ThreatBarAssets[Enum.GetValues(typeof(AIDirector.ThreatLevel)).Length];

	public Image m_backgroundimage;

	public Image m_meterImage;

	public Text m_threatLevelText;

	private float m_curLerpTime;
	private float m_maxLerpTime;

	private int m_oldValue;
	private int m_newValue;

	void Update()
	{
		// Clamped so the bar stops at the new value once the duration has passed. For example, a
		// duration of 2 and an elapsed time of 0.5 give 0.25, so a move from 10 to 30 shows 15.
		float perc = Mathf.Min(m_curLerpTime/m_maxLerpTime, 1.0f);

		int value = (int)Mathf.Lerp(m_oldValue, m_newValue, perc);

		AIDirector.ThreatLevel newThreatLevel = AIDirector.GetThreatLevel(value);
		int lowerBound = AIDirector.GetThreatLevelLowerBound(newThreatLevel);
		int upperBound = AIDirector.GetThreatLevelUpperBound(newThreatLevel);
		ThreatBarAssets curThreatBarAssets = m_threatBarAssets[(int)newThreatLevel];

		m_backgroundimage.sprite = curThreatBarAssets.m_backgroundImage;
		m_meterImage.sprite = curThreatBarAssets.m_meterImage;

		// The displayed level number counts from 1, so level 0 reads "1".
		m_threatLevelText.text = string.Format("{0}", (int)newThreatLevel + 1);

		if (value > upperBound)
		{
			m_meterImage.gameObject.SetActive(false);
			m_backgroundimage.sprite = curThreatBarAssets.m_fullImage;
		}
		else
		{
			int threatLevelValue = (value - lowerBound);
			int threatLevelTotal = (upperBound - lowerBound);

			float ratio = (float)threatLevelValue/(float)(threatLevelTotal);

			// A value exactly on the upper bound gives a ratio of 1 and is drawn as full, the same
			// as an overflowing value.
			if (ratio == 1.0f)
			{
				m_meterImage.gameObject.SetActive(false);
				 m_backgroundimage.sprite = curThreatBarAssets.m_fullImage;
			}
			else
			{
				m_meterImage.gameObject.SetActive(true);
				m_meterImage.fillAmount = ratio;
			}
		}

		// Advanced after drawing, so the first frame after StartBarAnimation shows the old value.
		// Unscaled time keeps the animation moving when the time scale is changed.
		m_curLerpTime += Time.unscaledDeltaTime;
	}

	public void StartBarAnimation(float lerpTime, int oldThreat, int newThreat)
	{
		m_maxLerpTime = lerpTime;

		m_curLerpTime = 0;

		m_oldValue = oldThreat;
		m_newValue = newThreat;
	}
}
