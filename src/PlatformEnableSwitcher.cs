/*
 * In Awake, the fallback and PS4 behaviours are disabled and the Steam ones are enabled. Because
 * Steam is applied last, it wins for any behaviour listed in more than one array.
 */
using UnityEngine;

/// <summary>
/// Sets the enabled state of Behaviours depending on the platform currently in use.
/// </summary>
public class PlatformEnableSwitcher : MonoBehaviour
{
	public MonoBehaviour[] m_enableFallback;
	public MonoBehaviour[] m_enableOnPS4;
	public MonoBehaviour[] m_enableOnSteam;
	
	///////////////////////////////////////////////////////////////////////
	
	void Awake()
	{
		SetBehavioursEnabled( m_enableFallback, false );
		SetBehavioursEnabled( m_enableOnPS4, false );
		
		SetBehavioursEnabled( m_enableOnSteam, true );
	}
	
	///////////////////////////////////////////////////////////////////////
	
	void SetBehavioursEnabled( MonoBehaviour[] behaviours, bool enabled )
	{
		// An unassigned (null) array counts as empty, so it is skipped.
		int count = behaviours != null ? behaviours.Length : 0;
		
		for( int i = 0; i < count; ++i )
		{
			behaviours[ i ].enabled = enabled;
		}
	}
	
	///////////////////////////////////////////////////////////////////////
}
