/*
 * Runs a noise meter made of a quiet and a loud scrolling image, with only one of them visible at
 * a time. The static Register methods reset the noise timers and raise the scroll speeds. Each
 * update advances the timers and forces loud mode while the AI director reports combat. It also
 * slows both speeds by 8 pixels per second each second, back to their base values, and returns to
 * the quiet image once no loud noise has come for 0.85 seconds. The resulting speeds are written
 * to the UI_ScrollingImage components on the two images.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_NoiseMeter : GenericDeterministicUpdateObject
{
	private const float kSlowDownTime = 2.5f;
	private const float kCoolToQuietTime = 0.85f;
	/// <summary>
	/// These are resting scroll speeds in pixels per second, and the decay in DUOUpdate never goes
	/// below them.
	/// </summary>
	private const float kBaseQuietPixelsPerSecondScroll = 10f;
	private const float kBaseLoudPixelsPerSecondScroll = 50f;
	private const float kSpeedUpAmount = 20f;
	public Image[] m_noiseMeterStaticElements;
	public Image m_noiseMeterLoud;
	public Image m_noiseMeterQuiet;
	private UI_ScrollingImage m_loudNoiseMeterScrollingImage;
	private UI_ScrollingImage m_quietNoiseMeterScrollingImage;
	private float m_currentQuietPixelsPerSecondScroll = kBaseQuietPixelsPerSecondScroll;
	private float m_currentLoudPixelsPerSecondScroll = kBaseLoudPixelsPerSecondScroll;
	/// <summary>
	/// float.MaxValue means no noise has happened yet; adding frame time to it keeps it at the
	/// maximum, so it cannot wrap to a small value.
	/// </summary>
	private float m_timeSinceLastQuietNoise = 3.40282347E+38f;
	private float m_timeSinceLastLoudNoise = 3.40282347E+38f;
	private bool m_currentlyShowing;
	private bool m_currentlyInLoudMode;
	private static Color m_visibleColor = Color.white;
	private static Color m_invisibleColor = new Color(0f, 0f, 0f, 0f);
	/// <summary>
	/// Set in Awake; the static Register methods dereference it, so calling them before any meter
	/// has awoken throws a NullReferenceException.
	/// </summary>
	private static UI_NoiseMeter Instance;
	private AIDirector m_aiDirector;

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

	protected override void Awake()
	{
		base.Awake();
		// The serialized m_currentlyShowing value decides whether the meter starts visible.
		Init(this.m_currentlyShowing);
		Instance = this;
	}

	/// <summary>
	/// Shows or hides the frame elements, starts in the quiet look with the loud image transparent,
	/// caches both scrolling components and clears the noise timers.
	/// </summary>
	public void Init(bool show)
	{
		for (int i = 0; i < this.m_noiseMeterStaticElements.Length; i++)
		{
			this.m_noiseMeterStaticElements[i].enabled = show;
		}
		this.m_noiseMeterLoud.color = m_invisibleColor;
		this.m_noiseMeterQuiet.color = ((!show) ? m_invisibleColor : m_visibleColor);
		this.m_loudNoiseMeterScrollingImage = this.m_noiseMeterLoud.GetComponent<UI_ScrollingImage>();
		this.m_quietNoiseMeterScrollingImage = this.m_noiseMeterQuiet.GetComponent<UI_ScrollingImage>();
		this.SetScrollSpeeds();
		this.m_timeSinceLastQuietNoise = float.MaxValue;
		this.m_timeSinceLastLoudNoise = float.MaxValue;
		this.m_currentlyShowing = show;
		// The director may not exist yet, so DUOUpdate keeps retrying while this is null.
		this.m_aiDirector = GameLogic.AIDirector.value();
	}

	public static void RegisterQuietNoise()
	{
		Instance.RegisterQuietNoiseInternal();
	}

	private void RegisterQuietNoiseInternal()
	{
		m_timeSinceLastQuietNoise = 0f;
		// Raises the quiet speed from 10 to 30; at a decay of 8 per second it takes (30 - 10) / 8
		// = 2.5 s to settle again.
		m_currentQuietPixelsPerSecondScroll = 30f;
	}

	public static void RegisterLoudNoise()
	{
		Instance.RegisterLoudNoiseInternal();
	}

	public void RegisterLoudNoiseInternal()
	{
		m_timeSinceLastLoudNoise = 0f;
		m_timeSinceLastQuietNoise = 0f;
		// Only the switch into loud mode swaps images and bumps the speeds, so repeated loud
		// noises just reset the timers while the speeds keep decaying.
		if (!m_currentlyInLoudMode)
		{
			m_noiseMeterQuiet.color = m_invisibleColor;
			m_noiseMeterLoud.color = m_visibleColor;
			m_currentlyInLoudMode = true;
			m_currentQuietPixelsPerSecondScroll = 30f;
			// The loud speed falls from 70 to its base of 50 in 20 / 8 = 2.5 s.
			m_currentLoudPixelsPerSecondScroll = 70f;
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		// While hidden, the timers and speeds are frozen.
		if (!m_currentlyShowing)
		{
			return;
		}
		this.m_timeSinceLastQuietNoise += Time.deltaTime;
		this.m_timeSinceLastLoudNoise += Time.deltaTime;
		if (this.m_aiDirector == null)
		{
			this.m_aiDirector = GameLogic.AIDirector.value();
		}
		// During combat this runs every frame, which keeps the loud timer near zero and the meter
		// in loud mode.
		if (this.m_aiDirector != null && this.m_aiDirector.CombatInprogress())
		{
			this.RegisterLoudNoiseInternal();
		}
		if (this.m_currentlyInLoudMode)
		{
			this.m_currentLoudPixelsPerSecondScroll -= 8f * Time.deltaTime;
			if (this.m_currentLoudPixelsPerSecondScroll < kBaseLoudPixelsPerSecondScroll)
			{
				this.m_currentLoudPixelsPerSecondScroll = kBaseLoudPixelsPerSecondScroll;
			}
			// After 0.85 s without a loud noise the meter reverts to quiet, and the quiet decay
			// below runs in the same frame.
			if (this.m_timeSinceLastLoudNoise > kCoolToQuietTime)
			{
				this.m_currentlyInLoudMode = false;
				this.m_noiseMeterLoud.color = m_invisibleColor;
				this.m_noiseMeterQuiet.color = m_visibleColor;
			}
		}
		if (!this.m_currentlyInLoudMode)
		{
			this.m_currentQuietPixelsPerSecondScroll -= 8f * Time.deltaTime;
			if (this.m_currentQuietPixelsPerSecondScroll < kBaseQuietPixelsPerSecondScroll)
			{
				this.m_currentQuietPixelsPerSecondScroll = kBaseQuietPixelsPerSecondScroll;
			}
		}
		this.SetScrollSpeeds();
	}

	private void SetScrollSpeeds()
	{
		// GetComponent returns null when the image has no UI_ScrollingImage, so each speed is
		// written only if its component exists.
		if (this.m_loudNoiseMeterScrollingImage)
		{
			this.m_loudNoiseMeterScrollingImage.PixelsPerSecondToMove = this.m_currentLoudPixelsPerSecondScroll;
		}
		if (this.m_quietNoiseMeterScrollingImage)
		{
			this.m_quietNoiseMeterScrollingImage.PixelsPerSecondToMove = this.m_currentQuietPixelsPerSecondScroll;
		}
	}
}
