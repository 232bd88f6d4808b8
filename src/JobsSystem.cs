using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The mission's optional jobs, a private copy per player, local or remote: dealt once the level has
/// loaded (and to a player created later) from the mission's job list (MissionDB) and the "Jobs"
/// tuneables, progressed by stats events, and paid out in credits at the end of the level. A job
/// done on an earlier run is not paid again.
/// </summary>
public class JobsSystem : MonoBehaviour, ILevelState, IStatsEventListener
{
	private const int c_maxPlayers = 4;

	public JobSet[] m_allPlayerJobs = new JobSet[c_maxPlayers];

	private UserManager m_userManager;
	private MissionDB.MissionData m_missionData;
	private string m_levelName;
	private readonly PlayerControl[] m_dealtTo = new PlayerControl[c_maxPlayers];
	private Dictionary<string, Undertaking> m_allJobs = new Dictionary<string, Undertaking>(StringComparer.Ordinal);
	private readonly HashSet<Undertaking> m_rewarded = new HashSet<Undertaking>();
	private static readonly JobSet s_noJobs = new JobSet(new Undertaking[0]);

	private void Start()
	{
		m_userManager = UserManager.Instance;
		StatEventSystem.RegisterStatsEventListener(this);
		m_allJobs = Undertaking.LoadTuneableUndertakingData("Jobs");
	}

	private void OnDestroy()
	{
		StatEventSystem.UnregisterStatsEventListener(this);
	}

	// A player created after the level loaded (a partner joining, a second local player) gets the jobs too.
	private void Update()
	{
		if (m_missionData != null)
		{
			DealPlayerJobs();
		}
	}

	void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		if (state == LevelData.LevelLoadState.Loaded)
		{
			StartPlayerJobs();
		}
	}

	void IStatsEventListener.StatsEventHappened(StatsEvent eventType, PlayerControl player, StatEventMetaData metaData)
	{
		for (int i = 0; i < c_maxPlayers; i++)
		{
			JobSet jobSet = m_allPlayerJobs[i];
			if (jobSet != null)
			{
				for (int j = 0; j < jobSet.m_jobs.Length; j++)
				{
					jobSet.m_jobs[j].StatsEventHappened(eventType, player, metaData);
				}
			}
		}
	}

	public JobSet GetJobsForPlayer(UserManager.PlayerNumber playerNumber)
	{
		int index = (int)playerNumber;
		if (index >= 0 && index < c_maxPlayers && m_allPlayerJobs[index] != null)
		{
			return m_allPlayerJobs[index];
		}
		return s_noJobs;
	}

	/// <summary>
	/// Credits the jobs completed this run and not on an earlier one, that are not paid yet.
	/// </summary>
	public int GetPendingRewardForCompletedJobs(UserManager.PlayerNumber playerNumber)
	{
		int credits = 0;
		foreach (Undertaking job in GetJobsForPlayer(playerNumber).m_jobs)
		{
			if (IsPending(job))
			{
				credits += job.m_rewardedCredits;
			}
		}
		return credits;
	}

	/// <summary>
	/// Pays each player's pending jobs into their score and stats, and records them in the profile
	/// so they are not paid again.
	/// </summary>
	public void RewardCompletedJobs()
	{
		PlayerScoreTracking scoreTracking = PersistentScripts.PlayerScoreTracking.value(true);
		string levelName = Helpers.GetLoadedSceneName();
		for (int i = 0; i < c_maxPlayers; i++)
		{
			UserManager.PlayerNumber playerNumber = (UserManager.PlayerNumber)i;
			UserManager.Player player = (m_userManager != null) ? m_userManager.GetPlayer(playerNumber, false) : null;
			foreach (Undertaking job in GetJobsForPlayer(playerNumber).m_jobs)
			{
				if (!IsPending(job))
				{
					continue;
				}
				m_rewarded.Add(job);
				if (scoreTracking != null)
				{
					scoreTracking.GetScoreDataForPlayer(playerNumber).AddCredits(PlayerScoreTracking.XPCategory.Jobs, job.m_rewardedCredits);
				}
				if (player != null && player.PlayerStats != null)
				{
					player.PlayerStats.IncreaseJobsCompletedForMission(levelName);
					PlayerProfile profile = player.PlayerStats.Profile;
					if (profile != null && profile.Jobs != null)
					{
						profile.Jobs.SetProfileValue(ProfileKeys.BuildJobCompletedKey(job.m_UndertakingName, levelName), true);
					}
				}
			}
		}
	}

	private bool IsPending(Undertaking job)
	{
		return job.Completed && !job.PreviouslyCompleted && !m_rewarded.Contains(job);
	}

	/// <summary>
	/// Looks up the mission's jobs and deals them to the players the level has.
	/// </summary>
	private void StartPlayerJobs()
	{
		m_allPlayerJobs = new JobSet[c_maxPlayers];
		Array.Clear(m_dealtTo, 0, c_maxPlayers);
		m_rewarded.Clear();
		Bootstrap bootstrap = Bootstrap.Instance;
		m_levelName = Helpers.GetLoadedSceneName();
		m_missionData = (bootstrap != null && bootstrap.missionDB != null) ? bootstrap.missionDB.GetMissionData(m_levelName) : null;
		if (m_missionData != null)
		{
			DealPlayerJobs();
		}
	}

	/// <summary>
	/// Copies the mission's jobs from the templates, in the mission's order, for each player (local
	/// or remote) not yet dealt them; slots with no player stay empty.
	/// </summary>
	private void DealPlayerJobs()
	{
		if (m_userManager == null)
		{
			return;
		}
		using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
		{
			while (players.MoveNext())
			{
				UserManager.Player player = players.Current;
				int index = (int)player.PlayerNumber;
				if (index < 0 || index >= c_maxPlayers || player.PlayerControl == null || m_dealtTo[index] == player.PlayerControl)
				{
					continue;
				}
				PlayerProfile profile = (player.PlayerStats != null) ? player.PlayerStats.Profile : null;
				List<Undertaking> jobs = new List<Undertaking>();
				foreach (string jobName in m_missionData.m_jobs)
				{
					Undertaking template;
					if (jobName == null || !m_allJobs.TryGetValue(jobName, out template))
					{
						continue;
					}
					Undertaking job = new Undertaking(template);
					job.Player = player.PlayerControl;
					object done = (profile != null && profile.Jobs != null) ? profile.Jobs.GetProfileValue(ProfileKeys.BuildJobCompletedKey(jobName, m_levelName)) : null;
					job.PreviouslyCompleted = (done is bool) && (bool)done;
					jobs.Add(job);
				}
				m_allPlayerJobs[index] = new JobSet(jobs.ToArray());
				m_dealtTo[index] = player.PlayerControl;
			}
		}
	}
}
