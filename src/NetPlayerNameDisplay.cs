/*
 * Shows and hides the floating labels that identify players on the HUD. Awake finds the player
 * that owns this GameObject and registers a Steam persona-change callback. Show and
 * DisplaySpectatorName work out the player's slot by counting the active players that come before
 * it, then fade in a label in that slot of one or more HUDs. Hide fades out every slot. The
 * display name is read from Steam lazily on first use and refreshed whenever Steam reports a
 * persona change for this player's Steam ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Steamworks;

public class NetPlayerNameDisplay : MonoBehaviour
{
    public GameObject m_textPrefab;

    private UserManager m_userManager;
    private UserManager.Player m_player;

    private string m_name;
    private CSteamID m_steamID;
    /// <summary>
    /// Held in a field so that the Callback object created in Awake stays referenced for as long as
    /// the component lives.
    /// </summary>
    private Callback<PersonaStateChange_t> m_personaStateChange;

    private void Awake()
    {
        m_userManager = UserManager.Instance;
        // This may be null. Show checks for that, but DisplaySpectatorName, Hide and GetName
        // assume a player was found.
        m_player = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, gameObject);
        m_personaStateChange = Callback<PersonaStateChange_t>.Create(PersonaStateChanged);
    }

    public void Show()
    {
        if (m_player != null)
        {
            // Find the index of this player among currently-active players in our world
            using (IEnumerator<UserManager.Player> e = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                // The index counts the active players that come before this one: those with a net
                // view ID other than -1 and not marked disconnected. It selects the HUD slot. For
                // example, in the order A (disconnected), B, this player, the index is 1.
                int index = 0;

                bool found = false;
                while (e.MoveNext())
                {
                    UserManager.Player player = e.Current;
                    if (player.PlayerNetViewID != -1 && !m_userManager.GetPlayerHasDisconnectedByNetViewID(player.PlayerNetViewID))
                    {
                        if (player == m_player)
                        {
                            found = true;
                            break;
                        }
                        ++index;
                    }
                }

                if (found)
                {
                    // With more than one local player the label is the player number. Otherwise it
                    // is the Steam name.
                    bool splitScreen = m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) > 1;
                    string playerLabel = splitScreen ? m_player.PlayerNumber.ToString() : m_player.NetPlayerNameDisplay.GetName();

                    // In the safe house, only the local lead player's HUD gets the label, and it
                    // is positioned with that player's camera.
                    if (Helpers.IsInSafeHouse())
                    {
                        UserManager.Player localLeadPlayer = m_userManager.GetLocalLeadPlayer(false);
                        if (localLeadPlayer != null)
                        {
                            // if in splitscreen, always display the player number
                            // if not in splitscreen, always display the player name
                            if (localLeadPlayer.Hud != null && localLeadPlayer.Hud.m_HUDPlayerIDs != null)
                            {
                                localLeadPlayer.Hud.m_HUDPlayerIDs[index].FadeIn(playerLabel, m_player, localLeadPlayer.Camera);
                            }
                        }
                        else
                        {
                            Debug.LogError("Error: No local lead player in NetPlayerNameDisplay");
                        }
                    }
                    else
                    {
                        // Restart from the first player. Every player with a HUD whose GameObject
                        // shares this object's layer gets the label, each using its own camera.
                        e.Reset();
                        while (e.MoveNext())
                        {
                            UserManager.Player player = e.Current;
                            if (player.PlayerGO != null && player.PlayerGO.layer == gameObject.layer && player.Hud != null&& player.Hud.m_HUDPlayerIDs != null)
                            {
                                player.Hud.m_HUDPlayerIDs[index].FadeIn(playerLabel, m_player, player.Camera);
                            }
                        }
                    }
                }
            }
        }
    }

    public void DisplaySpectatorName()
    {
        if (m_player.PlayerControl.SpectactorModeEnabled && m_player.PlayerControl.SpectatingPlayer != null)
        {
            UserManager.Player spectatedPlayer = m_player.PlayerControl.SpectatingPlayer;

            // Find the index of this player among currently-active players in our world
            using (IEnumerator<UserManager.Player> e = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
            {
                // Unlike Show, this count skips only disconnected players and does not require a
                // net view ID. The slot can therefore differ from the one Show picks for the same
                // player.
                int index = 0;

                bool found = false;
                while (e.MoveNext())
                {
                    UserManager.Player player = e.Current;
                    if (!m_userManager.GetPlayerHasDisconnectedByNetViewID(player.PlayerNetViewID))
                    {
                        if (player == spectatedPlayer)
                        {
                            found = true;
                            break;
                        }
                        ++index;
                    }
                }

                if (found)
                {
                    string playerLabel = spectatedPlayer.NetPlayerNameDisplay.GetName();

                    // The second pass looks for the spectated player again. Only if that player is
                    // on this object's layer is the label written into the spectator's own HUD, at
                    // the spectated player's slot, using the spectated player's camera.
                    e.Reset();
                    while (e.MoveNext())
                    {
                        UserManager.Player player = e.Current;
                        if (player == spectatedPlayer)
                        {
                            if (player.PlayerGO.layer == gameObject.layer)
                            {
                                m_player.Hud.m_HUDPlayerIDs[index].FadeIn(playerLabel, spectatedPlayer, spectatedPlayer.Camera);
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    public void Hide(bool instant = false)
    {
        bool splitScreen = m_userManager.GetNumPlayers(UserManager.PlayerKind.Local) > 1;

        // Outside the safe house this stays null, so the loop below clears m_player's own HUD.
        HUDIndividual localLeadPlayerHud = null;
        if (Helpers.IsInSafeHouse())
        {
            if (splitScreen)
            {
                UserManager.Player localLeadPlayer = m_userManager.GetLocalLeadPlayer(false);
                localLeadPlayerHud = localLeadPlayer.Hud;
            }
            else
            {
                // Without split screen, the first player from the local enumerator is treated as
                // the lead player.
                using (IEnumerator<UserManager.Player> e = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
                {
                    // Local lead player
                    while (e.MoveNext())
                    {
                        UserManager.Player player = e.Current;
                        localLeadPlayerHud = player.Hud;
                        break;
                    }
                }
            }
        }

        // The loop bound comes from m_player's HUD even when another HUD is being cleared, so the
        // two slot arrays are expected to be the same length.
        for (int i = 0; i < m_player.Hud.m_HUDPlayerIDs.Length; ++i)
        {
            HUDIndividual hud = localLeadPlayerHud ?? m_player.Hud;
            HUDPlayerID hudPlayerIDPlayer = hud.m_HUDPlayerIDs[i];
            hudPlayerIDPlayer.FadeOut(false);
        }
    }

    private string GetName()
    {
        // If Steam returns an empty name, the lookup is repeated on the next call.
        if (string.IsNullOrEmpty(m_name))
        {
            SetupSteamValues();
        }
        return m_name;
    }

    private bool isOfficiallyVerified
    {
        get { return m_player == null ? false : m_player.isOfficiallyVerified; }
    }

    private void PersonaStateChanged(PersonaStateChange_t pCallback)
    {
        // The Steam ID is resolved on demand if it has not been set up yet. Only callbacks for
        // this player's Steam ID update the cached name.
        if (!m_steamID.IsValid())
        {
            SetupSteamValues();
        }

        if (m_steamID.IsValid())
        {
            if (pCallback.m_ulSteamID == m_steamID.m_SteamID)
            {
                // Workaround for changing names
                m_name = SteamHelpers.GetDisplayNameFromID(pCallback.m_ulSteamID);
            }
        }
        else
        {
            Debug.Log("Error: Trying to access value of cSteamID but cSteamID is null in NetPlayerNameDisplayer PersonaStateChanged callback");
        }
    }

    private void SetupSteamValues()
    {
        // The player's ownerName is parsed into a Steam ID. The persona name is then read through
        // Steam Friends.
        m_steamID = SteamHelpers.GetSteamIDFromString(m_player.ownerName);
        m_name = Steamworks.SteamFriends.GetFriendPersonaName(m_steamID);
    }
}
