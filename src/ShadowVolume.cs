/*
 * Classifies each shadow volume at load time as an alcove or not, based on its footprint, then
 * finds the floor beneath it and the most open horizontal direction (Forward). Alcoves also get a
 * projector, placed against the nearest wall and set to that wall's layer. Each update, an alcove
 * checks for nearby players on a staggered frame schedule and turns its projector on or off to
 * match. Membership and occupancy come from TrackingVolume<ShadowVolumeT>; the static enumerators
 * here walk its shared m_all array.
 */
using UnityEngine;
using System.Collections;
using System;

public class ShadowVolume : TrackingVolume<ShadowVolumeT>
{
	/// <summary>
	/// This is a squared distance, so a player must be within 4 units (4 × 4 = 16) of the volume's
	/// pivot to light the projector.
	/// </summary>
	private const float m_maxSqrDistToEnableProjector = 16.0f;
	/// <summary>
	/// Each alcove measures player distances on only one frame in five, so the cost is spread
	/// across frames.
	/// </summary>
	private const int m_roundRobinRate = 5;
	private const int MaxRaycastHits = 32;

	public bool m_useProjector = true;
	public bool m_debugPositioning = false;

	private static GameObject m_alcoveProjectorPrefab = null;
	
	private bool m_isAlcove = false;
	private GameObject m_alcoveProjector = null;
	private ProjectorController m_alcoveProjectorController = null;
	/// <summary>
	/// Shared across all instances and incremented once per alcove in Awake, so consecutive alcoves
	/// get consecutive slots modulo m_roundRobinRate.
	/// </summary>
	private static int m_roundRobinCount = 0;
	/// <summary>
	/// A single static hit buffer that every instance's Awake reuses; floor raycasts report at most
	/// 32 hits.
	/// </summary>
	private static RaycastHit[] hits = new RaycastHit[MaxRaycastHits];
	private int m_roundRobinNumber = 0;
	private UserManager m_userManager = null;

	public Vector3 FloorPosition { get; private set; }
	public Vector3 Forward { get; private set; }

	public override bool DoUpdate { get { return true; } }

	public bool IsAlcove()
	{
		return m_isAlcove;
	}

	public static System.Collections.Generic.IEnumerable<ShadowVolume> ShadowVolumes()
	{
		int numVolumes = m_all.Length;
		for( int i = 0; i < numVolumes; ++i )
		{
			yield return m_all[i] as ShadowVolume;
		}
	}
	
	public static System.Collections.Generic.IEnumerable<ShadowVolume> Alcoves()
	{
		int numVolumes = m_all.Length;
		for( int i = 0; i < numVolumes; ++i )
		{
			ShadowVolume volume = m_all[i] as ShadowVolume;
			if (volume.IsAlcove())
			{
				yield return volume;
			}
		}
	}

	/// <summary>
	/// TrackableInAnyVolume is a single dictionary lookup covering every ShadowVolume. The
	/// per-alcove scan runs only when that lookup succeeds, and both tests use the default
	/// centre-only rule.
	/// </summary>
	public static bool TrackableInAnyAlcove(ITrackable trackable)
	{
		// most of the time we avoid this expensive test
		if (TrackableInAnyVolume(trackable))
		{
			foreach( ShadowVolume alcove in Alcoves() )
			{
		    	if (alcove.TrackableInThisVolume(trackable))
		    	{
		    		return true;
		    	}
		    }
		}
		
		return false;
	}

	protected override void Awake()
	{
		base.Awake();

	    // World bounds already include the object's scale, so they are used as they are in the
	    // alcove size test.
	    Vector3 scale = m_collider.bounds.size;
		// Uses world-space bounds, so for example a 1.5 × 1.8 footprint is an alcove, while 1.5 ×
		// 2.0 is not because the test is strict.
		m_isAlcove = (scale.x < 2.0f && scale.z < 2.0f);

		// The ray starts 1 unit above the pivot and travels 3 units down, so it covers pivot +1 to
		// pivot −2. The first non-trigger hit becomes the floor; if nothing is hit, FloorPosition
		// stays at pivot + up.
		FloorPosition = transform.position + Vector3.up;
		int hitCount = PhysicsHelper.RaycastAllInOrder(FloorPosition, Vector3.down, 3.0f, hits);
		bool foundFloor = false;
		for (int i = 0; i < hitCount; ++i)
		{
			RaycastHit hit = hits[i];
			if (!hit.collider.isTrigger)
			{
				FloorPosition = hit.point;
				foundFloor = true;
				if (m_debugPositioning)
				{
					Debug.DrawLine(FloorPosition, FloorPosition + Vector3.down * 3.0f, Color.green, float.MaxValue);	
					DebugHelpers.DebugDrawCross(hit.point, 0.1f, Color.red, float.MaxValue);
					Debug.LogWarning("Shadow volume down raycast hit " + hit.collider.ToString() + " [click me for the collider]", hit.collider);
				}
				break;
			}
		}
		if (!foundFloor)
		{
			Debug.LogError("No floor under shadow volume", this);
		}

		// Rays are cast from 1 unit above the floor along the four local axes. A miss counts as
		// float.MaxValue, so for an alcove walled on three sides the open side wins. Ties keep the
		// earlier direction because the comparison is strict.
		int darkestDirection = 0;
		float longestDist = 0.0f;
        Vector3[] directions = { transform.forward, -transform.forward, transform.right, -transform.right };
		int numWalls = 0;
		// The layer only changes while it still equals the volume's own layer. In practice this
		// takes the first hit whose layer maps to a floor number rather than the −1000 sentinel.
		int foundWallLayer = gameObject.layer;  // if we can't find a wall, set the layer to the shadow volume's layer
		for (int i = 0; i < directions.Length; ++i)
		{
			RaycastHit hit = new RaycastHit();
			bool wallHit = Physics.Raycast(FloorPosition + Vector3.up, directions[i], out hit, float.PositiveInfinity, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
			float dist = wallHit ? hit.distance : float.MaxValue;
			if (wallHit)
			{
				++numWalls;
				// check this is a wall with a layer, and not the floor or a ceiling
				if (foundWallLayer == gameObject.layer &&
					hit.collider != null &&
					hit.collider.gameObject != null &&
					MultiFloor.LayerToFloorNumber(hit.collider.gameObject.layer) != -1000)
				{
					foundWallLayer = hit.collider.gameObject.layer;
				}
			}
			if (dist > longestDist)
			{
				longestDist = dist;
				darkestDirection = i;
			}
		}
		if (numWalls < 3 && IsAlcove())
		{
			Debug.LogError("Alcove does not have walls on 3 sides? [click me]", this);
		}
		Forward = directions[darkestDirection];

		if (m_debugPositioning)
		{
			Debug.DrawLine(FloorPosition, FloorPosition + Forward * 3.0f, Color.white, float.MaxValue);
		}
		
		// Do all the projector stuff for alcoves
		if (m_isAlcove)
		{
			// Slots are assigned in Awake order, which spreads alcoves evenly over the five frame
			// phases.
			m_roundRobinNumber = m_roundRobinCount++;

			// The prefab is loaded once and cached statically for all alcoves. If the load fails,
			// no projector is made and DUOUpdate leaves everything off.
			if (m_alcoveProjectorPrefab == null)
			{
				m_alcoveProjectorPrefab = Resources.Load<GameObject>("Prefabs/AlcoveProjector");
			}
			if (m_alcoveProjectorPrefab != null)
			{
				// The name is registered before Instantiate and validated after it, bracketing
				// that single instantiation.
				DeterministicUpdateObjectData.SetNextName("AlcoveProjector");
				m_alcoveProjector = Instantiate(m_alcoveProjectorPrefab);
				DeterministicUpdateObjectData.ValidateNameUsed();
				
				// projected things in this alcove should be on the layer of the wall we're against
				m_alcoveProjector.layer = foundWallLayer;
				
				m_alcoveProjector.transform.SetParent(transform);
				m_alcoveProjector.transform.localRotation = Quaternion.Euler(270.0f, 0.0f, 0.0f);
				// The position is computed in world space: 0.25 units along Forward and 0.5 units
				// below the volume's pivot.
				Vector3 position = Forward * 0.25f - Vector3.up * 0.5f;
				m_alcoveProjector.transform.position = transform.position + position;
				
				Projector projector = m_alcoveProjector.GetComponentInChildren<Projector>(true);
				if (projector != null)
				{
					// projected things in this alcove should display for everything except the layer of the wall we're against
					projector.ignoreLayers = ~LayerMask.GetMask(LayerMask.LayerToName(foundWallLayer));
				}
				
				m_alcoveProjectorController = m_alcoveProjector.GetComponent<ProjectorController>();
				if (m_alcoveProjectorController != null)
				{
					m_alcoveProjectorController.ProjectorColour = RenderOutline.kColourForType[RenderOutline.Type.InDark];
					// The projector starts off; only DUOUpdate switches it on.
					m_alcoveProjectorController.EnableProjector = false;
				}
			}
		}
	}
	
	public override void DUOUpdate()
	{
		base.DUOUpdate();

        bool enableProjector = false;
		if (m_useProjector && IsAlcove() && m_alcoveProjectorController != null)
		{
			// The alcove is persistent so it shouldn't have changed it's layer, however, there's no point in using additional resources
			// to calc distances for things which will never project onto this alcove
			if (Time.frameCount % m_roundRobinRate == m_roundRobinNumber % m_roundRobinRate)
			{
				// Fetched lazily on the first measuring frame instead of in Awake.
				if (m_userManager == null)
				{
					m_userManager = UserManager.Instance;
				}
				
			    using (var enumerator = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                {
                    while (enumerator.MoveNext())
                    {
                        UserManager.Player user = enumerator.Current;
                        // Only players on the projector's (wall) layer count. The first one within
                        // range ends the search.
                        if (user.PlayerGO.layer == m_alcoveProjector.layer)
                        {
                            float sqrDist = (user.PlayerGO.transform.position - transform.position).sqrMagnitude;
                            if (sqrDist <= m_maxSqrDistToEnableProjector)
                            {
                                enableProjector = true;
                                break;
                            }
                        }
                    }
                }
			}
			else
            {
                enableProjector = m_alcoveProjectorController.EnableProjector;
            }
		}
		
		// If the volume is not an alcove or m_useProjector is false, enableProjector stays false,
		// so clearing m_useProjector switches the projector off on the next update.
		if (m_alcoveProjectorController != null)
		{
			m_alcoveProjectorController.EnableProjector = enableProjector;
		}
	}
}
