/*
 * Raycast helpers that fill a caller-supplied hit buffer and sort its used part by distance. A
 * vision test walks those hits nearest first to decide whether a line of sight reaches a target.
 * Hits on the no-collision layer, triggers and, optionally, transparent surfaces are skipped, and
 * the first other hit decides the answer.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicsHelper
{
    private class RayHitDistanceFirst : Comparer<RaycastHit>
    {
        public override int Compare(RaycastHit hit0, RaycastHit hit1)
        {
            // Identical distance means tie in comparison
            if (hit0.distance != hit1.distance)
            {
                // Ascending distance; equal distances compare as 0, so their order after the
                // unstable Array.Sort is not fixed.
                return hit0.distance.CompareTo(hit1.distance);
            }
            
            return 0;
        }
    }

    private class RayHitDistanceLast : Comparer<RaycastHit>
    {
        public override int Compare(RaycastHit hit0, RaycastHit hit1)
        {
            // Identical distance means tie in comparison
            if (hit1.distance != hit0.distance)
            {
                // Operands reversed so the farthest hit comes first.
                return hit1.distance.CompareTo(hit0.distance);
            }
            
            return 0;
        }
    }

    //----------------------------------------------------------------------------------
    public static int RaycastAllInOrder(Vector3 origin, Vector3 direction, float maxDistance, RaycastHit[] hits
            , bool sortDescending = false, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        // RaycastNonAlloc writes at most hits.Length entries; slots past numHits keep old data and
        // are excluded from the sort.
        int numHits = Physics.RaycastNonAlloc(origin, direction, hits, maxDistance, layerMask, queryTriggerInteraction);

        // A full buffer can mean more hits were dropped; for example, 32 hits into a 32-slot
        // buffer may have lost others.
        if (numHits == hits.Length)
        {
            Debug.LogError("PhysicsHelper.RaycastAllInOrder - numHits == hits.Length. Some hits will be skipped. Increase size of 'RaycastHit[] hits' to ensure all results are captured");
        }

        sortHit(hits, numHits, sortDescending);

        return numHits;
    }

    public static int RaycastAllInOrder(Ray ray, float maxDistance, RaycastHit[] hits
            , bool sortDescending = false, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        int numHits = Physics.RaycastNonAlloc(ray, hits, maxDistance, layerMask, queryTriggerInteraction);

        if (numHits == hits.Length)
        {
            Debug.LogError("PhysicsHelper.RaycastAllInOrder - numHits == hits.Length. Some hits will be skipped. Increase size of 'RaycastHit[] hits' to ensure all results are captured");
        }

        sortHit(hits, numHits, sortDescending);

        return numHits;
    }

    static void sortHit(RaycastHit[] hits, int length, bool sortDescending)
    {
        if (!sortDescending)
        {
            // Only the first length entries are sorted.
            System.Array.Sort(hits, 0, length, m_rayHitDistanceFirst);
        }
        else
        {
            System.Array.Sort(hits, 0, length, m_rayHitDistanceLast);
        }
    }

    static RayHitDistanceFirst m_rayHitDistanceFirst = new RayHitDistanceFirst();
    static RayHitDistanceLast m_rayHitDistanceLast = new RayHitDistanceLast();

    public static void PreCache()
    {
        // The layer is looked up once and cached; if the name is missing it stays -1 and is looked
        // up again on the next call.
        if (m_noCollisionLayer == -1)
        {
            m_noCollisionLayer = LayerMask.NameToLayer("NoCollisionLayer");
        }
    }

    private static int m_noCollisionLayer = -1;

    //----------------------------------------------------------------------------------
    private const int MaxRaycastVisionHits = 32;
    /// <summary>
    /// Shared by every RaycastVision call, so at most 32 hits per ray are considered.
    /// </summary>
    static RaycastHit[] m_raycastVisionHits = new RaycastHit[MaxRaycastVisionHits];

    public static bool RaycastVision(Vector3 origin, Vector3 direction, float maxDistance, GameObject ignoreObjectGameObject = null, HashSet<Collider> targetColliders = null, bool canSeeThroughTransparentSurfaces = true)
    {
        PreCache();

        // Uses the default layer mask and trigger setting; triggers are filtered out in the loop.
        int numHits = RaycastAllInOrder(origin, direction, maxDistance, m_raycastVisionHits);

        for (int index = 0; index < numHits; index++)
        {
            RaycastHit rayCastHit = m_raycastVisionHits[index];

            if (rayCastHit.collider.gameObject.layer != m_noCollisionLayer && !rayCastHit.collider.isTrigger)
            {
                if (!canSeeThroughTransparentSurfaces || !VisionTransparentObject.IsTransparent(rayCastHit.collider.gameObject))
                {
                    // A target collider reached before any blocker means the target is visible.
                    if (targetColliders != null && targetColliders.Contains(rayCastHit.collider))
                    {
                        return true;
                    }

                    // Ragdoll colliders neither block nor count as targets; the loop just moves to
                    // the next hit.
                    if (ColliderRegistry<MovingEntityWithRagdollColliderRegistryObject>.ColliderIsRegistered(rayCastHit.collider))
                    {
                        // This collider is a ragdoll (which will have a different parent to the original game object).
                    }
                    else
                    {
                        // Walks up the parent chain, so a hit on ignoreObjectGameObject or any of
                        // its children is skipped. Any other solid hit blocks the view, including
                        // every hit when no ignore object is given.
                        bool foundIgnoreObjectGameObject = false;

                        {
                            GameObject go = rayCastHit.collider.gameObject;

                            while (go)
                            {
                                if (go == ignoreObjectGameObject)
                                {
                                    foundIgnoreObjectGameObject = true;
                                    break;
                                }

                                GameObject nextGameObject = go.transform.parent ? go.transform.parent.gameObject : null;
                                go = nextGameObject;
                            }
                        }

                        if (!foundIgnoreObjectGameObject)
                        {
                            return false;
                        }
                    }
                }
            }
        }

        // Reached when no blocking hit lies within maxDistance, including when there are no hits
        // at all, so it counts as visible even if no target collider was hit.
        return true;
    }
}
