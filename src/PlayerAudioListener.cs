/*
 * Keeps a static map from each player's PlayerControl to this component so Get can find a player's
 * listener. At Awake, the locally owned object registers a game audio listener with the scene's
 * AudioManager. OnDestroy removes that listener and the map entry. m_addedAudioListener pairs
 * AddListener with RemoveListener, so a listener is never added twice or removed when none exists.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerAudioListener : MonoBehaviour {
    static Dictionary< PlayerControl, PlayerAudioListener > m_playerToListener = new Dictionary< PlayerControl, PlayerAudioListener >();
    public static PlayerAudioListener Get( PlayerControl player )
    {
        PlayerAudioListener retVal;
        // Returns null for a player whose component has not run Awake yet or has already been
        // destroyed.
        if( m_playerToListener.TryGetValue( player, out retVal ) )
        {
            return retVal;
        }
        return null;
    }

    public void AddListener() {
        if (m_addedAudioListener) {
            Debug.LogError ("Already added");
        } else if (m_AudioManager != null) {
			 // The same AudioListenerPositionTestPos value is later passed to RemoveAudioListener
			 // to identify this listener.
			 m_AudioManager.AddAudioListener (AudioManager.AudioListenerType.Game, AudioListenerPosition, AudioListenerPositionTestPos, true);
             m_addedAudioListener = true;
        } else {
            Debug.LogError("No audio manager");
            
        }
    }

    public void RemoveListener() {
        if (m_addedAudioListener) {
            if (m_AudioManager != null) 
			{
                m_AudioManager.RemoveAudioListener (AudioListenerPositionTestPos);
            } 
			else {
                Debug.LogWarning ("No audio manager");
            }
            // The flag is cleared even when no manager was found, so a later AddListener is not
            // refused.
            m_addedAudioListener = false;
        } else {
            Debug.LogError("None added to remove");
        }
    }

    void Awake( )
    {
        m_PlayerControl = GetComponent< PlayerControl >( );
        // Dictionary.Add throws if the same PlayerControl is registered twice, so each player
        // object must have only one of these components.
        m_playerToListener.Add( m_PlayerControl, this );

        m_netview = GetComponent< NetView >();
		m_AudioManager = GameObject.FindObjectOfType< AudioManager >();
		
        // Only the object whose NetView is local gets a listener, so remote players' objects do
        // not add audio listeners.
        if (m_netview.isMine) {
            AddListener ();
        }
        else
        {
            m_addedAudioListener = false;
        }
		
    }

    void OnDestroy( )
    {
        if (m_addedAudioListener)
        {
            RemoveListener();
        }
        // Guards the removal because Awake may have failed before m_PlayerControl was set.
        if( m_PlayerControl != null )
        {
            m_playerToListener.Remove( m_PlayerControl );
        }
    }

    PlayerControl m_PlayerControl;
    NetView m_netview;
	AudioManager m_AudioManager;
    bool m_addedAudioListener;
    float m_DefaultAudioPointOffset = 2.0f;
}
