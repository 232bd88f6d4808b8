/*
 * Menu action whose accept and cancel both deactivate the selected decorator through
 * SafeHouseGameLogic, when one exists, passing the back sound; highlighting an option does
 * nothing.
 */
using UnityEngine;

public class UI_DumbScreenCloser : UI_MenuAction
{	
	public override void MenuAction( string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData )
	{
		CloseScreen(); 
	}
	
	public override void MenuCancel( string value, UI_Menu actioningMenu, int optionIdx, UI_CustomEventData eventData )
	{
		CloseScreen();
	}
	
	public override void SelectedOption( string value, UI_Menu actioningMenu, int optionIdx )
	{
	}
	
	public void CloseScreen()
	{
		SafeHouseGameLogic safeHouseGameLogic = SafeHouseGameLogic.Instance;
		if( safeHouseGameLogic != null )
		{
			safeHouseGameLogic.DeactivateSelectedDecorator( UI_AudioPlayer.UISound.Back );
		}
	}
}
