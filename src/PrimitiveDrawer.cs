using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collects debug lines from anywhere in the game; CameraPrimitiveDrawer renders them after the
/// camera draws and then clears the ones whose time is up.
/// </summary>
public class PrimitiveDrawer : MonoBehaviour
{
	private struct Line
	{
		public Vector3 m_from;
		public Vector3 m_to;
		public Color m_colourFrom;
		public Color m_colourTo;
		public float m_endTime;
	}

	public bool m_renderInGame = false;
	public bool m_renderInEditor = true;

	private readonly List<Line> m_lines = new List<Line>();

	public void AddLine(Vector3 from, Vector3 to, Color colour, float duration)
	{
		AddLine(from, to, colour, colour, duration);
	}

	public void AddLine(Vector3 from, Vector3 to, Color colourFrom, Color colourTo, float duration)
	{
		lock (m_lines)
		{
			m_lines.Add(new Line { m_from = from, m_to = to, m_colourFrom = colourFrom, m_colourTo = colourTo, m_endTime = Time.time + duration });
		}
	}

	public void Render()
	{
		lock (m_lines)
		{
			for (int i = 0; i < m_lines.Count; i++)
			{
				Line line = m_lines[i];
				Debug.DrawLine(line.m_from, line.m_to, Color.Lerp(line.m_colourFrom, line.m_colourTo, 0.5f));
			}
		}
	}

	/// <summary>
	/// Drops the lines whose duration has run out; a line of duration 0 is drawn once.
	/// </summary>
	public void ClearRequired()
	{
		float now = Time.time;
		lock (m_lines)
		{
			m_lines.RemoveAll(l => l.m_endTime <= now);
		}
	}
}
