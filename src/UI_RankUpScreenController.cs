/*
 * Shows the end-of-mission rank up screen for one player and coordinates the host's and client's
 * choice to continue. SetupMenu stores the player and runs Init. Init picks rank 5, 10 or 14 from
 * the player's current tier, then sets the matching description, background and sound, marks that
 * tier's rank up as shown in the profile, and starts the rank up voice line. Making a choice hides
 * the prompts and shows a waiting message; on a client, AcceptedPressed also flags the client
 * ready, which ClientIsReady reads. The voice line is stopped on accept, on cancel and when the
 * screen is disabled.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/*!
 * \brief	Controls the rank up screen
 */
public class UI_RankUpScreenController : UI_MenuAction
{
	private UI_CustomEventSystem m_customEventSystem;

	public string m_rank5DescriptionID = null;	//< Localisation id for the rank5
	public string m_rank10DescriptionID = null;	//< Localisation id for the rank10
	public string m_rank14DescriptionID = null;	//< Localisation id for the rank14

	public Image m_backgroundImage = null;			//< The background image for the screen
	public Sprite m_rank5Image = null;				//< The information for the rank 5 screen
	public Sprite m_rank10Image = null;				//< The information for the rank 10 screen
	public Sprite m_rank14Image = null;				//< The information for the rank 14 screen
	public Text m_rankText = null;					//< The rank for the rank up screen
	public Text m_descriptionText = null;			//< The description for the rank

	private UserManager.Player m_currentPlayer;		//< The current player

	
	public GameObject m_continueObject = null;
	public GameObject m_retryObject = null;
	
	public Text m_continueText = null;
	public Text m_retryText = null;
	
	public GameObject m_waitingObject = null;
	public GameObject m_waitingClientObject = null;
	
	public GameObject m_PressAnyText = null;

	private AudioManager m_audioManager;					//< The mission's audio manager
	private AudioClipInstance m_rankUpVOAudioClipInstance = new AudioClipInstance();	//< The audio clip for the rank up vo
	
	private UI_AudioPlayer m_audioPlayer;					//< The UI audio player

	public GameObject m_restartConfirmation = null;

	public bool m_missionSuccesful = true;

	private bool m_playerHasMadeChoice = false;
	private bool m_hasTimeOut = false;
	public bool m_playerChooseToRetry = false;
    /// <summary>
    /// Static, so every instance shares this one-element parameter array; Init overwrites its only
    /// entry before each play.
    /// </summary>
    private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];

	public bool MissionSuccessful
	{
		set
		{
			m_missionSuccesful = value;

			// Only the continue text depends on role: clients get the continue prompt and the
			// master client gets the retry prompt. The retry text is always the safe house prompt.
			if(!NetManager.isMasterClient){
				m_continueText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_CONTINUE);
			}else{
				m_continueText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_RETRY);
				
			}
			m_retryText.text = LocalisationSystem.GetText(LocalisationID.PROMPT_SAFE_HOUSE);
		
		}
	}

	public bool PlayerHasMadeChoice
	{
		get
		{
			return m_playerHasMadeChoice;
		}
		set
		{
			m_playerHasMadeChoice = value;

			// Setting false only stores the value; the prompts are not shown again.
			if(m_playerHasMadeChoice == true){
				HidePromptsAndWaitForPlayer();
			}
		}
	}
	
	public bool HasTimedOut
	{
		get
		{
			return m_hasTimeOut;
		}
		set
		{
			m_hasTimeOut = value;
		}
	}

	public bool PlayerChooseToRetry
	{
		get
		{
			return m_playerChooseToRetry;
		}
		set
		{
			m_playerChooseToRetry = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		m_customEventSystem = GetComponentInParent<UI_CustomEventSystem>();
		// Selects this object in the nearest parent event system so the screen receives that
		// system's input.
		m_customEventSystem.SetSelectedGameObject(gameObject);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Each time the screen is shown, the timeout flag starts cleared.
		m_hasTimeOut = false;
	}
	
	protected override void OnDisable()
	{
		StopVOAudio();

		base.OnDisable();
	}

	/*!
	 * \brief	This method will setup the menu
	 */
	public void SetupMenu(UserManager.Player player)
	{
		m_currentPlayer = player;
		Init();
	}

	/*!
	 * \brief	This method will setup the data for the screen
	 */
	void Init()
	{
		m_audioPlayer = UI_AudioPlayer.Instance;
		
		// Clients get the continue object only; on the master client both objects keep their
		// current active state.
		if(!NetManager.isMasterClient){
			m_retryObject.SetActive(false);
			m_continueObject.SetActive(true);

			
		}



		// Any tier below Tier10 shows rank 5, Tier10 up to but excluding Tier14 shows rank 10, and
		// Tier14 and above shows rank 14. For example, a tier between Tier10 and Tier14 gives
		// rankToDisplay 10 and rankUpState 1.
		PlayerScoreTracking.Tier currentTier = m_currentPlayer.PlayerStats.GetCurrentTier();

		{
			int rankToDisplay = 5;
			string updatedTierShownFlagKey = null;

			// The value 0, 1 or 2 is passed to the voice line as its RankUp audio parameter.
			int rankUpState = 0;
            if (currentTier < PlayerScoreTracking.Tier.Tier10)
			{
				SetText(m_rank5DescriptionID);
				m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.RankUp5, null, AudioManager.Category.UI);
				
				m_backgroundImage.sprite = m_rank5Image;
			
				updatedTierShownFlagKey = ProfileKeys.BuildTierRankUpShownNotifiedKey(PlayerScoreTracking.Tier.Tier5);
            }
            else if (currentTier >= PlayerScoreTracking.Tier.Tier10 && currentTier < PlayerScoreTracking.Tier.Tier14)
			{
				rankToDisplay = 10;
				SetText(m_rank10DescriptionID);
				m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.RankUp10, null, AudioManager.Category.UI);
				
				m_backgroundImage.sprite = m_rank10Image;

				updatedTierShownFlagKey = ProfileKeys.BuildTierRankUpShownNotifiedKey(PlayerScoreTracking.Tier.Tier10);
				rankUpState = 1;
			}
            else if (currentTier >= PlayerScoreTracking.Tier.Tier14)
			{
				rankToDisplay = 14;
				SetText(m_rank14DescriptionID);
				m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.RankUp14, null, AudioManager.Category.UI);
				
				m_backgroundImage.sprite = m_rank14Image;

				updatedTierShownFlagKey = ProfileKeys.BuildTierRankUpShownNotifiedKey(PlayerScoreTracking.Tier.Tier14);
				rankUpState = 2;
			}
			
			m_rankText.text = rankToDisplay.ToString(); // update rankText loc

			// The three branches cover every tier, so a key is always built; the stored flag keeps
			// this rank up from being shown again.
			if (string.IsNullOrEmpty(updatedTierShownFlagKey) == false ) 
			{
				m_currentPlayer.PlayerStats.Profile.PlayerStats.SetProfileValue(updatedTierShownFlagKey, true);  // Don't show again next time. 
			}
			
			// Play VO
			m_audioManager = (AudioManager)PersistentScripts.AudioManager;
			m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("RankUp", new AudioParameterValue().SetInt(rankUpState));


			// The clip instance is kept so StopVOAudio can stop this line later.
			m_audioManager.Play("VO_RankUps", AudioManager.Category.VO, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, m_rankUpVOAudioClipInstance,null,1.0f, 1.0f, m_audioParams);
		}
	}

	/*!
	 * \brief	This method will set the text
	 */
	void SetText(string localiastionID)
	{
		// sets the current rank and its associated description

		LocalisationID textID;
		// A null or empty ID, or a name that is not a LocalisationID member (Enum.Parse throws
		// ArgumentException), falls back to EMPTY_STRING; only the invalid name is logged.
		if(string.IsNullOrEmpty(localiastionID)){
			textID = LocalisationID.EMPTY_STRING;
		}else{
			try {
				textID = (LocalisationID)System.Enum.Parse (typeof(LocalisationID), localiastionID);
			} catch (System.ArgumentException) {
				Debug.LogError("Rankup screen has a description localisation ID set to invalid ID", this);
				textID = LocalisationID.EMPTY_STRING;
			}
		}
		
		m_descriptionText.text = LocalisationSystem.GetText(textID);
	}

	public override void SelectedOption (string value, UI_Menu actioningMenu, int optionIdx)
	{
		
	}

	
	public override void MenuCancel (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{
	}

	public override void MenuAction (string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData)
	{		
	}

	public void AcceptedPressed()
	{
		// Only a client marks itself ready and hides its prompts here; on the master client this
		// call only stops the voice line.
		if(!NetManager.isMasterClient) // client pressed good times, set to true
		{
			NetRoomGameView.Instance.ClientSetIsReady = true;
			HidePromptsAndWaitForPlayer();
		}

		StopVOAudio();
	}
	
	public void CancelPressed()
	{
		StopVOAudio();
	}

	void HidePromptsAndWaitForPlayer()
	{
		// The master client shows the waiting-for-client object and a client shows the waiting
		// object; both hide the press-any text and the continue and retry objects.
		if(NetManager.isMasterClient){
			m_waitingClientObject.SetActive(true);
			m_PressAnyText.SetActive(false);
		}else{
			m_waitingObject.SetActive(true); 
			m_PressAnyText.SetActive(false);
		}

		m_continueObject.SetActive(false);
		
		m_retryObject.SetActive(false);
	}

	public bool ClientIsReady()
	{
		// True when the client has no key rank up, or has one and has flagged itself ready.
		return (NetRoomGameView.Instance.ClientHasKeyRankUp == false || 
		        (NetRoomGameView.Instance.ClientHasKeyRankUp == true && NetRoomGameView.Instance.ClientSetIsReady == true));
		
	}
	 
	 
	
	private void StopVOAudio()
	{
		// Stops the clip only while its instance is valid; before Init runs, m_audioManager is
		// null and nothing happens.
		if (m_audioManager != null && m_rankUpVOAudioClipInstance != null && m_rankUpVOAudioClipInstance.Valid)
		{
			m_audioManager.Stop(m_rankUpVOAudioClipInstance);
		}
	}
}
