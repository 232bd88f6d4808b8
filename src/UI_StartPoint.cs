/*
 * A floor item that, on submit, marks itself as the mission's start point by showing its
 * "SelectedIcon" child, after clearing that icon on every start point in the same mission
 * container.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_StartPoint : UI_FloorItemBase
{
	private GameObject m_selectedIcon = null;
	
	protected override void Start()
	{
		base.Start();
		Transform selectedIcon = transform.FindChild("SelectedIcon");
		m_selectedIcon = selectedIcon != null ? selectedIcon.gameObject : null;
		if(m_selectedIcon != null)
		{	
			m_selectedIcon.SetActive(false);
		}
	}
	
	public override void OnSubmit(BaseEventData eventData)
	{
		SelectStartPoint();
	}
	
	public void SelectStartPoint()
	{
		// Selecting a point that is already selected does nothing, and a point without the icon
		// can never be selected.
		if(m_selectedIcon != null && !m_selectedIcon.activeSelf)
		{
			UI_MissionContainer container = GetComponentInParent<UI_MissionContainer>();
			if(container != null)
			{
				container.DeselectStartPoints();
			}
			
			m_selectedIcon.SetActive(true);
		}
	}
	
	public void DeselectStartPoint()
	{
		m_selectedIcon.SetActive(false);
	}
}
