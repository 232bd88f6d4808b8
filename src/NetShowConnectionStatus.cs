/// <summary>
/// Shows the connection information in the corner
///
/// To use add to any GameObject in one of the
/// initial scenes of the game.
/// </summary>
using UnityEngine;

/// <summary>
/// Registration is paired with OnEnable and OnDisable, so OnGUIOverlord holds this instance only
/// while it is enabled.
/// </summary>
public class NetShowConnectionStatus : MonoBehaviour, IOnGUIUnderling
{
    public GUISkin Skin;
    private bool m_displayGui = true;

    private void OnEnable()
    {
        OnGUIOverlord.RegisterOnGUIUnderling(this);
    }

    private void OnDisable()
    {
        OnGUIOverlord.UnRegisterOnGUIUnderling(this);
    }

    public void DoSomeGUI()
    {
        // This flag gates everything below, including the change to GUI.skin.
        if (NetConfig.NetDebugGuiPanel == false)
        {
            return;
        }

        if (Skin != null)
        {
            // GUI.skin is global, so this skin stays in effect for GUI drawn after this call.
            GUI.skin = this.Skin;
        }

        NetPeerState PS = NetManager.ConnectionDetailed;

        switch (PS)
        {
            case NetPeerState.Uninitialized:
            case NetPeerState.PeerCreated:
            case NetPeerState.Connecting: // attempting to connect
            case NetPeerState.Connected: // connected but not authenticated
            case NetPeerState.Authenticated: // fully connected and authenticated
                m_displayGui = false;
                break;
            case NetPeerState.Disconnected:
            case NetPeerState.DisconnectingFromMasterserver:
            case NetPeerState.DisconnectingFromGameserver:
            case NetPeerState.DisconnectingFromNameServer:
            case NetPeerState.Disconnecting:
            case NetPeerState.AuthenticatedQueue:
            default:
                // here we would like to say disconnected... but eh.
                // a disconnect from photon does indeeed mean that
                // everything has disconnected and no further actions asside from
                //"try reconnect" can occur.
                m_displayGui = false;
                break;
        }

        if (m_displayGui)
        {
            float width = 400;
            float height = 100;
            // The box sits two heights above the bottom edge. With Screen.height 1080, y = 1080 -
            // 200 = 880, so it spans 880 to 980.
            Rect bottom = new Rect(0, Screen.height - height * 2, width, height);

            GUILayout.BeginArea(bottom, GUI.skin.box);
            // The skin in use must define at least one custom style, or indexing customStyles[0]
            // throws.
            GUILayout.Label("Connect " + GetConnectingDots(), GUI.skin.customStyles[0]);
            GUILayout.Label("Connect : " + NetManager.ConnectionState);
            GUILayout.Label("Detailed: " + NetManager.ConnectionDetailed);
            GUILayout.EndArea();
        }
    }

    private string GetConnectingDots()
    {
        string connectText = string.Empty;
        // Gives 0 to 3 dots, stepping three times a second. At t = 1.0, 3 % 4 = 3 dots; at t =
        // 1.5, 4.5 % 4 = 0.5, so 0 dots.
        int dotCount = Mathf.FloorToInt(Time.timeSinceLevelLoad * 3f % 4f);

        for (int p = 0; p < dotCount; p++)
        {
            connectText += " .";
        }

        return connectText;
    }
}
