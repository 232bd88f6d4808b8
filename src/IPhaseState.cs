/// <summary>
/// Two phase-change callbacks, PhaseChanged and PostPhaseChanged, each given the old and new
/// GameLogic.Phase.
/// </summary>
public interface IPhaseState {
    void PhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase);
    void PostPhaseChanged(GameLogic.Phase oldPhase, GameLogic.Phase newPhase);
}
