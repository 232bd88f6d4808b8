/*
 * Remembers one sighting of something: where it was, on which layer, who reported it and when. A
 * report carrying an explicit time older than the stored one is dropped, while a report with no
 * time is stamped with the current level time and always accepted.
 */
using System;
using UnityEngine;

public class LastKnownPosition
{
    public LastKnownPosition(Vector3 position, int layer, UnityEngine.Object reporter, float? time)
    {
        // MinValue lets the first report pass any time check.
        this.m_timeOfSighting = float.MinValue;
        this.ReportSighting(position, layer, reporter, time);
    }

    public void ReportSighting(Vector3 position, int layer, UnityEngine.Object reporter, float? time)
    {
        float? num = time;
        if (num != null && time.Value < this.m_timeOfSighting)
        {
            return;
        }
        this.m_position = position;
        this.m_layer = layer;
        this.m_reporter = reporter;
        this.m_timeOfSighting = ((time != null) ? time.Value : Time.timeSinceLevelLoad);
    }

    public Vector3 GetPosition()
    {
        return this.m_position;
    }

    public int GetLayer()
    {
        return this.m_layer;
    }

    public UnityEngine.Object GetReporter()
    {
        return this.m_reporter;
    }

    public float GetTimeOfSighting()
    {
		return this.m_timeOfSighting;
	}

	/// <summary>
	/// Seconds since the sighting in level time; for example, sighted at 12 with the clock now at
	/// 20 gives 8.
	/// </summary>
	public float GetTimeSinceSighting()
	{
		return Time.timeSinceLevelLoad - this.m_timeOfSighting;
	}

	private Vector3 m_position;

	private int m_layer;

	private UnityEngine.Object m_reporter;

	private float m_timeOfSighting;
}
