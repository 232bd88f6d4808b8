using UnityEngine;
using UnityEngine.UI;

/*!
 * \brief  This class will control the different parts of the score icons
 */
public class UI_ScoreIcons : MonoBehaviour
{
	public Image m_onImage;
	public Animator m_onAnimator;
	public Image m_offImage;
	public Animator m_offAnimator;

	public UI_DigitTextLerp m_text;
	public Animator m_textAnimator;
	public Animator m_onTitleAnimator;
	public Animator m_offTitleAnimator;

	/*!
	 * \brief	This method will diasble all of the animators
	 */
	public void DisableAllAnimators()
	{
		if (m_onAnimator != null)
		{
			DisableAnimator(m_onAnimator);
		}

		if (m_offAnimator != null)
		{
			DisableAnimator(m_offAnimator);
		}

		if (m_textAnimator != null)
		{
			DisableAnimator(m_textAnimator);
		}

		if (m_onTitleAnimator != null)
		{
			DisableAnimator(m_onTitleAnimator);
		}

		if (m_offTitleAnimator != null)
		{
			DisableAnimator(m_offTitleAnimator);
		}
	}

	/*!
	 * \brief		This method will disable the animator, or skip it to the end if it is running
	 * \param[in]	anim	The animator to disbale
	 */
	private void DisableAnimator(Animator anim)
	{
		// An animator that is already off or sits in an inactive hierarchy cannot run a
		// transition, so it is just turned off.
		if (anim.enabled == false || anim.gameObject.activeInHierarchy == false)
		{
			anim.enabled = false;
		}
		else if (anim.enabled == true && anim.gameObject.activeInHierarchy == true)
		{
			// If we are enabled then tell it to go the end of the current transition
			anim.SetBool("SkipToEnd", true);
		}
	}
}
