/*
 * Runs a drop-off zone for carried loot. Awake routes the object's trigger colliders through a
 * selective filter that calls the three Filtered handlers. A local player who enters with a
 * carried item and their collision collider gets a drop-item button prompt, recorded per collider
 * so that exit or loss of eligibility hides it. Carryable items that stay in the trigger are
 * stashed, and their shared money value is added to a running total shown on a child decorator.
 */
using UnityEngine;
using System.Collections.Generic;

public class LootDrop : MonoBehaviour
{
    /// <summary>
    /// Remembers whose HUD showed the prompt and its handle, so the same prompt can be hidden
    /// later.
    /// </summary>
    private struct PromptRecord
    {
        public UserManager.Player m_collidingPlayer;
        public HUDPrompt m_hudPrompt;
        public PromptHandle m_promptHandle;

        public PromptRecord(UserManager.Player player, HUDPrompt hudPrompt, PromptHandle promptHandle)
        {
            m_collidingPlayer = player;
            m_hudPrompt = hudPrompt;
            m_promptHandle = promptHandle;
        }
    }

    // This is the raw value of all the loot that's been dropped off so far
    // Nobody cares about this but the UI (to see all the loot we've got) and scoring (index into prices)
    private int lootValue;

    UI_LootDropDecorator m_decorator;
    private UserManager m_userManager = null;
    private OnTriggerEnterExitStayFilterSELECTIVE m_onTriggerFilter;
    /// <summary>
    /// Keyed by a player's collision collider; an entry exists only while that player's prompt is
    /// showing.
    /// </summary>
    private Dictionary<UnityEngine.Collider, PromptRecord> m_promptRecords = new Dictionary<Collider, PromptRecord>();

    void Awake()
    {
        Collider[] colliders = gameObject.GetComponents<Collider>();
        m_onTriggerFilter = gameObject.AddComponent<OnTriggerEnterExitStayFilterSELECTIVE>();
        // Stay handling is requested per collider through TrackTriggerStay in the enter handler.
        m_onTriggerFilter.Init("LootDrop", colliders, FilteredOnTriggerEnter, FilteredOnTriggerExit, FilteredOnTriggerStay);
    }

    void Start()
    {
        m_decorator = gameObject.GetComponentInChildren<UI_LootDropDecorator>();
        m_userManager = UserManager.Instance;
    }

    private void FilteredOnTriggerEnter(UnityEngine.Collider collider)
    {
        bool onTriggerStayExpected = false;

        // A collider that already has a prompt is skipped, so re-entering doesn't show a second
        // one.
        if (false == m_promptRecords.ContainsKey(collider))
        {
            // Fast check for the common case: local player carries something and enters the drop box
            UserManager.Player collidingPlayer = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Local, collider.gameObject);
            // Only the player's collision collider counts, so the player's other colliders don't
            // create extra prompts.
            if (collidingPlayer != null
                && collidingPlayer.Inventory.carryableCount > 0
                && collidingPlayer.PlayerControl.GetCollider(MovingEntity.ColliderType.Collision) == collider)
            {
                HUDIndividual playersHUD = collidingPlayer.Hud;

                PromptHandle promptHandle = null;
                // ShowUIPrompt fills promptHandle through ref; the handle is stored so exit or
                // stay can hide this exact prompt.
                playersHUD.HUDPrompt.ShowUIPrompt(HUDPrompt.PromptType.Environment,
                                               new HUDPromptDetails.ButtonPromptDetails[] { m_userManager.HUDGlobal.HUDPromptDetails.GetButtonPromptDetails(PlayerControls.ActionMapEntry.DropItem,
                                                                                                                                                           PlayerControls.ActionType.Pressed) },
                                               ref promptHandle);

                m_promptRecords[collider] = new PromptRecord(collidingPlayer, playersHUD.HUDPrompt, promptHandle);
                onTriggerStayExpected = true;
            }
        }

        // Accept anything we'll give credit for
        if (false == onTriggerStayExpected && ColliderRegistry<Item>.ColliderIsRegistered(collider))
        {
            // Only Carryable items need stay tracking; other registered items are ignored.
            Item item = ColliderRegistry<Item>.GetRegisteredObjectForCollider(collider);
            Carryable itemCarryable = item as Carryable;
            if (itemCarryable != null)
            {
                onTriggerStayExpected = true;
            }
        }
        if (onTriggerStayExpected)
        {
            m_onTriggerFilter.TrackTriggerStay(collider);
        }
    }

    private void FilteredOnTriggerExit(UnityEngine.Collider collider)
    {
        // If we have a prompt record we need to clean up.
        PromptRecord promptRecord;
        if (m_promptRecords.TryGetValue(collider, out promptRecord))
        {
            // Hiding uses the stored handle and then drops the record, so a later entry can prompt
            // again.
            promptRecord.m_hudPrompt.HideUIPrompt(ref promptRecord.m_promptHandle);
            m_promptRecords.Remove(collider);
        }
    }

    private void FilteredOnTriggerStay(Collider collider)
    {
        if (ColliderRegistry<Item>.ColliderIsRegistered(collider))
        {
            Item item = ColliderRegistry<Item>.GetRegisteredObjectForCollider(collider);
            Carryable carryable = item as Carryable;
            // Eat loot collting while PickUpAnim is still playing.
            if (carryable != null && carryable.gameObject.activeInHierarchy)
            {
                // Each stashed carryable adds its item type's shared money to the total; for
                // example, two items worth 100 each leave lootValue at 200.
                lootValue += PlayerScoreTracking.GetSharedMoney(ItemKing.GetItemScoreEvent(carryable.m_itemType));
                carryable.Stashed();
                if (m_decorator)
                {
                    m_decorator.SetLootValue(lootValue);
                }
            }
        }
        else
        {
            PromptRecord promptRecord;
            // If a player who's prompted once again becomes ineligible.
            if (m_promptRecords.TryGetValue(collider, out promptRecord))
            {
                // The prompt is withdrawn while the player is still inside if they carry nothing
                // or have left the Playing state.
                if (promptRecord.m_collidingPlayer.Inventory.carryableCount == 0
                    || promptRecord.m_collidingPlayer.PlayerControl.playerState != PlayerControl.PlayerState.Playing)
                {
                    promptRecord.m_hudPrompt.HideUIPrompt(ref promptRecord.m_promptHandle);
                    m_promptRecords.Remove(collider);
                }
            }
        }
    }
}
