/*
 * Identifies threat events so that caches and reports can tell whether two events are the same
 * threat. Equality uses double dispatch: Equals(AIThreatId) calls obj.Equals(this), where the
 * static type of this picks the overload for the concrete kind, and ids of different kinds never
 * match. Simple ids are unique counters and combat ids come from the director. Object ids match
 * the same object within a time window, and stunned ids match the same AI and stun start.
 */
using System;
using UnityEngine;

public class AIThreatIDProvider : MonoBehaviour
{
	private AIThreatId m_threatID;

	/// <summary>
	/// Creates the id on the first request and returns the same one afterwards, so one provider
	/// stands for one threat.
	/// </summary>
	public AIThreatId GetThreatID()
	{
		if (m_threatID == null)
		{
			m_threatID = new SimpleAIThreatId();
		}
		return m_threatID;
	}
}

[Serializable]
public abstract class AIThreatId
{
	public abstract bool Equals(AIThreatId obj);
	public abstract bool Equals(SimpleAIThreatId obj);
	public abstract bool Equals(CombatAIThreatId obj);
	public abstract bool Equals(ObjectAIThreatId obj);
	public abstract bool Equals(StunnedAIThreatId obj);
}

public class SimpleAIThreatId : AIThreatId
{
	static long nextThreatId = 0;

	private long m_threatId;

	public SimpleAIThreatId()
	{
		// Taken from a static counter, so each new instance differs from every earlier one.
		m_threatId = nextThreatId++;
	}

	public override bool Equals(AIThreatId obj)
	{
		return obj.Equals(this);
	}

	public override bool Equals(SimpleAIThreatId obj)
	{
		return obj.m_threatId == this.m_threatId;
	}

	public override bool Equals(CombatAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(ObjectAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(StunnedAIThreatId obj)
	{
		return false;
	}
}

public class CombatAIThreatId : AIThreatId
{
	private long m_threatId;

	public CombatAIThreatId(PlayerControl target, AIDirector aiDirector)
	{
		m_threatId = aiDirector.CombatId( target );
	}

	public override bool Equals(AIThreatId obj)
	{
		return obj.Equals(this);
	}

	public override bool Equals(SimpleAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(CombatAIThreatId obj)
	{
		return obj.m_threatId == this.m_threatId;
	}

	public override bool Equals(ObjectAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(StunnedAIThreatId obj)
	{
		return false;
	}
}

public class ObjectAIThreatId : AIThreatId
{
	private const float RepeatReportTimeout = 10.0f;

	private GameObject m_threatObject;
	private float m_reportedTime;
	private bool m_singleReportEver;

	public ObjectAIThreatId(GameObject threatObject, bool suppressReportsForever = false)
	{
		m_threatObject = threatObject;
		UpdateTime();
		m_singleReportEver = suppressReportsForever;
	}

	public GameObject threatObject
	{
		get { return m_threatObject; }
	}

	public void UpdateTime()
	{
		m_reportedTime = Time.time;
	}

	public override bool Equals(AIThreatId obj)
	{
		return obj.Equals(this);
	}

	public override bool Equals(SimpleAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(CombatAIThreatId obj)
	{
		return false;
	}

	/// <summary>
	/// Matches the same object when the argument is a single-report id, whatever the times, or when
	/// neither id is and their report times are within 10 s. Example: times 3.0 and 12.5 differ by
	/// 9.5, a match; 3.0 and 14.0 differ by 11, no match.
	/// </summary>
	public override bool Equals(ObjectAIThreatId obj)
	{
		if (obj.m_threatObject == m_threatObject)
		{
			if (obj.m_singleReportEver || (!m_singleReportEver && Mathf.Abs( obj.m_reportedTime - m_reportedTime ) <= RepeatReportTimeout))
			{
				return true;
			}
		}
		return false;
	}

	public override bool Equals(StunnedAIThreatId obj)
	{
		return false;
	}
}

public class StunnedAIThreatId : AIThreatId
{
	private AI m_stunnedAI;
	private float m_becameStunnedTime;

	public StunnedAIThreatId( AI stunnedAI )
	{
		m_stunnedAI = stunnedAI;
		// The stun start time makes a later stun of the same AI a distinct threat.
		m_becameStunnedTime = stunnedAI.GetHealthComponent().BecameStunnedTime;
	}

	public override bool Equals(AIThreatId obj)
	{
		return obj.Equals(this);
	}

	public override bool Equals(SimpleAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(CombatAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(ObjectAIThreatId obj)
	{
		return false;
	}

	public override bool Equals(StunnedAIThreatId obj)
	{
		return obj.m_stunnedAI == m_stunnedAI && obj.m_becameStunnedTime == m_becameStunnedTime;
	}
}
