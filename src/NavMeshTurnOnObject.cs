/*
 * Temporarily activates every inactive object carrying this component, including those
 * Resources.FindObjectsOfTypeAll finds, and records them. Restore then deactivates exactly those
 * recorded objects, so Activate must run first, since Restore walks the list Activate creates.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavMeshTurnOnObject : MonoBehaviour
{
	private static List<GameObject> m_turnedOn;
	
	//-----------------------------------------------------------------------------------------------
	public static void Activate()
	{
		m_turnedOn = new List<GameObject>();
	
		NavMeshTurnOnObject[] data = Resources.FindObjectsOfTypeAll(typeof(NavMeshTurnOnObject)) as NavMeshTurnOnObject[];
		foreach(NavMeshTurnOnObject d in data)
		{
			GameObject go = d.gameObject;
			if (go != null && go.activeSelf == false)
			{
				go.SetActive(true);
				m_turnedOn.Add(go);
			}
		}
	}
	
	//-----------------------------------------------------------------------------------------------
	public static void Restore()
	{
	   foreach(GameObject go in m_turnedOn)
		{
			go.SetActive(false);
		}
		
		m_turnedOn = null;
	}
}
