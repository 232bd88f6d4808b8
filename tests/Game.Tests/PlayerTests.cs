using UnityEngine;
using Xunit;

public class PlayerTests : System.IDisposable
{
	public PlayerTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
		// Bootstrap's bullet trail pool and the item prefabs live as long as the program; a test's end with it.
		typeof(Gun).GetField("m_bulletTrailPool", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		typeof(ItemKing).GetField("m_slotItemPrefabs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>
	/// Boots offline (the title screen's choice) with a mouse and no pads, loads a level that holds a spawn point and
	/// the player spawner, and lets the level create the local player and enter the execution phase,
	/// in which the characters update. A second player joins as a second pad would.
	/// </summary>
	static UserManager.Player[] BootWithPlayers(int count)
	{
		// A mouse is plugged in, so the local player plays with keyboard and mouse.
		EngineLoop.FeedInput("mouse 0 0");
		GameBoot.BootOfflineWithPlayerSpawner(new Vector3(1f, 0f, 0f));
		Assert.Equal(GameLogic.Phase.Execution, GameLogic.GameplayPhase);
		UserManager.Player[] players = new UserManager.Player[count];
		players[0] = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true);
		for (int i = 1; i < count; i++)
		{
			players[i] = UserManager.Instance.CreatePlayer((UserManager.PlayerNumber)i, PlayerControls.DeviceType.Joystick1, PhotonNetwork.player.ID, new byte[0], 2001 + i, 0);
		}
		foreach (UserManager.Player player in players)
		{
			Assert.Same(player.PlayerControl, MovingEntity.GetPlayer(player.PlayerGO));
		}
		EngineLoop.RunFrame();
		return players;
	}

	[Fact]
	public void ADuplicateGameLogicDestroyedWhileTheLevelRunsLeavesTheLevelsLogicAndPlayersInPlace()
	{
		UserManager.Player player = BootWithPlayers(1)[0];
		GameLogic live = GameLogic.Instance;
		GameObject duplicate = new GameObject("GameLogic (1)");
		duplicate.AddComponent<NetView>();
		duplicate.AddComponent<GameLogic>();
		EngineLoop.RunFrame();
		Object.Destroy(duplicate);
		EngineLoop.RunFrame();

		Assert.Same(live, GameLogic.Instance);
		Assert.Equal(GameLogic.Phase.Execution, GameLogic.GameplayPhase);
		Assert.NotNull(GameLogic.AIDirector.value());
		Assert.Same(player, UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true));
		Assert.True(player.PlayerGO != null);
	}

	/// <summary>
	/// An item lying in the level, from its prefab as the level's spawners place it.
	/// </summary>
	static T CreateItem<T>(ItemKing.Item item, Vector3 position) where T : Item
	{
		T created = NetHelpers.Instantiate(NetManager.AllocateSceneViewID(), ItemKing.GetItemPrefab(item), position, Quaternion.identity).GetComponent<T>();
		EngineLoop.RunFrame();
		return created;
	}

	static Gun CreatePistol(Vector3 position)
	{
		return CreateItem<Gun>(ItemKing.Item.Pistol, position);
	}

	[Fact]
	public void PickingUpAGunPutsItInTheWeaponSlot()
	{
		UserManager.Player player = BootWithPlayers(1)[0];
		Gun gun = CreatePistol(new Vector3(0f, 0f, 3f));
		Assert.Equal(6, gun.m_AmmoCount);
		player.Inventory.PickupItem(gun);
		EngineLoop.RunFrame();
		Assert.Same(player.PlayerGO, gun.owner);
		Assert.Same(gun, player.Inventory.GetGun(player.Inventory.m_WeaponSelectState, false));
		Assert.Same(gun, player.PlayerControl.AimableInventoryItem);
	}

	[Fact]
	public void LettingGoOfReviveStartsTheHoldOver()
	{
		UserManager.Player[] players = BootWithPlayers(2);
		Health downed = players[1].Health;
		downed.SetHealth(0f, 0f, null, false);
		EngineLoop.FeedInput("down E");
		for (int i = 0; i < 60; i++)
		{
			EngineLoop.RunFrame();
		}
		EngineLoop.FeedInput("up E");
		EngineLoop.RunFrame();
		EngineLoop.FeedInput("down E");
		for (int i = 0; i < 60; i++)
		{
			EngineLoop.RunFrame();
		}
		Assert.True(downed.Downed);
		for (int i = 0; i < 40; i++)
		{
			EngineLoop.RunFrame();
		}
		Assert.False(downed.Downed);
	}

	[Fact]
	public void ALastPlayerOrABledOutOneDies()
	{
		UserManager.Player[] players = BootWithPlayers(2);
		Health second = players[1].Health;
		second.SetHealth(0f, 0f, null, false);
		Assert.True(second.Downed);
		// Health bleeds a downed player out with a hit to none.
		second.SetHealth(0f, 0f, null, false);
		Assert.True(second.Dead());
		Assert.Equal(PlayerControl.PlayerState.Dead, players[1].PlayerControl.playerState);

		// No team mate stands to revive the last one.
		players[0].Health.SetHealth(0f, 0f, null, false);
		Assert.True(players[0].Health.Dead());
	}

	[Fact]
	public void FiringAGunSpendsAmmoDamagesWhatItHitsAndCountsTheHitsForAccuracy()
	{
		UserManager.Player player = BootWithPlayers(1)[0];
		Gun gun = CreatePistol(Vector3.zero);
		player.Inventory.PickupItem(gun);
		GameObject crate = new GameObject("Crate");
		crate.SetActive(false);
		crate.transform.position = new Vector3(0f, 1f, 6f);
		crate.AddComponent<PhotonView>();
		crate.AddComponent<NetShowInfoOfPlayer>();
		crate.AddComponent<NetView>();
		crate.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 1f);
		Health target = crate.AddComponent<Health>();
		target.m_initialHealth = 100f;
		crate.SetActive(true);
		EngineLoop.RunFrame();
		EngineLoop.FeedInput("down Mouse0");
		for (int i = 0; i < 5; i++)
		{
			EngineLoop.RunFrame();
		}
		EngineLoop.FeedInput("up Mouse0");
		EngineLoop.RunFrame();

		Assert.Equal(5, gun.m_AmmoCount);
		Assert.True(target.GetHealth01() < 1f);
		Assert.Equal(100, ((PlayerScoreTracking)PersistentScripts.PlayerScoreTracking).GetScoreDataForPlayer(UserManager.PlayerNumber.P1).GetAccuracy());
	}

	static void Press(string key)
	{
		EngineLoop.FeedInput("down " + key);
		EngineLoop.RunFrame();
		EngineLoop.FeedInput("up " + key);
		EngineLoop.RunFrame();
	}

	[Fact]
	public void TakingCoverHoldsTheCoverPointFromTheOthersUntilLeft()
	{
		UserManager.Player[] players = BootWithPlayers(2);
		GameObject go = new GameObject("CoverPoint");
		go.transform.position = new Vector3(0f, 0f, 1f);
		go.AddComponent<PhotonView>();
		go.AddComponent<NetShowInfoOfPlayer>();
		go.AddComponent<NetView>();
		go.AddComponent<BoxCollider>().enabled = false;
		CoverPoint point = go.AddComponent<CoverPoint>();
		point.m_ShadowVolume = new GameObject("ShadowVolume");
		EngineLoop.RunFrame();

		Press("E");
		PlayerControl first = players[0].PlayerControl;
		Assert.Equal(MovingEntity.CoverStatus.Covering, first.CurrentCoverStatus);
		Assert.Same(go, first.CurrentCoverPosition);
		Assert.True(point.CoverPointActive);
		point.RequestOwnership(players[1].NetView);
		Assert.Equal(MovingEntity.CoverStatus.None, players[1].PlayerControl.CurrentCoverStatus);

		for (int i = 0; i < 30; i++)
		{
			EngineLoop.RunFrame();
		}
		Press("E");
		Assert.Equal(MovingEntity.CoverStatus.None, first.CurrentCoverStatus);
		Assert.False(point.CoverPointActive);
		point.RequestOwnership(players[1].NetView);
		Assert.Equal(MovingEntity.CoverStatus.Covering, players[1].PlayerControl.CurrentCoverStatus);
	}

	[Fact]
	public void ALootBagIsCarriedAndHoldingDropPutsItDown()
	{
		UserManager.Player player = BootWithPlayers(1)[0];
		LootBag bag = CreateItem<LootBag>(ItemKing.Item.LootBag, new Vector3(0f, 0f, 1f));

		player.Inventory.PickupItem(bag);
		EngineLoop.RunFrame();
		Assert.Same(player.PlayerGO, bag.owner);
		Assert.Same(bag, player.Inventory.StoredCarryables[0][0]);

		EngineLoop.FeedInput("down Z");
		for (int i = 0; i < 5; i++)
		{
			EngineLoop.RunFrame();
		}
		EngineLoop.FeedInput("up Z");
		EngineLoop.RunFrame();
		Assert.Null(player.Inventory.StoredCarryables[0][0]);
		Assert.Null(bag.owner);
		// It comes to rest on the floor (the bag a metre cube).
		GameBoot.RunFrames(120);
		Assert.InRange(bag.transform.position.y, 0.5f, 0.51f);
		Assert.Equal(0f, bag.rigidBody.velocity.magnitude, 2);
	}

	/// <summary>
	/// The level's player, spawned onto its floor, stands on it and walks with a held key, and sneaks at half speed.
	/// </summary>
	[Fact]
	public void ThePlayerStandsOnTheFloorAndWalksAndSneaksOnIt()
	{
		GameBoot.BootLevel(logic => GameBoot.CreateFloor());
		Transform player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true).PlayerGO.transform;
		Assert.InRange(player.position.y, 0f, 0.01f);
		EngineLoop.FeedInput("down W");
		GameBoot.RunFrames(20);
		Vector3 from = player.position;
		GameBoot.RunFrames(30);
		float walked = (player.position - from).magnitude;
		EngineLoop.FeedInput("down LeftControl");
		GameBoot.RunFrames(2);
		from = player.position;
		GameBoot.RunFrames(30);
		Assert.True(walked > 1f);
		Assert.Equal(walked * 0.5f, (player.position - from).magnitude, 2);
		Assert.InRange(player.position.y, 0f, 0.01f);
	}
}
