// Stand-in for Steamworks.NET: a local Steam client with one user (STEAM_USER_ID / STEAM_USER_NAME) and its game language (STEAM_LANGUAGE), files and stats under Application.persistentDataPath/Steam.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    public static class Packsize { public static bool Test() { return true; } }

    public static class DllCheck { public static bool Test() { return true; } }

    public static class SteamAPI
    {
        internal static bool s_running;

        // The game is always started through this client, so no relaunch is ever needed.
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return false; }

        public static bool Init() { s_running = true; return true; }

        public static void Shutdown() { s_running = false; }

        public static void RunCallbacks() { CallbackQueue.Run(); }

        internal static string Folder(string sub)
        {
            string dir = Path.Combine(UnityEngine.Application.persistentDataPath, "Steam", SteamUser.GetSteamID().ToString(), sub);
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    public static class SteamClient
    {
        static SteamAPIWarningMessageHook_t s_hook;
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { s_hook = pFunction; }
    }

    public static class SteamUser
    {
        const ulong DefaultId = 76561197960265729UL;

        public static CSteamID GetSteamID()
        {
            ulong id;
            return new CSteamID(ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out id) ? id : DefaultId);
        }

        public static bool BLoggedOn() { return SteamAPI.s_running; }

        internal static string Name
        {
            get { string name = Environment.GetEnvironmentVariable("STEAM_USER_NAME"); return string.IsNullOrEmpty(name) ? "Player" : name; }
        }
    }

    // The local user has no friends on this client.
    public static class SteamFriends
    {
        public static int GetFriendCount(EFriendFlags iFriendFlags) { return 0; }

        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { return new CSteamID(); }

        public static string GetFriendPersonaName(CSteamID steamIDFriend) { return steamIDFriend == SteamUser.GetSteamID() ? SteamUser.Name : "[unknown]"; }

        // All there is to know is known already, so no PersonaStateChange_t follows.
        public static bool RequestUserInformation(CSteamID steamIDUser, bool bRequireNameOnly) { return false; }
    }

    public static class SteamApps
    {
        public static string GetCurrentGameLanguage()
        {
            string language = Environment.GetEnvironmentVariable("STEAM_LANGUAGE");
            return string.IsNullOrEmpty(language) ? "english" : language;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            uint id;
            return new AppId_t(uint.TryParse(Environment.GetEnvironmentVariable("STEAM_APP_ID"), out id) ? id : 0);
        }
    }

    public static class SteamUserStats
    {
        static HashSet<string> s_achieved;
        static readonly List<string> s_unstored = new List<string>();

        static string AchievementsFile { get { return Path.Combine(SteamAPI.Folder("stats"), "achievements.txt"); } }

        public static bool RequestCurrentStats()
        {
            if (!SteamUser.BLoggedOn()) return false;
            string file = AchievementsFile;
            s_achieved = new HashSet<string>(File.Exists(file) ? File.ReadAllLines(file) : new string[0]);
            CallbackQueue.Post(new UserStatsReceived_t { m_nGameID = (uint)SteamUtils.GetAppID(), m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() });
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (s_achieved == null) return false;
            if (s_achieved.Add(pchName)) s_unstored.Add(pchName);
            return true;
        }

        public static bool StoreStats()
        {
            if (s_achieved == null) return false;
            File.WriteAllLines(AchievementsFile, s_achieved.OrderBy(a => a));
            ulong game = (uint)SteamUtils.GetAppID();
            foreach (string name in s_unstored)
                CallbackQueue.Post(new UserAchievementStored_t { m_nGameID = game, m_rgchAchievementName = name });
            s_unstored.Clear();
            CallbackQueue.Post(new UserStatsStored_t { m_nGameID = game, m_eResult = EResult.k_EResultOK });
            return true;
        }
    }

    // Lobbies live on this client only: the local user creates, joins and leaves them.
    public static class SteamMatchmaking
    {
        class Lobby { public CSteamID Owner; public int MaxMembers; public bool Joinable = true; public bool Member; }

        static readonly Dictionary<ulong, Lobby> s_lobbies = new Dictionary<ulong, Lobby>();
        static uint s_lastLobby;

        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            CSteamID id = new CSteamID(++s_lastLobby, 0x20000, EAccountType.k_EAccountTypeChat);
            s_lobbies[id.m_SteamID] = new Lobby { Owner = SteamUser.GetSteamID(), MaxMembers = cMaxMembers, Member = true };
            LobbyCreated_t created = new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id.m_SteamID };
            CallbackQueue.Post(created);
            CallbackQueue.Post(new LobbyEnter_t { m_ulSteamIDLobby = id.m_SteamID });
            return CallbackQueue.Complete(created, false);
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            Lobby lobby;
            if (!s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby)) return SteamAPICall_t.Invalid;
            lobby.Member = true;
            LobbyEnter_t entered = new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID };
            CallbackQueue.Post(entered);
            return CallbackQueue.Complete(entered, false);
        }

        public static void LeaveLobby(CSteamID steamIDLobby) { s_lobbies.Remove(steamIDLobby.m_SteamID); }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            Lobby lobby;
            return s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) ? lobby.Owner : new CSteamID();
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            Lobby lobby;
            return s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) && lobby.Member ? 1 : 0;
        }

        public static int GetLobbyMemberLimit(CSteamID steamIDLobby)
        {
            Lobby lobby;
            return s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) ? lobby.MaxMembers : 0;
        }

        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            Lobby lobby;
            if (!s_lobbies.TryGetValue(steamIDLobby.m_SteamID, out lobby) || lobby.Owner != SteamUser.GetSteamID()) return false;
            lobby.Joinable = bLobbyJoinable;
            return true;
        }
    }

    // Packets reach only users on this client, which is the local user alone.
    public static class SteamNetworking
    {
        static readonly Queue<KeyValuePair<CSteamID, byte[]>> s_inbox = new Queue<KeyValuePair<CSteamID, byte[]>>();

        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            if (!steamIDRemote.IsValid()) return false;
            if (steamIDRemote == SteamUser.GetSteamID())
                s_inbox.Enqueue(new KeyValuePair<CSteamID, byte[]>(SteamUser.GetSteamID(), pubData.Take((int)cubData).ToArray()));
            return true;
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            pcubMsgSize = s_inbox.Count > 0 ? (uint)s_inbox.Peek().Value.Length : 0;
            return s_inbox.Count > 0;
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            pcubMsgSize = 0;
            psteamIDRemote = new CSteamID();
            if (s_inbox.Count == 0) return false;
            KeyValuePair<CSteamID, byte[]> packet = s_inbox.Dequeue();
            pcubMsgSize = (uint)Math.Min(cubDest, packet.Value.Length);
            Array.Copy(packet.Value, pubDest, pcubMsgSize);
            psteamIDRemote = packet.Key;
            return true;
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) { return steamIDRemote.IsValid(); }
    }

    // Files of the local user's cloud space, kept in a folder.
    public static class SteamRemoteStorage
    {
        static readonly Dictionary<ulong, byte[]> s_reads = new Dictionary<ulong, byte[]>();

        static string PathOf(string name) { return Path.Combine(SteamAPI.Folder("remote"), name.Replace('\\', '/').TrimStart('/')); }

        public static bool FileExists(string pchFile) { return File.Exists(PathOf(pchFile)); }

        public static int GetFileSize(string pchFile) { return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0; }

        public static bool FileDelete(string pchFile)
        {
            if (!FileExists(pchFile)) return false;
            File.Delete(PathOf(pchFile));
            return true;
        }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            if (pvData == null || cubData > pvData.Length) return SteamAPICall_t.Invalid;
            EResult result = EResult.k_EResultOK;
            try
            {
                string path = PathOf(pchFile);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, pvData.Take((int)cubData).ToArray());
            }
            catch (IOException) { result = EResult.k_EResultFail; }
            return CallbackQueue.Complete(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = result }, false);
        }

        public static SteamAPICall_t FileReadAsync(string pchFile, uint nOffset, uint cubToRead)
        {
            if (!FileExists(pchFile)) return SteamAPICall_t.Invalid;
            byte[] bytes = File.ReadAllBytes(PathOf(pchFile)).Skip((int)nOffset).Take((int)cubToRead).ToArray();
            SteamAPICall_t call = CallbackQueue.Complete(c => new RemoteStorageFileReadAsyncComplete_t { m_hFileReadAsync = c, m_eResult = EResult.k_EResultOK, m_nOffset = nOffset, m_cubRead = (uint)bytes.Length }, false);
            s_reads[call.m_SteamAPICall] = bytes;
            return call;
        }

        public static bool FileReadAsyncComplete(SteamAPICall_t hReadCall, byte[] pvBuffer, uint cubToRead)
        {
            byte[] bytes;
            if (!s_reads.TryGetValue(hReadCall.m_SteamAPICall, out bytes) || cubToRead > bytes.Length) return false;
            s_reads.Remove(hReadCall.m_SteamAPICall);
            Array.Copy(bytes, pvBuffer, cubToRead);
            return true;
        }
    }
}
