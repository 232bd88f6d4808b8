/*
 * Base for floor buttons with an optional "DetailsBackground" child panel. The panel is hidden at
 * start and toggled so that only one panel in the enclosing mission container stays open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_FloorItemBase : Button
{
	private GameObject m_detailsBackground = null;

	protected override void Start()
	{
		base.Start();
		Transform details = transform.FindChild("DetailsBackground");
		m_detailsBackground = details != null ? details.gameObject : null;
		if( m_detailsBackground != null)
		{
			m_detailsBackground.SetActive(false);
		}
	}
	
	public void ToggleDetails()
	{
		// Read before HideDescriptions, which also hides this panel; reading it afterwards would
		// always find the panel closed, so a second toggle would never close it.
		bool wasActive = m_detailsBackground != null && m_detailsBackground.activeSelf;
		UI_MissionContainer container = GetComponentInParent<UI_MissionContainer>();
		if(container != null)
		{
			container.HideDescriptions();
		}
		if( m_detailsBackground != null)
		{
			m_detailsBackground.SetActive(!wasActive);
		}
	}
	
	public void HideDetails()
	{
		if( m_detailsBackground != null)
		{
			m_detailsBackground.SetActive(false);
		}
	}
}
