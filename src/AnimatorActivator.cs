/*
 * Turns on every Animator listed in m_Animators once, when Start runs.
 */
using UnityEngine;


public class AnimatorActivator : MonoBehaviour 
{
    public Animator[] m_Animators;

	// Use this for initialization
	private void Start () 
    {
		foreach(Animator toActivate in m_Animators)
        {
            toActivate.enabled = true;
        }
	}
}
