/*
 * Turns raw Unity input from one joystick slot, or from the keyboard and mouse, into game actions
 * for one player instance. Each ActionMapEntry value carries an attribute naming a controller
 * action string. Awake sorts entries by enum position into one entry-to-string dictionary per
 * ActionMap, and CheckActionMap fills a string-keyed list of ControllerAction objects for the
 * current layout. DUOUpdate and DUOFixedUpdate poll every action into a separate context slot
 * holding current and previous values; GetValue resolves an entry through the highest-priority
 * maps pushed with PushActiveMap and reports it as pressed, held or released. Static helpers share
 * a joystick-name array refreshed every two seconds and a registry of live instances, used to find
 * which device pressed accept or cancel. Vibration requests gathered during a frame are cleared in
 * DUOLateUpdate, after the queued vibration events are stepped.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class PlayerControls : EarlyOrderedUpdateObject
{
	/// <summary>
	/// Names the dictionaries built in Awake. Null maps to an empty dictionary, so any entry looked
	/// up through it yields nothing from that map.
	/// </summary>
	public enum ActionMap
	{
		UI,
		Game,
		Planning,
		Controllable,
		Null
	}
	
	/// <summary>
	/// Each member's attribute pairs an action name with the controller action string that
	/// GetMappedValue looks up; Awake reads only the second. Member order is load-bearing: Awake
	/// slices the values by the Offset and Count constants below. The first 6 go into every map,
	/// the next 15 into UI, then 38 into Game, 13 into Planning and 3 into Controllable. Adding or
	/// moving a member means updating those counts. Several members may share a string; for
	/// example, Cover, Interact and PickPocket all read Cross.
	/// </summary>
	public enum ActionMapEntry
	{
		[ActionMapEntryAttribute("Options", "Options")]
		Options,
		[ActionMapEntryAttribute("Quit", "Escape")]
		Quit,
		[ActionMapEntryAttribute("Pause", "Options")]
		Pause,
		[ActionMapEntryAttribute("NetworkPull", "DebugTriangleAndTouchPadClick")]
		NetworkPull,
		[ActionMapEntryAttribute("NetworkPull", "DebugCircleAndTouchPadClick")]
		NetworkErrror,
		[ActionMapEntryAttribute("DebugMenu", "DebugSquareAndTouchPadClick")]
		DebugMenu,
		[ActionMapEntryAttribute("GUILeftStickX", "LeftStickXGUI")]
		GUILeftStickX,
		[ActionMapEntryAttribute("GUILeftStickY", "LeftStickYGUI")]
		GUILeftStickY,
		[ActionMapEntryAttribute("GUIRightStickX", "RightStickXGUI")]
		GUIRightStickX,
		[ActionMapEntryAttribute("GUIRightStickY", "RightStickYGUI")]
		GUIRightStickY,
		[ActionMapEntryAttribute("GUIDPadX", "DPadX")]
		GUIDPadX,
		[ActionMapEntryAttribute("GUIDPadY", "DPadY")]
		GUIDPadY,
		[ActionMapEntryAttribute("GUITriangle", "Triangle")]
		GUITriangle,
		[ActionMapEntryAttribute("GUIAccept", "CrossGUI")]
		GUIAccept,
		[ActionMapEntryAttribute("GUIBack", "CircleGUI")]
		GUIBack,
		[ActionMapEntryAttribute("GUISquare", "Square")]
		GUISquare,
		[ActionMapEntryAttribute("GUIL1", "L1")]
		GUIL1,
		[ActionMapEntryAttribute("GUIR1", "R1")]
		GUIR1,
		[ActionMapEntryAttribute("GUIL2", "L2")]
		GUIL2,
		[ActionMapEntryAttribute("GUIR2", "R2")]
		GUIR2,
		[ActionMapEntryAttribute("GUIConfirm", "Options")]
		GUIConfirm,
		[ActionMapEntryAttribute("PlayerMovementX", "LeftStickXStrafing")]
		PlayerMovementXStrafing,
		[ActionMapEntryAttribute("PlayerMovementY", "LeftStickYStrafing")]
		PlayerMovementYStrafing,
		[ActionMapEntryAttribute("PlayerMovementX", "LeftStickXLocomotion")]
		PlayerMovementXLocomotion,
		[ActionMapEntryAttribute("PlayerMovementY", "LeftStickYLocomotion")]
		PlayerMovementYLocomotion,
		[ActionMapEntryAttribute("PlayerLookX", "RightStickXStrafing")]
		PlayerLookXStrafing,
		[ActionMapEntryAttribute("PlayerLookY", "RightStickYStrafing")]
		PlayerLookYStrafing,
		[ActionMapEntryAttribute("PlayerLookXLocomotion", "RightStickXLocomotion")]
		PlayerLookXLocomotion,
		[ActionMapEntryAttribute("PlayerLookYLocomotion", "RightStickYLocomotion")]
		PlayerLookYLocomotion,
		[ActionMapEntryAttribute("Aiming", "Aiming")]
		Aiming,
		[ActionMapEntryAttribute("OSDX", "DPadX")]
		OSDX,
		[ActionMapEntryAttribute("OSDY", "DPadY")]
		OSDY,
		[ActionMapEntryAttribute("Sneak", "L2")]
		Sneak,
		[ActionMapEntryAttribute("FireWeapon", "R2")]
		FireWeapon,
		[ActionMapEntryAttribute("Cover", "Cross")]
		Cover,
		[ActionMapEntryAttribute("Interact", "Cross")]
		Interact,
		[ActionMapEntryAttribute("Pickup", "Triangle")]
		Pickup,
		[ActionMapEntryAttribute("Climb", "Triangle")]
		Climb,
		[ActionMapEntryAttribute("DropItem", "L3")]
		DropItem,
		[ActionMapEntryAttribute("UseItem", "R1")]
		UseItem,
		/// <summary>
		/// A button string of Null resolves to the layout's ControllerAction_Null, so this entry
		/// and the others pointing at Null read 0 in every layout.
		/// </summary>
		[ActionMapEntryAttribute("CameraControl", "Null")]
		CameraControl,
		[ActionMapEntryAttribute("Reload", "L1")]
		Reload,
		[ActionMapEntryAttribute("Melee", "Circle")]
		Melee,
		[ActionMapEntryAttribute("TakeDown", "Circle")]
		TakeDown,
		[ActionMapEntryAttribute("LoudTakeDown", "Null")]
		LoudTakeDown,
		[ActionMapEntryAttribute("Back", "Circle")]
		Back,
		[ActionMapEntryAttribute("CycleObjective", "TouchPadClick")]
		CycleObjective,
		[ActionMapEntryAttribute("Punch", "Null")]
		Punch,
		[ActionMapEntryAttribute("PickPocket", "Cross")]
		PickPocket,
		[ActionMapEntryAttribute("Revive", "Cross")]
		Revive,
		[ActionMapEntryAttribute("Threaten", "R1")]
		Threaten,
		[ActionMapEntryAttribute("HideBody", "R1")]
		HideBody,
		[ActionMapEntryAttribute("ExitVent", "Cross")]
		ExitVent,
		[ActionMapEntryAttribute("ReturnToPreviousVent", "Circle")]
		ReturnToPreviousVent,
		[ActionMapEntryAttribute("OpenDoor", "Cross")]
		OpenDoor,
		[ActionMapEntryAttribute("KickDoor", "Square")]
		KickDoor,
		[ActionMapEntryAttribute("ToggleTopDown", "Null")]
		ToggleTopDown,
		[ActionMapEntryAttribute("LeaveSafehouse", "CircleLeaveSafehouse")]
		LeaveSafehouse,
		[ActionMapEntryAttribute("ShowHealth", "R3")]
		ShowHealth,
		[ActionMapEntryAttribute("PlanningMovementX", "LeftStickXGUI")]
		PlanningMovementX,
		[ActionMapEntryAttribute("PlanningMovementY", "LeftStickYGUI")]
		PlanningMovementY,
		[ActionMapEntryAttribute("PlanningFloorUp", "R1")]
		PlanningFloorUp,
		[ActionMapEntryAttribute("PlanningFloorDown", "R2")]
		PlanningFloorDown,
		[ActionMapEntryAttribute("PlanningLoadout", "Square")]
		PlanningLoadout,
		[ActionMapEntryAttribute("PlanningExecute", "Options")]
		PlanningExecute,
		[ActionMapEntryAttribute("PlanningSelect", "Cross")]
		PlanningSelect,
		[ActionMapEntryAttribute("PlanningLeave", "Circle")]
		PlanningLeave,
		[ActionMapEntryAttribute("PlanningQuickNavX", "DPadX")]
		PlanningQuickNavX,
		[ActionMapEntryAttribute("PlanningQuickNavY", "DPadY")]
		PlanningQuickNavY,
		[ActionMapEntryAttribute("PlanningBoughtItemCyclePrev", "L1")]
		PlanningBoughtItemCyclePrev,
		[ActionMapEntryAttribute("PlanningBoughtItemCycleNext", "L2")]
		PlanningBoughtItemCycleNext,
		[ActionMapEntryAttribute("PlanningBoughtItemRefundAll", "Triangle")]
		PlanningBoughtItemRefundAll,
		[ActionMapEntryAttribute("ControllableMovementX", "LeftStickXGUI")]
		ControllableMovementX,
		[ActionMapEntryAttribute("ControllableMovementY", "LeftStickYGUI")]
		ControllableMovementY,
		[ActionMapEntryAttribute("ControllableSelect", "Cross")]
		ControllableSelect
	}
	
	/// <summary>
	/// Selects how ControllerAction.GetValue reads an action. Pressed and Released are one-tick
	/// edges that return a sign, and Held returns the distance from the rest value.
	/// </summary>
	public enum ActionType
	{
		Pressed,
		Held,
		Released
	}
	
	/// <summary>
	/// Game and Physics index the per-action Data slots (0 and 1, matching kNumContexts). Detect is
	/// not a slot; GetMappedValue replaces it with the context of the most recent update pass.
	/// </summary>
	public enum CallingContext
	{
		Game,
		Physics,
		Detect
	}
	
	/// <summary>
	/// Chooses the texture and hotspot in SetCursor. None hides the cursor and passes a null
	/// texture.
	/// </summary>
	public enum CursorType
	{
		None,
		UICursor,
		GameCursor,
		GameCursorFaded
	}
	
	public enum DeviceCategory
	{
		Joystick,
		KeyboardMouse
	}
	
    /// <summary>
    /// Values 0 to 7 double as joystick slot indices into the joystick name array and as
    /// multipliers for the KeyCode offset. Unset is -1, so JoystickIndexForDeviceType can return it
    /// cast to int. The conversion helpers below depend on this numbering.
    /// </summary>
    public enum DeviceType
    {
		Unset = -1,
		Joystick1 = 0,
		Joystick2 = 1,
		Joystick3 = 2,
		Joystick4 = 3,
		Joystick5 = 4,
		Joystick6 = 5,
		Joystick7 = 6,
		Joystick8 = 7,
		KeyboardMouse = 8
    }
	
	/// <summary>
	/// Order matters here. Rows of both key tables are indexed by these values, GetActionMapType
	/// adds a preference index to Default_PC_XBox or Default_PC_KeyboardMouse1, and
	/// ActionMapTypeIsKeyboard tests a range. Custom has no table row and means no layout is built.
	/// </summary>
	public enum ActionMapType
	{
		Default_PS4_DS4,
		Default_PC_XBox,
		Default_PC_XBoxOne,
		Default_PC_DS4,
		Default_PC_KeyboardMouse1,
		Default_PC_KeyboardMouse2,
		Default_PC_KeyboardMouse3,
		Custom
	}
	
	/// <summary>
	/// Column index into both key tables below.
	/// </summary>
	public enum Buttons
	{
		Accept,
		Cancel
	}

    /// <summary>
    /// Accept and Cancel keys per layout, with one row per ActionMapType in enum order up to
    /// KeyboardMouse3; the layout builders bind Cross and Circle from it. Joystick rows name
    /// Joystick1 codes, which InputOffsetForDevice moves to the player's slot at poll time.
    /// </summary>
    private static KeyCode[][] kKeyCodeForButton = new KeyCode[][]
    {
		new KeyCode[]{ KeyCode.Joystick1Button0, KeyCode.Joystick1Button1 }, // Joystick_Default_PS4_DS4,
		new KeyCode[]{ KeyCode.Joystick1Button0, KeyCode.Joystick1Button1 }, // Joystick_Default_PC_XBox,
		new KeyCode[]{ KeyCode.Joystick1Button0, KeyCode.Joystick1Button1 }, // Joystick_Default_PC_XBoxOne,
		new KeyCode[]{ KeyCode.Joystick1Button1, KeyCode.Joystick1Button2 }, // Joystick_Default_PC_DS4,
		new KeyCode[]{ KeyCode.E, KeyCode.Mouse2 }, // Keyboard_Default_PC_KBMouse,
		new KeyCode[]{ KeyCode.F, KeyCode.Mouse2 }, // Keyboard_Default_PC_KBMouse2
		new KeyCode[]{ KeyCode.E, KeyCode.LeftControl } // Keyboard_Default_PC_KBMouse3
    };
	
	/// <summary>
	/// Same shape as the table above, but read only by InternalButtonPressed for menu accept and
	/// cancel. Every keyboard row uses the left mouse button and Escape here, whatever that
	/// layout's game bindings are.
	/// </summary>
	private static KeyCode[][] kKeyCodeForButtonUI = new KeyCode[][]
    {
		new KeyCode[]{ KeyCode.Joystick1Button0, KeyCode.Joystick1Button1 }, // Joystick_Default_PS4_DS4,
		new KeyCode[]{ KeyCode.Joystick1Button0, KeyCode.Joystick1Button1 }, // Joystick_Default_PC_XBox,
		new KeyCode[]{ KeyCode.Joystick1Button0, KeyCode.Joystick1Button1 }, // Joystick_Default_PC_XBoxOne,
		new KeyCode[]{ KeyCode.Joystick1Button1, KeyCode.Joystick1Button2 }, // Joystick_Default_PC_DS4,
		new KeyCode[]{ KeyCode.Mouse0, KeyCode.Escape }, // Keyboard_Default_PC_KBMouse,
		new KeyCode[]{ KeyCode.Mouse0, KeyCode.Escape }, // Keyboard_Default_PC_KBMouse2
		new KeyCode[]{ KeyCode.Mouse0, KeyCode.Escape } // Keyboard_Default_PC_KBMouse3
    };
	
	/// <summary>
	/// Valid ranges for padMapping and keyboardMapping, 0 to 2 each. GetActionMapType adds the
	/// index to the first pad or keyboard layout, so three values cover three layouts of each kind.
	/// </summary>
	public const int kNumPadMappings = 3;
	public const int kNumKeyboardMappings = 3;
	
	/// <summary>
	/// Distance in the KeyCode enum between the button blocks of consecutive joysticks. Adding
	/// jIndex times this to a Joystick1 code gives the same button on joystick jIndex+1; for
	/// example, Joystick1Button5 with jIndex 2 becomes Joystick3Button5.
	/// </summary>
	private const int enumDelta = (int)KeyCode.Joystick2Button0 - (int)KeyCode.Joystick1Button0;
	
	/// <summary>
	/// Shared by all instances. They are loaded by the first Awake and used by the static
	/// SetCursor.
	/// </summary>
	private static Texture2D m_CrosshairTexture;
	private static Texture2D m_CursorUITexture;
	private static Texture2D m_CursorFadedTexture;
	
	private int m_padMapping;
	private int m_keyboardMapping;
	
	/// <summary>
	/// Per-frame vibration requests from ApplyControllerVibration. Base keeps the strongest single
	/// request and Accumulate keeps the sum of additive ones. DUOLateUpdate zeroes all four every
	/// frame.
	/// </summary>
	private int m_largeVibrate_Base;
	private int m_smallVibrate_Base;
	private int m_largeVibrate_Accumulate;
	private int m_smallVibrate_Accumulate;
	
	public override uint updateOrderIndex
	{
		get { return 5u; }
	}
	
	public override bool DoFixedUpdate
	{
		get { return true; }
	}
	
	public override bool DoLateUpdate
	{
		get { return true; }
	}
	
	public override bool DoUpdate
	{
		get { return true; }
	}
	
	/// <summary>
	/// Changing the device refreshes the actions at once. The layout itself is rebuilt only by the
	/// next CheckActionMap, which DUOUpdate calls.
	/// </summary>
	public DeviceType deviceType
	{
		get { return m_deviceType; }
		set
		{
			if (value != m_deviceType)
			{
				m_deviceType = value;
				
				// Re-polls both contexts with dt 0, so every action receives the new device type
				// and its current and previous values reflect the new device immediately.
				// Assigning the same value again skips this.
				for (int iContext = 0; iContext < kNumContexts; ++iContext)
				{
					UpdateValues(iContext, 0.0f);
				}
			}
		}
	}
	
	/// <summary>
	/// Source of keys for PushActiveMap. It is incremented per push and never reused within an
	/// instance, so a stale key cannot pop a newer map.
	/// </summary>
	private long m_nextActiveMapKey;
	/// <summary>
	/// Registry of live instances; Awake appends and OnDestroy removes. ButtonPressed scans it
	/// before probing unregistered devices.
	/// </summary>
	private static PlayerControls[] m_all = new PlayerControls[0];
	
	/// <summary>
	/// Context of the last update pass. GetMappedValue uses it when callers pass Detect.
	/// </summary>
	private CallingContext m_currentContext = CallingContext.Game;
	/// <summary>
	/// Number of Data slots per action, one each for CallingContext.Game and
	/// CallingContext.Physics.
	/// </summary>
	private const int kNumContexts = 2;
	
	/// <summary>
	/// Anything other than KeyboardMouse counts as Joystick, including Unset.
	/// </summary>
	public DeviceCategory deviceCategory
	{
		get { return (m_deviceType == DeviceType.KeyboardMouse ? DeviceCategory.KeyboardMouse : DeviceCategory.Joystick); }
	}
		
	public ActionMapType actionMapType
	{
		get { return m_actionMapType; }
	}
	
	public int padMapping
	{
		get { return m_padMapping; }
		
		set
		{
			// Out-of-range values are rejected with a warning and the previous mapping stays; for
			// example, 3 is refused because kNumPadMappings is 3. An accepted value is used on the
			// next CheckActionMap.
			if (value >= 0 && value < kNumPadMappings)
			{
				m_padMapping = value;
			}
			else
			{
				UnityEngine.Debug.LogWarning("Trying to set invalid pad mapping");
			}
		}
	}
	
	public int keyboardMapping
	{
		get { return m_keyboardMapping; }
		
		set
		{
			// Same range rule as padMapping, checked against kNumKeyboardMappings.
			if (value >= 0 && value < kNumKeyboardMappings)
			{
				m_keyboardMapping = value;
			}
			else
			{
				UnityEngine.Debug.LogWarning("Trying to set invalid keyboard mapping");
			}
		}
	}
	
	/// <summary>
	/// Shared lookup used with EnumHelpers.GetAttribute to read the attributes by enum index.
	/// </summary>
	public static EnumCacheContiguous<ActionMapEntry> ActionMapEntryCache = new EnumCacheContiguous<ActionMapEntry>();
	
	
	// use as rough lookup offset ( 0 for common actions, .._Count for common actions in GUI .., the public names are weak, subject to change )
	public const int CommonActionMapEntriesOffset = 0;
	/// <summary>
	/// These counts must equal the number of ActionMapEntry members in each group, in declaration
	/// order. The offsets work out to 0, 6, 21, 59 and 72, and the last group ends at 75, the
	/// member count. Awake iterates these ranges, so a mismatch puts entries in the wrong map or
	/// indexes past the values array.
	/// </summary>
	public const int CommonActionMapEntriesCount = 6;
	
	public const int GUIActionMapEntriesOffset = ( CommonActionMapEntriesOffset + CommonActionMapEntriesCount );
	public const int GUIActionMapEntriesCount = 15;
		
	public const int GameActionMapEntriesOffset = ( GUIActionMapEntriesOffset + GUIActionMapEntriesCount );
	public const int GameActionMapEntriesCount = 38;
	
	public const int PlanningActionMapEntriesOffset = ( GameActionMapEntriesOffset + GameActionMapEntriesCount );
	public const int PlanningActionMapEntriesCount = 13;
	
	public const int ControllableActionMapEntriesOffset = ( PlanningActionMapEntriesOffset + PlanningActionMapEntriesCount );
	public const int ControllableActionMapEntriesCount = 3;
	
    /// <summary>
    /// Attached to each ActionMapEntry member. ButtonName must match a string registered by
    /// ActionMapAdd in every layout; otherwise GetMappedValue finds no controller action and logs a
    /// warning.
    /// </summary>
    public class ActionMapEntryAttribute : Attribute
    {
        public ActionMapEntryAttribute(string _ActionName, string _ButtonName)
        {
            ActionName = _ActionName;
			ButtonName = _ButtonName;
        }

        public string ActionName { get; private set; }
		public string ButtonName { get; private set; }
    }
	
	/// <summary>
	/// Compares and hashes on the enum's integer value and serves as the comparer for every
	/// entry-keyed dictionary here. Default creates one shared instance on first use.
	/// </summary>
	public class ActionMapEntryEqualityComparer : IEqualityComparer<ActionMapEntry>
    {
        private static ActionMapEntryEqualityComparer defaultInstance;

        public ActionMapEntryEqualityComparer() { }

        public static ActionMapEntryEqualityComparer Default
        {
            get
            {
                if(defaultInstance == null)
                    defaultInstance = new ActionMapEntryEqualityComparer();

                return defaultInstance;
            }
        }
       
        public bool Equals(ActionMapEntry x, ActionMapEntry y)
        {
			return (x == y);
        }
        public int GetHashCode(ActionMapEntry obj)
        {
			return (int)obj;
        }
    }
	
	/// <summary>
	/// Same pattern as the entry comparer, for the ActionMap keys of m_actionMaps.
	/// </summary>
	private class ActionMapEqualityComparer : IEqualityComparer<ActionMap>
    {
        private static ActionMapEqualityComparer defaultInstance;

        public ActionMapEqualityComparer() { }

        public static ActionMapEqualityComparer Default
        {
            get
            {
                if(defaultInstance == null)
                    defaultInstance = new ActionMapEqualityComparer();

                return defaultInstance;
            }
        }
       
        public bool Equals(ActionMap x, ActionMap y)
        {
			return (x == y);
        }
        public int GetHashCode(ActionMap obj)
        {
			return (int)obj;
        }
    }

	/// <summary>
	/// Wraps one ActionMap's dictionary from entry to controller action string. The dictionary
	/// passed in replaces the field initializer's, and it is exposed directly rather than copied.
	/// </summary>
	private class ActionMapData
	{
		private Dictionary<ActionMapEntry, string> m_actionMap = new Dictionary<ActionMapEntry, string>(PlayerControls.ActionMapEntryEqualityComparer.Default);
		
		public ActionMapData(Dictionary<ActionMapEntry, string> actionMap)
		{
			m_actionMap = actionMap;
		}
		
		public Dictionary<ActionMapEntry, string> actionMap
		{
			get { return m_actionMap; }
		}
	}
	
	/// <summary>
	/// One pushed map: which ActionMap it is, its priority in GetMappedValue, and the key that
	/// PopActiveMap matches.
	/// </summary>
	private class ActiveActionMapData
	{
		private ActionMap m_actionMap;
		private int m_priority;
		public readonly long m_key;
		
		public ActiveActionMapData(long key, ActionMap actionMap, int priority)
		{
			m_key = key;
			m_actionMap = actionMap;
			m_priority = priority;
		}
		
		public ActionMap ActionMap
		{
			get { return m_actionMap; }
		}
		
		public int priority
		{
			get { return m_priority; }
		}
	}

	/// <summary>
	/// Built once in Awake with one entry per ActionMap value, and only read afterwards.
	/// </summary>
	private Dictionary<ActionMap, ActionMapData> m_actionMaps = new Dictionary<ActionMap, ActionMapData>(PlayerControls.ActionMapEqualityComparer.Default);
	/// <summary>
	/// Maps that have been pushed and not yet popped. Their order is not guaranteed, because
	/// PopActiveMap swaps the last element into the removed slot.
	/// </summary>
	private ActiveActionMapData[] m_activeActionMaps = new ActiveActionMapData[0];
	/// <summary>
	/// Reusable buffer for GetMappedValue's highest-priority maps. PushActiveMap keeps it at least
	/// as long as m_activeActionMaps, so lookups fill it without allocating.
	/// </summary>
	private ActionMapData[] m_activeMapsScratchPad = new ActionMapData[0];
	
	/// <summary>
	/// Base class of the input sources. Update polls a subclass's UpdateValue into one context's
	/// Data, shifting the old value into m_previousValue. GetValue then turns that pair into
	/// pressed, held or released results relative to the rest value.
	/// </summary>
	private abstract class ControllerAction
	{
		/// <summary>
		/// Current and previous reading for one context; both start at the rest value.
		/// </summary>
		public class Data
		{
			public float m_value;
			public float m_previousValue;
		}
		
		protected DeviceType m_deviceType;
		/// <summary>
		/// Reading when the input is idle. Most actions use 0 and the PC DS4 triggers use -1;
		/// GetValue measures every result against it.
		/// </summary>
		protected float m_restValue;
		
		/// <summary>
		/// One slot per context. Reach it through GetData, which ControllerAction_Copy overrides to
		/// read another action's slots.
		/// </summary>
		private Data[] m_dataDontAccessDirectly = new Data[kNumContexts];
		
		public ControllerAction(DeviceType deviceType, float restValue)
		{
			SetDeviceType(deviceType);
			m_restValue = restValue;
			
			for (int iContext = 0; iContext < kNumContexts; ++iContext)
			{
				m_dataDontAccessDirectly[iContext] = new Data();
				m_dataDontAccessDirectly[iContext].m_value = m_restValue;
				m_dataDontAccessDirectly[iContext].m_previousValue = m_restValue;
			}
		}
		
		public virtual void SetDeviceType(DeviceType deviceType)
		{
			m_deviceType = deviceType;
		}
		
		/// <summary>
		/// Reads the slot for contextIndex, which must be 0 or 1; callers map Detect to a real
		/// context first.
		/// </summary>
		public float GetValue(ActionType type, int contextIndex)
		{
			Data data = GetData(contextIndex);
			switch (type)
			{
				case ActionType.Pressed:
				{
					 // Edge on leaving rest. For example, with rest 0, previous 0 and value -0.4
					 // the result is -1 for one tick; on the next tick previous is -0.4 and the
					 // result is 0 again. Comparisons are exact, so any value not equal to rest
					 // counts as active.
					 return (data.m_value != m_restValue && data.m_previousValue == m_restValue ? Mathf.Sign(data.m_value - m_restValue) : 0.0f);
				}
				
				case ActionType.Held:
				{
					// Returns the offset from rest rather than the raw value. A DS4 trigger with
					// rest -1 reading -0.5 gives 0.5, and fully pressed at 1 gives 2.
					return (data.m_value != m_restValue ? data.m_value - m_restValue : 0.0f);
				}
				
				case ActionType.Released:
				{
					 // Edge on returning to rest, signed by the side the value came from: previous
					 // 0.8 with value 0 gives 1 for one tick.
					 return (data.m_value == m_restValue && data.m_previousValue != m_restValue ? Mathf.Sign(data.m_previousValue - m_restValue) : 0.0f);
				}
				
				default:
				{
					return 0.0f;
				}
			}
		}
		
		/// <summary>
		/// Polls one context. It is virtual so ControllerAction_Copy can skip polling and read its
		/// source instead.
		/// </summary>
		public virtual void Update(int contextIndex, float dt)
		{
			Data data = GetData(contextIndex);
			
			if (PlayerControls.DeviceValid(m_deviceType))
			{
				// Shifts before reading, so GetValue can compare this tick's value with the last
				// one in the same context.
				data.m_previousValue = data.m_value;
				
				// Without focus the value drops to rest while previous keeps the last reading, so
				// a key held when focus is lost reports Released once.
				if (Bootstrap.ApplicationHasFocus)
				{
					UpdateValue(ref data.m_value, contextIndex, dt);
				}
				else
				{
					data.m_value = m_restValue;
				}		
			}
			else
			{
				// An invalid device resets both values, so no Pressed or Released edge appears
				// when a pad disappears or reappears already at rest.
				data.m_value = m_restValue;
				data.m_previousValue = m_restValue;
			}
		}
		
		protected abstract void UpdateValue(ref float value, int contextIndex, float dt);
		
		public virtual Data GetData(int contextIndex)
		{
			return m_dataDontAccessDirectly[contextIndex];
		}
		
		public DeviceType deviceType
		{
			get { return m_deviceType; }
		}
		
		public float restValue
		{
			get { return m_restValue; }
		}
	}
	
	/// <summary>
	/// Constant 0 with rest 0, so it never produces a pressed, held or released value. Layouts use
	/// it for strings that must exist but have no input.
	/// </summary>
	private class ControllerAction_Null : ControllerAction
	{
		public ControllerAction_Null(DeviceType deviceType) : base(deviceType, 0.0f)
		{
			
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
		{
			value = 0.0f;
		}
	}
	
	/// <summary>
	/// Digital key or button: 1 while held, else 0. The KeyCode is shifted to the player's joystick
	/// slot; for the keyboard device the offset is 0.
	/// </summary>
	private class ControllerAction_KeyEnum : ControllerAction
    {
		private KeyCode m_key;

		public ControllerAction_KeyEnum(KeyCode key, DeviceType deviceType) : base(deviceType, 0.0f)
		{
			m_key = key;
		}	
		
        protected override void UpdateValue(ref float value, int contextIndex, float dt)
        {
			// KeyCode plus int is enum arithmetic; for example, on Joystick2 the code
			// Joystick1Button0 becomes Joystick2Button0.
			value = (Input.GetKey(m_key + InputOffsetForDevice(this.m_deviceType)) ? 1.0f : 0.0f);
        }
    }
	
	// based on ControllerAction_KeyEnum, but requires the key to be held down for a delay ( in sec ) before yielding results
	private class ControllerAction_KeyEnumDelay : ControllerAction
    {
		private KeyCode m_key;
		private float m_delay;
		/// <summary>
		/// One timer per instance, shared by both contexts, so dt from both the Update and
		/// FixedUpdate passes adds to it.
		/// </summary>
		private float m_timeHeld;
		
		public ControllerAction_KeyEnumDelay(KeyCode key, float delay, DeviceType deviceType) : base(deviceType, 0.0f)
		{
			m_key = key;
			m_delay = delay;
		}	
		
        protected override void UpdateValue(ref float value, int contextIndex, float dt)
        {
			float valueTmp = (Input.GetKey(m_key + InputOffsetForDevice(this.m_deviceType)) ? 1.0f : 0.0f);
			
			// Any tick with the key up resets the timer, so the delay is met only by holding
			// continuously.
			if (valueTmp > 0.0f)
				m_timeHeld += dt;
			else
				m_timeHeld = 0.0f;
			
			// With delay 0.25 and dt 0.125, the first held tick reaches 0.125 and reports 0, and
			// the second reaches 0.25 and reports 1. Releasing reports 0 at once.
			if (m_timeHeld >= m_delay)
				value = valueTmp;
			else
				value = 0.0f;
        }
    }
	
	/// <summary>
	/// Reads one component of Unity's per-frame mouse wheel delta; the layouts use index 1, the
	/// vertical wheel. It is nonzero only on frames where the wheel moved, so Held mirrors scroll
	/// steps.
	/// </summary>
	private class ControllerAction_MouseScroll : ControllerAction
    {
		private int m_axisIndex;
		
		public ControllerAction_MouseScroll(int axisIndex, DeviceType deviceType) : base(deviceType, 0.0f)
		{
			m_axisIndex = axisIndex;
		}	
		
        protected override void UpdateValue(ref float value, int contextIndex, float dt)
        {
			value = Input.mouseScrollDelta[m_axisIndex];
        }
    }
	
	/// <summary>
	/// Builds a virtual stick from four keys. Each instance computes the full two-axis vector,
	/// shapes and rate-limits it, then outputs the component at m_axisIndex. X and Y are separate
	/// instances, each with its own m_prev.
	/// </summary>
	private class ControllerAction_KeyEnumDualAxis : ControllerAction
    {
		private KeyCode m_keyPosAxis1;
		private KeyCode m_keyNegAxis1;
		private KeyCode m_keyPosAxis2;
		private KeyCode m_keyNegAxis2;
		private int m_axisIndex;
		private float m_timeToMax;
		private float m_timeToZero;
		private KeyCode m_keyMagModifier;
		private float m_magModifier;
		/// <summary>
		/// Last shaped vector, kept per instance and shared by both contexts; it is the starting
		/// point of the rate limit.
		/// </summary>
		private Vector2 m_prev;
		
		public ControllerAction_KeyEnumDualAxis(KeyCode keyNegAxis1, KeyCode keyPosAxis1, KeyCode keyNegAxis2, KeyCode keyPosAxis2, int axisIndex, float timeToMax, float timeToZero, DeviceType deviceType, KeyCode keyMagModifier = KeyCode.None, float magModifier = 0.5f) : base(deviceType, 0.0f)
		{
			m_keyNegAxis1 = keyNegAxis1;
			m_keyPosAxis1 = keyPosAxis1;
			m_keyNegAxis2 = keyNegAxis2;
			m_keyPosAxis2 = keyPosAxis2;
			m_axisIndex = axisIndex;
			m_timeToMax = timeToMax;
			m_timeToZero = timeToZero;
			m_keyMagModifier = keyMagModifier;
			m_magModifier = magModifier;
			m_prev = Vector2.zero;
		}	
		
        protected override void UpdateValue(ref float value, int contextIndex, float dt)
        {
			int inputOffset = InputOffsetForDevice(m_deviceType);
			int negAxis1 = (Input.GetKey(m_keyNegAxis1 + inputOffset) ? 1 : 0);
			int posAxis1 = (Input.GetKey(m_keyPosAxis1 + inputOffset) ? 1 : 0);
			int negAxis2 = (Input.GetKey(m_keyNegAxis2 + inputOffset) ? 1 : 0);
			int posAxis2 = (Input.GetKey(m_keyPosAxis2 + inputOffset) ? 1 : 0);

			// Opposite keys cancel: A and D held together give x of 0.
			Vector2 tmp = new Vector2(posAxis1 - negAxis1, posAxis2 - negAxis2);
			
			// Comparing with 0 means KeyCode.None disables the modifier. Holding the modifier
			// scales both axes, for example by SlowKeySpeedMultiplier, 0.65.
			if (m_keyMagModifier != 0 && Input.GetKey(m_keyMagModifier + inputOffset))
			{
				tmp *= m_magModifier;
			}
			
			float sqrX = tmp.x * tmp.x;
			float sqrY = tmp.y * tmp.y;
			float sqrMag = sqrX + sqrY;
			// Rescales the vector to keep its direction but take the length of its larger
			// component, so diagonals are no faster than straight moves. W plus D gives (1,1) with
			// mag 1.414, and both components become 1/1.414 = 0.707, length 1. With the 0.65
			// modifier, (0.65,0.65) becomes about (0.46,0.46), length 0.65.
			if (sqrMag > 0.0f)
			{
				float mag = Mathf.Sqrt(sqrMag);
				
				// Both branches compute the same result with the larger component first. The
				// smaller component uses |x*y|, so its sign comes from Mathf.Sign alone, and a
				// zero component stays 0 because the product is 0.
				if (sqrX >= sqrY)
				{
					tmp = new Vector2(Mathf.Sign(tmp.x) * (sqrX / mag), Mathf.Sign(tmp.y) * (Mathf.Abs(tmp.x * tmp.y) / mag));
				}
				else
				{
					tmp = new Vector2(Mathf.Sign(tmp.x) * (Mathf.Abs(tmp.x * tmp.y) / mag), Mathf.Sign(tmp.y) * (sqrY / mag));
				}
			}
			
			// Rate limit on growth: the length may rise by at most dt/m_timeToMax per tick. With
			// dt 0.02 and 0.25 the step is 0.08, so going from 0 to 1 takes about 13 ticks.
			float deltaMag = (tmp.magnitude - m_prev.magnitude);
			float time = (deltaMag > 0 ? m_timeToMax : m_timeToZero);
			float maxThreshold = dt / time;

			// Only a rise bigger than the step is limited. A shrinking or steady length, where
			// deltaMag is at or below zero, is taken as is, so releasing the keys drops the value
			// to 0 in one tick. The limit applies to the magnitude difference, so a change of
			// direction at equal length is not smoothed.
			tmp = (deltaMag > maxThreshold) ? Vector2.MoveTowards(m_prev, tmp, maxThreshold) : tmp;
			
			// Vector2 indexer: 0 is x and 1 is y.
			value = tmp[m_axisIndex];
			m_prev = tmp;
        }
    }
	
	/// <summary>
	/// Reads one Unity Input Manager axis for the player's joystick slot, with a linear deadzone
	/// and an optional sign flip. The axis name is cached and rebuilt only when the device type
	/// changes.
	/// </summary>
	private class ControllerAction_GetAxis : ControllerAction
	{
		private readonly string m_key;
        private bool m_negate;
		private float m_deadzone;
		
		private string m_axisName;
		private StringBuilder m_axisNameBuffer = new StringBuilder(64);
		
		public ControllerAction_GetAxis(string key, bool negate, float deadzone, DeviceType deviceType, float restValue) : base(deviceType, restValue)
		{
			m_key = key;
			m_negate = negate;
			m_deadzone = deadzone;
			
			MakeAxisName();
		}
		
		/// <summary>
		/// Names follow key_slot with a 1-based slot: key Axis3 on Joystick2 gives Axis3_2, and
		/// such axes must exist in the project's input settings. A non-joystick device or a null
		/// key leaves the name empty, and UpdateValue then reports the rest value.
		/// </summary>
		void MakeAxisName()
		{
			m_axisNameBuffer.Length = 0;
			int jIndex = JoystickIndexForDeviceType(m_deviceType);
			if (jIndex != -1 && m_key != null)
			{
				m_axisNameBuffer.AppendFormat("{0}_{1}", m_key, jIndex + 1);
				m_axisName = m_axisNameBuffer.ToString();
			}
			else
			{
				m_axisName = String.Empty;
			}
		}
		
		/// <summary>
		/// UpdateValues calls this on every poll, so the name is rebuilt only when the device has
		/// actually changed.
		/// </summary>
		public override void SetDeviceType (DeviceType deviceType)
		{
			bool changed = (this.m_deviceType != deviceType);
			
			base.SetDeviceType(deviceType);
			
			if (changed)
				MakeAxisName();
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
        {
			if (m_axisName.Length > 0)
			{
				float rawValue = Input.GetAxisRaw(m_axisName);
				// Subtracts the deadzone, then rescales so the live range still reaches 1. With
				// deadzone 0.02, raw 0.5 gives 0.48/0.98 = 0.49; with deadzone 0.5, raw 0.75 gives
				// 0.5. Raw values under the deadzone give 0. For a trigger resting at -1, raw -1
				// still maps to -1, matching its rest value.
				float deadzonedVal = Mathf.Sign(rawValue) * (Mathf.Max(0, Mathf.Abs(rawValue) - m_deadzone) / (1.0f - m_deadzone));
				value = (m_negate ? -deadzonedVal : deadzonedVal);
			}
			else
			{
				value = m_restValue;
			}
		}
	}
	
	/// <summary>
	/// Treats a pair of Input Manager axes as one stick with a radial deadzone and outputs the
	/// component chosen by m_axisIndex. The X and Y of a stick are separate instances reading the
	/// same two axes.
	/// </summary>
	private class ControllerAction_GetDualAxis : ControllerAction
	{
		private readonly string[] m_axes;
		private int m_axisIndex;
		private bool m_negate;
		private float m_deadzone;
		
		private StringBuilder m_axisNameBuffer = new StringBuilder(64);
		private string[] m_axisNames = new string[2];
		
		public ControllerAction_GetDualAxis(string x, string y, int axisIndex, bool negate, float deadzone, DeviceType deviceType, float restValue) : base(deviceType, restValue)
		{
			m_axes = new string[] { x, y };
			m_axisIndex = axisIndex;
			m_negate = negate;
			m_deadzone = deadzone;
			
			MakeAxisNames();
		}
		
		void MakeAxisNames()
		{
			int jIndex = JoystickIndexForDeviceType(m_deviceType);
			if (jIndex != -1 && m_axes != null)
			{
				// Builds both names with the same key_slot scheme as ControllerAction_GetAxis.
				// When the device is not a joystick, both names are emptied so UpdateValue reports
				// rest.
				for (int i = 0; i < 2; ++i)
				{
					m_axisNameBuffer.Length = 0;
					m_axisNameBuffer.AppendFormat("{0}_{1}", m_axes[i], jIndex + 1);
					m_axisNames[i] = m_axisNameBuffer.ToString();
				}
			}
			else
			{
				m_axisNames[0] = String.Empty;
				m_axisNames[1] = String.Empty;
			}
		}
		
		public override void SetDeviceType (DeviceType deviceType)
		{
			bool changed = (this.m_deviceType != deviceType);
			
			base.SetDeviceType(deviceType);
			
			if (changed)
				MakeAxisNames();
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
        {
			// Both names must be present; the keyboard device leaves them empty.
			if (m_axisNames[0].Length > 0 && m_axisNames[1].Length > 0)
			{
				Vector2 values = new Vector2(Input.GetAxisRaw(m_axisNames[0]), Input.GetAxisRaw(m_axisNames[1]));
				// Applies a radial deadzone to the vector length while keeping its direction. For
				// example, (0.3,0.4) has length 0.5; with deadzone 0.1 it becomes (0.6,0.8) scaled
				// by 0.4/0.9, about (0.27,0.36). Inside the deadzone the scale is 0, giving 0 on
				// both axes.
				Vector2 deadzonedVals = (values.normalized * (Mathf.Max(0, values.magnitude - m_deadzone) / (1.0f - m_deadzone)));
				float temp = (m_negate ? -deadzonedVals[m_axisIndex] : deadzonedVals[m_axisIndex]);
				value = temp;
			}
			else
			{
				value = m_restValue;
			}
		}
	}
	
	/// <summary>
	/// Treats the cursor position as a stick. It takes the offset from screen centre, scales each
	/// axis by half the screen size and clamps it to -1..1, then applies a radial deadzone as in
	/// ControllerAction_GetDualAxis.
	/// </summary>
	private class ControllerAction_MouseAxis : ControllerAction
	{
		private int m_axisIndex;
        private bool m_negate;
		private float m_deadzone;
		
		public ControllerAction_MouseAxis(int axisIndex, bool negate, float deadzone, DeviceType deviceType) : base(deviceType, 0.0f)
		{
			m_axisIndex = axisIndex;
			m_negate = negate;
			m_deadzone = deadzone;
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
        {
			Vector3 mousePos = Input.mousePosition;
			Vector2 mousePos2D = new Vector2(mousePos.x, mousePos.y);
			Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
			// On a 1920x1080 screen, a cursor at (1440,540) gives ((1440-960)/960, 0) = (0.5, 0).
			// Any point past an edge clamps to 1 or -1.
			Vector2 difference = new Vector2(Mathf.Clamp((mousePos2D.x - screenCenter.x) / screenCenter.x, -1.0f, 1.0f), Mathf.Clamp((mousePos2D.y - screenCenter.y) / screenCenter.y, -1.0f, 1.0f));
			// Layouts pass deadzone 0, so this step only normalizes and rescales by the full
			// length, leaving the clamped offset as it is.
			Vector2 deadzonedVals = (difference.normalized * (Mathf.Max(0, difference.magnitude - m_deadzone) / (1.0f - m_deadzone)));
			float temp = (m_negate ? -deadzonedVals[m_axisIndex] : deadzonedVals[m_axisIndex]);
			value = temp;
		}
	}
	
	/// <summary>
	/// Multiplies the Held values of its inputs: two pressed buttons give 1*1 = 1, and any released
	/// one gives 0. The inputs are read at this action's own poll, so they must come earlier in
	/// m_controllerActions to report this tick.
	/// </summary>
	private class ControllerAction_And : ControllerAction
	{
		private ControllerAction[] m_actions;

		public ControllerAction_And(ControllerAction[] actions, DeviceType deviceType) : base(deviceType, 0.0f)
		{
			m_actions = actions;
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
		{
			// Starting at 1 means an empty list reads as held.
			value = 1.0f;
			for (int iAction = 0; iAction < m_actions.Length; ++iAction)
			{
				value *= m_actions[iAction].GetValue(ActionType.Held, contextIndex);	
			}
		}
	}
	
	/// <summary>
	/// Takes the largest Held value of its inputs, floored at 0, so negative axis values never pass
	/// through: Held values of -0.6 and 0 give 0. As with ControllerAction_And, the inputs must be
	/// polled before it.
	/// </summary>
	private class ControllerAction_Or : ControllerAction
	{
		private ControllerAction[] m_actions;

		public ControllerAction_Or(ControllerAction[] actions, DeviceType deviceType) : base(deviceType, 0.0f)
		{
			m_actions = actions;
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
		{
			value = 0.0f;
			for (int iAction = 0; iAction < m_actions.Length; ++iAction)
			{
				value = Mathf.Max(value, m_actions[iAction].GetValue(ActionType.Held, contextIndex));	
			}
		}
	}
	
	/// <summary>
	/// Alias for another action. It never polls and reads the source's Data for both contexts, so
	/// several strings can share one stick or button. It takes the source's rest value at
	/// construction.
	/// </summary>
	private class ControllerAction_Copy : ControllerAction
	{
		private ControllerAction m_copy;
		
		public ControllerAction_Copy(ControllerAction toCopy) : base(toCopy.deviceType, toCopy.restValue)
		{	
			m_copy = toCopy;
		}
		
		/// <summary>
		/// Left empty so the source's data is not shifted twice per pass.
		/// </summary>
		public override void Update(int contextIndex, float dt)
		{
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
		{
		}
		
		/// <summary>
		/// Redirecting GetData is enough for the base GetValue to report the source's edges.
		/// </summary>
		public override Data GetData (int contextIndex)
		{
			return m_copy.GetData(contextIndex);
		}
	}
	
	/// <summary>
	/// Gives 1 when two Held axes form a vector at least as long as the threshold, else 0. Layouts
	/// use it for Aiming from the right stick with threshold 0.5.
	/// </summary>
	private class ControllerAction_ThresholdDualAxis : ControllerAction
	{
		private ControllerAction m_axis1;
		private ControllerAction m_axis2;
		private float m_thresholdSq;

		public ControllerAction_ThresholdDualAxis(ControllerAction axis1, ControllerAction axis2, float threshold, DeviceType deviceType) : base(deviceType, 0.0f)
		{
			m_axis1 = axis1;
			m_axis2 = axis2;
			// Stored squared so the test avoids a square root. A threshold of 0.5 gives 0.25, so
			// (0.6,0) reads 1 while (0.3,0.3), with squared length 0.18, reads 0.
			m_thresholdSq = threshold * threshold;
		}
		
		protected override void UpdateValue(ref float value, int contextIndex, float dt)
		{
			Vector2 mag = new Vector2(m_axis1.GetValue(ActionType.Held, contextIndex), m_axis2.GetValue(ActionType.Held, contextIndex));
			value = (mag.sqrMagnitude >= m_thresholdSq ? 1.0f : 0.0f);
			
		}
	}
	
	/// <summary>
	/// Maps a controller action string to its index in m_controllerActions. Comparison is ordinal
	/// and case-sensitive, so cross would not find Cross.
	/// </summary>
	private Dictionary<string, int> m_controllerActionIndex = new Dictionary<string, int>(StringComparer.Ordinal);
	/// <summary>
	/// Every action of the current layout in registration order, which is also the order
	/// UpdateValues polls them in.
	/// </summary>
	private List<ControllerAction> m_controllerActions = new List<ControllerAction>();
	
	/// <summary>
	/// Starts as Unset, so DeviceValid is false and every value is 0 until a device is assigned.
	/// </summary>
	private DeviceType m_deviceType = DeviceType.Unset;
	/// <summary>
	/// Starts as Custom, which is also what an Unset device maps to, so Awake's CheckActionMap
	/// builds nothing until a device is set.
	/// </summary>
	private ActionMapType m_actionMapType = ActionMapType.Custom;
	
	/// <summary>
	/// Reads every member's attribute once through ActionMapEntryCache; the strings are discarded.
	/// </summary>
	public static void PrePopulateActionMapEntryCache()
	{
		// this is really just a quick helper function for debug purposes
		int count = System.Enum.GetValues(typeof(ActionMapEntry)).Length;
		for (int i = 0; i < count; ++i)
		{
			var v = ActionMapEntryCache.Get(i);
			System.String actionName = EnumHelpers.GetAttribute<ActionMapEntryAttribute>(ref v).ActionName;
			System.String buttonName = EnumHelpers.GetAttribute<ActionMapEntryAttribute>(ref v).ButtonName;
		}
	}

	/// <summary>
	/// Registers the instance, loads the shared cursor textures once, then builds the
	/// entry-to-string dictionary for each ActionMap. Each map starts as a copy of the common
	/// entries.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		// add to static list:
		Helpers.AddToArray(ref m_all, this);

		// Sets the default joystick layout index to 2, which GetActionMapType turns into
		// Default_PC_DS4, until the profile changes it.
		padMapping = 2;

		// load
		if( m_CrosshairTexture == null )
		{
			// Guarded by the crosshair field, so the textures load for the first instance only and
			// later instances reuse them.
			m_CursorUITexture = Resources.Load<Texture2D>( "PCCursors/MenuCursor" );
			m_CrosshairTexture = Resources.Load<Texture2D>("PCCursors/Crosshair");
			m_CursorFadedTexture = Resources.Load<Texture2D>("PCCursors/CrosshairFaded");
		}

		// Values in declaration order; the range loops below index this array.
		ActionMapEntry[] values = (ActionMapEntry[])Enum.GetValues(typeof(ActionMapEntry));

		var commonActions = new Dictionary<ActionMapEntry, string>(PlayerControls.ActionMapEntryEqualityComparer.Default);
		// Entries 0 to 5, which reach every map through the copy constructors below.
		for (int i = 0; i < CommonActionMapEntriesCount; ++i)
		{
			var v = ActionMapEntryCache.Get((int)values[i]);
			string gamepadButtonName = EnumHelpers.GetAttribute<ActionMapEntryAttribute>(ref v).ButtonName;
			commonActions.Add(values[i], gamepadButtonName);
		}

		// Each map copies commonActions first. Dictionary.Add throws on a key that is already
		// present, so the slices must not overlap the first 6 entries.
		var guiActions = new Dictionary<ActionMapEntry, string>(commonActions, PlayerControls.ActionMapEntryEqualityComparer.Default);
		for (int i = GUIActionMapEntriesOffset; i < GameActionMapEntriesOffset; ++i)
		{
			var v = ActionMapEntryCache.Get((int)values[i]);
			string gamepadButtonName = EnumHelpers.GetAttribute<ActionMapEntryAttribute>(ref v).ButtonName;
			guiActions.Add(values[i], gamepadButtonName);
		}

		var gameActions = new Dictionary<ActionMapEntry, string>(commonActions, PlayerControls.ActionMapEntryEqualityComparer.Default);
		for (int i = GameActionMapEntriesOffset; i < PlanningActionMapEntriesOffset; ++i)
		{
			var v = ActionMapEntryCache.Get((int)values[i]);
			string gamepadButtonName = EnumHelpers.GetAttribute<ActionMapEntryAttribute>(ref v).ButtonName;
			gameActions.Add(values[i], gamepadButtonName);
		}

		var planningActions = new Dictionary<ActionMapEntry, string>(commonActions, PlayerControls.ActionMapEntryEqualityComparer.Default);
		for (int i = PlanningActionMapEntriesOffset; i < ControllableActionMapEntriesOffset; ++i)
		{
			var v = ActionMapEntryCache.Get((int)values[i]);
			string gamepadButtonName = EnumHelpers.GetAttribute<ActionMapEntryAttribute>(ref v).ButtonName;
			planningActions.Add(values[i], gamepadButtonName);
		}

		var controllableActions = new Dictionary<ActionMapEntry, string>(commonActions, PlayerControls.ActionMapEntryEqualityComparer.Default);
		for (int i = ControllableActionMapEntriesOffset; i < (ControllableActionMapEntriesOffset + ControllableActionMapEntriesCount); ++i)
		{
			var v = ActionMapEntryCache.Get((int)values[i]);
			string gamepadButtonName = EnumHelpers.GetAttribute<ActionMapEntryAttribute>(ref v).ButtonName;
			controllableActions.Add(values[i], gamepadButtonName);
		}

		this.m_actionMaps.Add(PlayerControls.ActionMap.UI, new PlayerControls.ActionMapData(guiActions));
		this.m_actionMaps.Add(PlayerControls.ActionMap.Game, new PlayerControls.ActionMapData(gameActions));
		this.m_actionMaps.Add(PlayerControls.ActionMap.Planning, new PlayerControls.ActionMapData(planningActions));
		this.m_actionMaps.Add(PlayerControls.ActionMap.Controllable, new PlayerControls.ActionMapData(controllableActions));
		// Null gets an empty dictionary, so pushing it contributes nothing and returns 0 for any
		// entry.
		this.m_actionMaps.Add(PlayerControls.ActionMap.Null, new PlayerControls.ActionMapData(
			new Dictionary<ActionMapEntry, string>(PlayerControls.ActionMapEntryEqualityComparer.Default)));

		// Normally changes nothing here because the device is still Unset; the first real layout
		// is built on a later call.
		CheckActionMap();
	}

	/// <summary>
	/// Speed scale applied while the walk modifier key is held; the keyboard layouts pass it to
	/// ControllerAction_KeyEnumDualAxis.
	/// </summary>
	public const float SlowKeySpeedMultiplier = 0.65f;

	/// <summary>
	/// Static, so it applies to the single system cursor no matter which instance calls it.
	/// UICursor uses the menu texture with its hotspot at (0,0), both game cursors centre the
	/// hotspot, and None hides the cursor and passes a null texture.
	/// </summary>
	public static void SetCursor(CursorType cursorType)
	{
		bool showCursor = false;
		Texture2D tex = null;
		Vector2 hotspot = Vector2.zero;
		CursorMode cursorMode = CursorMode.Auto;

		switch( cursorType )
		{
		case CursorType.UICursor:
			showCursor = true;
			tex = m_CursorUITexture;
			cursorMode = CursorMode.ForceSoftware;
			break;

		case CursorType.GameCursor:
			showCursor = true;
			tex = m_CrosshairTexture;
			// Centre of the texture in pixels; a 32x32 crosshair gets (16,16). This is integer
			// division, so odd sizes round down.
			hotspot = new Vector2(tex.width / 2, tex.height / 2);
			cursorMode = CursorMode.ForceSoftware;
			break;
			
		case CursorType.GameCursorFaded:
			showCursor = true;
			tex = m_CursorFadedTexture;
			hotspot = new Vector2(tex.width / 2, tex.height / 2);
			cursorMode = CursorMode.ForceSoftware;
			break;

		case CursorType.None:
			default:
			break;
		}
		// Visibility and image are set on every call, including for None.
		Cursor.visible = showCursor;
		Cursor.SetCursor( tex, hotspot, cursorMode );
	}
	
	protected override void OnDestroy()
	{
		// Hides the cursor only if this player was on a keyboard layout, so destroying a pad
		// player leaves the cursor alone.
		if(ActionMapTypeIsKeyboard())
			SetCursor(CursorType.None);
		
		// remove from static list:
		Helpers.RemoveFromArrayQuick(ref m_all, this);
		base.OnDestroy();
	}

	/// <summary>
	/// Layout for the PS4 action map type. Each layout clears the list and registers its own action
	/// for every string the ActionMapEntry attributes refer to, then the shared debug strings.
	/// Composite actions are registered after their inputs.
	/// </summary>
	private void SetDefaultActionMap_PS4_DS4()
	{
        this.ClearActionMaps();

		// left stick x axis
		ControllerAction controllerAction1 = this.ActionMapAdd("LeftStickXStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 0, false, 0.1f, m_deviceType, 0.0f));
		// The Locomotion and GUI variants alias the strafing stick through ControllerAction_Copy,
		// so all three names read the same values and edges.
		this.ActionMapAdd("LeftStickXLocomotion", new ControllerAction_Copy(controllerAction1));
		this.ActionMapAdd("LeftStickXGUI", new ControllerAction_Copy(controllerAction1));
		
		// left stick y axis
		ControllerAction controllerAction2 = this.ActionMapAdd("LeftStickYStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("LeftStickYLocomotion", new ControllerAction_Copy(controllerAction2));
		this.ActionMapAdd("LeftStickYGUI", new ControllerAction_Copy(controllerAction2));
		
		// right stick x axis
		ControllerAction controllerAction3 = this.ActionMapAdd("RightStickXStrafing", new ControllerAction_GetDualAxis("Axis4", "Axis5", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickXLocomotion", new ControllerAction_Copy(controllerAction3));
		this.ActionMapAdd("RightStickXGUI", new ControllerAction_Copy(controllerAction3));
		
		// right stick y axis
		ControllerAction controllerAction4 = this.ActionMapAdd("RightStickYStrafing", new ControllerAction_GetDualAxis("Axis4", "Axis5", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickYLocomotion", new ControllerAction_Copy(controllerAction4));
		this.ActionMapAdd("RightStickYGUI", new ControllerAction_Copy(controllerAction4));
		
		// left and right triggers
		this.ActionMapAdd("L2", new ControllerAction_GetAxis("Axis8", false, 0.02f, m_deviceType, 0.0f));
		// Trigger axes use a small deadzone of 0.02 and rest at 0; R2 is sign-flipped.
		this.ActionMapAdd("R2", new ControllerAction_GetAxis("Axis3", true, 0.02f, m_deviceType, 0.0f));
		
		// d-pad
		this.ActionMapAdd("DPadX", new ControllerAction_GetDualAxis("Axis6", "Axis7", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("DPadY", new ControllerAction_GetDualAxis("Axis6", "Axis7", 1, false, 0.1f, m_deviceType, 0.0f));
		
		// square button
		this.ActionMapAdd("Square", new ControllerAction_KeyEnum(KeyCode.Joystick1Button2, m_deviceType));

		// x button
		ControllerAction x = this.ActionMapAdd("Cross", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PS4_DS4][(int)Buttons.Accept], m_deviceType));
		// Cross and Circle come from kKeyCodeForButton, so ButtonPressed and the layout agree on
		// accept and cancel.
		this.ActionMapAdd("CrossGUI", new ControllerAction_Copy(x));

		// y button
		this.ActionMapAdd("Triangle", new ControllerAction_KeyEnum(KeyCode.Joystick1Button3, m_deviceType));
		
		// o button
		ControllerAction o = this.ActionMapAdd("Circle", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PS4_DS4][(int)Buttons.Cancel], m_deviceType));
		this.ActionMapAdd("CircleGUI", new ControllerAction_Copy(o));
		this.ActionMapAdd("CircleLeaveSafehouse", new ControllerAction_Copy(o));
		
		// left shoulder button
		this.ActionMapAdd("L1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button4, m_deviceType));
		
		// right shoulder button
		this.ActionMapAdd("R1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button5, m_deviceType));
		
		// right stick button
		this.ActionMapAdd("R3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button9, m_deviceType));
		
		// left stick button
		this.ActionMapAdd("L3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button8, m_deviceType));
		
		// start button
		this.ActionMapAdd("Options", new ControllerAction_KeyEnum(KeyCode.Joystick1Button7, m_deviceType));
		
		// touch pad click button
		this.ActionMapAdd("TouchPadClick", new ControllerAction_KeyEnum(KeyCode.Joystick1Button6, m_deviceType));
		
		// escape button
		ControllerAction escapeFallbackNull = new ControllerAction_Null(m_deviceType);
		// This layout has no escape key, but the string still resolves, to a constant 0.
		this.ActionMapAdd("Escape", escapeFallbackNull);
		
		// null (always 0)
		ControllerAction null0 = new ControllerAction_Null(m_deviceType);
		this.ActionMapAdd("Null", null0);
		
		// aiming
		this.ActionMapAdd("Aiming", new ControllerAction_ThresholdDualAxis(controllerAction3, controllerAction4, 0.5f, m_deviceType));
		
		// Adds the debug combination strings that every layout must also define.
		this.SetDefaultActionMap_Constant();
	}
	
	/// <summary>
	/// Same structure as the PS4 layout, with its own trigger axes and a real Escape key.
	/// </summary>
	private void SetDefaultActionMap_PC_XBox()
	{
        this.ClearActionMaps();

		// left stick x axis
		ControllerAction controllerAction1 = this.ActionMapAdd("LeftStickXStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("LeftStickXLocomotion", new ControllerAction_Copy(controllerAction1));
		this.ActionMapAdd("LeftStickXGUI", new ControllerAction_Copy(controllerAction1));
		
		// left stick y axis
		ControllerAction controllerAction2 = this.ActionMapAdd("LeftStickYStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("LeftStickYLocomotion", new ControllerAction_Copy(controllerAction2));
		this.ActionMapAdd("LeftStickYGUI", new ControllerAction_Copy(controllerAction2));
		
		// right stick x axis
		ControllerAction controllerAction3 = this.ActionMapAdd("RightStickXStrafing", new ControllerAction_GetDualAxis("Axis4", "Axis5", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickXLocomotion", new ControllerAction_Copy(controllerAction3));
		this.ActionMapAdd("RightStickXGUI", new ControllerAction_Copy(controllerAction3));
		
		// right stick y axis
		ControllerAction controllerAction4 = this.ActionMapAdd("RightStickYStrafing", new ControllerAction_GetDualAxis("Axis4", "Axis5", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickYLocomotion", new ControllerAction_Copy(controllerAction4));
		this.ActionMapAdd("RightStickYGUI", new ControllerAction_Copy(controllerAction4));
		
		// Triggers here use deadzone 0.5: raw values up to 0.5 read 0, and 0.75 reads 0.5.
		this.ActionMapAdd("L2", new ControllerAction_GetAxis("Axis9", false, 0.5f, m_deviceType, 0.0f));
		this.ActionMapAdd("R2", new ControllerAction_GetAxis("Axis10", false, 0.5f, m_deviceType, 0.0f));
		
		// d-pad
		this.ActionMapAdd("DPadX", new ControllerAction_GetDualAxis("Axis6", "Axis7", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("DPadY", new ControllerAction_GetDualAxis("Axis6", "Axis7", 1, false, 0.1f, m_deviceType, 0.0f));
		
		// square button
		this.ActionMapAdd("Square", new ControllerAction_KeyEnum(KeyCode.Joystick1Button2, m_deviceType));
		
		// x button
		ControllerAction x = this.ActionMapAdd("Cross", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_XBox][(int)Buttons.Accept], m_deviceType));
		this.ActionMapAdd("CrossGUI", new ControllerAction_Copy(x));
		
		// y button
		this.ActionMapAdd("Triangle", new ControllerAction_KeyEnum(KeyCode.Joystick1Button3, m_deviceType));
		
		// o button
		ControllerAction o = this.ActionMapAdd("Circle", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_XBox][(int)Buttons.Cancel], m_deviceType));
		this.ActionMapAdd("CircleGUI", new ControllerAction_Copy(o));
		this.ActionMapAdd("CircleLeaveSafehouse", new ControllerAction_Copy(o));
		
		// left shoulder button
		this.ActionMapAdd("L1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button4, m_deviceType));
		
		// right shoulder button
		this.ActionMapAdd("R1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button5, m_deviceType));
		
		// right stick button
		this.ActionMapAdd("R3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button9, m_deviceType));
		
		// left stick button
		this.ActionMapAdd("L3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button8, m_deviceType));
		
		// start button
		this.ActionMapAdd("Options", new ControllerAction_KeyEnum(KeyCode.Joystick1Button7, m_deviceType));
		
		// touch pad click button
		this.ActionMapAdd("TouchPadClick", new ControllerAction_KeyEnum(KeyCode.Joystick1Button6, m_deviceType));
		
		// escape button
		ControllerAction escape = new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType);
		this.ActionMapAdd("Escape", escape);
		
		// null (always 0)
		ControllerAction null0 = new ControllerAction_Null(m_deviceType);
		this.ActionMapAdd("Null", null0);
		
		// aiming
		this.ActionMapAdd("Aiming", new ControllerAction_ThresholdDualAxis(controllerAction3, controllerAction4, 0.5f, m_deviceType));
		
		this.SetDefaultActionMap_Constant();
	}
	
	/// <summary>
	/// Differs from the PC XBox layout in its trigger deadzone and d-pad axes.
	/// </summary>
	private void SetDefaultActionMap_PC_XBoxOne()
	{
        this.ClearActionMaps();

		// left stick x axis
		ControllerAction controllerAction1 = this.ActionMapAdd("LeftStickXStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("LeftStickXLocomotion", new ControllerAction_Copy(controllerAction1));
		this.ActionMapAdd("LeftStickXGUI", new ControllerAction_Copy(controllerAction1));
		
		// left stick y axis
		ControllerAction controllerAction2 = this.ActionMapAdd("LeftStickYStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("LeftStickYLocomotion", new ControllerAction_Copy(controllerAction2));
		this.ActionMapAdd("LeftStickYGUI", new ControllerAction_Copy(controllerAction2));
		
		// right stick x axis
		ControllerAction controllerAction3 = this.ActionMapAdd("RightStickXStrafing", new ControllerAction_GetDualAxis("Axis4", "Axis5", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickXLocomotion", new ControllerAction_Copy(controllerAction3));
		this.ActionMapAdd("RightStickXGUI", new ControllerAction_Copy(controllerAction3));
		
		// right stick y axis
		ControllerAction controllerAction4 = this.ActionMapAdd("RightStickYStrafing", new ControllerAction_GetDualAxis("Axis4", "Axis5", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickYLocomotion", new ControllerAction_Copy(controllerAction4));
		this.ActionMapAdd("RightStickYGUI", new ControllerAction_Copy(controllerAction4));
		
		// Deadzone 0.9 leaves only the last tenth of travel live: raw 0.95 reads 0.05/0.1 = 0.5.
		this.ActionMapAdd("L2", new ControllerAction_GetAxis("Axis9", false, 0.9f, m_deviceType, 0.0f));
		this.ActionMapAdd("R2", new ControllerAction_GetAxis("Axis10", false, 0.9f, m_deviceType, 0.0f));
		
		// d-pad
		this.ActionMapAdd("DPadX", new ControllerAction_GetDualAxis("Axis7", "Axis8", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("DPadY", new ControllerAction_GetDualAxis("Axis7", "Axis8", 1, false, 0.1f, m_deviceType, 0.0f));

		// square button
		this.ActionMapAdd("Square", new ControllerAction_KeyEnum(KeyCode.Joystick1Button2, m_deviceType));
		
		// x button
		ControllerAction x = this.ActionMapAdd("Cross", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_XBoxOne][(int)Buttons.Accept], m_deviceType));
		this.ActionMapAdd("CrossGUI", new ControllerAction_Copy(x));
		
		// y button
		this.ActionMapAdd("Triangle", new ControllerAction_KeyEnum(KeyCode.Joystick1Button3, m_deviceType));
		
		// o button
		ControllerAction o = this.ActionMapAdd("Circle", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_XBoxOne][(int)Buttons.Cancel], m_deviceType));
		this.ActionMapAdd("CircleGUI", new ControllerAction_Copy(o));
		this.ActionMapAdd("CircleLeaveSafehouse", new ControllerAction_Copy(o));
		
		// left shoulder button
		this.ActionMapAdd("L1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button4, m_deviceType));
		
		// right shoulder button
		this.ActionMapAdd("R1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button5, m_deviceType));
		
		// right stick button
		this.ActionMapAdd("R3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button9, m_deviceType));
		
		// left stick button
		this.ActionMapAdd("L3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button8, m_deviceType));
		
		// start button
		this.ActionMapAdd("Options", new ControllerAction_KeyEnum(KeyCode.Joystick1Button7, m_deviceType));
		
		// touch pad click button
		this.ActionMapAdd("TouchPadClick", new ControllerAction_KeyEnum(KeyCode.Joystick1Button6, m_deviceType));
		
		// escape button
		ControllerAction escape = new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType);
		this.ActionMapAdd("Escape", escape);
		
		// null (always 0)
		ControllerAction null0 = new ControllerAction_Null(m_deviceType);
		this.ActionMapAdd("Null", null0);
		
		// aiming
		this.ActionMapAdd("Aiming", new ControllerAction_ThresholdDualAxis(controllerAction3, controllerAction4, 0.5f, m_deviceType));
		
		this.SetDefaultActionMap_Constant();
	}
	
	/// <summary>
	/// PC DS4 layout: the right stick is on Axis3 and Axis6, and the face and stick buttons use
	/// different joystick button numbers from the other pad layouts.
	/// </summary>
	private void SetDefaultActionMap_PC_DS4()
	{
        this.ClearActionMaps();

		// left stick x axis
		ControllerAction controllerAction1 = this.ActionMapAdd("LeftStickXStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("LeftStickXLocomotion", new ControllerAction_Copy(controllerAction1));
		this.ActionMapAdd("LeftStickXGUI", new ControllerAction_Copy(controllerAction1));
		
		// left stick y axis
		ControllerAction controllerAction2 = this.ActionMapAdd("LeftStickYStrafing", new ControllerAction_GetDualAxis("Axis1", "Axis2", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("LeftStickYLocomotion", new ControllerAction_Copy(controllerAction2));
		this.ActionMapAdd("LeftStickYGUI", new ControllerAction_Copy(controllerAction2));
		
		// right stick x axis
		ControllerAction controllerAction3 = this.ActionMapAdd("RightStickXStrafing", new ControllerAction_GetDualAxis("Axis3", "Axis6", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickXLocomotion", new ControllerAction_Copy(controllerAction3));
		this.ActionMapAdd("RightStickXGUI", new ControllerAction_Copy(controllerAction3));
		
		// right stick y axis
		ControllerAction controllerAction4 = this.ActionMapAdd("RightStickYStrafing", new ControllerAction_GetDualAxis("Axis3", "Axis6", 1, true, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("RightStickYLocomotion", new ControllerAction_Copy(controllerAction4));
		this.ActionMapAdd("RightStickYGUI", new ControllerAction_Copy(controllerAction4));
		
		// left and right triggers
		this.ActionMapAdd("L2", new ControllerAction_GetAxis("Axis4", false, 0.02f, m_deviceType, -1.0f));
		// These triggers rest at -1, so GetValue measures from -1 and Held spans 0 to 2 over full
		// travel.
		this.ActionMapAdd("R2", new ControllerAction_GetAxis("Axis5", false, 0.02f, m_deviceType, -1.0f));
		
		// d-pad
		this.ActionMapAdd("DPadX", new ControllerAction_GetDualAxis("Axis7", "Axis8", 0, false, 0.1f, m_deviceType, 0.0f));
		this.ActionMapAdd("DPadY", new ControllerAction_GetDualAxis("Axis7", "Axis8", 1, false, 0.1f, m_deviceType, 0.0f));
		
		// square button
		this.ActionMapAdd("Square", new ControllerAction_KeyEnum(KeyCode.Joystick1Button0, m_deviceType));
		
		// x button
		ControllerAction x = this.ActionMapAdd("Cross", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_DS4][(int)Buttons.Accept], m_deviceType));
		this.ActionMapAdd("CrossGUI", new ControllerAction_Copy(x));
		
		// y button
		this.ActionMapAdd("Triangle", new ControllerAction_KeyEnum(KeyCode.Joystick1Button3, m_deviceType));
		
		// o button
		ControllerAction o = this.ActionMapAdd("Circle", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_DS4][(int)Buttons.Cancel], m_deviceType));
		this.ActionMapAdd("CircleGUI", new ControllerAction_Copy(o));
		this.ActionMapAdd("CircleLeaveSafehouse", new ControllerAction_Copy(o));
		
		// left shoulder button
		this.ActionMapAdd("L1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button4, m_deviceType));
		
		// right shoulder button
		this.ActionMapAdd("R1", new ControllerAction_KeyEnum(KeyCode.Joystick1Button5, m_deviceType));
		
		// right stick button
		this.ActionMapAdd("R3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button11, m_deviceType));
		
		// left stick button
		this.ActionMapAdd("L3", new ControllerAction_KeyEnum(KeyCode.Joystick1Button10, m_deviceType));
		
		// start button
		this.ActionMapAdd("Options", new ControllerAction_KeyEnum(KeyCode.Joystick1Button9, m_deviceType));
		
		// touch pad click button
		this.ActionMapAdd("TouchPadClick", new ControllerAction_KeyEnum(KeyCode.Joystick1Button13, m_deviceType));
		
		// escape button
		ControllerAction escape = new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType);
		this.ActionMapAdd("Escape", escape);
		
		// null (always 0)
		ControllerAction null0 = new ControllerAction_Null(m_deviceType);
		this.ActionMapAdd("Null", null0);
		
		// aiming
		this.ActionMapAdd("Aiming", new ControllerAction_ThresholdDualAxis(controllerAction3, controllerAction4, 0.5f, m_deviceType));
		
		this.SetDefaultActionMap_Constant();
	}
	
	/// <summary>
	/// First keyboard layout. WASD acts as a ramped virtual left stick and the cursor offset as the
	/// right stick, with keys and mouse buttons for the rest. Aiming comes from the right mouse
	/// button or a held Space.
	/// </summary>
	private void SetDefaultActionMap_PC_KeyboardMouse1()
	{
        this.ClearActionMaps();
			
		// left stick x axis
		ControllerAction controllerAction1 = this.ActionMapAdd("LeftStickXStrafing", new ControllerAction_KeyEnumDualAxis(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W, 0, 0.25f, 0.25f, m_deviceType, KeyCode.LeftShift, SlowKeySpeedMultiplier));
		this.ActionMapAdd("LeftStickXLocomotion", new ControllerAction_Copy(controllerAction1));
		this.ActionMapAdd("LeftStickXGUI", new ControllerAction_Copy(controllerAction1));
		
		// left stick y axis
		ControllerAction controllerAction2 = this.ActionMapAdd("LeftStickYStrafing", new ControllerAction_KeyEnumDualAxis(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W, 1, 0.25f, 0.25f, m_deviceType, KeyCode.LeftShift, SlowKeySpeedMultiplier));
		this.ActionMapAdd("LeftStickYLocomotion", new ControllerAction_Copy(controllerAction2));
		this.ActionMapAdd("LeftStickYGUI", new ControllerAction_Copy(controllerAction2));
		
		// right stick x axis
		ControllerAction controllerAction3 = this.ActionMapAdd("RightStickXStrafing", new ControllerAction_MouseAxis(0, false, 0.0f, m_deviceType));
		// Only the strafing and GUI right-stick names get the mouse axis.
		this.ActionMapAdd("RightStickXGUI", new ControllerAction_Copy(controllerAction3));
		
		// right stick y axis
		ControllerAction controllerAction4 = this.ActionMapAdd("RightStickYStrafing", new ControllerAction_MouseAxis(1, false, 0.0f, m_deviceType));
		this.ActionMapAdd("RightStickYGUI", new ControllerAction_Copy(controllerAction4));
		
		// no equivalent right stick axis for locomotion aiming, straffe aiming only
		this.ActionMapAdd("RightStickXLocomotion", new ControllerAction_Null(m_deviceType));
		this.ActionMapAdd("RightStickYLocomotion", new ControllerAction_Null(m_deviceType));
		
		// left and right triggers
		this.ActionMapAdd("L2", new ControllerAction_KeyEnum(KeyCode.LeftControl, m_deviceType));
		// Keys give 0 or 1, so Sneak and FireWeapon read full strength at once.
		this.ActionMapAdd("R2", new ControllerAction_KeyEnum(KeyCode.Mouse0, m_deviceType));
		
		// d-pad
		this.ActionMapAdd("DPadX", new ControllerAction_KeyEnum(KeyCode.Alpha1, m_deviceType));
		// DPadX is a single key, so it reads only 0 or 1 and is never negative; DPadY follows the
		// vertical scroll wheel.
		this.ActionMapAdd("DPadY", new ControllerAction_MouseScroll(1, m_deviceType));

		// square button
		this.ActionMapAdd("Square", new ControllerAction_KeyEnum(KeyCode.Q, m_deviceType));
		
		// x button
		this.ActionMapAdd("Cross", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_KeyboardMouse1][(int)Buttons.Accept], m_deviceType));
		
		// y button
		this.ActionMapAdd("Triangle", new ControllerAction_KeyEnum(KeyCode.F, m_deviceType));
		
		// o button
		this.ActionMapAdd("Circle", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_KeyboardMouse1][(int)Buttons.Cancel], m_deviceType));
		
		// alternative use for x and o buttons
		this.ActionMapAdd("CrossGUI", new ControllerAction_KeyEnum(KeyCode.Mouse0, m_deviceType));
		// These are separate instances rather than copies. The GUI accept and back names use the
		// left mouse button and Escape, while Cross and Circle use the table keys, E and the
		// middle mouse button.
		this.ActionMapAdd("CircleGUI", new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType));
		this.ActionMapAdd("CircleLeaveSafehouse", new ControllerAction_KeyEnum(KeyCode.Q, m_deviceType));
		
		// left shoulder button
		this.ActionMapAdd("L1", new ControllerAction_KeyEnum(KeyCode.R, m_deviceType));
		
		// right shoulder button
		this.ActionMapAdd("R1", new ControllerAction_KeyEnum(KeyCode.Space, m_deviceType));
		
		// right stick button
		this.ActionMapAdd("R3", new ControllerAction_KeyEnum(KeyCode.V, m_deviceType));
		
		// left stick button
		this.ActionMapAdd("L3", new ControllerAction_KeyEnum(KeyCode.Z, m_deviceType));
		
		// start button
		this.ActionMapAdd("Options", new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType));
		
		// touch pad click button
		this.ActionMapAdd("TouchPadClick", new ControllerAction_KeyEnum(KeyCode.Tab, m_deviceType));
		
		// escape button
		ControllerAction escape = new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType);
		this.ActionMapAdd("Escape", escape);
		
		// null (always 0)
		ControllerAction null0 = new ControllerAction_Null(m_deviceType);
		this.ActionMapAdd("Null", null0);
		
		// aiming inputs
		ControllerAction mouse1 = this.ActionMapAdd("mouse1", new ControllerAction_KeyEnum(KeyCode.Mouse1, m_deviceType));
		// Space must stay down for 0.25 s before it counts toward aiming, while R1 reads the same
		// key at once.
		ControllerAction mouse2 = this.ActionMapAdd("mouse2Held", new ControllerAction_KeyEnumDelay(KeyCode.Space, 0.25f, m_deviceType));

		// aiming
		this.ActionMapAdd("Aiming", new ControllerAction_Or(new ControllerAction[]{mouse1, mouse2}, m_deviceType));
		
		this.SetDefaultActionMap_Constant();
	}
	
	/// <summary>
	/// Second keyboard layout. It matches the first except that E and F swap between Triangle and
	/// Cross, the latter taken from the table.
	/// </summary>
	private void SetDefaultActionMap_PC_KeyboardMouse2()
	{
        this.ClearActionMaps();

		// left stick x axis
		ControllerAction controllerAction1 = this.ActionMapAdd("LeftStickXStrafing", new ControllerAction_KeyEnumDualAxis(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W, 0, 0.25f, 0.25f, m_deviceType, KeyCode.LeftShift, SlowKeySpeedMultiplier));
		this.ActionMapAdd("LeftStickXLocomotion", new ControllerAction_Copy(controllerAction1));
		this.ActionMapAdd("LeftStickXGUI", new ControllerAction_Copy(controllerAction1));
		
		// left stick y axis
		ControllerAction controllerAction2 = this.ActionMapAdd("LeftStickYStrafing", new ControllerAction_KeyEnumDualAxis(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W, 1, 0.25f, 0.25f, m_deviceType, KeyCode.LeftShift, SlowKeySpeedMultiplier));
		this.ActionMapAdd("LeftStickYLocomotion", new ControllerAction_Copy(controllerAction2));
		this.ActionMapAdd("LeftStickYGUI", new ControllerAction_Copy(controllerAction2));
		
		// right stick x axis
		ControllerAction controllerAction3 = this.ActionMapAdd("RightStickXStrafing", new ControllerAction_MouseAxis(0, false, 0.0f, m_deviceType));
		this.ActionMapAdd("RightStickXGUI", new ControllerAction_Copy(controllerAction3));
		
		// right stick y axis
		ControllerAction controllerAction4 = this.ActionMapAdd("RightStickYStrafing", new ControllerAction_MouseAxis(1, false, 0.0f, m_deviceType));
		this.ActionMapAdd("RightStickYGUI", new ControllerAction_Copy(controllerAction4));
		
		// no equivalent right stick axis for locomotion aiming, straffe aiming only
		this.ActionMapAdd("RightStickXLocomotion", new ControllerAction_Null(m_deviceType));
		this.ActionMapAdd("RightStickYLocomotion", new ControllerAction_Null(m_deviceType));
		
		// left and right triggers
		this.ActionMapAdd("L2", new ControllerAction_KeyEnum(KeyCode.LeftControl, m_deviceType));
		this.ActionMapAdd("R2", new ControllerAction_KeyEnum(KeyCode.Mouse0, m_deviceType));
		
		// d-pad
		this.ActionMapAdd("DPadX", new ControllerAction_KeyEnum(KeyCode.Alpha1, m_deviceType));
		this.ActionMapAdd("DPadY", new ControllerAction_MouseScroll(1, m_deviceType));

		// square button
		this.ActionMapAdd("Square", new ControllerAction_KeyEnum(KeyCode.Q, m_deviceType));
		
		// x button
		this.ActionMapAdd("Cross", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_KeyboardMouse2][(int)Buttons.Accept], m_deviceType));
		
		// y button
		this.ActionMapAdd("Triangle", new ControllerAction_KeyEnum(KeyCode.E, m_deviceType));
		
		// o button
		this.ActionMapAdd("Circle", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_KeyboardMouse2][(int)Buttons.Cancel], m_deviceType));
		
		// alternative use for x and o buttons
		this.ActionMapAdd("CrossGUI", new ControllerAction_KeyEnum(KeyCode.Mouse0, m_deviceType));
		this.ActionMapAdd("CircleGUI", new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType));
		this.ActionMapAdd("CircleLeaveSafehouse", new ControllerAction_KeyEnum(KeyCode.Q, m_deviceType));
		
		// left shoulder button
		this.ActionMapAdd("L1", new ControllerAction_KeyEnum(KeyCode.R, m_deviceType));
		
		// right shoulder button
		this.ActionMapAdd("R1", new ControllerAction_KeyEnum(KeyCode.Space, m_deviceType));
		
		// right stick button
		this.ActionMapAdd("R3", new ControllerAction_KeyEnum(KeyCode.V, m_deviceType));
		
		// left stick button
		this.ActionMapAdd("L3", new ControllerAction_KeyEnum(KeyCode.Z, m_deviceType));
		
		// start button
		this.ActionMapAdd("Options", new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType));
		
		// touch pad click button
		this.ActionMapAdd("TouchPadClick", new ControllerAction_KeyEnum(KeyCode.Tab, m_deviceType));
		
		// escape button
		ControllerAction escape = new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType);
		this.ActionMapAdd("Escape", escape);
		
		// null (always 0)
		ControllerAction null0 = new ControllerAction_Null(m_deviceType);
		this.ActionMapAdd("Null", null0);
		
		// aiming inputs
		ControllerAction mouse1 = this.ActionMapAdd("mouse1", new ControllerAction_KeyEnum(KeyCode.Mouse1, m_deviceType));
		ControllerAction mouse2 = this.ActionMapAdd("mouse2Held", new ControllerAction_KeyEnumDelay(KeyCode.Space, 0.25f, m_deviceType));
		
		// aiming
		this.ActionMapAdd("Aiming", new ControllerAction_Or(new ControllerAction[]{mouse1, mouse2}, m_deviceType));
		
		this.SetDefaultActionMap_Constant();
	}
	
	/// <summary>
	/// Third keyboard layout: C for L2, keys 1 and 2 for the d-pad with no scroll wheel, and Cross
	/// and Circle from the table's third row, E and left control.
	/// </summary>
	private void SetDefaultActionMap_PC_KeyboardMouse3()
	{
        this.ClearActionMaps();

		// left stick x axis
		ControllerAction controllerAction1 = this.ActionMapAdd("LeftStickXStrafing", new ControllerAction_KeyEnumDualAxis(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W, 0, 0.25f, 0.25f, m_deviceType, KeyCode.LeftShift, SlowKeySpeedMultiplier));
		this.ActionMapAdd("LeftStickXLocomotion", new ControllerAction_Copy(controllerAction1));
		this.ActionMapAdd("LeftStickXGUI", new ControllerAction_Copy(controllerAction1));
		
		// left stick y axis
		ControllerAction controllerAction2 = this.ActionMapAdd("LeftStickYStrafing", new ControllerAction_KeyEnumDualAxis(KeyCode.A, KeyCode.D, KeyCode.S, KeyCode.W, 1, 0.25f, 0.25f, m_deviceType, KeyCode.LeftShift, SlowKeySpeedMultiplier));
		this.ActionMapAdd("LeftStickYLocomotion", new ControllerAction_Copy(controllerAction2));
		this.ActionMapAdd("LeftStickYGUI", new ControllerAction_Copy(controllerAction2));
		
		// right stick x axis
		ControllerAction controllerAction3 = this.ActionMapAdd("RightStickXStrafing", new ControllerAction_MouseAxis(0, false, 0.0f, m_deviceType));
		this.ActionMapAdd("RightStickXGUI", new ControllerAction_Copy(controllerAction3));
		
		// right stick y axis
		ControllerAction controllerAction4 = this.ActionMapAdd("RightStickYStrafing", new ControllerAction_MouseAxis(1, false, 0.0f, m_deviceType));
		this.ActionMapAdd("RightStickYGUI", new ControllerAction_Copy(controllerAction4));
		
		// no equivalent right stick axis for locomotion aiming, straffe aiming only
		this.ActionMapAdd("RightStickXLocomotion", new ControllerAction_Null(m_deviceType));
		this.ActionMapAdd("RightStickYLocomotion", new ControllerAction_Null(m_deviceType));
		
		// left and right triggers
		this.ActionMapAdd("L2", new ControllerAction_KeyEnum(KeyCode.C, m_deviceType));
		this.ActionMapAdd("R2", new ControllerAction_KeyEnum(KeyCode.Mouse0, m_deviceType));
		
		// d-pad
		this.ActionMapAdd("DPadX", new ControllerAction_KeyEnum(KeyCode.Alpha1, m_deviceType));
		this.ActionMapAdd("DPadY", new ControllerAction_KeyEnum(KeyCode.Alpha2, m_deviceType));

		// square button
		this.ActionMapAdd("Square", new ControllerAction_KeyEnum(KeyCode.Q, m_deviceType));
		
		// x button
		this.ActionMapAdd("Cross", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_KeyboardMouse3][(int)Buttons.Accept], m_deviceType));
		
		// y button
		this.ActionMapAdd("Triangle", new ControllerAction_KeyEnum(KeyCode.F, m_deviceType));
		
		// o button
		this.ActionMapAdd("Circle", new ControllerAction_KeyEnum(kKeyCodeForButton[(int)ActionMapType.Default_PC_KeyboardMouse3][(int)Buttons.Cancel], m_deviceType));
		
		// alternative use for x and o buttons
		this.ActionMapAdd("CrossGUI", new ControllerAction_KeyEnum(KeyCode.Mouse0, m_deviceType));
		this.ActionMapAdd("CircleGUI", new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType));
		this.ActionMapAdd("CircleLeaveSafehouse", new ControllerAction_KeyEnum(KeyCode.Q, m_deviceType));
		
		// left shoulder button
		this.ActionMapAdd("L1", new ControllerAction_KeyEnum(KeyCode.R, m_deviceType));
		
		// right shoulder button
		this.ActionMapAdd("R1", new ControllerAction_KeyEnum(KeyCode.Space, m_deviceType));
		
		// right stick button
		this.ActionMapAdd("R3", new ControllerAction_KeyEnum(KeyCode.V, m_deviceType));
		
		// left stick button
		this.ActionMapAdd("L3", new ControllerAction_KeyEnum(KeyCode.Z, m_deviceType));
		
		// start button
		this.ActionMapAdd("Options", new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType));
		
		// touch pad click button
		this.ActionMapAdd("TouchPadClick", new ControllerAction_KeyEnum(KeyCode.Tab, m_deviceType));
		
		// escape button
		ControllerAction escape = new ControllerAction_KeyEnum(KeyCode.Escape, m_deviceType);
		this.ActionMapAdd("Escape", escape);
		
		// null (always 0)
		ControllerAction null0 = new ControllerAction_Null(m_deviceType);
		this.ActionMapAdd("Null", null0);
		
		// aiming inputs
		ControllerAction mouse1 = this.ActionMapAdd("mouse1", new ControllerAction_KeyEnum(KeyCode.Mouse1, m_deviceType));
		ControllerAction mouse2 = this.ActionMapAdd("mouse2Held", new ControllerAction_KeyEnumDelay(KeyCode.Space, 0.25f, m_deviceType));
		
		// aiming
		this.ActionMapAdd("Aiming", new ControllerAction_Or(new ControllerAction[]{mouse1, mouse2}, m_deviceType));
		
		this.SetDefaultActionMap_Constant();
	}
	
	/// <summary>
	/// Registers the three debug combination strings used by the common entries. The local flag is
	/// false, so each becomes a constant 0; the other branch builds ControllerAction_And over
	/// buttons registered earlier.
	/// </summary>
	private void SetDefaultActionMap_Constant()
	{
		// common
		bool debugButtonCombosEnabled = false;
		
		if (debugButtonCombosEnabled)
		{
			this.ActionMapAdd("DebugSquareAndTouchPadClick", new ControllerAction_And(new ControllerAction[]{
			this.ActionMapLookup("Square"),
			this.ActionMapLookup("TouchPadClick")
			}, m_deviceType));
		}
		else
		{
			this.ActionMapAdd("DebugSquareAndTouchPadClick", new ControllerAction_Null(m_deviceType));
		}
		
		if (debugButtonCombosEnabled)
		{
			this.ActionMapAdd("DebugTriangleAndTouchPadClick", new ControllerAction_And(new ControllerAction[]{
			this.ActionMapLookup("Triangle"),
			this.ActionMapLookup("TouchPadClick")
			}, m_deviceType));
		}
		else
		{
			this.ActionMapAdd("DebugTriangleAndTouchPadClick", new ControllerAction_Null(m_deviceType));
		}
		
		if (debugButtonCombosEnabled)
		{
			this.ActionMapAdd("DebugCircleAndTouchPadClick", new ControllerAction_And(new ControllerAction[]{
			this.ActionMapLookup("Circle"),
			this.ActionMapLookup("TouchPadClick")
			}, m_deviceType));
		}
		else
		{
			this.ActionMapAdd("DebugCircleAndTouchPadClick", new ControllerAction_Null(m_deviceType));
		}
	}
	
	/// <summary>
	/// Empties both the name index and the list. They must stay in step because the index stores
	/// list positions.
	/// </summary>
	private void ClearActionMaps()
	{
		this.m_controllerActionIndex.Clear();
		this.m_controllerActions.Clear();
	}
	
	private ControllerAction ActionMapAdd(string controllerActionString, ControllerAction controllerAction)
	{
		// Dictionary.Add throws on a repeated name, so each string may be registered once per
		// layout. The index stored is the position the action is about to take.
		this.m_controllerActionIndex.Add(controllerActionString, this.m_controllerActions.Count);
		this.m_controllerActions.Add(controllerAction);
		return controllerAction;
	}
	
	/// <summary>
	/// Returns null for an unknown name; GetMappedValue counts that as a missing mapping.
	/// </summary>
	private ControllerAction ActionMapLookup(string controllerActionString)
	{
		ControllerAction ret = null;
		int index;
		if (this.m_controllerActionIndex.TryGetValue(controllerActionString, out index))
		{
			ret = this.m_controllerActions[index];
		}
		
		return ret;
	}
	
	/// <summary>
	/// Unset gives Custom. Otherwise, keyboard preference 0..2 selects KeyboardMouse1..3, and pad
	/// preference 0..2 selects PC XBox, PC XBoxOne or PC DS4; for example, a joystick with
	/// preference 2 gives Default_PC_DS4. Default_PS4_DS4 is not produced here.
	/// </summary>
	public static ActionMapType GetActionMapType(DeviceType deviceType, int padTypePreference, int keyboardTypePreference)
	{
		if (deviceType == DeviceType.Unset)
			return ActionMapType.Custom;
		else
			return (deviceType == DeviceType.KeyboardMouse ? (ActionMapType.Default_PC_KeyboardMouse1 + keyboardTypePreference) : (ActionMapType.Default_PC_XBox + padTypePreference));
	}
	
	/// <summary>
	/// Picks the lowest joystick slot with a non-empty name. Failing that, it picks the keyboard if
	/// a mouse is present, else Joystick1.
	/// </summary>
	public static DeviceType GetDefaultPlayerDeviceType()
	{
		string[] joystickNames = PlayerControls.joystickNames;
		for (int a = 0; a < joystickNames.Length; ++a)
		{
			if (!System.String.IsNullOrEmpty(joystickNames[a]))
			{
				DeviceType deviceType = DeviceTypeForJoystickIndex(a);
				if (deviceType != DeviceType.Unset)
				{
					return deviceType;
				}
			}
		}
		
		return (UnityEngine.Input.mousePresent ? DeviceType.KeyboardMouse : DeviceType.Joystick1);
	}
	
	/// <summary>
	/// Relies on the three keyboard types being consecutive in ActionMapType.
	/// </summary>
	public bool ActionMapTypeIsKeyboard(ActionMapType actionMap)
	{
		return (actionMap >= ActionMapType.Default_PC_KeyboardMouse1 && actionMap <= ActionMapType.Default_PC_KeyboardMouse3);
	}
	
	public bool ActionMapTypeIsKeyboard()
	{
		return ActionMapTypeIsKeyboard(m_actionMapType);
	}
	
	/// <summary>
	/// Rebuilds the action list only when the derived layout changes. DUOUpdate calls it each
	/// frame, so changes to deviceType, padMapping or keyboardMapping take effect on the next
	/// Update.
	/// </summary>
	public void CheckActionMap()
	{
		ActionMapType newType = GetActionMapType(m_deviceType, padMapping, keyboardMapping);
		if (newType != m_actionMapType)
		{
			// Leaving a keyboard layout hides the cursor. Entering one does not set the cursor;
			// PushActiveMap does that.
			if (ActionMapTypeIsKeyboard(m_actionMapType) && !ActionMapTypeIsKeyboard(newType))
			{
				// we were using keyboard controls before but we aren't now, disable the cursor
				SetCursor(CursorType.None);
			}
			
			m_actionMapType = newType;
			
			// Each builder clears and refills the list. Custom leaves the previous list in place,
			// but an Unset device makes DeviceValid false, so values read 0.
			switch (m_actionMapType)
			{
				case ActionMapType.Default_PS4_DS4:
				{
					this.SetDefaultActionMap_PS4_DS4();
					break;
				}
				
				case ActionMapType.Default_PC_XBox:
				{
					this.SetDefaultActionMap_PC_XBox();
					break;
				}
				
				case ActionMapType.Default_PC_XBoxOne:
				{
					this.SetDefaultActionMap_PC_XBoxOne();
					break;
				}
				
				case ActionMapType.Default_PC_DS4:
				{
					this.SetDefaultActionMap_PC_DS4();
					break;
				}
				
				case ActionMapType.Default_PC_KeyboardMouse1:
				{
					this.SetDefaultActionMap_PC_KeyboardMouse1();
					break;
				}
				
				case ActionMapType.Default_PC_KeyboardMouse2:
				{
					this.SetDefaultActionMap_PC_KeyboardMouse2();
					break;
				}
				
				case ActionMapType.Default_PC_KeyboardMouse3:
				{
					this.SetDefaultActionMap_PC_KeyboardMouse3();
					break;
				}
				
				case ActionMapType.Custom:
				{
					// nothing to do
					break;
				}
			}
		}
	}
	
	public long PushActiveMap(ActionMap actionMap, int priority)
	{
		// Post-increment, so the first push gets key 0.
		long key = this.m_nextActiveMapKey++;

		Helpers.AddToArray(ref this.m_activeActionMaps, new ActiveActionMapData(key, actionMap, priority));
		// Grows to two beyond the active count, so GetMappedValue can fill it without allocating.
		if (this.m_activeActionMaps.Length > this.m_activeMapsScratchPad.Length)
		{
			this.m_activeMapsScratchPad = new ActionMapData[this.m_activeActionMaps.Length + 2];
		}
		// Keyboard players get a cursor matching the newly pushed map, and in the safehouse only
		// UI shows a cursor. Pad players leave the cursor untouched.
		if( deviceCategory == DeviceCategory.KeyboardMouse )
		{
			if( Helpers.IsInSafeHouse() )
			{
				if( actionMap == ActionMap.UI )
					SetCursor( CursorType.UICursor );
				else
					SetCursor( CursorType.None );
			}
			else
			{
				if (actionMap == ActionMap.Game)
					SetCursor( CursorType.GameCursor );
				else if (actionMap == ActionMap.UI)
					SetCursor( CursorType.UICursor );
				else
					SetCursor( CursorType.None );
			}
		}
		return key;
	}
	
	/// <summary>
	/// Removes the map with this key. It returns false and logs an error for an unknown or already
	/// popped key.
	/// </summary>
	public bool PopActiveMap(long key)
	{
		for (int a = 0; a < this.m_activeActionMaps.Length; ++a)
		{
			if (this.m_activeActionMaps[a].m_key == key)
			{
				// Sets the cursor after a pop. In the safehouse, popping UI hides it; elsewhere,
				// popping Game shows the menu cursor, popping UI shows the crosshair, and anything
				// else hides it.
				if( deviceCategory == DeviceCategory.KeyboardMouse )
				{
					if( Helpers.IsInSafeHouse() )
					{
						if( m_activeActionMaps[a].ActionMap == ActionMap.UI )
							SetCursor( CursorType.None );
					}
					else
					{
						if (m_activeActionMaps[a].ActionMap == ActionMap.Game)
							SetCursor( CursorType.UICursor );
						else if (m_activeActionMaps[a].ActionMap == ActionMap.UI)
							SetCursor( CursorType.GameCursor );
						else
							SetCursor( CursorType.None );
					}
				}
				// Swap-remove: the last element fills the gap and the array shrinks by one.
				// Removal is cheap, but the order among equal-priority maps can change.
				int swapIndex = this.m_activeActionMaps.Length - 1;
				this.m_activeActionMaps[a] = this.m_activeActionMaps[swapIndex];
				Array.Resize(ref this.m_activeActionMaps, swapIndex);
				return true;
			}
		}
		
		UnityEngine.Debug.LogError("PlayerControls.PopActiveMap: Unknown action map");
		return false;
	}
	
	/// <summary>
	/// Joystick types map to 0..7 and KeyboardMouse maps to -1. Unset is already -1, so it passes
	/// through as -1.
	/// </summary>
	public static int JoystickIndexForDeviceType(DeviceType deviceType)
	{
		return (deviceType < DeviceType.KeyboardMouse ? (int)deviceType : (int)DeviceType.Unset);
	}
	
	/// <summary>
	/// Inverse of JoystickIndexForDeviceType for 0..7; any other index gives Unset.
	/// </summary>
	public static DeviceType DeviceTypeForJoystickIndex(int index)
	{
		return (index >= 0 && index < (int)DeviceType.KeyboardMouse ? (DeviceType)index : DeviceType.Unset);
	}
	
	// Be sure to use this to upgrade old saved integer settings into joystick values
	// as the enum has changed to negative joystick
	public static DeviceType SafeDeviceTypeFromInt(int value)
	{
		// 8 is KeyboardMouse and 0..7 are joysticks; anything else, including negatives, becomes
		// Unset.
		if(value == (int)DeviceType.KeyboardMouse)
			return DeviceType.KeyboardMouse;

		if (value >= 0 && value < (int)DeviceType.KeyboardMouse)
			return (DeviceType)value;
		
		return DeviceType.Unset;
	}
	
	/// <summary>
	/// Used by every poll and lookup. An invalid device makes actions sit at rest and
	/// GetMappedValue return 0.
	/// </summary>
	public static bool DeviceValid(DeviceType deviceType)
	{
		switch (deviceType)
		{
			case DeviceType.KeyboardMouse:
			{
				return UnityEngine.Input.mousePresent;
			}
			
			case DeviceType.Unset:
			{
				return false;
			}
			
			default:
			{
				// A joystick is valid when its slot index is within the cached name array, even if
				// that slot's name is empty.
				return JoystickIndexForDeviceType(deviceType) < joystickNames.Length;
			}
		}
	}
	
	/// <summary>
	/// Returns 0 for the keyboard device, so keyboard KeyCodes are used unchanged.
	/// </summary>
	private static int InputOffsetForDevice(DeviceType deviceType)
	{
		int jIndex = JoystickIndexForDeviceType(deviceType);
		return (jIndex != -1 ? enumDelta * jIndex : 0);
	}
	
	/// <summary>
	/// Custom is excluded before indexing because the UI table has no row for it. GetKeyDown means
	/// only the frame the button goes down counts.
	/// </summary>
	private static bool InternalButtonPressed(Buttons button, DeviceType deviceType, ActionMapType actionMapType)
	{
		return (deviceType != DeviceType.Unset && actionMapType != PlayerControls.ActionMapType.Custom && Input.GetKeyDown(kKeyCodeForButtonUI[(int)actionMapType][(int)button] + InputOffsetForDevice(deviceType)));
	}
	
	/// <summary>
	/// Returns the first device whose accept or cancel went down this frame, or Unset. Registered
	/// players are checked with their own layouts first, then every connected pad with its
	/// auto-detected layout, then the keyboard against all three keyboard layouts.
	/// </summary>
	public static DeviceType ButtonPressed(Buttons button)
	{
		// check input for each controller:
		for (int iPlayer = 0, playerCount = m_all.Length; iPlayer < playerCount; ++iPlayer)
		{
			// Each player's layout is recomputed from its current preferences rather than read
			// from m_actionMapType.
			DeviceType deviceType = m_all[iPlayer].deviceType;
			if (InternalButtonPressed(button, deviceType, GetActionMapType(deviceType, m_all[iPlayer].padMapping, m_all[iPlayer].keyboardMapping)))
			{
				return deviceType;
			}
		}
		
		// no actual devices registered yet, check all input devices present
		// gamepads:
		string[] joystickNames = PlayerControls.joystickNames;
		for (int a = 0; a < joystickNames.Length; ++a)
		{
			if (!System.String.IsNullOrEmpty(joystickNames[a]))
			{
				DeviceType deviceType = DeviceTypeForJoystickIndex(a);
				ActionMapType autoDetectedActionMapType = AutoDetectActionMapType(joystickNames[a]);
				// Auto-detection gives an action map type, which is converted back to a pad
				// preference so GetActionMapType yields a PC layout. For example, an Xbox One pad
				// gets preference 1 and accept Joystick1Button0, moved to its slot.
				if (InternalButtonPressed(button, deviceType, GetActionMapType(deviceType, GetPadPreferredIndexFromActionMapType(autoDetectedActionMapType), 0)))
				{
					// In the boot flow scene the detected device is also stored, for
					// FindBestPreferredAvailableInputDevice to pick up.
					if(Helpers.IsInScene(Helpers.BootFlowLevelName))
						SafeHouseGameLogic.m_bootflowDeviceType = deviceType;
					return deviceType;
				}
			}
		}
		
		// keyboard:
		if (UnityEngine.Input.mousePresent)
		{
			DeviceType deviceType = DeviceType.KeyboardMouse;
			// Tries each keyboard layout's UI row. All three use the left mouse button and Escape,
			// so the first pass decides.
			for (int keyboardMapping = 0; keyboardMapping < PlayerControls.kNumKeyboardMappings; ++keyboardMapping)
			{
				if (InternalButtonPressed(button, deviceType, GetActionMapType(deviceType, 0, keyboardMapping)))
				{
					if(Helpers.IsInScene(Helpers.BootFlowLevelName))
						SafeHouseGameLogic.m_bootflowDeviceType = deviceType;
					return deviceType;
				}
			}
		}
		return DeviceType.Unset;
	}

	/// <summary>
	/// Inverse of the pad arithmetic in GetActionMapType: PC XBox gives 0 and PC XBoxOne gives 1.
	/// Every other type, including Default_PS4_DS4 from AutoDetectActionMapType, gives 2, the PC
	/// DS4 layout.
	/// </summary>
	public static int GetPadPreferredIndexFromActionMapType( ActionMapType actionMapType )
	{
		int padPreference = PlayerControls.kNumPadMappings - 1;
		
		
		if (actionMapType == ActionMapType.Default_PC_XBox)
		{
			padPreference = 0;
		}
		else if (actionMapType == ActionMapType.Default_PC_XBoxOne)
		{
			padPreference = 1;
		}
		return padPreference;
	}
	/// <summary>
	/// Turns a pad preference back into a layout; anything outside 0..2 falls to PC DS4.
	/// </summary>
	public static ActionMapType GetActionMapTypeFromPreferredIndex( int index )
	{
		switch (index)
		{
		case 0:
			return ActionMapType.Default_PC_XBox;
		case 1:
			return ActionMapType.Default_PC_XBoxOne;
		case 2:
			return ActionMapType.Default_PC_DS4;
		default:
			return ActionMapType.Default_PC_DS4;
		}
	}
	/// <summary>
	/// Keyboard for the three keyboard layouts, and Joystick for everything else, including Custom.
	/// </summary>
	public static DeviceCategory GetDeviceCategoryFromActionMap( ActionMapType actionMapType )
	{
		DeviceCategory category = DeviceCategory.Joystick;
		if (actionMapType == ActionMapType.Default_PC_KeyboardMouse1 ||
		    actionMapType == ActionMapType.Default_PC_KeyboardMouse2 ||
		    actionMapType == ActionMapType.Default_PC_KeyboardMouse3)
		{
			category = DeviceCategory.KeyboardMouse;
		}
		return category;
	}
	/// <summary>
	/// Name of the pad in the device's slot, or an empty string for the keyboard, Unset or an empty
	/// slot.
	/// </summary>
	public static String GetJoystickNameForDeviceType(DeviceType device)
	{
		string[] joystickNames = PlayerControls.joystickNames;
		for (int a = 0; a < joystickNames.Length; ++a)
		{
			if (!System.String.IsNullOrEmpty(joystickNames[a]))
			{
				DeviceType deviceType = DeviceTypeForJoystickIndex(a);
				if(deviceType == device)
				{
					return joystickNames[a];
				}
			}
		}
		return String.Empty;
	}
	/// <summary>
	/// Case-insensitive substring match on the reported name. Xbox 360 and Xbox One names get their
	/// own layouts; any other name, or none, gets Default_PS4_DS4.
	/// </summary>
	public static ActionMapType AutoDetectActionMapType(string padName)
	{
		ActionMapType autoDetectedActionMapType = ActionMapType.Default_PS4_DS4;
		if( !String.IsNullOrEmpty( padName ) )
		{
			string nameLower = padName.ToLower();
			if( nameLower.Contains( "xbox 360" ) )
			{
				autoDetectedActionMapType = ActionMapType.Default_PC_XBox;
			}
			else if( nameLower.Contains( "xbox one" ) )
			{
				autoDetectedActionMapType = ActionMapType.Default_PC_XBoxOne;
			}
		}
		return autoDetectedActionMapType;
	}
	
	/// <summary>
	/// First connected pad slot not held by the other local player, or Unset if there is none.
	/// </summary>
	public static DeviceType GetFirstAvailableJoystick(UserManager.Player currentPlayer)
	{
		DeviceType avail = DeviceType.Unset;
		
		DeviceType skipDevice = GetOtherLocalPlayersDeviceType(currentPlayer);
		
		String[] joystickNames = PlayerControls.joystickNames;
		
		for(int i = 0; i < joystickNames.Length; i++)
		{
			if (!String.IsNullOrEmpty(joystickNames[i]))
			{
				DeviceType check = DeviceTypeForJoystickIndex(i);
				// Only the other player's device is skipped, so the current player's own pad can
				// be returned.
				if(check != skipDevice)
				{
					avail = check;
					break;
				}
			}
		}
		
		return avail;
	}
	
	/// <summary>
	/// True unless the other local player is on the keyboard.
	/// </summary>
	public static bool GetKeyboardAvailable(UserManager.Player currentPlayer)
	{
		DeviceType skipDevice = GetOtherLocalPlayersDeviceType(currentPlayer);
		
		return skipDevice != DeviceType.KeyboardMouse;
	}
	
	/// <summary>
	/// Unset when there is no other local player, so nothing is skipped.
	/// </summary>
	private static DeviceType GetOtherLocalPlayersDeviceType(UserManager.Player currentPlayer)
	{
		UserManager.Player otherPlayer = GetOtherLocalPlayer(currentPlayer);
		
		DeviceType skipDevice = DeviceType.Unset;
		
		if(otherPlayer != null)
			skipDevice = otherPlayer.PlayerControls.deviceType;	
		
		return skipDevice;
	}
	
	/// <summary>
	/// First local player other than currentPlayer, or null. With more than two local players, only
	/// that first one is returned.
	/// </summary>
	public static UserManager.Player GetOtherLocalPlayer(UserManager.Player currentPlayer)
	{
		UserManager userManager = UserManager.Instance;
		
		UserManager.Player otherPlayer = null;
		
		using (IEnumerator<UserManager.Player> players = userManager.GetPlayerEnumerator(UserManager.PlayerKind.Local))
        {
			while (players.MoveNext())
			{
				UserManager.Player player = players.Current;
				if(player != currentPlayer)
				{
					otherPlayer = player;
					break;
				}
			}
		}
		
		return otherPlayer;
	}
	
	/// <summary>
	/// Chooses this player's device and layout from the saved profile. A device picked in the boot
	/// flow wins and is consumed. A joystick preference takes the current or first free pad with
	/// its saved or detected layout, and a keyboard preference or current keyboard device takes the
	/// keyboard if the other player is not using it. With no preference, a joystick player only
	/// gets a detected layout.
	/// </summary>
	public void FindBestPreferredAvailableInputDevice(UserManager.Player player, PlayerProfile profile)
    {
		// gamepad or keyboard based off of last used, any controller if available
        string preferredType = profile.GameOptions.GetStringProfileValue("PreferredInputDeviceType", String.Empty);
		
		// if bootflow was used to select a device use that device instead of any cached preferences
		if(SafeHouseGameLogic.m_bootflowDeviceType != DeviceType.Unset)
		{
			// Goes through the deviceType setter, so the actions refresh at once.
			player.PlayerControls.deviceType = SafeHouseGameLogic.m_bootflowDeviceType;
			//clear it now we are done with it, bootflow only works for a visit to that level -> not after
			SafeHouseGameLogic.m_bootflowDeviceType = DeviceType.Unset;
			// Rewrites the preference to match the boot flow device, so the branches below apply
			// it.
			preferredType = player.PlayerControls.deviceType == DeviceType.KeyboardMouse ? "KeyboardMouse" : "Joystick";
		}
		
		if(!String.IsNullOrEmpty(preferredType))
		{
			// The stored text must be a DeviceCategory name, Joystick or KeyboardMouse; Enum.Parse
			// throws on anything else.
			PlayerControls.DeviceCategory devCat = (PlayerControls.DeviceCategory)Enum.Parse(typeof(PlayerControls.DeviceCategory), preferredType);
			DeviceType curDevice = player.PlayerControls.deviceType;
			if(devCat == DeviceCategory.Joystick)
			{		
				// Only an unassigned player looks for a free pad. A keyboard player stays on the
				// keyboard and falls through to the keyboard branch below.
				if(curDevice == DeviceType.Unset)
				    curDevice = GetFirstAvailableJoystick(player);
								
				// switch to joystick if:
				// on a keyboard and available joystick not being used by another player
				if(curDevice != DeviceType.KeyboardMouse && curDevice != DeviceType.Unset)
				{
					// -1 means no saved layout, in which case the pad's name decides; for example,
					// an Xbox 360 name gives preference 0.
					int iLayout = profile.GameOptions.GetIntProfileValue("PreferredJoystickLayout", -1);
					PlayerControls.ActionMapType autoDetectedActionMapType = AutoDetectActionMapType(GetJoystickNameForDeviceType(curDevice));
					if (iLayout == -1)
						iLayout = GetPadPreferredIndexFromActionMapType(autoDetectedActionMapType);
					
					padMapping 			= iLayout;
					// The device value doubles as the offset because Joystick1 is 0: Joystick3
					// passes 2 and stays Joystick3.
					SetDeviceCategory( devCat, (int)curDevice );
					UserManager.Instance.UpdateNetIDMappingDeviceType(player.PlayerNumber, curDevice);
				}
			}
			if(devCat == DeviceCategory.KeyboardMouse || curDevice == DeviceType.KeyboardMouse)
			{
				// switch to keyboard if:
				// on a joystc and no other player using the keyboard
				if(GetKeyboardAvailable(player))
				{
					// Falls back to the current keyboardMapping when the profile has no value. The
					// keyboardMapping setter refuses an out-of-range saved value with a warning.
					int iLayout = profile.GameOptions.GetIntProfileValue("PreferredKeyboardLayout", keyboardMapping);
					keyboardMapping 	= iLayout;	
					player.PlayerControls.SetDeviceCategory( PlayerControls.DeviceCategory.KeyboardMouse, -1 );						
					UserManager.Instance.UpdateNetIDMappingDeviceType(player.PlayerNumber, PlayerControls.DeviceType.KeyboardMouse);	
				}
			}
		}
		else if( deviceCategory == DeviceCategory.Joystick )
		{
			// no preferences yet, so figure out what works based on what is available now
			PlayerControls.ActionMapType autoDetectedActionMapType = AutoDetectActionMapType(GetJoystickNameForDeviceType(deviceType));
			padMapping = GetPadPreferredIndexFromActionMapType(autoDetectedActionMapType);
		}
    }
	
	/// <summary>
	/// Writes m_deviceType directly, bypassing the deviceType setter, so the actions are not
	/// re-polled here and the next update picks up the device. controllerOffset is the joystick
	/// slot and is ignored for the keyboard.
	/// </summary>
	public void SetDeviceCategory( PlayerControls.DeviceCategory deviceCategory, int controllerOffset )
	{
		switch( deviceCategory )
		{
			case PlayerControls.DeviceCategory.KeyboardMouse:
				m_deviceType = DeviceType.KeyboardMouse;
				break;
			case PlayerControls.DeviceCategory.Joystick:
				m_deviceType = (DeviceType)((int)PlayerControls.DeviceType.Joystick1 + controllerOffset);
				break;
		}
	}
	
	private static string[] joystickNamesCache = null;
	private static float joystickNamesCheckTime = 0.0f;
	private const float kTimeToRefreshJoystickNames = 2.0f;
	/// <summary>
	/// Input.GetJoystickNames is re-read at most every two seconds: a read at time 10 serves cached
	/// names until time passes 12. Callers treat an empty entry as no pad in that slot and skip it,
	/// keeping slot indices aligned with DeviceType.
	/// </summary>
	private static string[] joystickNames { get {
		if (joystickNamesCache == null || Time.time > joystickNamesCheckTime+kTimeToRefreshJoystickNames)
		{
			joystickNamesCache = Input.GetJoystickNames();
			joystickNamesCheckTime = Time.time;
		}

		return joystickNamesCache;
	} }

	/// <summary>
	/// Counts the non-empty names in the cached array.
	/// </summary>
	public static int NumberOfConnectedGamePads()
	{
		int result = 0;
		string[] joystickNames = PlayerControls.joystickNames;
		for (int a = 0; a < joystickNames.Length; ++a)
		{
			if (!System.String.IsNullOrEmpty(joystickNames[a]))
			{
				result++;
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// Connected pads, plus one when a mouse is present.
	/// </summary>
	public static int NumberOfConnectedControllers()
	{
		int result = 0;
		
		result += NumberOfConnectedGamePads();
		
		if (UnityEngine.Input.mousePresent)
		{
			result++;
		}
		
		return result;
	}

	//! Returns true if the current input device is valid, otherwise if the input device has been unplugged, false is returned.
	public bool DeviceValid()
	{
		return PlayerControls.DeviceValid(m_deviceType);
	}
	
	/// <summary>
	/// CheckActionMap runs before polling, so a rebuilt list is polled in the same frame. Setting
	/// the Game context makes later Detect lookups read Update-rate values.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();
		
		this.CheckActionMap();
		this.m_currentContext = CallingContext.Game;
		this.UpdateValues((int)this.m_currentContext, Time.deltaTime);
	}
	
	/// <summary>
	/// Polls the Physics slots. Inside a fixed step, Unity's Time.deltaTime returns the fixed
	/// timestep, which feeds the ramp and delay timers.
	/// </summary>
	public override void DUOFixedUpdate()
	{
		base.DUOFixedUpdate();
		
		this.m_currentContext = CallingContext.Physics;
		this.UpdateValues((int)this.m_currentContext, Time.deltaTime);
	}
	
	/// <summary>
	/// Pushes the current device into each action, then polls it for one context. Index order
	/// matters for composite actions, which read their inputs' already-updated values.
	/// </summary>
	private void UpdateValues(int contextIndex, float dt)
	{
		for (int iAction = 0, actionCount = this.m_controllerActions.Count; iAction < actionCount; ++iAction)
		{
			var ca = this.m_controllerActions[iAction];
			if (ca != null)
			{
				ca.SetDeviceType(m_deviceType);
				ca.Update(contextIndex, dt);
			}
		}
	}
	
	/// <summary>
	/// Looks up one entry through the active maps and returns the matching action's value, or 0.
	/// </summary>
	private float GetMappedValue(ActionMapEntry action, ActionType type, CallingContext context)
	{
		// Detect means the context set by the most recent DUOUpdate or DUOFixedUpdate.
		if (context == CallingContext.Detect)
			context = m_currentContext;
		
		// An invalid device returns 0 without looking at the maps.
		if (DeviceValid())
		{
			int arraySize = 0;
			long arrayPriority = long.MinValue;
			for (int iActiveActionMap = 0, activeActionMapCount = m_activeActionMaps.Length; iActiveActionMap < activeActionMapCount; ++iActiveActionMap)
			{
				ActiveActionMapData activeActionMapData = m_activeActionMaps[iActiveActionMap];
				ActionMapData actionMapData;
				if (m_actionMaps.TryGetValue(activeActionMapData.ActionMap, out actionMapData))
				{
					// Keeps only the maps at the highest priority seen, and a higher priority
					// restarts the list. With Game at 0 and UI at 10, only UI is kept.
					if (activeActionMapData.priority >= arrayPriority)
					{
						if (activeActionMapData.priority > arrayPriority)
						{
							arrayPriority = activeActionMapData.priority;
							arraySize = 0;
						}
						// Ties are kept in active-array order, and that order decides which map
						// answers first.
						m_activeMapsScratchPad[arraySize++] = actionMapData;
					}
				}
				else
				{
					UnityEngine.Debug.LogError("PlayerControls.GetValue: Unknown map " + activeActionMapData.ActionMap);
				}
			}
			
			int missingMappingCount = 0;
			for (int iMap = 0; iMap < arraySize; ++iMap)
			{
				ActionMapData mapData = m_activeMapsScratchPad[iMap];
				
				string controllerActionString;
				// The first map in the top group that lists the entry and resolves to an action
				// answers. An entry absent from every top map returns 0 silently, for example
				// Cover while only UI is active.
				if (mapData.actionMap.TryGetValue(action, out controllerActionString))
				{
					ControllerAction ca = this.ActionMapLookup(controllerActionString);
					if (ca != null)
					{
						return ca.GetValue(type, (int)context);
					}
					else
					{
						++missingMappingCount;
					}
				}
			}
			
			// Warns only when some top map named the entry but its controller action string was
			// not registered in the current layout.
			if (missingMappingCount > 0)
			{
				UnityEngine.Debug.LogWarning("PlayerControls.GetValue: No internal mapping for " + action);
			}
		}
		
		return 0.0f;
	}
	
	/// <summary>
	/// Public entry point; omitting the context uses the one from the latest update pass.
	/// </summary>
	public float GetValue(ActionMapEntry action, ActionType type, CallingContext _context = CallingContext.Detect)
	{
		return GetMappedValue(action, type, _context);
	}

	/// <summary>
	/// When false, ApplyControllerVibration ignores requests.
	/// </summary>
	public bool m_vibrationEnabled = true;
	
	/// <summary>
	/// Steps the queued vibration events, then clears this frame's requests, so each request lasts
	/// one frame.
	/// </summary>
	public override void DUOLateUpdate()
	{
		base.DUOLateUpdate();
		UpdateVibrationEvents();
		m_largeVibrate_Base = 0;
		m_smallVibrate_Base = 0;
		m_largeVibrate_Accumulate = 0;
		m_smallVibrate_Accumulate = 0;
	}
	
	/// <summary>
	/// Non-accumulative requests keep the largest amount, clamped to 255: 100 then 300 gives 255.
	/// Accumulative ones add up without a clamp. Both reset in DUOLateUpdate.
	/// </summary>
	public void ApplyControllerVibration(int largeMotorVibrationAmount, int smallMotorVibrationAmount, bool accumulativeVibrateLarge, bool accumulativeVibrateSmall)
	{
		if (m_vibrationEnabled)
		{
			if (accumulativeVibrateLarge)
			{
				m_largeVibrate_Accumulate += largeMotorVibrationAmount;
			}
			else
			{
				m_largeVibrate_Base = Mathf.Max(m_largeVibrate_Base, Mathf.Min(255, largeMotorVibrationAmount));
			}
			
			if (accumulativeVibrateSmall)
			{
				m_smallVibrate_Accumulate += smallMotorVibrationAmount;
			}
			else
			{
				m_smallVibrate_Base = Mathf.Max(m_smallVibrate_Base, Mathf.Min(255, smallMotorVibrationAmount));
			}
		}
	}
	
	/// <summary>
	/// Live events occupy indices 0 to m_vibrationsCount-1.
	/// </summary>
	private VibrationEvent[] m_vibrations = new VibrationEvent[4];
	private int m_vibrationsCount = 0;
	
	public void AddVibrationEvent(VibrationEvent vibrationEvent)
	{
		if (m_vibrationsCount == m_vibrations.Length)
		{
			// Doubles capacity when full, from 4 to 8 to 16.
			System.Array.Resize(ref m_vibrations, m_vibrationsCount << 1);
		}
		
		m_vibrations[m_vibrationsCount++] = vibrationEvent;
	}

	/// <summary>
	/// Calls Update on each queued event and compacts the ones that return true to the front,
	/// keeping their order. For a, b, c where b returns false, a stays at 0 and c moves to 1,
	/// giving a count of 2.
	/// </summary>
	private void UpdateVibrationEvents()
	{
		int currentVibes = m_vibrationsCount;
		m_vibrationsCount = 0;
		
		for (int vibeIndex = 0; vibeIndex < currentVibes; ++vibeIndex)
		{
			if (m_vibrations[vibeIndex].Update())
			{
				// Until the first removal the write and read indices are equal, so nothing is
				// copied.
				if (m_vibrationsCount == vibeIndex)
				{
					++m_vibrationsCount;
				}
				else
				{
					m_vibrations[m_vibrationsCount++] = m_vibrations[vibeIndex];
				}
			}
		}
	}
}
