/*
 * Maps a sprite to its counterpart for a given control scheme. It finds the icon set whose chosen
 * array (game or UI) holds the given sprite in slot 0, then returns the entry at the index of the
 * ActionMapType value. It returns null when no set matches or none are assigned.
 */
using System;
using UnityEngine;

public class UI_ButtonIcons : MonoBehaviour
{
    public ButtonIconSet[] m_buttonIconSets;

    public Sprite GetSpriteForButton(Sprite originalPS4Sprite, PlayerControls.ActionMapType actionMapType, SpriteType type)
    {
        if (this.m_buttonIconSets != null)
        {
            int length = this.m_buttonIconSets.Length;
            for (int i = 0; i < length; i++)
            {
                Sprite[] sprites = null;
                if (type == SpriteType.Game)
                {
                    sprites = this.m_buttonIconSets[i].m_sprites;
                }
                else if (type == SpriteType.UI)
                {
                    sprites = this.m_buttonIconSets[i].m_UISprites;
                }
                if (((this.m_buttonIconSets[i] != null) && (sprites != null)) && (sprites[0] == originalPS4Sprite))
                {
                    // The index is the ActionMapType value. Each array holds one sprite per map
                    // type, and slot 0 doubles as the lookup key.
                    return sprites[(int) actionMapType];
                }
            }
        }
        return null;
    }

    public enum SpriteType
    {
        Game,
        UI
    }

    [Serializable]
    public class ButtonIconSet
    {
        /// <summary>
        /// Both arrays get one slot for each ActionMapType value.
        /// </summary>
        public Sprite[] m_sprites = new Sprite[Enum.GetValues(typeof(PlayerControls.ActionMapType)).Length];
        public Sprite[] m_UISprites = new Sprite[Enum.GetValues(typeof(PlayerControls.ActionMapType)).Length];
    }
}
