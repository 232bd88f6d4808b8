/*
 * Listens for NetManager's master-client-change and client-disconnect events once Start runs. Each
 * event shows a localized no-interrupt notification for m_hostMigrationNotificationDisplayTime
 * seconds, and also passes the text to the first HostMigrationScreenNotifier in the scene.
 * OnDestroy unsubscribes and hides any notification still held by the handle.
 */
using UnityEngine;

public class HostMigrationNotifier : MonoBehaviour
{
	private PromptHandle m_promptHandle = null;

	public float m_hostMigrationNotificationDisplayTime = 10.0f;

	void Start()
	{
		NetManager.Instance.OnNewMasterClient += OnNewMasterClient;
        NetManager.Instance.OnClientDisconnect += OnClientDisconnected;
    }

	void OnDestroy()
	{
		// Skips unsubscribing when there is no NetManager instance left.
		if (NetManager.Instance != null)
		{
			NetManager.Instance.OnNewMasterClient -= OnNewMasterClient;
			NetManager.Instance.OnClientDisconnect -= OnClientDisconnected;
		}

		if ( m_promptHandle != null )
		{
			UI_NotificationSystem.HideNotification( ref m_promptHandle );
		}
	}
	private void OnNewMasterClient( PhotonPlayer newMasterClient )
	{
        // Both events write to the same m_promptHandle, so it refers to the latest notification.
        // OnDestroy hides only that one.
        UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.NoInterrupt, LocalisationSystem.GetText(LocalisationID.NETWORK_HOSTMIGRATE), m_hostMigrationNotificationDisplayTime, ref m_promptHandle);

        HostMigrationScreenNotifier[] foundHSNotifier = FindObjectsOfType<HostMigrationScreenNotifier>();
        if (foundHSNotifier.Length != 0)
        {
            // Only the first notifier found gets the text, and it uses its own default show length
            // rather than this component's display time.
            foundHSNotifier[0].Show(LocalisationSystem.GetText(LocalisationID.NETWORK_HOSTMIGRATE));
        }
	}

    private void OnClientDisconnected()
    {
        UI_NotificationSystem.ShowNotification(UI_NotificationSystem.NotificationPriorityType.NoInterrupt, LocalisationSystem.GetText(LocalisationID.NETWORK_CLIENT_DISCONNECTED), m_hostMigrationNotificationDisplayTime, ref m_promptHandle);
        HostMigrationScreenNotifier[] foundHSNotifier = FindObjectsOfType<HostMigrationScreenNotifier>();
        if (foundHSNotifier.Length != 0)
        {
            foundHSNotifier[0].Show(LocalisationSystem.GetText(LocalisationID.NETWORK_CLIENT_DISCONNECTED));
        }
    }
}
