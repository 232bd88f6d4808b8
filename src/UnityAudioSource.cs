/*
 * An AudioSourceBase that plays nothing: IsValid is false, IsStopped is true, and the getters
 * return fixed defaults. Only SetClip and the distance scalers do any work. SetClip defers to the
 * base check and then keeps the clip as a UnityAudioClip. The distance scalers forward to that
 * clip, so they need SetClip to have stored one.
 */
using UnityEngine;

public class UnityAudioSource : AudioSourceBase
{
	private UnityAudioClip m_clip;

	public override bool IsValid()
	{
		return false;
	}

	public override void Update()
	{
	}

	public override void SetActive(bool active) 
	{
	}

	public override bool GetActive()
	{
		return false;
	}

	public override bool SetClip(IClip clip)
	{
		if (!base.SetClip(clip))
		{
			return false;
		}
		// A clip of another type that passes the base check still returns true but leaves m_clip
		// null.
		m_clip = clip as UnityAudioClip;
		return true;
	}

	public override void SetLooping(bool loop)
	{
	}

	public override void SetPosition(Vector3 position)
	{
	}
	
	public override void Set3D(bool value)
	{
	}

	public override void Pause()
	{
	}

	public override void UnPause()
	{
	}

	public override bool IsStopped()
	{
		return true;
	}

	public override void SetVolume(float volume, float environmentScalerComponent, float pipValue)
	{
	}

	public override float GetVolume()
	{
		return 0f;
	}

	public override void SetPitch(float pitch)
	{
	}

	public override float GetPitch()
	{
		return 1f;
	}

	public override void Play()
	{
	}

	public override void Stop(bool allowFade)
	{
	}

	public override float CalculateScalerAtDistance(float distance, AudioDataType type)
	{
		return m_clip.CalculateScalerAtDistance(distance, type);
	}

	public override float CalculateScalerAtDistanceAILowThreat(float distance)
	{
		return m_clip.CalculateScalerAtDistanceAILowThreat(distance);
	}

	public override bool CacheParameter(string name)
	{
		return false;
	}

	public override float GetParameter(string name)
	{
		return 0f;
	}

	public override void SetParameter(string name, AudioParameterValue value)
	{
	}
}
