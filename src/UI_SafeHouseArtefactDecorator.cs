/*
 * Safe-house decorator that shows how many artefacts the local lead player has collected across
 * the configured missions, as a count out of three. The trigger filter's enter and exit callbacks
 * fade the decorator and track local players. The first entry computes the count, and later
 * changes to the room's safe-house customisation property recompute it. When the lead player
 * enters offline, or any local player enters on the master client online, a one-time voice clip
 * may play while the player's controls are locked with an empty action map. Update pops that map
 * once the clip stops.
 */
using UnityEngine;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using ExtensionMethods;

public class UI_SafeHouseArtefactDecorator : UI_Decorator
{
	/// <summary>
	/// Fixed denominator of the displayed count.
	/// </summary>
	private const int m_totalArtifacts = 3;

	public string[] m_missions;

	public bool		m_interactive						= true;
	public string	m_allCollectedAudioClip;

	private bool	m_textSet;
	private bool	m_started;
	private int		m_collectedArtifacts;

	private HashSet<UserManager.Player> m_playersInTrigger	= new HashSet<UserManager.Player>();
	private AudioClipInstance			m_audioClipInstance = new AudioClipInstance();

	private AudioManager			m_audioManager;
	private UserManager.Player		m_playerWithControlsLocked;
	/// <summary>
	/// Key returned by PushActiveMap, needed to pop exactly that map when the clip ends.
	/// </summary>
	private long					m_lockedControlsMapKey;

	private string m_FirstTimeCollectedClip = "VO_RonnieFirstAntique";

	private void Awake()
	{
		var triggers = GetComponents<Collider>();
		gameObject.AddComponent<OnTriggerEnterExitFilter>().Init(
			"UI_SafeHouseArtefactDecorator",
			triggers,
			FilteredOnTriggerEnter,
			FilteredOnTriggerExit);

		m_useLargerDecorators = true;
	}

	protected override void Start()
	{
		base.Start();

		// Subscribing here and again in OnEnable (only after Start has run) covers both the first
		// enable and any later re-enable after OnDisable unsubscribed.
		NetRoomGameView.Instance.OnSafeHouseCustomisationsPropertyChanged += OnSafeHouseCustomisationsPropertyChanged;
		m_started = true;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (m_started)
		{
			NetRoomGameView.Instance.OnSafeHouseCustomisationsPropertyChanged += OnSafeHouseCustomisationsPropertyChanged;
		}
	}

	protected override void OnDisable()
	{
		NetRoomGameView.Instance.OnSafeHouseCustomisationsPropertyChanged -= OnSafeHouseCustomisationsPropertyChanged;

		if (m_playerWithControlsLocked != null)
		{
		}

		base.OnDisable();
	}

	private void OnSafeHouseCustomisationsPropertyChanged(string value)
	{
		SetNumberOfArtefactsCollected();
	}

	private void Compute()
	{
		// Reset first so the total is zero when there is no lead player; otherwise it sums
		// collectedArtifacts over every mission in m_missions. For example, missions with 1 and 2
		// collected give 3.
		m_collectedArtifacts = 0;
		UserManager userManager = UserManager.Instance;
		UserManager.Player player = userManager.GetLocalLeadPlayer(true);
		if(player != null)
		{
			MissionDB missionDB = null;
			var bootstrap = Bootstrap.Instance;
			if (bootstrap != null)
			{
				missionDB = bootstrap.missionDB;
			}
			foreach (var mission in m_missions)
			{
				var missionCompletionData = MissionCompletion.CalculateMissionCompletionData(userManager, missionDB, player, mission);
				m_collectedArtifacts += missionCompletionData.collectedArtifacts;
			}
		}
	}

	private void FilteredOnTriggerEnter(Collider collider)
	{
		// Entries are ignored while the always-on decorator is hidden, but exits are not, so a
		// player already inside can still leave the set.
		if (!m_alwaysOnDecoratorHidden && collider.CompareTag("Player"))
		{
			SetTextIfNotSet();

			var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
			if(player != null)
			{
				FadeDecoratorIn();
				m_playersInTrigger.Add(player);
				m_showHighlight = true;

				// Only one machine decides on the voice line: offline, the local lead player;
				// online, the master client.
				if ((!NetManager.NetOnlineMode && player == m_userManager.GetLocalLeadPlayer(false)) ||
					(NetManager.NetOnlineMode && NetManager.isMasterClient))
				{
					m_audioManager = (AudioManager)PersistentScripts.AudioManager;
					// The first mission's name keys the heard-first-artefact flag for both clips.
					string mission = m_missions[0] != null ? m_missions[0] : string.Empty;
					// The first-time clip needs the flag unset, fewer than all three artefacts
					// collected, and a VO volume above zero. Both clips require that volume, so
					// muted VO never locks controls.
					if (!player.PlayerStats.GetHeardFirstArtifactVO(mission) && m_collectedArtifacts != 3 && m_audioManager.GetUserVolume(AudioManager.Category.VO) != 0)
					{
                        m_audioManager.Play(m_FirstTimeCollectedClip, AudioManager.Category.VO, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, m_audioClipInstance);
						player.PlayerStats.SetHeardFirstArtifactVO(mission);
						// Pushing the Null action map locks the player's controls until Update
						// sees the clip has stopped.
						m_lockedControlsMapKey = player.PlayerControls.PushActiveMap(PlayerControls.ActionMap.Null, 30);
						m_playerWithControlsLocked = player;
					}
					else if (m_collectedArtifacts == 3 && !string.IsNullOrEmpty(m_allCollectedAudioClip) && m_audioManager.GetUserVolume(AudioManager.Category.VO) != 0)
					{
						// The all-collected clip plays once per mission set, tracked by a profile
						// key built from m_missions. It also sets the first-time flag, so that
						// clip cannot follow later.
						var artifactsCollectedKey = ProfileKeys.BuildArtifactSetCollectionNotifiedKey(m_missions);
						if (!player.PlayerStats.Profile.PlayerStats.GetBoolProfileValue(artifactsCollectedKey))
						{
							m_audioManager.Play(m_allCollectedAudioClip, AudioManager.Category.VO, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, m_audioClipInstance);
							player.PlayerStats.Profile.PlayerStats.SetProfileValue(artifactsCollectedKey, true);
							m_lockedControlsMapKey = player.PlayerControls.PushActiveMap(PlayerControls.ActionMap.Null, 30);
							m_playerWithControlsLocked = player;
							player.PlayerStats.SetHeardFirstArtifactVO(mission);
						}
					}
				}
			}
		}
	}

	private void FilteredOnTriggerExit(Collider collider)
	{
		if (collider.CompareTag("Player"))
		{
			var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
			if(player != null)
			{
				FadeDecoratorOut();
				m_playersInTrigger.Remove(player);
				m_showHighlight = false;
			}
		}
	}

	private void SetTextIfNotSet()
	{
		if (!m_textSet)
		{
			SetNumberOfArtefactsCollected();
		}
	}

	private void SetNumberOfArtefactsCollected()
	{
		m_textSet = true;
		Compute();
		// Online clients still compute the count but leave the text alone;
		// UpdateDecoratorArtifactsCollectedText can set it directly instead.
		if (NetManager.offlineMode || NetManager.isMasterClient)
		{
			m_decoratorCollectedText = m_collectedArtifacts + " / " + m_totalArtifacts;
		}
	}

	public void UpdateDecoratorArtifactsCollectedText(int numCollect)
	{
		m_decoratorCollectedText = numCollect + " / " + m_totalArtifacts;
	}

	protected override void Update2DDecorator(out bool isActivated, out bool isHighlighted, out bool isInteractive, out int cost)
	{
		isActivated = false;
		isHighlighted = false;

		cost = 0;
		isInteractive = m_interactive;
	}

	protected override void Update()
	{
		base.Update();
		if (m_playerWithControlsLocked != null)
		{
			// A missing or invalid clip instance counts as finished too.
			if (m_audioClipInstance == null || !m_audioClipInstance.Valid || !m_audioManager.IsPlaying(m_audioClipInstance))  // If audio clip has finished, restore player controls
			{
				m_playerWithControlsLocked.PlayerControls.PopActiveMap(m_lockedControlsMapKey);
				// Clearing the field stops the pop from repeating next frame.
				m_playerWithControlsLocked = null;
			}
		}
	}
}
