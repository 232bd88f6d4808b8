// Stand-in for A* Pathfinding Project's RichAI (with this game's extra members): follows a path to target at maxSpeed.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public class RichAI : MonoBehaviour
	{
		const float kReached = 0.01f;
		public Vector3 target;
		public float maxSpeed = 1f;
		public float repathRate = 0.5f;
		public bool enableRotation = true;
		public float rotationSpeed = 360f;
		public bool targetHasPath;
		public bool targetPathErrored;
		public bool mostRecentPathAttemptErrored;
		public bool m_InitalLastPointSet;
		public Vector3 lastTargetPoint;
		List<Vector3> m_Path;
		int m_Next;
		Vector3 m_PathTarget;
		bool m_RepathNeeded = true;
		float m_RepathTime;

		// The point the current path leads to (the target, clamped onto the navmesh).
		public Vector3 TargetPoint
		{
			get { return m_Path != null && m_Path.Count > 0 ? m_Path[m_Path.Count - 1] : target; }
		}

		public float ApproximatePathDistanceRemaining
		{
			get
			{
				if (m_Path == null)
				{
					return float.PositiveInfinity;
				}
				float distance = 0f;
				Vector3 from = transform.position;
				for (int i = m_Next; i < m_Path.Count; i++)
				{
					distance += (m_Path[i] - from).magnitude;
					from = m_Path[i];
				}
				return distance;
			}
		}

		public void SetRepathNeeded(bool immediate)
		{
			m_RepathNeeded = true;
			if (immediate)
			{
				Repath();
			}
		}

		void Repath()
		{
			m_RepathNeeded = false;
			m_RepathTime = Time.time;
			if (target != m_PathTarget)
			{
				targetPathErrored = false;
			}
			m_PathTarget = target;
			// The path is computed at once and without a Seeker here, while the library's RichAI
			// requests paths from its Seeker.
			ABPath p = ABPath.Construct(transform.position, target);
			p.Calculate();
			mostRecentPathAttemptErrored = p.error;
			if (p.error)
			{
				targetPathErrored = true;
				return;
			}
			m_Path = p.vectorPath;
			m_Next = 1;
			targetHasPath = true;
		}

		void Update()
		{
			if (m_RepathNeeded || target != m_PathTarget || Time.time - m_RepathTime >= repathRate)
			{
				Repath();
			}
			if (m_Path == null || target != m_PathTarget)
			{
				return;
			}
			// Speed is always maxSpeed here, while the library's RichAI accelerates and slows down
			// before the end.
			float step = maxSpeed * Time.deltaTime;
			Vector3 position = transform.position, start = position;
			while (m_Next < m_Path.Count)
			{
				Vector3 to = m_Path[m_Next];
				float d = (to - position).magnitude;
				lastTargetPoint = to;
				m_InitalLastPointSet = true;
				if (d > step)
				{
					position += (to - position) * (step / d);
					break;
				}
				position = to;
				step -= d;
				m_Next++;
			}
			transform.position = position;
			var rvo = GetComponent<Pathfinding.RVO.RVOController>();
			if (rvo != null)
			{
				rvo.velocity = Time.deltaTime > 0f ? (position - start) / Time.deltaTime : Vector3.zero;
			}
			// Turns to face the way it walks, at the RVO controller's turn rate where there is one.
			Vector3 heading = new Vector3(position.x - start.x, 0f, position.z - start.z);
			if (enableRotation && heading.sqrMagnitude > 1e-8f)
			{
				float degrees = (rvo != null ? rvo.RotationSpeed : rotationSpeed) * Time.deltaTime;
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(heading), degrees);
			}
		}
	}
}
