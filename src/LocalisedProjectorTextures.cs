/*
 * Swaps a Projector's shadow texture for the one matching the current language once localisations
 * are loaded. Awake starts a coroutine that yields each frame until loading finishes, then indexes
 * the per-language table by the language enum's integer value. With a texture, it copies the
 * material, sets _ShadowTex and offsets the render queue; without one, it deactivates its
 * GameObject. The copied material belongs to this component and is destroyed in OnDestroy.
 */
using UnityEngine;
using System.Collections;

public class LocalisedProjectorTextures : MonoBehaviour
{
	/// <summary>
	/// The initializer below reads enum positions 0 to 16, so Language needs at least this many
	/// values or construction throws.
	/// </summary>
	private const int kNumLanguages = 17;
    public Projector m_projector;
    /// <summary>
    /// Added to the copied material's render queue, e.g. 3000 with a delta of 5 becomes 3005.
    /// </summary>
    public int m_renderQueueDelta;
    private bool m_materialInstanced = false;

	// Can fill these out with enum names in the editor; each entry contains a LanguageData.
	public LanguageData[] m_languageTextures = new LanguageData[kNumLanguages] {new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(0).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(1).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(2).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(3).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(4).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(5).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(6).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(7).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(8).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(9).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(10).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(11).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(12).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(13).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(14).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(15).ToString()},
		 new LanguageData(){m_languageName = System.Enum.GetValues(typeof(Language)).GetValue(16).ToString()}};

    [System.Serializable]
    public struct LanguageData
    {
        public string m_languageName;
        public Texture m_texture;
    }

    /// <summary>
    /// True once the projector uses this component's own material copy.
    /// </summary>
    public bool materialInstanced
    {
        get { return m_materialInstanced; }
    }

    void Awake()
    {
        StartCoroutine(Init());
    }

    IEnumerator Init()
    {
        // Wait for the languages to be setup!!!
		while(LocalisationSystem.LocalisationsLoaded == false)
        {
            yield return null;
        }

        // Entries are picked by position, not by m_languageName, so table order must follow the
        // enum's integer values.
        Texture t = m_languageTextures[ (int)LocalisationSystem.GetCurrentLanguage() ].m_texture;
        if(t != null) 
        {
            // We need to instance the material so we can adjust properties on it
            m_projector.material = Instantiate(m_projector.material);
            m_materialInstanced = true;

            // The texture needs to go to the shadow texture property
            // not the generic texture property of the material (which is the projected materials default slot)
            m_projector.material.SetTexture("_ShadowTex", t);

            m_projector.material.renderQueue += m_renderQueueDelta;
        }
        else
        {
            // Here the material was never copied, so OnDestroy leaves the shared material alone.
            gameObject.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // Only the private copy is destroyed; the original material may be shared by other
        // projectors.
        if ( m_materialInstanced ) 
        {
            Destroy( m_projector.material );
            m_materialInstanced = false;
        }
    }

}
