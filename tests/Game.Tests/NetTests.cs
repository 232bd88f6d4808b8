using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class NetTests : System.IDisposable
{
	readonly ITestOutputHelper m_out;
	public NetTests(ITestOutputHelper o) { m_out = o; EngineLoop.Reset(); }
	public void Dispose() { EngineLoop.Reset(); }

	[Fact]
	public void Scratch()
	{
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		for (int i = 0; i < 5; i++) EngineLoop.RunFrame();
		m_out.WriteLine("before: off={0} st={1} mc={2} nmOff={3} choice={4}", PhotonNetwork.offlineMode, PhotonNetwork.connectionStateDetailed, PhotonNetwork.isMasterClient, NetManager.offlineMode, NetConfig.MadeOnlineOrOfflineChoice);
		NetConfig.SetNetOfflineMode();
		for (int i = 0; i < 5; i++) EngineLoop.RunFrame();
		m_out.WriteLine("after: off={0} st={1} mc={2} room={3} id={4}", PhotonNetwork.offlineMode, PhotonNetwork.connectionStateDetailed, PhotonNetwork.isMasterClient, PhotonNetwork.room, PhotonNetwork.player.ID);
		GameObject guard = new GameObject("Guard");
		Health h = guard.AddComponent<Health>();
		NetView nv = guard.GetComponent<NetView>();
		m_out.WriteLine("guard id={0} mine={1}", nv.netViewID, nv.isMine);
		nv.netViewID = 500;
		m_out.WriteLine("guard id={0} mine={1}", nv.netViewID, nv.isMine);
	}
}
