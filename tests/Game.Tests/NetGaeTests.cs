using System;
using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using Xunit;

// The game server jobs after log-in (friends, known accounts, player levels) against the game server stand-in.
public class NetGaeTests : IDisposable
{
	readonly GameHttpServer.Server m_server = new GameHttpServer.Server();
	readonly HttpClient m_client = new HttpClient();
	readonly string m_steamUser = Steamworks.SteamUser.GetSteamID().ToString();
	int m_logins;

	public NetGaeTests()
	{
		GameBoot.StartServerRun();
		m_server.Start(GameBoot.FreeLoopbackPort());
		NetGaeLoginManager.OnLoginSuccess += OnLogin;
	}

	public void Dispose()
	{
		NetGaeLoginManager.OnLoginSuccess -= OnLogin;
		GameBoot.EndServerRun();
		m_server.Stop();
		m_client.Dispose();
	}

	void OnLogin(object sender, EventArgs args) { m_logins++; }

	void StartGameAndLogIn()
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		Bootstrap.CmdLineOptions.ServerAddress = m_server.Address;
		Assert.True(GameBoot.RunUntilServed(() => m_logins > 0), "no login");
	}

	string Send(HttpMethod method, string path, Dictionary<string, string> form = null)
	{
		HttpRequestMessage request = new HttpRequestMessage(method, m_server.Address + path);
		if (form != null)
		{
			request.Content = new FormUrlEncodedContent(form);
		}
		// Sends synchronously and blocks on the body, so each call returns the server's reply
		// text.
		return m_client.Send(request).Content.ReadAsStringAsync().Result;
	}

	string ServerLogin(string platform, string user)
	{
		string reply = Send(HttpMethod.Post, "/loginb64", new Dictionary<string, string> { { "ath", GameBoot.Enc(platform) }, { "unm", GameBoot.Enc(user) }, { "pwd", GameBoot.Enc(user) } });
		// The reply is JSON with the player id under data.playerid; a different shape throws here.
		return (string)((IDictionary<string, object>)((IDictionary<string, object>)MiniJSON.Json.Deserialize(reply))["data"])["playerid"];
	}

	[Fact]
	public void TheFriendsMirrorDropsAServerFriendTheSteamUserNoLongerHas()
	{
		string pid = ServerLogin("steam", m_steamUser);
		// A second account on the server, which must not show up in the game's own login player
		// list.
		ServerLogin("windows", "Someone");
		// Adds a friend "Gone" on the server that the local Steam user does not have.
		Send(HttpMethod.Post, "/friendsb64/" + pid, new Dictionary<string, string> { { "ath", GameBoot.Enc("steam") }, { "unm", GameBoot.Enc("Gone") }, { "pwd", GameBoot.Enc("Gone") } });
		// The server keeps fields encoded, so replies are searched for the encoded name.
		Assert.Contains(GameBoot.Enc("Gone"), Send(HttpMethod.Get, "/friendsb64/" + pid + "?ath=" + GameBoot.Enc("steam")));

		StartGameAndLogIn();
		Assert.Single(NetGaeLoginManager.Instance.GaeLoginPlayerList);
		// The game's friend sync must remove "Gone" from the server's list.
		Assert.True(GameBoot.RunUntilServed(() => !Send(HttpMethod.Get, "/friendsb64/" + pid + "?ath=" + GameBoot.Enc("steam")).Contains(GameBoot.Enc("Gone"))), "friend kept");
	}

	[Fact]
	public void APlayerLevelSessionIsUploadedUnderThePlayersId()
	{
		StartGameAndLogIn();
		// The session text is stored as given; the check only looks for "doors" in what the server
		// returns.
		NetGaePlayerLevelManager.Instance.UploadPlayerLevelSessionData("Museum", "{\"doors\":[1,2]}");
		string path = "/player/" + NetGaeLoginManager.Instance.GetLoginID + "/level?plname=Museum";
		Assert.True(GameBoot.RunUntilServed(() => Send(HttpMethod.Get, path).Contains("doors")), "not uploaded");
	}
}
