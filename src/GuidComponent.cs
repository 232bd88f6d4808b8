/*
 * Gives each component a persistent Guid stored as serialized bytes, rebuilt on Awake and
 * OnValidate. A fresh Guid is generated when the bytes are missing, malformed or empty, but not
 * for objects hidden in the hierarchy unless generation is forced. Static helpers re-initialise
 * all loaded components and search them by Guid string.
 */
using System;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine;

[DisallowMultipleComponent]
[ExecuteInEditMode]
public class GuidComponent : MonoBehaviour
{
	[SerializeField]
	private byte[] m_bytes;

	private Guid m_guid;

	public string GuidString
	{
		get
		{
			return this.m_guid.ToString();
		}
	}

	public void Awake()
	{
		this.InitGuid();
	}

	public void OnValidate()
	{
		this.InitGuid();
	}

	internal void InitGuid()
	{
		try
		{
			// Only a 16-byte array is used; any other length leaves the in-memory Guid as it was.
			if (this.m_bytes != null && this.m_bytes.Length == 16)
			{
				this.m_guid = new Guid(this.m_bytes);
			}
		}
		catch (Exception ex)
		{
			Debug.LogException(ex, this);
		}
		if (this.m_guid == Guid.Empty)
		{
			this.GenerateGuid(false);
		}
	}

	public void GenerateGuid(bool force = false)
	{
		// A hidden object with no stored Guid therefore stays at Guid.Empty until generation is
		// forced.
		if (force || (this.hideFlags & HideFlags.HideInHierarchy) != HideFlags.HideInHierarchy)
		{
			Guid guid = this.m_guid;
			this.m_guid = Guid.NewGuid();
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.Guid, base.gameObject, "GenerateGuid for {0}, hideFlags = {1}, old value = {2}, new value = {3}", new object[]
			{
				this.GetComponentPath('|', false),
				base.hideFlags.ToString(),
				guid.ToString(),
				this.m_guid.ToString()
			});
			// Writing the bytes back lets the new Guid survive serialization.
			this.m_bytes = this.m_guid.ToByteArray();
		}
	}

	internal static void EnsureInactiveGuidComponentsHaveValidGuids()
	{
		GuidComponent[] array = Resources.FindObjectsOfTypeAll<GuidComponent>();
		foreach (GuidComponent guidComponent in array)
		{
			if (guidComponent != null && (guidComponent.hideFlags & HideFlags.HideInHierarchy) != HideFlags.HideInHierarchy)
			{
				guidComponent.InitGuid();
			}
		}
	}

	internal static IEnumerable<GuidComponent> FindGuidComponents(string guidString, bool onlyActive = false)
	{
		Guid searchGuid = new Guid(guidString);
		// onlyActive limits the search to active loaded objects; otherwise inactive objects and
		// assets are included too.
		GuidComponent[] guidComponents = (!onlyActive) ? Resources.FindObjectsOfTypeAll<GuidComponent>() : UnityEngine.Object.FindObjectsOfType<GuidComponent>();
		foreach (GuidComponent guidComponent in guidComponents)
		{
			if (guidComponent != null && searchGuid == guidComponent.m_guid)
			{
				yield return guidComponent;
			}
		}
	}
}
