using UnityEngine;

/// <summary>
/// How much of a mission a player has done, from their profile: objectives of each kind, jobs and
/// tokens collected against what the mission holds, plus whether its artifact was taken.
/// </summary>
public static class MissionCompletion
{
	public class MissionCompletionData
	{
		public int completedValue;
		public int totalValue;
		public int collectedArtifacts;
	}

	public static MissionCompletionData CalculateMissionCompletionData(UserManager userManager, MissionDB missionDB, UserManager.Player player, string missionName)
	{
		MissionCompletionData data = new MissionCompletionData();
		MissionDB.MissionData missionData = (missionDB != null && missionName != null) ? missionDB.GetMissionData(missionName) : null;
		PlayerStats stats = (player != null) ? player.PlayerStats : null;
		if (missionData == null)
		{
			return data;
		}
		for (int type = 0; type < (int)PlayerScoreTracking.ObjectiveType.NumObjectiveTypes; type++)
		{
			PlayerScoreTracking.ObjectiveType objectiveType = (PlayerScoreTracking.ObjectiveType)type;
			int objectives = missionDB.GetNumberOfObjectives(missionName, objectiveType);
			data.totalValue += objectives;
			if (stats != null)
			{
				data.completedValue += Mathf.Min(stats.GetNumberOfObjectivesCompleted(missionName, objectiveType), objectives);
			}
		}
		data.totalValue += missionData.m_jobs.Count + missionData.m_numOfWeaponTokens + missionData.m_numOfGearTokens;
		if (stats != null)
		{
			data.completedValue += Mathf.Min(stats.GetJobsCompletedForMission(missionName), missionData.m_jobs.Count);
			data.completedValue += Mathf.Min(stats.GetWeaponTokensCollectForMission(missionName), missionData.m_numOfWeaponTokens);
			data.completedValue += Mathf.Min(stats.GetGearTokensCollectForMission(missionName), missionData.m_numOfGearTokens);
			data.collectedArtifacts = stats.GetArtifactCollectedForMission(missionName) ? 1 : 0;
		}
		return data;
	}

	/// <summary>
	/// At the end of a mission: keeps the player's best completion of it (percent) in the
	/// mission's profile stats.
	/// </summary>
	public static void ReportMissionCompletion(UserManager userManager, MissionDB missionDB, UserManager.Player player)
	{
		string missionName = Helpers.GetLoadedSceneName();
		MissionCompletionData data = CalculateMissionCompletionData(userManager, missionDB, player, missionName);
		if (player == null || player.PlayerStats == null || player.PlayerStats.Profile == null || data.totalValue == 0)
		{
			return;
		}
		int percent = (100 * data.completedValue) / data.totalValue;
		player.PlayerStats.Profile.GetStatsForMission(missionName).SetProfileValueIfGreater("CompletionPercent", percent);
	}
}
