/*
 * Menu action that starts a level load with a fade-out when accepted. GetLevelToLoad picks the
 * override level first, then the plan's current level, then the default. Online, only the master
 * client acts: it sends the next level and hardcore flag through the room view, locks and closes
 * the room, then fades; other online clients do nothing. Cancel deactivates the selected
 * decorator.
 */
using UnityEngine;

public class UI_LevelLoader : UI_MenuAction
{
	public string m_defaultLevel;
	public string m_overrideLevel;
	
	private UI_AudioPlayer m_audioPlayer;
	
	private PlanDetails m_planDetails;
	
	protected override void Awake()
	{
		base.Awake();
		
		// A missing PlanDetails is only logged here; loading still goes on to read from it.
		m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
		if( m_planDetails == null )
		{
			Debug.LogError("UI_LevelLoader couldn't find PlanDetails to record level selection in.");
		}
		
		m_audioPlayer = UI_AudioPlayer.Instance;
	}
	
	public override void MenuAction( string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData )
	{
		string levelToLoad = GetLevelToLoad();
		// Online play has only the master client start the load, after setting the next level and
		// locking the room; offline play fades straight to the level.
		if ( NetManager.NetOnlineMode && NetManager.isMasterClient )
		{
			if( !string.IsNullOrEmpty( levelToLoad ) )
			{
				Debug.Log( "UI_LevelLoader:Activate: About to Start Loading Online Game: " + levelToLoad );
				NetRoomGameView.Instance.MasterSetNextLoadLevel( levelToLoad, m_planDetails.m_hardcoreMode );
				NetRoomGameView.Instance.RoomLockedMode = true;
				NetManager.RoomClosedAndInvisible();
				FadeinOut.GetFader().FadeOut( levelToLoad, null, null );
				if( m_audioPlayer != null )
				{
					m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.SelectGlobal, null, AudioManager.Category.UI );
				}
			}
		}
		else if ( !NetManager.NetOnlineMode )
		{
			if( !string.IsNullOrEmpty( levelToLoad ) )
			{
				FadeinOut.GetFader().FadeOut( levelToLoad, null, null );
				if( m_audioPlayer != null )
				{
					m_audioPlayer.PlayUISound( UI_AudioPlayer.UISound.SelectGlobal, null, AudioManager.Category.UI );
				}
			}
		}
	}
	
	string GetLevelToLoad()
	{
		// Empty strings count as unset at each step, so an empty override with a plan level set
		// returns the plan level.
		if ( !string.IsNullOrEmpty( m_overrideLevel ) )
		{
			return m_overrideLevel;
		}
		else if ( !string.IsNullOrEmpty( m_planDetails.m_currentLevelName ) )
		{
			return m_planDetails.m_currentLevelName;
		}
		else if ( !string.IsNullOrEmpty( m_defaultLevel ) )
		{
			return m_defaultLevel;
		}
		else
		{
			Debug.LogError( "UI_LevelLoader has no level to load, set one in the plan or supply a default in the editor." );
			// A null result makes MenuAction skip both the fade and the sound.
			return null;
		}
	}
	
	public override void MenuCancel( string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData )
	{
		SafeHouseGameLogic safeHouseGameLogic = SafeHouseGameLogic.Instance;
		if( safeHouseGameLogic != null )
		{
			safeHouseGameLogic.DeactivateSelectedDecorator( UI_AudioPlayer.UISound.Back );
		}
	}
	
	public override void SelectedOption( string value, UI_Menu actioningMenu, int optionIdx )
	{
	}
}
