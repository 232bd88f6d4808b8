using Sony.NP;

/// <summary>
/// The PSN friends list (requested, answered on the next Update) and the rich-presence text.
/// </summary>
public class SonyNpFriends
{
	private bool m_requestPending;

	public bool GotFriendsList { get; private set; }
	private string m_presence;

	public void Update()
	{
		if (m_requestPending)
		{
			m_requestPending = false;
			GotFriendsList = true;
		}
	}

	public ErrorCode RequestFriendsList()
	{
		GotFriendsList = false;
		m_requestPending = true;
		return ErrorCode.SCE_NP_COMMON_ERROR_OK;
	}

	public ErrorCode SetOnlinePresence(string text)
	{
		m_presence = text;
		return ErrorCode.SCE_NP_COMMON_ERROR_OK;
	}

	public ErrorCode ClearPresence()
	{
		m_presence = null;
		return ErrorCode.SCE_NP_COMMON_ERROR_OK;
	}
}
