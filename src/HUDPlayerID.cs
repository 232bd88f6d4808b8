/*
 * Shows a player's name label and an optional verified badge on screen above that player's
 * character, fading them in and out. FadeIn binds the player and camera and starts a fade. Each
 * DUOUpdate projects the character's position to screen space, places the badge to the right of
 * the name and advances the fade. It also hides the label while it is outside the camera's pixel
 * rectangle or an exclusive overlay is shown. SetAlpha applies one alpha to the text, the badge
 * and, in Avator or Icon mode, the player's mental state icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HUDPlayerID : GenericDeterministicUpdateObject
{
	public Text m_nameText;
	public Image m_verifiedImage;
	
	private float m_startAlpha;
	private float m_targetAlpha;
	private float m_startFadeTime;
	private float m_fadeTime;
	private UserManager.Player m_player;
	private Camera m_camera;
	private bool doFade = false;
	private float m_offSet;
	/// <summary>
	/// Reference canvas width used to turn canvas-unit widths into camera pixels.
	/// </summary>
	private float m_canvasWidth = 1920;

	private UserManager m_userManager;
	
	private Vector3 m_workVector = new Vector3();


	public HUDPlayerID()
	{
	}
	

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

	/// <summary>
	/// Only the per-frame update is enabled; the fixed and late update properties return false.
	/// </summary>
	public override bool DoUpdate 
	{
		get 
		{
			return true;
		}
	}

	public UserManager.Player Player
	{
		get
		{
			return m_player;
		}
	}

	public bool IsFading
	{
		get
		{
			return doFade;
		}
	}
	
	public void FadeIn(string name, UserManager.Player player, Camera camera)
	{
		if (m_userManager == null) 
		{
			m_userManager = UserManager.Instance;
		}

		// The badge shows only for a verified player when there is exactly one local player; if no
		// UserManager instance exists, it stays hidden.
		m_verifiedImage.gameObject.SetActive(player.isOfficiallyVerified && (m_userManager != null && m_userManager.GetNumPlayers (UserManager.PlayerKind.Local) == 1));


		m_nameText.text = name;
		m_player = player;
		m_camera = camera;

		// Fades to full alpha over 0.5 seconds, starting from the text's current alpha, so a
		// half-faded label carries on from where it is.
		Fade(1f,0.5f);
	}

	public void FadeOut(bool instant = false)
	{
		if(!instant)
		{
			// Fades out over 1.5 seconds, or with zero duration when instant is set.
			Fade(0f,1.5f);
		}
		else
		{
			Fade(0f,0f);
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();
		if (m_player != null && m_player.PlayerGO != null && m_camera != null)
		{
			// offset from Player, e.g chest or head depending on safe house check
			m_workVector = m_player.PlayerGO.transform.position;
			// m_offSet is negative (set in Awake), so the anchor moves down along the camera's up
			// axis from the character's position.
			m_workVector += m_camera.transform.up * m_offSet;

			// update position
			transform.position = m_camera.WorldToScreenPoint (m_workVector);

			//update position of the image depending on text width
			Vector3 imagePos = m_camera.WorldToScreenPoint (m_workVector);
			float imageWidth = m_verifiedImage.rectTransform.rect.width * m_verifiedImage.rectTransform.localScale.x;

			// Moves the badge right by half the text width, half the badge width and a quarter
			// badge gap, scaled to pixels; e.g. text 200 and badge 40 give 100+20+10=130 units, or
			// about 86.7 pixels on a 1280-pixel camera.
			imagePos.x += (m_nameText.rectTransform.rect.width / 2 + imageWidth / 2 + (imageWidth * 0.25f)) * (m_camera.pixelWidth / m_canvasWidth);
			m_verifiedImage.transform.position = imagePos;
		}

		if (doFade)
		{
			// Uses the time elapsed since Fade was called; e.g. 0.25 s into a 0.5 s fade-in from 0
			// gives t 0.5 and alpha 0.5.
			float t = Mathf.Clamp01( (Time.realtimeSinceStartup - this.m_startFadeTime) / m_fadeTime );
			float newAlpha = Mathf.Lerp(this.m_startAlpha, m_targetAlpha, t);

			SetAlpha (newAlpha);

			// Lerp returns the target exactly once t reaches 1, which ends the fade; ending at 0
			// also switches off the mental state icon.
			if(newAlpha == m_targetAlpha)
			{
				doFade = false;
				if(newAlpha == 0f)
				{
					if(m_player != null)
					{
						if(m_player.PlayerControl.mentalStateIconMode == PlayerControl.MentalStateIconMode.Avator
						   || m_player.PlayerControl.mentalStateIconMode == PlayerControl.MentalStateIconMode.Icon)
						{
							m_player.PlayerControl.mentalStateIcon.SetIsActive(false,false);
						}
					}
				}
			}
		}

		// check for whether the Player is still within the viewprot
		if (m_camera != null)
		{
			Rect rect = m_camera.pixelRect;
			// transform.position is in screen pixels here. While the label is off screen or under
			// an overlay, alpha is forced to 0 every frame, overriding any fade step; once it is
			// back in view and not fading, the target alpha is restored.
			if (!rect.Contains(transform.position) || UI_Helpers.ExclusiveOverlayEnabled)
			{
				SetAlpha (0f);
			}
			else if (!doFade && m_nameText.color.a != m_targetAlpha)
			{
				SetAlpha (m_targetAlpha);
			}
		}
	}
	
	protected override void Awake()
	{
		base.Awake();

		// The vertical offset is -0.5 in the safe house and -0.8 elsewhere, in units along the
		// camera's up axis.
		if (Helpers.IsInSafeHouse()) 
		{
			// m_offSet value to account for the character art style
			m_offSet = -0.50f;
		}
		else 
		{
			m_offSet = -0.8f;
		}

		SetAlpha(0f);
		// Setting the target alpha to 0 stops the viewport check from making the label visible
		// before FadeIn is called.
		Fade(0f,1f);
	}

	private void SetAlpha (float alpha)
	{
		//set the alpha to the new value
		m_nameText.color = new Color(m_nameText.color.r, m_nameText.color.g, m_nameText.color.b, alpha);
		m_verifiedImage.color = new Color(m_verifiedImage.color.r, m_verifiedImage.color.g, m_verifiedImage.color.b, alpha);

		if(m_player != null)
		{
			if(m_player.PlayerControl.mentalStateIconMode == PlayerControl.MentalStateIconMode.Avator
			   || m_player.PlayerControl.mentalStateIconMode == PlayerControl.MentalStateIconMode.Icon)
			{
				m_player.PlayerControl.mentalStateIcon.SetAlpha(alpha);
			}
		}
	}

	private void Fade(float targetAlpha, float timeForEntireTransition)
	{
		//save the start values
		this.m_startFadeTime = Time.realtimeSinceStartup;
		// The fade starts from the text's current alpha and is timed in unscaled real time, so it
		// still advances when game time is scaled or paused.
		this.m_startAlpha = m_nameText.color.a;
		//set the new values
		this.m_targetAlpha = targetAlpha;
		this.m_fadeTime = timeForEntireTransition;

		this.doFade = true;
	}
}
