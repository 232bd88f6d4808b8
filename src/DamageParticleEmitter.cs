/*
 * Spawns particle effects where registered GameObjects are hit. Each enabled emitter adds itself
 * to a static map keyed by its own GameObject and removes itself when disabled. The static Spawn
 * runs every emitter on the hit object through a threshold, a probability roll and a spawn-once
 * flag, then instantiates its prefab at the hit point or its own spawn transform.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageParticleEmitter : MonoBehaviour {
	public GameObject m_particleSystem;
	[Range(0.0f, 1.0f)] public float m_spawnProbability = 1.0f;
    public int activationThreshold;
	public bool m_blockDefaultEffect = true;
	public bool m_spawnOnlyOnce;
    public Transform m_optionalSpawnLocation;

	bool m_available = true;
    int m_numAttemptedActivations;
	public static Dictionary<GameObject, List<DamageParticleEmitter>> m_gameObjectToEmitter = new Dictionary<GameObject, List<DamageParticleEmitter>>();
	
    public bool available
    {
        get 
		{
            // Reading this property counts as an activation attempt, so with a threshold of 2 the
            // first two reads return false and the third can return true.
            return (++m_numAttemptedActivations > activationThreshold) && m_available;
        }
    }

	public static bool Spawn(GameObject hit, Vector3 hitPoint, Quaternion hitRotation, int layer)
	{
        bool outBlockDefaultEffect = true;
		List<DamageParticleEmitter> emitters;

		if(m_gameObjectToEmitter.TryGetValue(hit, out emitters) && emitters != null)
		{
			int emittersCount = emitters.Count;
			for(int i = 0; i < emittersCount; ++i)
			{
				DamageParticleEmitter emitter = emitters[i];
				if(emitter != null)
				{
					// available is read before the probability roll, so every hit counts towards
					// the threshold even when the roll then fails.
					if(emitter.available && Random.value < emitter.m_spawnProbability)
					{
						Vector3 pos = hitPoint; Quaternion rot = hitRotation;
						emitter.SetPositionAndRotation(ref pos, ref rot);

                        // The result starts true and turns false as soon as one emitter that
                        // spawns has m_blockDefaultEffect set; emitters that fail the checks leave
                        // it untouched.
                        outBlockDefaultEffect &= !emitter.m_blockDefaultEffect;
						GameObject spawned = Instantiate(emitter.m_particleSystem, pos, rot);

						if(spawned != null) 
						{
							Helpers.ChangeLayersRecursivelyRegardlessOfOldLayer(spawned.transform, layer, true);
						}
					}
				}
			}
		}

        return outBlockDefaultEffect;
	}

    public void Awake()
    { }

    public void SetPositionAndRotation(ref Vector3 pos, ref Quaternion rot)
	{
        if (m_optionalSpawnLocation != null)
        {
            pos = m_optionalSpawnLocation.position;
            rot = m_optionalSpawnLocation.rotation;
        }
            
        if(m_spawnOnlyOnce)
			m_available = false;
    }

    void OnEnable()
    {
        List<DamageParticleEmitter> emitters;
        if(!m_gameObjectToEmitter.TryGetValue(gameObject, out emitters)) 
		{
            emitters = new List<DamageParticleEmitter>();
            m_gameObjectToEmitter.Add(gameObject, emitters);
        }

        if(emitters != null) 
		{
            emitters.Add(this);
        }
    }

    void OnDisable()
    {
        List<DamageParticleEmitter> emitters;
        if(m_gameObjectToEmitter.TryGetValue(gameObject, out emitters)) 
		{
            emitters.RemoveAll(o => o == this);
            if(emitters.Count == 0) 
			{
                m_gameObjectToEmitter.Remove(gameObject);
            }
        }
    }
}
