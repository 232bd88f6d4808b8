/*
 * Shows one randomly chosen localised string from a configured list on the Text component of the
 * same GameObject. Awake converts the inspector strings to LocalisationID values and fills a pool
 * of unused indices. Each RandomiseText call draws one index from the pool and removes it, and it
 * refills the pool once it is empty. This way every entry is shown once before any repeats.
 * OnEnable and OnDisable register and unregister RandomiseText with the localisation system, so a
 * language change draws a new entry.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using ExtensionMethods;

public class UI_TextRandomiser : MonoBehaviour
{
    /// <summary>
    /// Names of LocalisationID values, parsed once in Awake; later edits to this array have no
    /// effect.
    /// </summary>
    public string[] LocalisationIDs;

    LocalisationID[] m_localisationIDs;
    /// <summary>
    /// Indices into m_localisationIDs that have not been shown since the last refill.
    /// </summary>
    List<int> m_availableIDs = new List<int>();

    Text m_textItem;
    BasicRand m_rand;


    void Awake()
    {
        if (LocalisationIDs != null)
        {
            m_localisationIDs = new LocalisationID[LocalisationIDs.Length];
            for (int i = 0; i < LocalisationIDs.Length; i++)
            {
                try
                {
                    m_localisationIDs[i] = (LocalisationID)Enum.Parse(typeof(LocalisationID), LocalisationIDs[i]);
                }
                catch (ArgumentException)
                {
                    // A string that fails to parse is logged, and its slot keeps the enum's
                    // default value, so it still takes part in the draw.
                    Debug.LogErrorFormat(this,
                        "UI_TextRandomiser on component '{0}' has a string at m_localisationIDs[{1}] ('{2}') that doesn't match any enum value. You have a typo, or need to re-export localisations.",
                        this.GetComponentPath('|'), i, LocalisationIDs[i]);
                }
            }
        }

        PopulateAvailableIDs();

        m_textItem = gameObject.GetComponent<Text>();
        if (m_textItem == null)
        {
            Debug.LogError("UI_TextRandomiser isn't on a GameObject with a Text Component", this);
            return;
        }
    }

    void OnEnable()
    {
        if (LocalisationSystem.LocalisationsLoaded)
        {
            // Only drawn now if the localisations are already loaded. Otherwise, it waits for the
            // language-changed callback.
            RandomiseText();
        }

        LocalisationSystem.AddLanguageChangedCallback(RandomiseText);
    }

    void OnDisable()
    {
        // Pairs with the registration in OnEnable so a disabled object is not called back.
        LocalisationSystem.RemoveLanguageChangedCallback(RandomiseText);
    }

    public void RandomiseText()
    {
        if (m_rand == null)
        {
            CreateRand();
        }

        int rIndex = m_rand.Range(0, m_availableIDs.Count);

        LocalisationSystem.SetUIText(m_textItem, m_localisationIDs[m_availableIDs[rIndex]]);

        // Removing the drawn index stops it from being picked again until every other entry has
        // been shown. After a refill, the entry just shown can be drawn again next.
        m_availableIDs.RemoveAt(rIndex);
        if (m_availableIDs.Count == 0)
        {
            PopulateAvailableIDs();
        }
    }

    void PopulateAvailableIDs()
    {
        m_availableIDs.Clear();
        for (int i = 0; i < m_localisationIDs.Length; ++i)
        {
            m_availableIDs.Add(i);
        }
    }

    void CreateRand()
    {
        // Created lazily on first use, so nothing random is set up for an object that never draws.
        m_rand = new BasicRand();
        m_rand.Init();
    }
}
