using System.ComponentModel;
using UnityEngine;
using Xunit;

public class SlipTests : System.IDisposable
{
	public SlipTests()
	{
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		EngineLoop.Reset();
	}

	[Fact]
	public void NetIdMappingWithoutNpIdComesBackWithoutOne()
	{
		// The NpID is null here, and the round trip through the string form must keep it null.
		var mapping = new UserManager.NetIDMapping(UserManager.PlayerNumber.P2, PlayerControls.DeviceType.Joystick2, 1, null, 1001, 3, false, null);
		TypeConverter converter = TypeDescriptor.GetConverter(typeof(UserManager.NetIDMapping));

		var back = (UserManager.NetIDMapping)converter.ConvertFromString(converter.ConvertToString(mapping));

		Assert.Null(back.NpID);
		Assert.Equal(1001, back.NetViewID);
	}

	[Fact]
	public void MenuOptionCentreIsTheRectsCentreOnScreen()
	{
		var go = new GameObject("option");
		RectTransform rt = go.AddComponent<RectTransform>();
		rt.pivot = new Vector2(0.5f, 0f);
		rt.sizeDelta = new Vector2(100f, 40f);
		// With the pivot at the bottom centre, the rect spans y 300 to 340. Its centre is (200,
		// 300 + 40/2) = (200, 320).
		rt.position = new Vector3(200f, 300f, 0f);
		UI_MenuOption option = go.AddComponent<UI_MenuOption>();
		EngineLoop.RunFrame();

		Vector2 centre = ((ISelectableUIElement)option).SelectableUIElementCenterPosition();

		Assert.Equal(200f, centre.x, 3);
		Assert.Equal(320f, centre.y, 3);
	}

	[Fact]
	public void AFirstLeaderboardScoreIsPostedWhenNoneIsCached()
	{
		// This is the same start as GameBoot.StartBootstrap: Bootstrap plus two frames.
		new GameObject("Bootstrap").AddComponent<Bootstrap>();
		EngineLoop.RunFrame();
		EngineLoop.RunFrame();

		// No entry is cached, so a first score of 500 counts as one to post.
		Assert.True(NetGaeLeaderboardManager.Instance.CheckCachedLeaderboardEntryScore(NetGaeConfig.GlobalID, false, 500, 0));
	}
}
