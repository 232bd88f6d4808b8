/*
 * Holds capsule shape data for aiming: a center, radius, height and an axis index exposed through
 * the direction property, which defaults to 2.
 */
using UnityEngine;

public class AimingCapsule : MonoBehaviour
{
    //
    // Memeber Variables
    //
    public Vector3 center = new Vector3();
    public float radius = 0;
    public float height = 0;
    int Direction = 2;

	//
	// Accessors
	//
    public int direction
    {
        set {
            Direction = value;
        }
        get
        {
            return Direction;
        }
    }
}
