using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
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
		EngineLoop.Reset();
		ResetOncePerRunFlags();
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		m_server.Start(port);
		NetGaeLoginManager.OnLoginSuccess += OnLogin;
	}

	public void Dispose()
	{
		NetGaeLoginManager.OnLoginSuccess -= OnLogin;
		EngineLoop.Reset();
		ResetOncePerRunFlags();
		Bootstrap.CmdLineOptions.ServerAddress = TestSettings.NoServer;
		NetConfig.MadeOnlineOrOfflineChoice = false;
		m_server.Stop();
		m_client.Dispose();
	}

	static void ResetOncePerRunFlags()
	{
		typeof(NetGaeLoginManager).GetField("m_gaeLoginStarted", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		typeof(NetGaeLoginManager).Assembly.GetType("SteamManager").GetField("s_EverInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	void OnLogin(object sender, EventArgs args) { m_logins++; }

	void StartGameAndLogIn()
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		Bootstrap.CmdLineOptions.ServerAddress = m_server.Address;
		Assert.True(RunUntil(() => m_logins > 0), "no login");
	}

	static bool RunUntil(Func<bool> done, int maxFrames = 2000)
	{
		for (int i = 0; i < maxFrames && !done(); i++)
		{
			EngineLoop.RunFrame();
			Thread.Sleep(5);
		}
		return done();
	}

	static string Enc(string s) { return Convert.ToBase64String(Encoding.ASCII.GetBytes(s)); }

	string Send(HttpMethod method, string path, Dictionary<string, string> form = null)
	{
		HttpRequestMessage request = new HttpRequestMessage(method, m_server.Address + path);
		if (form != null)
		{
			request.Content = new FormUrlEncodedContent(form);
		}
		return m_client.Send(request).Content.ReadAsStringAsync().Result;
	}

	string ServerLogin(string platform, string user)
	{
		string reply = Send(HttpMethod.Post, "/loginb64", new Dictionary<string, string> { { "ath", Enc(platform) }, { "unm", Enc(user) }, { "pwd", Enc(user) } });
		return (string)((IDictionary<string, object>)((IDictionary<string, object>)MiniJSON.Json.Deserialize(reply))["data"])["playerid"];
	}

	[Fact]
	public void TheFriendsMirrorDropsAServerFriendTheSteamUserNoLongerHas()
	{
		string pid = ServerLogin("steam", m_steamUser);
		ServerLogin("windows", "Someone");
		Send(HttpMethod.Post, "/friendsb64/" + pid, new Dictionary<string, string> { { "ath", Enc("steam") }, { "unm", Enc("Gone") }, { "pwd", Enc("Gone") } });
		Assert.Contains(Enc("Gone"), Send(HttpMethod.Get, "/friendsb64/" + pid + "?ath=" + Enc("steam")));

		StartGameAndLogIn();
		Assert.Single(NetGaeLoginManager.Instance.GaeLoginPlayerList);
		Assert.True(RunUntil(() => !Send(HttpMethod.Get, "/friendsb64/" + pid + "?ath=" + Enc("steam")).Contains(Enc("Gone"))), "friend kept");
	}

	[Fact]
	public void APlayerLevelSessionIsUploadedUnderThePlayersId()
	{
		StartGameAndLogIn();
		NetGaePlayerLevelManager.Instance.UploadPlayerLevelSessionData("Museum", "{\"doors\":[1,2]}");
		string path = "/player/" + NetGaeLoginManager.Instance.GetLoginID + "/level?plname=Museum";
		Assert.True(RunUntil(() => Send(HttpMethod.Get, path).Contains("doors")), "not uploaded");
	}
}
