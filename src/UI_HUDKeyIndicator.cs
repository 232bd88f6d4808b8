/*
 * Shows one HUD icon for each key class the player holds. Each update counts the player's
 * unconsumed Keys items by class, hides icons whose class count has dropped to zero, then shows
 * icons for newly present classes with a sound. m_shownKeyTypes has one entry per icon image and
 * records which classes occupy the slots. m_showingKeyClassTypes stops a class from being shown
 * twice.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_HUDKeyIndicator : GenericDeterministicUpdateObject 
{
	public UserManager.PlayerNumber PlayerNumber = UserManager.PlayerNumber.Invalid;

	public UI_HUDKeyIndicator.KeyTypeIndicator[] m_keyTypeIndicators;

	public Image[] m_keyIndicatorImages;
	public Animator[] m_keyIndicatorAnimators;
	UserManager m_userManager;
	AudioManager m_audioManager;

	[System.Serializable]
	public class KeyTypeIndicator
	{
		public Keys.KeyClassType m_keyClassType;
		public Sprite m_hasKeysSprite;
		public Sprite m_noKeysSprite;
	}

	/// <summary>
	/// Holds one counter per KeyClassType value, indexed by the enum cast to int, so the enum
	/// values are expected to run from zero without gaps.
	/// </summary>
	private int[] m_keysCount = new int[System.Enum.GetValues(typeof(Keys.KeyClassType)).Length];

	private Keys.KeyClassType[] m_shownKeyTypes;

	private HashSet<Keys.KeyClassType> m_showingKeyClassTypes = new HashSet<Keys.KeyClassType>();

	protected override void Start () 
	{
		base.Start ();
		
		m_userManager = UserManager.Instance;
		m_audioManager = (AudioManager)PersistentScripts.AudioManager;
	}

    public override bool DoUpdate { get { return true; } }
	public override bool DoFixedUpdate { get { return false; } }
	public override bool DoLateUpdate { get { return false; } } 

	public override void DUOUpdate ()
	{
		base.DUOUpdate ();

		for (int i = 0; i < m_keysCount.Length; i++)
		{
			m_keysCount[i] = 0;
		}
		if (PlayerNumber != UserManager.PlayerNumber.Invalid) 
		{
			UserManager.Player player = m_userManager.GetPlayer(PlayerNumber, true);
			if (player != null && player.Inventory != null && player.Inventory.Collectables.Count > 0) 
			{
				foreach (CollectableItem item in player.Inventory.Collectables)
				{ 
					// The exact type comparison means only items whose runtime type is Keys itself
					// are counted.
					if (item.Consumed == false && item.GetType() == typeof(Keys)) 
					{
						Keys key = item as Keys;

						m_keysCount[(int)key.m_KeyClassType]++;
					}
				}
			}
		}

		for (int i = 0; i < m_shownKeyTypes.Length; i++)
		{
			if (m_shownKeyTypes[i] != Keys.KeyClassType.none && m_keysCount[(int)m_shownKeyTypes[i]] == 0)
			{
				int keyIndicatorIndex = (int)m_shownKeyTypes[i];
				// The image index comes from the class, not the slot. With four key classes, class
				// 0 uses image 3 and class 3 uses image 0.
				ShowHideKey(m_keysCount.Length - keyIndicatorIndex - 1, m_shownKeyTypes[i], false, true);
				m_shownKeyTypes[i] = Keys.KeyClassType.none;
			}
		}

		CheckNewKeysToShow ();
	}

	protected override void OnEnable()
	{
		base.OnEnable ();

		m_showingKeyClassTypes.Clear ();
		
		// Every entry starts as none, meaning a free slot. The counts from the last update are
		// reused, so keys already held reappear without a sound.
		m_shownKeyTypes = new Keys.KeyClassType[m_keyIndicatorImages.Length];
		for (int i = 0; i < m_shownKeyTypes.Length; i++)
		{
			m_shownKeyTypes[i] = Keys.KeyClassType.none;
		}

		CheckNewKeysToShow(false);
	}

	private void CheckNewKeysToShow(bool playSound = true)
	{
		for (int i = 0; i < m_keysCount.Length; i++)
		{
			if (m_keysCount[i] > 0 && !m_showingKeyClassTypes.Contains((Keys.KeyClassType)i))
			{
				// A class is shown only if a free slot exists; otherwise it waits until another
				// class is hidden.
				for (int j = 0; j < m_shownKeyTypes.Length; j++)
				{
					if (m_shownKeyTypes[j] == Keys.KeyClassType.none)
					{
						ShowHideKey(m_keysCount.Length - i - 1, (Keys.KeyClassType)i, true, playSound);
						m_shownKeyTypes[j] = (Keys.KeyClassType)i;

						break;
					}
				}
			}
		}
	}

	private void ShowHideKey(int index, Keys.KeyClassType type, bool show, bool playSound = true)
	{
		m_keyIndicatorImages[index].sprite = GetSprite(type, show);
		m_keyIndicatorAnimators[index].SetBool("isVisible", show);

		if (show)
		{
			m_showingKeyClassTypes.Add(type);
			
			if (playSound) 
			{
				if (m_audioManager == null)
				{
					m_audioManager = (AudioManager)PersistentScripts.AudioManager;
				}
				m_audioManager.Play("UI_KeyCardIcon", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, null, null, Random.Range(1.0f, 1.0f), Random.Range(1.0f, 1.0f));
			}
		}
		else
		{
			m_showingKeyClassTypes.Remove(type);
		}
	}
	
	/// <summary>
	/// Returns null when no indicator entry matches the class.
	/// </summary>
	private Sprite GetSprite(Keys.KeyClassType type, bool hasKeys)
	{
		foreach(KeyTypeIndicator keyTypeIndicator in m_keyTypeIndicators)
		{
			if (keyTypeIndicator.m_keyClassType == type)
			{
				return hasKeys ? keyTypeIndicator.m_hasKeysSprite : keyTypeIndicator.m_noKeysSprite;
			}
		}
		
		return null;
	}
}
