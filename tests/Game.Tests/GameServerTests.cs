using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;

// The game's online services (NetGae*) against the game server stand-in (stubs/GameServer) on a free loopback port.
public class GameServerTests : IDisposable
{
	GameHttpServer.Server m_server = new GameHttpServer.Server();
	int m_port;
	/// <summary>
	/// The game logs in under the Steam ID as text, so login names and leaderboard names are
	/// checked against this string.
	/// </summary>
	readonly string m_steamUser = Steamworks.SteamUser.GetSteamID().ToString();
	int m_logins;

	public GameServerTests()
	{
		GameBoot.StartServerRun();
		// Kept so the refusal test can start a fresh server on the same port while the game keeps
		// the address it booted with.
		m_port = GameBoot.FreeLoopbackPort();
		m_server.Start(m_port);
		NetGaeLoginManager.OnLoginSuccess += OnLogin;
	}

	public void Dispose()
	{
		// The event is static; left subscribed, this instance would keep counting logins made by
		// later tests.
		NetGaeLoginManager.OnLoginSuccess -= OnLogin;
		GameBoot.EndServerRun();
		m_server.Stop();
	}

	void OnLogin(object sender, EventArgs args) { m_logins++; }

	// Boots the game pointed at the stand-in, as "-serverAddress <url>" does.
	void StartGame()
	{
		// Set before the component is added, because AddComponent runs the new component's Awake
		// at once.
		Bootstrap.CmdLineOptions.ServerAddress = m_server.Address;
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
	}

	[Fact]
	public void LogsInPostsAScoreAndReadsItBackInTheLeaderboard()
	{
		StartGame();
		Assert.True(GameBoot.RunUntilServed(() => m_logins > 0), "no login");
		Assert.Equal(m_steamUser, NetGaeLoginManager.Instance.GetLoginName);

		NetGaeLeaderboardManager lb = NetGaeLeaderboardManager.Instance;
		// Score 5000 and time 95500 must come back unchanged; as the only entry, the row ranks 1.
		lb.PostLeaderboardScoreWithTime(NetGaeConfig.GlobalID, false, 5000, 95500);
		List<NetGaeLeaderboardManager.LeaderboardRow> rows = null;
		Assert.True(GameBoot.RunUntilServed(() => (rows = lb.GetCachedLeaderBoard(NetGaeConfig.GlobalID, false, NetGaeLeaderboardManager.LBMode.PlayerRanked)).Count > 0), "no rows");

		NetGaeLeaderboardManager.LeaderboardRow row = Assert.Single(rows);
		Assert.Equal(NetGaeLoginManager.Instance.GetLoginID, row.PlayerId);
		Assert.Equal(m_steamUser, row.Name);
		Assert.Equal(5000, row.Score);
		Assert.Equal(95500, row.Time);
		Assert.Equal(1, row.Rank);
	}

	[Fact]
	public void AfterAHardcoreScoreTheSameMissionsNormalLeaderboardStillLoads()
	{
		StartGame();
		Assert.True(GameBoot.RunUntilServed(() => m_logins > 0), "no login");
		NetGaeLeaderboardManager lb = NetGaeLeaderboardManager.Instance;
		string mission = Bootstrap.Instance.missionDB.GetMissionNames()[0];
		lb.PostLeaderboardScoreWithTime(mission, false, 3000, 60000);
		// The same mission's hardcore board gets a higher score; the normal board must still load
		// and hold only the 3000.
		lb.PostLeaderboardScoreWithTime(mission, true, 4000, 50000);
		// The condition is never true, so this just serves 50 steps to let both posts reach the
		// server before the table is asked for.
		GameBoot.RunUntilServed(() => false, 50);

		lb.GetLeaderboardTableFromServer(mission, false, NetGaeLeaderboardManager.LBMode.PlayerRanked);
		List<NetGaeLeaderboardManager.LeaderboardRow> rows = null;
		Assert.True(GameBoot.RunUntilServed(() => (rows = lb.GetCachedLeaderBoard(mission, false, NetGaeLeaderboardManager.LBMode.PlayerRanked)).Count > 0, 500), "no rows");
		Assert.Equal(3000, Assert.Single(rows).Score);
	}

	[Fact]
	public void ARefusedLoginLeavesTheClientLoggedOutAndIsRetriedUntilAccepted()
	{
		using (HttpClient client = new HttpClient())
		{
			// Registers the Steam account with a password of its own first, so the game's login
			// for that account is refused.
			FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "ath", GameBoot.Enc("steam") }, { "unm", GameBoot.Enc(m_steamUser) }, { "pwd", GameBoot.Enc("another") } });
			Assert.Equal(HttpStatusCode.OK, client.Send(new HttpRequestMessage(HttpMethod.Post, m_server.Address + "/loginb64") { Content = form }).StatusCode);
		}
		StartGame();
		// Expected to run out; the wait's result is not asserted, only that no login happened.
		GameBoot.RunUntilServed(() => m_logins > 0, 200);
		Assert.Equal(0, m_logins);
		Assert.False(NetGaeLoginManager.Instance.GetGAELoginStatus);

		// A server that does not know the account yet accepts the next attempt.
		m_server.Stop();
		// A new server has no accounts, so the game's next retry is accepted.
		m_server = new GameHttpServer.Server();
		m_server.Start(m_port);
		Assert.True(GameBoot.RunUntilServed(() => m_logins > 0), "no login after the refusal");
		Assert.Equal(m_steamUser, NetGaeLoginManager.Instance.GetLoginName);
	}
}
