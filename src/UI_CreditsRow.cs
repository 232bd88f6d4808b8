/*
 * Shows a credits row's title, falling back to its name when the title is empty, and hides the
 * text when both are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_CreditsRow : MonoBehaviour
{

    public Text m_titleText;

    public void ShowCreditsRow(UI_CreditsScreenController.CreditsRow creditsRow)
    {
        string titleText = creditsRow.Title;
        if(string.IsNullOrEmpty(creditsRow.Title))
        {
            titleText = creditsRow.Name;
        }
        m_titleText.gameObject.SetActive(!string.IsNullOrEmpty(titleText));
        m_titleText.text = titleText;
    }
}
