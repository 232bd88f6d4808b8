/*
 * Represents a safe-house painting whose completion is the sum of completed values over its listed
 * missions for the local lead player. Each instance registers in a static set for enumeration.
 * Compute runs when the level loads and whenever progress is queried, and caches totals once a
 * lead player exists. Non-master clients report an override set from networked data instead.
 * ShowPainting replaces the spawned prefab with the completed or incomplete variant, placed at
 * this object's position and rotation.
 */
using System.Collections.Generic;
using UnityEngine;

/// @ingroup Network
public class SafeHousePainting : MonoBehaviour, ILevelState
{
	public string[] m_missions;
    public GameObject m_completedPrefab;
    public GameObject m_incompletedPrefab;
	GameObject m_paintingGO;
	/// <summary>
	/// Becomes true only once a lead player exists, so Compute keeps retrying until then.
	/// </summary>
	bool m_computed;
	float m_totalValues;
    float m_collectedValues;
    static HashSet<SafeHousePainting> m_all = new HashSet<SafeHousePainting>();

    float m_completion01;
    float? m_completion01Override;
    
	/// <summary>
	/// On every load-state change, removes the first child named EditorPainting before computing.
	/// </summary>
	void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
	{
		foreach (Transform child in transform)
		{
			if (child.name == "EditorPainting")
			{
				DestroyImmediate(child.gameObject);
				break;
			}
		}

		if (state == LevelData.LevelLoadState.Loaded)
		{
			Compute();
		}
	}

    public static IEnumerable<SafeHousePainting> Paintings()
    {
        foreach (var painting in m_all)
        {
            yield return painting;
        }
    }

    void Awake()
    {
        m_all.Add(this);
    }

    void OnDestroy()
    {
        m_all.Remove(this);
    }

    public void SetPercentageCompletedOverride(float percent)
    {
        m_completion01Override = percent;
    }

	public float PercentageCompleted
	{
		get
		{
			Compute();
			float value = 0;
            // The override applies only on non-master clients; the master always reports its own
            // computed value.
            if (m_completion01Override != null && !NetManager.isMasterClient)
            {
                value = m_completion01Override.Value;
            }
            else
            {
                value = m_completion01;
            }
			// Returns a whole percent, so a fraction of 0.456 rounds to 46.
			return Mathf.RoundToInt(value*100f);
		}
	}

	public bool Completed
	{
		get
		{
			Compute();
			return m_collectedValues == m_totalValues;
		}
	}

	public void ShowPainting(bool completed)
	{
		// Any previously spawned painting is destroyed so that only one copy exists.
		if (m_paintingGO != null)
		{
			Destroy(m_paintingGO);
		}

		GameObject paintingPrefab = completed ? m_completedPrefab : m_incompletedPrefab;
		if (paintingPrefab != null)
		{
			m_paintingGO = Instantiate(paintingPrefab);
            if (m_paintingGO != null)
            {
                m_paintingGO.transform.position = transform.position;
                m_paintingGO.transform.rotation = transform.rotation;
            }
		}
	}

	void Compute()
	{
		if (!m_computed)
		{
			m_totalValues = 0;
			m_collectedValues = 0;

			var userManager = UserManager.Instance;
			var player = userManager.GetLocalLeadPlayer(true);

			MissionDB missionDB = null;
			var bootstrap = Bootstrap.Instance;
			if (bootstrap != null)
			{
				missionDB = bootstrap.missionDB;
			}
			
			if (player != null)
			{
				foreach (var missionString in m_missions)
				{
					var missionCompletionData = MissionCompletion.CalculateMissionCompletionData(userManager, missionDB, player, missionString);
					m_totalValues += missionCompletionData.totalValue;
					m_collectedValues += missionCompletionData.completedValue;
				}
				// Collected over total, clamped to 0..1: 3 collected of 4 gives 0.75.
				m_completion01 = Mathf.Clamp01(m_collectedValues / m_totalValues);
				m_computed = true;
			}
		}
	}
}
