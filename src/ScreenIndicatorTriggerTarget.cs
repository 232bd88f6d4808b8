using System;
using UnityEngine;

/// <summary>
/// Shows or hides off-screen indicators instead of targets' visibility. A proxy item uses the
/// indicators of its final spawned collectable.
/// </summary>
public class ScreenIndicatorTriggerTarget : VisibilityTriggerTarget
{
	public ScreenIndicatorTriggerTarget()
	{
	}

	public override void OnStayTriggerNonEmpty ()
	{
		// While occupied, any target whose indicators disagree with the current state is re-sent.
		// Sending once per target is enough.
		foreach(GameObject go in m_targets)
		{
			if (go != null)
			{
				OffScreenIndicator[] indicators;
				
				ProxyItem proxyItem = go.GetComponent<ProxyItem>();
				
				// Use the tracking indicator transform for the indicator if we are a proxy object
				if (proxyItem != null)
				{
					// Assumes the proxy has already spawned its final collectable.
					indicators = proxyItem.m_FinalSpawnedCollectable.IndicatorsGameObject.GetComponentsInChildren<OffScreenIndicator>(true);
				}
				// fall back
				else
				{
					indicators = go.GetComponentsInChildren<OffScreenIndicator>(true);
				}
				
				if (indicators != null && indicators.Length>0)
				{
					foreach(OffScreenIndicator indy in indicators)
					{
						if (indy.ShowIndicator != m_targetsCurrentActiveState)
						{
							SetVisibilityRPC (go, m_targetsCurrentActiveState);
							break;
						}
					}
				}
			}
			else
			{
				Debug.LogError("[click me] Missing target in list for VisibilityTriggerTarget", this);
			}
		}	
	}
	
	/// <summary>
	/// Only the first indicator of each target is sampled. If some targets no longer match the
	/// expected state, the state flips to follow them. If the targets disagree with each other, an
	/// error is logged and nothing changes.
	/// </summary>
	protected override void CheckAndCatchUpToggleState()
	{
		bool fireyFlag = false;
		bool dousedFlag = false;

		foreach(GameObject go in m_targets)
		{
			if (go != null)
			{
				OffScreenIndicator[] indicators;
				
				ProxyItem proxyItem = go.GetComponent<ProxyItem>();
				
				// Use the tracking indicator transform for the indicator if we are a proxy object
				if (proxyItem != null)
				{
					indicators = proxyItem.m_FinalSpawnedCollectable.IndicatorsGameObject.GetComponentsInChildren<OffScreenIndicator>(true);
				}
				// fall back
				else
				{
					indicators = go.GetComponentsInChildren<OffScreenIndicator>(true);
				}
				
				if (indicators != null && indicators.Length>0)
				{
					foreach(OffScreenIndicator indy in indicators)
					{
						if (indy.ShowIndicator == m_targetsCurrentActiveState)
						{
							dousedFlag = true;
							break;
						}
						else
						{
							fireyFlag = true;
							break;
						}
					}
				}
			}
		}
		
		if (fireyFlag)
		{
			if (dousedFlag)
			{
				Debug.LogError("Toggle trigger has had some of it's targets toggled by somebody else. But not all of them. No way I can recover from this. This needs to be fixed by design.", this);
			}
			else
			{
				m_targetsCurrentActiveState = ! m_targetsCurrentActiveState;
				m_active = ! m_active;
			}
		}
	}

	protected override void SetVisibilityRPC (GameObject go, bool visibleFlag)
	{
		// Without a net view the change applies locally only and is not logged.
		if(m_netView == null)
		{
			SetIndicatorsVisibility(go, visibleFlag, false);
		}
		else
		{
			int nameHash = NetHelpers.GetNameHash(go.name);
			// Both branches currently do the same thing: apply locally, then send to the others.
			if(NetManager.NetOnlineMode)
			{
				// MPNET:
				// if net connection is open and net is connection and we're the master client just set it and send it down to everyone regardless of what the client says
				if(NetManager.isMasterClient && m_netView.name.Contains("AI_Trigger"))
				{
					// Call the authorative function locally
					RPC_SetVisibilityFlag(nameHash, visibleFlag);
					// Send to all other machines
					m_netView.RPC("RPC_SetVisibilityFlag",  NetTargets.Others, nameHash, visibleFlag);
				}
				else
				{
					// Call the authorative function locally
					RPC_SetVisibilityFlag(nameHash, visibleFlag);
					// Send to all other machines
					m_netView.RPC("RPC_SetVisibilityFlag", NetTargets.Others, nameHash, visibleFlag);
				}
			}
			else
				RPC_SetVisibilityFlag(nameHash, visibleFlag);
		}
	}

	/// <summary>
	/// Applies to every target whose name hashes to the same value, so targets with the same name
	/// all change together.
	/// </summary>
	protected override void SetVisibilityFlagRPCImplementation(int goTargetNameHash, bool flag)
	{
		foreach(GameObject go in m_targets)
		{
			if(go != null && NetHelpers.HashMatchesName(go.name, goTargetNameHash))
			{
				SetIndicatorsVisibility(go, flag, true);
			}
		}
	}
	
	private void SetIndicatorsVisibility(GameObject go, bool flag, bool log = false)
	{
		ProxyItem proxyItem = go.GetComponent<ProxyItem>();
		OffScreenIndicator[] indicators;

		// Use the tracking indicator transform for the indicator if we are a proxy object
		if (proxyItem != null)
		{
			indicators = proxyItem.m_FinalSpawnedCollectable.IndicatorsGameObject.GetComponentsInChildren<OffScreenIndicator>(true);
		}
		// fall back
		else
		{
			indicators = go.GetComponentsInChildren<OffScreenIndicator>(true);
		}

		if (indicators != null && indicators.Length>0)
		{
			foreach(OffScreenIndicator indy in indicators)
			{
				if ( indy.ShowIndicator != flag )
				{
					indy.ShowIndicator = flag;
					if(log)
						Debug.LogFormat("SetIndicatorsVisibility: UPDATE : Target {0}  =  Active = {1}", go.name, flag);
				}
			}
		}
	}
}
