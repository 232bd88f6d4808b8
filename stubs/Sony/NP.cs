// Stand-in for the Sony NP toolkit (PS4): plain; a signed-in user without PlayStation Plus, profiles that are not officially verified, a store that sells nothing, and an inbox folder of custom-data messages.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sony.NP
{
    public enum ErrorCode { SCE_NP_COMMON_ERROR_OK = 0, SCE_NP_SIGNIN_ERROR_FLIGHT_MODE, NP_ERR_NOT_SUBSCRIBED, NP_ERR_NO_ATTACHMENT }

    public class ResultCode
    {
        public ErrorCode lastError;
        public int lastErrorSCE;
        public string className;
    }

    public static class Messages
    {
        public enum MessageType { NPInitialized, ConnectionUp, SignedIn, GotUserProfile, GotRemoteUserProfile, DialogClosed, MessageSent, CustomDataMessageRetrieved }

        public class PluginMessage
        {
            public MessageType type;
            public string Text;
            public override string ToString() { return type + (Text != null ? ": " + Text : ""); }
        }

        public delegate void EventHandler(PluginMessage msg);

        // Each message goes to the handlers subscribed when it is delivered (on the next update), as the toolkit's are.
        static readonly List<KeyValuePair<global::System.Func<EventHandler>, PluginMessage>> s_pending = new List<KeyValuePair<global::System.Func<EventHandler>, PluginMessage>>();

        internal static void Post(global::System.Func<EventHandler> handler, MessageType type)
        {
            s_pending.Add(new KeyValuePair<global::System.Func<EventHandler>, PluginMessage>(handler, new PluginMessage { type = type }));
        }

        internal static void Deliver()
        {
            KeyValuePair<global::System.Func<EventHandler>, PluginMessage>[] due = s_pending.ToArray();
            s_pending.Clear();
            foreach (KeyValuePair<global::System.Func<EventHandler>, PluginMessage> m in due)
            {
                if (m.Value.type == MessageType.DialogClosed) Dialogs.IsDialogOpen = false;
                if (m.Value.type == MessageType.GotUserProfile || m.Value.type == MessageType.GotRemoteUserProfile) User.IsUserProfileBusy = false;
                EventHandler handler = m.Key();
                if (handler != null) handler(m.Value);
            }
        }
    }

    public static class Main
    {
        public const int kNpToolkitCreate_CacheTrophyIcons = 1;
        public static bool enableInternalLogging;
        public static event Messages.EventHandler OnNPInitialized, OnLog, OnLogWarning, OnLogError;

        // The user is signed in and the network is up: both are reported once the toolkit has started.
        public static void Initialize(int createFlags)
        {
            Messages.Post(() => OnNPInitialized, Messages.MessageType.NPInitialized);
            System.PostConnectionUp();
            User.PostSignedIn();
        }

        public static void Update()
        {
            Messaging.CheckInbox();
            Messages.Deliver();
        }
    }

    public static class System
    {
        public static event Messages.EventHandler OnConnectionUp, OnConnectionDown, OnSysResume, OnSysNpMessageArrived, OnSysStorePurchase, OnSysStoreRedemption, OnSysEvent;

        public static bool IsConnected { get { return true; } }

        internal static void PostConnectionUp() { Messages.Post(() => OnConnectionUp, Messages.MessageType.ConnectionUp); }

        public static void GetLastConnectionError(ref ResultCode result) { result = new ResultCode { className = "System" }; }
    }

    public static class User
    {
        public class UserProfile
        {
            public string onlineID;
        }

        public class RemoteUserProfile
        {
            public string onlineID;
            public bool isOfficiallyVerified;
        }

        public static event Messages.EventHandler OnSignedIn, OnSignedOut, OnSignInError, OnGotUserProfile, OnGotRemoteUserProfile;

        // The signed-in user's online id.
        const string c_onlineID = "SignedInUser";

        static UserProfile s_profile;
        static RemoteUserProfile s_remoteProfile;

        public static bool IsSignedInPSN { get { return true; } }
        public static bool IsUserProfileBusy { get; internal set; }

        internal static void PostSignedIn() { Messages.Post(() => OnSignedIn, Messages.MessageType.SignedIn); }

        // A profile is fetched by the next update, one at a time; the toolkit is busy until then.
        public static ErrorCode RequestUserProfile()
        {
            IsUserProfileBusy = true;
            Messages.Post(() => { s_profile = new UserProfile { onlineID = c_onlineID }; return OnGotUserProfile; }, Messages.MessageType.GotUserProfile);
            return ErrorCode.SCE_NP_COMMON_ERROR_OK;
        }

        public static UserProfile GetCachedUserProfile() { return s_profile; }

        // Every other user's profile is found, and none is officially verified.
        public static ErrorCode RequestRemoteUserProfileForOnlineID(string onlineID)
        {
            IsUserProfileBusy = true;
            Messages.Post(() => { s_remoteProfile = new RemoteUserProfile { onlineID = onlineID }; return OnGotRemoteUserProfile; }, Messages.MessageType.GotRemoteUserProfile);
            return ErrorCode.SCE_NP_COMMON_ERROR_OK;
        }

        // An NP id begins with its user's online id (16 characters at most, the rest zeros).
        public static ErrorCode RequestRemoteUserProfileForNpID(byte[] npID)
        {
            return RequestRemoteUserProfileForOnlineID(global::System.Text.Encoding.ASCII.GetString(npID, 0, global::System.Math.Min(16, npID.Length)).TrimEnd('\0'));
        }

        public static RemoteUserProfile GetCachedRemoteUserProfile() { return s_remoteProfile; }

        public static void GetLastSignInError(ref ResultCode result) { result = new ResultCode { className = "User" }; }

        public static void GetLastUserProfileError(ref ResultCode result) { result = new ResultCode { className = "User" }; }
    }

    public static class Requests
    {
        public enum PlusFeature { Multiplayer = 1 }

        public static ErrorCode NotifyPlusFeature(PlusFeature feature) { return ErrorCode.NP_ERR_NOT_SUBSCRIBED; }
    }

    public static class Dialogs
    {
        public enum CommerceDialogMode { PlusBenefitDetail }

        public class NpDialogReturn
        {
            public string result;
            public bool plusAllowed;
        }

        public static event Messages.EventHandler OnDlgCommerceClosed;

        public static bool IsDialogOpen { get; internal set; }

        // The store sells nothing here: the dialog closes on the next update with no purchase.
        public static ErrorCode Commerce(CommerceDialogMode mode, Requests.PlusFeature feature)
        {
            IsDialogOpen = true;
            Messages.Post(() => OnDlgCommerceClosed, Messages.MessageType.DialogClosed);
            return ErrorCode.SCE_NP_COMMON_ERROR_OK;
        }

        public static NpDialogReturn GetDialogResult() { return new NpDialogReturn { result = "Cancelled", plusAllowed = false }; }
    }

    public static class Messaging
    {
        public class MsgRequest
        {
            public string body, dataDescription, dataName, iconPath;
            public int expireMinutes, npIDCount;
            public byte[] data;
        }

        public static event Messages.EventHandler OnSessionInviteMessageRetrieved, OnMessageSessionInviteReceived, OnMessageSessionInviteAccepted,
            OnMessageSent, OnMessageNotSent, OnMessageNotSentFreqTooHigh, OnMessageCanceled, OnCustomDataMessageRetrieved,
            OnCustomInviteMessageRetrieved, OnInGameDataMessageRetrieved, OnMessageError;

        public static bool IsBusy() { return false; }

        public static ErrorCode SendMessage(MsgRequest request)
        {
            Messages.Post(() => OnMessageSent, Messages.MessageType.MessageSent);
            return ErrorCode.SCE_NP_COMMON_ERROR_OK;
        }

        static byte[] s_attachment;

        // A message the user opens from the system software (an invite from another player): a file put in
        // <persistentDataPath>/PSN/Inbox holds its attachment; the oldest is taken and retrieved on the next update.
        internal static void CheckInbox()
        {
            string inbox = Path.Combine(UnityEngine.Application.persistentDataPath, "PSN", "Inbox");
            string file = Directory.Exists(inbox) ? Directory.GetFiles(inbox).OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f).FirstOrDefault() : null;
            if (file == null) return;
            byte[] attachment = File.ReadAllBytes(file);
            File.Delete(file);
            Messages.Post(() => { s_attachment = attachment; return OnCustomDataMessageRetrieved; }, Messages.MessageType.CustomDataMessageRetrieved);
        }

        public static byte[] GetMessageAttachment() { return s_attachment; }

        public static int GetErrorFromMessage(Messages.PluginMessage msg) { return 0; }
    }
}
