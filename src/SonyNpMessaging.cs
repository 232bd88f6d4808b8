/*
 * Sends game invites as PSN messages that carry a serialized room name, and defers handling of
 * received custom-data messages. The constructor subscribes to the plugin's messaging events.
 * OnMessagingGotGameMessage only sets a flag, and Update, which SonyNpMain calls each frame,
 * handles it once LevelData reports it is safe and no send is in flight. Handling reads the
 * attachment, stores the room name for the title screen, and quits to the main menu if first boot
 * has completed.
 */
using UnityEngine;
using Sony.NP;
using System.IO;

public class SonyNpMessaging
{
    /// <summary>
    /// Several messages that arrive before Update handles the flag are handled once, using the
    /// attachment that is current at that point.
    /// </summary>
    bool m_receivedInvite = false;

    public SonyNpMessaging()
    {
        Initialize();
    }

    /// <summary>
    /// True from SendMessage until a sent, not-sent, too-frequent or canceled event arrives.
    /// Incoming invites wait while it is set.
    /// </summary>
    bool UsingSendInviteDialog { get; set; }

    /// <summary>
    /// Called by the constructor. A second call would subscribe every handler again, so each event
    /// would run its handler twice.
    /// </summary>
    public void Initialize()
    {
        Sony.NP.Messaging.OnMessageSent += this.OnMessageSendingEvent;
        Sony.NP.Messaging.OnMessageNotSent += this.OnMessageSendingEvent;
        Sony.NP.Messaging.OnMessageNotSentFreqTooHigh += this.OnMessageSendingEvent;
        Sony.NP.Messaging.OnMessageCanceled += this.OnMessageSendingEvent;

        Sony.NP.Messaging.OnCustomDataMessageRetrieved += this.OnMessagingGotGameMessage;
        Sony.NP.Messaging.OnCustomInviteMessageRetrieved += this.OnSomeEvent;
        Sony.NP.Messaging.OnInGameDataMessageRetrieved += this.OnSomeEvent;
        Sony.NP.Messaging.OnMessageError += this.OnMessageError;
    }

    internal void SendInviteViaCustomData(string roomName)
    {
        // Silently does nothing when the user is not signed in or messaging is busy.
        if (Sony.NP.User.IsSignedInPSN && !Sony.NP.Messaging.IsBusy())
        {
            UsingSendInviteDialog = true;

            Invite invite = new Invite();
            invite.roomName = roomName;

            // The attachment is the room name as a BinaryWriter string, which is a length prefix
            // followed by UTF-8 bytes.
            byte[] buffer = invite.WriteToBuffer();

            Sony.NP.Messaging.MsgRequest msgRequest = new Sony.NP.Messaging.MsgRequest();

            msgRequest.body = LocalisationSystem.GetText(LocalisationID.INVITE_MESSAGE);
            msgRequest.expireMinutes = 30;
            msgRequest.data = buffer;
            msgRequest.npIDCount = 8;

            string description = LocalisationSystem.GetText(LocalisationID.INVITE_DESCRIPTION);
            string titleName = LocalisationSystem.GetText(LocalisationID.INVITE_TITLENAME);

            msgRequest.dataDescription = description;
            msgRequest.dataName = titleName;
            msgRequest.iconPath = Application.streamingAssetsPath + "/PS4SessionImage.jpg";

            Sony.NP.Messaging.SendMessage(msgRequest);
        }
    }

    private void OnSomeEvent(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("SonyNPMessaging: SonyNPMessaging: Event: " + msg.type);
    }

    private void OnMessageSendingEvent(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("SonyNPMessaging: SonyNPMessaging: Event: " + msg.type);
        Debug.LogFormat("SonyNPMessaging: SonyNPMessaging: time - {0} - IsBusy = {1}", Time.realtimeSinceStartup, msg.type.ToString());
        UsingSendInviteDialog = false;
    }

    private void OnMessagingGotGameMessage(Sony.NP.Messages.PluginMessage msg)
    {
        OnScreenLog.Add("SonyNPMessaging: Got message...");
        m_receivedInvite = true;
    }

    private void ProcessInvite()
    {
        Invite invite = new Invite();
        // ReadFromBuffer expects the layout that WriteToBuffer produces.
        byte[] attachment = Sony.NP.Messaging.GetMessageAttachment();
        invite.ReadFromBuffer(attachment);

        DebugHelpers.LogFormat(DebugHelpers.LogGroup.CustomGameInvite, "SonyNPMessaging:  roomName:'{0}'", invite.roomName);

        UI_TitleScreenWaitUntilMainProfileLoaded.CustomDataInvite_RoomToJoin = invite.roomName;
        if (UI_TitleScreenWaitUntilMainProfileLoaded.FirstBootCompleted)
        {
            UI_PauseMenuController.Instance.QuitToMainMenu();
        }
    }

    private void OnMessageError(Sony.NP.Messages.PluginMessage msg)
    {
        int messageErrorCode = Sony.NP.Messaging.GetErrorFromMessage(msg);
        OnScreenLog.Add("SonyNPMessaging:  OnMessageError error code: " + messageErrorCode.ToString("X"));
    }

    internal void Update()
    {
        // check whether we have any invitations to process..
        if (m_receivedInvite && LevelData.SafeToAcceptInvite && !UsingSendInviteDialog)
        {
            ProcessInvite();

            // The flag is cleared only after processing, so an exception in ProcessInvite leaves
            // it set and Update tries again next frame.
            m_receivedInvite = false;
        }
    }

    /// <summary>
    /// Round-trips the room name as a length-prefixed string. For example, "abc" becomes the four
    /// bytes 03 61 62 63.
    /// </summary>
    private struct Invite
    {
        public string roomName;

        public byte[] WriteToBuffer()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            // BinaryWriter rejects a null string with ArgumentNullException, so roomName must be
            // set before this is called.
            writer.Write(roomName);
            writer.Close();
            return stream.ToArray();
        }

        public void ReadFromBuffer(byte[] buffer)
        {
            MemoryStream stream = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(stream);
            roomName = reader.ReadString();
            reader.Close();
        }
    }
}
