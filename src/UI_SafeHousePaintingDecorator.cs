/*
 * Safe-house painting decorator that shows the attached painting's completion percentage and a
 * localised description. The text is filled once, on the first trigger entry. Entering then fades
 * the decorator in, records local players and, for interactive decorators, maps the player's game
 * object to this decorator. Leaving fades it out and clears that mapping if it still points here.
 * Changes to the room's safe-house customisation property refresh the percentage.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_SafeHousePaintingDecorator : UI_Decorator
{
    public bool m_interactive = true;

    private SafeHousePainting m_painting;

    private HashSet<UserManager.Player> m_playersInTrigger = new HashSet<UserManager.Player>();

    /// <summary>
    /// Keyed by the player's collider game object; entries are set to null rather than removed.
    /// </summary>
    private static Dictionary<GameObject, UI_SafeHousePaintingDecorator> m_playerSelectedDecorators = new Dictionary<GameObject, UI_SafeHousePaintingDecorator>();

    private void Awake()
    {
        var triggers = GetComponents<Collider>();
        gameObject.AddComponent<OnTriggerEnterExitFilter>().Init(
            "UI_SafeHousePaintingDecorator",
            triggers,
            FilteredOnTriggerEnter,
            FilteredOnTriggerExit);

        m_useLargerDecorators = true;
    }

    protected override void Start()
    {
        base.Start();

        NetRoomGameView.Instance.OnSafeHouseCustomisationsPropertyChanged += OnSafeHouseCustomisationsPropertyChanged;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        NetRoomGameView.Instance.OnSafeHouseCustomisationsPropertyChanged -= OnSafeHouseCustomisationsPropertyChanged;
        base.OnDisable();
    }

    private void OnSafeHouseCustomisationsPropertyChanged(string value)
    {
        SetPercentageCompletedText();
    }

    private void FilteredOnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            // This runs before the player lookup, so any Player-tagged collider fills the text the
            // first time.
            SetTextIfNotSet();
            var player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
            if(player != null)
            {
                FadeDecoratorIn();
                m_playersInTrigger.Add(player);

                if (m_interactive)
                {
                    m_playerSelectedDecorators[collider.gameObject] = this;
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
                // Fades out on any local player's exit, even if others remain inside.
                FadeDecoratorOut();
                m_playersInTrigger.Remove(player);
                UI_SafeHousePaintingDecorator decorator = null;
                if (m_playerSelectedDecorators.TryGetValue(collider.gameObject, out decorator) && decorator == this)
                {
                    m_playerSelectedDecorators[collider.gameObject] = null;
                }
                m_showHighlight = false;
            }
        }
    }

    private void SetTextIfNotSet()
    {
        // m_painting doubles as the set-once flag. Until the first entry, property changes leave
        // the text untouched because SetPercentageCompletedText needs the painting.
        if (m_painting == null)
        {
            m_painting = GetComponent<SafeHousePainting>();
            SetPercentageCompletedText();
            m_decoratorDescriptionText = LocalisationSystem.GetText(LocalisationID.PAINTINGS_DESCRIPTOR);

        }
    }

    private void SetPercentageCompletedText()
    {
        if (m_painting != null)
        {
            m_decoratorCollectedText = m_painting.PercentageCompleted + " %";
        }
    }

    /// <summary>
    /// Never activated or highlighted, and costs nothing; only interactivity comes from
    /// configuration.
    /// </summary>
    protected override void Update2DDecorator(out bool isActivated, out bool isHighlighted, out bool isInteractive, out int cost)
    {
        isActivated = false;
        isHighlighted = false;

        cost = 0;
        isInteractive = m_interactive;
    }
}
