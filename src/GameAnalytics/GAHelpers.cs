using System.Collections.Generic;

namespace GameAnalytics
{
	/// <summary>
	/// Which analytics trackers and event categories are switched on, and the values every
	/// analytics record carries (the game id and the patchables file set).
	/// </summary>
	public static class GAHelpers
	{
		public static class ActiveTrackerHelper
		{
			internal static readonly HashSet<NetAnalytics.Tracker> s_active = new HashSet<NetAnalytics.Tracker>();

			public static void ClearActiveTrackers()
			{
				s_active.Clear();
			}
		}

		public static class ActiveCategoriesHelper
		{
			internal static readonly HashSet<NetAnalytics.EventCategory> s_active = new HashSet<NetAnalytics.EventCategory>();

			public static void ClearActiveCategories()
			{
				s_active.Clear();
			}
		}

		public static int PatchablesFileSetId { get; set; }

		public static bool TrackerActive(NetAnalytics.Tracker tracker)
		{
			return ActiveTrackerHelper.s_active.Contains(tracker);
		}

		public static bool CategoryActive(NetAnalytics.EventCategory category)
		{
			return ActiveCategoriesHelper.s_active.Contains(category);
		}

		/// <summary>
		/// The id the master gives the game when the room is joined (the room property named
		/// NetRoomGameView.CustomProperty.UniqueGameID); empty outside a room.
		/// </summary>
		public static string GetGameID()
		{
			Room room = PhotonNetwork.room;
			object id = (room != null) ? room.customProperties["UniqueGameID"] : null;
			return (id as string) ?? string.Empty;
		}
	}
}
