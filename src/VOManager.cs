using EnumCache = EnumCacheContiguous<VOManager.VO>;
using UnityEngine;
using System;
using System.Collections.Generic;

public class VOManager : GenericDeterministicUpdateObject
{
	private class VOAttribute : System.Attribute
	{
		private VOAttribute()
		{
		}

		public VOAttribute(string aiClipName, string npcClipName, int priority, float minRepeatTime, bool plays2D)
		{
			this.AIClipName = aiClipName;
			this.NPCClipName = npcClipName;
			this.Priority = priority;
			this.MinRepeatTime = minRepeatTime;
			this.Plays2D = plays2D;
		}

		public string AIClipName
		{
			get;
			private set;
		}

		public string NPCClipName
		{
			get;
			private set;
		}

		public int Priority
		{
			get;
			private set;
		}

		public float MinRepeatTime
		{
			get;
			private set;
		}

		public bool Plays2D
		{
			get;
			private set;
		}
	}

	public enum VO
	{
		// 0 - AIClipName, 1 - NPCClipName, 2 - Priority, 3 - MinRepeatTime 4 - Play2D
		[VOManager.VOAttribute("NONE", "NONE", 0, 0, false)]
		None,
		[VOManager.VOAttribute("VO_BodyFound", "NONE", 3, 10, false)]
		DeadBodyFound,
		[VOManager.VOAttribute("NONE", "NONE", 3, 10, false)]
		UnconsciousBodyFound,
		[VOManager.VOAttribute("VO_Damage", "VO_AssTargetDamage", 4, 0, false)]
		Damage,
		[VOManager.VOAttribute("VO_Distracted", "NONE", 1, 10, false)]
		Distracted,
		[VOManager.VOAttribute("VO_Greeting", "NONE", 0, 10, false)]
		Greeting,
		[VOManager.VOAttribute("VO_ItemTampered", "NONE", 2, 10, false)]
		ItemTampered,
		[VOManager.VOAttribute("VO_Patrol", "VO_AssTargetIdle", 0, 10, false)]
		Patrol,
		[VOManager.VOAttribute("VO_ReportThreat", "NONE", 2, 0, false)]
		ReportThreat,
		[VOManager.VOAttribute("VO_CallBackup", "NONE", 2, 0, false)]
		CallBackup,
		[VOManager.VOAttribute("VO_SearchStartSeenPlayer", "NONE", 1, 10, false)]
		SearchStartSeenPlayer,
		[VOManager.VOAttribute("VO_SearchStartSuspicious", "NONE", 1, 10, false)]
		SearchStartSuspicious,
		[VOManager.VOAttribute("VO_SearchEndSeenPlayer", "NONE", 1, 10, false)]
		SearchEndSeenPlayer,
		[VOManager.VOAttribute("VO_SearchEndSuspicious", "NONE", 1, 10, false)]
		SearchEndSuspicious,
		[VOManager.VOAttribute("VO_SearchEndSuspicious", "NONE", 1, 10, false)]
		SearchEndHeardSound,
		[VOManager.VOAttribute("VO_CheckPockets", "NONE", 2, 10, false)]
		CheckPockets,
		[VOManager.VOAttribute("VO_Conversation", "NONE", 2, 0, false)]
		Conversation,
		[VOManager.VOAttribute("VO_DeathWeapon", "VO_AssTargetDeath", 5, 0, false)]
		DeathWeapon,
		[VOManager.VOAttribute("VO_DeathLoudTakedown", "VO_AssTargetTakedown", 5, 0, false)]
		DeathLoudTakedown,
		[VOManager.VOAttribute("VO_DeathQuietTakedown", "VO_AssTargetTakedown", 5, 0, false)]
		DeathQuietTakedown,
		[VOManager.VOAttribute("VO_Electrocuted", "VO_AssTargetElectrocute", 4, 0, false)]
		Electrocuted,
		[VOManager.VOAttribute("VO_PlayerKilled", "NONE", 3, 10, false)]
		KilledPlayer,
		[VOManager.VOAttribute("VO_KnockedOut", "NONE", 0, 10, false)]
		KnockedOut,
		[VOManager.VOAttribute("VO_PlayerSpotted", "NONE", 3, 10, false)]
		PlayerSpotted,
		[VOManager.VOAttribute("VO_CombatReaction", "NONE", 1, 10, false)]
		CombatReaction,
		[VOManager.VOAttribute("VO_RunForAlarm", "NONE", 2, 10, false)]
		RunForAlarm,
		[VOManager.VOAttribute("VO_AreaClear", "NONE", 1, 10, false)]
		AreaClear,
		[VOManager.VOAttribute("VO_ImportantBodyFound", "NONE", 3, 10, false)]
		ImportantBodyFound,
		[VOManager.VOAttribute("VO_ItemMissing", "NONE", 2, 10, false)]
		ItemMissing,
		[VOManager.VOAttribute("VO_GrenadeReact", "NONE", 3, 10, false)]
		GrenadeReact,
		[VOManager.VOAttribute("VO_Shove", "NONE", 3, 0, false)]
		Shove,
		[VOManager.VOAttribute("VO_DeathLoudTakedownSeated", "NONE", 5, 0, false)]
		DeathLoudTakedownSeated,
		[VOManager.VOAttribute("VO_DeathQuietTakedownSeated", "NONE", 5, 0, false)]
		DeathQuietTakedownSeated,
		[VOManager.VOAttribute("VO_MeleeReact", "VO_AssTargetMeleeRact", 3, 0, false)]
		MeleeReaction,
		[VOManager.VOAttribute("VO_SearchStartStunned", "NONE", 1, 10, false)]
		SearchStartStunned,
		[VOManager.VOAttribute("VO_RadioJammer", "NONE", 2, 10, false)]
		RadioJammer,
		[VOManager.VOAttribute("VO_LightsOut", "NONE", 2, 10, false)]
		LightsOut,
		[VOManager.VOAttribute("VO_Neuraliser", "NONE", 1, 10, false)]
		Neuraliser,
		[VOManager.VOAttribute("NONE", "VO_AssTargetSurrender", 3, 10, false)]
		Surrender,
		[VOManager.VOAttribute("NONE", "VO_AssTargetRunaway", 3, 10, false)]
		Flee,
		[VOManager.VOAttribute("NONE", "VO_AssTargetTannoy", 0, 0, true)]
		NPCTannoy,// NPC announcements
		[VOManager.VOAttribute("VO_AITannoy", "NONE", 0, 0, true)]
		GuardTannoy, // Guard announcements
		[VOManager.VOAttribute("VO_AITannoyPlayerDead", "NONE", 4, 0, true)]
		GuardTannoyPlayerDead,
		[VOManager.VOAttribute("NONE", "VO_AssTargetTannoyPlayerDead", 4, 0, true)]
		NPCTannoyPlayerDead,
		[VOManager.VOAttribute("NONE", "VO_AssTargetPlayerDead", 3, 0, false)]
		NPCPlayerDead,
		[VOManager.VOAttribute("VO_Damage_NoThreat", "NONE", 3, 0, false)]
		DamageNoThreat,
		[VOManager.VOAttribute("VO_SearchStartBodyfound", "NONE", 1, 10, false)]
		SearchStartBodyfound,
		[VOManager.VOAttribute("VO_SearchEndBodyfound", "NONE", 1, 10, false)]
		SearchEndBodyfound,
		[VOManager.VOAttribute("VO_Interrogate", "NONE", 3, 0, false)]
		Interrogate
	}

	public enum VOClass
	{
		GuardClass1VO1,
		GuardClass1VO2,
		GuardClass23VO1,
		GuardClass23VO2,
		GuardClass45VO1,
		GuardClass45VO2,
		GuardClass45VO3
	}

	const float kMetresPerSecondToIgnoreRepeatTime = 3.0f;
	const int initialVORecordsLen = 1;

	struct PlayedVORecord
	{
		public float m_playedTime;
		public Vector3 m_soundPos;

		public PlayedVORecord(float time, Vector3 pos)
		{
			m_playedTime = time;
			m_soundPos = pos;
		}
	}

	public static EnumCache VOCache = new EnumCache();

	VOManager.PlayedVORecord[][] m_playedVORecords;
	int[] m_playedVORecordsCount;
	float[] m_minRepeatTime;
	AudioManager m_audioManager;
	static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[4];

	public override bool DoFixedUpdate
	{
		get { return false; }
	}

	public override bool DoLateUpdate
	{
		get { return false; }
	}

	public override bool DoUpdate
	{
		get { return true; }
	}

	public static void PrePopulateVOCache()
	{
		int numSpawnTypes = Enum.GetValues(typeof(VO)).Length;

		for (int i = 0; i < numSpawnTypes; ++i)
		{
			Enum e = VOCache.Get(i);
			string aiClip = EnumHelpers.GetAttribute<VOAttribute>(ref e).AIClipName;
			string npcClip = EnumHelpers.GetAttribute<VOAttribute>(ref e).NPCClipName;
			int priority = EnumHelpers.GetAttribute<VOAttribute>(ref e).Priority;
			float repeatTime = EnumHelpers.GetAttribute<VOAttribute>(ref e).MinRepeatTime;
			bool play2d = EnumHelpers.GetAttribute<VOAttribute>(ref e).Plays2D;
		}
	}

	private string GetAIClipName(VO vo)
	{
		string ret;
		try
		{
			Enum e = VOCache.Get((int)vo);
			ret = EnumHelpers.GetAttribute<VOAttribute>(ref e).AIClipName;
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			ret = string.Empty;
		}
		return ret;
	}

	private string GetNPCClipName(VO vo)
	{
		string ret;
		try
		{
			Enum e = VOCache.Get((int)vo);
			ret = EnumHelpers.GetAttribute<VOAttribute>(ref e).NPCClipName;
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			ret = string.Empty;
		}
		return ret;
	}

	public static int GetPriority(VO vo)
	{
		int ret;
		try
		{
			Enum e = VOCache.Get((int)vo);
			ret = EnumHelpers.GetAttribute<VOAttribute>(ref e).Priority;
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			ret = -1;
		}
		return ret;
	}

	private float CalcMinRepeatTime(VO vo)
	{
		float ret;
		try
		{
			Enum e = VOCache.Get((int)vo);
			ret = EnumHelpers.GetAttribute<VOAttribute>(ref e).MinRepeatTime;
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			ret = 0f;
		}
		return ret;
	}

	private float GetMinRepeatTime(VO vo)
	{
		return m_minRepeatTime[(int)vo];
	}

	private float GetSqrDistanceToIgnoreRepeatTime(VO vo)
	{
		float minRepeatTime = GetMinRepeatTime(vo);
		return minRepeatTime * minRepeatTime * kMetresPerSecondToIgnoreRepeatTime*kMetresPerSecondToIgnoreRepeatTime;
	}

	private bool GetPlays2D(VO vo)
	{
		bool ret;
		try
		{
			Enum e = VOCache.Get((int)vo);
			ret = EnumHelpers.GetAttribute<VOAttribute>(ref e).Plays2D;
		}
		catch (System.Exception e)
		{
			Debug.LogException(e);
			ret = false;
		}
		return ret;
	}

	protected override void Start()
	{
		base.Start();

		m_audioManager = (AudioManager)PersistentScripts.AudioManager;
		Array values = Enum.GetValues(typeof(VO));
		int numValues = values.Length;

		m_playedVORecords = new PlayedVORecord[numValues][];
		m_minRepeatTime = new float[numValues];
		m_playedVORecordsCount = new int[numValues];

		int voIt = 0;
		foreach (VO vo in values)
		{
			m_playedVORecords[voIt] = new PlayedVORecord[initialVORecordsLen];
			m_minRepeatTime[voIt] = CalcMinRepeatTime(vo);
			m_playedVORecordsCount[voIt] = 0;
			++voIt;
		}
	}

	public override void DUOUpdate()
	{
		base.DUOUpdate();

		float sTime = Time.time;

		for (int voIt = 0; voIt < m_playedVORecords.Length; ++voIt)
		{
			float minTimeDif = GetMinRepeatTime((VO)voIt);

			int numRecords = m_playedVORecordsCount[voIt];
			m_playedVORecordsCount[voIt] = 0;

			for (int recIt = 0; recIt < numRecords; ++recIt)
			{
				if ((sTime - m_playedVORecords[voIt][recIt].m_playedTime) <= minTimeDif)
				{
					if (m_playedVORecordsCount[voIt] == recIt)
					{
						++m_playedVORecordsCount[voIt];
					}
					else
					{
						m_playedVORecords[voIt][m_playedVORecordsCount[voIt]++] = m_playedVORecords[voIt][recIt];
					}
				}
				else
				{
					// Old record, no longer any need to store it
				}
			}
		}
	}

	public void RequestPlayVO(VO vo, AIVO aiVO, bool deathSound, AudioClipInstance audioClipInstance, int scenario = 0)
	{
		if (vo == VO.None)
		{
			Debug.LogError("Requested to play None VO, probably shouldn't have done that.");
		}

		float minTimeDif = GetMinRepeatTime(vo);
		float sqrDistanceToIgnore = GetSqrDistanceToIgnoreRepeatTime(vo);

		bool tooRecent = false;

		int voInt = (int)vo;
		int numRecords = m_playedVORecordsCount[voInt];

		for (int recIt = 0; recIt < numRecords; ++recIt)
		{
			PlayedVORecord record = m_playedVORecords[voInt][recIt];

			// Check time
			if ((Time.time - record.m_playedTime) <= minTimeDif)
			{
				// Check sound POS
				Vector3 difVec = record.m_soundPos - aiVO.transform.position;
				float sqrMag = difVec.sqrMagnitude;
				if (sqrMag <= sqrDistanceToIgnore)
				{
					tooRecent = true;
					break;
				}
			}
		}

		bool playedSound = false;

		if (tooRecent == false)
		{
			string clipName;
			if (aiVO.IsNPC)
			{
				clipName = GetNPCClipName(vo);
			}
			else
			{
				clipName = GetAIClipName(vo);
			}

			if (clipName != "NONE")
			{
				m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Class", new AudioParameterValue().SetInt(aiVO.VOAudioType));
				m_audioParams[1] = new KeyValuePair<string, AudioParameterValue>("Scenario", new AudioParameterValue().SetInt(scenario));
				m_audioParams[2] = new KeyValuePair<string, AudioParameterValue>("Class_threat", new AudioParameterValue().SetFloat(aiVO.ClassVOForThreatLevel));
				m_audioParams[3] = new KeyValuePair<string, AudioParameterValue>("Scenario_tier", new AudioParameterValue().SetFloat(ScenarioTierForCurrentTier(scenario)));
				
				m_audioManager.Play(clipName, AudioManager.Category.VO, false, GetPlays2D(vo) ? PooledObject<AudioLocation>.GetInstance().Construct(true) : PooledObject<AudioLocation>.GetInstance().Construct(aiVO.gameObject, true, float.MinValue, float.MaxValue, true, true, false), false, audioClipInstance, null, 1f, 1f, m_audioParams);
				if (audioClipInstance.Valid)
				{
					playedSound = true;
					
					if (m_playedVORecordsCount[voInt] == m_playedVORecords[voInt].Length)
					{
#if UNITY_EDITOR || UNITY_STANDALONE
						DebugHelpers.LogFormat(DebugHelpers.LogGroup.VO, "Extending {0}({1}) from {2} to {3}", vo, voInt, m_playedVORecords[voInt].Length, (m_playedVORecords[voInt].Length<<1));
#endif
						Array.Resize(ref m_playedVORecords[voInt], m_playedVORecords[voInt].Length << 1);
					}

					m_playedVORecords[voInt][m_playedVORecordsCount[voInt]++] = new PlayedVORecord(Time.time, aiVO.transform.position);
				}
			}
		}
		else
		{
			if (deathSound == true)
			{
				Debug.LogError("Requested Death VO: " + vo + " as played too recently close by.");
			}
		}

		// If we didn't play a sound we better make sure the AudioClipInstance provided to us isn't playing a sound already
		// since we will leak the sound and not have any way to stop it
		if (!playedSound)
		{
			if(m_audioManager.Stop(audioClipInstance))
			{
				Debug.LogWarning("Stopped a sound as the audio clip instance passed to RequestPlayVO was for a playing sound");
			}
		}
	}

	public void UpdateVOClipValidity(AudioClipInstance voClip, AIVO aiVO)
	{
		bool isUpdatable = m_audioManager.IsPlaying(voClip);
	}

	public void RequestStopVO(AudioClipInstance voClip, AIVO aiVO)
	{
		m_audioManager.Stop(voClip);
	}

	private float ScenarioTierForCurrentTier(int scenario)
	{
		const float kNumTiers = 6f;
		const float kLevelTierDelta = 2f;
		float levelTierContrib = (LevelData.levelTier * kLevelTierDelta + 1f) / kNumTiers;
		float contribForScenario = (float)scenario + levelTierContrib;
		return contribForScenario;
	}
}
