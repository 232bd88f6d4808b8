/*
 * Fades each listed renderer's _EmissionColor between its original value and that value scaled by
 * a multiplier, on enable and on disable. Each change is also sent to DynamicGI.SetEmissive so
 * realtime global illumination follows it. Awake takes material instances and precomputes the
 * colours. OnEnable and OnDisable stop any held hoster, then either apply the end colour at once
 * or run a timed lerp coroutine. Only renderers that are enabled and active in the hierarchy are
 * touched.
 */
using UnityEngine;
using System.Collections;

public class SetMaterialEmission : MonoBehaviour
{
    [Tooltip("The renderer that has the material that we are going to change the emission on")]
    public Renderer[] m_renderers;

    [Range(0f, 99f)]
    [Tooltip("The emission value we will transition to when activated")]
    public float m_targetEmission;

    [Tooltip("The emission value we will return to when deactivated. A negative value means that we will return to the original value")]
    [Range(-1f, 99f)]
    public float m_returnEmission = -1;

    [Range(0f, 10f)]
    [Tooltip("The time required to transition to the target emission value")]
    public float m_transitionTimeIn;

    [Tooltip("The time required to transition return to the return emission value")]
    [Range(0f, 10f)]
    public float m_transitionTimeOut;

    int m_numRenderers;
    Material[] m_materials;
    Color[] m_initialColours;
    Color[] m_targetColours;
    Color[] m_returnColours;
    CoroutineHoster m_coroutineHoster;

    /// <summary>
    /// This is shared by all instances and resolved once.
    /// </summary>
    static int m_emissionColourId = -1;

    void Awake()
    {
        if (m_emissionColourId == -1)
        {
            m_emissionColourId = Shader.PropertyToID("_EmissionColor");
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
                continue;
            }

            if (r.sharedMaterials.Length != 1)
            {
                Debug.LogError("SetMaterialEmission only works with renderers that have a single material that has a _EmissionColor property", this);
                // Skipped entries keep a null material and default colours.
                continue;
            }

            m_materials[i] = r.material;
            m_initialColours[i] = m_materials[i].GetColor(m_emissionColourId);
            // Color times float scales all four channels. For example, (0.5, 0.2, 0, 1) times 4
            // gives (2, 0.8, 0, 4).
            m_targetColours[i] = m_initialColours[i] * m_targetEmission;
            // A negative return value keeps the original colour, and 0 gives black.
            m_returnColours[i] = m_returnEmission >= 0f ? m_initialColours[i] * m_returnEmission : m_initialColours[i];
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
                // Disabled or inactive renderers are skipped and keep whatever emission they had.
                if (m_renderers[i].enabled && m_renderers[i].gameObject.activeInHierarchy)
                {
                    m_materials[i].SetColor(m_emissionColourId, m_targetColours[i]);
                    DynamicGI.SetEmissive(m_renderers[i], m_targetColours[i]);
                }
            }
        }
        else
        {
            m_coroutineHoster = CoroutineHoster.Create("SetMaterialEmission");
            if (m_coroutineHoster != null)
            {
                // The fade-in starts from the original emission, not from where an interrupted
                // fade-out stopped.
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
                if (m_renderers[i].enabled && m_renderers[i].gameObject.activeInHierarchy)
                {
                    m_materials[i].SetColor(m_emissionColourId, m_returnColours[i]);
                    DynamicGI.SetEmissive(m_renderers[i], m_returnColours[i]);
                }
            }
        }
        else
        {
            m_coroutineHoster = CoroutineHoster.Create("SetMaterialEmission");
            if (m_coroutineHoster != null)
            {
                m_coroutineHoster.Run(Transition(m_targetColours, m_returnColours, m_transitionTimeOut));
            }
        }
    }

    IEnumerator Transition(Color[] startColours, Color[] endColours, float time)
    {
        float startTime = Time.timeSinceLevelLoad;

        while (true)
        {
            // Time is non-zero here. With a time of 4 and 1 s elapsed, the value is 0.25. Clamping
            // makes the final step exactly 1, which breaks the loop.
            float lerpVal = Mathf.Clamp01((Time.timeSinceLevelLoad - startTime) / time);

            for (int i = 0; i < m_numRenderers; ++i)
            {
                if (m_renderers[i].enabled && m_renderers[i].gameObject.activeInHierarchy)
                {
                    Color col = Color.Lerp(startColours[i], endColours[i], lerpVal);
                    m_materials[i].SetColor(m_emissionColourId, col);
                    // This is re-sent each frame so the GI system sees every intermediate colour.
                    DynamicGI.SetEmissive(m_renderers[i], col);
                }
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
