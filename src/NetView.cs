/*
 * Wraps the PhotonView on the same GameObject so the rest of the game can read view IDs,
 * ownership, synchronization mode and observed components through one component. Accessors that
 * may run before Awake call HookUp lazily to find the PhotonView. RPCs can go to a group of
 * targets, to the owner of another NetView, or to this view's owner. While the client is
 * disconnected, the group and NetView overloads start a coroutine that checks every 0.1 seconds
 * and sends once connected. Static helpers register or unregister every loaded NetView, inactive
 * ones included, and logging of RPC traffic is switched on by NetConfig.NetPhotonRpcTTY.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

[RequireComponent(typeof(NetShowInfoOfPlayer))]
[RequireComponent(typeof(PhotonView))]
[DisallowMultipleComponent]
public class NetView : NetPhotonSendMonoMessageTarget 
{	
	/// <summary>
	/// Written into ShowInfoOfPlayer.CharacterSize by HookUp.
	/// </summary>
	public const float ShowInfoOfPlayerCharacterSize = 0.25f;
	public const int kInvalidNetworkId = -1;
	
    public NetShowInfoOfPlayer ShowInfoOfPlayer{ get; private set;}
	
	private PhotonView m_PhotonView;
	/// <summary>
	/// Set by the first HookUp call, so the lazy accessors try the lookup only once, even if no
	/// PhotonView was found.
	/// </summary>
	private bool m_hookedUp;
	/// <summary>
	/// Name kept while NetManager.NetOnlineMode is false; ownerName prefers it offline and falls
	/// back to it online when the player's name is empty.
	/// </summary>
	private string m_offlineOwnerName = string.Empty;

	#region Core behaviour

	public void Awake()
	{
		HookUp();
	}

	/// <summary>
	/// Caches both required components; it can run before Awake when an accessor needs the
	/// PhotonView early. The info display always starts disabled.
	/// </summary>
	public void HookUp()
	{
		m_PhotonView = GetComponent<PhotonView>();
		ShowInfoOfPlayer = GetComponent<NetShowInfoOfPlayer>();
		m_hookedUp = true;
		
		if(m_PhotonView == null)
		{
			Debug.LogError(string.Format("NetView: Failed to locate PhotonView on Component {0} of type {1}", name, GetType().ToString()), this);
		}
		
		if(ShowInfoOfPlayer != null)
		{
			ShowInfoOfPlayer.CharacterSize = ShowInfoOfPlayerCharacterSize;
			ShowInfoOfPlayer.enabled = false;
		}
	}

	private void RemoveRPCs()
	{
		if(m_PhotonView != null)
		{
			PhotonNetwork.RemoveRPCs(m_PhotonView);
		}
	}
	#endregion Core behaviour
	
	#region View ID
    /// <summary>
    /// Returns 0, not kInvalidNetworkId, when no PhotonView exists.
    /// </summary>
    public int netViewID
	{
        get
        {
			int id = 0;
			
			if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
			if(m_PhotonView != null)
			{
				id = m_PhotonView.viewID;
			}
			
			return id;
        }

        set
        {
			if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetViewID))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetViewID, "netViewID.set - {0} = {1}", this.GetComponentPath('|'), value);
			}
			
			if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
			if(m_PhotonView != null)
			{
				m_PhotonView.viewID = value;
			}
        }
	}

	/// <summary>
	/// Gives null when no PhotonView has that ID or when its GameObject lacks a T.
	/// </summary>
	public static T Find<T>(int viewID) where T : Component
	{
		T component = null;
		
		var pv = PhotonView.Find(viewID);
		if(pv != null)
		{
			component = pv.GetComponent<T>();
		}
		
		return component;
	}
	
	#endregion IDs
	
	#region Send to targets
	
	/// <summary>
	/// For parameters (3, "a") the builder goes "{ " → "{ 3 " → "{ 3 , a" → "{ 3 , a }"; a null or
	/// empty array gives "{  }".
	/// </summary>
	private string parametersToString(params object[] parameters)
    {
        StringBuilder sb = new StringBuilder("{ ", 256);

        if (parameters != null)
        {
			int len = parameters.Length;
            if(len > 0)
			{
				sb.AppendFormat("{0} ", parameters[0].ToString());
				for (int i = 1; i < len; i++)
				{
					sb.AppendFormat(", {0}", parameters[i].ToString());
				}
			}
		}
        sb.Append(" }");

        return sb.ToString();
    }
	
	/// <summary>
	/// The cast maps NetTargets onto PhotonTargets by numeric value, so the two enums must keep
	/// matching values. When connected without a PhotonView the call is dropped silently; when
	/// offline it is deferred, and the coroutine re-enters this overload once connected.
	/// </summary>
	public void RPC(string methodName, NetTargets target, params object[] parameters)
    {
        if (PhotonNetwork.connected)
        {
			if(m_PhotonView != null)
			{
				if(NetConfig.NetPhotonRpcTTY)
				{
					DebugLogRPC("NetView.RPC", methodName, target.ToString(), parameters);
				}
				
				m_PhotonView.RPC(methodName, (PhotonTargets)target, parameters);
			}
        }
        else
        {
			StartCoroutine(SendRPCWhenConnected(methodName, target, parameters));
        }
    }
	
	/// <summary>
	/// Sends to the target's owner while that owner is active, otherwise to the master client. When
	/// offline, the owner ID is captured now, so a later change of owner does not redirect the
	/// deferred call.
	/// </summary>
	public void RPC(string methodName, NetView target, params object[] parameters)
    {
        if (PhotonNetwork.connected)
        {
			if(m_PhotonView != null)
			{
				if(NetConfig.NetPhotonRpcTTY)
				{
					DebugLogRPC("NetView.RPC3", methodName, target.ToString(), parameters);
				}
				
				if(target.isOwnerActive)
				{
					m_PhotonView.RPC(methodName, target.photonView.owner, parameters);
				}
				else
				{
					m_PhotonView.RPC(methodName, PhotonNetwork.masterClient, parameters);
				}
			}
        }
		else
        {
			if(target.isOwnerActive)
			{
				StartCoroutine(SendRPCWhenConnected(methodName, target.photonView.ownerId, parameters));
			}
			else
			{
				// PhotonNetwork.masterClient is read now if already set; otherwise the call waits
				// for the connection and then goes to the master client.
				if(PhotonNetwork.masterClient != null)
				{
					StartCoroutine(SendRPCWhenConnected(methodName, PhotonNetwork.masterClient.ID, parameters));
				}
				else
				{
					StartCoroutine(SendRPCWhenConnected(methodName, NetTargets.MasterClient, parameters));
				}
			}
        }
    }

	/// <summary>
	/// The do-while waits at least one 0.1 s step even when already connected. After connecting,
	/// the player is looked up again by ID, and if that player has left, only an error is logged.
	/// </summary>
	private IEnumerator SendRPCWhenConnected(string methodName, int targetID, params object[] parameters)
	{
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected, "SendRPCWhenConnected - delaying {0}", methodName);
		}
		
		do
		{
			// Effectively give control back to Update with a delay
			yield return new WaitForSeconds(0.1f);
		} while(!PhotonNetwork.connected);
		
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected, "SendRPCWhenConnected - Now connected. Executing {0}", methodName);
		}
		
		var target = PhotonPlayer.Find(targetID);
		if(target != null)
		{
			m_PhotonView.RPC(methodName, target, parameters);
		}
		else
		{
			Debug.LogErrorFormat("SendRPCWhenConnected - failed to locate PhotonPlayer with id {0}", targetID);
		}
	}

	/// <summary>
	/// Calls the public overload again after the wait, so the send passes through its connected
	/// branch.
	/// </summary>
	private IEnumerator SendRPCWhenConnected(string methodName, NetTargets target, params object[] parameters)
	{
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected, "SendRPCWhenConnected - delaying {0}", methodName);
		}
		
		do
		{
			// Effectively give control back to Update with a delay
			yield return new WaitForSeconds(0.1f);
		} while(!PhotonNetwork.connected);
		
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetSendRpcWhenConnected, "SendRPCWhenConnected - Now connected. Executing {0}", methodName);
		}
		
		RPC(methodName, target, parameters);
	}

	// Use this for targeting the owner of this view.
	public void RPC(string methodName, params object[] parameters)
    {
        // Does nothing without a PhotonView; when the owner is null, nothing is sent and the call
        // is only logged.
        if (m_PhotonView != null)
        {
			var target = m_PhotonView.owner;
			if(target != null)
			{
				if(NetConfig.NetPhotonRpcTTY)
				{
					DebugLogRPC("NetView.RPC2", methodName, target.ToString(), parameters);
				}
				
				m_PhotonView.RPC(methodName, target, parameters);
			}
			else if(NetConfig.NetPhotonRpcTTY)
			{
				// target is null
				DebugLogRPC("NetView.RPC2", methodName, "null", parameters);
			}
        }
    }

	
	#endregion Send to targets
	
	#region Receive from targets
	
	/// <summary>
	/// Expects the array as [view ID, method name, parameter array] and logs only entries whose
	/// view ID matches this view; it executes nothing itself.
	/// </summary>
	public void OnExecuteRPC(object[] methodNameAndParameters)
    {
		if(NetConfig.NetPhotonRpcTTY)
		{
			if(methodNameAndParameters.Length == 3)
			{
				int viewId = (int)methodNameAndParameters[0];

				if(viewId == netViewID)
				{
					var methodName = methodNameAndParameters[1] as string;
					var parameters = methodNameAndParameters[2] as object[];
					
					DebugLogRPC("NetView.OnExecuteRPC", methodName, null, parameters);
				}
			}
		}
	}	
	
	/// <summary>
	/// RPC_AnimationStateChanged calls with two parameters show the first one, a byte NetAnimID, as
	/// an animation name found by reverse lookup. Any exception is caught and logged so that
	/// logging cannot stop the caller's send.
	/// </summary>
	private void DebugLogRPC(string prefix, string methodName, string target, params object[] parameters)
	{
		try
		{
			if(methodName != null)
			{
				if(((parameters.Length == 2) && (methodName.StartsWith("RPC_AnimationStateChanged"))))
				{
					byte netAnimID = (byte)parameters[0];
					int aiID = AnimationID.ReverseNetIDLookup((AnimationID.NetAnimID)netAnimID);
					var animName = AnimationID.ReverseLookup(aiID);

					var paramAnimNetID_String = parameters[1].ToString();
				
					if(string.IsNullOrEmpty(target))
					{
						Debug.Log(((string.Format("{0}methodName = '{1}',parameters = {{ {2} , {3} }}", DebugHelpers.MakePrefix(prefix), methodName, animName, paramAnimNetID_String))), gameObject);
					}
					else
					{
						Debug.Log(((string.Format("{0}methodName = '{1}', target = {2}, parameters = {{ {3} , {4} }}", new object[]{DebugHelpers.MakePrefix(prefix), methodName, target, animName, paramAnimNetID_String}))), gameObject);
					}
				}
				else if(string.IsNullOrEmpty(target))
				{
					Debug.Log((string.Format("{0}methodName = '{1}', parameters = {2}", DebugHelpers.MakePrefix(prefix), methodName, parametersToString(parameters))), gameObject);
				}
				else
				{
					Debug.Log((string.Format("{0}methodName = '{1}', target = {2}, parameters = {3}", DebugHelpers.MakePrefix(prefix), methodName, target, parametersToString(parameters))), gameObject);
				}
			}
		}
		catch (System.Exception _e) 
		{
			Debug.LogException(_e);
		}
	}
		
	#endregion Receive from targets
	
	#region Ownership

	/// <summary>
	/// This property and the two below it return false when no PhotonView is cached, and none of
	/// them calls HookUp.
	/// </summary>
	public bool isMine 
	{ 
		get
		{
			var mine = false;
			
			if(m_PhotonView != null)
			{
				mine = m_PhotonView.isMine;
			}
			
			return mine;
		}
	}
	
    public bool isSceneView
    {
        get
        {
			var scene = false;
			
			if(m_PhotonView != null)
			{
				scene = m_PhotonView.isSceneView;
			}
			
			return scene;
        }
    }
	
	public bool isOwnerActive
	{
		get
		{
			var active = false;
			
			if(m_PhotonView != null)
			{
				active = m_PhotonView.isOwnerActive;
			}
			
			return active;
		}
	}
	
	/// <summary>
	/// False when there is no PhotonView or no owner.
	/// </summary>
	public bool isOwnerTheMasterClient
	{
		get
		{
			var isMasterClient = false;
			
			if(m_PhotonView != null)
			{
				var owner = m_PhotonView.owner;
				if(owner != null)
				{
					isMasterClient = (PhotonNetwork.masterClient == owner);
				}
			}
			
			return isMasterClient;
		}
	}
	
	/// <summary>
	/// Gives "Scene" for scene views, otherwise "[ownerId] name", e.g. "[2] &lt;no playername
	/// set&gt;" when the owner's name is empty; it is empty without a PhotonView.
	/// </summary>
	public string ownerInfo
	{
		get
		{
			string info = string.Empty;
			
			if(m_PhotonView != null)
			{
				if(m_PhotonView.isSceneView)
				{
					info = "Scene";
				}
				else
				{
					var owner = m_PhotonView.owner;
					string name = (owner != null) ? owner.name : "<no PhotonPlayer found>";
					if(string.IsNullOrEmpty(name))
					{
						name = "<no playername set>";
					}
					
					info = string.Format("[{0}] {1}", m_PhotonView.ownerId, name);
				}	
			}
			
			return info;
		}
	}

#region Owner

	/// <summary>
	/// Empty unless both an owner and its name are non-null. Online mode prefers the player's name
	/// and offline mode prefers the local name, each falling back to the other.
	/// </summary>
	public string ownerName 
	{ 
		get
		{
			var name = string.Empty;
			
			if(m_PhotonView != null)
			{
				var owner = m_PhotonView.owner;
				if(owner != null && owner.name !=null)
				{
					if(NetManager.NetOnlineMode)
					{
						name = !string.IsNullOrEmpty(owner.name) ? owner.name : m_offlineOwnerName;
					}
					else
					{
						name = !string.IsNullOrEmpty(m_offlineOwnerName) ? m_offlineOwnerName : owner.name;
					}
				}
			}
			
			return name;
		}		
		
		// Only the client that owns the view can rename it: online the name goes onto the
		// PhotonPlayer, offline it is stored locally.
		set
		{
			if(m_PhotonView != null)
			{
				var owner = m_PhotonView.owner;
				if(owner != null && isMine)
				{
					if(NetManager.NetOnlineMode)
					{
						owner.name = value;
					}
					else
					{
						m_offlineOwnerName = value;
					}
				}	
			}
		}
	}
	
#endregion Owner
	
#region Register / Unregister
	
	public void EnsureRegistered()
	{
		if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
		if(m_PhotonView != null)
		{
			m_PhotonView.EnsureRegistered();
		}
	}

	public void EnsureUnregistered()
	{
		if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
		if(m_PhotonView != null)
		{
			m_PhotonView.EnsureUnregistered();
		}
	}

	/// <summary>
	/// Resets the view sub-ID counter before registering. The hide-flag test uses exact equality,
	/// so objects that carry those flags combined with others are still registered.
	/// </summary>
	public static void EnsureInactiveViewsAreRegistered()
	{
		PhotonNetwork.ResetLastUsedViewSubId();
		
		foreach (var view in Resources.FindObjectsOfTypeAll<NetView>())
		{
			var go = view.gameObject;
			if(go != null)
			{
				if((go.hideFlags == HideFlags.NotEditable)
					|| (go.hideFlags == HideFlags.HideAndDontSave))
				{
					continue;	
				}
				
				view.EnsureRegistered();
			}
		}
	}

	/// <summary>
	/// The same scan as the register pass, without the sub-ID reset.
	/// </summary>
	public static void EnsureInactiveViewsAreUnregistered()
	{
		foreach (var view in Resources.FindObjectsOfTypeAll<NetView>())
		{
			var go = view.gameObject;
			if(go != null)
			{
				if((go.hideFlags == HideFlags.NotEditable)
					|| (go.hideFlags == HideFlags.HideAndDontSave))
				{
					continue;	
				}
				if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetPhotonViewList))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetPhotonViewList, "UnregisterViews - go.name = {0}", go.name);
				}
				
				view.EnsureUnregistered();
			}
		}
	}

#endregion Register / Unregister
	
#region Observed components

	public void AddToObservedComponents(Component c)
	{
		if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
		if(m_PhotonView != null)
		{
			// Replacing a null list means the following check always passes.
			if(m_PhotonView.ObservedComponents == null)
			{
				m_PhotonView.ObservedComponents = new List<Component>();
			}
			
			if(m_PhotonView.ObservedComponents != null)
			{
				// Auto observed component set to '_autoObservedTransform' in PhotonView awake.
				// We want component '0' to be spare for this always.
				if((m_PhotonView.ObservedComponents.Count > 0) && (m_PhotonView.ObservedComponents[0] == null))
				{
					m_PhotonView.ObservedComponents[0] = c;
				}
				else
				{
					m_PhotonView.ObservedComponents.Add(c);
				}
			}
		}
	}
	
#endregion Observed components
	
#region Synchronization Mode
	
	/// <summary>
	/// Reads Off when no PhotonView exists; both directions cast by numeric value between the two
	/// enums.
	/// </summary>
	public NetViewSynchronization NetViewSynchronization
	{
		get
		{
			if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
			if(m_PhotonView != null)
			{
				return (NetViewSynchronization)m_PhotonView.synchronization;	
			}
		
			return NetViewSynchronization.Off;
		}
			
		set
		{
			if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
			if(m_PhotonView != null)
			{
				m_PhotonView.synchronization = (ViewSynchronization)value;
			}
		}
	}
	#endregion Synchronization Mode
	
#region Transfer Ownership
	
	internal void RequestOwnership()
	{
		if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
		
		// Asks only when this client is not already the owner.
		if(m_PhotonView != null && !m_PhotonView.isMine)
		{
			m_PhotonView.RequestOwnership();
		}
	}

	/// <summary>
	/// With MAX_VIEW_IDS of 1000, for example, view 2003 maps to owner 2 through integer division.
	/// </summary>
	public static int NetViewIDToOwnerID(int netViewID)
	{
		// Thanks to how genertion, the AllocatedPhotonViewIdStartValue and MAX works, we simply have to divide the
		// netViewID by the max view of net ID per owner.
		return netViewID / PhotonNetwork.MAX_VIEW_IDS;
	}

	internal void TransferOwnership(int newOwnerId)
	{
		if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
		
		if(m_PhotonView != null)
		{
			// A transfer to the current owner is skipped.
			if(m_PhotonView.OwnerActorNr != newOwnerId)
			{
				m_PhotonView.TransferOwnership(newOwnerId);
			}
		}
	}
	
	/// <summary>
	/// This property and OwnerActorNr return 0 when no PhotonView can be found.
	/// </summary>
	public int CreatorActorNr
	{
		get 
		{ 
			int creatorActorNr = 0; 
			if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
			if(m_PhotonView != null)
			{
				creatorActorNr = m_PhotonView.CreatorActorNr;
			}
			
			return creatorActorNr;
		}
	}
	
	public int OwnerActorNr
	{
		get 
		{ 
			int ownerActorNr = 0; 
			if(m_PhotonView == null && !m_hookedUp) { HookUp(); }
			if(m_PhotonView != null)
			{
				ownerActorNr = m_PhotonView.OwnerActorNr;
			}
			
			return ownerActorNr;
		}
	}
#endregion Transfer Ownership
#endregion Ownership
}
