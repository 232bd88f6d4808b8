/*
 * Makes a dropped magazine tumble, wait eight seconds, then fade its material alpha to zero and
 * destroy itself. Update counts the timer up and, once it passes the limit, calls FadeOut every
 * frame. OnDestroy frees the per-instance material that reading Renderer.material creates.
 */
using UnityEngine;

public class MagazineKill : MonoBehaviour
{
    [HideInInspector]

    // Private Members.

    private float m_FadeOutTimeAmount = 8.0f;
    private float m_FadeSpeed = 2f;

    private Rigidbody m_RigidBody;

    private Renderer m_Renderer;

    private float m_FadeOutTimer;

    private bool m_needToDestroyMaterial;

    public Collider m_Collider { get; set; }

    void Awake()
    {
        m_RigidBody = GetComponent<Rigidbody>();
        m_Renderer = GetComponent<Renderer>();
        m_Collider = GetComponent<Collider>();

        // An impulse torque about the world x axis starts the magazine tumbling as it spawns.
        m_RigidBody.AddTorque(Vector3.right * 15.0f, ForceMode.Impulse);
    }

    void Start()
    {
        m_Collider.isTrigger = false;
    }

    void Update()
    {
        if (m_FadeOutTimer < m_FadeOutTimeAmount)
        {
            m_FadeOutTimer += Time.deltaTime;
        }
        else
        {
            FadeOut();
        }
    }

    void OnDestroy()
    {
        if(m_needToDestroyMaterial)
        {
            Destroy(m_Renderer.material);
        }
    }

    void FadeOut()
    {
        Color color = m_Renderer.material.color;
        // Reading material above made an instance copy, so it is flagged for destruction in
        // OnDestroy.
        m_needToDestroyMaterial = true;

        if (color.a > 0.0f)
        {
            // At a fade speed of 2 per second, a fully opaque magazine reaches zero alpha in about
            // half a second.
            color.a -= m_FadeSpeed * Time.deltaTime;
            color.a = Mathf.Clamp(color.a, 0.0f, 1.0f);
            m_Renderer.material.color = color;
        }
        else
        {
            Destroy(gameObject);
        }
    }

}
