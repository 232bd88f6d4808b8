/*
 * Tracks every enabled placed remote device in a static set, and logs an error on Awake when no
 * floor filter is assigned.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlacedRemoteDevice : MonoBehaviour
{
	/// <summary>
	/// A set, so repeated enables add nothing twice.
	/// </summary>
	public static HashSet<GameObject> ActivePlacedMines = new HashSet<GameObject>();
    public SphereCollider m_deathCollider;

	public FloorFilter m_floorFilter;

	private void Awake()
	{
		if (m_floorFilter == null)
		{
			Debug.LogError("Remote device has not got a floor filter which means that a PIP of it may not show the correct floors [click me]", this);
		}
	}

	void OnEnable()
	{
        ActivePlacedMines.Add(this.gameObject);
	}

	void OnDisable()
	{
        ActivePlacedMines.Remove(this.gameObject);
	}
}
