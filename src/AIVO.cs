/*
 * Chooses which voice-over line an AI speaks and keeps one line playing at a time. RequestPlayVO
 * resolves search lines from the AI director's session data on the authoritative client. It then
 * plays locally offline, or sends an RPC so all clients play the line. _RequestPlayVO weighs
 * priority against the current clip and hands the line to the VO manager. Health changes drive
 * damage, death and stun lines, and stop requests take the same offline-or-RPC route.
 */
using System;
using UnityEngine;
using static ItemKing;
public class AIVO : MonoBehaviour, IHealthListener
{
	// AI Components
	AI						m_ai				= null;
	VOManager				m_voManager			= null;
	AIDirector				m_aiDirector		= null;

	VOManager.VO			m_currentVO			= VOManager.VO.None;
	AudioClipInstance		m_currentVOClip		= new AudioClipInstance();

	public int	VOAudioType
	{
		get { return m_ai.VOAudioType; }
	}

	public bool IsNPC { get; private set; }

	/// <summary>
	/// Adds a step from the floored threat level. Threat 0 adds 1/8, threat 1.7 floors to 1 and
	/// adds 3/8, and threat 3 adds 7/8.
	/// </summary>
	public float	ClassVOForThreatLevel
	{
		get 
		{ 
			return m_ai.ClassVO + ((Mathf.FloorToInt(LevelData.musicThreatLevel) * 2) + 1) / 8.0f; // ClassVO tweaked to generate values between 0.0 and <1.0
		}
	}

	protected NetView m_netView;

	private void Awake()
	{
		m_ai				= gameObject.GetComponent<AI>();
		IsNPC				= m_ai is AINPC;
		m_netView			= gameObject.GetComponent<NetView>();
		if (m_netView == null)
		{
			Debug.LogErrorFormat(this, "AIVO.Awake : NetView component missing from {0}", gameObject.name);
		}
	}
	
	private void OnEnable()
	{
		if (m_ai != null)
		{
			// Registered on enable and removed on disable, so health changes are heard only while
			// the component is active.
			m_ai.GetHealthComponent().AddHealthChangeListener(this);
		}
		m_voManager			= (VOManager)GameLogic.VOManager;
		m_aiDirector		= (AIDirector)GameLogic.AIDirector;
	}

	private void OnDisable()
	{
		if (m_ai != null)
		{
			m_ai.GetHealthComponent().RemoveHealthChangeListener(this);
		}
		if (IsPlayingAnyVO())
		{
			// Stops the clip so nothing keeps playing for a disabled AI.
			StopCurrentVO();
		}
	}

	void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
	{
		// Branch order matters: death wins over damage, and damage wins over stun. A hit that both
		// hurts and stuns therefore plays only the damage line.
		if (health.Dead())
		{
			if (m_currentVOClip.Valid)
			{
				StopCurrentVO();
			}
			// Takedowns and deaths with no dealer stop the current line but request no death line
			// here.
			if (doneBy != null && damageType != DamageDealer.DamageType.QuietTakedown && damageType != DamageDealer.DamageType.LoudTakedown && damageType != DamageDealer.DamageType.QuietTakedownSeated && damageType != DamageDealer.DamageType.LoudTakedownSeated)
			{
				RequestPlayVO(VOManager.VO.DeathWeapon);
			}
		}
		else if (newHealth < oldHealth)
		{
			RequestPlayVO(VOManager.VO.Damage);
		}
		else if (stunTime > 0)
		{
			if (m_currentVOClip.Valid)
			{
				StopCurrentVO();
			}
			RequestPlayVO(VOManager.VO.Electrocuted);
		}
	}

	public bool IsPlayingAnyVO()
	{
		return m_currentVOClip.Valid;
	}

	public bool IsPlayingVO(VOManager.VO vo)
	{
		return m_currentVO == vo && m_currentVOClip.Valid;
	}

	/// <summary>
	/// Offline, the line is resolved and played locally. Online, only the owning client may send,
	/// and by default only as master client. The RPC targets all clients, this one included, so it
	/// plays here through the handler. Search resolution runs only on the sender, and receivers
	/// play the line already chosen.
	/// </summary>
	public void RequestPlayVO(VOManager.VO vo, int scenario = 0, bool mustBeMasterClient = true)
	{
		if (NetManager.offlineMode)
		{
			vo = PreCheckSearchVO(vo);
			if (vo != VOManager.VO.None)
			{
				_RequestPlayVO(vo, scenario);
			}
		}
		else if (!mustBeMasterClient || NetManager.isMasterClient)
		{
			if (m_netView != null && m_netView.isMine)
			{
				vo = PreCheckSearchVO(vo);
				if (vo != VOManager.VO.None)
				{
					// Scenario 0 uses the RPC without the extra byte.
					if (scenario == 0)
					{
						m_netView.RPC("RPC_RequestPlayVO", NetTargets.All, (byte)vo);
					}
					else
					{
						m_netView.RPC("RPC_RequestPlayVOWithScenario", NetTargets.All, (byte) vo, (byte) scenario);
					}
				}
			}
		}
	}

	[PunRPC] // NetStyle - Irregular (Isn't sent by master client - Will only be requested in offline or by master client)
	void RPC_RequestPlayVO(byte voAsByte)
	{
		// Bytes that match no defined VO value are dropped.
		if (Enum.IsDefined(typeof(VOManager.VO), (int)voAsByte))
		{
			_RequestPlayVO((VOManager.VO) voAsByte, 0);
		}
	}

	[PunRPC] // NetStyle - Irregular (Isn't sent by master client - Will only be requested in offline or by master client)
	void RPC_RequestPlayVOWithScenario(byte voAsByte, byte scenario)
	{
		if (Enum.IsDefined(typeof(VOManager.VO), (int)voAsByte))
		{
			_RequestPlayVO((VOManager.VO)voAsByte, scenario);
		}
	}

	/// <summary>
	/// Returns the line to play, or None to drop the request. A search start needs an active
	/// session and plays at most once per session; the flag is set before a variant is chosen. It
	/// becomes the seen-player line after player contact, combat, chase or stun, else body-found,
	/// else lights-out inside such a suspicious volume, else the request stands. A search end needs
	/// the search to be over and picks from the last session the same way, defaulting to
	/// suspicious.
	/// </summary>
	VOManager.VO PreCheckSearchVO( VOManager.VO vo )
	{
		if (m_aiDirector == null)
		{	// We're not going to let anything play the AI if we don't have director info at this point
			return VOManager.VO.None;
		}
		switch (vo)
		{
			case VOManager.VO.SearchStartSeenPlayer:
			case VOManager.VO.SearchStartSuspicious:
			case VOManager.VO.SearchStartStunned:
            case VOManager.VO.LightsOut:

				if (!m_aiDirector.CurrentlySearching(m_ai))
				{
					Debug.LogError("Asked to play search start VO for AI we don't have search session data for.");

					return VOManager.VO.None;
				}

				AIDirector.SearchSessionData localSearchSessionData = m_aiDirector.GetSearchSessionForAI(m_ai, true);

				if (localSearchSessionData.PlayedSearchStartedVO)
				{	// Only play a search start once per search session
					return VOManager.VO.None;
				}

				localSearchSessionData.PlayedSearchStartedVO = true;

				if (localSearchSessionData.ReactedToPlayerThisSearchSession || localSearchSessionData.BeenInCombatOrChaseThisSearchSession || localSearchSessionData.BeenStunnedThisSearchSession)
				{
					return VOManager.VO.SearchStartSeenPlayer;
				}

				if (localSearchSessionData.ReactedToBodyThisSearchSession)
				{
					return VOManager.VO.SearchStartBodyfound;
				}
                
                if (TrackingVolume<SuspiciousVolumeT>.TrackableInAnyVolume(m_ai, true, null))
                {
                    foreach (SuspiciousVolume suspiciousVolume in SuspiciousVolume.SuspiciousVolumes())
                    {
                        if (suspiciousVolume.IsLightsOutVolume && suspiciousVolume.TrackableInThisVolume(m_ai, true))
                        {
                            return VOManager.VO.LightsOut;
                        }
                    }
                }
				break;
			case VOManager.VO.SearchEndSeenPlayer:
			case VOManager.VO.SearchEndSuspicious:
			case VOManager.VO.SearchEndHeardSound:
				if (!m_aiDirector.CurrentlySearching(m_ai))
				{	// This isn't a critical stage (just reports what direction it came from) so just skip if we don't have any previous searching data
					AIDirector.SearchSessionData localSearchSessionDataAfterEnd = m_aiDirector.GetSearchSessionForAI(m_ai, false);   
					if (localSearchSessionDataAfterEnd == null)
					{
						return VOManager.VO.None;
					}
					if (localSearchSessionDataAfterEnd.ReactedToPlayerThisSearchSession || localSearchSessionDataAfterEnd.BeenInCombatOrChaseThisSearchSession || localSearchSessionDataAfterEnd.BeenStunnedThisSearchSession)
					{
						return VOManager.VO.SearchEndSeenPlayer;
					}					
					if (localSearchSessionDataAfterEnd.ReactedToBodyThisSearchSession)
					{
						return VOManager.VO.SearchEndBodyfound;
					}

					return VOManager.VO.SearchEndSuspicious;
				}
				// Search-end requests made while still searching are dropped.
				return VOManager.VO.None;
		}
		return vo;
	}

	// This is called by various stuff with any enum, check for this possibility and return valid VO as appropriate
	void _RequestPlayVO(VOManager.VO vo, int scenario)
	{
		// Death lines pass this flag to the VO manager and are logged if refused below.
		bool playedIfLowerPriority = false;

		switch (vo)
		{
			case VOManager.VO.DeathWeapon:
			case VOManager.VO.DeathLoudTakedown:
			case VOManager.VO.DeathQuietTakedown:
			case VOManager.VO.DeathLoudTakedownSeated:
			case VOManager.VO.DeathQuietTakedownSeated:
				playedIfLowerPriority = true;
				break;
		}

		bool playVO = true;
		if (m_currentVOClip.Valid)
		{
			// Only strictly higher priority replaces the current clip; equal priority, such as a
			// repeat of the same line, is refused.
			if (VOManager.GetPriority(vo) > VOManager.GetPriority(m_currentVO))
			{
				StopCurrentVO();
			}
			else
			{
				playVO = false;
			}
		}
		if (playVO)
		{
			// Set before the manager call so that later priority checks and stop requests compare
			// against this line.
			m_currentVO = vo;
			m_voManager.RequestPlayVO(vo, this, playedIfLowerPriority, m_currentVOClip, scenario);
		}
		else if (playedIfLowerPriority)
		{
			Debug.LogError("Requested Death VO: " + vo + " not played due to existing higher priority sound: " + m_currentVO);
		}
	}

	public void UpdateVO()
	{
		if (m_currentVOClip.Valid)
		{
			// Lets the manager update the clip's validity, which IsPlayingAnyVO and the priority
			// checks rely on.
			m_voManager.UpdateVOClipValidity(m_currentVOClip, this);
		}
	}

	/// <summary>
	/// Unlike play requests, an online stop always needs both master client and ownership.
	/// </summary>
	public void RequestStopVO(VOManager.VO vo)
	{
		if (NetManager.offlineMode)
		{
			_RequestStopVO(vo);
		}
		else if (NetManager.isMasterClient && m_netView != null && m_netView.isMine)
		{
			m_netView.RPC("RPC_RequestStopVO", NetTargets.All, (byte)vo);
		}
	}

	[PunRPC]
	void RPC_RequestStopVO(byte voAsByte)
	{
		if (Enum.IsDefined(typeof(VOManager.VO), (int)voAsByte))
		{
			_RequestStopVO((VOManager.VO)voAsByte);
		}
	}

	void _RequestStopVO(VOManager.VO vo)
	{
		// Stops only when the named line is the one playing, so a stale stop cannot cut off a
		// newer line.
		if (IsPlayingVO(vo))
		{
			StopCurrentVO();
		}
	}

	void StopCurrentVO()
	{
		m_voManager.RequestStopVO(m_currentVOClip, this);
	}
}
