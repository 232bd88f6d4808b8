using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using GameAnalytics;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The analytics front end: screens, sessions, events (category/action/label/value with custom
/// dimensions) and whole gameplay records. A record goes out only when its tracker and its event
/// category are switched on; this build has no analytics service, so records go to the log.
/// </summary>
public class NetAnalytics
{
	/// <summary>
	/// Same values as ConfigurationControl.AnalyticTrackerFlags, which is cast to this enum.
	/// </summary>
	public enum Tracker
	{
		SCREENS = 1 << 1,
		EXCEPTIONS = 1 << 2,
		STARTSESSIONS = 1 << 3,
		STOPSESSIONS = 1 << 4,
		EVENTS = 1 << 5,
		CUSTOMEVENTS = 1 << 6,
		SOCIAL = 1 << 7,
		TIMIMG = 1 << 8,
		TRANSACTIONS = 1 << 9,
		ITEMS = 1 << 10,
		GAMEANALYTICS = 1 << 11,
	}

	/// <summary>
	/// Same values as ConfigurationControl.AnalyticEventFlags, which is cast to this enum.
	/// </summary>
	public enum EventCategory
	{
		ACHIEVEMENT = 1 << 1,
		ANALYTICS = 1 << 2,
		LEADERBOARD = 1 << 3,
		NETWORK = 1 << 4,
		ONLINE = 1 << 5,
		UI = 1 << 6,
		MISSION = 1 << 7,
		ITEM = 1 << 8,
	}

	public enum EventAction
	{
		LOGIN,
		POST,
		PURCHASE,
		UPGRADE,
		ENTER,
		LEAVE,
		STATS,
	}

	private static readonly NetAnalytics m_instance = new NetAnalytics();

	public static NetAnalytics Instance
	{
		get { return m_instance; }
	}

	public static void TrackerActive(Tracker tracker, bool active)
	{
		if (active)
		{
			GAHelpers.ActiveTrackerHelper.s_active.Add(tracker);
		}
		else
		{
			GAHelpers.ActiveTrackerHelper.s_active.Remove(tracker);
		}
	}

	public static void CategoryActive(EventCategory category, bool active)
	{
		if (active)
		{
			GAHelpers.ActiveCategoriesHelper.s_active.Add(category);
		}
		else
		{
			GAHelpers.ActiveCategoriesHelper.s_active.Remove(category);
		}
	}

	/// <summary>
	/// Replaces the active trackers and categories with those the login server names: each either
	/// a bit mask (a number) or a list of names separated by commas.
	/// </summary>
	public static void UpdateAnalyticsTrackersAndEvents(string trackers, string events)
	{
		if (!string.IsNullOrEmpty(trackers))
		{
			GAHelpers.ActiveTrackerHelper.ClearActiveTrackers();
			foreach (Tracker tracker in ParseList<Tracker>(trackers))
			{
				TrackerActive(tracker, true);
			}
		}
		if (!string.IsNullOrEmpty(events))
		{
			GAHelpers.ActiveCategoriesHelper.ClearActiveCategories();
			foreach (EventCategory category in ParseList<EventCategory>(events))
			{
				CategoryActive(category, true);
			}
		}
	}

	private static List<T> ParseList<T>(string text) where T : struct, Enum
	{
		List<T> result = new List<T>();
		int mask;
		if (int.TryParse(text.Trim(), out mask))
		{
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				if ((mask & Convert.ToInt32(value)) != 0)
				{
					result.Add(value);
				}
			}
			return result;
		}
		foreach (string part in text.Split(new char[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string name = part.StartsWith("AT_") || part.StartsWith("AE_") ? part.Substring(3) : part;
			T value;
			if (Enum.TryParse(name, true, out value))
			{
				result.Add(value);
			}
		}
		return result;
	}

	public void StartSession()
	{
		Send(Tracker.STARTSESSIONS, null, "session start");
	}

	public void LogScreen(string screenName)
	{
		Send(Tracker.SCREENS, null, "screen " + screenName);
	}

	public void LogEvent(EventCategory category, EventAction action, string label, long value)
	{
		LogEvent(category, action, label, value, null);
	}

	public void LogEvent(EventCategory category, EventAction action, string label, long value, ReadOnlyCollection<KeyValuePair<int, string>> customDimensions)
	{
		StringBuilder text = new StringBuilder();
		text.AppendFormat("event {0}/{1} '{2}' = {3}", category, action, label, value);
		if (customDimensions != null)
		{
			foreach (KeyValuePair<int, string> dimension in customDimensions)
			{
				text.AppendFormat(" cd{0}={1}", dimension.Key, dimension.Value);
			}
		}
		Send(Tracker.EVENTS, category, text.ToString());
	}

	public void LogCustomEvent(EventCategory category, EventAction action, string eventName, long value, Dictionary<string, object> fields)
	{
		string json = (fields == null) ? "{}" : JsonConvert.SerializeObject(fields);
		Send(Tracker.CUSTOMEVENTS, category, string.Format("custom event {0}/{1} '{2}' = {3} {4}", category, action, eventName, value, json));
	}

	public void LogGameAnalytics(GameAnalyticsBase record)
	{
		EventCategory category;
		if (record == null || !Enum.TryParse(record.category, out category))
		{
			return;
		}
		string json;
		try
		{
			json = JsonConvert.SerializeObject(record, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
		}
		catch (Exception e)
		{
			json = record.GetType().Name + " (" + e.Message + ")";
		}
		Send(Tracker.GAMEANALYTICS, category, "record " + json);
	}

	/// <summary>
	/// A null category is not filtered (screens and sessions have none).
	/// </summary>
	private static void Send(Tracker tracker, EventCategory? category, string text)
	{
		if (!GAHelpers.TrackerActive(tracker) || (category.HasValue && !GAHelpers.CategoryActive(category.Value)))
		{
			return;
		}
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetAnalytics))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetAnalytics, "NetAnalytics: {0} (file set {1}, game {2})", text, GAHelpers.PatchablesFileSetId, GAHelpers.GetGameID());
		}
	}
}
