/*
 * Groups a mission's floor items. It lets one start point clear the selection on all the others
 * and closes every details panel, searching active children only.
 */
using UnityEngine;

public class UI_MissionContainer : MonoBehaviour
{
	public int m_missionID;
	public string m_sceneToLoad;
	
	public void DeselectStartPoints()
	{
		UI_StartPoint[] points = GetComponentsInChildren<UI_StartPoint>();
		foreach(UI_StartPoint point in points)
		{
			point.DeselectStartPoint();
		}
	}

	public void HideDescriptions()
	{
		UI_FloorItemBase[] items = GetComponentsInChildren<UI_FloorItemBase>();
		foreach( UI_FloorItemBase item in items )
		{
			item.HideDetails();
		}
	}
}
