/*
 * Turns off the assigned script in Awake, if one is set.
 */
using UnityEngine;

public class DisableScript	: MonoBehaviour 
{
	public MonoBehaviour m_script;

	void Awake()
	{
		if( m_script != null ) m_script.enabled = false ;
	}
}
