/*
 * Serialized settings for a threat event: the event and points, an optional camera display with
 * its length and reason, a voice line, a custom name and links to a responsible object and threat
 * ID.
 */
using System;
using UnityEngine;

[Serializable]
public class ThreatEventOptions
{
	public AIDirector.ThreatEvent m_threatEvent;

	public AIDirector.ThreatEvent m_threatPoints;

	public bool m_showCameraOnCamera;

	public float m_showCameraOnCameraLength;

	public LocalisationID m_cameraShowReason;

	public VOManager.VO m_vo;

	public string m_customThreatName = string.Empty;

	public GameObject m_responsibilityObject;

	public AIThreatId m_aiThreatId;
}
