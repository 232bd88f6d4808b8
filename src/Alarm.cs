/*
 * Level alarm that, once any instance fires, fires every alarm in the level, adds a score event,
 * reports a stat, tells the AI wave manager to trigger enemies and starts one global alarm sound.
 * Instances register in the static AllLevelAlarms list on Awake, and an AINormal character inside
 * an alarm's trigger volume gets its NearAlarm pointed at that alarm. AlarmActivated runs the
 * activation locally and, when online, forwards it to other clients by RPC. The static flags
 * m_anyAlarmCurrentlyActivated and m_AllAlarmsTriggered limit the level-wide work to one run,
 * while each alarm still toggles its own object lists.
 */
using System.Collections.Generic;
using Tests.SceneValidation;
using UnityEngine;

public class Alarm : MonoBehaviour
{
	public bool AlarmBeingTargeted
	{
		get
		{
			return m_AlarmBeingTargeted;
		}
		set
		{
			m_AlarmBeingTargeted = value;
		}
	}

	public bool AlarmBeenTriggered
	{
		get
		{
			return m_AlarmBeenTriggered;
		}
		set
		{
			m_AlarmBeenTriggered = value;
		}
	}

	private void Awake()
	{
		// Every alarm that wakes resets the shared flag, so alarms loaded with a new level start
		// with none active.
		Alarm.m_anyAlarmCurrentlyActivated = false;
		Alarm.AllLevelAlarms.Add(this);
	}

	private void OnDestroy()
	{
		// Destroying any one alarm clears the whole shared list and the all-triggered flag; the
		// global sound is stopped only by the instance that started it, since only that one has
		// m_audioManager set.
		Alarm.AllLevelAlarms.Clear();
		Alarm.m_AllAlarmsTriggered = false;
		if (this.m_audioManager != null && this.m_alarmAudioClipInstance != null && this.m_alarmAudioClipInstance.Valid)
		{
			this.m_audioManager.Stop(this.m_alarmAudioClipInstance, false);
		}
	}

	private void Start()
	{
		if (this.m_netView == null)
		{
			this.m_netView = base.GetComponent<NetView>();
			if (this.m_netView != null && this.m_netView.netViewID != 0)
			{
				if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetViewID))
				{
					DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetViewID, "Alarm: {0} - NetView = {1} - ViewID = {2}", new object[]
					{
						base.gameObject.ToString(),
						this.m_netView.ToString(),
						this.m_netView.netViewID
					});
				}
			}
		}
		this.m_playerScoreTracking = PersistentScripts.PlayerScoreTracking;
	}

	public void AlarmActivated()
	{
		// Both branches run the activation locally first; online, other clients get the same RPC,
		// and with no NetView only the local run happens.
		if (NetManager.NetOfflineMode)
		{
			this.RPC_AlarmActivated();
		}
		else
		{
			this.RPC_AlarmActivated();
			if (this.m_netView != null)
			{
				this.m_netView.RPC("RPC_AlarmActivated", NetTargets.Others, new object[0]);
			}
		}
	}

	private void OnTriggerEnter(Collider collider)
	{
		// Only an enabled alarm in an active hierarchy registers itself as the nearby alarm of an
		// AINormal entering the trigger.
		if (base.enabled && base.gameObject.activeInHierarchy)
		{
			AINormal ainormal = MovingEntity.GetAINormal(collider.gameObject, true);
			if (ainormal != null)
			{
				ainormal.NearAlarm = this;
			}
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		// Exit has no enabled check and sets NearAlarm to null whichever alarm it currently points
		// at.
		AINormal ainormal = MovingEntity.GetAINormal(collider.gameObject, true);
		if (ainormal != null)
		{
			ainormal.NearAlarm = null;
		}
	}

	public static void TriggerAllAlarms()
	{
		// The flag limits this to one run per level; it is set only after the loop, but the nested
		// RPC_AlarmActivated calls cannot re-enter here because the caller set
		// m_anyAlarmCurrentlyActivated before calling.
		if (!Alarm.m_AllAlarmsTriggered)
		{
			using (List<Alarm>.Enumerator enumerator = Alarm.AllLevelAlarms.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					enumerator.Current.RPC_AlarmActivated();
				}
			}
			Alarm.m_AllAlarmsTriggered = true;
		}
	}

	/// <summary>
	/// Maps the loaded mission's location to the value passed as the sound's Area parameter, bank 0
	/// through tower 4; an unknown scene or location logs an error and returns -1.
	/// </summary>
	private static int GetAlarmSoundAreaID()
	{
		Bootstrap instance = Bootstrap.Instance;
		MissionDB missionDB = instance.missionDB;
		MissionDB.MissionData missionData = missionDB.GetMissionData(Helpers.GetLoadedSceneName());
		if (missionData != null)
		{
			if (missionData.m_missionLocation == LocalisationID.LOCATION_BANK)
			{
				return 0;
			}
			if (missionData.m_missionLocation == LocalisationID.LOCATION_DEN)
			{
				return 1;
			}
			if (missionData.m_missionLocation == LocalisationID.LOCATION_JUNKYARD)
			{
				return 2;
			}
			if (missionData.m_missionLocation == LocalisationID.LOCATION_MANSION)
			{
				return 3;
			}
			if (missionData.m_missionLocation == LocalisationID.LOCATION_TOWER)
			{
				return 4;
			}
		}
		Debug.LogError("Don't know what the area ID is for this scene, alarm sound will be wrong.");
		return -1;
	}

	[PunRPC]
	public void RPC_AlarmActivated()
	{
		if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetworkAlarm))
		{
			DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetworkAlarm, "RPC_AlarmActivated: UPDATE : {0}", new object[]
			{
				base.gameObject.ToString()
			});
		}
		if (base.enabled && base.gameObject.activeInHierarchy)
		{
			// Only the first activation in the level does the global work; setting the flag before
			// TriggerAllAlarms stops the alarms it activates, this one included, from scoring,
			// reporting stats or playing sound again.
			if (!Alarm.m_anyAlarmCurrentlyActivated)
			{
				this.m_playerScoreTracking.AddScore(PlayerScoreTracking.ScoreEvent.AlarmTriggered, -1, false);
				Alarm.m_anyAlarmCurrentlyActivated = true;
				StatEventSystem.ReportStat(StatsEvent.AlarmsTriggered, null, null);
				Alarm.TriggerAllAlarms();
				AIWaveManager aiwaveManager = (AIWaveManager)GameLogic.AIWaveManager;
				if (aiwaveManager != null)
				{
					aiwaveManager.TriggerEnemies();
				}
				this.m_audioManager = PersistentScripts.AudioManager;
				// The one shared parameter slot is overwritten on each play, so the array never
				// grows.
				Alarm.m_audioParams[0] = new KeyValuePair<string, AudioParameterValue>("Area", default(AudioParameterValue).SetInt(Alarm.GetAlarmSoundAreaID()));
				this.m_audioManager.Play("Env_AlarmGlobal", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(true), false, this.m_alarmAudioClipInstance, null, 1f, 1f, Alarm.m_audioParams, 0);
			}
			// Per-alarm effects run on every activation, so this alarm's lists are applied again
			// when TriggerAllAlarms reaches it; null entries are logged and skipped.
			this.m_AlarmBeenTriggered = true;
			GameObject[] objectsToActivate = this.m_ObjectsToActivate;
			for (int i = 0; i < objectsToActivate.Length; i++)
			{
				GameObject gameObject = objectsToActivate[i];
				if (gameObject != null)
				{
					gameObject.SetActive(true);
				}
				else
				{
					Debug.LogError("Null item in m_ObjectsToActivate", this);
				}
			}
			GameObject[] objectsToDeactivate = this.m_ObjectsToDeactivate;
			for (int j = 0; j < objectsToDeactivate.Length; j++)
			{
				GameObject gameObject2 = objectsToDeactivate[j];
				if (gameObject2 != null)
				{
					gameObject2.SetActive(false);
				}
				else
				{
					Debug.LogError("Null item in m_ObjectsToDeactivate", this);
				}
			}
		}
	}

	[TestNullGameObjectReferences]
	public GameObject m_AlarmMesh;

	public GameObject m_TargetPoint;

	[TestNullGameObjectReferences]
	public GameObject[] m_ObjectsToActivate;

	[TestNullGameObjectReferences]
	public GameObject[] m_ObjectsToDeactivate;

	private bool m_AlarmBeingTargeted;

	private bool m_AlarmBeenTriggered;

	private NetView m_netView;

	private AudioManager m_audioManager;

	private PlayerScoreTracking m_playerScoreTracking;

	private AudioClipInstance m_alarmAudioClipInstance = new AudioClipInstance();

	/// <summary>
	/// Shared by all alarms: true once any alarm has done the first-activation work.
	/// </summary>
	public static bool m_anyAlarmCurrentlyActivated = false;

	public static List<Alarm> AllLevelAlarms = new List<Alarm>();

	/// <summary>
	/// Set after TriggerAllAlarms has looped over the list, and cleared only in OnDestroy.
	/// </summary>
	private static bool m_AllAlarmsTriggered;

	private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[1];
}
