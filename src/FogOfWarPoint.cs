/*
 * Draws a red sphere gizmo of radius 0.5 at this object's position.
 */
using UnityEngine;

public class FogOfWarPoint : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 0.5f);
    }
}
