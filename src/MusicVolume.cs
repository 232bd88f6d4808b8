/*
 * Plays a named music clip while the local lead player is inside this object's trigger colliders,
 * and fades it out when they leave. Awake routes trigger events for every collider on the object
 * through an OnTriggerEnterExitFilter. Start looks up the user and music managers. The filtered
 * callbacks then start or stop the music through the manager, using the clip instance kept in
 * m_audioClip.
 */
using UnityEngine;

public class MusicVolume : MonoBehaviour
{
	public string m_clipName;

	[Range(0f, 1f)]
	public float m_volumeMultiplier = MusicManager.m_defaultVolumeMultiplier;

	[Range(0f, 1f)]
	public float m_pausedVolumeMultiplier = MusicManager.m_defaultPausedVolumeMultiplier;

	public float m_fadeInTime;

	public float m_fadeOutTime;

	private UserManager m_userManager;

	private MusicManager m_musicManager;

	/// <summary>
	/// Holds the instance that StartMusic returns, so exit and OnDisable stop that same playback.
	/// It starts as an unplayed instance so OnDisable has something to pass before anyone has
	/// entered.
	/// </summary>
	private AudioClipInstance m_audioClip = new AudioClipInstance();

	private void Awake()
	{
		Collider[] components = GetComponents<Collider>();
		OnTriggerEnterExitFilter onTriggerEnterExitFilter = base.gameObject.AddComponent<OnTriggerEnterExitFilter>();
		onTriggerEnterExitFilter.Init("MusicVolume", components, FilteredOnTriggerEnter, FilteredOnTriggerExit);
	}

	private void Start()
	{
		m_userManager = UserManager.Instance;
		Debug.LogError("Doing a GameObject.Find to get the Music Manager because we only have the Simple one in game now. MusicVolume script won't actually work unless we switch back, or add support for it to SimpleMusicManager");
		m_musicManager = Object.FindObjectOfType<MusicManager>();
	}

	private void OnDisable()
	{
		if (m_musicManager != null)
		{
			// Disabling cuts the music with zero fade instead of using m_fadeOutTime.
			m_musicManager.StopMusic(m_audioClip, 0f);
		}
	}

	private void FilteredOnTriggerEnter(Collider collider)
	{
		// With no players of any kind there is no lead player to compare against, so the event is
		// ignored.
		if (m_userManager.GetNumPlayers(UserManager.PlayerKind.Any) <= 0)
		{
			return;
		}
		UserManager.Player localLeadPlayer = m_userManager.GetLocalLeadPlayer();
		UserManager.Player playerFromGameObject = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
		// Other local players and remote players entering the volume do not start music.
		if (playerFromGameObject != null && playerFromGameObject == localLeadPlayer)
		{
			m_audioClip = m_musicManager.StartMusic(m_clipName, m_volumeMultiplier, m_pausedVolumeMultiplier, m_fadeInTime);
		}
	}

	private void FilteredOnTriggerExit(Collider collider)
	{
		if (m_userManager.GetNumPlayers(UserManager.PlayerKind.Any) <= 0)
		{
			return;
		}
		UserManager.Player localLeadPlayer = m_userManager.GetLocalLeadPlayer();
		UserManager.Player playerFromGameObject = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
		if (playerFromGameObject != null && playerFromGameObject == localLeadPlayer)
		{
			m_musicManager.StopMusic(m_audioClip, m_fadeOutTime);
		}
	}
}
