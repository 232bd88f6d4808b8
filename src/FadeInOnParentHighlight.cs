/*
 * Fades this object's Image in while the parent's Animator is in any state but Normal, and makes
 * it fully transparent again once the parent returns to Normal.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeInOnParentHighlight : MonoBehaviour
{
    Animator	m_animator;
	Image		m_image;
	
	public void Awake()
	{
        m_animator	= transform.parent  != null	? transform.parent.GetComponent<Animator>() : null;
		m_image		= GetComponent<Image>();
	}
	
	void Update()
	{
		if(m_animator != null && m_image != null)
		{
			Color colour = m_image.color;
			if(m_animator.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.Normal))
			{
				colour.a = 0.0f;
				m_image.color = colour;
			}
			else
			{
				// Alpha rises by 0.1 per frame, so a fade from 0 takes ten frames at any frame
				// rate.
				colour.a = Mathf.Clamp(colour.a + 0.1f, 0.0f, 1.0f);
				m_image.color = colour;
			}
		}
	}
	
	public void Reset()
	{
		if(m_image != null)
		{
			Color colour = m_image.color;
			colour.a = 0.0f;
			m_image.color = colour;
		}
	}
}
