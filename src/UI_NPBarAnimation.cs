/*
 * Animates a tiered progress bar from an old XP total to a new one over a set time, updating the
 * fill image and the rank and XP texts as the value crosses tiers. StartBarAnimation sets the
 * range and shows the start value at once. Update lerps on unscaled time and, after the duration,
 * shows the exact target once.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_NPBarAnimation : MonoBehaviour {

	public Image m_fillImage;
	public Text m_fromRankText;
	public Text m_toRankText;
	public Text m_ProgressNPText;

	Text m_additionalCurrentRankText;
	
	float m_curLerpTime = 0;
	float m_maxLerpTime = 0;
	
	int m_oldValue;
	int m_newValue;
	int m_currentValue;

	void Awake()
	{
		// Replaces any Image assigned in the Inspector with the one on this object.
		m_fillImage = GetComponent<Image>();
	}

	// Update is called once per frame
	void Update () 
	{
		if (m_curLerpTime <= m_maxLerpTime)
		{
			float percentageComplete = (m_maxLerpTime == 0) ? 1.0f : m_curLerpTime / m_maxLerpTime;

			int showValue = (int)Mathf.Lerp( m_oldValue, m_newValue, percentageComplete );
			ShowValue(showValue);
			
			m_curLerpTime += Time.unscaledDeltaTime;
		}
		else if (m_currentValue != m_newValue)
		{
			ShowValue(m_newValue);
		}
	}

	void ShowValue(int value)
	{
		PlayerScoreTracking.Tier currentTier = PlayerScoreTracking.GetTierForXP(value);
		int currentTierLower = PlayerScoreTracking.GetTierLowerBound(currentTier);
		// The top tier has no next tier, so its own upper bound is used; every other tier ends
		// where the next one begins.
		int currentTierUpper = currentTier == PlayerScoreTracking.Tier.Tier14 ? PlayerScoreTracking.GetTierUpperBound(currentTier) : PlayerScoreTracking.GetTierLowerBound((PlayerScoreTracking.Tier)((int)currentTier+1));
		
		string	fromRank = ((int)currentTier + 1).ToString();
		
		if ( m_fromRankText != null )
			m_fromRankText.text = fromRank;

		if ( m_additionalCurrentRankText != null )
			m_additionalCurrentRankText.text = fromRank;
		
		if ( m_toRankText != null )
		{
			m_toRankText.enabled = !(currentTier == PlayerScoreTracking.Tier.Tier14);
			m_toRankText.text = ((int)currentTier + 2).ToString();
		}
		
		if (m_ProgressNPText != null)
		{
			if (currentTier == PlayerScoreTracking.Tier.Tier14)
			{
				m_ProgressNPText.text = "XP " + value.ToString();
			}
			else
			{
				m_ProgressNPText.text = "XP " + value.ToString() + "/" + currentTierUpper.ToString();
			}
		}
		
		// Example: with tier bounds 1000 and 2000, a value of 1500 fills 500/1000 = 0.5 of the
		// bar.
		if (value >= currentTierUpper)
		{
			m_fillImage.fillAmount = 1.0f; // This rank has been completed.
		}
		else
		{
			int script_in_tier = value - currentTierLower;
			int scripts_required_for_tier = currentTierUpper - currentTierLower;
			float scripts_percent = (float)script_in_tier / (float)scripts_required_for_tier;
			
			m_fillImage.fillAmount = scripts_percent;
		}
		
		// Recording the shown value lets Update stop redrawing once the target is displayed.
		m_currentValue = value;
	}
	
	public void StartBarAnimation( float lerpTime, int oldNP, int newNP, Text additionalCurrentRankText = null )
	{
		m_maxLerpTime = lerpTime;
		m_curLerpTime = 0;
		m_oldValue = oldNP;
		m_newValue = newNP;

		m_additionalCurrentRankText = additionalCurrentRankText;

		m_currentValue = m_oldValue;
		ShowValue(m_currentValue);
	}
}
