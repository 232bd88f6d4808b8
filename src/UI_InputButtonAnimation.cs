/*
 * Plays this object's Animation whenever any gamepad presses the action named in m_button. Start
 * resolves that name once by scanning every ActionMapEntry value for the one whose
 * ActionMapEntryAttribute ActionName equals it. If none matches, it logs an error and m_action
 * keeps the enum's default value.
 */
using UnityEngine;

public class UI_InputButtonAnimation : MonoBehaviour 
{
	[Popup( typeof( PlayerControls.ActionMapEntry ), 6, 15, true)]
	public string m_button;
	private PlayerControls.ActionMapEntry m_action;

	Animation m_animation;

	void Start () 
	{
		m_animation = gameObject.GetComponent<Animation>();
		
		if (m_animation == null) 
		{
			Debug.LogError ("UI_InputButtonAnimation is placed on a gameobject without an Animation component. This won't work.", this);
		}
		
		bool found = false;
		foreach( PlayerControls.ActionMapEntry entry in System.Enum.GetValues( typeof( PlayerControls.ActionMapEntry ) ))
		{
			System.Enum cachedEntry = PlayerControls.ActionMapEntryCache.Get( (int)entry );
			if( EnumHelpers.GetAttribute<PlayerControls.ActionMapEntryAttribute>( ref cachedEntry ).ActionName.CompareTo( m_button ) == 0 )
			{
				found = true;
				m_action = entry;
				break;
			}
		}
		if( !found )
		{
			Debug.LogError( string.Format( "UI_InputButtonAnimation.Start - failed to find ActionMapEntry for {0}", m_button ) );	
		}
	}

	void Update () 
	{
		if( UI_Controls_Helper.GetButtonAnyPad( m_action, PlayerControls.ActionType.Pressed, false ) )
		{
			m_animation.Play ();
		}
	}

}
