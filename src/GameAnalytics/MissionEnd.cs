/*
 * Builds a mission-end analytics record for one player as a MISSION/LEAVE event. The constructor
 * takes a snapshot of level and session data, money and XP from the score tracker, per-class AI
 * kill counts, objective states and job states, and stores them in public properties. If the
 * MISSION category is active, PostSimpleStats then turns those snapshots into separate MISSION
 * STATS events, each tagged with the level name. The nested player-details class gathers money, XP
 * and job completion for each player. The Reason enum is stored as its name string and compared by
 * name again when play time is logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameLogicHelpers;

namespace GameAnalytics
{
	public class MissionEnd : GameAnalyticsBase
	{

		#region Class Properties

		public string reason { get; set; }
		public string levelName { get; set; }
		public string gameID { get; set; }
		public int playerCount { get; set; }
		public bool masterClient { get; set; }
		public float levelTimeInSeconds { get; set; }
		public List<MissionEndPlayerDetails> players { get; set; }
		public Dictionary<string, int> aiKills { get; set; }
		public Dictionary<string, List<KeyValuePair<string, bool> > > completedObjectives { get; set; }
		public List<KeyValuePair<string, bool>> completedChallanges { get; set; }
		public int totalMoney { get; set; }
		public int totalXP { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// The order matters: every collection must be filled before PostSimpleStats runs at the
		/// end, because it reads reason, totals, aiKills, completedObjectives and
		/// completedChallanges from the properties instead of computing them again.
		/// </summary>
		public MissionEnd(UserManager.Player player, MissionEnd.Reason reason)
			// set the player's details here in the base                        
			: base(NetAnalytics.EventCategory.MISSION.ToString(), NetAnalytics.EventAction.LEAVE.ToString(), player)
		{
			// This single score tracker instance is passed to every MissionEndPlayerDetails, so
			// per-player values and the summed totals come from one source.
			PlayerScoreTracking playerScoreTracking = (PlayerScoreTracking)PersistentScripts.PlayerScoreTracking;

			// Stored as the enum name, e.g. Reason.endLevelFail becomes "endLevelFail", which is
			// what PostSimpleStats compares and embeds in event labels.
			this.reason = reason.ToString ();
			this.levelName = Helpers.GetLoadedSceneName();
			this.gameID = GAHelpers.GetGameID();
			this.masterClient = NetManager.isMasterClient;
			this.playerCount = UserManager.Instance.GetNumPlayers (UserManager.PlayerKind.Any);
			this.levelTimeInSeconds = ((GameTime)GameLogic.GameTime).LevelTimeInSeconds;

			// The capacity is only a hint: the list grows if the enumerator yields more players,
			// and null entries are skipped, so it may end up holding fewer.
			players = new List<MissionEndPlayerDetails>(this.playerCount);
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
							players.Add(new MissionEndPlayerDetails(tmpPlayer, UserManager.PlayerKind.Local, playerScoreTracking));
							// Money is summed only for local players, while XP below is summed for
							// every non-null player; e.g. a local player with 100 money and 50 XP
							// plus a remote one with 80 and 30 gives totalMoney 100 and totalXP
							// 80.
							totalMoney += playerScoreTracking.GetTotalMoney (tmpPlayer.PlayerNumber);
						}
						else
						{
							players.Add(new MissionEndPlayerDetails(tmpPlayer, UserManager.PlayerKind.Remote, playerScoreTracking));
						}
						totalXP += playerScoreTracking.GetTotalXP (tmpPlayer.PlayerNumber);
					}
				}
			}

			// Keys are enum names matched with the ordinal comparer. If the stats listener is
			// absent, the dictionary stays empty and no AI kill events are posted.
			aiKills = new Dictionary<string, int> ((IEqualityComparer<string>)StringComparer.Ordinal);
			GameAnalyticsStatsEventListener statsEventListener = (GameAnalyticsStatsEventListener)PersistentScripts.GameAnalyticsStatsEventListener;
			if (statsEventListener != null) 
			{
				// One entry per ClassType.type value, counted for the player this event was built
				// for, not for all players; zero counts are stored but skipped when posting.
				foreach (ClassType.type classType in Enum.GetValues(typeof(ClassType.type)))
				{
					aiKills [classType.ToString ()] = statsEventListener.GetNumAIKills (player, classType);
				}
			}

			completedObjectives = new Dictionary<string, List<KeyValuePair<string, bool> > > (StringComparer.Ordinal);
			// Walks objective types 0, 1 and 2 by casting the index to
			// PlayerScoreTracking.ObjectiveType; every type gets a list, empty if it has no
			// objectives, keyed by the type's name.
			for (int objectiveTypeIndex = 0; objectiveTypeIndex < 3; objectiveTypeIndex++) 
			{
				List<KeyValuePair<string, bool> > tmpObjectives = new List<KeyValuePair<string, bool> >();
				int numObjectives = playerScoreTracking.GetNumberOfObjectives((PlayerScoreTracking.ObjectiveType)objectiveTypeIndex);
				for (int objectiveIndex = 0; objectiveIndex < numObjectives; objectiveIndex++)
				{
					// Each entry pairs the objective's localisation ID, turned into a string, with
					// the completion flag returned by GetObjectiveComplete.
					tmpObjectives.Add(new KeyValuePair<string, bool>(
						playerScoreTracking.GetObjectiveLocalisationIDFromId((PlayerScoreTracking.ObjectiveType)objectiveTypeIndex, objectiveIndex).ToString(),
						playerScoreTracking.GetObjectiveComplete ((PlayerScoreTracking.ObjectiveType)objectiveTypeIndex, objectiveIndex, false, true)));
				}
				completedObjectives.Add (((PlayerScoreTracking.ObjectiveType)objectiveTypeIndex).ToString(), tmpObjectives);
			}

			completedChallanges = new List<KeyValuePair<string, bool>>();
			JobsSystem jobsSystem = (JobsSystem)GameLogic.JobsSystem;
			if (jobsSystem != null && jobsSystem.m_allPlayerJobs != null)
			{
				// Scans job slots 0 to 3 whatever the number of players who joined, skipping empty
				// slots and null jobs; all players' jobs are flattened into one list, so the same
				// job name can appear more than once.
				for (int playerIndex = 0; playerIndex < 4; playerIndex++)
				{
					JobSet jobSet = jobsSystem.m_allPlayerJobs[playerIndex];
					if (jobSet != null)
					{
						int numJobs = jobSet.m_jobs.Length;
						for (int jobIndex = 0; jobIndex < numJobs; jobIndex++)
						{
							Undertaking job = jobSet.m_jobs[jobIndex];
							if (job != null)
							{
								completedChallanges.Add(new KeyValuePair<string, bool>(job.m_UndertakingName, job.Completed));
							}
						}
					}
				}
			}

			// The properties are filled either way; only the posting of STATS events depends on
			// the MISSION category being active.
			if (GAHelpers.CategoryActive (NetAnalytics.EventCategory.MISSION))
			{
				PostSimpleStats();
			}
		}

		#endregion

		#region Override Methods

		/// <summary>
		/// Custom dimension 1 carries the level name; every STATS event from PostSimpleStats is
		/// tagged with this one-entry read-only list.
		/// </summary>
		internal override ReadOnlyCollection<KeyValuePair<int, string> > GetExtraCustomDimensions()
		{
			List<KeyValuePair<int, string> > extraCustomDimensions = new List<KeyValuePair<int, string> >
			{
				new KeyValuePair<int, string> (1, levelName)
			};

			return extraCustomDimensions.AsReadOnly ();
		}

		/// <summary>
		/// Posts each statistic as its own MISSION STATS event whose label encodes the key and
		/// whose value is the count.
		/// </summary>
		private void PostSimpleStats()
		{
			ReadOnlyCollection<KeyValuePair<int, string> > extraDimensions = GetExtraCustomDimensions ();
			// Example: kills of 2, 0 and 3 across three class types post aiKills.<name> for the 2
			// and the 3, then aiKills.total with 5; with no kills at all, nothing about AI kills
			// is posted.
			long totalAIKillsForAllTypes = 0;
			foreach (KeyValuePair<string, int> aiKillsEntry in aiKills)
			{
				if (aiKillsEntry.Value > 0)
				{
					NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
						string.Format ("aiKills.{0}", aiKillsEntry.Key), aiKillsEntry.Value, extraDimensions);
					totalAIKillsForAllTypes += aiKillsEntry.Value;
				}
			}
			if (totalAIKillsForAllTypes > 0)
			{
				NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
					"aiKills.total", totalAIKillsForAllTypes, extraDimensions);
			}

			// This is a case-sensitive match against the stored reason name. Only endLevelSuccess
			// and endLevelFail post play time, cut to whole seconds by the long cast (e.g. 93.7
			// becomes 93); quits and restarts post none.
			if (string.Compare(reason, MissionEnd.Reason.endLevelSuccess.ToString (), false) == 0) 
			{
				NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
					"missionPlayTimeSuccess", (long)levelTimeInSeconds, extraDimensions);
			} 
			else if (string.Compare (reason, MissionEnd.Reason.endLevelFail.ToString (), false) == 0)
			{
				NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
					"missionPlayTimeFail", (long)levelTimeInSeconds, extraDimensions);
			}

			// The money and XP totals are posted even when they are zero.
			NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
				"totalMoney", totalMoney, extraDimensions);

			NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
				"totalXP", totalXP, extraDimensions);

			// One counter per end reason, e.g. missionEndReason.userRestart with the value 1.
			NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
				string.Format("missionEndReason.{0}", reason), 1, extraDimensions);

			foreach (KeyValuePair<string, List<KeyValuePair<string, bool> > > objectivesEntry in completedObjectives)
			{
				string objectiveType = objectivesEntry.Key;
				foreach (KeyValuePair<string, bool> objectiveKeyValue in objectivesEntry.Value)
				{
					string objectiveKey = objectiveKeyValue.Key;
					bool completed = objectiveKeyValue.Value;

					// The label joins the objective type name, the localisation ID and the outcome
					// with dots, e.g. completedObjectives.<type>.<id>.fail, always with the value
					// 1.
					NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
						string.Format("completedObjectives.{0}.{1}.{2}", objectiveType, objectiveKey, completed ? "success" : "fail"), 1, extraDimensions);
				}
			}

			foreach (KeyValuePair<string, bool> challengeKeyValue in completedChallanges)
			{
				string challengeKey = challengeKeyValue.Key;
				bool completed = challengeKeyValue.Value;

				// Each list entry posts its own event, so repeated challenge names produce
				// repeated events.
				NetAnalytics.Instance.LogEvent (NetAnalytics.EventCategory.MISSION, NetAnalytics.EventAction.STATS,
					string.Format("completedChallanges.{0}.{1}", challengeKey, completed ? "success" : "fail"), 1, extraDimensions);
			}
		}

		#endregion

		#region Enum

		public enum Reason : int
		{
			systemQuit,
			userQuit,
			userRestart,
			endLevelSuccess,
			endLevelFail
		}

		#endregion

		#region MissionEndPlayerDetails

		/// <summary>
		/// A snapshot for one player; unlike the outer totalMoney, it records money for remote
		/// players as well.
		/// </summary>
		public class MissionEndPlayerDetails
		{
			public string playerKind { get; set; }
			public string playerNumber { get; set; }
			public int totalMoney { get; set; }
			public int totalXP { get; set; }
			public Dictionary<string, bool> jobsCompleted { get; set; }

			public MissionEndPlayerDetails (UserManager.Player player, UserManager.PlayerKind playerKind, PlayerScoreTracking playerScoreTracking)
			{
				this.playerKind = playerKind.ToString();
				playerNumber = player.PlayerNumber.ToString();
				totalMoney = playerScoreTracking.GetTotalMoney (player.PlayerNumber);
				totalXP = playerScoreTracking.GetTotalXP (player.PlayerNumber);

				jobsCompleted = new Dictionary<string, bool>();
				JobsSystem jobsSystem = (JobsSystem)GameLogic.JobsSystem;
				// jobsCompleted is keyed by the description ID, not by the undertaking name used
				// for challenges; Dictionary.Add throws if two jobs share a description ID.
				JobSet jobsForPlayer = jobsSystem.GetJobsForPlayer (player.PlayerNumber);
				for (int jobIndex = 0; jobIndex < jobsForPlayer.m_jobs.Length; jobIndex++) {
					Undertaking job = jobsForPlayer.m_jobs [jobIndex];
					jobsCompleted.Add (job.m_undertakingDescriptionID, job.Completed);
				}
			}
		}

		#endregion
	}
}
