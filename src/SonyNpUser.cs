using System.Collections.Generic;
using Sony.NP;

/// <summary>
/// PSN profiles: the signed-in user's own and other users' (by NP id or online id), asked of the
/// NP toolkit one at a time and kept as the toolkit reports them.
/// </summary>
public class SonyNpUser
{
	public class CachedUserProfile
	{
		public string onlineID;
		public bool isOfficiallyVerified;
	}

	private readonly Dictionary<string, CachedUserProfile> m_remoteProfiles = new Dictionary<string, CachedUserProfile>();
	private readonly Queue<string> m_onlineIDsToRequest = new Queue<string>();
	private CachedUserProfile m_userProfile;
	private bool m_waitingForProfile;
	private bool m_requestingOnlineIDs;

	public bool GotRemoteUserProfile { get; private set; }
	public bool GotRemoteUserProfiles { get; private set; }
	public bool ErrorGettingRemoteUserProfiles { get; private set; }

	public SonyNpUser()
	{
		User.OnGotUserProfile += OnGotUserProfile;
		User.OnGotRemoteUserProfile += OnGotRemoteUserProfile;
	}

	/// <summary>
	/// Asks for the next online id once the toolkit is free (it fetches one profile at a time, the
	/// own one included).
	/// </summary>
	public void Update()
	{
		if (!m_waitingForProfile && m_onlineIDsToRequest.Count > 0 && !User.IsUserProfileBusy)
		{
			Requested(User.RequestRemoteUserProfileForOnlineID(m_onlineIDsToRequest.Dequeue()));
		}
	}

	public ErrorCode RequestRemoteUserProfileForNpID(byte[] remoteNpID)
	{
		StartRequest(false);
		return Requested(User.RequestRemoteUserProfileForNpID(remoteNpID));
	}

	public ErrorCode RequestRemoteUserProfileForOnlineIDs(string[] onlineIDs)
	{
		StartRequest(true);
		foreach (string onlineID in onlineIDs)
		{
			m_onlineIDsToRequest.Enqueue(onlineID);
		}
		if (m_onlineIDsToRequest.Count == 0)
		{
			GotRemoteUserProfiles = true;
			return ErrorCode.SCE_NP_COMMON_ERROR_OK;
		}
		if (User.IsUserProfileBusy)
		{
			return ErrorCode.SCE_NP_COMMON_ERROR_OK;
		}
		return Requested(User.RequestRemoteUserProfileForOnlineID(m_onlineIDsToRequest.Dequeue()));
	}

	private void StartRequest(bool onlineIDs)
	{
		GotRemoteUserProfile = false;
		GotRemoteUserProfiles = false;
		ErrorGettingRemoteUserProfiles = false;
		m_requestingOnlineIDs = onlineIDs;
		m_onlineIDsToRequest.Clear();
	}

	/// <summary>
	/// A request the toolkit refuses ends the whole request in an error.
	/// </summary>
	private ErrorCode Requested(ErrorCode result)
	{
		if (result == ErrorCode.SCE_NP_COMMON_ERROR_OK)
		{
			m_waitingForProfile = true;
		}
		else
		{
			m_onlineIDsToRequest.Clear();
			ErrorGettingRemoteUserProfiles = true;
		}
		return result;
	}

	private void OnGotUserProfile(Messages.PluginMessage msg)
	{
		User.UserProfile profile = User.GetCachedUserProfile();
		m_userProfile = new CachedUserProfile { onlineID = profile.onlineID };
	}

	private void OnGotRemoteUserProfile(Messages.PluginMessage msg)
	{
		if (!m_waitingForProfile)
		{
			return;
		}
		m_waitingForProfile = false;
		User.RemoteUserProfile profile = User.GetCachedRemoteUserProfile();
		m_remoteProfiles[profile.onlineID] = new CachedUserProfile { onlineID = profile.onlineID, isOfficiallyVerified = profile.isOfficiallyVerified };
		if (!m_requestingOnlineIDs)
		{
			GotRemoteUserProfile = true;
		}
		else if (m_onlineIDsToRequest.Count == 0)
		{
			GotRemoteUserProfiles = true;
		}
	}

	public bool TryGetIsOfficiallyVerified(string onlineID, out bool isOfficiallyVerified)
	{
		CachedUserProfile profile = null;
		bool known = onlineID != null && m_remoteProfiles.TryGetValue(onlineID, out profile);
		isOfficiallyVerified = known && profile.isOfficiallyVerified;
		return known;
	}

	/// <summary>
	/// The signed-in user's own profile, once fetched; the toolkit signs in the first controller's
	/// user only.
	/// </summary>
	public bool GetCachedUserProfile(int controllerIndex, out CachedUserProfile userProfile)
	{
		userProfile = (controllerIndex == 0) ? m_userProfile : null;
		return userProfile != null;
	}
}
