/*
 * Registers each enabled component in a static GameObject-to-component map so GetForGameObject can
 * look it up, allowing at most one registration per GameObject. A static count of enabled
 * instances clears the shared debugDraw flag when the last one is disabled. Debug-draw cleanup
 * re-enables a hidden renderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundDeadeningObject : MonoBehaviour
{
	public float m_soundMultiplication = 0.0f;

	public bool m_deaden = true;
	
	private static int m_numInstances = 0;
	
	private Collider m_debugDrawCollider = null;
	private Renderer m_debugDrawRenderer = null;
	
	public static bool debugDraw { get; set; }

	private static Dictionary<GameObject, SoundDeadeningObject> m_allGO = new Dictionary<GameObject, SoundDeadeningObject>();
	/// <summary>
	/// Returns null for any GameObject whose component is disabled or was never enabled.
	/// </summary>
	public static SoundDeadeningObject GetForGameObject(GameObject go)
	{
		SoundDeadeningObject ret = null;
		if (m_allGO.TryGetValue(go, out ret))
		{
			return ret;
		}
		
		return null;
	}

	protected virtual void Awake()
	{
		if (m_deaden == false)
		{
			Debug.LogWarning("This sound deadening object is set to not deaden. This is pointless now we don't have automatic deadening. Please remove this script. [click me]", this);
		}
	}

	protected virtual void OnEnable()
	{
		m_numInstances++;

		// A second component on the same GameObject logs an error and is not added. The first one
		// stays registered.
		if (m_allGO.ContainsKey(gameObject))
		{
			Debug.LogError("Looks like there are more than one SoundDeadeningObject on this object, this is not allowed [click me]", this);
		}
		else
		{
			m_allGO.Add(gameObject, this);
		}
	}
	
	protected virtual void OnDisable()
	{
		m_allGO.Remove(gameObject);

		// The count rises on every enable, including for unregistered duplicates, and falls on
		// every disable.
		if(--m_numInstances == 0)
		{
			debugDraw = false;
		}
		
		CleanUpDebugDrawing();
	}
	
	void OnDrawGizmos()
	{
		CleanUpDebugDrawing();
	}

	/// <summary>
	/// Acts only when a debug collider is recorded: it re-enables the stored renderer and clears
	/// both references.
	/// </summary>
	void CleanUpDebugDrawing()
	{
		if (m_debugDrawCollider != null)
		{
			m_debugDrawCollider = null;
			if (m_debugDrawRenderer != null)
			{
				m_debugDrawRenderer.enabled = true;
				m_debugDrawRenderer = null;
			}
		}
	}
}
