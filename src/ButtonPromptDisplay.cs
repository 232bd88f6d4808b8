/*
 * Drives one on-screen button prompt. Show fills in the button icon, the hold gauge and the
 * localised text for a given input scheme, and marks the prompt as in use. Hide switches those
 * parts off, or only dims the icon, and clears the in-use flag. The action map type picks an entry
 * in the per-scheme icon table and also chooses between the keyboard and pad gauge sprites.
 * HideIfNotInUse lets a caller sweep a set of prompts and hide only those that no Show call has
 * claimed since their last Hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPromptDisplay : MonoBehaviour
{
    public Image m_buttonImage;
    public Image m_holdBackground;
    public Image m_holdFill;
    public Text m_promptText;
    [HideInInspector]
    public bool m_inUse = false;

    public bool m_fadeButtonOnHide = false;
    /// <summary>
    /// Indexed by the integer value of ActionMapType. A scheme whose value is at or past the array
    /// length leaves the image's current sprite unchanged instead of failing.
    /// </summary>
    public Sprite[] m_actionMapTypeSprites = new Sprite[0];
    public Sprite m_padHoldBackground;
    public Sprite m_padHoldFill;
    public Sprite m_keyboardHoldBackground;
    public Sprite m_keyboardHoldFill;

    public void Show(HUDPromptDetails.ButtonPromptDetails buttonPromptDetails, PlayerControls.ActionMapType actionMapType)
    {
        gameObject.SetActive(true);

        if (m_buttonImage != null)
        {
            m_buttonImage.color = Color.white;
            if (m_actionMapTypeSprites != null && m_actionMapTypeSprites.Length > (int)actionMapType)
            {
                m_buttonImage.sprite = m_actionMapTypeSprites[(int)actionMapType];
            }
            // The enabled state is taken from the sprite after the swap, so an image with no
            // sprite of its own shows the table's.
            m_buttonImage.enabled = m_buttonImage.sprite != null;
        }

        if (m_holdBackground != null)
        {
            // The gauge background and fill are visible only for Held prompts; every other action
            // type shows the icon and text alone.
            m_holdBackground.enabled = buttonPromptDetails.m_actionType == PlayerControls.ActionType.Held;
            m_holdBackground.sprite = GetHoldBackgroundSprite(actionMapType);
        }

        if (m_holdFill != null)
        {
            m_holdFill.enabled = buttonPromptDetails.m_actionType == PlayerControls.ActionType.Held;
            // The fill restarts at zero on each Show so a previous hold's progress does not carry
            // over; SetHoldProgress raises it afterwards.
            m_holdFill.fillAmount = 0;
            m_holdFill.sprite = GetHoldFillSprite(actionMapType);
        }

        if (m_promptText != null)
        {
            LocalisationSystem.SetUIText(m_promptText, buttonPromptDetails.m_promptText, 0, false);

            // The text is enabled only when localisation produced something, so a prompt with an
            // empty label shows just its icon.
            m_promptText.enabled = !string.IsNullOrEmpty(m_promptText.text);
        }

        m_inUse = true;
    }

    public void SetHoldProgress(float progress)
    {
        // Unity's Image.fillAmount clamps to the 0..1 range, so a progress of 0.5 draws half the
        // gauge and 1.5 draws all of it.
        m_holdFill.fillAmount = progress;
    }

    public void Hide(bool completelyDisable, PlayerControls.ActionMapType actionMapType)
    {
        // With completelyDisable false the object stays active, which is what lets a faded icon
        // remain visible after hiding.
        gameObject.SetActive(!completelyDisable);

        if (m_buttonImage != null)
        {
            if (m_fadeButtonOnHide)
            {
                // In fade mode the icon stays enabled at 20% alpha and still follows the current
                // scheme's sprite; the next Show restores full white.
                m_buttonImage.color = new Color(1, 1, 1, 0.2f);
                if (m_actionMapTypeSprites != null && m_actionMapTypeSprites.Length > (int)actionMapType)
                {
                    m_buttonImage.sprite = m_actionMapTypeSprites[(int)actionMapType];
                }
            }
            else
            {
                m_buttonImage.enabled = false;
            }
        }

        if (m_holdBackground != null)
        {
            m_holdBackground.enabled = false;
        }

        if (m_holdFill != null)
        {
            m_holdFill.enabled = false;
            m_holdFill.fillAmount = 0;
        }

        if (m_promptText != null)
        {
            m_promptText.enabled = false;
        }

        m_inUse = false;
    }

    /// <summary>
    /// Only prompts that have not been shown since their last Hide are affected, so calling this
    /// after showing the wanted prompts hides the rest.
    /// </summary>
    public void HideIfNotInUse(bool completelyDisable, PlayerControls.ActionMapType actionMapType)
    {
        if (!m_inUse)
        {
            Hide(completelyDisable, actionMapType);
        }
    }

    private Sprite GetHoldBackgroundSprite(PlayerControls.ActionMapType actionMapType)
    {
        switch (actionMapType)
        {
            // Only the three keyboard-and-mouse maps use the keyboard gauge sprites; every other
            // map type falls through to the pad sprites.
            case PlayerControls.ActionMapType.Default_PC_KeyboardMouse1:
            case PlayerControls.ActionMapType.Default_PC_KeyboardMouse2:
            case PlayerControls.ActionMapType.Default_PC_KeyboardMouse3:
                return m_keyboardHoldBackground;

            default:
                return m_padHoldBackground;
        }
    }

    private Sprite GetHoldFillSprite(PlayerControls.ActionMapType actionMapType)
    {
        switch (actionMapType)
        {
            case PlayerControls.ActionMapType.Default_PC_KeyboardMouse1:
            case PlayerControls.ActionMapType.Default_PC_KeyboardMouse2:
            case PlayerControls.ActionMapType.Default_PC_KeyboardMouse3:
                return m_keyboardHoldFill;

            default:
                return m_padHoldFill;
        }
    }
}
