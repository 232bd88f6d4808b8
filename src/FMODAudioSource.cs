/*
 * Plays one FMOD event instance on behalf of a game sound source. SetClip borrows the next
 * instance slot from an FMODAudioClip and keeps both its index and its handle; playback, pitch,
 * volume and 3D calls then go straight to the handle, while parameter calls and Update go through
 * the clip by index. SetVolume also stores the environment scaler and PIP values in the clip,
 * where the next Update turns them into the Occlusion and PIP parameters.
 */
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;
using Debug = UnityEngine.Debug;




public class FMODAudioSource : AudioSourceBase
{
	private FMODAudioClip m_clip;

	private bool m_active;

	private int m_eventInstanceIndex;

	private EventInstance m_eventInstance;

	public FMODAudioSource()
	{
		m_active = false;
	}

	public override bool IsValid()
	{
		// False when SetClip got a clip that is not an FMODAudioClip, or when the clip was not
		// ready yet and handed back no instance.
		return m_eventInstance != null && m_eventInstance.isValid();
	}

	override public void Update()
	{
		m_clip.Update(m_eventInstanceIndex);
	}

	override public void SetActive(bool active)
	{
		m_active = active;
	}

	override public bool GetActive()
	{
		return m_active;
	}

	override public bool SetClip(IClip clip)
	{
		// The base call copies threat and investigation settings from the clip first.
		if (!base.SetClip(clip))
		{
			return false;
		}

		m_clip = clip as FMODAudioClip;
		if (m_clip != null)
		{
		    m_eventInstanceIndex = m_clip.GetEventInstance();
		    m_eventInstance = m_clip.GetEventInstance(m_eventInstanceIndex);
		    // Pushes the current parameter values once so the instance starts with them before its
		    // first regular Update.
		    m_clip.Update(m_eventInstanceIndex);
		}
		else
		{
			m_eventInstance = null;
		}

		return true;
	}

	override public void SetLooping(bool loop)
	{
	}

	override public void SetPosition(Vector3 position)
	{
		RESULT result = m_eventInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
	}

	override public void Set3D(bool value)
	{
	}

	override public void Pause()
	{
		RESULT result = m_eventInstance.setPaused(true);
	}

	override public void UnPause()
	{
		RESULT result = m_eventInstance.setPaused(false);
	}

	override public bool IsStopped()
	{
		PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
		RESULT result = m_eventInstance.getPlaybackState(out state);

		return state == PLAYBACK_STATE.STOPPED;
	}

	override public void SetVolume(float volume, float environmentScalerComponent, float pipValue)
	{
		RESULT result = m_eventInstance.setVolume(volume);
		// These two values only reach FMOD when Update next pushes parameters, not here.
		m_clip.SetEnvironmentScaler(m_eventInstanceIndex, environmentScalerComponent);
		m_clip.SetPIP(m_eventInstanceIndex, pipValue);
	}

	override public float GetVolume()
	{
		float volume = 0.0f;
		RESULT result = m_eventInstance.getVolume(out volume);

		return volume;
	}

	override public void SetPitch(float pitch)
	{
		RESULT result = m_eventInstance.setPitch(pitch);
	}

	override public float GetPitch()
	{
		float pitch = 1.0f;
		RESULT result = m_eventInstance.getPitch(out pitch);

		return pitch;
	}

	override public void Play()
	{
		RESULT result = m_eventInstance.start();
    }

	override public void Stop(bool allowFade)
	{
		RESULT result = m_eventInstance.stop(allowFade ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
	}

	override public float CalculateScalerAtDistance(float distance, AudioDataType type)
	{
		DSP_PAN_3D_ROLLOFF_TYPE rolloff = DSP_PAN_3D_ROLLOFF_TYPE.LINEARSQUARED;
		// Rolloff is fixed to linear squared; with min 2, max 10 and distance 6 the linear term is
		// 1 - 4/8 = 0.5, giving 0.25.
		return FMODHelpers.CalculateFalloffScaler(rolloff, distance, m_clip.GetMinDistance(type), m_clip.GetMaxDistance(type));
	}

	override public float CalculateScalerAtDistanceAILowThreat(float distance)
	{
		DSP_PAN_3D_ROLLOFF_TYPE rolloff = DSP_PAN_3D_ROLLOFF_TYPE.LINEARSQUARED;
		// The AI minimum from FMODAudioClip equals the AI maximum, so the falloff spans from the
		// AI maximum out to the low-threat maximum: with 10 and 20, distance 15 gives 0.5 squared,
		// 0.25.
		return FMODHelpers.CalculateFalloffScaler(rolloff, distance, m_clip.GetMinDistance(AudioDataType.AI), m_clip.GetMaxDistanceLowThreat());
	}

	public ChannelGroup GetChannelGroup(bool nullOK = false)
	{
		ChannelGroup group;
		RESULT result = m_eventInstance.getChannelGroup(out group);
		if(result != RESULT.OK)
		{
			if(!nullOK)
			{
				Debug.LogError("Failed to get channel group");
			}
			// Passing nullOK only suppresses the log; the caller still gets null on failure.
			group = null;
		}

		return group;
	}

	/// <summary>
	/// This is a lazy iterator: nothing is queried until enumeration, and a channel that fails to
	/// load is skipped rather than ending the sequence.
	/// </summary>
	public IEnumerable<Channel> Channels(ChannelGroup group = null)
	{
		if(group == null)
		{
			group = GetChannelGroup();
		}

		if(group != null)
		{
			int numChannels = 0;
			RESULT result = group.getNumChannels(out numChannels);
			for(int i = 0; i < numChannels; ++i)
			{
				Channel channel;
				result = group.getChannel(i, out channel);
				if(result == RESULT.OK)
				{
					yield return channel;
				}
			}
		}
	}

	override public bool CacheParameter(string name)
	{
		return m_clip.CacheParameter(m_eventInstanceIndex, name);
	}

	override public float GetParameter(string name)
	{
		return m_clip.GetParameter(m_eventInstanceIndex, name);
	}

	override public void SetParameter(string name, AudioParameterValue value)
	{
		m_clip.SetParameter(m_eventInstanceIndex, name, value);
	}
}
