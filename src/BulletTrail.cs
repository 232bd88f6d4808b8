/*
 * Moves a trail object from the gun's position toward a hit point at a fixed speed. At the
 * destination it shortens the trail and, after a brief wait, hands itself back to the gun.
 * initialize sets the target and the gun, and on reuse it clears the old trail.
 */
using UnityEngine;
using System.Collections;


public class BulletTrail : MonoBehaviour
{
    const float kFadeTime = .01f;
    public float m_Speed = 60f;

    Vector3 m_HitPosition {get; set;}

    TrailRenderer m_TrailRenderer;
    float m_timeAtDestination;
    Gun m_gun = null;
    float m_trailTime;

    void Start()
    {
        m_TrailRenderer = GetComponent<TrailRenderer>();
        m_timeAtDestination = 0;
        m_trailTime = m_TrailRenderer.time;
    }

    void Update()
    {
        float distance = (m_HitPosition - transform.position).sqrMagnitude;

        // Squared distance, so 0.1 means roughly 0.32 units.
        if(distance > 0.1f)
        {
            transform.position = Vector3.MoveTowards(transform.position, m_HitPosition, m_Speed * Time.deltaTime);
        }
        else
        {
            m_TrailRenderer.time = kFadeTime;
            if( m_timeAtDestination > kFadeTime &&
                m_gun != null)
            {
                m_gun.ReturnBulletTrail(this);
            }
            m_timeAtDestination += Time.deltaTime;
        }
    }

    internal void initialize(Gun gun,Vector3 hitPosition)
    {
        // Before Start runs, the renderer is still null, so the first use skips the reset.
        if (m_TrailRenderer != null)
        {
            StartCoroutine(ResetTrail());
        }
        transform.position = gun.transform.position;
        Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(transform, gun.gameObject.layer, true);
        m_HitPosition = hitPosition;

        m_gun = gun;
    }

    IEnumerator ResetTrail()
    {
        m_timeAtDestination = 0;
        m_TrailRenderer.time = 0;
        // A zero trail time for one frame drops points from the previous shot, and then the length
        // saved in Start is restored.
        yield return new WaitForEndOfFrame();
        m_TrailRenderer.time = m_trailTime;
    }
}
