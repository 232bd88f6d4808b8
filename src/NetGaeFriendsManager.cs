/*
 * Keeps a player's Steam friends in step with a friends list held on a game server, over HTTP with
 * JSON replies. A login success creates a per-platform record and downloads the server list. The
 * reply replaces the record's server list and fills its cached list only if that list is still
 * empty. Once the cache is ready and a login player exists, each frame's update reads Steam's
 * immediate friends once and diffs them against the cache into an add queue and a removal queue.
 * It then sends queued POST and DELETE requests one at a time, gated by
 * m_serverFriendsOperationActive. Add and delete replies merge into or prune the server list,
 * never the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/// <summary>
/// Single instance reached through Instance. The Steam sync in DUOUpdate and the login handler both
/// work on the record for NetGaeConfig.PlatformSteam.
/// </summary>
public class NetGaeFriendsManager : GenericDeterministicUpdateObject
{
	/// <summary>
	/// The three coroutines pass the platform string they were started with, not the one in the
	/// server reply, so GetPlatformFriendsList finds the record that started the request.
	/// </summary>
	public delegate void OnAddFriendsCallback(string platform, List<NetGaeFriend> friendsList);
	public delegate void OnGetFriendsListCallback(string platform,  List<NetGaeFriend> friendsList);
	public delegate void OnDeleteFriendsCallback(string platform,  List<NetGaeFriend> friendsList);
	
	/// <summary>
	/// One friend entry. Entries built from Steam hold the Steam ID text in FriendName and a fixed
	/// placeholder in FriendsId. The diff methods compare only FriendName, while the add and delete
	/// reply handlers match on both FriendsId and FriendName.
	/// </summary>
	public class NetGaeFriend
	{
		private string m_friendsname="";
		private string m_friendsId="";
		private string m_platform="";
		
		public string FriendName { get { return this.m_friendsname; } 	set { this.m_friendsname = value; } }
		public string FriendsId { get { return this.m_friendsId; } 		set { this.m_friendsId = value; } }
		public string Platform { get { return this.m_platform; } 		set { this.m_platform = value; } }

		public NetGaeFriend(string friendname, string friendkey, string platform)
		{
			this.m_friendsname = friendname;
			this.m_friendsId = friendkey;
			this.m_platform = platform;
		}
	}
	
	/// <summary>
	/// Per-platform pair of lists. The server list is rebuilt on every download and then patched by
	/// add and delete replies. The cached list is filled once, from the first download that finds
	/// it empty, and is the baseline that Steam friends are diffed against.
	/// </summary>
	public class NetGaePlayerFriends
	{
		private string m_platform = "";
		// Server Friends List
		private bool m_serverFriendsListReady = false;
		/// <summary>
		/// Never reassigned after construction, so callers holding ServerFriendsList see later
		/// clears and updates in place.
		/// </summary>
		private List<NetGaeFriend> m_serverFriends;	 
		// Cached Friends List
		private List<NetGaeFriend> m_cachedFriends;	 
		/// <summary>
		/// Becomes true only when a download seeds the cache, even with zero entries. DUOUpdate
		/// waits on this before it diffs the Steam friends.
		/// </summary>
		private bool m_cachedFriendsListReady = false;
		
		public string Platform { get { return this.m_platform; } 		set { this.m_platform = value; } }
		
		// Server List
		public List<NetGaeFriend> ServerFriendsList { get { return this.m_serverFriends; } }
		public bool ServerFriendsListReady { get { return this.m_serverFriendsListReady; } set { this.m_serverFriendsListReady = value; } }
		// Cached List
		public List<NetGaeFriend> CachedFriendsList { get { return this.m_cachedFriends; } }
		public bool CachedFriendsListReady { get { return this.m_cachedFriendsListReady; } set { this.m_cachedFriendsListReady = value; } }
		
		/// <summary>
		/// Both lists start empty but non-null, so the callbacks can Clear and Add without null
		/// checks.
		/// </summary>
		public NetGaePlayerFriends(string platform)
		{
			this.m_platform = platform;
			this.m_serverFriends = new List<NetGaeFriend>();
			this.m_cachedFriends = new List<NetGaeFriend>();
		}
	}
	
	// Login
	private bool m_gotFriendsListFromPlatformOS = false;
	private NetGaeLeaderboardManager.LeaderboardView m_lbLoginTable;
	
	// New Friends Control
	private List<NetGaeFriend> m_existingOSFriendsList = new List<NetGaeFriend>();
	
	// External Control
	static private NetGaeFriendsManager _instance = null;

	// Server Friend Update
	private bool 				m_serverFriendsOperationActive = false;    
	/// <summary>
	/// Next position to send in m_serverLostFriendsList. Reset to 0 whenever that queue is rebuilt
	/// or fully sent.
	/// </summary>
	private int 				m_serverLostFriendRequestIndex;
	private List<NetGaeFriend> 	m_serverLostFriendsList = new List<NetGaeFriend>();
	/// <summary>
	/// Next position to send in m_serverAddFriendsList, with the same reset rules as the removal
	/// index.
	/// </summary>
	private int 				m_serverAddFriendsRequestIndex;
	private List<NetGaeFriend> 	m_serverAddFriendsList = new List<NetGaeFriend>();
	
	// Platform Friends
	private List<NetGaePlayerFriends> 	m_platformFriendsList = new List<NetGaePlayerFriends>();
	
	/// <summary>
	/// Only the per-frame update is requested; fixed and late updates are turned off.
	/// </summary>
	override public bool DoUpdate { 	get { return true; } }
	override public bool DoFixedUpdate{ get { return false; } }
	override public bool DoLateUpdate { get { return false; } }

    static public NetGaeFriendsManager Instance { get { return _instance; } }

	protected override void Awake()
	{
		base.Awake();
		
		// A second manager throws here before it can overwrite _instance, so Instance keeps
		// referring to the first one.
		if (_instance != null)
		{
			throw new Exception("You cannot have multiple managers");
		}
		
		_instance = this;
	}
	
	/// <summary>
	/// Subscribing in OnEnable and unsubscribing in OnDisable means a disabled manager does not
	/// react to logins.
	/// </summary>
	protected override void OnEnable ()
	{
		base.OnEnable();
		
		NetGaeLoginManager.OnLoginSuccess += HandleOnLoginSuccess;
	}
	
	protected override void OnDisable ()
	{
		NetGaeLoginManager.OnLoginSuccess -= HandleOnLoginSuccess;
		
		base.OnDisable ();
	}
	
	/// <summary>
	/// Runs in two phases. First, a one-time diff of Steam friends against the cached server list.
	/// Then, on each later frame, at most one queued add or delete request is started.
	/// </summary>
	public override void DUOUpdate()
	{
		base.DUOUpdate();
		
		// Every lookup in this method is keyed by this platform string, which must match the one
		// used by HandleOnLoginSuccess.
		string PlatformSteamString = NetGaeConfig.PlatformSteam;
		
		if(m_gotFriendsListFromPlatformOS == false)
		{
			// The record is null until a login success creates it, and the cache is not ready
			// until the first download returns. Both GetPlatformFriendsList checks must pass
			// before the Steam friends are read.
			if (m_gotFriendsListFromPlatformOS == false 
				&& GetPlatformFriendsList(PlatformSteamString) != null && GetPlatformFriendsList(PlatformSteamString).CachedFriendsListReady
				&& NetGaeLoginManager.Instance.GaeLoginPlayerList.Count>0)
			{
				// Set before the Steam query so the diff runs only once. Nothing in this class
				// sets it back to false.
				m_gotFriendsListFromPlatformOS = true;
				
				// get steam friends list
				int friendCount = Steamworks.SteamFriends.GetFriendCount (Steamworks.EFriendFlags.k_EFriendFlagImmediate);
				
				// Friends are read by index, from 0 to GetFriendCount minus 1, using the same
				// immediate-friend flag for both calls.
				for(int i=0;i<friendCount;i++)
				{
					Steamworks.CSteamID authID = Steamworks.SteamFriends.GetFriendByIndex(i, Steamworks.EFriendFlags.k_EFriendFlagImmediate);
					// The ID's string form becomes the friend's name. It is the value diffed
					// against cached names and sent to the server.
					string friendID = authID.ToString();
					
					// filter player from friends
					if(NetGaeLoginManager.Instance.GetLoginName != friendID)
					{
						// The placeholder id is never compared by the diff methods, which match
						// only on FriendName.
						NetGaeFriend friend = new NetGaeFriend(friendID, "Undefined_at_point", PlatformSteamString);
						m_existingOSFriendsList.Add(friend);
					}
				}
				
				// Add Missing Platform Friends in server
				UpdatePlatformFriends(PlatformSteamString, m_existingOSFriendsList);
				
				// Remove Missing Platform Friends in server
				RemovePlatformFriends(PlatformSteamString, m_existingOSFriendsList);
			}
		}

		// Sending phase: runs on every frame after the diff, even when both queues are empty.
		if(m_gotFriendsListFromPlatformOS)
		{
			if (m_serverAddFriendsList.Count > 0 || m_serverLostFriendsList.Count>0)
			{
				// At most one request is in flight. m_serverFriendsOperationActive is cleared once
				// an add or delete reply arrives, even a failed one. The add queue is checked first each frame, so
				// every add is sent before the first delete.
				if (m_serverAddFriendsList.Count > 0 
					&& m_serverAddFriendsRequestIndex < m_serverAddFriendsList.Count 
					&& m_serverFriendsOperationActive == false)
				{
					// Reads the entry at the current index. The index check in the condition keeps
					// this in range.
					NetGaeFriend friend = m_serverAddFriendsList[m_serverAddFriendsRequestIndex];
					
					// The friend name is passed as both the name and the password argument.
					AddNewPlayerFriend(friend.Platform, friend.FriendName, friend.FriendName);
					
					m_serverAddFriendsRequestIndex++;
					m_serverFriendsOperationActive = true;
					
					// After the last entry is sent, the queue is emptied and the index reset. With
					// three adds queued, frames send indexes 0, 1 and 2, then the index reaches 3
					// and the queue clears.
					if (m_serverAddFriendsRequestIndex >= m_serverAddFriendsList.Count)
					{
						m_serverAddFriendsList.Clear();
						m_serverAddFriendsRequestIndex = 0;
					}
				}
				
				if (m_serverLostFriendsList.Count > 0
					&& m_serverLostFriendRequestIndex < m_serverLostFriendsList.Count
					&& m_serverFriendsOperationActive==false)
				{
					// Reached only when no add is queued or in flight, because the add branch sets
					// the flag first.
					NetGaeFriend friend = m_serverLostFriendsList[m_serverLostFriendRequestIndex];
					
					DeleteExistingPlayerFriend(friend.Platform,friend.FriendName);
					
					m_serverLostFriendRequestIndex++;
					m_serverFriendsOperationActive = true;
					
					// Emptied and reset once the last removal is sent, the same way as the add
					// queue.
					if (m_serverLostFriendRequestIndex >= m_serverLostFriendsList.Count)
					{
						m_serverLostFriendsList.Clear();
						m_serverLostFriendRequestIndex = 0;
					}
				}	
			}
		}
	}
	
	/// <summary>
	/// The record is created before the download starts, because OnFriendsListServerCallback
	/// ignores replies for platforms without a record.
	/// </summary>
	private void HandleOnLoginSuccess (object sender, EventArgs args)
	{
		AddPlatformFriends(NetGaeConfig.PlatformSteam);
		
		DownloadFriendsList(NetGaeConfig.PlatformSteam);
	}
	
	/// <summary>
	/// Rebuilds the add queue from scratch: each Steam friend whose FriendName matches no cached
	/// FriendName is queued. Example: Steam friends A, B, C and cache B queue A and C. Requires a
	/// record for platformname, because a null lookup would throw on CachedFriendsList. Always
	/// returns false.
	/// </summary>
	public bool UpdatePlatformFriends(string platformname, List<NetGaeFriend> osFriendsList)
	{
		List<NetGaeFriend> cachedFriendsList = GetPlatformFriendsList(platformname).CachedFriendsList;
		
		m_serverAddFriendsList.Clear();
		
		m_serverAddFriendsRequestIndex = 0;
		
		// Update friends in platform os
		int osFriendsListCount = osFriendsList.Count;
		// Counts are taken once. Neither list is changed during the nested loops.
		int cachedFriendsListCount = cachedFriendsList.Count;
		
		for(int i=0;i<osFriendsListCount;i++)
		{
			// Starts true and is cleared on a match, so true here means the friend is missing from
			// the cache.
			bool friendIsInList = true;
			string osFriendName = osFriendsList[i].FriendName;
			
			for(int j=0;j<cachedFriendsListCount;j++)
			{
				string serverFriendName = cachedFriendsList[j].FriendName;
				
				// Exact, case-sensitive string match, as string.Equals does by default.
				if(serverFriendName.Equals(osFriendName))
				{
					friendIsInList = false;
					break;
				}
			}
			
			if( friendIsInList)
			{
				if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends,"AddPlatformFriends : Add New Friend platform={0} friendsname={1}",platformname,osFriendName);
				}
				
				// The name is also used as the id, because Steam entries carry no server id.
				NetGaeFriend newFriend = new NetGaeFriend(osFriendName, osFriendName, platformname);
				m_serverAddFriendsList.Add(newFriend);
			}
		}

		return false;
	}
	
	/// <summary>
	/// Mirror of UpdatePlatformFriends: it rebuilds the removal queue with each cached entry whose
	/// FriendName is absent from the Steam list. Example: cache B, D and Steam A, B, C queue D. It
	/// has the same precondition that a record must exist, and it always returns false.
	/// </summary>
	public bool RemovePlatformFriends(string platformname, List<NetGaeFriend> osFriendsList)
	{
		List<NetGaeFriend> cachedFriendsList = GetPlatformFriendsList(platformname).CachedFriendsList;
		
		m_serverLostFriendsList.Clear();
		
		m_serverLostFriendRequestIndex = 0;
		
		// Update friends in platform os
		int osFriendsListCount = osFriendsList.Count;
		int cachedFriendsListCount = cachedFriendsList.Count;
		
		for(int j=0;j<cachedFriendsListCount;j++)
		{
			// get friend data
			NetGaeFriend cachedFriend = cachedFriendsList[j];
			string serverFriendName = cachedFriendsList[j].FriendName;

			// True after the inner loop means no Steam friend has this cached name.
			bool friendIsInList = true;
			
			for(int i=0;i<osFriendsListCount;i++)
			{
				string osFriendName = osFriendsList[i].FriendName;
				
				if(serverFriendName.Equals(osFriendName))
				{
					friendIsInList = false;
					break;
				}
			}
			
			if( friendIsInList)
			{
				if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends,"RemovePlatformFriends : Remove Friend platform={0} friendsname={1}",platformname,cachedFriend.FriendName);
				}
			
				// Copies the cached entry, keeping its server id, so later changes to the cache do
				// not affect the queued request.
				NetGaeFriend newFriend = new NetGaeFriend(cachedFriend.FriendName, cachedFriend.FriendsId, cachedFriend.Platform);
				m_serverLostFriendsList.Add(newFriend);
			}
		}

		return false;
	}
	
	// platform 
	public NetGaePlayerFriends AddPlatformFriends(string platformname)
	{
		NetGaePlayerFriends platformFriends = GetPlatformFriendsList(platformname);
		
		if(platformFriends == null)
		{
			if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends,"AddPlatformFriends : Friends for platform: {0}",platformname);
			}
			
			NetGaePlayerFriends newPlatformFriends = new NetGaePlayerFriends(platformname);   
			m_platformFriendsList.Add(newPlatformFriends);
			// This is the record just appended, the same object as newPlatformFriends.
			return m_platformFriendsList[m_platformFriendsList.Count-1];
		}
		else
		{
			return platformFriends;
		}
	}
	
	/// <summary>
	/// Linear search by exact platform string. Returns the first match, or null when no record
	/// exists.
	/// </summary>
	public NetGaePlayerFriends GetPlatformFriendsList(string platformname)
	{
		for(int i=0; i<m_platformFriendsList.Count;i++)
		{
			if(m_platformFriendsList[i].Platform.Equals(platformname))
			{
				return m_platformFriendsList[i];
			}
			
		}
		
		return null;
	}
	
	/// <summary>
	/// Handles a completed download. It replaces the server list with copies of the reply, and
	/// seeds the cached list only when the cache is empty. Later downloads leave the cache as it
	/// is. Replies for platforms without a record are dropped.
	/// </summary>
	public void OnFriendsListServerCallback(string platform, List<NetGaeFriend> dlFriendsList)
	{
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "OnFriendsListCompleteCallback : platform: {0} friends: {1}",platform,dlFriendsList.Count);
		}
		// update platform list
		NetGaePlayerFriends friends = GetPlatformFriendsList(platform);
		
		if(friends != null)
		{
			if(dlFriendsList.Count >= 0)
			{
				int localFriendsIndex;
				int localFriendsCount = dlFriendsList.Count;
				
				// update server friends
				friends.ServerFriendsListReady = false;
				
				List<NetGaeFriend> listServer = friends.ServerFriendsList;
				
				// clear server list
				listServer.Clear();
				
				for(localFriendsIndex=0;localFriendsIndex<localFriendsCount; localFriendsIndex++)
				{
					NetGaeFriend localFriend = dlFriendsList[localFriendsIndex];
					
					if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
					{
						DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "Friend [{0}/{1}] fname:[{2}] fkey:[{3}] fsku:[{4}]", localFriendsIndex, localFriendsCount, localFriend.FriendName, localFriend.FriendsId, localFriend.Platform);
					}
					
					// Each entry is stored as a new object, so the lists do not share entries with
					// the reply.
					NetGaeFriend serverFriend = new NetGaeFriend(localFriend.FriendName, localFriend.FriendsId, localFriend.Platform);	
					
					listServer.Add(serverFriend);
				}
				
				
				// mark server friends as saved 
				friends.ServerFriendsListReady = true;
				
				// update cached friends
				List<NetGaeFriend> listCache = friends.CachedFriendsList;
				
				// An empty cache is the only case that gets seeded. A cache that already has
				// entries keeps them even if the server list has changed.
				if(listCache.Count <= 0)
				{
					localFriendsCount = dlFriendsList.Count;
					
					// If the reply holds zero friends, the loop adds nothing but the flag still
					// becomes true, which lets the Steam diff in DUOUpdate go ahead.
					friends.CachedFriendsListReady = false;
					
					for(localFriendsIndex=0;localFriendsIndex<localFriendsCount; localFriendsIndex++)
					{
						NetGaeFriend localFriend = dlFriendsList[localFriendsIndex];
						NetGaeFriend cachedFriend = new NetGaeFriend(localFriend.FriendName, localFriend.FriendsId, localFriend.Platform);	
						
						listCache.Add(cachedFriend);
					}
					
					friends.CachedFriendsListReady = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns at once. The list arrives later through OnFriendsListServerCallback.
	/// </summary>
	public void DownloadFriendsList(string platform)
	{
		StartCoroutine(GetPlayerFriendsList(platform, OnFriendsListServerCallback));
	}
	
	/// <summary>
	/// GETs the player's friends list at server address + friends path + "/" + player id, with the
	/// platform in the query string. When NetGaeConfig.Base64Encoding is set, both values are sent
	/// as Base64 of their ASCII bytes.
	/// </summary>
	private IEnumerator GetPlayerFriendsList(string platform,OnGetFriendsListCallback callback)
	{
		string encAuthType = platform;
		string encPlayerId = NetGaeLoginManager.Instance.GetLoginID;
		
		if(NetGaeConfig.Base64Encoding)
		{
			encAuthType = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encAuthType));
			encPlayerId = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encPlayerId));
		}
		
		string urlRequest = NetGaeConfig.GetServerAddress + NetGaeConfig.FriendsURL + "/" + encPlayerId ;
		urlRequest +="?"+ NetGaeConfig.FriendsAuthTypeKey+"="+encAuthType;
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "NetGaeSocialManager : GetPlayerFriendsList : URI = {0}",urlRequest);
		}
		
		HTTP.Request httpRequest = new HTTP.Request( "GET", urlRequest);
		// The coroutine pauses here until the request is done, and only then reads exception and
		// response.
		yield return httpRequest.Send();
		
		if(httpRequest.exception != null)
		{
			Debug.LogWarning(httpRequest.exception);
		}
		else
		{
			if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "GetPlayerFriendsList : response:{0}",httpRequest.response.Text);
			}
			
			if (httpRequest.exception != null)
			{
				Debug.LogWarning(httpRequest.exception);
			}
			else
			{
				List<NetGaeFriend> results = new List<NetGaeFriend>();
				
    			// The reply must be a JSON object with a data section holding the player name,
    			// auth type and friends array. The casts throw if it has another shape.
    			IDictionary response = (IDictionary)MiniJSON.Json.Deserialize(httpRequest.response.Text);
				IDictionary dataSection = (IDictionary)response [NetGaeConfig.DataTypeKey];
				
				string playerName = (string)dataSection [NetGaeConfig.RFriendUserNameKey];
				string playerAuth = (string)dataSection [NetGaeConfig.RFriendAuthKey];
				IList friendsList = (IList)dataSection [NetGaeConfig.RFriendsListKey];
				
				int friendsSize = 0;
				// A missing friends array leaves the size at 0 and, further down, skips the
				// callback, so the record's lists are not touched.
				if(friendsList != null)
				{
					friendsSize = friendsList.Count;
				}
				if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "GetPlayerFriendsList : playerName:{0} playerAuth={1} friendsSize={2}",playerName,playerAuth,friendsSize);
				}
				
				if(friendsList != null)
				{
					for(int i=0; i< friendsList.Count; i++)
					{
						IDictionary friend = (IDictionary)friendsList [i];
						string friendname = (string)friend [NetGaeConfig.RFriendsNameKey];
						string friendkey = (string)friend [NetGaeConfig.RFriendsIdKey];
						string friendplatform = (string)friend [NetGaeConfig.RFriendsAuthKey];
						
						// Reply fields are decoded with the same Base64-of-ASCII scheme used for
						// the outgoing values.
						if (NetGaeConfig.Base64Encoding)
						{
							friendname=Encoding.ASCII.GetString(Convert.FromBase64String (friendname));
							friendkey=Encoding.ASCII.GetString(Convert.FromBase64String (friendkey));
							friendplatform=Encoding.ASCII.GetString(Convert.FromBase64String (friendplatform));
						}
						
						results.Add(new NetGaeFriend(friendname,friendkey,friendplatform));
					}
				}
				
				if(callback != null && friendsList != null)
				{
					callback(platform, results);
				}
			}
		}
	}
	
	/// <summary>
	/// Merges an add reply into the server list. A reply entry is skipped when an existing entry
	/// matches both FriendsId and FriendName, and every match is logged. The cache is never
	/// touched, and an empty reply changes nothing.
	/// </summary>
	public void OnAddFriendsServerCallback(string platform, List<NetGaeFriend> dlFriendsList)
	{
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "OnFriendsUpdateCompleteCallback : platform:{0}  Count:{1}",platform,dlFriendsList.Count);
		}
		
		// Clearing the flag lets the next queued request go out on the next update.
		m_serverFriendsOperationActive = false;
		
		// update platform list
		NetGaePlayerFriends friends = GetPlatformFriendsList(platform);
		
		if(friends != null)
		{
			if(dlFriendsList.Count > 0)
			{
				int localFriendsCount = dlFriendsList.Count;
				
				friends.ServerFriendsListReady = false;
				
				// update server 
				for(int i=0;i<localFriendsCount;i++)
				{
					NetGaeFriend localFriend = dlFriendsList[i];
					
					bool alreadyInList= false;
					
					// The server list grows inside the outer loop and its count is re-read each
					// time. If the reply names X twice, the first X is added and the second then
					// matches at index 0.
					List<NetGaeFriend> listServer = friends.ServerFriendsList;
					
					int serverCount = listServer.Count;
					
					for(int j=0;j<serverCount;j++)
					{
						NetGaeFriend addFriend = listServer[j];
						
						if(addFriend.FriendsId.Equals(localFriend.FriendsId) && addFriend.FriendName.Equals(localFriend.FriendName))
						{
							Debug.LogWarningFormat("OnAddFriendsServerCallback: Already in List : @ index = {0}",j);
							
							alreadyInList = true;
						}
					}
					
					// if friend not in server list add it
					if(alreadyInList == false)
					{
						if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
						{
							DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "Friend : ADD : [{0}/{1}] fname:[{2}] fkey:[{3}] fsku:[{4}]", i, localFriendsCount, localFriend.FriendName, localFriend.FriendsId, localFriend.Platform);
						}
						NetGaeFriend serverFriend = new NetGaeFriend(localFriend.FriendName, localFriend.FriendsId, localFriend.Platform);	
						listServer.Add(serverFriend);
					}
				}
				
				// mark server friends as saved 
				friends.ServerFriendsListReady = true;
			}
		}
	}
	
	/// <summary>
	/// Returns at once. The reply reaches OnAddFriendsServerCallback only if it parses and holds a
	/// friends list.
	/// </summary>
	public void AddNewPlayerFriend(string platform, string friendname, string password)
	{
		StartCoroutine(StartAddPlayerFriend(platform, friendname, password, OnAddFriendsServerCallback));
	}

	/// <summary>
	/// POSTs a form with the auth type, friend name and password fields to the player's friends
	/// URL, Base64-encoding them first when the setting is on.
	/// </summary>
	private IEnumerator StartAddPlayerFriend(string authtype, string friendname,string password, OnAddFriendsCallback callback)
	{
		string encAuthType = authtype;
		string encFriendName = friendname;
		string encFriendPassword = password;
		string encPlayerId = NetGaeLoginManager.Instance.GetLoginID;
		
		if(NetGaeConfig.Base64Encoding)
		{
			encAuthType = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encAuthType));
			encFriendName = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encFriendName));
			encFriendPassword = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encFriendPassword));
			encPlayerId = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encPlayerId));
		}
	
		WWWForm addFriendForm = new WWWForm();
		addFriendForm.AddField(NetGaeConfig.FriendsAuthTypeKey, encAuthType);	// AuthType
		addFriendForm.AddField(NetGaeConfig.FriendsUserNameKey, encFriendName);	// friendname
		addFriendForm.AddField(NetGaeConfig.FriendsPasswordKey, encFriendPassword);	// password
		
		string addFriendRequest = NetGaeConfig.GetServerAddress + NetGaeConfig.FriendsURL + "/" + encPlayerId;
		HTTP.Request httpRequest = new HTTP.Request( "POST", addFriendRequest, addFriendForm);
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "StartAddPlayerFriend : url = {0}",httpRequest.uri);
		}
		
        yield return httpRequest.Send();
		// Cleared as soon as the request finishes, before the reply is parsed.
		m_serverFriendsOperationActive = false;
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends) && httpRequest.response.Text != null)
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends , "StartAddPlayerFriend : Response = {0}",httpRequest.response.Text);
		}
		
        // If the request fails, or the reply cannot be parsed or lacks a list, the callback never
        // runs. m_serverFriendsOperationActive is already cleared above, so the next queued
        // request is still sent.
        if(httpRequest.exception != null)
		{
            Debug.LogWarning(httpRequest.exception);
		}
		else
		{
			List<NetGaeFriend> results = new List<NetGaeFriend>();
			IDictionary response = (IDictionary)MiniJSON.Json.Deserialize(httpRequest.response.Text);
			
			// Deserialize gives null for text that is not JSON, so such a reply is logged as an
			// error here.
			if(response != null)
			{
				IDictionary dataSection = (IDictionary)response [NetGaeConfig.DataTypeKey];
				IList friendsList = (IList)dataSection [NetGaeConfig.RFriendsListKey];
				string username = (string)dataSection [NetGaeConfig.RFriendUserNameKey];
				string platform = (string)dataSection [NetGaeConfig.RFriendAuthKey];
				
				int friendsSize = 0;
				if(friendsList != null)
				{
					friendsSize = friendsList.Count;
				}
				
				// The decoded user name and platform are used only in the log line below.
				if(NetGaeConfig.Base64Encoding)
				{
					username=Encoding.ASCII.GetString(Convert.FromBase64String (username));
					platform=Encoding.ASCII.GetString(Convert.FromBase64String (platform));
				}
				
				if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "StartAddPlayerFriend : username={0} platform={1} friendsList.Count={2}",username,platform,friendsSize);
				}
				
				if(friendsList != null)
				{
					for(int i=0; i< friendsList.Count; i++)
					{
						IDictionary friend = (IDictionary)friendsList [i];
						string friendsname = (string)friend [NetGaeConfig.RFriendsNameKey];
						string friendskey = (string)friend [NetGaeConfig.RFriendsIdKey];
						string friendsplatform = (string)friend [NetGaeConfig.RFriendsAuthKey];
						
						if (NetGaeConfig.Base64Encoding)
						{
							friendsname=Encoding.ASCII.GetString(Convert.FromBase64String (friendsname));
							friendskey=Encoding.ASCII.GetString(Convert.FromBase64String (friendskey));
							friendsplatform=Encoding.ASCII.GetString(Convert.FromBase64String (friendsplatform));
						}
						
						results.Add(new NetGaeFriend(friendsname,friendskey,friendsplatform));
					}
				}
				
				if(callback != null && friendsList != null)
				{
					callback(authtype, results);
				}
			}
			else
			{
				Debug.LogError("NetGaeFriendsManager.StartAddPlayerFriend: Received response in wrong format.");
			}
		}
	}
	
	/// <summary>
	/// Prunes the server list using a delete reply. For each reply entry, the first server entry
	/// matching both FriendsId and FriendName is removed. Reply entries with no match are ignored,
	/// and the cache is never touched.
	/// </summary>
	public void OnDeleteFriendsServerCallback(string platform, List<NetGaeFriend> dlFriendsList)
	{
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "OnDeleteFriendsServerCallback : platform:{0}  Count:{1}",platform,dlFriendsList.Count);
		}
		
		m_serverFriendsOperationActive = false;
		
		// update platform list
		NetGaePlayerFriends friends = GetPlatformFriendsList(platform);
		
		if(friends != null)
		{
			if(dlFriendsList.Count > 0)
			{
				int localFriendsCount = dlFriendsList.Count;
				
				friends.ServerFriendsListReady = false;
				
				// remove server 
				for(int i=0;i<localFriendsCount;i++)
				{
					NetGaeFriend localFriend = dlFriendsList[i];
					
					List<NetGaeFriend> listServer = friends.ServerFriendsList;
					
					// The count is read again for each reply entry, because an earlier match
					// shortened the list.
					int arrayCount = listServer.Count;
					
					for(int j=0;j<arrayCount;j++)
					{
						NetGaeFriend addFriend = listServer[j];
						
						if(addFriend.FriendsId.Equals(localFriend.FriendsId) && addFriend.FriendName.Equals(localFriend.FriendName))
						{
							if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
							{
								DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "Friend [{0}/{1}] fname:[{2}] fkey:[{3}] fsku:[{4}]", j, localFriendsCount, localFriend.FriendName, localFriend.FriendsId, localFriend.Platform);
							}
							
							// Breaking right after RemoveAt means the shifted indexes and the
							// stale arrayCount are never used.
							listServer.RemoveAt(j);
							break;
						}
					}
				}
				
				// mark server friends as saved 
				friends.ServerFriendsListReady = true;
			}
		}
	}
	
	/// <summary>
	/// Returns at once. The reply reaches OnDeleteFriendsServerCallback only when it holds a
	/// friends list.
	/// </summary>
	public void DeleteExistingPlayerFriend(string authtype,string deletefriend)
	{
		StartCoroutine(StartDeletePlayerFriend(authtype, deletefriend, OnDeleteFriendsServerCallback));
	}
	
	/// <summary>
	/// Sends a DELETE to the player's friends URL with the auth type and friend name in the query
	/// string, Base64-encoded when the setting is on.
	/// </summary>
	private IEnumerator StartDeletePlayerFriend(string authtype,string friendname, OnDeleteFriendsCallback callback)
	{
		string encAuthType = authtype;
		string encFriendName = friendname;
		string encPlayerId = NetGaeLoginManager.Instance.GetLoginID;
		
		if(NetGaeConfig.Base64Encoding)
		{
			encAuthType = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encAuthType));
			encFriendName = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encFriendName));
			encPlayerId= Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(encPlayerId));
		}
		
		string deleteFriendRequestUrl = NetGaeConfig.GetServerAddress + NetGaeConfig.FriendsURL + "/" + encPlayerId;
		string fullUrlRequest = deleteFriendRequestUrl + "?" + NetGaeConfig.LoginAuthTypeKey + "=" + encAuthType + "&" + NetGaeConfig.FriendsUserNameKey + "=" + encFriendName;
		
		HTTP.Request httpRequest = new HTTP.Request( "DELETE", fullUrlRequest);
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "StartDeletePlayerFriend : url = {0}",httpRequest.uri);
		}
		
		yield return httpRequest.Send();
		
		// Cleared once the request is done, before parsing. A failed delete therefore still lets
		// the queue move on.
		m_serverFriendsOperationActive = false;
		
		if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "StartDeletePlayerFriend : Response = {0}",httpRequest.response.Text);
		}
		
		if(httpRequest.exception != null)
		{
			Debug.LogWarning(httpRequest.exception);
		}
		else
		{
			List<NetGaeFriend> results = new List<NetGaeFriend>();
			// Unlike the add path, the parsed reply is indexed directly, so a reply that is not a
			// JSON object throws here.
			IDictionary response = (IDictionary)MiniJSON.Json.Deserialize(httpRequest.response.Text);
			IDictionary dataSection = (IDictionary)response [NetGaeConfig.DataTypeKey];
			IList friendsList = (IList)dataSection [NetGaeConfig.RFriendsListKey];
			string username = (string)dataSection [NetGaeConfig.RFriendUserNameKey];
			string platform = (string)dataSection [NetGaeConfig.RFriendAuthKey];
			
			int friendsSize = 0;
			if(friendsList != null)
			{
				friendsSize = friendsList.Count;
			}
			
			if(NetGaeConfig.Base64Encoding)
			{
				username=Encoding.ASCII.GetString(Convert.FromBase64String (username));
				platform=Encoding.ASCII.GetString(Convert.FromBase64String (platform));
			}
			if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetGaeFriends))
			{
				DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetGaeFriends, "StartDeletePlayerFriend : username={0} platform={1} friendsList.Count={2}",username,platform,friendsSize);
			}
			
			if(friendsList != null)
			{
				for(int i=0; i< friendsList.Count; i++)
				{
					IDictionary friend = (IDictionary)friendsList [i];
					string friendsname = (string)friend [NetGaeConfig.RFriendsNameKey];
					string friendskey = (string)friend [NetGaeConfig.RFriendsIdKey];
					string friendsplatform = (string)friend [NetGaeConfig.RFriendsAuthKey];
					
					if (NetGaeConfig.Base64Encoding)
					{
						friendsname=Encoding.ASCII.GetString(Convert.FromBase64String (friendsname));
						friendskey=Encoding.ASCII.GetString(Convert.FromBase64String (friendskey));
						friendsplatform=Encoding.ASCII.GetString(Convert.FromBase64String (friendsplatform));
					}
					
					results.Add(new NetGaeFriend(friendsname,friendskey,friendsplatform));
				}
			}
			
			// As with adds, the callback runs only when the reply holds a
			// friends list.
			if(callback != null && friendsList != null)
			{
				callback(authtype, results);
			}
		}
	}
}
