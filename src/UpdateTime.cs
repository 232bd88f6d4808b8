using UnityEngine;

/// <summary>
/// A clock for one consumer that is ticked at its own rate (round-robin AI ticks, camera sensing):
/// deltaTime is the time since this clock's previous Update, not since the previous frame.
/// </summary>
public class UpdateTime
{
	public float deltaTime;
	public int frameCount;
	// frameCount of the Update before the latest one, i.e. of this clock's previous tick.
	public int previousFrameCount;
	private float m_lastTime;

	public UpdateTime()
	{
	}

	public void Init()
	{
		m_lastTime = Time.time;
		frameCount = Time.frameCount;
		deltaTime = 0.0f;
	}

	public void Update()
	{
		float now = Time.time;
		deltaTime = now - m_lastTime;
		m_lastTime = now;
		previousFrameCount = frameCount;
		frameCount = Time.frameCount;
	}
}
