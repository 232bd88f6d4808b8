/*
 * Fades the _Color of each listed renderer's material toward a target colour when the component is
 * enabled, and back again when it is disabled. Awake takes per-renderer material instances and
 * precomputes the start, target and return colours. OnEnable and OnDisable first stop any
 * CoroutineHoster still held. With a zero time they then set the end colour at once; otherwise
 * they run a timed lerp on a new hoster.
 */
using UnityEngine;
using System.Collections;

public class SetMaterialAlbedo : MonoBehaviour
{
    [Tooltip("The renderer that has the material that we are going to change the albedo on")]
    public Renderer[] m_renderers;

    [Tooltip("The albedo value we will transition to when activated")]
    public Color m_targetAlbedo;

    [Tooltip ("If set to false will return to Return Albedo")]
    public bool m_returnToInitialAlbedo = true;

    [Tooltip("The albedo value we will return to when deactivated")]
    public Color m_returnAlbedo;

    [Tooltip ("The time required to transition to the target albedo value")]
    [Range(0f, 10f)]
    public float m_transitionTimeIn;

    [Tooltip("The time required to transition return to the return albedo value")]
    [Range(0f, 10f)]
    public float m_transitionTimeOut;

    int m_numRenderers;
    Material[] m_materials;
    Color[] m_initialColours;
    Color[] m_targetColours;
    Color[] m_returnColours;
    CoroutineHoster m_coroutineHoster;

    /// <summary>
    /// This is static and resolved once, with -1 meaning not yet looked up.
    /// </summary>
    static int m_albedoColourId = -1;

    void Awake()
    {
        if (m_albedoColourId == -1)
        {
            m_albedoColourId = Shader.PropertyToID("_Color");
        }

        m_numRenderers = m_renderers.Length;
        m_materials = new Material[m_numRenderers];
        m_initialColours = new Color[m_numRenderers];
        m_targetColours = new Color[m_numRenderers];
        m_returnColours = new Color[m_numRenderers];
        
        for (int i = 0; i < m_numRenderers; ++i)
        {
            Renderer r = m_renderers[i];

            if (r == null)
            {
                Debug.LogError("Missing renderer in list", this);
                // Skipped entries keep a null material and default colours.
                continue;
            }

            if (r.sharedMaterials.Length != 1)
            {
                Debug.LogError("SetMaterialAlbedo only works with renderers that have a single material that has a _Color property", this);
                continue;
            }

            // Renderer.material gives this renderer its own material instance, so the shared asset
            // keeps its colour.
            m_materials[i] = r.material;
            m_initialColours[i] = m_materials[i].GetColor(m_albedoColourId);
            m_targetColours[i] = m_targetAlbedo;
            // The return colour is fixed here, either the colour read at Awake or the inspector
            // value.
            m_returnColours[i] = m_returnToInitialAlbedo ? m_initialColours[i] : m_returnAlbedo;
        }
    }

    void OnEnable()
    {
        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
        }

        if (m_transitionTimeIn == 0f)
        {
            for (int i = 0; i < m_numRenderers; ++i)
            {
                m_materials[i].SetColor(m_albedoColourId, m_targetColours[i]);
            }
        }
        else
        {
            m_coroutineHoster = CoroutineHoster.Create("SetMaterialAlbedo");
            if (m_coroutineHoster != null)
            {
                // The fade-in always starts from the colour read in Awake, not from wherever an
                // interrupted fade-out stopped.
                m_coroutineHoster.Run(Transition(m_initialColours, m_targetColours, m_transitionTimeIn));
            }
        }
    }

    void OnDisable()
    {
        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
        }

        if (m_transitionTimeOut == 0f)
        {
            for (int i = 0; i < m_numRenderers; ++i)
            {
                m_materials[i].SetColor(m_albedoColourId, m_returnColours[i]);
            }
        }
        else
        {
            m_coroutineHoster = CoroutineHoster.Create("SetMaterialAlbedo");
            if (m_coroutineHoster != null)
            {
                // Likewise, the fade-out always starts from the target colour.
                m_coroutineHoster.Run(Transition(m_targetColours, m_returnColours, m_transitionTimeOut));
            }
        }
    }

    IEnumerator Transition(Color[] startColours, Color[] endColours, float time)
    {
        float startTime = Time.timeSinceLevelLoad;

        while (true)
        {
            // Time is non-zero here, because zero is handled before starting. With a time of 2 and
            // 0.5 s elapsed, the value is 0.25. The clamp guarantees exactly 1 on the last step,
            // which ends the loop.
            float lerpVal = Mathf.Clamp01((Time.timeSinceLevelLoad - startTime) / time);

            for (int i = 0; i < m_numRenderers; ++i)
            {
                Color col = Color.Lerp(startColours[i], endColours[i], lerpVal);
                m_materials[i].SetColor(m_albedoColourId, col);
            }

            if (lerpVal == 1f)
            {
                break;
            }

            yield return null;
        }

        // Once the fade completes, the hoster is stopped.
        if (m_coroutineHoster != null)
        {
            m_coroutineHoster.Stop();
        }
    }
}
