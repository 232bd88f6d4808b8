/*
 * Registers with OnGUIOverlord while enabled; its DoSomeGUI callback draws nothing.
 */
using UnityEngine;

public class UI_SafeZoneMarker : MonoBehaviour, IOnGUIUnderling
{
	public GUISkin m_skin;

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
	}
}
