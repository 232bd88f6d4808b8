using System.Collections.Generic;

/// <summary>
/// A platform's social sign-in and friends list, used by NetGaeSocialManager.
/// </summary>
public interface NetGaeISocialImpl
{
	void Init();
	void Login();
	List<NetGaeSocialManager.Friend> GetFriendsList();
}
