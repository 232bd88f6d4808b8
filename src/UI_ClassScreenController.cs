/*
 * Shows a player's class screen: player name, cash and class image, with perk icons refreshed from
 * the plan. Init needs both the lookups made in Start and a player number, so whichever of Start
 * or SetPlayerNumber comes second runs it. While AllowClassChange is true, pressing L2 or R2
 * refreshes the icons and image, plays a sound and calls the plan's default-loadout step.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_ClassScreenController : MonoBehaviour, UI_IPlayerNumberDependent
{
	public UserManager.PlayerNumber m_playerNumber = UserManager.PlayerNumber.Invalid;
	private bool m_playerNumberSet = false;

	public Text m_currentClassText;
	public Text m_playerNameText;
	public Text m_cashText;
	public Image m_classImage;
	
	/// <summary>
	/// Set at the end of Start, which lets SetPlayerNumber tell whether the references Init needs
	/// have been fetched yet.
	/// </summary>
	private bool m_started = false;
	
	private UI_AudioPlayer m_audioPlayer;
	private PlanDetails m_planDetails;
	private UI_PerkScreenController m_perkScreenController = null;
	private PlayerStats m_playerStats = null;
	private UserManager m_userManager = null;
	private GameLogic m_gameLogic = null;
	
	[Serializable]
	public struct ClassSprite
	{
		public Sprite sprite;
	}
	
	public ClassSprite[] m_classSprites;

	/// <summary>
	/// If Start has already run, Init runs now; otherwise Start runs it later. A later call re-runs
	/// Init for the new number.
	/// </summary>
	void UI_IPlayerNumberDependent.SetPlayerNumber(UserManager.PlayerNumber playerNumber)
	{
		m_playerNumber = playerNumber;
		m_playerNumberSet = true;

		if (m_started)
		{
			Init();
		}
	}
	
	public bool AllowClassChange
	{
		get;
		set;
	}
	
	private void Start()
	{
		m_audioPlayer = UI_AudioPlayer.Instance;
		m_planDetails = (PlanDetails)PersistentScripts.PlanDetails;
		m_perkScreenController = FindObjectOfType<UI_PerkScreenController>();
		m_userManager = UserManager.Instance;
		m_gameLogic = GameLogic.Instance;
		
		m_started = true;

		if (m_playerNumberSet)
		{
			Init();
		}

		UI_Helpers.ExclusiveOverlayEnabled = true;

	}
	
	private void OnDisable()
	{
		UI_Helpers.ExclusiveOverlayEnabled = false;
	}

	private void Init()
	{	
		if (m_planDetails != null)
		{
			if (m_perkScreenController != null)
			{
				m_perkScreenController.SetIconsFromPlan();
			}

			SetClassImage();		
		}
		
		// The name text is left unchanged when profile persistence is missing.
		ProfilePersistence profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
		if (profilePersistence != null)
		{
			m_playerNameText.text = profilePersistence.GetPlayerName(m_playerNumber);
		}
		
		if (m_userManager != null)
		{
			UserManager.Player player = m_userManager.GetPlayer(m_playerNumber, false);
			if (player != null)
			{
				m_playerStats = player.PlayerStats;
				if (m_playerStats != null)
				{
					// Shown with a pound sign, so 250 becomes "£250".
					m_cashText.text = string.Format("£{0}", m_playerStats.GetCurrentMoney());
				}
			}
		}
	}
	
	private void Update()
	{
		// Input is ignored until Start has fetched the plan details.
		if (m_planDetails == null) return;

		if (AllowClassChange && m_playerNumberSet)
		{
			PlayerControls playerControls = UI_Controls_Helper.GetControlsForPlayer(m_playerNumber, false);
			if (playerControls == null) return;

			// L2 is checked first, so if both triggers are pressed in the same frame only the L2
			// branch runs.
			if (playerControls.GetValue(PlayerControls.ActionMapEntry.GUIL2, PlayerControls.ActionType.Pressed) > 0f)
			{
				ChangeClass(false);
			}
			else if (playerControls.GetValue(PlayerControls.ActionMapEntry.GUIR2, PlayerControls.ActionType.Pressed) > 0f)
			{
				ChangeClass(true);
			}
		}
	}

	private void ChangeClass(bool increase)
	{
		if (m_perkScreenController != null)
		{
			m_perkScreenController.SetIconsFromPlan();
		}
		
		if( m_audioPlayer != null )
			m_audioPlayer.PlayUISound(UI_AudioPlayer.UISound.NavGlobal);
		
		SetClassImage();
		
		m_planDetails.ApplyDefaultLoadoutIfNotCustomInventory(m_gameLogic.m_levelData, m_playerNumber);
	}
	
	private void SetClassImage()
	{
		if (m_classSprites != null)
		{
			foreach (ClassSprite classSprite in m_classSprites)
			{
				m_classImage.sprite = classSprite.sprite;
			}
		}
	}
}
