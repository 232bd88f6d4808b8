// Stand-in for A* Pathfinding Project's local avoidance (Pathfinding.RVO): plain, no avoidance; the controller keeps its values.
using UnityEngine;

namespace Pathfinding.RVO
{
	public class RVOSimulator : MonoBehaviour
	{
	}

	public class RVOController : MonoBehaviour
	{
		public float maxSpeed = 2f;
		public bool disableAvoidance;
		public float RotationSpeed = 360f;
		public Vector3 velocity;
	}
}
