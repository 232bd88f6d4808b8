using UnityEngine;
using Xunit;

public class EngineCoreTests
{
    static (CarAlarm alarm, GameObject distraction) MakeAlarm()
    {
        EngineLoop.Reset();
        GameObject distraction = new GameObject("Distraction");
        // The distraction starts inactive, so its being active shows the alarm sounding.
        distraction.SetActive(false);
        CarAlarm alarm = new GameObject("Car").AddComponent<CarAlarm>();
        alarm.m_distraction = distraction;
        alarm.m_alarmDurationTime = 1f;
        // One frame lets the new component start before any test triggers it.
        EngineLoop.RunFrame();
        return (alarm, distraction);
    }

    static void RunFor(float seconds)
    {
        // The 1e-4 margin stops float rounding from adding a frame: an end of 0.9 s reached as
        // 0.89999 still counts as reached.
        float end = Time.time + seconds;
        while (Time.time < end - 1e-4f) EngineLoop.RunFrame();
    }

    [Fact]
    public void CarAlarmSoundsForItsDurationThenStops()
    {
        var (alarm, distraction) = MakeAlarm();
        alarm.TriggerCarAlarm(Vector3.zero);
        Assert.True(distraction.activeSelf);
        // With a 1 s duration the alarm is still on at 0.9 s and off by 1.1 s.
        RunFor(0.9f);
        Assert.True(distraction.activeSelf);
        RunFor(0.2f);
        Assert.False(distraction.activeSelf);
        EngineLoop.Reset();
    }

    [Fact]
    public void DestroyingTheCarStopsItsAlarm()
    {
        var (alarm, distraction) = MakeAlarm();
        alarm.TriggerCarAlarm(Vector3.zero);
        // Destroy takes effect at the end of the frame, so the distraction stays active until a
        // frame runs.
        Object.Destroy(alarm.gameObject);
        Assert.True(distraction.activeSelf);
        EngineLoop.RunFrame();
        Assert.False(distraction.activeSelf);
        Assert.True(alarm == null);
        EngineLoop.Reset();
    }

    [Fact]
    public void CarAlarmSoundsAgainAfterOverlappingTriggers()
    {
        var (alarm, distraction) = MakeAlarm();
        alarm.TriggerCarAlarm(Vector3.zero);
        RunFor(0.5f);
        alarm.TriggerCarAlarm(Vector3.zero);
        // Re-triggered at 0.5 s, the alarm is off by 2.5 s; the next trigger must start it again.
        RunFor(2f);
        Assert.False(distraction.activeSelf);
        alarm.TriggerCarAlarm(Vector3.zero);
        RunFor(0.5f);
        Assert.True(distraction.activeSelf);
        EngineLoop.Reset();
    }
}
