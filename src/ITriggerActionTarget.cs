/// <summary>
/// One callback receiving the activating GameObject and whether the trigger is now active.
/// </summary>
public interface ITriggerActionTarget {
    void OnActivateTrigger(UnityEngine.GameObject activator, bool active);
}
