/*
 * Lets a debug caller make the AI from a linked spawner request a chosen VO. Awake captures AIs
 * that were already spawned and registers for later spawns. PlayVO forwards the selected VO with 0
 * and the repeat-delay override flag.
 */
using UnityEngine;
using EnumCache = EnumCacheContiguous<VOManager.VO>;

public class VODebug : MonoBehaviour
{
	public EnemySpawn m_spawner;
	public VOManager.VO m_currentVOToPlay;
	public bool m_overrideVORepeatDelay = true;

	AI m_ai;

	void Awake()
    {
		if (m_spawner != null)
		{
			foreach (GameObject obj in m_spawner.ObjectsSpawned())
			{
				SetVODebugAI(m_spawner, obj);
			}

			m_spawner.AddSpawnDelegate(SetVODebugAI);
		}
    }

	void SetVODebugAI(Spawner spawner, GameObject objectSpawned)
	{
		if (m_ai != null)
		{
			Debug.LogError("VODebug is attached to a spawner which has spawned more than one AI. Don't know which will play the VO.", this);
		}

		// When there are several spawns, the error is logged and the newest AI replaces the
		// earlier one.
		m_ai = objectSpawned.GetComponent<AI>();
	}
	
	public void PlayVO()
	{
		if (m_ai != null && m_ai.AIVO != null)
		{
			m_ai.AIVO.RequestPlayVO(m_currentVOToPlay, 0, m_overrideVORepeatDelay);
		}
		else
		{
			Debug.LogError("VODebug can't play VO, we don't have an AI to play it with.", this);
		}
	}
}
