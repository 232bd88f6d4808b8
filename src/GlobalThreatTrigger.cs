/*
 * Turns an object into a global threat source once it is enabled. It resolves the camera-show
 * reason string to a LocalisationID, which CameraShowReason exposes. Unless
 * m_createVisionSenseTarget is false, it then adds a kinematic Rigidbody, a trigger BoxCollider
 * and a VisionSenseTarget to its GameObject. It copies its inspector threat settings into that
 * target's threat options. Each added component is cached in a field, so enabling again adds no
 * duplicates, and the options are copied only when the target is first created.
 */
using System;
using ExtensionMethods;
using UnityEngine;

public class GlobalThreatTrigger : MonoBehaviour
{
	public AIDirector.ThreatEvent m_threatEvent;

	/// <summary>
	/// Only read when m_threatEvent is CustomThreat, where it becomes the target's threat points.
	/// </summary>
	public AIDirector.ThreatEvent m_ThreatPoints;

	public VOManager.VO m_threatVO;

	public GameObject m_responsibilityObject;

	public string m_customThreatName;

	public int m_customThreatRiseAmount;

	public AIThreatIDProvider m_aiThreatIDProvider;

	[Tests.SceneValidation.TestNullGameObjectReferences]
	public GameObject[] m_lookAtPositions;

	public bool m_showCameraOnCamera;

	public float m_showCameraOnCameraLength;

	public string m_cameraShowReason;

	public bool m_createVisionSenseTarget = true;

	private Rigidbody m_rigidBody;

	private BoxCollider m_collider;

	private VisionSenseTarget m_visionSenseTarget;

	private LocalisationID m_cameraShowReasonID;

	public LocalisationID CameraShowReason
	{
		get
		{
			return m_cameraShowReasonID;
		}
	}

	private void OnEnable()
	{
		// A null or empty reason maps straight to EMPTY_STRING without parsing.
		if (string.IsNullOrEmpty(m_cameraShowReason))
		{
			m_cameraShowReasonID = LocalisationID.EMPTY_STRING;
		}
		else
		{
			try
			{
				m_cameraShowReasonID = (LocalisationID)Enum.Parse(typeof(LocalisationID), m_cameraShowReason);
			}
			catch (ArgumentException)
			{
				// An unknown name is logged with the component path and falls back to
				// EMPTY_STRING, so enabling still carries on.
				Debug.LogErrorFormat(this, "LocalisedText on component '{0}' has a string '{1}' that doesn't match any enum value. You have a typo, or need to re-export localisations.", this.GetComponentPath(), m_cameraShowReason);
				m_cameraShowReasonID = LocalisationID.EMPTY_STRING;
			}
		}
		// When this is off, only the reason ID is resolved and no components are added.
		if (!m_createVisionSenseTarget)
		{
			return;
		}
		if (m_rigidBody == null)
		{
			m_rigidBody = base.gameObject.AddComponent<Rigidbody>();
			// Kinematic with collisions off, so the body is neither driven by physics nor
			// collides.
			m_rigidBody.isKinematic = true;
			m_rigidBody.detectCollisions = false;
		}
		if (m_collider == null)
		{
			m_collider = base.gameObject.AddComponent<BoxCollider>();
			m_collider.isTrigger = true;
		}
		// Once the target exists, the rest is skipped, so later field changes are not pushed to it
		// on re-enable.
		if (!(m_visionSenseTarget == null))
		{
			return;
		}
		m_visionSenseTarget = base.gameObject.AddComponent<VisionSenseTarget>();
		m_visionSenseTarget.m_threatEventOptions.m_customThreatName = m_customThreatName;
		m_visionSenseTarget.m_threatEventOptions.m_threatEvent = m_threatEvent;
		m_visionSenseTarget.m_threatEventOptions.m_vo = m_threatVO;
		m_visionSenseTarget.m_threatEventOptions.m_showCameraOnCamera = m_showCameraOnCamera;
		m_visionSenseTarget.m_threatEventOptions.m_showCameraOnCameraLength = m_showCameraOnCameraLength;
		m_visionSenseTarget.m_threatEventOptions.m_cameraShowReason = m_cameraShowReasonID;
		m_visionSenseTarget.m_threatEventOptions.m_responsibilityObject = m_responsibilityObject;
		m_visionSenseTarget.m_lookAtPositions = m_lookAtPositions;
		// Refreshed after the look-at positions are assigned.
		m_visionSenseTarget.UpdateCachedPosition();
		if (m_threatEvent == AIDirector.ThreatEvent.CustomThreat)
		{
			if (m_ThreatPoints == AIDirector.ThreatEvent.NoThreat)
			{
				// The misconfiguration is only logged, and the No Threat points value is still
				// assigned below.
				Debug.LogError("This global threat trigger is set as a *Custom Threat* but its *Points* value is set to *No Threat*. Choose a different points value", base.gameObject);
			}
			m_visionSenseTarget.m_threatEventOptions.m_threatPoints = m_ThreatPoints;
		}
		if (m_aiThreatIDProvider != null)
		{
			// Without a provider, each new target gets its own fresh SimpleAIThreatId.
			m_visionSenseTarget.m_threatEventOptions.m_aiThreatId = m_aiThreatIDProvider.GetThreatID();
		}
		else
		{
			m_visionSenseTarget.m_threatEventOptions.m_aiThreatId = new SimpleAIThreatId();
		}
	}
}
