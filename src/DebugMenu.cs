/*
 * Declares compile-time debug switches, all false, plus empty health-listener, overlay GUI and
 * static setter methods, with all three update flags returning false.
 */
using UnityEngine;

public class DebugMenu : GenericDeterministicUpdateObject, IHealthListener, IFinalOverlayGUIUnderling
{
	/// <summary>
	/// As const fields these values are inlined into callers at compile time, so changing one needs
	/// a rebuild of every assembly that reads them.
	/// </summary>
	public const bool DebugMenuActive = false;
	public const bool DisableHUD = false;
	public const bool UnlimitedAmmo = false;
	public const bool UnlockAll = false;
	public const bool m_NoDoorclip = false;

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

	void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime, DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
	{
	}

	public static void SetUnlimitedAmmo(bool value)
	{
	}

	public static void SetUnlockAll(bool value)
	{
	}

	public void DoSomeOverlayGUI()
	{
	}
}
