/*
 * Each frame, keeps a canister parented under this object unless something else has taken it.
 * While another parent holds it, a one-off rotation is applied and the explosion trigger is
 * disabled. While it sits under this object, it follows this object's yaw and the trigger is on.
 * The explosion volume and particle follow the canister's position every frame.
 */
using UnityEngine;

public class ExplosiveGasCanister : MonoBehaviour {
    public GameObject m_canister;
    public BoxCollider m_canisterExplosionTriggerCollider;
    public GameObject m_explosionVolume;
    public GameObject m_explosionParticle;
    private bool m_hasCorrectedRotation;

    void Update() {

        if ( m_canister != null ) {

            // An unparented canister is reclaimed, and the flag is reset so the next foreign
            // parent applies the correction again.
            if ( m_canister.transform.parent == null ) {
                m_hasCorrectedRotation = false;
                m_canister.transform.parent = transform;

            }
            else if ( m_canister.transform.parent != transform ) {
                if ( !m_hasCorrectedRotation ) {
                    m_canister.transform.Rotate( Vector3.right, -90.0f );
                    m_canister.transform.Rotate( Vector3.forward, -25.0f );
                    m_canisterExplosionTriggerCollider.enabled = false;
                    m_hasCorrectedRotation = true;

                }

            }
            else {
                // Pitch and roll are zeroed, and the local yaw is set to this object's world yaw.
                m_canister.transform.localEulerAngles = new Vector3( 0, transform.eulerAngles.y, 0 );
                m_canisterExplosionTriggerCollider.enabled = true;
            }
        }

        if ( m_explosionVolume != null ) {
            m_explosionVolume.transform.position = m_canister.transform.position;
        }

        if ( m_explosionParticle != null ) {
            m_explosionParticle.transform.position = m_canister.transform.position;
        }
    }
}
