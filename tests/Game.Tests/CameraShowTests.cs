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
        EngineLoop.Reset();
        NetManager.offlineMode = false;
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
}
