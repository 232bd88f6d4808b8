/*
 * Manages on-screen notifications in two independent slots: a main modal slot and a separate
 * NoInterrupt slot. Static ShowNotification calls build a NotificationParams, hand the caller a
 * fresh PromptHandle and either display the notification or queue it in a per-type list. A lower
 * enum value means higher priority, so a new main notification pre-empts the current one only when
 * its type value is smaller. HideNotificationInternal closes whichever entry owns a handle, then
 * promotes the next queued entry. DUOLateUpdate drives timeouts and input dismissal, while showing
 * the main slot pushes a UI action map for every local player and hiding it pops them.
 */
using UnityEngine;
using System.Collections.Generic;

public class UI_NotificationSystem : GenericDeterministicUpdateObject
{
    /// <summary>
    /// Set by the first instance to reach Start and cleared only when that same instance is
    /// destroyed; every static entry point checks it for null.
    /// </summary>
    private static UI_NotificationSystem m_instance							= null;
	
	public delegate void NotificationDelegate( PromptHandle prompt );
	
	/// <summary>
	/// The main (modal) notification now on screen, or null when that slot is free.
	/// </summary>
	private NotificationParams m_currentNotification							= null;
    /// <summary>
    /// Held separately from m_currentNotification, so a NoInterrupt notification can be visible at
    /// the same time as a main one.
    /// </summary>
    private NotificationParams m_currentNoInterruptNotification             = null;
	/// <summary>
	/// Set when a main notification is put on screen and cleared only in DUOUpdate, so a
	/// notification shown after DUOUpdate has run cannot be dismissed by a key press until the next
	/// DUOUpdate.
	/// </summary>
	private bool	m_ignoreButtonPresses										= false;

    /// <summary>
    /// One queue per NotificationPriorityType, indexed by the enum value. Index 0 is checked first
    /// when promoting, so earlier enum members win.
    /// </summary>
    private List<NotificationParams>[] m_notificationLists;

    public GameObject m_notificationPrefab;
    public GameObject m_noInterruptNotificationPrefab;

    private GameObject m_notificationPrefabInstance;
    private UI_Notification m_notification;
    private GameObject m_noInterruptNotificationPrefabInstance;
    private UI_Notification m_noInterruptNotification;

    /// <summary>
    /// Maps each local player's controls to the value returned by PushActiveMap, which
    /// PopActionMaps passes back to undo that exact push.
    /// </summary>
    private Dictionary<PlayerControls, long> m_actionMaps = new Dictionary<PlayerControls, long>();
	
    /// <summary>
    /// Order matters: a smaller value outranks a larger one, so PadInfo pre-empts GameInfo.
    /// NoInterrupt uses its own slot, and NumNotificationTypes is only the count used to size the
    /// queue array.
    /// </summary>
    public enum NotificationPriorityType
    {
        PadInfo,
        Patchables,
        SaveData,
        NetworkInfo,
        GameInfo,
        NoInterrupt,
        NumNotificationTypes,
    }
	
    /// <summary>
    /// The state of one notification request. m_timeOut counts down while it is displayed, and
    /// m_promptHandle is filled in after construction by the static ShowNotification.
    /// </summary>
    public class NotificationParams
    {
        public readonly NotificationPriorityType    m_notificationType  = NotificationPriorityType.NumNotificationTypes;
        public readonly string                      m_message           = "";
        public readonly bool                        m_acceptance        = false;
        public readonly bool                        m_removeOnTimeOut   = false;
        public float                                m_timeOut           = 0.0f;
        public PromptHandle                         m_promptHandle      = null;
		public NotificationDelegate                 m_notificationCallback;
		
		/// <summary>
		/// Builds an input-dismissed notification: m_removeOnTimeOut is false, so DUOLateUpdate
		/// closes it on a key press rather than by timer.
		/// </summary>
		public NotificationParams (NotificationPriorityType notificationType, string message, bool acceptance = true,
        NotificationDelegate notificationCallback = null )
        {
			m_notificationType	= notificationType;
            m_message			= message;
            m_acceptance		= acceptance;
            m_removeOnTimeOut   = false;
            m_timeOut			= 0.0f;
            m_promptHandle		= null;
			m_notificationCallback = notificationCallback;
        }

        /// <summary>
        /// Builds a timed notification. With timeOut 0 it is closed on the first DUOLateUpdate
        /// after it appears, because 0 minus any positive deltaTime is already &lt;= 0.
        /// </summary>
        public NotificationParams(NotificationPriorityType notificationType, string message, float timeOut = 0.0f)
        {
            m_notificationType  = notificationType;
            m_message           = message;
            m_acceptance        = true;
            m_removeOnTimeOut   = true;
            m_timeOut           = timeOut;
            m_promptHandle		= null;
			m_notificationCallback = null;
        }
    }
    
	public override bool  DoFixedUpdate                  { get { return false; } }
    public override bool  DoLateUpdate                   { get { return true;  } }
    public override bool  DoUpdate                       { get { return true;  } }
    
    public override void DUOLateUpdate()
    {
        base.DUOLateUpdate();

        // Only main notifications can be dismissed by input. The NoInterrupt slot below is handled
        // by timeout alone.
        if (m_currentNotification != null)
        {
            if (m_currentNotification.m_removeOnTimeOut)
            {
                m_currentNotification.m_timeOut -= Time.deltaTime;

                if (m_currentNotification.m_timeOut <= 0.0f)
                {
                    // Passing false means no callback fires on a timeout. HideNotificationInternal
                    // then promotes the next queued entry.
                    HideNotificationInternal(ref m_currentNotification.m_promptHandle, false);
                }
            }
            else if (m_ignoreButtonPresses == false)
            {
                bool checkInput = false;

                // Input dismissal needs a Bootstrap instance and either a loaded level, a menu
                // scene or a Patchables notification, so other notifications wait during level
                // loads.
                if (Bootstrap.Instance != null && 
                    (LevelData.levelLoadState == LevelData.LevelLoadState.Loaded || Helpers.IsInMenuScene() || m_currentNotification.m_notificationType == NotificationPriorityType.Patchables))
                {
                    if (m_notification.m_CanUseInput)
                    {
                        // Any key counts, not just Accept, and only while the UI component reports
                        // m_CanUseInput.
                        checkInput = Input.anyKeyDown;
                    }
                }

                if (checkInput)
                {
                    // Passing true lets the notification's callback run before the notification is
                    // hidden.
                    HideNotificationInternal(ref m_currentNotification.m_promptHandle, true);
                }
            }
        }

        if (m_currentNoInterruptNotification != null && 
							m_currentNoInterruptNotification.m_removeOnTimeOut)
        {
            m_currentNoInterruptNotification.m_timeOut -= Time.deltaTime;
            
            if (m_currentNoInterruptNotification.m_timeOut <= 0.0f)
            {
                HideNotificationInternal(ref m_currentNoInterruptNotification.m_promptHandle, false);
            }
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // Re-arms input dismissal each frame. This is the only place the flag set by
        // PutNotificationOnScreen is cleared.
        m_ignoreButtonPresses = false;
    }
    
    protected override void Start()
    {
        base.Start();
    
        // A duplicate instance logs an error and returns before creating queues or prefab
        // instances. Its OnDestroy then skips cleanup because m_instance is not this.
        if (m_instance != null)
        {
            Debug.LogError("More than one UI_NotificationSystem instance has been created, it expects to be a singleton.", this);
            return;
        }
        
        m_instance = this;
            
        m_notificationLists = new List<NotificationParams>[ (int)(NotificationPriorityType.NumNotificationTypes) ];
        
        for (int indexNotification = 0; indexNotification < (int)(NotificationPriorityType.NumNotificationTypes); ++indexNotification)
        {
            m_notificationLists[indexNotification] = new List<NotificationParams>();
        }
    
        m_notificationPrefabInstance = Instantiate(m_notificationPrefab);
        
        if (m_notificationPrefabInstance != null)
        {
            // Both prefab instances survive scene loads, so notifications persist across level
            // changes. They are destroyed explicitly in OnDestroy.
            DontDestroyOnLoad(m_notificationPrefabInstance);
            
            m_notification = m_notificationPrefabInstance.GetComponentInChildren<UI_Notification>();

            // The main notification object stays inactive until PutNotificationOnScreen activates
            // it. The NoInterrupt object below is left active, and its UI_Notification shows and
            // hides itself.
            m_notificationPrefabInstance.SetActive(false);
        }
        else
        {
            Debug.LogError("UI_NotificationSystem.Start - Failed during instantiation of notificationPrefab.", this);
        }
        
        m_noInterruptNotificationPrefabInstance = Instantiate(m_noInterruptNotificationPrefab);
        
        if (m_noInterruptNotificationPrefabInstance != null)
        {
            DontDestroyOnLoad(m_noInterruptNotificationPrefabInstance);
            
            m_noInterruptNotification = m_noInterruptNotificationPrefabInstance.GetComponentInChildren<UI_Notification>();
        }
        else
        {
            Debug.LogError("UI_NotificationSystem.Start - Failed during instantiation of noInterruptNotificationPrefab.", this);
        }
    }
    
    protected override void OnDestroy()
    {
        if (m_instance == this)
        {
            m_instance = null;
            m_currentNotification = null;
            m_currentNoInterruptNotification = null;
            m_notificationLists = null;
            Destroy(m_notificationPrefabInstance);
            m_notificationPrefabInstance = null;
            m_notification = null;
            Destroy(m_noInterruptNotificationPrefabInstance);
            m_noInterruptNotificationPrefabInstance = null;
            m_noInterruptNotification = null;
        }
        
        base.OnDestroy();
    }
	
	/// <summary>
	/// Write-only pass-through to the main notification UI. It is silently ignored when no instance
	/// or UI component exists.
	/// </summary>
	public static float LoadProgress {
		set {
			if (m_instance != null && m_instance.m_notification != null)
				m_instance.m_notification.LoadProgress = value;
		}
	}
    
    /// <summary>
    /// Timed variant. The caller's handle is overwritten with a newly acquired one, which later
    /// identifies this notification to HideNotification.
    /// </summary>
    public static void ShowNotification(NotificationPriorityType notificationType, string message, float timeOut, ref PromptHandle promptHandle)
    {
        if (m_instance == null)
        {
            Debug.LogError("Unable to show notification as UI_NotificationSystem hasn't been created.");
            return;
        }
        
        NotificationParams notificationParams = new NotificationParams(notificationType, message, timeOut);
        notificationParams.m_promptHandle = promptHandle = PromptHandle.Acquire();
            
        m_instance.ShowNotification(notificationParams);
    }

    /// <summary>
    /// Input-dismissed variant. notificationCallback runs only when the notification is closed by a
    /// key press, not when closed through HideNotification.
    /// </summary>
    public static void ShowNotification(NotificationPriorityType notificationType, string message, bool acceptance, ref PromptHandle promptHandle, NotificationDelegate notificationCallback = null)
    {
        if (m_instance == null)
        {
            Debug.LogError("Unable to show notification as UI_NotificationSystem hasn't been created.");
            return;
        }

        NotificationParams notificationParams = new NotificationParams(notificationType, message, acceptance, notificationCallback);
        notificationParams.m_promptHandle = promptHandle = PromptHandle.Acquire();
            
        m_instance.ShowNotification(notificationParams);
    }

    public static bool IsNotificationShowing()
    {
        if (m_instance != null &&
            m_instance.m_currentNotification != null)
        {
            return true;
        }

        return false;
    }
	
	public static bool IsNoInterruptNotificationShowing()
	{
		if (m_instance != null &&
			m_instance.m_currentNoInterruptNotification != null)
		{
			return true;
		}
        
		return false;
	}
	
	/// <summary>
	/// Returns the live object, not a copy, so changes to it, such as to m_timeOut, affect the
	/// displayed notification.
	/// </summary>
	public static NotificationParams GetCurrentNoInterrupParameters()
	{
        if (m_instance != null)
        {
            return m_instance.m_currentNoInterruptNotification;
        }
        
		return null;
    }
	
    /// <summary>
    /// There are three outcomes: show it now if its slot is free, pre-empt a lower-priority main
    /// notification, or queue it. For example, with SaveData (2) showing, a PadInfo (0) request
    /// pre-empts it, while another SaveData or a GameInfo request is appended to its type's queue
    /// in arrival order.
    /// </summary>
    private void ShowNotification(NotificationParams notificationParams)
    {
        if (((m_currentNotification == null) && (notificationParams.m_notificationType != NotificationPriorityType.NoInterrupt)) ||
            ((m_currentNoInterruptNotification == null) && (notificationParams.m_notificationType == NotificationPriorityType.NoInterrupt)))
        {
            PutNotificationOnScreen(notificationParams);
        }
        else if ((m_currentNotification != null) && (notificationParams.m_notificationType != NotificationPriorityType.NoInterrupt) &&
                    (notificationParams.m_notificationType < m_currentNotification.m_notificationType))
        {
            // The pre-empted notification goes to the front of its own queue, not the back, so it
            // is the first of its type to return. Its handle stays valid because hiding does not
            // invalidate it.
            m_notificationLists[(int)m_currentNotification.m_notificationType].Insert(0, m_currentNotification);
            
            HideCurrentOnScreenNotification();
            
            PutNotificationOnScreen(notificationParams);
        }
        else
        {
            m_notificationLists[(int)notificationParams.m_notificationType].Add(notificationParams);
        }
    }
    
	/// <summary>
	/// Safe to call with an already-invalidated handle, in which case nothing happens. The error is
	/// suppressed while the application quits, since the instance may already be gone.
	/// </summary>
	public static void HideNotification(ref PromptHandle promptHandle)
	{
        if (m_instance == null)
        {
            if (!PersistentScripts.IsApplicationQuitting)
            {
                Debug.LogError("Unable to hide notification as UI_NotificationSystem hasn't been created.");
            }
            return;
        }

        m_instance.HideNotificationInternal(ref promptHandle, false);
	}

    /// <summary>
    /// The handle is matched against the main slot, then the NoInterrupt slot, then every queue.
    /// Whichever entry matches is removed, and the caller's handle is then invalidated through the
    /// ref parameter, so a second call with it does nothing.
    /// </summary>
    private void HideNotificationInternal(ref PromptHandle promptHandle, bool closingDueToInput)
    {
		if (PromptHandle.IsValid (promptHandle))
		{
            if (m_currentNotification != null && promptHandle == m_currentNotification.m_promptHandle)
            {
                if (closingDueToInput && m_currentNotification.m_notificationCallback != null)
                {
					m_currentNotification.m_notificationCallback(m_currentNotification.m_promptHandle);
				}

				HideCurrentOnScreenNotification();
                
                // Scans the queues in priority order and promotes the head of the first non-empty
                // one. The NoInterrupt queue is skipped while its slot is occupied, because
                // PutNotificationOnScreen would reject it.
                for (int indexNotificationType = 0; indexNotificationType < (int)(NotificationPriorityType.NumNotificationTypes); ++indexNotificationType)
                {
                    List<NotificationParams> notificationList = m_notificationLists[indexNotificationType];
                    
                    if (notificationList.Count > 0 &&
                        !(indexNotificationType == (int)NotificationPriorityType.NoInterrupt && m_currentNoInterruptNotification != null))
                    {
                        NotificationParams notificationParams = notificationList[0];
                        
                        PutNotificationOnScreen(notificationParams);
                        
                        // The entry is removed only after it has been shown. Remove deletes the
                        // first match, which is index 0 here.
                        notificationList.Remove(notificationParams);
                        
                        break;
                    }
                }
            }
            else if (m_currentNoInterruptNotification != null && promptHandle == m_currentNoInterruptNotification.m_promptHandle)
            {
                if (closingDueToInput && m_currentNotification.m_notificationCallback != null)
                {
					m_currentNotification.m_notificationCallback(m_currentNotification.m_promptHandle);
				}


                HideCurrentOnScreenNoInterruptNotification();
                
                // Only the NoInterrupt queue is consulted, because closing this slot does not free
                // the main slot.
                List<NotificationParams> notificationList = m_notificationLists[(int)NotificationPriorityType.NoInterrupt];
                    
                if (notificationList.Count > 0)
                {
                    NotificationParams notificationParams = notificationList[0];
                    
                    PutNotificationOnScreen(notificationParams);
                    
                    notificationList.Remove(notificationParams);
                }
            }
            else
            {
                // The handle belongs to a notification still waiting in a queue. The first
                // matching entry is dropped so it is never shown.
                bool found = false;
                
                for (int indexNotificationType = 0; indexNotificationType < (int)(NotificationPriorityType.NumNotificationTypes) && !found; ++indexNotificationType)
                {
                    List<NotificationParams> notificationList = m_notificationLists[indexNotificationType];
                    
                    for (int index = 0; index < notificationList.Count && !found; ++index)
                    {
                        NotificationParams notification = notificationList[index];
                        
                        if (notification.m_promptHandle == promptHandle)
                        {
                            notificationList.Remove(notification);
                        
                            found = true;
                        }
                    }
                }
            }
            promptHandle.Invalidate();
        }
    }
    
    /// <summary>
    /// Callers must check that the target slot is free first. If it is not, this logs an error and
    /// leaves the new notification undisplayed and unqueued.
    /// </summary>
    private void PutNotificationOnScreen(NotificationParams notificationParams)
    {
        if (((m_currentNotification != null) && (notificationParams.m_notificationType != NotificationPriorityType.NoInterrupt)) ||
            ((m_currentNoInterruptNotification != null) && (notificationParams.m_notificationType == NotificationPriorityType.NoInterrupt)))
        {
            Debug.LogError("Notification system trying to put a notification on screen when one is already active.");
            
            return;
        }
        
        if (notificationParams.m_notificationType == NotificationPriorityType.NoInterrupt)
        {
            m_currentNoInterruptNotification = notificationParams;
            
            m_noInterruptNotification.ShowNotification(notificationParams);
        }
        else
        {
            m_notificationPrefabInstance.SetActive(true);
            
            m_notification.ShowNotification(notificationParams);
            
            // Each push is paired with the PopActionMaps in HideCurrentOnScreenNotification. A
            // second push for the same controls before a pop would make Dictionary.Add throw.
            PushActionMaps();
            
            m_currentNotification = notificationParams;
            
            m_ignoreButtonPresses = true;

            // Marks the notification as an exclusive overlay until HideCurrentOnScreenNotification
            // clears the flag.
            UI_Helpers.ExclusiveOverlayEnabled = true;
        }
    }
    
    /// <summary>
    /// Undoes PutNotificationOnScreen for the main slot, releasing the overlay flag and the action
    /// maps before hiding the UI. It does not touch the handle or the queues.
    /// </summary>
    private void HideCurrentOnScreenNotification()
    {
        UI_Helpers.ExclusiveOverlayEnabled = false;

        PopActionMaps();
        
        m_notification.HideNotification();
        
        m_notificationPrefabInstance.SetActive(false);
        
        m_currentNotification = null;
    }
    
    private void HideCurrentOnScreenNoInterruptNotification()
    {
        m_currentNoInterruptNotification = null;
        
        m_noInterruptNotification.HideNotification();
    }
    
    private void PushActionMaps()
    {
        // Only local players get the UI action map. The returned value is kept per player so
        // PopActionMaps can remove that specific push.
        using (IEnumerator<UserManager.Player> enumerator = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
            while (enumerator.MoveNext())
            {
                UserManager.Player player = enumerator.Current;

                m_actionMaps.Add(player.PlayerControls, player.PlayerControls.PushActiveMap(PlayerControls.ActionMap.UI, 35));
            }
        }
    }

    private void PopActionMaps()
    {
        var enumerator = m_actionMaps.GetEnumerator();

        while (enumerator.MoveNext())
        {
            enumerator.Current.Key.PopActiveMap(enumerator.Current.Value);
        }
        
        // Clearing the map lets the next PushActionMaps add the same controls again without a
        // duplicate-key exception.
        m_actionMaps.Clear();
    }
}
