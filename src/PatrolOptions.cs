/*
 * Serialized patrol flag and path; onPatrol drives legacy disposition migration.
 */
using System;
using UnityEngine;

[Serializable]
public class PatrolOptions
{
	public bool onPatrol;

	public GameObject pathObj;
}
