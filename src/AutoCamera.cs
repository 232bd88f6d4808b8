/*
 * Shows a timed camera cut-away for players, either as in-game camera points of interest or as
 * picture-in-picture views drawn by the HUD. Update drives a state machine: Waiting calls Activate
 * once no other instance is active and the HUD's PIP slot is free. If any target cannot be shown
 * in-game, or PIP is forced, the PIP path asks the HUD to enable PIP and waits in WaitingOnGUI
 * until the HUD calls StartBlending back. Active then advances a timer through blend-in, hold and
 * blend-out, and finally disables the GameObject, which runs Deactivate through OnDisable.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Camera that moves around separately from other game cameras
public class AutoCamera : MonoBehaviour, ITriggerActionTarget
{
	/// <summary>
	/// Each camera renders into its own render texture during PIP; when several are visible at
	/// once, the highest index takes precedence in BlendCameras.
	/// </summary>
	public CameraBase[] m_cameras;
	public Type m_cameraType = Type.Auto;
	public Type m_pipType = Type.Auto;
	public float m_time;
	float m_blendInTime = 0.5f;
	float m_blendOutTime = 0.5f;
	/// <summary>
	/// Hold times are only lower bounds: Activate uses the larger of m_time and whichever of these
	/// matches the chosen mode.
	/// </summary>
	public float m_pipHoldTime;
	public float m_cameraPullHoldTime;
	float m_timeToUse;
	public float m_defaultCameraDelay = 0.5f;
	/// <summary>
	/// Indexed like m_cameras; cameras beyond its length use m_defaultCameraDelay.
	/// </summary>
	public float[] m_perCameraDelay;
	[SerializeField]
	float m_furthestDistanceToStayInGameCamera;
	[SerializeField]
	float m_furthestDistanceToStayInGameCameraAfterTriggering;
	public bool m_affectTriggeringPlayerOnly;
	public LocalisationID m_pipReason;
	LocalisationID m_currentReason;
	/// <summary>
	/// Order matters: OnDisable treats WaitingOnGUI and Active together through a &gt;= comparison.
	/// </summary>
	ActiveState m_activeState = ActiveState.Inactive;
	float m_activeTime = 0.0f;
	UserManager m_userManager;
	Rect[] m_fromCameraRect;
	Rect[] m_toCameraRect;
	bool m_usingPIPCameras = false;
	RenderTexture[] m_renderTextures;
	int m_currentRenderTexture = 0;
	HUDGlobal m_HUDGlobal;
	CameraPointOfInterestData[] m_cameraPointOfInterestObjects = new CameraPointOfInterestData[0];
	GameObject m_triggerActivator;
	/// <summary>
	/// Handle returned by HUDGlobal.EnablePIP and passed back on every later PIP call.
	/// </summary>
	long m_pipId = Int64.MaxValue;
	AudioManager m_audioManager;
	AudioClipInstance m_audioClipInstance = new AudioClipInstance();
	/// <summary>
	/// Shared by all instances: enabled instances force an early blend-out when more than one
	/// exists, and active instances block new activations in Waiting.
	/// </summary>
	static int m_numEnabledInstances = 0;
	static int m_numActiveInstances = 0;
	/// <summary>
	/// One reusable parameter array shared by every instance's Play calls.
	/// </summary>
	static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

	public enum Type
	{
		Auto,
		Force,
		Disallow
	}

	enum ActiveState
	{
		Inactive,
		Waiting,
		WaitingOnGUI,
		Active
	}

	/// <summary>
	/// The activator is recorded whatever the active flag is; Activate reads it once and then
	/// clears it.
	/// </summary>
	void ITriggerActionTarget.OnActivateTrigger(GameObject activator, bool active)
	{
		m_triggerActivator = activator;
	}

	void OnEnable()
	{
		m_activeState = ActiveState.Waiting;
		m_numEnabledInstances++;
		m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		m_userManager = UserManager.Instance;
		m_HUDGlobal = (m_userManager != null) ? m_userManager.HUDGlobal : null;
		if (m_HUDGlobal == null)
		{
			Debug.LogWarning("Failed to get GlobalHUD for AutoCamera");
		}
	}

	/// <summary>
	/// A null target gets distance float.MaxValue and the player's own layer, so for any ordinary
	/// distance limit it counts as too far.
	/// </summary>
	bool IsTooFarToZoom(GameObject cameraTarget, GameObject player, float distance)
	{
		float distanceSqr = (cameraTarget != null) ? (cameraTarget.transform.position - player.transform.position).sqrMagnitude : float.MaxValue;
		int layer = (cameraTarget != null) ? cameraTarget.layer : player.layer;
		return player.layer != layer || distanceSqr > distance * distance;
	}

	void Activate()
	{
		m_numActiveInstances++;
		m_usingPIPCameras = false;
		int cameraCount = m_cameras.Length;
		m_fromCameraRect = new Rect[cameraCount];
		m_toCameraRect = new Rect[cameraCount];
		if (m_renderTextures != null)
		{
			foreach (RenderTexture renderTexture in m_renderTextures)
			{
				Destroy( renderTexture );
			}
		}
		m_renderTextures = new RenderTexture[cameraCount];
		m_currentRenderTexture = 0;
		const int k_PipDimens = 512;

		for ( int index = 0; index < cameraCount; index++ )
		{
			// Each camera blends from a centred strip (x 0.25, width 0.5, full height) out to the
			// full viewport (0,0,1,1).
			m_toCameraRect[index].Set( 0, 0, 1, 1 );
			m_fromCameraRect[index] = m_toCameraRect[index];
			m_fromCameraRect[index].x = m_fromCameraRect[index].width / 4;
			m_fromCameraRect[index].width = m_fromCameraRect[index].width / 2;
			// Textures left over from a previous activation are destroyed above, so each
			// activation owns exactly one 512x512 texture per camera.
			m_renderTextures[index] = new RenderTexture( k_PipDimens, k_PipDimens, 0 );
			m_renderTextures[index].isPowerOfTwo = true;
			m_renderTextures[index].filterMode = FilterMode.Bilinear;
			m_renderTextures[index].generateMips = false;
			m_renderTextures[index].hideFlags = HideFlags.DontSave;
			m_renderTextures[index].wrapMode = TextureWrapMode.Clamp;
			m_renderTextures[index].Create();
			m_cameras[index].GetCamera().targetTexture = m_renderTextures[index];
		}

		bool usePIP = false;
		bool playersFound = false;
		// If the activator is not a known player, the code falls back to all players below.
		if ( m_affectTriggeringPlayerOnly && (m_triggerActivator != null) )
		{
			UserManager.Player player = m_userManager.GetPlayerFromGameObject( UserManager.PlayerKind.Any, m_triggerActivator );
			if ( player != null )
			{
				usePIP = usePIP || ( AddPointOfInterestObjects( m_triggerActivator, player.PlayerNumber ) != AddPointOfInterestObjectsReturn.AllTargetsAdded );
				playersFound = true;
			}

			m_triggerActivator = null;
		}

		if ( !playersFound )
		{
			using ( var numerator = m_userManager.GetPlayerEnumerator( UserManager.PlayerKind.Any ) )
			{
				while ( numerator.MoveNext() )
				{
					UserManager.Player player = numerator.Current;
					AddPointOfInterestObjectsReturn addPointOfInterestReturn = AddPointOfInterestObjects( player.PlayerGO, player.PlayerNumber );
					usePIP = usePIP || ( addPointOfInterestReturn != AddPointOfInterestObjectsReturn.AllTargetsAdded );
				}
			}
		}

		// Disallow on the camera type returns NotAllowed, which also counts as not all added, so
		// with Auto PIP the views are shown as PIP instead.
		if ((usePIP && (m_pipType == Type.Auto)) || (m_pipType == Type.Force))
		{
			foreach(CameraBase camera in m_cameras)
			{
				camera.gameObject.SetActive(true);
				m_usingPIPCameras = true;
			}
		}

		// For example, m_time 2 and m_pipHoldTime 3 gives 3 seconds of hold when PIP is used.
		m_timeToUse = m_usingPIPCameras ? Mathf.Max(m_time, m_pipHoldTime) : Mathf.Max(m_time, m_cameraPullHoldTime);

		// Setting WaitingOnGUI here lets OnDisable call Deactivate even when Update moves on to
		// Active immediately after.
		m_activeState = ActiveState.WaitingOnGUI;

		BlendCameras(false, 0);

		m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetFloat(0f));
		// The loop sound starts with Progress 0; BlendCameras and Deactivate later send 1.1 and
		// 2.1.
		m_audioManager.Play("UI_PIP", AudioManager.Category.SFX, true, PooledObject<AudioLocation>.GetInstance().Construct(true), false, m_audioClipInstance, null, 1, 1, m_audioParams);
	}

	enum AddPointOfInterestObjectsReturn
	{
		AllTargetsAdded,
		SomeTargetsNotAdded,
		NotAllowed
	}

	/// <summary>
	/// For each camera it adds the target as a point of interest for this player when it is close
	/// enough and on the same layer. Every target added is recorded so it can be removed later.
	/// Returns SomeTargetsNotAdded if any camera was skipped.
	/// </summary>
	AddPointOfInterestObjectsReturn AddPointOfInterestObjects(GameObject player, UserManager.PlayerNumber playerNumber)
	{
		if (m_cameraType == Type.Disallow)
		{
			return AddPointOfInterestObjectsReturn.NotAllowed;
		}

		bool someTargetsNotAdded = false;

		foreach(CameraBase camera in m_cameras)
		{
			GameObject cameraTarget = camera.GetTarget();
			if (IsTooFarToZoom(cameraTarget, player, m_furthestDistanceToStayInGameCamera))
			{
				someTargetsNotAdded = true;
			}
			else
			{
				GameCamera.AddPointOfInterest(cameraTarget, playerNumber);

				Helpers.AddToArray(ref m_cameraPointOfInterestObjects, new CameraPointOfInterestData() { m_cameraTarget = cameraTarget, m_player = player, m_playerNumber = playerNumber });
			}
		}

		return someTargetsNotAdded ? AddPointOfInterestObjectsReturn.SomeTargetsNotAdded : AddPointOfInterestObjectsReturn.AllTargetsAdded;
	}

	class CameraPointOfInterestData
	{
		public GameObject m_cameraTarget;
		public GameObject m_player;
		public UserManager.PlayerNumber m_playerNumber;
	};

	/// <summary>
	/// Disabling while still Waiting skips Deactivate because nothing has been added or enabled
	/// yet.
	/// </summary>
	void OnDisable()
	{
		m_numEnabledInstances--;

		if (m_activeState >= ActiveState.WaitingOnGUI)
		{
			Deactivate();
		}
	}

	/// <summary>
	/// The loop bound comes from m_cameras, which matches the array length Activate allocated.
	/// </summary>
	void OnDestroy()
	{
		if (m_renderTextures != null)
		{
			int cameraCount = m_cameras.Length;
			for ( int index = 0; index < cameraCount; index++ )
			{
				Destroy( m_renderTextures[index] );
			}
			m_renderTextures = null;
		}
	}

	/// <summary>
	/// Order: points of interest are removed and PIP cameras hidden before the HUD PIP is released;
	/// the sound's Progress is only updated when DisablePIP reports success.
	/// </summary>
	void Deactivate()
	{
		DisablePointsOfInterest();

		foreach(CameraBase cameraBase in m_cameras)
		{
			if(cameraBase != null)
			{
				cameraBase.gameObject.SetActive(false);
			}
		}

		if ((m_HUDGlobal != null) && m_HUDGlobal.DisablePIP(m_pipId))
		{
			m_audioManager.SetAudioParameter(m_audioClipInstance, "Progress", new AudioParameterValue().SetFloat(2.1f));
		}

		m_activeState = ActiveState.Inactive;
		m_numActiveInstances--;
	}

	void Update()
	{
		switch (m_activeState)
		{
		case ActiveState.Inactive:
			break;

		case ActiveState.Waiting:
			// Instances limited to the triggering player activate at once. Others wait until no
			// instance is active and the HUD, if present, is initialised with its PIP fully out.
			if (m_affectTriggeringPlayerOnly || ((m_numActiveInstances == 0) && ((m_HUDGlobal == null) || (m_HUDGlobal.initialised && (m_HUDGlobal.GetPIPState() == HUDGlobal.PIPState.Out)))))
			{
				Activate();

				if (m_usingPIPCameras)
				{
					if(m_HUDGlobal != null)
					{
						// StartBlending is the callback that moves the state from WaitingOnGUI to
						// Active; without a HUD the code skips PIP and goes straight to Active.
						m_pipId = m_HUDGlobal.EnablePIP(StartBlending);
					}
					else
					{
						Debug.LogError("Don't have a UI canvas to do PIP cameras with");
						m_activeState = ActiveState.Active;
						m_activeTime = 0.0f;
						m_usingPIPCameras = false;
					}
				}
				else
				{
					m_activeState = ActiveState.Active;
					m_activeTime = 0.0f;
				}
			}
			break;

		case ActiveState.WaitingOnGUI:
			break;

		case ActiveState.Active:
			{
				m_activeTime += Time.deltaTime;

				// Example: hold 2 with 0.5 blend each way gives 3 seconds; at 2.7 seconds
				// blendingOutTime is 0.2 and the blend-out factor is 1 - 0.2/0.5 = 0.6.
				float blendTime = m_timeToUse + m_blendInTime + m_blendOutTime;

				if (m_activeTime < blendTime)
				{
					// Sort blending times... 
					float maxBlendInTime = blendTime - m_blendOutTime;
					// Jumping the timer to the blend-out start shortens only the hold; the
					// blend-out still runs its full length.
					if ((m_numEnabledInstances > 1) && (maxBlendInTime > m_activeTime))
					{
						// More than one active instance is not really supported, so start blending out to avoid double blending
						m_activeTime = maxBlendInTime;
					}

					float blendingOutTime = m_activeTime - maxBlendInTime;

					bool blendingOut = blendingOutTime >= 0;

					BlendCameras(blendingOut, blendingOut ? blendingOutTime : m_activeTime);

					// If we're blending out...
					if ( blendingOut )
					{
						// Disable automatic cameras immediately so that other active cameras can immediately take control
						DisablePointsOfInterest();
					}
				}
				else
				{
					// At timer 0 every camera's blend factor is 0 as long as delays are
					// non-negative, so all PIP cameras are hidden before the object disables
					// itself.
					BlendCameras(false, 0);
					gameObject.SetActive(false);
				}

				int numObjects = m_cameraPointOfInterestObjects.Length;
				// After a removal i is not advanced and numObjects shrinks, so the entry now at i
				// is checked next.
				for (int i = 0; i < numObjects;)
				{
					if ((m_cameraPointOfInterestObjects[i].m_player == null) || IsTooFarToZoom(m_cameraPointOfInterestObjects[i].m_cameraTarget, m_cameraPointOfInterestObjects[i].m_player, m_furthestDistanceToStayInGameCameraAfterTriggering))
					{
						GameCamera.RemovePointOfInterest(m_cameraPointOfInterestObjects[i].m_cameraTarget, m_cameraPointOfInterestObjects[i].m_playerNumber);
						Helpers.RemoveFromArrayMaintainOrder(ref m_cameraPointOfInterestObjects, i);
						numObjects--;
					}
					else
					{
						i++;
					}
				}

				break;
			}
		}
	}

	void DisablePointsOfInterest()
	{
		// Clears every recorded point of interest from GameCamera and empties the list, so a
		// second call does nothing.
		int numObjects = m_cameraPointOfInterestObjects.Length;
		for (int i = 0; i < numObjects; ++i)
		{
			GameCamera.RemovePointOfInterest(m_cameraPointOfInterestObjects[i].m_cameraTarget, m_cameraPointOfInterestObjects[i].m_playerNumber);
		}
		Array.Resize(ref m_cameraPointOfInterestObjects, 0);
	}

	/// <summary>
	/// Returns the texture for the HUD to display only on the first call after Activate; any later
	/// call gets null and leaves the state unchanged.
	/// </summary>
	Texture StartBlending()
	{
		if (m_activeState == ActiveState.WaitingOnGUI)
		{
			m_activeState = ActiveState.Active;
			m_activeTime = 0.0f;
			return m_renderTextures[m_currentRenderTexture];
		}
		return null;
	}

	/// <summary>
	/// Does nothing unless PIP cameras are in use. It also restarts the loop sound when it has
	/// stopped.
	/// </summary>
	void BlendCameras(bool blendingOut, float timer)
	{
		if (m_usingPIPCameras)
		{
			if (m_audioClipInstance != null && !m_audioManager.IsPlaying(m_audioClipInstance))
			{
				m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetFloat(1.1f));
				m_audioManager.Play("UI_PIP", AudioManager.Category.SFX, true, PooledObject<AudioLocation>.GetInstance().Construct(true), false, m_audioClipInstance, null, 1, 1, m_audioParams);
			}

			bool needToHideOtherCamerasBeforePIP = false;
			int cameraCount = m_cameras.Length;
			// Walks from the last camera down; the first camera with a positive blend factor is
			// shown and every lower-index camera is disabled.
			for (int index = cameraCount - 1; index >= 0; index--)
			{
				Camera camera = m_cameras[index].GetCamera();

				if (needToHideOtherCamerasBeforePIP)
				{
					camera.enabled = false;
				}
				else
				{
					float delay = (index < m_perCameraDelay.Length) ? m_perCameraDelay[index] : m_defaultCameraDelay;

					// Each camera waits delay times (index + 1): with delays of 0.5 and a 0.5
					// blend-in, camera 1 starts at 1.0 s and reaches half size at 1.25 s.
					float effectiveTimer = Mathf.Max(0.0f, timer - (delay * (index + 1)));

					// Blending out ignores delays, so every camera gets the same factor and the
					// highest index stays visible.
					float lerpParam = blendingOut ? Mathf.Clamp(1.0f - (timer / m_blendOutTime), 0.0f, 1.0f) : Mathf.Clamp(effectiveTimer / m_blendInTime, 0.0f, 1.0f);
					if (lerpParam > 0.0f)
					{
						camera.enabled = true;
						camera.rect = new Rect(Mathf.Lerp(m_fromCameraRect[index].x, m_toCameraRect[index].x, lerpParam),
	       				                        Mathf.Lerp(m_fromCameraRect[index].y, m_toCameraRect[index].y, lerpParam),
	       				                        Mathf.Lerp(m_fromCameraRect[index].width, m_toCameraRect[index].width, lerpParam),
	       				                        Mathf.Lerp(m_fromCameraRect[index].height, m_toCameraRect[index].height, lerpParam));
	
						// When a different camera becomes the visible one, the HUD is switched to
						// its render texture.
						if (index != m_currentRenderTexture)
						{
							m_currentRenderTexture = index;
							if(m_HUDGlobal != null)
							{
								m_HUDGlobal.ChangePIPTexture(m_pipId, m_renderTextures[m_currentRenderTexture]);
							}
						}
	
						// The reason text is shown during blend-in and cleared during blend-out,
						// and is only sent when it changes.
						if(m_HUDGlobal != null)
						{
							if(!blendingOut)
							{
								if(m_currentReason != m_pipReason)
								{
									m_HUDGlobal.ChangePIPReason(m_pipId, m_pipReason);
									m_currentReason = m_pipReason;
								}
							}
							else
							{
								if(m_currentReason != LocalisationID.EMPTY_STRING)
								{
									m_HUDGlobal.ChangePIPReason(m_pipId, LocalisationID.EMPTY_STRING);
									m_currentReason = LocalisationID.EMPTY_STRING;
								}
							}
						}
	
						needToHideOtherCamerasBeforePIP = true;
					}
					else
					{
						camera.enabled = false;
					}
				}
			}
		}
	}
}
