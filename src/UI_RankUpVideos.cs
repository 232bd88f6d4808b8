/*
 * Queues rank-up videos for newly reached tiers and plays them one after another when the object
 * is enabled, then advances the parent mission summary controller once. RegisterNewTier sets
 * flags; OnEnable starts the first flagged video, and Update moves to the next flagged one each
 * time the current one finishes.
 */
using System;
using UnityEngine;

public class UI_RankUpVideos : MonoBehaviour
{
	public bool HasRankUpVideoToShow
	{
		get
		{
			if (m_showRankUpVideos != null)
			{
				for (int i = 0; i < m_showRankUpVideos.Length; i++)
				{
					if (m_showRankUpVideos[i])
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public void RegisterNewTier(PlayerScoreTracking.Tier tier)
	{
		if (m_showRankUpVideos == null)
		{
			// Flags are sized to the video list on first use and are never cleared, so every tier
			// registered so far plays again on a later enable.
			m_showRankUpVideos = new bool[m_rankUpVideos.Length];
		}
		for (int i = 0; i < m_rankUpVideos.Length; i++)
		{
			// Several entries can share a tier; all of them are flagged.
			if (m_rankUpVideos[i].m_tier == tier)
			{
				m_showRankUpVideos[i] = true;
			}
		}
	}

	private void OnEnable()
	{
		m_summaryScreenController = base.gameObject.GetComponentInParent<UI_MissionSummaryScreenController>();
		m_advanced = false;
		if (m_showRankUpVideos != null)
		{
			for (int i = 0; i < m_showRankUpVideos.Length; i++)
			{
				if (m_showRankUpVideos[i])
				{
					m_rankUpVideos[i].m_video.gameObject.SetActive(true);
					m_currentlyPlayingVideoIndex = i;
					break;
				}
			}
		}
	}

	private void Update()
	{
		// The search looks only past the current index, so videos play in array order. Example:
		// flags at 1 and 3 play video 1, then video 3, and then the index becomes -1.
		if (m_currentlyPlayingVideoIndex >= 0 && m_rankUpVideos[this.m_currentlyPlayingVideoIndex].m_video.Finished)
		{
			bool flag = false;
			for (int i = m_currentlyPlayingVideoIndex + 1; i < m_showRankUpVideos.Length; i++)
			{
				if (m_showRankUpVideos[i])
				{
					m_rankUpVideos[i].m_video.gameObject.SetActive(true);
					m_currentlyPlayingVideoIndex = i;
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				m_currentlyPlayingVideoIndex = -1;
			}
		}
		// With no video flagged, this advances on the first frame; m_advanced limits it to one
		// call per enable.
		if (!m_advanced && m_currentlyPlayingVideoIndex == -1 && m_summaryScreenController != null)
		{
			m_summaryScreenController.Advance();
			m_advanced = true;
		}
	}

	private UI_MissionSummaryScreenController m_summaryScreenController;
	public UI_RankUpVideos.RankUpVideo[] m_rankUpVideos;
	private bool[] m_showRankUpVideos;
	private int m_currentlyPlayingVideoIndex = -1;
	private bool m_advanced;

	[Serializable]
	public class RankUpVideo
	{
		public PlayerScoreTracking.Tier m_tier;
		public UI_RawImageVideoPlayer m_video;
	}
}
