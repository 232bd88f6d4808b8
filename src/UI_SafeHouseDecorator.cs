/*
 * Base safe-house decorator that opens a UI prefab for a player and tracks which local players
 * stand in its trigger volumes. The trigger filter's callbacks add and remove players and fade the
 * 2D decorator. They also record this decorator per player number in a shared static map, which
 * GetSelectedSafeHouseDecoratorForPlayer reads. Activate instantiates the UI (preferring the PC
 * prefab), hands it the player number and starts background sound; Deactivate destroys the UI and
 * stops the sound. A static array of enabled instances lets PlayerLeft remove a player from every
 * decorator at once.
 */
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;

public class UI_SafeHouseDecorator : UI_Decorator
{
    /// <summary>
    /// Bit flags, so several requirements can be combined in one field.
    /// </summary>
    [System.Flags]
    public enum AdditionalRequirement
    {
        CheckIsSignedInPSN = 1 << 0,
        CheckPSPlus = 1 << 1,
        CheckNotLocalCoop = 1 << 2
    }

    /// <summary>
    /// When set, CanHighlight admits only the local lead player, and online only on the master
    /// client.
    /// </summary>
    public bool m_leadPlayerOnly;

    [EnumFlag("Additional Requirements")]
    public AdditionalRequirement m_additionalRequirements;

    public GameObject m_UIPrefab;
    public GameObject m_UIPrefabPC;

    public bool m_interactive = true;

    private GameObject m_uiInstance;
    private AudioManager m_audioManager;

    private List<UserManager.Player> m_playersInTrigger = new List<UserManager.Player>();

    public UI_AudioPlayer.UISound m_activateSound = UI_AudioPlayer.UISound.SelectGlobal;

    /// <summary>
    /// Player whose controls last chose the prompt icon; set to null whenever any player leaves.
    /// </summary>
    public UserManager.Player m_LastPlayer { get; private set; }

    private AudioClipInstance m_uiBackgroundSoundClipInstance = new AudioClipInstance();

    public bool PlayerInTrigger
    {
        get { return m_playersInTrigger.Count > 0; }
    }

    /// <summary>
    /// Every enabled instance, kept up to date by OnEnable and OnDisable.
    /// </summary>
    private static UI_SafeHouseDecorator[] m_allActive = new UI_SafeHouseDecorator[0];

    /// <summary>
    /// Removes the player from the trigger set of every enabled decorator, fading out any decorator
    /// left empty.
    /// </summary>
    public static void PlayerLeft(UserManager.Player player)
    {
        int count = m_allActive.Length;
        for (int i = 0; i < count; ++i)
        {
            m_allActive[i].PlayerLeftTrigger(player);
        }
    }

    /// <summary>
    /// Maps each player number to the last interactive decorator it entered. Entries are set to
    /// null rather than removed when the player leaves or the decorator is disabled, so a lookup
    /// returns null for both a missing key and a cleared one.
    /// </summary>
    private static Dictionary<UserManager.PlayerNumber, UI_SafeHouseDecorator> m_playerSelectedDecorators = new Dictionary<UserManager.PlayerNumber, UI_SafeHouseDecorator>(UserManager.PlayerNumberEqualityComparer.Default);
    public static UI_SafeHouseDecorator GetSelectedSafeHouseDecoratorForPlayer(UserManager.PlayerNumber playerNumber)
    {
        UI_SafeHouseDecorator decorator = null;
        m_playerSelectedDecorators.TryGetValue(playerNumber, out decorator);
        return decorator;
    }

    protected virtual void Awake()
    {
        var triggers = GetComponents<Collider>();
        gameObject.AddComponent<OnTriggerEnterExitFilter>().Init(
            "UI_SafeHouseDecorator",
            triggers,
            FilteredOnTriggerEnter,
            FilteredOnTriggerExit);
        m_audioPlayer = UI_AudioPlayer.Instance;
    }


    protected override void OnEnable()
    {
        DebugHelpers.LogMethod(DebugHelpers.LogGroup.VanState);
        base.OnEnable();
        Helpers.AddToArray(ref m_allActive, this);
    }

    protected override void OnDisable()
    {
        DebugHelpers.LogMethod(DebugHelpers.LogGroup.VanState);
        Helpers.RemoveFromArrayQuick(ref m_allActive, this);
        if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid)
        {
            m_audioManager.Stop(m_uiBackgroundSoundClipInstance);
        }
        // Clears any selection still pointing at this decorator, so lookups never return a
        // disabled instance.
        foreach (var playerNumber in UserManager.PlayerNumbers)
        {
            UI_SafeHouseDecorator decorator = null;
            if (
               m_playerSelectedDecorators.TryGetValue(playerNumber, out decorator) &&
               decorator == this)
            {
                m_playerSelectedDecorators[playerNumber] = null;
            }
        }

        base.OnDisable();
    }

    /// <summary>
    /// One flag per player number, so the player number must index 0 to 3. The flag is true only
    /// while Activate runs, so CanActivate answers false for that player during
    /// PassedCheckActivate.
    /// </summary>
    private bool[] m_activateRequested = new bool[4];

    public void Activate(UserManager.Player player)
    {
        m_activateRequested[(int)player.PlayerNumber] = true;

        PassedCheckActivate(player);

        m_activateRequested[(int)player.PlayerNumber] = false;
    }

    private void PassedCheckActivate(UserManager.Player player)
    {
        // Nothing happens without m_UIPrefab, even when a PC prefab is assigned.
        if (m_UIPrefab != null)
        {
            UserManager.PlayerNumber playerNumber = player == null ? UserManager.PlayerNumber.Invalid : player.PlayerNumber;

            // A null player or invalid number skips creating the UI, but the activate sound and
            // menu music parameter still apply.
            if (playerNumber.IsValid())
            {
                if (m_UIPrefabPC != null)
                {
                    // The PC prefab takes precedence whenever it is assigned.
                    m_uiInstance = GameObject.Instantiate(m_UIPrefabPC);
                }
                else
                {
                    m_uiInstance = GameObject.Instantiate(m_UIPrefab);
                }
                if (m_uiInstance != null)
                {
                    foreach (var dependant in m_uiInstance.GetInterfacesInChildren<UI_IPlayerNumberDependent>())
                    {
                        dependant.SetPlayerNumber(playerNumber);
                    }
                    if (NetAnalytics.Instance != null)
                    {
                        // Instantiate appends "(Clone)" to the name; stripping it logs the
                        // prefab's own name as the screen.
                        NetAnalytics.Instance.LogScreen(m_uiInstance.name.Replace("(Clone)", string.Empty));
                    }
                    if (m_audioManager == null)
					{
                        m_audioManager = (AudioManager)PersistentScripts.AudioManager;
					}
                    // The background sound is tracked in m_uiBackgroundSoundClipInstance so that
                    // Deactivate and OnDisable can stop it.
                    m_audioManager.Play("UI_Screens", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, m_uiBackgroundSoundClipInstance);
                }
                else
                {
                    Debug.LogErrorFormat(this, "UI_SafeHouseDecorator.Activate - failed to instantiate m_UIPrefab '{0}'", m_UIPrefab.name);
                }
            }
            if (m_audioPlayer == null)
            {
                m_audioPlayer = UI_AudioPlayer.Instance;
            }
            if (m_audioPlayer != null)
            {
                m_audioPlayer.PlayUISound(m_activateSound);
            }

            LevelData levelData = (LevelData)PersistentScripts.LevelData;
            levelData.MusicSetMenuParameter(true);
        }
    }

    public void Deactivate(UI_AudioPlayer.UISound deactivateSound)
    {
        // Sound, stopping and the analytics screen change happen only when a UI is open; otherwise
        // the call does nothing.
        if (m_uiInstance != null)
        {
            GameObject.Destroy(m_uiInstance);
            if (m_audioPlayer == null)
            {
                m_audioPlayer = UI_AudioPlayer.Instance;
            }
            if (m_audioPlayer != null)
            {
                m_audioPlayer.PlayUISound(deactivateSound);
            }
            if (m_audioManager != null && m_uiBackgroundSoundClipInstance != null && m_uiBackgroundSoundClipInstance.Valid)
            {
                m_audioManager.Stop(m_uiBackgroundSoundClipInstance);
            }
            LogScreenSafeHouse();
        }
    }

    public static void LogScreenSafeHouse()
    {
        if (NetAnalytics.Instance != null)
        {
            NetAnalytics.Instance.LogScreen("SafeHouse");
        }
    }

    protected override bool DrawDecorator()
    {
        // The world prompt is hidden while this decorator's UI is open or the pause menu is
        // active.
        if (m_uiInstance != null || UI_PauseMenuController.PauseMenuActive)
        {
            return false;
        }

        return true;
    }

    protected override void Update2DDecorator(out bool isActivated, out bool isHighlighted, out bool isInteractive, out int cost)
    {
        isActivated = false;
        isHighlighted = false;
        bool playerNotInSpectate = false;
        // Highlighted if any non-spectating player passes CanHighlight; the loop stops at the
        // first such player.
        foreach (var player in m_playersInTrigger)
        {
            if (player != null && player.PlayerControls != null && player.PlayerControl.enabled)
            {
                playerNotInSpectate = true;
                if (CanHighlight(player.PlayerControls))
                {
                    isHighlighted = true;
                    break;
                }
            }
        }

        // check if one of the players had been speactating
        if (!playerNotInSpectate && m_playersInTrigger.Count > 0)
        {
            // kick them out the safehouse decorator
            m_playersInTrigger.Clear();
            FadeDecoratorOut();
            m_showHighlight = false;
        }

        cost = 0;
        isInteractive = m_interactive;
    }

    protected override void OnForceInactive()
    {
        // Nothing. Keep it active in this exceptional case.
    }

    private void FilteredOnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
            if(player != null)
            {
                FadeDecoratorIn();
                m_playersInTrigger.Add(player);

                if (m_interactive)
                {
                    // Only interactive decorators become a player's selection; if triggers
                    // overlap, the latest entry wins.
                    m_playerSelectedDecorators[player.PlayerNumber] = this;

                    // The prompt icon follows the first player in, or the second when the first
                    // cannot highlight, such as a non-lead player on a lead-only decorator.
                    if (m_playersInTrigger.Count == 1 ||
                        m_playersInTrigger.Count == 2 && !CanHighlight(m_playersInTrigger[0].PlayerControls))
                    {
                        SetIconForCurrentDeviceType(player);
                    }
                }

                m_showHighlight = true;
            }
        }
    }

    private void FilteredOnTriggerExit(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
            if(player != null)
            {
                PlayerLeftTrigger(player);
            }
        }
    }

    private void PlayerLeftTrigger(UserManager.Player player)
    {
        m_playersInTrigger.Remove(player);
        UI_SafeHouseDecorator decorator = null;
        // The selection is cleared only if it still points here, since the player may already have
        // entered another decorator.
        if (m_playerSelectedDecorators.TryGetValue(player.PlayerNumber, out decorator) && decorator == this)
        {
            m_playerSelectedDecorators[player.PlayerNumber] = null;
        }

        if (m_playersInTrigger.Count == 0)
        {
            FadeDecoratorOut();
            m_showHighlight = false;
        }

        // If players remain, the icon switches to the first one still inside.
        if (m_playersInTrigger.Count != 0)
        {
            SetIconForCurrentDeviceType(m_playersInTrigger[0]);
        }

        // Set after the icon update above, so it ends null even when players remain.
        m_LastPlayer = null;
    }

    protected override void UpdatePrompts()
    {
        base.UpdatePrompts();
        // Re-applies the icon for the last player, so the sprite follows that player's current
        // action map type when prompts refresh.
        if (m_LastPlayer != null)
        {
            SetIconForCurrentDeviceType(m_LastPlayer);
        }
    }

    private void SetIconForCurrentDeviceType(UserManager.Player player)
    {
        if (m_decorator2D != null && m_decorator2D.InteractiveIndicatorImage != null)
        {
            UI_ButtonIcons buttonIconsManager = (UI_ButtonIcons)PersistentScripts.UIButtonIcons;
            if (buttonIconsManager != null && player != null && player.PlayerControls != null)
            {
                // Mapping from m_originalSprite, not the current sprite, lets repeated calls
                // switch between device types.
                m_decorator2D.InteractiveIndicatorImage.sprite = buttonIconsManager.GetSpriteForButton(m_decorator2D.m_originalSprite, player.PlayerControls.actionMapType, UI_ButtonIcons.SpriteType.Game);
                m_LastPlayer = player;
            }
        }
    }

    private void Hide()
    {

    }

    internal bool CanHighlight(PlayerControls playerControls)
    {
        bool canHighlight = true;

        if (m_leadPlayerOnly)
        {
            // Online, clients other than the master never highlight a lead-only decorator.
            canHighlight &= NetManager.offlineMode || NetManager.isMasterClient;

            if (canHighlight)
            {
                var leadPlayer = m_userManager.GetLocalLeadPlayer(true);
                // The lead player is identified by comparing controls objects; a missing lead
                // player fails.
                canHighlight &= (leadPlayer != null) && (leadPlayer.PlayerControls == playerControls);
            }
        }

        return canHighlight;
    }

    internal virtual bool CanActivate(PlayerControls playerControls)
    {
        if (!CanHighlight(playerControls)) return false;

        // Any kind of player is looked up here, not only local ones; an unknown object cannot
        // activate.
        var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, playerControls.gameObject);
        return player == null ? false : !m_activateRequested[(int)player.PlayerNumber];
    }
}
