/*
 * Converts Steam IDs held as decimal strings or raw 64-bit values into CSteamID objects, and looks
 * up the Steam persona name for them.
 */
using Steamworks;

public class SteamHelpers
{
    public static CSteamID GetSteamIDFromString(string id)
    {
        ulong ulongID = 0;
        // A null or empty string yields an ID of 0; non-numeric text makes long.Parse throw.
        if (!string.IsNullOrEmpty(id))
        {
            ulongID = (ulong)long.Parse(id);
        }
        
        return new CSteamID(ulongID);
    }
    
    public static string GetDisplayNameFromID(string id)
    {
        CSteamID ownerID = GetSteamIDFromString(id);
        return SteamFriends.GetFriendPersonaName(ownerID);
    }

	public static string GetDisplayNameFromID(ulong id)
	{
		CSteamID ownerID = new CSteamID(id);
		return SteamFriends.GetFriendPersonaName(ownerID);
	}
}
