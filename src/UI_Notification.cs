/*
 * Runs a notification panel that slides in and out through the animator's "SlideIn" bool. While
 * the panel is showing, its canvas is hidden whenever an exclusive overlay is on. A loading
 * section stays active until the level is loaded or a menu scene is active. Once 2 s of real time
 * have passed since the panel was enabled and it is showing, it reveals the any-key prompt (when
 * loaded, or for Patchables priority) and sets m_CanUseInput, which is cleared again when the
 * panel is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Notification : GenericDeterministicUpdateObject
{
	/// <summary>
	/// Seconds of real time after enabling before the prompt appears and input is allowed.
	/// </summary>
	private float m_PressShowTimeAmount = 2f;
	public GameObject m_AnykeyPrompt;
	public GameObject m_acceptButton;
	private bool m_showAcceptButton;
	public GameObject m_cancelButton;
	private bool m_showCancelButton;
	public Text m_messageText;
	public Animator m_animator;
	public Canvas m_canvas;
	public GameObject m_loadingSection;
	public Image m_loadingBarFill;
	public Animator[] m_backgroundAnimators;
	private bool m_showing;
	private UI_NotificationSystem.NotificationPriorityType m_currentNotificationPriorityType;
	private float m_PressShowTime;
	/// <summary>
	/// Set true by UpdateLoadingState after the delay and set false in OnDisable; HideNotification
	/// leaves it unchanged.
	/// </summary>
	public bool m_CanUseInput;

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

	public float LoadProgress
	{
		set
		{
			if (this.m_loadingBarFill != null)
			{
				this.m_loadingBarFill.fillAmount = value;
			}
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// realtimeSinceStartup ignores timeScale, so the delay still elapses while the game is
		// paused.
		m_PressShowTime = Time.realtimeSinceStartup;
		if(m_AnykeyPrompt != null)
		{
			m_AnykeyPrompt.SetActive(false);
		}
		if(m_acceptButton != null)
		{
			m_acceptButton.SetActive(false);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		m_PressShowTime = 0f;
		m_CanUseInput = false;
	}

	protected override void Start()
	{
		base.Start();
		if (this.m_messageText == null)
		{
			Debug.LogError("UI_Notification doesn't have a message text element.", this);
		}
		if (this.m_animator != null)
		{
			this.m_animator.SetBool("SlideIn", false);
		}
	}

	public void ShowNotification(UI_NotificationSystem.NotificationParams notificationParams)
	{
		if (this.m_animator != null)
		{
			this.m_animator.SetBool("SlideIn", true);
		}
		if (this.m_loadingBarFill != null)
		{
			this.m_loadingBarFill.fillAmount = 0f;
		}
		this.m_showAcceptButton = notificationParams.m_acceptance;
		this.m_currentNotificationPriorityType = notificationParams.m_notificationType;
		this.m_messageText.text = notificationParams.m_message;
		this.m_showing = true;
		// Applying the loading state straight away keeps the first frame from showing stale
		// loading visuals.
		this.UpdateLoadingState();
	}

	public void HideNotification()
	{
		if (this.m_animator != null)
		{
			this.m_animator.SetBool("SlideIn", false);
		}
		this.m_showing = false;
	}

    public override void DUOUpdate()
	{
		base.DUOUpdate();
		if (this.m_showing && this.m_canvas != null)
		{
			// The canvas is switched only while a notification is showing; after hiding, it stays
			// as it was last set.
			if (UI_Helpers.ExclusiveOverlayEnabled)
			{
				this.m_canvas.enabled = false;
			}
			else
			{
				this.m_canvas.enabled = true;
			}
		}
		this.UpdateLoadingState();
	}

	private void UpdateLoadingState()
	{
		// True once the level is loaded or a menu scene is active; then the loading section is
		// hidden and the background animators run.
		bool flag = (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded || Helpers.IsInMenuScene());
		if (this.m_loadingSection != null)
		{
			this.m_loadingSection.SetActive(!flag);
		}
		if (this.m_backgroundAnimators != null)
		{
			for (int i = 0; i < this.m_backgroundAnimators.Length; i++)
			{
				this.m_backgroundAnimators[i].enabled = flag;
			}
		}

		// The delay counts from OnEnable, not from ShowNotification: enabled at t = 10 s, the
		// prompt and input unlock on the first update after t = 12 s.
		if(this.m_showing && Time.realtimeSinceStartup > m_PressShowTime + m_PressShowTimeAmount)
		{
			if (this.m_AnykeyPrompt != null)
			{
				this.m_AnykeyPrompt.SetActive(flag || this.m_currentNotificationPriorityType == UI_NotificationSystem.NotificationPriorityType.Patchables);
			}
			if (this.m_acceptButton != null)
			{
				this.m_acceptButton.SetActive(false);
			}
			this.m_CanUseInput = true;
		}
	}
}
