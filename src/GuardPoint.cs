/*
 * Registers a guard point with the AI director while it is enabled and removes it when disabled;
 * Start retries the registration if no director was available during OnEnable.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuardPoint : MonoBehaviour
{
	private AIDirector m_aiDirector = null;

	public int m_numRequestedGuards = 0;
	private HashSet<AI> m_guards = new HashSet<AI>();

	public HashSet<AI> Guards
	{
		get { return m_guards; }
	}

	void OnEnable()
	{
		m_aiDirector = GameLogic.AIDirector.value( true );

		if ((m_aiDirector != null))
		{
			m_aiDirector.AddGuardPoint( this );
		}
	}

	void OnDisable()
	{
		if (m_aiDirector != null)
		{
			m_aiDirector.RemoveGuardPoint( this );
		}
	}

	public void Start()
	{
		if (m_aiDirector == null)
		{
			OnEnable();
		}
	}
}
