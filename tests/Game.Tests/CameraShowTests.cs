using UnityEngine;
using Xunit;

public class CameraShowTests : System.IDisposable
{
    public CameraShowTests()
    {
        EngineLoop.Reset();
        NetManager.offlineMode = true;
    }

    public void Dispose()
    {
        GameBoot.EndRun();
    }

    // As TriggerAlarm shows the guard who raises the alarm: a picture-in-picture show that ends after its hold time,
    // and refuses a second show of no higher priority while it runs.
    [Fact]
    public void AnAlarmShowsItsTargetInAPictureInPictureUntilTheHoldEnds()
    {
        new GameObject("Bootstrap").AddComponent<Bootstrap>();
        EngineLoop.RunFrame();
        GameObject guard = new GameObject("Guard");
        guard.layer = LayerMask.NameToLayer("Floor1");
        GameObject show = CameraShow.Create(guard, new Collider[0], new float[1], 2f, 2f, CameraShow.CameraPullType.OnlyIfSingleLocalPlayer, LocalisationID.PIPREASON_TRIGGER_ALARM, CameraShow.CameraShowPriority.AlarmTrigger);
        Assert.NotNull(show);
        Assert.Null(CameraShow.Create(guard, new Collider[0], new float[1], 2f, 2f, CameraShow.CameraPullType.Allow, LocalisationID.PIPREASON_TRIGGER_ALARM));
        for (int i = 0; i < 400 && show != null; i++)
        {
            EngineLoop.RunFrame();
        }
        Assert.True(show == null);
    }

    static GameObject ShowGuard(AINormal guard, CameraShow.CameraShowPriority priority)
    {
        return CameraShow.Create(guard.gameObject, guard.VisionSenseTarget.Colliders, new float[1], 2f, 2f, CameraShow.CameraPullType.OnlyIfSingleLocalPlayer, LocalisationID.PIPREASON_TRIGGER_ALARM, priority);
    }

    // In a level the show plays in the shared HUD's picture-in-picture, whose view blends in and out: the show ends
    // after its hold once the view has blended in, and once it has blended out the next show is shown.
    [Fact]
    public void APictureInPictureShowEndsAfterItsTimeAndTheNextIsThenShown()
    {
        EnemySpawn spawn = null;
        // A guard far off the player's screen.
        GameBoot.BootLevel(logic =>
        {
            GameBoot.CreateFloor();
            spawn = GameBoot.Spawner<EnemySpawn>(new Vector3(18f, 0f, -18f));
        });
        AINormal guard = GameBoot.Spawned<AINormal>(spawn);
        HUDGlobal hud = UserManager.Instance.HUDGlobal;

        GameObject first = ShowGuard(guard, CameraShow.CameraShowPriority.AlarmTrigger);
        Assert.NotNull(first);
        Assert.True(GameBoot.RunUntil(() => hud.GetPIPState() == HUDGlobal.PIPState.In, 120));
        Assert.Null(ShowGuard(guard, CameraShow.CameraShowPriority.Normal));
        Assert.True(GameBoot.RunUntil(() => first == null, 400));

        GameObject second = ShowGuard(guard, CameraShow.CameraShowPriority.Normal);
        Assert.NotNull(second);
        Assert.True(GameBoot.RunUntil(() => hud.GetPIPState() == HUDGlobal.PIPState.In, 120));
        Assert.True(GameBoot.RunUntil(() => second == null, 400));
    }
}
