/*
 * A floor item that logs its selection and toggles its details panel on submit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_Message : UI_FloorItemBase
{
	public override void OnSubmit(BaseEventData eventData)
	{
		Debug.Log("Message Selected");
		ToggleDetails();
	}
}
