/*
 * Builds a mission-start analytics record for one player as a MISSION/ENTER event. The constructor
 * takes a snapshot of the level, session, player count and a details entry per player, each
 * holding the player number, the model and an inventory loadout. If the MISSION category is
 * active, PostSimpleStats then posts MISSION STATS events tagged with the level name. It posts one
 * for each non-empty loadout slot, one for the mission played and, in sessions with more than one
 * player, one naming the kind of multiplayer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameLogicHelpers;

namespace GameAnalytics
{
	public class MissionStart : GameAnalyticsBase
	{
		#region Class Properties
		
		public string levelName { get; set; }
		public string gameID { get; set; }
		public int playerCount { get; set; }
		public bool masterClient { get; set; }
		public List<MissionStartPlayerDetails> players { get; set; }
		
		#endregion
		
		#region Constructors
		
		public MissionStart(UserManager.Player player)
			// set the player's details here in the base                        
			: base(NetAnalytics.EventCategory.MISSION.ToString(), NetAnalytics.EventAction.ENTER.ToString(), player)
		{
			levelName = Helpers.GetLoadedSceneName();
			gameID = GAHelpers.GetGameID();
			masterClient = NetManager.isMasterClient;
			playerCount = UserManager.Instance.GetNumPlayers (UserManager.PlayerKind.Any);
			
			// The capacity is only a hint from the player count; null players from the enumerator
			// are skipped, so the list may hold fewer entries.
			players = new List<MissionStartPlayerDetails>(playerCount);
			using (IEnumerator<UserManager.Player> enumerator = UserManager.Instance.GetPlayerEnumerator(UserManager.PlayerKind.Any))
			{
				while (enumerator.MoveNext())
				{
					UserManager.Player tmpPlayer = enumerator.Current;
					if (tmpPlayer != null)
					{
						// local or remote player?
						if (tmpPlayer.IsLocal)
						{
							// The kind is recorded as its name string, Local or Remote, in the
							// details entry.
							players.Add(new MissionStartPlayerDetails(tmpPlayer, UserManager.PlayerKind.Local));
						}
						else
						{
							players.Add(new MissionStartPlayerDetails(tmpPlayer, UserManager.PlayerKind.Remote));
						}
					}
				}
			}

			if (GAHelpers.CategoryActive (NetAnalytics.EventCategory.MISSION))
			{
				PostSimpleStats();
			}
		}
		
		#endregion

		#region MissionStartPlayerDetails

		public class MissionStartPlayerDetails
		{
			public string playerKind { get; set; }
			public string playerNumber { get; set; }
			public string playerModel { get; set; }
			public InventoryLoadout loadout { get; set; }
			
			public MissionStartPlayerDetails (UserManager.Player player, UserManager.PlayerKind playerKind)
			{
				this.playerKind = playerKind.ToString();
				playerNumber = player.PlayerNumber.ToString();
				// The model comes from the plan details for this player number and is stored as
				// its name string.
				playerModel = ((PlanDetails)PersistentScripts.PlanDetails).GetPlayerModel (player.PlayerNumber).ToString ();
				loadout = new InventoryLoadout (player);
			}
		}

		#endregion

		#region Override Methods

		/// <summary>
		/// Custom dimension 1 carries the level name and is attached to every STATS event this
		/// class posts.
		/// </summary>
		internal override ReadOnlyCollection<KeyValuePair<int, string> > GetExtraCustomDimensions()
		{
			List<KeyValuePair<int, string> > extraCustomDimensions = new List<KeyValuePair<int, string> >
			{
				new KeyValuePair<int, string> (1, levelName)
			};
			
			return extraCustomDimensions.AsReadOnly ();
		}

		private void PostSimpleStats()
		{
			// Slots whose value equals the Empty item's name (case-sensitive) are skipped. Each
			// filled slot among weapon1, weapon2, gear1 and gear2 posts equipmentUsed.<item> with
			// the value 1, so two players carrying the same item post it twice.
			string itemNameEmpty = ItemKing.Item.Empty.ToString ();
			ReadOnlyCollection<KeyValuePair<int, string> > extraDimensions = GetExtraCustomDimensions ();
			foreach (MissionStartPlayerDetails playerDetails in players) 
			{
				if (string.Compare(itemNameEmpty, playerDetails.loadout.weapon1, false) != 0)
				{
					NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS, 
					                                string.Format("equipmentUsed.{0}", playerDetails.loadout.weapon1), 1, extraDimensions);
				}
				if (string.Compare(itemNameEmpty, playerDetails.loadout.weapon2, false) != 0)
				{
					NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS, 
					                                string.Format("equipmentUsed.{0}", playerDetails.loadout.weapon2), 1, extraDimensions);
				}
				if (string.Compare(itemNameEmpty, playerDetails.loadout.gear1, false) != 0)
				{
					NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS, 
					                                string.Format("equipmentUsed.{0}", playerDetails.loadout.gear1), 1, extraDimensions);
				}
				if (string.Compare(itemNameEmpty, playerDetails.loadout.gear2, false) != 0)
				{
					NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS, 
					                                string.Format("equipmentUsed.{0}", playerDetails.loadout.gear2), 1, extraDimensions);
				}
			}

			// missionPlayed.<level> is posted once per event, whatever the number of players.
			NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS, 
			                                string.Format("missionPlayed.{0}", levelName), 1, extraDimensions);

			// A single player posts no multiplayer event. With two or more, any remote player
			// makes it onlineMultiplayer, otherwise localCoop; e.g. two local players and no
			// remote ones give multiplayer.localCoop.
			if (playerCount > 1) 
			{
				bool onlineMultiplayer = UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Remote) > 0;
				NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS, 
				                                string.Format("multiplayer.{0}", onlineMultiplayer ? "onlineMultiplayer" : "localCoop"), 1, extraDimensions);
			}
		}

		#endregion
	}
}
