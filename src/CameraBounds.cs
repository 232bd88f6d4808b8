/*
 * Trigger boxes, registered under their original layer, mark where a camera point may go; static
 * helpers pull a point back inside them. Awake moves each box 1000 units down and onto the Ignore
 * Raycast layer, which keeps the boxes out of default physics raycasts. Each query shifts its
 * point down by the same amount, tests the boxes with per-collider Raycast calls, and shifts the
 * result back up. A point is either pushed along the four horizontal axes or clamped along a move
 * direction, so that it keeps a minimum distance from box faces. Faces that lie beyond an
 * uncovered gap are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraBounds : MonoBehaviour {
    private const float kYMovement = -1000f;

    /// <summary>
    /// The layer the object had before Awake changed it; it is the key under which this box is
    /// registered and looked up.
    /// </summary>
    private int m_StartingLayer;

    private static Dictionary<int, List<CameraBounds>> m_all = new Dictionary<int, List<CameraBounds>>();

    public BoxCollider m_collider { get; private set; }

    private void Awake() {
        m_collider = GetComponent<BoxCollider>();
        if (m_collider == null) {
            Debug.LogError("Missing box collider", this);
        } else {
            if (!m_collider.isTrigger) {
                Debug.LogError("Box collider must be a trigger", this);
            }
            m_collider.transform.position = new Vector3(m_collider.transform.position.x, m_collider.transform.position.y - 1000f, m_collider.transform.position.z);
        }
        m_StartingLayer = base.gameObject.layer;
        base.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    }

    private void OnEnable() {
        if (!m_all.TryGetValue(m_StartingLayer, out var value)) {
            value = new List<CameraBounds>();
            m_all.Add(m_StartingLayer, value);
        }
        value.Add(this);
    }

    /// <summary>
    /// Removes this box from every list. Only the last list found empty has its key dropped.
    /// </summary>
    private void OnDisable() {
        int key = -1;
        foreach (KeyValuePair<int, List<CameraBounds>> item in m_all) {
            bool flag = false;
            int count = item.Value.Count;
            for (int i = 0; i < count; i++) {
                CameraBounds cameraBounds = item.Value[i];
                if (cameraBounds == this) {
                    flag = true;
                }
            }
            if (flag) {
                item.Value.Remove(this);
            }
            if (item.Value.Count == 0) {
                key = item.Key;
            }
        }
        if (key != -1) {
            m_all.Remove(key);
        }
    }

    /// <summary>
    /// Returns null when no box is registered on that layer; both GetConstrainedPosition overloads
    /// then return the point as given.
    /// </summary>
    public static List<CameraBounds> GetBounds(int layer) {
        if (m_all.TryGetValue(layer, out var value)) {
            return value;
        }
        return null;
    }

    public static Vector3 GetConstrainedPosition(int layer, Vector3 inRealPos, float minDist) {
        Vector3 pos = new Vector3(inRealPos.x, inRealPos.y - 1000f, inRealPos.z);
        List<CameraBounds> bounds = GetBounds(layer);
        if (bounds != null) {
            ConstrainToDirection(ref pos, bounds, minDist, minDist, Vector3.forward);
            ConstrainToDirection(ref pos, bounds, minDist, minDist, Vector3.right);
            ConstrainToDirection(ref pos, bounds, minDist, minDist, Vector3.back);
            ConstrainToDirection(ref pos, bounds, minDist, minDist, Vector3.left);
        }
        return new Vector3(pos.x, pos.y + 1000f, pos.z);
    }

    /// <summary>
    /// Moves the point along dir by dir's length, unless a face is closer than minDist plus that
    /// length, in which case travel stops minDist short and is never negative. For example, with
    /// length 3, minDist 1 and a face 2.5 away, 2.5 &lt; 4, so the point travels 1.5. A zero-length
    /// dir leaves the point unchanged.
    /// </summary>
    public static Vector3 GetConstrainedPosition(int layer, Vector3 inRealPos, Vector3 dir, float minDist) {
        Vector3 vector = new Vector3(inRealPos.x, inRealPos.y - 1000f, inRealPos.z);
        Vector3 vector2 = vector;
        List<CameraBounds> bounds = GetBounds(layer);
        if (bounds != null) {
            float num = dir.magnitude;
            if (num > 0f) {
                Vector3 dir2 = dir / num;
                vector2 = ConstrainToDirectionVec(vector2, bounds, minDist, dir2, num);
            }
        }
        return new Vector3(vector2.x, vector2.y + 1000f, vector2.z);
    }

    private static bool ConstrainToDirection(ref Vector3 pos, List<CameraBounds> boundsList, float minDistCheck, float maxDistPushBack, Vector3 dir) {
        Vector3 normalized = -dir;
        Collider collider = null;
        float num = -1f;
        int count = boundsList.Count;
        for (int i = 0; i < count; i++) {
            CameraBounds cameraBounds = boundsList[i];
            // The ray starts 1000 units out along dir and comes back toward pos, so 1000 minus the
            // hit distance is how far pos is from the box face in that direction. The farthest
            // such face that is not beyond a gap wins.
            if (cameraBounds.m_collider.Raycast(new Ray(pos + dir * 1000f, normalized), out var hitInfo, 1000f)) {
                float num2 = 1000f - hitInfo.distance;
                if (num2 > num && !CrossesGap(boundsList, pos, dir, num2)) {
                    num = num2;
                    collider = cameraBounds.m_collider;
                }
            }
        }
        if (collider != null && num < minDistCheck) {
            // For example, with minDist 2 and the face 0.5 away, the point moves 1.5 in the
            // opposite direction.
            pos -= dir * Mathf.Min(maxDistPushBack, minDistCheck - num);
            return true;
        }
        return false;
    }

    private static Vector3 ConstrainToDirectionVec(Vector3 pos, List<CameraBounds> boundsList, float minDist, Vector3 dir, float dirMag) {
        Vector3 normalized = -dir;
        Collider collider = null;
        float num = -1f;
        int count = boundsList.Count;
        for (int i = 0; i < count; i++) {
            CameraBounds cameraBounds = boundsList[i];
            if (cameraBounds.m_collider.Raycast(new Ray(pos + dir * 1000f, normalized), out var hitInfo, 1000f)) {
                float num2 = 1000f - hitInfo.distance;
                if (num2 > num && !CrossesGap(boundsList, pos, dir, num2)) {
                    num = num2;
                    collider = cameraBounds.m_collider;
                }
            }
        }
        float num3 = dirMag;
        if (collider != null && num < minDist + dirMag) {
            num3 = Mathf.Max(0f, num - minDist);
        }
        return pos + dir * num3;
    }

    /// <summary>
    /// A face hit between pos and the candidate distance is a true edge only if its hit point is
    /// outside every other box. Overlapping boxes therefore form one region, and a face standing
    /// alone marks a gap.
    /// </summary>
    private static bool CrossesGap(List<CameraBounds> boundsList, Vector3 pos, Vector3 dir, float distanceAway) {
        int count = boundsList.Count;
        for (int i = 0; i < count; i++) {
            CameraBounds cameraBounds = boundsList[i];
            if (cameraBounds.m_collider.Raycast(new Ray(pos, dir), out var hitInfo, distanceAway) && !PointInBounds(boundsList, cameraBounds, hitInfo.point)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The box whose face was hit is skipped because its own bounds contain its surface.
    /// Containment uses the axis-aligned world bounds.
    /// </summary>
    private static bool PointInBounds(List<CameraBounds> boundsList, CameraBounds ignore, Vector3 pos) {
        int count = boundsList.Count;
        for (int i = 0; i < count; i++) {
            CameraBounds cameraBounds = boundsList[i];
            if (cameraBounds != ignore && cameraBounds.m_collider.bounds.Contains(pos)) {
                return true;
            }
        }
        return false;
    }
}
