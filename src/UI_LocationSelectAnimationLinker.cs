/*
 * When AnimationCallBack is invoked, instantly cross-fades m_locationAnimator to the animation
 * name at the index set through Index.
 */
using UnityEngine;

public class UI_LocationSelectAnimationLinker : MonoBehaviour
{
	private int m_index;
	public string[] m_locationAnimations;
	public Animator m_locationAnimator;

	public int Index
	{
		set
		{
			m_index = value;
		}
	}
	
	public void AnimationCallBack()
	{
		m_locationAnimator.CrossFade(m_locationAnimations[m_index], 0.0f);
	}
}
