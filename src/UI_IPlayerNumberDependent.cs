/// <summary>
/// A screen part that follows one local player; the screen root hands it the player number once
/// the screen is instantiated.
/// </summary>
public interface UI_IPlayerNumberDependent
{
	void SetPlayerNumber(UserManager.PlayerNumber playerNumber);
}
