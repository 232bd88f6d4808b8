using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Log groups that can be switched on one by one (from the ConfigPC tuneables or the command line),
/// one-off error logs, and debug drawing helpers.
/// </summary>
public static class DebugHelpers
{
	/// <summary>
	/// Numbered as ConfigurationControl.LogGroupFlags, which is cast to this enum by number.
	/// </summary>
	public enum LogGroup
	{
		PlayerCreate = 0,
		SafeHouse = 1,
		RandTools = 2,
		Spawner = 3,
		Health = 4,
		PlanDetails = 5,
		PickupDrop = 6,
		PickupPlaceableItem = 7,
		PickupExecuteUse = 8,
		Tokens = 9,
		ControllerMapping = 10,
		ThreatEvents = 11,
		Formation = 12,
		SearchOverlord = 13,
		Guid = 14,
		LogLevelLoadUnloadAsync = 15,
		LevelLoadUnloadAsync = 16,
		LevelLoadUnloadAsyncProgress = 17,
		FloorFilter = 18,
		Jenkins = 19,
		TestScript = 20,
		OnScreenLog = 21,
		WrongAnimType = 22,
		SonyNetAdapter = 23,
		SonyNpMain = 24,
		SonyNpUser = 25,
		SonyNpUserProfile = 26,
		/// <summary>
		/// 27 is unused. No value may shift, because the flags are cast to this enum by number.
		/// </summary>
		SonyNpTrophy = 28,
		SonySavedGame = 29,
		QueuedAnimParams = 30,
		Grenade = 31,
		Gun = 32,
		StatEventSystem = 33,
		Patchables = 34,
		CapsuleColliderGroundDetect = 35,
		CustomGameInvite = 36,
		VanState = 37,
		VO = 38,
		RankUpStateChange = 39,
		InternalChangeLayers = 40,
		Console = 41,
	}

	/// <summary>
	/// Numbered as ConfigurationControl.LogNetGroupFlags, which is cast to this enum by number.
	/// </summary>
	public enum LogNetGroup
	{
		NetPhotonError = 0,
		NetPhotonEvent = 1,
		NetPhotonPlayer = 2,
		NetPhotonViewList = 3,
		NetCustomProperty = 4,
		NetViewID = 5,
		NetConnectionState = 6,
		NetLobbyRoomState = 7,
		NetLevelLoadState = 8,
		NetClientDisconnect = 9,
		NetSendRpcWhenConnected = 10,
		NetOpRaiseEvent = 11,
		NetGaeLogin = 12,
		NetGaeLeaderBoard = 13,
		NetGaeFriends = 14,
		NetGaeGameAssets = 15,
		NetGaeGaConfig = 16,
		NetGaePlayerLevel = 17,
		NetAnalytics = 18,
		NetAiPacketOrder = 19,
		NetPlayerPacketOrder = 20,
		NetTriggerConditionScript = 21,
		NetTriggerBeginHoldActivate = 22,
		NetTriggerColliderPrompt = 23,
		NetTriggerColliderOwnership = 24,
		NetTransformTriggerTarget = 25,
		NetGateTransformTriggerTarget = 26,
		NetPlayerActionTriggerTarget = 27,
		NetVisibilityTriggerTarget = 28,
		NetTimerVisibilityTT = 29,
		NetVentTriggerTarget = 30,
		NetElevatorTriggerTarget = 31,
		NetEscapeVanTriggerTarget = 32,
		NetObjectiveTriggerTarget = 33,
		NetDoorTriggerTarget = 34,
		NetLeverTriggerTarget = 35,
		NetDoozerTriggerTarget = 36,
		NetLaserTriggerTarget = 37,
		NetworkPlayerPos = 38,
		NetworkAI = 39,
		NetworkAIPos = 40,
		NetworkMentalState = 41,
		NetworkAlarm = 42,
		NetworkPlayers = 43,
		NetworkMeleeEvent = 44,
		NetworkPlayerAnimEvent = 45,
	}

	/// <summary>
	/// Each set is read and written only under its own lock, so calls from several threads do not
	/// corrupt it.
	/// </summary>
	private static readonly HashSet<LogGroup> s_activeGroups = new HashSet<LogGroup>();
	private static readonly HashSet<LogNetGroup> s_activeNetGroups = new HashSet<LogNetGroup>();
	/// <summary>
	/// Grows by one entry for each distinct text and is never cleared, so texts that differ only in
	/// their arguments each log once.
	/// </summary>
	private static readonly HashSet<string> s_loggedOnce = new HashSet<string>();
	/// <summary>
	/// Found on first use and then cached; if the cached drawer is destroyed, Unity's == null makes
	/// the next call search again.
	/// </summary>
	private static PrimitiveDrawer s_drawer;

	public static bool LogGroupActive(LogGroup group)
	{
		lock (s_activeGroups)
		{
			return s_activeGroups.Contains(group);
		}
	}

	/// <summary>
	/// Adding an active group again or removing an absent one does nothing.
	/// </summary>
	public static void LogGroupActive(LogGroup group, bool active)
	{
		lock (s_activeGroups)
		{
			if (active)
			{
				s_activeGroups.Add(group);
			}
			else
			{
				s_activeGroups.Remove(group);
			}
		}
	}

	public static bool LogNetGroupActive(LogNetGroup group)
	{
		lock (s_activeNetGroups)
		{
			return s_activeNetGroups.Contains(group);
		}
	}

	public static void LogNetGroupActive(LogNetGroup group, bool active)
	{
		lock (s_activeNetGroups)
		{
			if (active)
			{
				s_activeNetGroups.Add(group);
			}
			else
			{
				s_activeNetGroups.Remove(group);
			}
		}
	}

	public static void LogFormat(LogGroup group, string format, params object[] args)
	{
		LogFormat(group, null, format, args);
	}

	public static void LogFormat(LogGroup group, Object context, string format, params object[] args)
	{
		// The group is checked first, so a group that is off builds no log string.
		if (LogGroupActive(group))
		{
			Debug.Log(MakePrefix(group.ToString()) + Format(format, args), context);
		}
	}

	public static void LogFormat(LogNetGroup group, string format, params object[] args)
	{
		LogFormat(group, null, format, args);
	}

	public static void LogFormat(LogNetGroup group, Object context, string format, params object[] args)
	{
		if (LogNetGroupActive(group))
		{
			Debug.Log(MakePrefix(group.ToString()) + Format(format, args), context);
		}
	}

	/// <summary>
	/// Logs the calling method's name and arguments when the group is on.
	/// </summary>
	public static void LogMethod(LogGroup group, params object[] args)
	{
		if (LogGroupActive(group))
		{
			// Frame 2 counted from CallerName: 0 is CallerName, 1 is LogMethod, 2 is the code that
			// called LogMethod.
			Debug.Log(MakePrefix(group.ToString()) + CallerName(2) + "(" + JoinArgs(args) + ")");
		}
	}

	public static void LogMethod(LogNetGroup group, params object[] args)
	{
		if (LogNetGroupActive(group))
		{
			Debug.Log(MakePrefix(group.ToString()) + CallerName(2) + "(" + JoinArgs(args) + ")");
		}
	}

	/// <summary>
	/// Logs the calling file and line when the group is on.
	/// </summary>
	public static void LogLineFile(LogNetGroup group)
	{
		if (LogNetGroupActive(group))
		{
			// Frame 1 is the caller of LogLineFile. Without debug symbols the file name is null
			// and the line number is 0.
			StackFrame frame = new StackFrame(1, true);
			Debug.Log(MakePrefix(group.ToString()) + string.Format("{0} line {1} ({2})", frame.GetFileName(), frame.GetFileLineNumber(), CallerName(2)));
		}
	}

	/// <summary>
	/// Logs each distinct error text once per run, so a fault hit every frame fills no log.
	/// </summary>
	public static void LogErrorFormatOnceOnly(string format, params object[] args)
	{
		LogErrorFormatOnceOnly(null, format, args);
	}

	/// <summary>
	/// The key is the formatted text, so one format with different arguments logs once for each
	/// distinct result.
	/// </summary>
	public static void LogErrorFormatOnceOnly(Object context, string format, params object[] args)
	{
		string text = Format(format, args);
		if (FirstTime(text))
		{
			Debug.LogError(text, context);
		}
	}

	public static void LogWarningFormatOnceOnly(string format, params object[] args)
	{
		string text = Format(format, args);
		if (FirstTime(text))
		{
			Debug.LogWarning(text);
		}
	}

	/// <summary>
	/// E.g. "Gun" gives "[Gun] "; a null or empty prefix gives an empty string.
	/// </summary>
	public static string MakePrefix(string prefix)
	{
		return string.IsNullOrEmpty(prefix) ? string.Empty : ("[" + prefix + "] ");
	}

	public static void PrimitiveDrawerLine(Vector3 from, Vector3 to, Color? colour, float duration)
	{
		// FindObjectOfType runs on every call until a drawer exists; with no drawer in the scene,
		// nothing is drawn.
		if (s_drawer == null)
		{
			s_drawer = Object.FindObjectOfType<PrimitiveDrawer>();
		}
		if (s_drawer != null)
		{
			s_drawer.AddLine(from, to, colour ?? Color.white, duration);
		}
	}

	public static void PrimitiveDrawerCrosshair(Vector3 position, float size, Color? colour, float duration)
	{
		// Each line runs from -size to +size, so its length is 2 * size along that axis.
		Vector3 x = new Vector3(size, 0.0f, 0.0f);
		Vector3 y = new Vector3(0.0f, size, 0.0f);
		Vector3 z = new Vector3(0.0f, 0.0f, size);
		PrimitiveDrawerLine(position - x, position + x, colour, duration);
		PrimitiveDrawerLine(position - y, position + y, colour, duration);
		PrimitiveDrawerLine(position - z, position + z, colour, duration);
	}

	public static void DebugDrawCross(Vector3 position, float size, Color colour, float duration)
	{
		// Two cube diagonals through the point, each of length size * √3; e.g. a size of 2 gives
		// about 3.46.
		Vector3 a = new Vector3(size, size, size) * 0.5f;
		Vector3 b = new Vector3(size, size, -size) * 0.5f;
		Debug.DrawLine(position - a, position + a, colour, duration);
		Debug.DrawLine(position - b, position + b, colour, duration);
	}

	/// <summary>
	/// Draws nothing when the point is further than maxYDelta in height from referenceY; inScene
	/// draws through the PrimitiveDrawer (seen in game) instead of the editor's debug lines.
	/// </summary>
	public static void DebugDrawCross(Vector3 position, Color colour, float size, bool inScene, float maxYDelta, float referenceY)
	{
		// E.g. with maxYDelta 1 and referenceY 0, a point at y 1.5 is not drawn.
		if (Mathf.Abs(position.y - referenceY) > maxYDelta)
		{
			return;
		}
		if (inScene)
		{
			// A duration of 0 shows the lines for a single frame.
			PrimitiveDrawerCrosshair(position, size, colour, 0.0f);
		}
		else
		{
			DebugDrawCross(position, size, colour, 0.0f);
		}
	}

	public static void DebugDrawCrosshair(Vector3 position, float size, Color colour)
	{
		Debug.DrawLine(position - Vector3.right * size, position + Vector3.right * size, colour);
		Debug.DrawLine(position - Vector3.up * size, position + Vector3.up * size, colour);
		Debug.DrawLine(position - Vector3.forward * size, position + Vector3.forward * size, colour);
	}

	public static void DebugDrawSphere(Vector3 centre, float radius, Color colour)
	{
		// Sixteen segments of 22.5° each, drawn as three circles in the XY, XZ and YZ planes.
		const int segments = 16;
		for (int i = 0; i < segments; i++)
		{
			float a0 = (i * Mathf.PI * 2.0f) / segments;
			float a1 = ((i + 1) * Mathf.PI * 2.0f) / segments;
			Vector3 c0 = new Vector3(Mathf.Cos(a0), Mathf.Sin(a0), 0.0f) * radius;
			Vector3 c1 = new Vector3(Mathf.Cos(a1), Mathf.Sin(a1), 0.0f) * radius;
			Debug.DrawLine(centre + c0, centre + c1, colour);
			Debug.DrawLine(centre + new Vector3(c0.x, 0.0f, c0.y), centre + new Vector3(c1.x, 0.0f, c1.y), colour);
			Debug.DrawLine(centre + new Vector3(0.0f, c0.x, c0.y), centre + new Vector3(0.0f, c1.x, c1.y), colour);
		}
	}

	public static void DebugDrawCuboid(Vector3 centre, Vector3 halfExtents, Color colour, float duration)
	{
		// Bits 0, 1 and 2 of the corner index pick +x, +y and +z. Each edge is drawn once, from
		// the corner with that bit clear: 8 × 3 / 2 = 12 edges.
		for (int i = 0; i < 8; i++)
		{
			Vector3 a = Corner(centre, halfExtents, i);
			for (int bit = 1; bit < 8; bit <<= 1)
			{
				if ((i & bit) == 0)
				{
					Debug.DrawLine(a, Corner(centre, halfExtents, i | bit), colour, duration);
				}
			}
		}
	}

	private static Vector3 Corner(Vector3 centre, Vector3 halfExtents, int index)
	{
		return centre + new Vector3((index & 1) != 0 ? halfExtents.x : -halfExtents.x, (index & 2) != 0 ? halfExtents.y : -halfExtents.y, (index & 4) != 0 ? halfExtents.z : -halfExtents.z);
	}

	private static bool FirstTime(string text)
	{
		lock (s_loggedOnce)
		{
			return s_loggedOnce.Add(text);
		}
	}

	private static string Format(string format, object[] args)
	{
		// With no arguments the text is returned as it is, so braces in it are never read as
		// placeholders.
		if (args == null || args.Length == 0)
		{
			return format;
		}
		try
		{
			// A broken format, or fewer arguments than placeholders, falls back to the text
			// followed by the joined arguments instead of throwing.
			return string.Format(format, args);
		}
		catch (System.FormatException)
		{
			return format + " " + JoinArgs(args);
		}
	}

	private static string JoinArgs(object[] args)
	{
		if (args == null)
		{
			return string.Empty;
		}
		string[] parts = new string[args.Length];
		for (int i = 0; i < args.Length; i++)
		{
			parts[i] = (args[i] == null) ? "null" : args[i].ToString();
		}
		return string.Join(", ", parts);
	}

	private static string CallerName(int skipFrames)
	{
		System.Reflection.MethodBase method = new StackFrame(skipFrames, false).GetMethod();
		// The method is null when the stack is not that deep; the name is then "?".
		return (method == null) ? "?" : (method.DeclaringType.Name + "." + method.Name);
	}
}
