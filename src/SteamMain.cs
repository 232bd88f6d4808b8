/*
 * Unity component that acts as a singleton access point for Steam features. It creates the invite
 * handler in Start and pumps it every frame. On every frame it also tries to preload profile slot
 * 0 under the local user's Steam ID once profile persistence is available.
 */
using UnityEngine;
using Steamworks;

public class SteamMain : MonoBehaviour {
    public SteamInvites m_SteamInvites { get; private set; }
	private static SteamMain m_instance = null;

	//Singleton
	public static SteamMain Instance {
		get { return m_instance; }
	}

	private ProfilePersistence m_profilePersistence;

	public void Awake()
	{
		// A second instance logs an error and leaves the first one as Instance.
		if (m_instance != null)
		{
			Debug.LogError("More than one SteamMain instance has been created, it expects to be a singleton.", this);
			return;
		}
		m_instance = this;
	}

    // Use this for initialization
    void Start ()
    {
        m_SteamInvites = new SteamInvites();
    }
	
	// Update is called once per frame
	void Update ()
    {
        m_SteamInvites.Update();
		PreLoadPersistentProfiles();
    }

	void PreLoadPersistentProfiles()
	{
		// The persistence object is looked up until it is found and then cached.
		if (m_profilePersistence == null)
		{
			m_profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		}
		
		if (m_profilePersistence != null)
		{
			if (SteamManager.Initialized)
			{
				CSteamID steamID = SteamUser.GetSteamID();
				// This runs every frame while Steam is initialised, not just once.
				m_profilePersistence.PreLoadProfile(0, steamID.ToString());
			}
		}
	}
}
