/*
 * Shows a loading overlay: on enable it gives each load image a random sprite, resets the bar to
 * empty and raises the exclusive overlay flag, which disable clears; LoadProgress then sets the
 * bar fill.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_LoadingScreenController : MonoBehaviour
{
    public Image m_loadingBarFill = null;
    
    public Image[] m_loadImages = null;

    public Sprite[] m_allLoadSprites = null;

    public float LoadProgress
    {
        set
        {
            m_loadingBarFill.fillAmount = value;
        }
    }

	void OnEnable()
    {
        // Works on a copy so removing picked sprites leaves m_allLoadSprites unchanged for the
        // next enable.
        Sprite[] spritesAvail = (Sprite[])m_allLoadSprites.Clone();

        for (int i = 0; i < m_loadImages.Length; i++)
        {
            int rand = Random.Range(0, spritesAvail.Length - 1);

            m_loadImages[i].sprite = spritesAvail[rand];

            Helpers.RemoveFromArrayQuick(ref spritesAvail, spritesAvail[rand]);
        }

        m_loadingBarFill.fillAmount = 0;

        UI_Helpers.ExclusiveOverlayEnabled = true;
    }

    void OnDisable()
    {
        UI_Helpers.ExclusiveOverlayEnabled = false;
    }
}
