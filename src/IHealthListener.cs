/// <summary>
/// One callback giving old and new health, stun time, dealer, damage type, item and damage point.
/// </summary>
public interface IHealthListener {
    void HealthChanged (Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, UnityEngine.Vector3 damagePoint);
}
