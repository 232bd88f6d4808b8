/*
 * Serializable pairing of a character type choice with a GameObject reference.
 */
using UnityEngine;

[System.Serializable]
public class CharacterModel
{
    public enum CharacterType
    {
        LevelCharacter = 0,
        /// <summary>
        /// Implicitly valued 1.
        /// </summary>
        OverrideCharacter,
    }
    public CharacterType characterModelType;
    public GameObject m_OverrideCharacter;
}
