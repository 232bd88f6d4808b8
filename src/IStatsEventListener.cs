/// <summary>
/// One callback receiving a StatsEvent with the PlayerControl involved and its metadata.
/// </summary>
public interface IStatsEventListener {
    void StatsEventHappened(StatsEvent statEvent, PlayerControl player, StatEventMetaData metaData);
}
