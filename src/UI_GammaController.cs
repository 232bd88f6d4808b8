/*
 * A scroll bar that edits the player's Video/Gamma profile value, mapping bar values 0..1 linearly
 * onto gamma 2.0..0.1. Start loads the stored gamma into the bar, and each change writes it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_GammaController : UI_ScrollBarController
{
    public GameObject m_gammaCalibrationPanel;
    
    protected override void Start()
    {
        base.Start();

        PlayerProfile playerProfile = GetPlayerProfile();
        // Without a profile the bar starts at gamma 1, which maps to (2 - 1) / 1.9 ≈ 0.526.
        float scrollBarValue = GammaValueToScrollBarValue(playerProfile != null ? playerProfile.GameOptions.GetFloatProfileValue("Video/Gamma", 1f) : 1f);
		m_scrollBarValue = scrollBarValue;
		base.value = scrollBarValue;
		m_oldValue = scrollBarValue;
        UpdateScrollBar();
    }

    protected override void ScrollBarValueChanged()
    {
        float gammaValue = ScrollBarValueToGammaValue(m_scrollBarValue);

        PlayerProfile playerProfile = GetPlayerProfile();
        if(playerProfile != null)
        {
			playerProfile.GameOptions.SetProfileValue("Video/Gamma", gammaValue, false);
        }
    }

    private PlayerProfile GetPlayerProfile()
    {
        UserManager.Player player = UserManager.Instance.GetPlayer(m_playerNum, true);
        if(player != null)
        {
            return player.PlayerStats.Profile;
        }
        return null;
    }

    private float ScrollBarValueToGammaValue(float scrollBarValue)
    {
        // Bar 0 gives gamma 2.0 and bar 1 gives 0.1. The inverse below undoes this: bar 0.5 gives
        // 1.05, which maps back to 0.5.
        return 2.0f - (1.9f * scrollBarValue);
    }

    private float GammaValueToScrollBarValue(float gammaValue)
    {
        return (2.0f - gammaValue) / 1.9f;
    }

    protected override void SetSelected()
    {
        base.SetSelected();
    }

    protected override void SetNotSelected()
    {
		base.SetNotSelected();
    }
}
