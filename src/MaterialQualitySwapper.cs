/*
 * On Awake, when the active quality level's name is exactly "Ultra", replaces the renderer's
 * material and disables the listed scripts. OnDestroy destroys the renderer's material only if
 * that swap happened.
 */
using UnityEngine;

public class MaterialQualitySwapper : MonoBehaviour 
{
    public Material m_materialToSwapTo = null;
    public MonoBehaviour[] m_scriptsToDisable = null;
    private Renderer m_renderer = null;
    private bool m_materialSwapped = false;

	// Use this for initialization
	void Awake () 
    {
        int qualityLevel = QualitySettings.GetQualityLevel();
        // Matching is by name, so a quality level with any other name leaves the material and
        // scripts untouched.
        if(QualitySettings.names[qualityLevel] == "Ultra")
        {
            m_renderer = gameObject.GetComponent<Renderer>();
            if(m_renderer != null)
            {
                m_renderer.material = m_materialToSwapTo;
                m_materialSwapped = true;
                
                // Disable the scripts provided (primarily for disabling dialogue decals)
                if(m_scriptsToDisable != null)
                {
                    for (int i = 0; i < m_scriptsToDisable.Length; i++)
                    {
                        // Each entry must be assigned; this loop does not skip null entries.
                        m_scriptsToDisable[i].enabled = false;
                    }
                }
            }
        }
	}

    void OnDestroy()
    {
        if (m_materialSwapped && m_renderer != null)
        {
            // Destroys whatever material the renderer holds at destroy time.
            Destroy(m_renderer.material);
        }
    }
}
