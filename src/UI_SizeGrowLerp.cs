/*
 * Animates an object's uniform scale in two phases of real time. After BeginSizeGrow, each Update
 * lerps the scale from the start size to the maximum over initialGrowSpeed seconds, then from the
 * maximum to the final size over wobbleSpeed seconds, then sets the final size and stops. EndLerp
 * stops it wherever it is.
 */
using UnityEngine;

public class UI_SizeGrowLerp : MonoBehaviour
{
	private enum LerpStage
	{
		Grow,
		Shrink,
		Done
	}

	private float m_value;

	private float m_maxGrowSize;

	private float m_finalSize;

	private float m_startSize;

	private float m_startTime;

	private float m_initialGrowSpeed = 1f;

	private float m_wobbleSpeed = 1f;

	/// <summary>
	/// Done at first, so Update touches no object before BeginSizeGrow assigns one.
	/// </summary>
	private LerpStage m_currentStage = LerpStage.Done;

	private GameObject m_growGameObject;

	private void Update()
	{
		// Elapsed real time since the current phase began, unaffected by timeScale.
		float num = Time.realtimeSinceStartup - this.m_startTime;
		switch (this.m_currentStage)
		{
		case LerpStage.Grow:
			if (num < this.m_initialGrowSpeed)
			{
				// With start 0.5, max 1.2 and 0.4 s, at 0.2 s the value is 0.5 + 0.7 * 0.5 = 0.85.
				this.m_value = Mathf.Lerp(this.m_startSize, this.m_maxGrowSize, num / this.m_initialGrowSpeed);
			}
			else
			{
				this.m_currentStage = LerpStage.Shrink;
				// The phase switch restarts the clock; in this frame the scale keeps the last
				// lerped value.
				this.m_startTime = Time.realtimeSinceStartup;
			}
			break;
		case LerpStage.Shrink:
			if (num < this.m_wobbleSpeed)
			{
				this.m_value = Mathf.Lerp(this.m_maxGrowSize, this.m_finalSize, num / this.m_wobbleSpeed);
			}
			else
			{
				// Sets the exact final scale, since the lerp stops short of t = 1; m_value, which
				// GetValue returns, keeps its last lerped value.
				this.m_growGameObject.transform.localScale = new Vector3(this.m_finalSize, this.m_finalSize, this.m_finalSize);
				this.m_currentStage = LerpStage.Done;
			}
			break;
		case LerpStage.Done:
			break;
		}
		if (this.m_currentStage == LerpStage.Grow || this.m_currentStage == LerpStage.Shrink)
		{
			this.m_growGameObject.transform.localScale = new Vector3(this.m_value, this.m_value, this.m_value);
		}
	}

	public void BeginSizeGrow(GameObject growGameObject, float maxGrowSize, float finalSize, float startSize, float initialGrowSpeed, float wobbleSpeed)
	{
		this.m_maxGrowSize = maxGrowSize;
		this.m_finalSize = finalSize;
		this.m_currentStage = LerpStage.Grow;
		this.m_startSize = startSize;
		this.m_startTime = Time.realtimeSinceStartup;
		this.m_initialGrowSpeed = initialGrowSpeed;
		this.m_growGameObject = growGameObject;
		this.m_wobbleSpeed = wobbleSpeed;
	}

	public float GetValue()
	{
		return this.m_value;
	}

	public void EndLerp()
	{
		this.m_currentStage = LerpStage.Done;
	}
}
