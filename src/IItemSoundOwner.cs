/// <summary>
/// Exposes an item's GameObject instance ID, a grenade check, and its current or last owner.
/// </summary>
public interface IItemSoundOwner {
    int GetItemGameObjectInstanceID();
    bool ItemIsGrenade();
    MovingEntity GetCurrentOrLastOwnerMovingEntity();
}
