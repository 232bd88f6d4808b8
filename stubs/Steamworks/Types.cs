// Stand-in for Steamworks.NET: ids, handles, enums and the callback structs the game reads.
using System;

namespace Steamworks
{
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultFileNotFound = 9 }

    public enum EAccountType
    {
        k_EAccountTypeInvalid, k_EAccountTypeIndividual, k_EAccountTypeMultiseat, k_EAccountTypeGameServer,
        k_EAccountTypeAnonGameServer, k_EAccountTypePending, k_EAccountTypeContentServer, k_EAccountTypeClan,
        k_EAccountTypeChat, k_EAccountTypeConsoleUser, k_EAccountTypeAnonUser
    }

    [Flags]
    public enum EFriendFlags { k_EFriendFlagNone = 0, k_EFriendFlagImmediate = 0x04, k_EFriendFlagAll = 0xFFFF }

    public enum ELobbyType { k_ELobbyTypePrivate, k_ELobbyTypeFriendsOnly, k_ELobbyTypePublic, k_ELobbyTypeInvisible }

    public enum EP2PSend { k_EP2PSendUnreliable, k_EP2PSendUnreliableNoDelay, k_EP2PSendReliable, k_EP2PSendReliableWithBuffering }

    // 64 bits: account id (32), instance (20), account type (4), universe (8).
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID) { m_SteamID = ulSteamID; }

        internal CSteamID(uint accountId, uint instance, EAccountType type)
        {
            m_SteamID = accountId | ((ulong)instance << 32) | ((ulong)type << 52) | (1UL << 56);
        }

        public EAccountType GetEAccountType() { return (EAccountType)((m_SteamID >> 52) & 0xF); }

        public void SetEAccountType(EAccountType type) { m_SteamID = (m_SteamID & ~(0xFUL << 52)) | ((ulong)type << 52); }

        public bool IsValid()
        {
            EAccountType type = GetEAccountType();
            uint universe = (uint)(m_SteamID >> 56);
            return type > EAccountType.k_EAccountTypeInvalid && type <= EAccountType.k_EAccountTypeAnonUser && universe > 0 && universe < 5
                && (type != EAccountType.k_EAccountTypeIndividual || (uint)m_SteamID != 0);
        }

        public override string ToString() { return m_SteamID.ToString(); }
        public override bool Equals(object other) { return other is CSteamID && Equals((CSteamID)other); }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public static bool operator ==(CSteamID x, CSteamID y) { return x.m_SteamID == y.m_SteamID; }
        public static bool operator !=(CSteamID x, CSteamID y) { return x.m_SteamID != y.m_SteamID; }
    }

    public struct AppId_t
    {
        public static readonly AppId_t Invalid = new AppId_t(0);
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public static explicit operator uint(AppId_t that) { return that.m_AppId; }
        public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct SteamAPICall_t
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public override bool Equals(object other) { return other is SteamAPICall_t && ((SteamAPICall_t)other).m_SteamAPICall == m_SteamAPICall; }
        public override int GetHashCode() { return m_SteamAPICall.GetHashCode(); }
        public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y) { return x.m_SteamAPICall == y.m_SteamAPICall; }
        public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y) { return x.m_SteamAPICall != y.m_SteamAPICall; }
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);

    public struct GameOverlayActivated_t { public byte m_bActive; }
    public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }
    public struct P2PSessionRequest_t { public CSteamID m_steamIDRemote; }
    public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; }
    public struct PersonaStateChange_t { public ulong m_ulSteamID; }
    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
    public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
    public struct UserAchievementStored_t { public ulong m_nGameID; public string m_rgchAchievementName; }
    public struct RemoteStorageFileWriteAsyncComplete_t { public EResult m_eResult; }
    public struct RemoteStorageFileReadAsyncComplete_t { public SteamAPICall_t m_hFileReadAsync; public EResult m_eResult; public uint m_nOffset; public uint m_cubRead; }
}
