/*
 * On Start, after the base start, logs that offline mode is on and calls
 * NetConfig.SetNetOfflineMode; its GUI and cache methods are empty.
 */
using UnityEngine;

public class DebugOverlays : GenericDeterministicUpdateObject, IOnGUIUnderling
{
	public override bool DoUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoLateUpdate
	{
		get
		{
			return false;
		}
	}

	public override bool DoFixedUpdate
	{
		get
		{
			return false;
		}
	}

	protected override void Start()
	{
		base.Start();
		Debug.Log("DebugOption : OFFLINE ENABLED");
		NetConfig.SetNetOfflineMode();
	}

	public void DoSomeGUI()
	{
	}

	public static void PrePopulateDebugOverlayFlagsCache()
	{
	}
}
