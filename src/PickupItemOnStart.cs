/*
 * Once the level has finished loading, hands the Item on this GameObject to a player's inventory
 * and then removes this component, so the pickup happens only once. GetPlayer tries the player
 * chosen in the inspector first and falls back to the machine's primary player.
 */
using UnityEngine;

public class PickupItemOnStart : MonoBehaviour
{
	public enum PreferedPlayer
	{
		Player1,
		Player2,
		Player3,
		Player4
	}

	public PreferedPlayer m_PreferedPlayer;
	
	Item			m_ItemToPickup;
	UserManager		m_UserManager;
	
	///////////////////////////////////////////////////////////////////////

	void Start ()
	{
		m_ItemToPickup = GetComponent<Item>();
		m_UserManager = UserManager.Instance;
	}
	
	///////////////////////////////////////////////////////////////////////

	void Update ()
	{
		// With no Item on this object, nothing happens, and the component stays attached. If no
		// player is found yet, the pickup is retried on the next frame.
		if( LevelData.levelLoadState == LevelData.LevelLoadState.Loaded && m_ItemToPickup != null )
		{
			PlayerControl player = GetPlayer();

			if( player != null )
			{
				player.Inventory.PickupItem( m_ItemToPickup );

				// Remove this controller once it has served it's purpose!
				Destroy( this );
			}
		}
	}

	///////////////////////////////////////////////////////////////////////

	PlayerControl GetPlayer()
	{
		PlayerControl player = null;
		
		// The enum is cast through int, so each PreferedPlayer entry maps to the PlayerNumber with
		// the same numeric value. The order of the two enums must stay matched.
		UserManager.Player userManagerPlayer = m_UserManager.GetPlayer( ( UserManager.PlayerNumber )( int )m_PreferedPlayer, true );

		if( userManagerPlayer != null )
		{
			player = userManagerPlayer.PlayerControl;
		}
		else
		{
			// Get the primary player on the machine if we didn't find the preferred player
			userManagerPlayer = m_UserManager.GetPlayer( UserManager.PlayerNumber.P1, false );
			if( userManagerPlayer != null )
			{
				player = userManagerPlayer.PlayerControl;
			}
		}

		return player;
	}

	///////////////////////////////////////////////////////////////////////
}
