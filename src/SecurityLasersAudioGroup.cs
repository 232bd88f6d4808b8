/*
 * Shares one active-lasers audio volume among a set of SecurityLasers and plays throttled
 * power-down and scheduled power-up sounds for them. Awake sizes the per-laser request arrays and
 * assigns itself to each laser. The lasers report activation and deactivation, which keeps a count
 * that switches the volume on and off. DUOUpdate plays any power-up sound whose scheduled time has
 * passed.
 */
using UnityEngine;

public class SecurityLasersAudioGroup : GenericDeterministicUpdateObject
{
	public SecurityLasers[] m_securityLasers;

	private bool[] m_powerUpLasersSoundRequested;

	private float[] m_powerUpLasersSoundTime;

	/// <summary>
	/// The number of lasers currently reporting active. The audio volume is on while this is above
	/// zero.
	/// </summary>
	private int m_activeLasersCount;

	public AudioVolume m_activeLasersAudioVolume;

	private AudioManager m_audioManager;

	private const float m_lasersPowerUpSoundLength = 1f;

	private const float m_minTimeBetweenPowerUpSounds = 0.1f;

	private const float m_minTimeBetweenPowerDownSounds = 0.1f;

	private AudioLocation m_audioLocation;

	private float m_lastPowerUpSoundTime;

	private float m_lastPowerDownSoundTime;

	public override bool DoFixedUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoLateUpdate
	{
		get
		{
			return true;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	private AudioLocation AudioLocation
	{
		get
		{
			if (m_audioLocation == null)
			{
				// Created on first use at the audio volume's position, then reused for every later
				// sound.
				m_audioLocation = PooledObject<AudioLocation>.GetInstance().Construct(m_activeLasersAudioVolume.gameObject, -1f, 2f, false, m_activeLasersAudioVolume.transform.position, false);
			}
			return m_audioLocation;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		int num = m_securityLasers.Length;
		m_powerUpLasersSoundRequested = new bool[num];
		m_powerUpLasersSoundTime = new float[num];
		for (int i = 0; i < num; i++)
		{
			m_securityLasers[i].AudioGroup = this;
		}
	}

	public void LaserActivated()
	{
		m_activeLasersCount++;
		m_activeLasersAudioVolume.enabled = true;
	}

	public void LaserDeactivated()
	{
		if (--m_activeLasersCount == 0)
		{
			m_activeLasersAudioVolume.enabled = false;
		}
		// Power-down sounds closer than 0.1 seconds apart are skipped, but the count above is
		// still updated.
		if (!(Time.timeSinceLevelLoad < m_lastPowerDownSoundTime + m_minTimeBetweenPowerDownSounds))
		{
			if (m_audioManager == null)
			{
				m_audioManager = (AudioManager)PersistentScripts.AudioManager;
			}
			m_audioManager.Play("Act_PowerDownLasers", AudioManager.Category.SFX, true, AudioLocation);
			m_lastPowerDownSoundTime = Time.timeSinceLevelLoad;
		}
	}

	public void RequestPowerOnSoundInSeconds(SecurityLasers lasers, float seconds)
	{
		int num = m_securityLasers.Length;
		bool flag = false;
		for (int i = 0; i < num; i++)
		{
			if (lasers == m_securityLasers[i])
			{
				m_powerUpLasersSoundRequested[i] = true;
				// Scheduled one sound length before the stun ends, so the sound finishes as the
				// lasers return. Example: a 3 second stun starting at 10 s plays after 12 s.
				m_powerUpLasersSoundTime[i] = Time.timeSinceLevelLoad + (seconds - 1f);
				flag = true;
				break;
			}
		}
		if (!flag)
		{
			// A request from a laser outside m_securityLasers is logged and schedules nothing.
			Debug.LogError("Received request for power up sound from laser that isn't in our group: " + lasers.name, this);
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		int num = m_securityLasers.Length;
		for (int i = 0; i < num; i++)
		{
			if (!m_powerUpLasersSoundRequested[i] || !(Time.timeSinceLevelLoad > m_powerUpLasersSoundTime[i]))
			{
				continue;
			}
			if (!(Time.timeSinceLevelLoad < m_lastPowerUpSoundTime + m_minTimeBetweenPowerUpSounds))
			{
				if (m_audioManager == null)
				{
					m_audioManager = (AudioManager)PersistentScripts.AudioManager;
				}
				m_audioManager.Play("Act_PowerUpLasers", AudioManager.Category.SFX, true, AudioLocation);
				m_lastPowerUpSoundTime = Time.timeSinceLevelLoad;
			}
			// The request is cleared even when the 0.1 second throttle blocked it, so that sound
			// is dropped rather than delayed.
			m_powerUpLasersSoundRequested[i] = false;
		}
	}
}
