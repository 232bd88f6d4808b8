using UnityEngine;

public class HandIKPoint : MonoBehaviour
{
    public GameObject[] m_IKPositions;

    /// <summary>
    /// Gets the closest IK position attached to this GameObject and return the GameObject it is attached to. The current transform is used for the distance calculation.
    /// </summary>
    /// <returns>Closest IK GameObject</returns>
    public GameObject GetClosestIKPoint()
    {
        GameObject closestIKPoint = null;
        float shortestDistance = float.PositiveInfinity;
        Vector3 position = transform.position;

        // Go through and find the closest IK position to this GameObject
        foreach (GameObject IKPosition in m_IKPositions)
        {
            float distance = Vector3.Distance(IKPosition.transform.position, position);
            if (distance < shortestDistance)
            {
                closestIKPoint = IKPosition;
                shortestDistance = distance;
            }
        }

        return closestIKPoint;
    }
}
