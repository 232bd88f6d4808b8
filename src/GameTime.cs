/*
 * Counts play time and an optional countdown, and both advance only while the current game-logic
 * phase is a playing execution phase. The countdown is armed from the level tunables or by
 * StartTimer. While it runs, a timer sound's Countdown parameter is updated on each tick. At zero
 * the sound stops, and a countdown armed by StartTimer also disables itself and reports its end.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameTime : GenericDeterministicUpdateObject 
{
	private const string TimerAudioClipName = "Spec_Timer";
	private const string TimerAudioParamName = "Countdown";
	private const float m_defaultTime = 180f;
	private bool m_timerEnabled;
	private bool m_disableAfterTimeout;
	private float m_timer;
	private float m_timeInLevel;
	private AudioManager m_audioManager;
	private AudioClipInstance m_timerAudioClip = new AudioClipInstance();
	private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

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
			return false;
		}
	}

	public override bool DoUpdate
	{
		get
		{
			return true;
		}
	}

	public bool TimerEnabled
	{
		get
		{
			return this.m_timerEnabled;
		}
	}

	public float TimeRemaining
	{
		get
		{
			// When no countdown is active, callers get a large fixed value instead of the stale
			// timer.
			return (!this.m_timerEnabled) ? 2.14747879E+09f : this.m_timer;
		}
	}

	public float LevelTimeInSeconds
	{
		get
		{
			return this.m_timeInLevel;
		}
	}

	private int TimerAudioParamValue
	{
		get
		{
			// For example, a timer of 5.0 gives 1 and a timer of 5.01 gives 0, so the parameter
			// switches to 1 once five seconds or fewer remain.
			return (!((double)this.m_timer > 5.0)) ? 1 : 0;
		}
	}

	public void StartTimer(float time)
	{
		if (this.m_timerEnabled)
		{
			Debug.LogError("Trying to start GameTime when it's already enabled. If we're using GameTime again we need a better solution for HUD timers.");
		}
		else
		{
			this.m_timerEnabled = true;
			// The tunables path never sets this flag, so a countdown armed there stays enabled at
			// zero unless this method has set it.
			this.m_disableAfterTimeout = true;
			this.m_timer = time;
			StatEventSystem.ReportStat(StatsEvent.GreedRoomTimerBegan, null, null);
			// The sound starts only when the clip instance is not already valid, and its Countdown
			// parameter is seeded with the current value.
			if (this.m_timerAudioClip == null || !this.m_timerAudioClip.Valid)
			{
				GameTime.m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Countdown", new AudioParameterValue().SetInt(this.TimerAudioParamValue));
				this.m_audioManager.Play("Spec_Timer", AudioManager.Category.SFX, true, PooledObject<AudioLocation>.GetInstance().Construct(true), false, this.m_timerAudioClip, null, 1f, 1f, GameTime.m_audioParams, 0);
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this.m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		LevelData.OnTuneablesLoaded += this.LevelData_OnTuneablesLoaded;
	}

	protected override void OnDestroy()
	{
		LevelData.OnTuneablesLoaded -= this.LevelData_OnTuneablesLoaded;
		if (this.m_audioManager != null && this.m_timerAudioClip != null && this.m_timerAudioClip.Valid)
		{
			this.m_audioManager.Stop(this.m_timerAudioClip, false);
		}
		base.OnDestroy();
	}

	private void LevelData_OnTuneablesLoaded(LevelData levelData)
	{
		if (levelData)
		{
			try
			{
				// A missing key is turned into an exception so that it falls into the same
				// default-time fallback as a thrown lookup failure.
				if (!levelData.TryGetValue("level/Total_Time", out this.m_timer))
				{
					throw new KeyNotFoundException();
				}
			}
			catch (KeyNotFoundException)
			{
				Debug.LogWarning("No Total_Time specified in the level tunables so using default time");
				this.m_timer = m_defaultTime;
			}
			// A total time of zero or less leaves the countdown disabled.
			this.m_timerEnabled = ((double)this.m_timer > 0.0);
		}
		else
		{
			Debug.LogWarning("Failed to locate LevelData object");
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		GameLogicExecutionPhase gameLogicExecutionPhase = GameLogic.gameLogicPhase as GameLogicExecutionPhase;
		if (gameLogicExecutionPhase != null && gameLogicExecutionPhase.playing)
		{
			float deltaTime = Time.deltaTime;
			this.m_timeInLevel += deltaTime;
			if (this.m_timerEnabled)
			{
				this.m_timer -= deltaTime;
				if (this.m_timerAudioClip != null && this.m_timerAudioClip.Valid)
				{
					this.m_audioManager.SetAudioParameter(this.m_timerAudioClip, "Countdown", new AudioParameterValue().SetInt(this.TimerAudioParamValue));
				}
				if ((double)this.m_timer <= 0.0)
				{
					if (this.m_timerAudioClip != null && this.m_timerAudioClip.Valid)
					{
						this.m_audioManager.Stop(this.m_timerAudioClip, false);
					}
					if (this.m_disableAfterTimeout)
					{
						this.m_timerEnabled = false;
						this.m_disableAfterTimeout = false;
						StatEventSystem.ReportStat(StatsEvent.GreedRoomTimerEnd, null, null);
					}
				}
				// Clamping keeps TimeRemaining at 0 instead of negative after an overshoot, e.g.
				// 0.01 left minus a 0.02 tick gives 0.
				this.m_timer = Mathf.Max(this.m_timer, 0f);
			}
		}
	}
}
