using System.Collections.Generic;
using Sony.NP;

/// <summary>
/// PSN profiles of other users (by NP id or online id), fetched on request and answered on the
/// next Update. This build has no PSN profile service, so every fetch ends in an error.
/// </summary>
public class SonyNpUser
{
	public class CachedUserProfile
	{
		public string onlineID;
		public bool isOfficiallyVerified;
	}

	private readonly Dictionary<string, CachedUserProfile> m_remoteProfiles = new Dictionary<string, CachedUserProfile>();
	private bool m_requestPending;

	public bool GotRemoteUserProfile { get; private set; }
	public bool GotRemoteUserProfiles { get; private set; }
	public bool ErrorGettingRemoteUserProfiles { get; private set; }

	public void Update()
	{
		if (m_requestPending)
		{
			m_requestPending = false;
			ErrorGettingRemoteUserProfiles = true;
		}
	}

	public ErrorCode RequestRemoteUserProfileForNpID(byte[] remoteNpID)
	{
		return StartRequest();
	}

	public ErrorCode RequestRemoteUserProfileForOnlineIDs(string[] onlineIDs)
	{
		return StartRequest();
	}

	private ErrorCode StartRequest()
	{
		GotRemoteUserProfile = false;
		GotRemoteUserProfiles = false;
		ErrorGettingRemoteUserProfiles = false;
		m_requestPending = true;
		return ErrorCode.SCE_NP_COMMON_ERROR_OK;
	}

	public bool TryGetIsOfficiallyVerified(string onlineID, out bool isOfficiallyVerified)
	{
		CachedUserProfile profile = null;
		bool known = onlineID != null && m_remoteProfiles.TryGetValue(onlineID, out profile);
		isOfficiallyVerified = known && profile.isOfficiallyVerified;
		return known;
	}

	/// <summary>
	/// The signed-in user's own profile for a controller, once fetched; none is here.
	/// </summary>
	public bool GetCachedUserProfile(int controllerIndex, out CachedUserProfile userProfile)
	{
		userProfile = null;
		return false;
	}
}
