using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Chooses, each physics frame, whether a guard with a lit gun should aim into a nearby alcove, and
/// records whether it stands in a large (non-alcove) shadow volume.
/// </summary>
public class AIShadowVolumeChecks
{
    /// <summary>
    /// Max square distance for a check against a shadow volume
    /// </summary>
    private const float kMinSquareDistanceToLookInAlcove = 4.0f * 4.0f;

    /// <summary>
    /// The minimum amount of time that will pass between all checks against a given alcove.  
    /// </summary>
    private const float kMinTimeToRecheck = 10.0f;

    /// <summary>
    /// Y delta for alcove where we aim at floor + this vector when investigating an alcove
    /// </summary>
    private const float AlcoveDeltaYPos = 1.5f;

    /// <summary>
    /// Y delta for alcove we will accept positioning for
    /// </summary>
    private const float AlcoveDeltaYNeg = -0.5f;

    private AI m_ai;

    /// <summary>
    /// Static, so the last-checked time of an alcove is shared by every guard: once any guard looks
    /// in, the others also treat it as recently checked for ten seconds.
    /// </summary>
    private static Dictionary<ShadowVolume, float> m_shadowVolumesLastCheckedTime = new Dictionary<ShadowVolume, float>();
    private ShadowVolume m_currentlyCheckingShadowVolume;
    /// <summary>
    /// Holds the best alcove only while it stays too recent to recheck, so a guard stuck near one
    /// alcove can be told apart from one that has moved on to another.
    /// </summary>
    private ShadowVolume m_currentValidVolumeCheckedTooRecently;

    public bool InLargeShadowVolume { get; private set; }
    public bool CheckingAlcove { get { return m_currentlyCheckingShadowVolume != null; } }

    public AIShadowVolumeChecks() { }

    public void Init(AI ai)
    {
        m_ai = ai;
    }

    //
    // update the large alcove and small alcove volume each physics frame.
    // We dont check outside the physics frame, because we utilize raycasts to 
    // accept / reject alcoves when considering them.
    //
    public void UpdateCheckVolumes()
    {
        // Does nothing until Init has supplied the AI, so flags and the current alcove keep their
        // last values.
        if (m_ai != null)
        {
            bool foundTracedVolume = false;

            //
            // Check if we are in a large shadow volume, and set a variable in the class to that effect.
            //
            if (TrackingVolume<ShadowVolumeT>.TrackableInAnyVolume(m_ai, true, null))
            {
                foreach (ShadowVolume vol in ShadowVolume.ShadowVolumes())
                {
                    if (!vol.IsAlcove() && vol.TrackableInThisVolume(m_ai, true))
                    {
                        foundTracedVolume = true;
                        break;
                    }
                }
            }

            ShadowVolume currentShadowVolumeToCheck = null;

            // While WaitTrigger is set no alcove is checked, and the current alcove is cleared at
            // the end of the frame.
            if (!m_ai.WaitTrigger)
            {
                Gun gun = m_ai.Inventory.GetGun(m_ai.Inventory.m_WeaponSelectState, true);
                if (gun != null && gun.HasLight())
                {
                    //
                    // If the gun has a light, check alcoves.
                    //
                    if (foundTracedVolume)
                    {
                        // Inside a large shadow volume the gun is simply aimed 10 units ahead, and
                        // no alcove search runs.
                        m_ai.m_aiCombat.AimingGun(gun, null, m_ai.transform.position + (m_ai.transform.forward * 10), AICombat.AimGunPriority.Default, false, AICombat.FireGunState.No);
                    }
                    // Then we test for a valid alcove - if in a large shadow volume we already have the casts in place
                    else if (m_ai.ClassType != null && (m_ai.ClassType.StartingType == ClassType.type.type4 || m_ai.ClassType.StartingType == ClassType.type.type5))
                    {
                        //
                        // Check if we are allowed to check alcoves.  This includes behaviours like the reset while a class 5
                        // is looping back to Position A after investigating Position B.
                        //
                        if (m_ai.BehaviourStack.CurrentBehaviour().AllowedToCheckAlcoves())
                        {
                            //
                            // Check if we are currently in a valid volume (still close to the alcove we put the volume on). 
                            // If not in a valid volume, look in all alcoves. Else just search the currently valid volume.
                            //
                            ShadowVolume bestShadowVolumeToCheck = null;
                            // Starts at the largest float so the first alcove that passes sets the
                            // starting closest distance.
                            float closestVolDistanceSqr = float.MaxValue;

                            // The alcove already being checked is kept without distance
                            // comparison, so the guard does not switch to a slightly nearer one
                            // mid-check.
                            if (m_currentlyCheckingShadowVolume != null && VolumeValidToCheck(m_currentlyCheckingShadowVolume, false, ref closestVolDistanceSqr))
                            {
                                bestShadowVolumeToCheck = m_currentlyCheckingShadowVolume;
                            }
                            else
                            {
                                // Each pass can only lower closestVolDistanceSqr, so the last
                                // alcove assigned here is the nearest valid one.
                                foreach (ShadowVolume alcove in ShadowVolume.Alcoves())
                                {
                                    if (VolumeValidToCheck(alcove, true, ref closestVolDistanceSqr))
                                    {
                                        bestShadowVolumeToCheck = alcove;
                                    }
                                }
                            }

                            //
                            // If the best volume we have found was checked too recently, look for any volume at all to check to try 
                            // and stop this happening repeatedly in an alcove without other options (e.g. corners and dead ends)
                            //
                            if (bestShadowVolumeToCheck != null && VolumeCheckedTooRecently(bestShadowVolumeToCheck))
                            {
                                m_currentValidVolumeCheckedTooRecently = bestShadowVolumeToCheck;
                            }
                            else if (bestShadowVolumeToCheck != m_currentValidVolumeCheckedTooRecently)
                            {
                                m_currentValidVolumeCheckedTooRecently = null;
                            }

                            //
                            // Have we found a valid alcove to look in?  Check if we are allowed
                            // to check it.  This includes a check against the timer for re-investigating
                            // the last alcove investigated in the current behaviour - to not repeatedly
                            // stack behaviours and simply shoot into the same alcove
                            //
                            if (bestShadowVolumeToCheck != null)
                            {
                                // A recently checked alcove is used again only if the current
                                // behaviour allows rechecking.
                                if (bestShadowVolumeToCheck != m_currentValidVolumeCheckedTooRecently ||
                                    m_ai.BehaviourStack.CurrentBehaviour().AllowedToRecheckRecentlyCheckedAlcoves())
                                {
                                    if (m_ai.BehaviourStack.CurrentBehaviour().AllowedToCheckSpecificAlcove(bestShadowVolumeToCheck))
                                    {
                                        // Aims at the alcove's centre in x and z, at 1.5 units
                                        // above the guard's own feet rather than the alcove floor.
                                        Vector3 aimTarget = new Vector3(bestShadowVolumeToCheck.transform.position.x,
                                                                        m_ai.transform.position.y + AlcoveDeltaYPos,
                                                                        bestShadowVolumeToCheck.transform.position.z);

                                        m_ai.SetHeadIK(aimTarget, MovingEntity.HeadIKPriority.AlcoveCheck);
                                        m_ai.m_aiCombat.AimingGun(gun, null, aimTarget, AICombat.AimGunPriority.Default, true, AICombat.FireGunState.No);

                                        currentShadowVolumeToCheck = bestShadowVolumeToCheck;
                                        // Stamped every frame while checking, so the ten-second
                                        // wait counts from the last frame spent looking, not the
                                        // first.
                                        m_shadowVolumesLastCheckedTime[bestShadowVolumeToCheck] = Time.timeSinceLevelLoad;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Both fields are written once at the end, so VolumeCheckedTooRecently above still
            // sees the previous frame's alcove.
            InLargeShadowVolume = foundTracedVolume;
            m_currentlyCheckingShadowVolume = currentShadowVolumeToCheck;
        }
    }

    /// <summary>
    /// True only for an alcove other than the one being checked that was looked at under ten
    /// seconds ago; an alcove never checked is never too recent.
    /// </summary>
    private bool VolumeCheckedTooRecently(ShadowVolume shadowVolume)
    {
        if (shadowVolume != m_currentlyCheckingShadowVolume)
        {
            float lastCheckTime = 0.0f;

            if (m_shadowVolumesLastCheckedTime.TryGetValue(shadowVolume, out lastCheckTime))
            {
                if (Time.timeSinceLevelLoad - lastCheckTime < kMinTimeToRecheck)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Accepts an alcove within 4 units whose front faces the guard and from which a ray reaches
    /// the guard's own collider first. With checkLessThanMinSqrDist set it also has to beat
    /// minSqrDist, which it then lowers to its own distance.
    /// </summary>
    private bool VolumeValidToCheck(ShadowVolume shadowVolume, bool checkLessThanMinSqrDist, ref float minSqrDist)
    {
        Vector3 myPos = m_ai.transform.position;
        Vector3 position = shadowVolume.FloorPosition;
        if (IsWithinHeightTolerance(myPos, position))
        {
            Vector3 distanceVector = (myPos - position);

            // if we are within 4m, and we are closer than the last alcove we looked in ... 
            float distSqr = distanceVector.sqrMagnitude;
            // Compared as squared distances: 16 stands for 4 units, avoiding a square root.
            if (distSqr <= kMinSquareDistanceToLookInAlcove)
            {
                if (!checkLessThanMinSqrDist || distSqr < minSqrDist)
                {
                    // distanceVector is not normalised, so this accepts a guard at least half a
                    // unit ahead of the alcove along its forward, not a fixed angle.
                    if (Vector3.Dot(distanceVector, shadowVolume.Forward) > 0.5f)
                    {
                        // Casts from one unit in front of the alcove and one unit up, so the ray
                        // starts outside the alcove's own geometry.
                        Vector3 rayStart = position + (shadowVolume.Forward * 1.0f) + Vector3.up;
                        Ray ray = new Ray(rayStart, (myPos - rayStart).normalized);

                        RaycastHit hit = new RaycastHit();
                        bool hasHit = Physics.Raycast(ray, out hit);

                        // Anything between the alcove and the guard takes the hit first and
                        // rejects the alcove.
                        if (hasHit && hit.collider != null && hit.collider.gameObject == m_ai.gameObject)
                        {
                            if (checkLessThanMinSqrDist)
                            {
                                minSqrDist = distSqr;
                            }
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The alcove floor may be up to 0.5 below or 1.5 above the guard's feet; for example a floor
    /// 1.0 higher passes, 2.0 higher fails.
    /// </summary>
    private static bool IsWithinHeightTolerance(Vector3 myPos, Vector3 position)
    {
        float posYDelta = position.y - myPos.y;

        return posYDelta >= AlcoveDeltaYNeg && posYDelta <= AlcoveDeltaYPos;
    }
}
