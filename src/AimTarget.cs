/*
 * Marks an object as aimable with a settable aimed-on flag; SubdueTarget also caches its
 * DecisionManagerBase on Awake.
 */
using UnityEngine;


public class AimTarget : MonoBehaviour {	

	bool m_AimedOn = false;
	
	public bool AimedOn
	{
		get {return m_AimedOn;}
		set {m_AimedOn = value;}
	}
}

public class SubdueTarget : AimTarget
{
	DecisionManagerBase m_decisionManager;

	public DecisionManagerBase decisionManager
	{
		get { return m_decisionManager; }
	}

	void Awake () 
	{
		m_decisionManager = GetComponent<DecisionManagerBase>();
	}
}
