using UnityEngine;

/// <summary>
/// Sets the active state on a group of objects depending on the platform currently in use.
/// </summary>
public class PlatformActiveSwitcher : MonoBehaviour
{
	public GameObject[] m_activeFallback;
	public GameObject[] m_activeOnPS4;
	public GameObject[] m_activeOnSteam;

	///////////////////////////////////////////////////////////////////////

	void Awake()
	{
		// The fallback and PS4 groups are turned off first and the Steam group turned on last. An
		// object listed in more than one group therefore ends up active.
		SetObjectsActive( m_activeFallback, false );
		SetObjectsActive( m_activeOnPS4, false );

		SetObjectsActive( m_activeOnSteam, true );
	}

	///////////////////////////////////////////////////////////////////////

	void SetObjectsActive( GameObject[] objects, bool active )
	{
		// A null array is treated as empty. A null entry inside the array would throw on
		// SetActive.
		int count = objects != null ? objects.Length : 0;

		for( int i = 0; i < count; ++i )
		{
			objects[ i ].SetActive( active );
		}
	}

	///////////////////////////////////////////////////////////////////////
}
