/*
 * Switches between a checked and an unchecked Image to show a checkbox state, and Clear hides both
 * images. Each image is touched only when it is assigned and only when its enabled flag differs
 * from the wanted value. The two-argument SetChecked first sets the checked image's alpha, keeping
 * its RGB, then defers to the one-argument form.
 */
using UnityEngine;
using UnityEngine.UI;

// this class enables you to set the checked state of a checkbox
public class UI_CheckBox : MonoBehaviour
{
    public Image m_checkedImage;
    public Image m_uncheckedImage;

    public void Clear()
    {
        if (m_checkedImage != null && m_checkedImage.enabled)
        {
            m_checkedImage.enabled = false;
        }

        if (m_uncheckedImage != null && m_uncheckedImage.enabled)
        {
            m_uncheckedImage.enabled = false;
        }
    }

    public void SetChecked(bool boxChecked, float alpha)
    {
        if (m_checkedImage != null)
        {
            m_checkedImage.color = new Color( m_checkedImage.color.r,
                                              m_checkedImage.color.g,
                                              m_checkedImage.color.b,
                                              alpha
                                            );
        }

        SetChecked(boxChecked);
    }

    public void SetChecked(bool boxChecked)
    {
        // Whichever images are assigned, at most one ends up enabled; e.g. SetChecked(false)
        // disables the checked image and enables the unchecked one.
        if( boxChecked)
        {
            if (m_checkedImage != null && !m_checkedImage.enabled)
            {
                m_checkedImage.enabled = true;
            }

            if (m_uncheckedImage != null && m_uncheckedImage.enabled)
            {
                m_uncheckedImage.enabled = false;
            }
        } else
        {
            if (m_checkedImage != null && m_checkedImage.enabled)
            {
                m_checkedImage.enabled = false;
            }

            if (m_uncheckedImage != null && !m_uncheckedImage.enabled)
            {
                m_uncheckedImage.enabled = true;
            }
        }
    }
}
