/// <summary>
/// Callbacks for a requested player action (declined, beginning, and completion by met requirements
/// or by condition), plus the GameObject serving as the interaction position.
/// </summary>
public interface IPlayerActionRequester {
    void RequestDeclined();
    void ActionBeginning();
    void ActionComplete(TriggerParams.TriggerRequirement metRequirements);
    void ActionCompleteCond(TriggerCondition conditionMet);
    UnityEngine.GameObject GetInteractionPosition(PlayerControl.PlayerAction playerAction);
}
