/*
 * Swaps the sprite of the Image on this object for the variant that matches the input device of an
 * assigned player, using the shared UI_ButtonIcons lookup. The sprite present when the component
 * first initialises is kept as the key for every lookup. Repeated swaps therefore map from that
 * authored sprite rather than from an already swapped one. The player number arrives through
 * UI_IPlayerNumberDependent, and RefreshIcons does nothing until it has.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ButtonIconSwitcher : MonoBehaviour, UI_IPlayerNumberDependent
{
    Image m_image;
	Sprite m_originalSprite;
    UserManager.PlayerNumber m_playerNumber;
    bool m_playerNumberSet;

    void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber) 
    {
        // Init runs here too because this call may arrive before Awake; its null checks make the
        // repeat harmless.
        Init();
        m_playerNumber = playerNumber;
        m_playerNumberSet = true;
        SetIconForCurrentDeviceType();
    }

	void Awake () 
    {
        Init();
	}

    public void RefreshIcons()
    {
        if( m_playerNumberSet )
        {
            SetIconForCurrentDeviceType();
        }
    }

    private void Init() 
    {
        if( m_image == null )
        {
            m_image = gameObject.GetComponent<Image>();
        }
        
        if( m_originalSprite == null && m_image != null )
        {
            m_originalSprite = m_image.sprite;
        }
    }

    public void SetIconForCurrentDeviceType()
    {
        if( m_image != null )
        {
            UI_ButtonIcons buttonIcons = (UI_ButtonIcons)PersistentScripts.UIButtonIcons;
            if( buttonIcons != null )
            {
                UserManager.Player player = UserManager.Instance.GetPlayer( m_playerNumber, false );
				if( player != null && player.PlayerControls != null )
                {
						m_image.sprite = buttonIcons.GetSpriteForButton( m_originalSprite, player.PlayerControls.actionMapType, UI_ButtonIcons.SpriteType.UI );
                }
            }
        }
    }

	/// <summary>
	/// Skips the player lookup: the caller supplies both the action map type and the sprite to map
	/// from.
	/// </summary>
	public void SetIconForDeviceType( PlayerControls.ActionMapType actionMap, Sprite original )
	{
		if( m_image != null )
		{
			UI_ButtonIcons buttonIcons = (UI_ButtonIcons)PersistentScripts.UIButtonIcons;
			if( buttonIcons != null )
			{
				m_image.sprite = buttonIcons.GetSpriteForButton(original, actionMap, UI_ButtonIcons.SpriteType.UI);
			}
		}
	}
}
