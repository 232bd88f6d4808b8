/// <summary>
/// Wraps a moving entity so it can be registered against ragdoll colliders, exposing it read-only.
/// </summary>
public class MovingEntityWithRagdollColliderRegistryObject
{
    public MovingEntityWithRagdollColliderRegistryObject(MovingEntity movingEntity)
    {
        m_movingEntity = movingEntity;
    }

    public MovingEntity movingEntity
    {
        get
        {
            return m_movingEntity;
        }
    }

    private MovingEntity m_movingEntity;
}
