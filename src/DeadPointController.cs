/*
 * Keeps five marker objects at a dead character's head, hands and feet, dropped onto the ground
 * below each point. UpdatePositions does nothing while the entity is alive. For each limb,
 * UpdateIfRequired re-snaps only when the reference bone has moved far enough since the last snap;
 * otherwise it puts the marker back at its cached snapped position, so small jitter costs no
 * raycast.
 */
using UnityEngine;

public class DeadPointController : MonoBehaviour
{
    public MovingEntity m_movingEntity;
    public GameObject m_head;
    public GameObject m_leftHand;
    public GameObject m_rightHand;
    public GameObject m_leftFoot;
    public GameObject m_rightFoot;
    /// <summary>
    /// Each of these is null until its limb's first snap. For each limb, one field holds the bone
    /// position at the last snap and the other holds the marker position after that snap.
    /// </summary>
    private Vector3? m_lastHeadTransformPos;
    private Vector3? m_lastLeftHandTransformPos;
    private Vector3? m_lastRightHandTransformPos;
    private Vector3? m_lastLeftFootTransformPos;
    private Vector3? m_lastRightFootTransformPos;
    private Vector3? m_lastHeadSnappedPos;
    private Vector3? m_lastLeftHandSnappedPos;
    private Vector3? m_lastRightHandSnappedPos;
    private Vector3? m_lastLeftFootSnappedPos;
    private Vector3? m_lastRightFootSnappedPos;
    /// <summary>
    /// One hit buffer is shared by all five limbs, so a raycast reports at most 32 hits.
    /// </summary>
    private RaycastHit[] m_hitsCache = new RaycastHit[0x20];
    private const int kMaxRaycastHits = 0x20;
    private const float kMaxMovementThresholdXZSq = 0.0025000002f;
    private const float kMaxMovementThresholdY = 0.5f;
    private const float kRaycastMoveUp = 1f;
    private const float kRaycastCastDistance = 2f;

    public void UpdatePositions()
    {
        if ((this.m_movingEntity != null) && this.m_movingEntity.GetHealthComponent().Dead()) {
            this.UpdateIfRequired(this.m_head.transform, this.m_movingEntity.headTop, ref this.m_lastHeadTransformPos, ref this.m_lastHeadSnappedPos);
            this.UpdateIfRequired(this.m_leftHand.transform, this.m_movingEntity.CharacterDetails.LeftHandPosition.transform, ref this.m_lastLeftHandTransformPos, ref this.m_lastLeftHandSnappedPos);
            this.UpdateIfRequired(this.m_rightHand.transform, this.m_movingEntity.CharacterDetails.RightHandPosition.transform, ref this.m_lastRightHandTransformPos, ref this.m_lastRightHandSnappedPos);
            this.UpdateIfRequired(this.m_leftFoot.transform, this.m_movingEntity.leftFoot, ref this.m_lastLeftFootTransformPos, ref this.m_lastLeftFootSnappedPos);
            this.UpdateIfRequired(this.m_rightFoot.transform, this.m_movingEntity.rightFoot, ref this.m_lastRightFootTransformPos, ref this.m_lastRightFootSnappedPos);
        }
    }

    private void UpdateIfRequired(Transform targetTrans, Transform referenceTrans, ref Vector3? lastTransformPos, ref Vector3? lastSnappedPos)
    {
        // The XZ limit compares squared lengths, and 0.0025 is 0.05 squared. A bone that moves
        // 0.04 sideways (0.0016) reuses the cache, while one that moves 0.06 (0.0036) re-snaps;
        // vertically, a change above 0.5 is needed.
        if (!lastTransformPos.HasValue || (((new Vector2(referenceTrans.position.x, referenceTrans.position.z) - new Vector2(lastTransformPos.Value.x, lastTransformPos.Value.z)).sqrMagnitude > 0.0025000002f) || (Mathf.Abs((float)(referenceTrans.position.y - lastTransformPos.Value.y)) > 0.5f))) {
            targetTrans.position = referenceTrans.position;
            targetTrans.rotation = referenceTrans.rotation;
            lastTransformPos = new Vector3?(targetTrans.position);
            // If nothing suitable is hit below, the marker stays at the bone position itself.
            lastSnappedPos = lastTransformPos;
            // Casts down 2 units from 1 unit above the bone, which covers the range from 1 above
            // to 1 below it; the mask -5 has every bit set except bit 2.
            int num = PhysicsHelper.RaycastAllInOrder(targetTrans.position + Vector3.up * 1f, Vector3.down, 2f, this.m_hitsCache, false, -5, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < num; i++) {
                if (!MovingEntity.ColliderIsFromAMovingEntity(this.m_hitsCache[i].collider)) {
                    // The first hit whose collider does not belong to a moving entity counts as
                    // ground, so bodies are skipped. The marker is placed 0.05 above that point.
                    targetTrans.position = this.m_hitsCache[i].point + Vector3.up * 0.05f;
                    lastSnappedPos = new Vector3?(targetTrans.position);
                    break;
                }
            }
        } else {
            targetTrans.position = lastSnappedPos.Value;
        }
    }
}
