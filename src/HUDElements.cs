/*
 * Gathers references to heads-up display components in one MonoBehaviour: texts, images, an
 * animator and several HUD controller components. It declares no methods, so its only content is
 * these public fields. Unity serializes them, and they can be assigned in the Inspector on the
 * object that carries this component.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDElements : MonoBehaviour
{
	public Text m_scoreTextUpToThreeDigits;
	public Text m_scoreTextOverThreeDigits;
	public Image m_selectedWeapon;
	public Image m_unselectedWeapon;
	public Image m_selectedWeaponHighlight;
	/// <summary>
	/// Each of the arrow arrays for the weapon and gear slots is a separate field, and nothing here
	/// ties their lengths together.
	/// </summary>
	public Image [] m_selectedWeaponHighlightArrows;
	public Image [] m_selectedWeaponDownHighlightArrows;
	public Image [] m_selectedWeaponDehighlightArrows;
	public Image [] m_selectedWeaponDownDehighlightArrows;
	public Image m_selectedWeaponUpgradedIcon;
	public Image m_selectedGear;
	public Image m_unselectedGear;
	public Image m_selectedGearHighlight;
	public Image [] m_selectedGearHighlightArrows;
	public Image [] m_selectedGearRightHighlightArrows;
	public Image [] m_selectedGearDehighlightArrows;
	public Image [] m_selectedGearRightDehighlightArrows;
	public Image m_selectedGearUpgradedIcon;
	public Text m_weaponAmmoRemainingText;
	public Text m_weaponAmmoFullText;
	public Text m_gearAmmoText;
	/// <summary>
	/// Two objective marker controls are held, one named for spectating, and this class does not
	/// choose between them.
	/// </summary>
	public ObjectiveMarkerControl m_objectiveMarkerControl;
	public ObjectiveMarkerControl m_spectatingObjectiveMarkerControl;
	public ScoreNotification m_scoreNotification;
	public UI_HUDKeyIndicator m_keyIndicator;
	public UI_HUD_Job m_jobs;
	public HUDItemTimers m_hudItemTimers;
	public HUDPrompt m_hudPrompt;
	public Image m_weaponAssaultBox;
	public Image m_weaponTacticalBox;
	public Image m_gearAssaultBox;
	public Image m_gearTacticalBox;
	public Animator m_creditsPulseAnimation;
	public Image m_aimTargetIcon;
	public Text m_playerDownedText;
	public Image m_hardcoreModeIcon;
}
