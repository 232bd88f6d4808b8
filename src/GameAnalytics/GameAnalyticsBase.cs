using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GameAnalytics
{
	/// <summary>
	/// A gameplay analytics record: category, action and the player it is about. Subclasses add
	/// their own public properties; NetAnalytics.LogGameAnalytics sends the whole object.
	/// </summary>
	public abstract class GameAnalyticsBase
	{
		public string category { get; set; }
		public string action { get; set; }
		public string playerNumber { get; set; }
		public bool localPlayer { get; set; }

		protected GameAnalyticsBase(string category, string action, UserManager.Player player)
		{
			this.category = category;
			this.action = action;
			if (player != null)
			{
				playerNumber = player.PlayerNumber.ToString();
				localPlayer = player.IsLocal;
			}
		}

		/// <summary>
		/// Custom dimensions sent with each event of this record besides the common ones.
		/// </summary>
		internal virtual ReadOnlyCollection<KeyValuePair<int, string>> GetExtraCustomDimensions()
		{
			return new List<KeyValuePair<int, string>>().AsReadOnly();
		}
	}
}
