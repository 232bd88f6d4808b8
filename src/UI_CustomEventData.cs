/*
 * Extends Unity's BaseEventData with the player whose input raised the event. The one-argument
 * constructor stores PlayerNumber.Invalid.
 */
using UnityEngine.EventSystems;

public class UI_CustomEventData : BaseEventData
{
    public UserManager.PlayerNumber playerNumber { get; private set; } 

    public UI_CustomEventData(EventSystem eventSystem) : this(eventSystem, UserManager.PlayerNumber.Invalid)
    {

    }

    public UI_CustomEventData(EventSystem eventSystem, UserManager.PlayerNumber playerNumber) : base(eventSystem)
    {
        this.playerNumber = playerNumber;
    }
}
