// Stand-in for the Sony NP toolkit (PS4): plain; a signed-in user without PlayStation Plus, and a store that sells nothing.
using System.Collections.Generic;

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
        public enum MessageType { NPInitialized, DialogClosed, MessageSent }

        public class PluginMessage
        {
            public MessageType type;
            public string Text;
            public override string ToString() { return type + (Text != null ? ": " + Text : ""); }
        }

        public delegate void EventHandler(PluginMessage msg);

        static readonly List<KeyValuePair<EventHandler, PluginMessage>> s_pending = new List<KeyValuePair<EventHandler, PluginMessage>>();

        internal static void Post(EventHandler handler, MessageType type)
        {
            s_pending.Add(new KeyValuePair<EventHandler, PluginMessage>(handler, new PluginMessage { type = type }));
        }

        internal static void Deliver()
        {
            KeyValuePair<EventHandler, PluginMessage>[] due = s_pending.ToArray();
            s_pending.Clear();
            foreach (KeyValuePair<EventHandler, PluginMessage> m in due)
            {
                if (m.Value.type == MessageType.DialogClosed) Dialogs.IsDialogOpen = false;
                if (m.Key != null) m.Key(m.Value);
            }
        }
    }

    public static class Main
    {
        public const int kNpToolkitCreate_CacheTrophyIcons = 1;
        public static bool enableInternalLogging;
        public static event Messages.EventHandler OnNPInitialized, OnLog, OnLogWarning, OnLogError;

        public static void Initialize(int createFlags) { Messages.Post(OnNPInitialized, Messages.MessageType.NPInitialized); }

        public static void Update() { Messages.Deliver(); }
    }

    public static class System
    {
        public static event Messages.EventHandler OnConnectionUp, OnConnectionDown, OnSysResume, OnSysNpMessageArrived, OnSysStorePurchase, OnSysStoreRedemption, OnSysEvent;

        public static bool IsConnected { get { return true; } }

        public static void GetLastConnectionError(ref ResultCode result) { result = new ResultCode { className = "System" }; }
    }

    public static class User
    {
        public static event Messages.EventHandler OnSignedIn, OnSignedOut, OnSignInError;

        public static bool IsSignedInPSN { get { return true; } }
        public static bool IsUserProfileBusy { get { return false; } }

        public static ErrorCode RequestUserProfile() { return ErrorCode.SCE_NP_COMMON_ERROR_OK; }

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
            Messages.Post(OnDlgCommerceClosed, Messages.MessageType.DialogClosed);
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
            Messages.Post(OnMessageSent, Messages.MessageType.MessageSent);
            return ErrorCode.SCE_NP_COMMON_ERROR_OK;
        }

        public static byte[] GetMessageAttachment() { return null; }

        public static int GetErrorFromMessage(Messages.PluginMessage msg) { return 0; }
    }
}
