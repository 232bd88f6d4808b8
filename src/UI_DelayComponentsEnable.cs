/*
 * Keeps the listed components disabled when this object becomes enabled and turns them on a few
 * frames later; Awake and OnDisable switch them all off, and OnEnable restarts the count that
 * Update uses.
 */
using UnityEngine;

public class UI_DelayComponentsEnable : MonoBehaviour
{
    public MonoBehaviour[] m_delayComponents;
	private int m_enableFrameWait = 1;
	
	private bool m_doEnable;
	private int m_currentFramesWaitedFor;
	
	void Awake()
	{
		foreach ( MonoBehaviour component in m_delayComponents )
		{
			component.enabled = false;
		}
	} 
	
    private void OnEnable()
    {
        m_doEnable = true;
		m_currentFramesWaitedFor = 0;
    }
	private void OnDisable()
	{
		m_doEnable = false;
		
		foreach ( MonoBehaviour component in m_delayComponents )
		{
			component.enabled = false;
		}
	}
	
	private void Update()
	{
		if ( !m_doEnable )
		{
			return;
		}
	
		// The post-increment compares the old count: with a wait of 1, counts 0 and 1 fail, so the
		// components are enabled on the third Update after OnEnable and again on every Update
		// after that.
		if ( m_currentFramesWaitedFor++ > m_enableFrameWait )
		{
			foreach ( MonoBehaviour component in m_delayComponents )
			{
				component.enabled = true;
			}
		}
	}
}
