/*
 * Shows a pooled floating price label. Awake caches the child Text and Animation and its own
 * RectTransform. StartAnimation moves the label onto the target's position and sets its text and
 * colour by type. Update hands the label back through UI_Decorator.PutPriceAnimation whenever the
 * cached Animation is not playing.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Decorator2DPriceAnimation : MonoBehaviour
{
	public enum PriceAnimationType
	{
		PriceAnimationAdd,
		PriceAnimationSubtract,
		PriceAnimationNoBudget
	}

	private Text m_priceAnimationText;
	private Animation m_priceAnimation;
	private RectTransform m_rectTransform;

	private void Awake()
	{
		m_priceAnimationText = GetComponentInChildren<Text>();
		m_priceAnimation = GetComponentInChildren<Animation>();
		m_rectTransform = GetComponent<RectTransform>();
	}

	private void Update()
	{
		if (m_priceAnimation != null && !m_priceAnimation.isPlaying)
		{
			UI_Decorator.PutPriceAnimation(this);
		}
	}

	public void StartAnimation(PriceAnimationType animationType, RectTransform rectTransform, Text priceText)
	{
		// Without a source text or position there is nothing to show, so the label goes straight
		// back to the pool.
		if (priceText == null || rectTransform == null)
		{
			UI_Decorator.PutPriceAnimation(this);
			return;
		}

		if (m_rectTransform != null)
		{
			m_rectTransform.position = rectTransform.position;
		}

		if (m_priceAnimationText != null)
		{
			// NoBudget ignores the price text and shows a fixed message; the other types copy the
			// source price.
			if (animationType == PriceAnimationType.PriceAnimationNoBudget)
			{
				m_priceAnimationText.text = "Insufficient Funds";
			}
			else
			{
				m_priceAnimationText.text = priceText.text;
			}

			// Add uses a yellow-green colour, while Subtract and NoBudget share red.
			switch (animationType)
			{
				case PriceAnimationType.PriceAnimationAdd:
					m_priceAnimationText.color = new Color(0.7f, 1.0f, 0.0f);
					break;
				case PriceAnimationType.PriceAnimationSubtract:
				case PriceAnimationType.PriceAnimationNoBudget:
					m_priceAnimationText.color = Color.red;
					break;
			}
		}
	}
}
