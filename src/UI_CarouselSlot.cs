/*
 * Drives a carousel slot's navigation animator by setting the "IncreaseSelection" or
 * "DecreaseSelection" bool and counting pending animations. Each matching Done call clears the
 * bool and lowers the count, and HasFinishedAnimating reports true once the count is back at zero.
 * SetText writes to the Text component cached in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_CarouselSlot : MonoBehaviour
{
    public Animator m_navigationAnimation;

    private Text m_text;

    private int m_animationsWaiting = 0;

    public void Awake()
    {
        // Null when the object has no Text component, and SetText then does nothing.
        m_text = gameObject.GetComponent<Text>();
    }

    public void IncreaseSelection()
    {
        if (m_navigationAnimation != null)
        {
            m_navigationAnimation.SetBool("IncreaseSelection", true);
            ++m_animationsWaiting;
        }
    }

    public void IncreaseSelectionDone()
    {
        if (m_navigationAnimation != null)
        {
            m_navigationAnimation.SetBool("IncreaseSelection", false);
        }
        --m_animationsWaiting;
    }

    public void DecreaseSelection()
    {
        if (m_navigationAnimation != null)
        {
            m_navigationAnimation.SetBool("DecreaseSelection", true);
            ++m_animationsWaiting;
        }
    }

    public void DecreaseSelectionDone()
    {
        if (m_navigationAnimation != null)
        {
            m_navigationAnimation.SetBool("DecreaseSelection", false);
        }
        --m_animationsWaiting;
    }

    public bool HasFinishedAnimating()
    {
        return m_animationsWaiting == 0;
    }

    public void SetText(string text)
    {
        if (m_text != null)
        {
            m_text.text = text;
        }
    }
}
