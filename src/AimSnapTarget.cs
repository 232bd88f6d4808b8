/*
 * Registers each enabled instance in the static m_all array. GetActive reports it active while its
 * MovingEntity lives, and GetSnapPosition places it halfway between that entity's root and head,
 * or at its own transform when Awake found no MovingEntity.
 */
using UnityEngine;

public class AimSnapTarget : MonoBehaviour
{
    public static AimSnapTarget[] m_all = new AimSnapTarget[0];

    private MovingEntity m_movingEntity;

    public bool GetActive()
    {
        if ( m_movingEntity != null )
        {
            return m_movingEntity.GetHealthComponent().Alive();
        }
        return true;
    }

    public Vector3 GetSnapPosition()
    {
        // Find halfway point between head and clavical.
        if ( m_movingEntity != null )
        {
            Vector3 changePos = m_movingEntity.transform.position;
            // Example: a root at y 0 and a head at y 1.8 give a snap point at y 0.9.
            return ( changePos + ( ( m_movingEntity.GetHead().GetHeadPosition() - changePos ) / 2.0f ) );
        }
        return transform.position;
    }

    private void Awake()
    {
        m_movingEntity = MovingEntity.GetMovingEntity( gameObject, true );
    }

    // Initalisation.
    void OnEnable()
    {
        Helpers.AddToArray< AimSnapTarget >( ref m_all, this );
    }

    void OnDisable()
    {
        Helpers.RemoveFromArrayQuick< AimSnapTarget >( ref m_all, this );
    }
}
