/*
 * Queues player-creation requests and turns them into players from the update loop, one request
 * per update. CreatePlayer only records the arguments and callback. DUOUpdate later passes them to
 * UserManager.CreatePlayer and hands the result to the callback. While offline-and-online mode is
 * enabled and the peer has not joined, the queue is left untouched, so requests wait instead of
 * being dropped.
 */
using System.Collections.Generic;
using static PlayerControls;
using UnityEngine;

public class PlayerSpawner : Spawner
{
	public delegate void CreatePlayerDelegate(UserManager.Player player);

	private UserManager m_userManager;
	private List<CreatePlayerRequest> m_createPlayerRequests = new List<CreatePlayerRequest>();

	public override bool DoUpdate { get { return true; } }

	protected override void Start()
	{
		base.Start();

		m_userManager = UserManager.Instance;
	}

	/// <summary>
	/// Counts queued requests; a request stays counted until the update that runs it.
	/// </summary>
	public override int GetNumInProgressSpawns()
	{
		return m_createPlayerRequests.Count;
	}

	private class CreatePlayerRequest
	{
		public CreatePlayerRequest(CreatePlayerDelegate createPlayerDelegate, UserManager.PlayerNumber playerNumber, PlayerControls.DeviceType deviceType, int ownerID, byte[] npID, int netViewID, int chosenModel)
		{
			this.createPlayerDelegate = createPlayerDelegate;
			this.playerNumber = playerNumber;
			this.deviceType = deviceType;
			this.ownerID = ownerID;
			this.npID = npID;
			this.netViewID = netViewID;
			this.chosenModel = chosenModel;
		}

		public CreatePlayerDelegate createPlayerDelegate { get; private set; }
		public UserManager.PlayerNumber playerNumber { get; private set; }
		public PlayerControls.DeviceType deviceType { get; private set; }
		public int netViewID { get; private set; }
		public int ownerID { get; private set; }
		public byte[] npID { get; private set; }
		public int chosenModel { get; private set; }

		/// <summary>
		/// Without a UserManager, nothing is created and the callback is never called, yet
		/// DUOUpdate still removes the request afterwards.
		/// </summary>
		public void CreatePlayer(UserManager userManager)
		{
			if (userManager != null)
			{
				createPlayerDelegate(userManager.CreatePlayer(playerNumber, deviceType, ownerID, npID, netViewID, chosenModel));
			}
		}
	}

	public void CreatePlayer(CreatePlayerDelegate createPlayerDelegate, UserManager.PlayerNumber playerNumber, PlayerControls.DeviceType deviceType, int ownerID, byte[] npID, int netViewID, int chosenModel)
	{
		m_createPlayerRequests.Add(new CreatePlayerRequest(createPlayerDelegate, playerNumber, deviceType, ownerID, npID, netViewID, chosenModel));
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();

		if (NetManager.NetOfflineAndOnlineModeEnabled() && NetManager.ConnectionDetailed != NetPeerState.Joined)
		{
			return;
		}

		// Only the first, oldest request is taken, so requests are served in the order they were
		// added. For example, three queued requests need three updates.
		List<CreatePlayerRequest>.Enumerator e = m_createPlayerRequests.GetEnumerator();
		if (e.MoveNext())
		{
			CreatePlayerRequest createPlayerRequest = e.Current;
			DebugHelpers.LogFormat(DebugHelpers.LogGroup.PlayerCreate, "Attempt to Create Player");
			createPlayerRequest.CreatePlayer(m_userManager);
			// Removal comes after the callback, so GetNumInProgressSpawns still counts this
			// request while the callback runs.
			m_createPlayerRequests.Remove(e.Current);
		}
	}
}
