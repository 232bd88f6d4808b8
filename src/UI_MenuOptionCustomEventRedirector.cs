/*
 * Holds one GameObject reference in m_ContextValue and defines no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MenuOptionCustomEventRedirector : MonoBehaviour
{
    public GameObject m_ContextValue;
}
