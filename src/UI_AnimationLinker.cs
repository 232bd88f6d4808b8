/*
 * Enables every Animator in m_activateAnimation when ActivateEndAnimation is called; a null array
 * does nothing.
 */
using UnityEngine;

public class UI_AnimationLinker : MonoBehaviour
{
	public void ActivateEndAnimation()
	{
		if (m_activateAnimation != null)
		{
			foreach (Animator animator in m_activateAnimation)
			{
				animator.enabled = true;
			}
		}
	}

	public Animator[] m_activateAnimation;
}
