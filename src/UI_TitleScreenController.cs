using UnityEngine;

public class UI_TitleScreenController : MonoBehaviour
{

	// Use this for initialization
	private void Start ()
	{
		ResetOnlineStates();
	}

    public static void ResetOnlineStates()
    {
		// Runs on every title screen start, so the game always returns to offline mode with the
		// default main menu as the first level.
		NetConfig.PressedOnlineMenuButton = false;
		NetRoomManager.Instance.InitialLoadLevel = NetConfig.DefaultMainMenu; 

		 
		Debug.Log("UI_TitleScreenController : Start() - OFFLINE ENABLED");
		NetConfig.SetNetOfflineMode();
    }
	
	void OnEnable()
	{
        if (NetAnalytics.Instance != null)
            NetAnalytics.Instance.LogScreen("UI_Title");

        // A login is tried every time the title screen is enabled, and the start button tries it
        // again.
        NetGaeSocialManager.Instance.Login();
	}

	private void OnDisable()
	{

	}
	/*!
	 * \brief	This method is called when the start button is clicked
	 */
	public void OnStartButtonClicked()
	{ 
		NetGaeSocialManager.Instance.Login();
	}

	/*!
	 * \brief	This method is called when the offline button is clicked
	 */
	public void OnOfflineButtonClicked(string targetLevel)
	{
		LoadLevelOffline(targetLevel);
	}

    /// <summary>
    /// Go Offline if not Offline already
    /// </summary>
    public static void LoadLevelOffline(string targetLevel)
	{
		// The plan is reset even when the mode switch below does not happen.
		PlanDetails planDetails = (PlanDetails)PersistentScripts.PlanDetails;
		if (planDetails != null)
		{
			planDetails.ResetPlan();
		}

		if(NetManager.NetOfflineAndOnlineModeEnabled())
        {
    		// The switch to offline, the mapping clear and the level load only happen when joined
    		// or connected to the master. Otherwise nothing loads.
    		if (NetManager.ConnectionDetailed == NetPeerState.Joined ||
				NetManager.ConnectionDetailed == NetPeerState.ConnectedToMaster)
        	{
	    		Debug.Log("UI_TitleScreenController : OFFLINE ENABLED");

        		NetConfig.PressedOnlineMenuButton = false;
	    		NetConfig.SetNetOfflineMode();
	    		if (UserManager.Instance != null)
					UserManager.Instance.ClearNetIDMapping();
				string targetLvl = targetLevel;
				// With no target level given, the online hub level is loaded.
				if (string.IsNullOrEmpty(targetLvl))
					targetLvl = NetConfig.DefaultOnlineHubLevel;
	            FadeinOut.GetFader().FadeOut(targetLvl);         
        	}
		}
	}


    /// <summary>
    /// Go Online if not online already
    /// </summary>
    public static void OnOnlineButtonClicked()
    {

    	// Goes online only when both modes are enabled and the lobby server is connected. It loads
    	// no level itself.
    	if(NetManager.NetOfflineAndOnlineModeEnabled () && NetManager.isConnectedToLobbyServer)
    	{
    		Debug.Log("UI_TitleScreenController : ONLINE ENABLED");
            
    		NetConfig.PressedOnlineMenuButton = true;
    		NetConfig.SetNetOnlineMode();
    		if(UserManager.Instance != null)
    			UserManager.Instance.ClearNetIDMapping();
    	}
    }

	
	/*!
	 * \brief	This method is called when the test scene button is clicked
	 */
	public void OnTestSceneButtonClicked(string targetLevel)
	{
	
		LoadLevelOffline(targetLevel );
	}
	
	
}
