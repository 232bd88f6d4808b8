using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EnginePhysicsTests : System.IDisposable
{
	public EnginePhysicsTests()
	{
		EngineLoop.Reset();
		// The trigger filters share static data that an earlier test's boot may leave behind.
		var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
		// Both are reset together, so the first filter made here starts from no instances and no
		// shared data.
		typeof(OnTriggerEnterExitFilterBase).GetField("m_instanceCount", flags).SetValue(null, 0);
		typeof(OnTriggerEnterExitFilterBase).GetField("m_sharedData", flags).SetValue(null, null);
		typeof(LevelData).GetField("m_levelLoadState", flags).SetValue(null, LevelData.LevelLoadState.Unloaded);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}

	// Enough frames for at least one fixed step (the physics step runs at 50 Hz, frames at 60).
	static void Step()
	{
		// Frames last about 16.7 ms and physics steps 20 ms, so two frames (about 33 ms) always
		// include one step.
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();
	}

	static BoxCollider Box(string name, Vector3 position, int layer = 0)
	{
		GameObject go = new GameObject(name);
		go.layer = layer;
		go.transform.position = position;
		return go.AddComponent<BoxCollider>();
	}

	[Fact]
	public void ACharacterWalkingThroughAFilteredVolumeIsReportedOnceOnEntryAndOnceOnExit()
	{
		BoxCollider volume = Box("Volume", Vector3.zero);
		volume.isTrigger = true;
		volume.size = new Vector3(4f, 2f, 4f);
		List<Collider> entered = new List<Collider>(), exited = new List<Collider>();
		volume.gameObject.AddComponent<OnTriggerEnterExitFilter>().Init("Volume", new Collider[] { volume }, entered.Add, exited.Add);

		GameObject guard = new GameObject("Guard");
		guard.transform.position = new Vector3(10f, 0f, 0f);
		CapsuleCollider body = guard.AddComponent<CapsuleCollider>();
		// Unity only reports trigger contacts when one side has a Rigidbody; being kinematic, it
		// moves only when its position is set.
		guard.AddComponent<Rigidbody>().isKinematic = true;
		Step();
		Assert.Empty(entered);

		// Both positions are inside the volume's half-width of 2, so passing through gives a
		// single entry.
		guard.transform.position = new Vector3(1f, 0f, 0f);
		Step();
		guard.transform.position = new Vector3(-1f, 0f, 0f);
		Step();
		Assert.Equal(new Collider[] { body }, entered);
		Assert.Empty(exited);

		guard.transform.position = new Vector3(-10f, 0f, 0f);
		Step();
		Assert.Equal(new Collider[] { body }, entered);
		Assert.Equal(new Collider[] { body }, exited);
	}

	[Fact]
	public void RaycastAllInOrderSortsTheHitsAndLeavesOutIgnoredLayersAndTriggers()
	{
		Box("Far", new Vector3(0f, 0f, 9f));
		BoxCollider near = Box("Near", new Vector3(0f, 0f, 3f));
		// The Ignore Raycast layer is not in DefaultRaycastLayers.
		Box("Ignored", new Vector3(0f, 0f, 6f), LayerMask.NameToLayer("Ignore Raycast"));
		Box("Trigger", new Vector3(0f, 0f, 12f)).isTrigger = true;
		// Beside sits 5 m off the ray and is never hit.
		Box("Beside", new Vector3(5f, 0f, 6f));
		RaycastHit[] hits = new RaycastHit[8];

		int count = PhysicsHelper.RaycastAllInOrder(Vector3.zero, Vector3.forward, 100f, hits, false, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
		Assert.Equal(2, count);
		Assert.Same(near, hits[0].collider);
		// The default unit box centred at z = 3 has its near face at z = 2.5.
		Assert.Equal(2.5f, hits[0].distance, 3);
		Assert.Equal(new Vector3(0f, 0f, 2.5f), hits[0].point);
		Assert.Equal(Vector3.back, hits[0].normal);

		// true reverses the order, farthest first; this overload counts triggers but still leaves
		// out the ignored layer.
		count = PhysicsHelper.RaycastAllInOrder(new Ray(Vector3.zero, Vector3.forward), 100f, hits, true);
		Assert.Equal(3, count);
		Assert.Equal(new[] { "Trigger", "Far", "Near" }, new[] { hits[0].collider.name, hits[1].collider.name, hits[2].collider.name });

		// A 5 m ray reaches Near at 2.5 m but not Ignored's face at 5.5 m.
		count = PhysicsHelper.RaycastAllInOrder(Vector3.zero, Vector3.forward, 5f, hits);
		Assert.Equal(1, count);
		Assert.Same(near, hits[0].collider);
	}

	[Fact]
	public void ACameraMaskShowsOnlyTheVisibleFloorsAndKeepsItsOtherLayers()
	{
		int floor1 = MultiFloor.FloorNumberToLayer(1), floor2 = MultiFloor.FloorNumberToLayer(2), floor3 = MultiFloor.FloorNumberToLayer(3);
		Assert.Equal(3, MultiFloor.LayerToFloorNumber(floor3));
		Assert.Equal(MultiFloor.InvalidFloorNumber, MultiFloor.LayerToFloorNumber(MultiFloor.ignoreRaycastLayer));
		Assert.True(MultiFloor.IsLayerFloor(floor2));
		Assert.False(MultiFloor.IsLayerFloor(MultiFloor.defaultLayer));

		bool[] visible = new bool[MultiFloor.m_floorCount];
		// Indices 1 and 2 stand for floors 2 and 3, so the array is indexed by floor number minus
		// one.
		visible[1] = true;
		visible[2] = true;
		// Floor 1's bit is cleared because index 0 is false, while the default layer is kept.
		int mask = MultiFloor.GetCullingMask((1 << MultiFloor.defaultLayer) | (1 << floor1), visible);
		Assert.Equal((1 << MultiFloor.defaultLayer) | (1 << floor2) | (1 << floor3), mask);
	}
}
