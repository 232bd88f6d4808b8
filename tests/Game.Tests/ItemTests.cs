using System;
using UnityEngine;
using Xunit;

public class ItemTests : IDisposable
{
	public ItemTests()
	{
		GameBoot.StartOfflineRun();
	}

	public void Dispose()
	{
		GameBoot.EndRun();
	}

	static UserManager.Player LocalPlayer()
	{
		UserManager.Player player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true);
		GameBoot.UseKeyboardAndMouse(player.PlayerControls);
		return player;
	}

	/// <summary>
	/// Boots into the test level, its scene holding the floor and a spawner of a class 1 guard (a loud pistol in its
	/// right hand), standing at <paramref name="at"/> facing along +z; gives the guard.
	/// </summary>
	static AINormal BootWithAGuard(Vector3 at)
	{
		EnemySpawn spawn = null;
		GameBoot.BootLevel(logic =>
		{
			GameBoot.CreateFloor();
			spawn = GameBoot.Spawner<EnemySpawn>(at);
		});
		return GameBoot.Spawned<AINormal>(spawn);
	}

	[Fact]
	public void TheStartLoadsAPrefabOfItsKindForEveryItem()
	{
		GameBoot.StartBootstrap();
		foreach (ItemKing.Item item in ItemKing.cachedItemEnum)
		{
			if (ItemKing.IsValidItem(item))
			{
				GameObject prefab = (GameObject)ItemKing.GetItemPrefab(item);
				Assert.Equal(item, prefab.GetComponent<Item>().m_itemType);
			}
		}
	}

	[Fact]
	public void ALevelsItemSpawnersPlaceAWeaponAndAGearItemThatThePlayerPicksUp()
	{
		GameBoot.BootLevel(logic =>
		{
			GameBoot.CreateFloor();
			ItemSpawnerManager manager = new GameObject("ItemSpawnerManager").AddComponent<ItemSpawnerManager>();
			manager.m_minMax.m_1Player.m_weapons = new ItemSpawnerManager.MinMax { m_min = 1, m_max = 1 };
			manager.m_minMax.m_1Player.m_items = new ItemSpawnerManager.MinMax { m_min = 1, m_max = 1 };
			manager.m_loot.m_1Player = new ItemSpawnerManager.LootConstraint();
			foreach (bool weapons in new[] { true, false })
			{
				GameObject go = new GameObject(weapons ? "WeaponSpawner" : "GearSpawner");
				go.layer = MultiFloor.FloorNumberToLayer(1);
				go.AddComponent<NetView>();
				ItemSpawner spawner = go.AddComponent<ItemSpawner>();
				spawner.m_weaponProbability = weapons ? 1f : 0f;
				spawner.m_itemProbability = weapons ? 0f : 1f;
			}
		});
		UserManager.Player player = LocalPlayer();
		ItemSpawner[] spawners = UnityEngine.Object.FindObjectsOfType<ItemSpawner>();
		Assert.True(GameBoot.RunUntil(() => Array.TrueForAll(spawners, s => s.SpawnedItems.Count == 1), 100));

		// The player takes each as a press at its pickup prompt does (the prompt is the HUD's).
		foreach (ItemSpawner spawner in spawners)
		{
			player.PlayerControl.PlayerInventory.TargetItemForPickup(spawner.SpawnedItems[0]);
			EngineLoop.RunFrame();
			Assert.Same(player.PlayerGO, spawner.SpawnedItems[0].owner);
		}
		Assert.NotNull(player.Inventory.GetGun(player.Inventory.m_WeaponSelectState));
		Assert.NotNull(player.Inventory.StoredGear[player.Inventory.m_GearSelectState][0]);
	}

	[Fact]
	public void AGuardGivenALoudPistolHoldsItAndFiresAtASeenPlayer()
	{
		// Six metres ahead of the player, facing it.
		AINormal guard = BootWithAGuard(new Vector3(0f, 0f, -6f));
		UserManager.Player player = LocalPlayer();
		AIInventory inventory = guard.GetComponent<AIInventory>();
		Gun gun = inventory.GetGun(inventory.m_WeaponSelectState);
		Assert.Equal(ItemKing.Item.LoudPistol, gun.m_itemType);
		Assert.Same(inventory.m_RightHand.transform, gun.transform.parent);

		int ammo = gun.m_AmmoCount;
		Assert.True(GameBoot.RunUntil(() => gun.m_AmmoCount < ammo, 600));
		Assert.True(guard.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>());
		Assert.True(guard.TimeSensedFor(player.PlayerControl) > 0f);
	}

	[Fact]
	public void ARemoteMineIsPlacedThenDetonated()
	{
		GameBoot.BootLevel(logic => GameBoot.CreateFloor());
		UserManager.Player player = LocalPlayer();
		player.Inventory.CreateAndPickupItem(ItemKing.Item.RemoteMine);
		EngineLoop.RunFrame();
		RemoteMine mine = (RemoteMine)player.Inventory.StoredGear[player.Inventory.m_GearSelectState][0];
		Health crate = new GameObject("Crate").AddComponent<Health>();
		crate.transform.position = new Vector3(0f, 0.5f, 0.5f);
		crate.gameObject.AddComponent<BoxCollider>();

		// Used as the held use button does: the first use places it, the next detonates it.
		int slot = player.Inventory.m_GearSelectState;
		player.Inventory.UseItem(slot);
		EngineLoop.RunFrame();
		PlacedItem placed = UnityEngine.Object.FindObjectOfType<PlacedItem>();
		Assert.NotNull(placed);
		Assert.Equal(4, mine.remainingAmmo);
		Assert.Same(mine, player.Inventory.StoredGear[slot][0]);
		player.Inventory.UseItem(slot);
		Assert.True(GameBoot.RunUntil(() => crate.Dead(), 200));
		Assert.True(placed == null);
	}

	[Fact]
	public void ABodyIsBaggedAndCarried()
	{
		AINormal guard = BootWithAGuard(new Vector3(0f, 0f, 1.2f));
		UserManager.Player player = LocalPlayer();
		guard.GetHealthComponent().SetHealth(0f, 0f, null, false);
		GameBoot.RunFrames(3);

		// Beside the body, a press of pickup (F, read in the physics step) bags it into the player's hands; carried, then
		// put down (Z held), the bagged body is judged by the senses (a round every 15 frames) without an exception.
		System.IO.TextWriter console = Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		Console.SetOut(log);
		try
		{
			EngineLoop.FeedInput("down F");
			GameBoot.RunFrames(3);
			EngineLoop.FeedInput("up F");
			EngineLoop.RunFrame();
			Assert.True(guard.BodyBag.AIBagged);
			Assert.Same(guard.BodyBag, player.Inventory.StoredCarryables[0][0]);
			Assert.Same(player.PlayerGO, guard.BodyBag.owner);
			GameBoot.RunFrames(30);
			EngineLoop.FeedInput("down Z");
			GameBoot.RunFrames(5);
			EngineLoop.FeedInput("up Z");
			GameBoot.RunFrames(30);
			Assert.Null(guard.BodyBag.owner);
		}
		finally
		{
			Console.SetOut(console);
		}
		Assert.DoesNotMatch(@"(?m)^\w+Exception: ", log.ToString());
	}

	[Fact]
	public void AGrenadeThrownByHoldingUseComesToRestOnTheFloorAndItsBurstKillsTheGuardBesideIt()
	{
		// Facing away from the player, three metres ahead.
		AINormal guard = BootWithAGuard(new Vector3(0f, 0f, 3f));
		UserManager.Player player = UserManager.Instance.GetPlayer(UserManager.PlayerNumber.P1, true);
		player.Inventory.CreateAndPickupItem(ItemKing.Item.HEGrenade);
		EngineLoop.RunFrame();
		Grenade grenade = (Grenade)player.Inventory.StoredGear[player.Inventory.m_GearSelectState][0];

		// Use (Space) held cooks it and, past a quarter second, aims it where the cursor points (the top of the screen,
		// ahead); let go, the player's throw plays and releases it.
		EngineLoop.FeedInput("mouse 960 1080");
		EngineLoop.FeedInput("down Space");
		GameBoot.RunFrames(30);
		Assert.True(grenade.aiming);
		EngineLoop.FeedInput("up Space");
		EngineLoop.RunFrame();
		Assert.True(player.Inventory.Throwing);
		Assert.True(GameBoot.RunUntil(() => grenade.thrown, 60));
		Assert.True(GameBoot.RunUntil(() => grenade.rigidBody.velocity == Vector3.zero, 120));
		Assert.InRange(grenade.transform.position.y, 0f, 0.1f);
		Assert.InRange(grenade.transform.position.z, 2f, 4f);
		Assert.False(player.PlayerControl.AnimatorComponent.GetBool(AnimationID.Throw));
		Assert.False(player.Inventory.Throwing);
		Assert.False(guard.GetHealthComponent().Dead());

		Assert.True(GameBoot.RunUntil(() => !grenade.gameObject.activeSelf, 180));
		GameBoot.RunFrames(3);
		Assert.True(guard.GetHealthComponent().Dead());
	}
}
