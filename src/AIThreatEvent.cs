/*
 * Serializable record of one threat event, with threat points fixed from the AI director at
 * construction, plus a comparer that sorts events by those points, highest first, then most recent
 * first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class AIThreatEvent
{
	[HideInInspector]
	public AIThreatId m_threatId;
	[HideInInspector]
	public float m_eventTime;
	public float m_eventReportTime;
	public GameObject m_eventLocation;
	public int m_threatPoints;
	public AIDirector.ThreatEvent m_threatEvent;
	public VOManager.VO m_vo;
	public GameObject m_responsibilityObject;

	public AIThreatEvent() { }// For serialization
	public AIThreatEvent( AIThreatId threatId, GameObject location, AIDirector.ThreatEvent threatEvent, VOManager.VO vo, GameObject responsibilityObject, AIDirector aiDirector )
	{
		m_threatId = threatId;
		m_eventLocation = location;
		// Points are read once here, so later changes to the director's values do not update the
		// event.
		m_threatPoints = aiDirector.GetThreatEventValue( threatEvent );
		m_threatEvent = threatEvent;
		m_eventTime = Time.time;
		m_vo = vo;
		m_responsibilityObject = responsibilityObject;
	}
}

public class AIThreatEventListComparer : IComparer<AIThreatEvent>
{
	/// <summary>
	/// Example: 5 points against 3 gives -1, so the 5 comes first; at equal points, times 10 and 12
	/// give 1, so the event at 12 comes first.
	/// </summary>
	public int Compare(AIThreatEvent x, AIThreatEvent y)
	{
		if (x.m_threatPoints < y.m_threatPoints)
		{
			return 1;
		}
		else if (x.m_threatPoints > y.m_threatPoints)
		{
			return -1;
		}
		else
		{
			if (x.m_eventTime < y.m_eventTime)
			{
				return 1;
			}
			if (x.m_eventTime > y.m_eventTime)
			{
				return -1;
			}
		}
		return 0;
	}
}
