/// <summary>
/// One callback an implementer receives when a leaderboard disconnection is reported.
/// </summary>
public interface ILeaderboardDisconnectionHandler {
    void OnLeaderboardDisconnected ();
}
