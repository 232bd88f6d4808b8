/*
 * Maps UI sound values to clip names held in an attribute on each enum member, and plays or stops
 * them through an audio manager that is fetched lazily. Awake registers the first instance as the
 * singleton; later instances log an error and are not registered. GetClipName reads a value's
 * attribute through a shared enum cache, and PlayUISound turns the reserved name "NONE" into a
 * stop request. GetItemSelectSound chooses a selection sound from the item's category and weapon
 * hold type.
 */
using System;
using UnityEngine;

public class UI_AudioPlayer : MonoBehaviour
{
    private AudioManager m_audioManager;
    /// <summary>
    /// Only the first Awake sets this, and only that same instance's OnDestroy clears it.
    /// </summary>
    private static UI_AudioPlayer m_instance = null;
    /// <summary>
    /// The cache is indexed by the integer value of UISound, whose members run contiguously from 0
    /// to 58.
    /// </summary>
    public static EnumCacheContiguous<UISound> UISoundCache = new EnumCacheContiguous<UISound>();

    public static UI_AudioPlayer Instance =>
        m_instance;

    public void Awake()
    {
        if (m_instance != null)
        {
            // Later instances stay alive, but Instance keeps returning the first one.
            Debug.LogError("More than one UI_AudioPlayer instance has been created, it expects to be a singleton.", this);
        }
        else
        {
            m_instance = this;
        }
    }

    public static string GetClipName(UISound uiSound)
    {
        string clipName;
        try
        {
            Enum soundEnum = UISoundCache.Get((int) uiSound);
            clipName = EnumHelpers.GetAttribute<UISoundAttribute>(ref soundEnum).ClipName;
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
            clipName = string.Empty;
        }
        return clipName;
    }

    public static UI_AudioPlayer.UISound GetItemSelectSound(ItemKing.Item item)
    {
        ItemKing.ItemCategory itemCategory = ItemKing.GetItemCategory(item);
        // Hold type is checked before the shotgun list, so a single-hand weapon gets
        // OneHandedWpnSelect even if it is one of the listed shotguns. A listed shotgun that is
        // not single-hand gets ShotgunSelect, and other weapons get TwoHandedWpnSelect.
        if (itemCategory == ItemKing.ItemCategory.Weapon)
        {
            if (ItemKing.GetWeaponHoldType(item) == ItemKing.WeaponHoldType.SingleHand)
            {
                return UI_AudioPlayer.UISound.OneHandedWpnSelect;
            }
            if (((item == ItemKing.Item.Bossburg120Shotgun) || (item == ItemKing.Item.SawnoffShotgun)) || (item == ItemKing.Item.CombatShotgun))
            {
                return UI_AudioPlayer.UISound.ShotgunSelect;
            }
            return UI_AudioPlayer.UISound.TwoHandedWpnSelect;
        }
        // Non-weapon items get GearSelect, and any other category gets None.
        if (itemCategory == ItemKing.ItemCategory.Item)
        {
            return UI_AudioPlayer.UISound.GearSelect;
        }
        return UI_AudioPlayer.UISound.None;
    }

    private bool GetAudioManager()
    {
        // While the manager is null, the lookup is retried on each call, so a manager that appears
        // later is picked up.
        if (this.m_audioManager == null)
        {
            this.m_audioManager = PersistentScripts.AudioManager.value(true);
        }
        return (this.m_audioManager != null);
    }

    public void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    public void PlayUISound(UISound uiSound, AudioClipInstance audioClipInstance = null, AudioManager.Category category = AudioManager.Category.UI)
    {
        // The name is resolved before the manager check so the warning below can include it.
        string clipName = GetClipName(uiSound);
        if (this.GetAudioManager())
        {
            // "NONE" is the clip name of UISound.None. Asking for None stops audioClipInstance
            // instead of playing anything, and a warning is logged only if a sound was actually
            // stopped.
            if (clipName != "NONE")
            {
                // The clip plays in the given category (UI by default) with a pooled
                // AudioLocation. audioClipInstance is handed to Play and can later be passed to
                // StopUISound.
                this.m_audioManager.Play(clipName, category, false, PooledObject<AudioLocation>.GetInstance().Construct(true), true, audioClipInstance, null, 1f, 1f, null, 0);
            }
            else if (this.m_audioManager.Stop(audioClipInstance, false))
            {
                Debug.LogWarning("Stopped a sound as the audio clip instance passed to PlayUISound was for a playing sound");
            }
        }
        else
        {
            Debug.LogWarning("No audio manager so sound will not play: " + clipName);
        }
    }

    public static void PrePopulateUISoundCache()
    {
        // This walks indices 0 to count - 1, which relies on the values being contiguous from 0;
        // all 59 are. Each value and its attribute are loaded once up front, and the clip name
        // itself is discarded.
        int length = Enum.GetValues(typeof(UISound)).Length;
        for (int i = 0; i < length; i++)
        {
            Enum enum2 = UISoundCache.Get(i);
            string clipName = EnumHelpers.GetAttribute<UISoundAttribute>(ref enum2).ClipName;
        }
    }

    public void StopUISound(AudioClipInstance clipInstance)
    {
        if (this.GetAudioManager())
        {
            // With no manager available, it logs a warning instead of stopping.
            this.m_audioManager.Stop(clipInstance, true);
        }
        else
        {
            Debug.LogWarning("No audio manager");
        }
    }

    /// <summary>
    /// This attribute holds the clip name that GetClipName reads. The name "NONE" is reserved for
    /// stopping.
    /// </summary>
    public class UISoundAttribute : Attribute
    {
        public UISoundAttribute(string clipName)
        {
            this.ClipName = clipName;
        }
        public string ClipName { get; private set; }
    }

    public enum UISound
    {
        [UISound("NONE")]
        None = 0,
        [UISound("UI_CloseArmoury")]
        CloseArmoury = 1,
        [UISound("UI_GearSelect")]
        GearSelect = 2,
        [UISound("UI_LockedGlobal")]
        LockedGlobal = 3,
        [UISound("UI_MapNav")]
        MapNav = 4,
        [UISound("UI_MissionSelected")]
        MissionSelected = 5,
        [UISound("UI_MissionSelectClose")]
        MissionSelectClose = 6,
        [UISound("UI_MissionSelectOpen")]
        MissionSelectOpen = 7,
        [UISound("UI_NavGlobal")]
        NavGlobal = 8,
        [UISound("UI_OpenArmoury")]
        OpenArmoury = 9,
        [UISound("UI_SelectGlobal")]
        SelectGlobal = 10,
        [UISound("UI_ShotgunSelect")]
        ShotgunSelect = 11,
        [UISound("UISelect")]
        Select = 12,
        [UISound("UIBack")]
        Back = 13,
        [UISound("UINav")]
        Nav = 14,
        [UISound("UIDecline")]
        Decline = 15,
        [UISound("UI_PurchaseDecline")]
        PurchaseDecline = 16,
        [UISound("UI_OnehandedWpnSelect")]
        OneHandedWpnSelect = 17,
        [UISound("UI_TwoHandedWpnSelect")]
        TwoHandedWpnSelect = 18,
        [UISound("UI_AllScreensTextIn")]
        AllScreensTextIn = 19,
        [UISound("UI_ResCheckBoxSwipeIn")]
        ResCheckBoxSwipeIn = 20,
        [UISound("UI_ResPrimSecChalTextSwipeIn")]
        ResPrimSecChalTextSwipeIn = 21,
        [UISound("UI_ResPrimaryObjective")]
        ResPrimaryObjective = 22,
        [UISound("UI_ResSecObjectiveChall")]
        ResSecObjectiveChall = 23,
        [UISound("UI_ResultsScreenSwipe")]
        ResultsScreenSwipe = 24,
        [UISound("UI_ResFailed")]
        ResFailed = 25,
        [UISound("UI_ResAlarmDamSeenPointsSwipeIn")]
        ResAlarmDamSeenPointsSwipeIn = 26,
        [UISound("UI_ResFailedTextSwipeIn")]
        ResFailedTextSwipeIn = 27,
        [UISound("UI_ResNoPoints")]
        ResNoPoints = 28,
        [UISound("UI_ResKillsPointsSwipeIn")]
        ResKillsPointsSwipeIn = 29,
        [UISound("UI_ResXPPointsSwipeIn")]
        ResXPPointsSwipeIn = 30,
        [UISound("UI_ResNoAlarmsSwipeIn")]
        ResNoAlarmsSwipeIn = 31,
        [UISound("UI_ResNoDamageSwipeIn")]
        ResNoDamageSwipeIn = 32,
        [UISound("UI_ResNotSeenSwipeIn")]
        ResNotSeenSwipeIn = 33,
        [UISound("UI_ResSuccessTextSwipeIn")]
        ResSuccessTextSwipeIn = 34,
        [UISound("UI_ResKillsSwipeIn")]
        ResKillsSwipeIn = 35,
        [UISound("UI_ResXPSwipeIn")]
        ResXPSwipeIn = 36,
        [UISound("UI_ResTotalScore")]
        ResTotalScore = 37,
        [UISound("UI_ResLosePoints")]
        ResLosePoints = 38,
        [UISound("UI_ResPenalty")]
        ResPenalty = 39,
        [UISound("UI_ResCashRankSwipeIn")]
        ResCashRankSwipeIn = 40,
        [UISound("UI_ResCashRankCounter")]
        ResCashRankCounter = 41,
        [UISound("UI_ResRankBarIncrease")]
        ResRankBarIncrease = 42,
        [UISound("UI_ResXPCounter")]
        ResXPCounter = 43,
        [UISound("UI_ResRankUp")]
        ResRankUp = 44,
        [UISound("UI_ResNewItemCollected")]
        ResNewItemCollected = 45,
        [UISound("UI_ResAvailSoonSwipeIn")]
        ResAvailSoonSwipeIn = 46,
        [UISound("UI_ResUnlockedAtRank")]
        ResUnlockedatRank = 47,
        [UISound("UI_RankUp5")]
        RankUp5 = 48,
        [UISound("UI_RankUp10")]
        RankUp10 = 49,
        [UISound("UI_RankUp14")]
        RankUp14 = 50,
        [UISound("UI_CannotPurchase")]
        CannotPurchase = 51,
        [UISound("UI_OpenUpgradeWindow")]
        OpenUpgradeWindow = 52,
        [UISound("UI_PurchaseItemWindow")]
        PurchaseItemWindow = 53,
        [UISound("UI_PurchaseUpgrade")]
        PurchaseUpgrade = 54,
        [UISound("UI_PurchaseWeapon")]
        PurchaseWeapon = 55,
        [UISound("UI_CharacterNav")]
        CharacterNav = 56,
        [UISound("UI_CharacterSelect")]
        CharacterSelect = 57,
        [UISound("UI_TextPopUp")]
        TextPopUp = 58
    }
}
