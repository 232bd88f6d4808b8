/*
 * Shows a CameraShow for the first configured target each time the component is enabled. The
 * serialized reason string is turned into a LocalisationID first, falling back to EMPTY_STRING if
 * the string is empty or unknown. On disable, a coroutine waits m_cameraDisableDelay seconds and
 * destroys the show only if the component is still inactive, so re-enabling within the delay keeps
 * the same show.
 */
using ExtensionMethods;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameCameraAutoCamera : MonoBehaviour
{
	[Serializable]
	public struct Targets
	{
		public GameObject m_object;
		public Collider[] m_colliders;
		public float m_moveInTime;
	}

	public Targets[] m_targets;
	public float m_holdTime;
	public float m_cameraDisableDelay = 1.0f;
	public CameraShow.CameraPullType m_cameraPullType;
	[HideInInspector]
	public string m_cameraReasonLocalisationID;

	private GameObject m_pipObject;

	public void OnEnable()
	{
		// Only the first target is ever used; extra entries just log an error.
		if (m_targets.Length > 1)
		{
			Debug.LogError("GameCameraAutoCamera " + name + " has more than 1 target. Speak to Robin because he thought we didn't need to support this anymore.", this);
		}

		LocalisationID cameraReason = LocalisationID.EMPTY_STRING;
		// Parse the stored serialised string.
		if (!String.IsNullOrEmpty(m_cameraReasonLocalisationID))
		{
			// Convert the string into the relevant LocalisationID enum value.
			// It is deliberately Enum.Parse and not Enum.TryParse... wrap it in a try-catch scope if you're not sure you'll be able to find it.
			try
			{
				// Enum.Parse throws ArgumentException for an unknown name, which is caught below.
				cameraReason = (LocalisationID)Enum.Parse(typeof(LocalisationID), m_cameraReasonLocalisationID);
			}
			catch (ArgumentException)
			{
				Debug.LogErrorFormat(this, "LocalisedText on component '{0}' has a string '{1}' that doesn't match any enum value. You have a typo, or need to re-export localisations.",
					this.GetComponentPath('|'), m_cameraReasonLocalisationID);
				cameraReason = LocalisationID.EMPTY_STRING;
			}
		}

		// A destroyed show compares equal to null in Unity, so a new one is created after
		// destruction.
		if (m_pipObject == null)
		{
			m_pipObject = CameraShow.Create(m_targets[0].m_object, m_targets[0].m_colliders, new float[] { m_targets[0].m_moveInTime }, m_holdTime, 2.0f, m_cameraPullType, cameraReason, CameraShow.CameraShowPriority.Normal);
		}
	}

	private void OnDisable()
	{
		if (m_pipObject != null)
		{
			CoroutineHoster coroutineHoster = CoroutineHoster.Create("GameCameraAutoCamera", true, true);
			if (coroutineHoster != null)
			{
				coroutineHoster.Run(DisableCameraAfterDelay(m_pipObject, this, coroutineHoster));
			}
		}
	}

	IEnumerator DisableCameraAfterDelay(GameObject pipObject, GameCameraAutoCamera autoCamera, CoroutineHoster coroutineHoster)
	{
		yield return new WaitForSeconds(m_cameraDisableDelay);
		// Destruction is skipped if the component was re-enabled during the wait; the host is
		// stopped either way.
		if (!autoCamera.isActiveAndEnabled)
		{
			Destroy(pipObject);
		}

		coroutineHoster.Stop();
	}
}
