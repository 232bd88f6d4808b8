/*
 * Holds Inspector references for a grid menu screen: the central and right panel menus with their
 * slot icons, selection indicators, indicator icons, and the right panel's title and description
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_GridMenuScreenPrefabInterface : MonoBehaviour, UI_IPrefabInterface
{
	public UI_GridActionMenu m_centralPanelMenu;
	public Image[] m_centralPanelMenuSlotIcons;
	public GameObject[] m_centralPanelMenuSelectionIndicators;
	public UI_GridActionMenu m_rightPanelMenu;
	public Image[] m_rightPanelMenuSlotIcons;
	public Image[] m_rightPanelMenuIndicatorIcons;
	public Text m_rightPanelTitle;
	public Text m_rightPanelDescription;
}
