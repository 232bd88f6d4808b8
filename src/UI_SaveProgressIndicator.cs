/*
 * Manages one saving icon shared by all indicators. The first Start to run loads the SavingIcon
 * prefab from Resources, instantiates it, shows or hides it to match that indicator's flag, and
 * keeps it across scene loads. Setting SaveInProgress toggles that shared object only when the
 * value changes, and does nothing to the icon while it does not exist.
 */
using UnityEngine;

public class UI_SaveProgressIndicator : MonoBehaviour
{
    private bool m_saveInProgress = false;
    public bool SaveInProgress
    {
        get { return m_saveInProgress; }
        set
        {
            if (m_saveInProgress != value)
            {
                m_saveInProgress = value;

                if (m_saveIconInstance != null)
                {
                    m_saveIconInstance.SetActive(m_saveInProgress);
                }
            }
        }
    }

    /// <summary>
    /// Static, so every indicator drives the same object and the most recent change wins.
    /// </summary>
    static private GameObject m_saveIconInstance = null;

    void Start()
    {
        // Load save icon prefab - shared across all instances (it's static)
        if (m_saveIconInstance == null)
        {
            GameObject prefab = Resources.Load("Prefabs/UI/SavingIcon") as GameObject;
            if (prefab != null)
            {
                m_saveIconInstance = Instantiate(prefab);
                if (m_saveIconInstance != null)
                {
                    m_saveIconInstance.name = "SavingIcon";
                    m_saveIconInstance.SetActive(m_saveInProgress);
                    DontDestroyOnLoad(m_saveIconInstance);
                }
            }
        }
    }
}
