/// <summary>
/// Clears the "ShowSafeHouseEndGamePopup" profile flag of the primary user when it is true, and
/// does nothing when there is no primary profile or the flag is false.
/// </summary>
public class SafeHouseGameCompleteNotifier
{
    public static void CheckShowGameComplete()
    {
        var profilePersistence = (ProfilePersistence)PersistentScripts.ProfilePersistence;
        var profile = profilePersistence.GetPrimaryUserProfile();

        if (profile != null)
        {
            var hasPopupBeenShown = profile.PlayerStats.GetBoolProfileValue("ShowSafeHouseEndGamePopup", false);

            if (hasPopupBeenShown)
            {
                profile.PlayerStats.SetProfileValue("ShowSafeHouseEndGamePopup", false);
            }
        }
    }
}
