/*
 * Each time it is enabled, it tells the global AIWaveManager to trigger its enemies, and logs an
 * error if there is none.
 */
using UnityEngine;

public class Type4Trigger : MonoBehaviour
{
	private void OnEnable()
	{
		AIWaveManager aIWaveManager = (AIWaveManager)GameLogic.AIWaveManager;
		if (aIWaveManager != null)
		{
			aIWaveManager.TriggerEnemies();
		}
		else
		{
			Debug.LogError("No AIWaveManager found by Type4Trigger", this);
		}
	}
}
