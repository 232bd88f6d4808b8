/*
 * Switches every target object on and off in a repeating cycle, on for m_onFor seconds and off for
 * m_offFor, starting from m_initialStateOn.
 */
using UnityEngine;

public class OnOffTimer : GenericDeterministicUpdateObject
{
	[Tests.SceneValidation.TestNullGameObjectReferences]
	public GameObject[]	m_targets;
	
	public float		m_onFor = 1.0f;
	public float		m_offFor = 2.0f;
	
	public bool			m_initialStateOn;
	public float		m_delayBeforeCycling;
	
	float				m_timer;
	bool				m_currentState;
	
	//-----------------------------------------------------------------------------------------------
	public override bool 	DoFixedUpdate { get { return false; } }
	public override bool	DoLateUpdate { get { return false; } }
	public override bool	DoUpdate { get { return true; } }
	
	//-----------------------------------------------------------------------------------------------
	protected override void Start()
	{
		base.Start();
		// Inverted so the ToggleState call flips it back to the initial state and applies it to
		// the targets.
		m_currentState = !m_initialStateOn;
		ToggleState();
		
		// Overwrites the duration ToggleState just added, so the first switch comes after the
		// delay; a delay of 0 toggles on the first update.
		m_timer = m_delayBeforeCycling;
	}
	
	//-----------------------------------------------------------------------------------------------
	public override void DUOUpdate()
	{
		base.DUOUpdate();
		m_timer -= Time.deltaTime;
		if (m_timer <= 0.0f)
		{
			ToggleState();
		}
	}
	
	//-----------------------------------------------------------------------------------------------
	void ToggleState()
	{
		m_currentState = !m_currentState;
		
		if (LevelData.levelLoadState != LevelData.LevelLoadState.Unloading)
		{
		    foreach (GameObject go in m_targets)
		    {
			    go.SetActive(m_currentState);
		    }
		}

		// Added rather than assigned, so any overshoot past zero carries into the next period; for
		// example, a timer at -0.02 with a 2 s off period becomes 1.98.
		m_timer += m_currentState ? m_onFor : m_offFor;
	}
}
