/*
 * Base class for the combat sub-states of a CombatBehaviour, with static helpers that pick
 * positions around an enemy. Each concrete state gets an UpdateData by ref on every update. It
 * answers through UpdateReturnData, either by naming a new Type to switch to or by giving a
 * position to move toward. The position helpers sample candidate points against level edge data
 * and reject points that are too close to the enemy, crowded by other AI or that fail a vision
 * raycast. The protected helpers read and write grenade-timing fields on the parent behaviour, so
 * that state carries over between updates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Pathfinding;

public abstract class CombatBase : IDisposable
{
	private const float kLevelEdgesYDelta = 2f;

	private const int kMaxAIToAttack = 2;

	public enum RangeState
	{
		TooClose,
		TargetDistance,
		MinimalDamage,
		InSightButBlocked,
		TooFar
	}

	/// <summary>
	/// Input passed to the active state by reference each update. The helpers below treat
	/// m_timeSinceLastSawTarget equal to zero as the target being seen this update.
	/// </summary>
	public struct UpdateData
	{
		public UpdateTime m_behaviourUpdateTime;

		public VisionSenseTarget m_target;

		public Vector3 m_targetPosition;

		public Gun m_gun;

		public float m_timeSinceLastSawTarget;

		public RangeState m_targetInRangeAndVisible;

		public bool m_okToTakeCover;

		public float m_minAttackDistance;

		public float m_targetAttackDistance;

		public bool m_almostAtStoppingDistance;
	}

	/// <summary>
	/// Output of a state's Update. m_set records that the state produced a result, and the two Set
	/// overloads tell a state switch apart from a move order.
	/// </summary>
	public struct UpdateReturnData
	{
		public bool m_set;

		public Type m_newState;

		public Vector3 m_targetPosition;

		public bool m_waitForPath;

		public void Set(Type newState)
		{
			// Leaves m_targetPosition and m_waitForPath untouched, so any earlier values stay in
			// the struct.
			m_newState = newState;
			m_set = true;
		}

		public void Set(Vector3 targetPosition, bool waitForPath = false)
		{
			// Invalid marks this result as a movement order rather than a state change.
			m_newState = Type.Invalid;
			m_targetPosition = targetPosition;
			m_waitForPath = waitForPath;
			m_set = true;
		}
	}

	public enum ShootType
	{
		CanShoot_AimWithSight,
		CanShoot_ConstantAim,
		CantShoot
	}

	public enum Type
	{
		/// <summary>
		/// Invalid is -1, so the real states number from zero. CombatHoldInCover's
		/// FailedToSetTargetPosition returns it to mean no state.
		/// </summary>
		Invalid = -1,
		MoveToAttack,
		MoveToTacticalPosition,
		Attack,
		Retreat,
		InCover,
		RetreatToCover,
		HoldInCover,
		Evade,
		ThrowGrenade
	}

	public enum CombatEvent
	{
		TakenDamage,
		GrenadeThrown
	}

	private Type m_type;

	protected CombatBehaviour m_parentBehaviour;

	/// <summary>
	/// Default nearest-node constraint, shared by every call to SafeClosestPointOnNavMesh.
	/// </summary>
	private static NNConstraint m_astarPathConstraint = NNConstraint.Default;

	public CombatBase(Type type, CombatBehaviour parentBehaviour)
	{
		m_type = type;
		m_parentBehaviour = parentBehaviour;
	}

	/// <summary>
	/// The finalizer calls Dispose(false). Dispose() suppresses the finalizer after running
	/// Dispose(true), so subclasses override Dispose(bool) and then call the base.
	/// </summary>
	~CombatBase()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
		}
	}

	public Type GetCombatType()
	{
		return m_type;
	}

	public abstract string GetDebugString();

	public abstract void LeavingState();

	public abstract void EnteringState();

	/// <summary>
	/// Implementations report their decision only through updateReturnData, by calling one of its
	/// Set overloads.
	/// </summary>
	public abstract void Update(ref UpdateData updateData, ref UpdateReturnData updateReturnData);

	/// <summary>
	/// Gives the state to switch to when no movement target can be found. CombatEvade calls it
	/// itself when GetEvadePoint fails.
	/// </summary>
	public abstract Type FailedToSetTargetPosition(ref UpdateData updateData);

	public abstract AIManager.MovementSpeed GetMovementSpeed(AIBehaviour.RaiseGunType raiseType);

	public abstract ShootType CanShoot();

	public abstract void OnEvent(CombatEvent e);

	/// <summary>
	/// Samples 14 points on two fans around the enemy and returns one of the survivors at random.
	/// Each ray starts at the enemy's nav-mesh position and is turned 20, 30 and so on up to 80
	/// degrees to each side of the flattened direction toward us. The step is (80 - 20) / (7 - 1) =
	/// 10. Each ray runs maxRange out and is cut at the first level edge. Returns false with
	/// Vector3.zero when there is no level edge data, when the enemy point is outside it, or when
	/// no sample passes the filters.
	/// </summary>
	public static bool GetTacticalPosition(Vector3 ourPos, Vector3 enemyPosition, VisionSenseTarget enemy, LevelEdges levelEdges, float minRange, float maxRange, AI us, AI[] allAI, out Vector3 tacticalPoint)
	{
		// Snapped to the nav mesh first, so the edge test and the rays start from a walkable
		// point.
		enemyPosition = SafeClosestPointOnNavMesh(enemyPosition);
		if ((bool)levelEdges && levelEdges.levelEdgeData.PointInWorld(enemyPosition, 2f) != -1)
		{
			Vector3 position = enemy.GetMovingEntity().GetHead().GetEyePosition();
			// Squared so the range test below needs no square root; for example, minRange 2 gives
			// 4.
			float num = minRange * minRange;
			float num2 = 1f;
			float num3 = 20f;
			float num4 = 80f;
			int num5 = 7;
			int num6 = num5 * 2;
			float num7 = (num4 - num3) / (float)(num5 - 1);
			Vector3 direction = ourPos - enemyPosition;
			Vector3 start = direction;
			CameraHelpers.FlattenNormaliseVectorInY(ref start);
			Vector3[] array = new Vector3[num6];
			int num8 = 0;
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < num5; j++)
				{
					float num9 = num3 + num7 * (float)j;
					// i == 0 turns about up and i == 1 about down, mirroring each angle onto the
					// other side.
					Vector3 vector = Quaternion.AngleAxis(num9, (i == 0) ? Vector3.up : Vector3.down) * start;
					Vector3 p = enemyPosition + vector * maxRange;
					LevelEdgeData.SurfaceLineIntersectionData intersectData;
					// A ray that crosses a level edge ends at the crossing, so no candidate lies
					// beyond the edge. A ray that crosses none keeps its full maxRange length.
					Vector3 vector2 = (!levelEdges.levelEdgeData.FirstLineIntersection(enemyPosition, p, 2f, out intersectData)) ? p : intersectData.intersection.posXYZ;
					if ((vector2 - enemyPosition).sqrMagnitude >= num)
					{
						bool flag = true;
						// Rejects a candidate within 1 unit (squared 1) of any AI. Our own AI is
						// tested at its current position. Other AI in a combat behaviour are
						// tested at their movement target, so two AI do not pick the same spot.
						foreach (AI aI in allAI)
						{
							Vector3 vector3 = aI.transform.position;
							if (aI != us)
							{
								CombatBehaviour combatBehaviour = aI.BehaviourStack.CurrentBehaviour() as CombatBehaviour;
								if ((bool)combatBehaviour)
								{
									vector3 = combatBehaviour.GetTargetPosition();
								}
							}
							if ((vector3 - vector2).sqrMagnitude < num2)
							{
								flag = false;
								break;
							}
						}
						if (flag)
						{
							// Aims from the enemy's eyes at a point 1 unit above the candidate.
							// The candidate is kept only when RaycastVision returns true for that
							// ray.
							Vector3 vector4 = vector2 + Vector3.up - position;
							float magnitude = vector4.magnitude;
							if (!PhysicsHelper.RaycastVision(position, vector4 / magnitude, magnitude, enemy.gameObject))
							{
								flag = false;
							}
						}
						if (flag)
						{
							array[num8++] = vector2;
						}
					}
				}
			}
			if (num8 > 0)
			{
				// Random.Range with int arguments excludes the upper bound, so the index runs from
				// 0 to num8 - 1.
				tacticalPoint = array[UnityEngine.Random.Range(0, num8)];
				return true;
			}
		}
		tacticalPoint = Vector3.zero;
		return false;
	}

	/// <summary>
	/// Looks for a side-step point perpendicular to the line toward the enemy. Both sideways rays
	/// are probed maxRange * 10 long and cut at the first level edge. A side counts if its free
	/// length reaches minRange, and its point is clamped to maxRange. When neither side counts, it
	/// tries straight away from the enemy, and if that also fails it returns false with our own
	/// position.
	/// </summary>
	public static bool GetEvadePoint(Vector3 ourPos, Vector3 enemyPosition, LevelEdges levelEdges, float minRange, float maxRange, out Vector3 evadePoint)
	{
		if ((bool)levelEdges)
		{
			if (levelEdges.levelEdgeData.PointInWorld(ourPos, 2f) != -1)
			{
				Vector3 direction = enemyPosition - ourPos;
				Vector3 start = direction;
				CameraHelpers.FlattenNormaliseVectorInY(ref start);
				// (z, 0, -x) is the flattened direction rotated 90 degrees in the horizontal
				// plane, and its negation gives the other side.
				Vector3 b = new Vector3(start.z, 0f, 0f - start.x);
				Vector3 vector = -b;
				float num = maxRange * 10f;
				Vector3 by = ourPos + b * num;
				Vector3 by2 = ourPos + vector * num;
				LevelEdgeData.SurfaceLineIntersectionData intersectData;
				Vector3 position = levelEdges.levelEdgeData.FirstLineIntersection(ourPos, by, 2f, out intersectData) ? intersectData.intersection.posXYZ : by;
				LevelEdgeData.SurfaceLineIntersectionData intersectData2;
				Vector3 position2 = levelEdges.levelEdgeData.FirstLineIntersection(ourPos, by2, 2f, out intersectData2) ? intersectData2.intersection.posXYZ : by2;
				Vector3 vector2 = position - ourPos;
				Vector3 vector3 = position2 - ourPos;
				float magnitude = vector2.magnitude;
				float magnitude2 = vector3.magnitude;
				bool flag = magnitude >= minRange;
				bool flag2 = magnitude2 >= minRange;
				if (flag || flag2)
				{
					// Example with Evade's minRange 1 and maxRange 3: the probes are 30 long, a
					// free length of 12 is clamped to 3, and a free length of 0.5 fails minRange.
					Vector3 vector4 = (magnitude > maxRange) ? (ourPos + vector2 / magnitude * maxRange) : position;
					Vector3 vector5 = (magnitude2 > maxRange) ? (ourPos + vector3 / magnitude2 * maxRange) : position2;
					if (flag && flag2)
					{
						bool flag3 = levelEdges.IsPointVisible(vector4, enemyPosition, 2f);
						bool flag4 = levelEdges.IsPointVisible(vector5, enemyPosition, 2f);
						// When exactly one side is visible from the enemy, the hidden side wins.
						// If vector4 is visible, vector5 is the hidden one, and the reverse.
						if (flag3 != flag4)
						{
							evadePoint = ((!flag3) ? vector4 : vector5);
							return true;
						}
						// Compares unclamped lengths, so when both sides exceed maxRange the side
						// with more room still wins, even though both points sit at maxRange.
						evadePoint = ((magnitude > magnitude2) ? vector4 : vector5);
						return true;
					}
					evadePoint = ((!flag) ? vector5 : vector4);
					return true;
				}
				Vector3 vector6 = -start;
				Vector3 by3 = ourPos + vector6 * num;
				LevelEdgeData.SurfaceLineIntersectionData intersectData3;
				Vector3 vector7 = levelEdges.levelEdgeData.FirstLineIntersection(ourPos, by3, 2f, out intersectData3) ? intersectData3.intersection.posXYZ : by3;
				Vector3 vector8 = vector7 - ourPos;
				float magnitude3 = vector8.magnitude;
				if (magnitude3 >= minRange)
				{
					Vector3 vector9 = (!(magnitude3 > maxRange)) ? vector7 : (ourPos + vector8 / magnitude3 * maxRange);
					evadePoint = vector9;
					return true;
				}
			}
		}
		else
		{
			Debug.Log("There is no level Edges data, this is a bad and should never be a thing! Im suprised you made it this far");
		}
		evadePoint = ourPos;
		return false;
	}

	/// <summary>
	/// Returns the clamped position of the nearest A* node, pushed 0.05 further along the direction
	/// from sourcePosition to that point. When the source already lies on the mesh, the offset is
	/// zero, because normalizing a zero vector gives zero. When no node is found, the source comes
	/// back unchanged.
	/// </summary>
	public static Vector3 SafeClosestPointOnNavMesh(Vector3 sourcePosition)
	{
		Vector3 vector = sourcePosition;
		NNInfo nearest = AstarPath.active.GetNearest(vector, m_astarPathConstraint);
		if (nearest.node != null)
		{
			vector = nearest.clampedPosition;
			vector += (vector - sourcePosition).normalized * 0.05f;
		}
		return vector;
	}

	public static bool IsValidCoverPoint(Vector3 position, Vector3 targetsPosition, LevelEdges levelEdges)
	{
		return !levelEdges.IsPointVisible(position, targetsPosition, 2f);
	}

	/// <summary>
	/// Asks our AI, through SetLevelEdgesGetPointsJob, for points that are not visible from the
	/// enemy's nav-mesh position. The request is seeded with the unit direction from the enemy to
	/// us and with maxRange. The result is whatever that call reports.
	/// </summary>
	public static bool RequestCoverPointData(AI us, Vector3 ourPos, Vector3 enemyPosition, float maxRange)
	{
		float num = 80f;
		float num2 = 1f;
		float num3 = 30f;
		Vector3 vector = ourPos - enemyPosition;
		float magnitude = vector.magnitude;
		Vector3 normalized = vector / magnitude;
		enemyPosition = SafeClosestPointOnNavMesh(enemyPosition);
		return us.SetLevelEdgesGetPointsJob(LevelEdges.PointRequirement.NotVisible, enemyPosition, normalized, maxRange, 2f, num, num2, num3);
	}

	/// <summary>
	/// Scans the point set our AI holds and returns false when there is none. It takes the first
	/// point that passes every filter, starting at a random index and wrapping; for example, count
	/// 5 and start 3 visits 3, 4, 0, 1, 2. The filters run in this order: at least minRange from
	/// the enemy, normal facing away from the enemy, no other AI within 1 unit, ground below, a
	/// StaticObject surface behind, a zone route no longer than our straight distance to the enemy,
	/// and no line of sight from the enemy's eyes.
	/// </summary>
	public static bool GetCoverPoint(Vector3 ourPos, Vector3 enemyPosition, VisionSenseTarget enemy, ZoneManager zoneManager, float minRange, AI us, AI[] allAI, out LevelEdges.GetPointsRet coverPoint)
	{
		LevelEdges.GetPointsRetArrayContainer levelEdgesGetPointsResults = us.GetLevelEdgesGetPointsResults();
		if (levelEdgesGetPointsResults != null)
		{
			float num = minRange * minRange;
			float num2 = 1f;
			Vector3 vector = ourPos - enemyPosition;
			float magnitude = vector.magnitude;
			LevelEdges.GetPointsRet[] pointsArray = levelEdgesGetPointsResults.pointsArray;
			int num3 = UnityEngine.Random.Range(0, levelEdgesGetPointsResults.arrayCount);
			for (int i = 0; i < levelEdgesGetPointsResults.arrayCount; i++)
			{
				int num4 = (num3 + i) % levelEdgesGetPointsResults.arrayCount;
				Vector3 vector2 = pointsArray[num4].m_position;
				Vector3 rhs = vector2 - enemyPosition;
				// Dot(normal, point - enemy) > 0 means the point's normal faces away from the
				// enemy.
				if (!(rhs.sqrMagnitude >= num) || !(Vector3.Dot(pointsArray[num4].m_normal, rhs) > 0f))
				{
					continue;
				}
				bool flag = true;
				foreach (AI aI in allAI)
				{
					// Unlike the fan searches, this check skips our own AI.
					if (aI != us)
					{
						Vector3 vector3 = aI.transform.position;
						CombatBehaviour combatBehaviour = aI.BehaviourStack.CurrentBehaviour() as CombatBehaviour;
						if ((bool)combatBehaviour)
						{
							vector3 = combatBehaviour.GetTargetPosition();
						}
						if ((vector3 - vector2).sqrMagnitude < num2)
						{
							flag = false;
							break;
						}
					}
				}
				if (!flag)
				{
					continue;
				}
				// Casts 1.5 units down from 0.9 above the point. A hit normal with y of at least
				// 0.985 means a slope of about 10 degrees or less.
				Vector3 origin = new Vector3(vector2.x, vector2.y + 0.9f, vector2.z);
				RaycastHit hitInfo;
				if (!Physics.Raycast(origin, Vector3.down, out hitInfo, 1.5f) || !(hitInfo.normal.y >= 0.985f))
				{
					continue;
				}
				RaycastHit hitInfo2;
				// A 1-unit ray into the surface along -normal must hit a StaticObject collider.
				// The zone manager's approximate route from us must also be no longer than our
				// straight distance to the enemy.
				if (!Physics.Raycast(origin, -pointsArray[num4].m_normal, out hitInfo2, 1f) || !ValidRayHit(hitInfo2) || zoneManager.GetApproximateDistance(ourPos, vector2, us.lastZone) > magnitude)
				{
					continue;
				}
				Vector3 position = enemy.GetMovingEntity().GetHead().GetEyePosition();
				Vector3 vector4 = vector2 - position;
				float magnitude2 = vector4.magnitude;
				// Unlike GetTacticalPosition, this accepts a point when RaycastVision returns
				// false for the ray from the enemy's eyes.
				if (!PhysicsHelper.RaycastVision(position, vector4 / magnitude2, magnitude2, enemy.gameObject, null, true))
				{
					coverPoint = pointsArray[num4];
					return true;
				}
			}
		}
		coverPoint = default(LevelEdges.GetPointsRet);
		return false;
	}

	/// <summary>
	/// Same fan search as GetTacticalPosition, but centred on the AI to cover rather than on an
	/// enemy. Its final RaycastVision test starts at that AI's nav-mesh position instead of at an
	/// eye position.
	/// </summary>
	public static bool GetFallbackAICoverPosition(Vector3 ourPos, Vector3 aiToCoverPosition, VisionSenseTarget aiToCover, LevelEdges levelEdges, float minRange, float maxRange, AI us, AI[] allAI, out Vector3 tacticalPoint)
	{
		aiToCoverPosition = SafeClosestPointOnNavMesh(aiToCoverPosition);
		if ((bool)levelEdges && levelEdges.levelEdgeData.PointInWorld(aiToCoverPosition, 2f) != -1)
		{
			Vector3 position = aiToCover.GetMovingEntity().GetHead().GetEyePosition();
			float num = minRange * minRange;
			float num2 = 1f;
			float num3 = 20f;
			float num4 = 80f;
			int num5 = 7;
			int num6 = num5 * 2;
			float num7 = (num4 - num3) / (float)(num5 - 1);
			Vector3 direction = ourPos - aiToCoverPosition;
			Vector3 start = direction;
			CameraHelpers.FlattenNormaliseVectorInY(ref start);
			Vector3[] array = new Vector3[num6];
			int num8 = 0;
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < num5; j++)
				{
					float num9 = num3 + num7 * (float)j;
					Vector3 vector = Quaternion.AngleAxis(num9, (i == 0) ? Vector3.up : Vector3.down) * start;
					Vector3 p = aiToCoverPosition + vector * maxRange;
					LevelEdgeData.SurfaceLineIntersectionData intersectData;
					Vector3 vector2 = (!levelEdges.levelEdgeData.FirstLineIntersection(aiToCoverPosition, p, 2f, out intersectData)) ? p : intersectData.intersection.posXYZ;
					if ((vector2 - aiToCoverPosition).sqrMagnitude >= num)
					{
						bool flag = true;
						foreach (AI aI in allAI)
						{
							Vector3 vector3 = aI.transform.position;
							if (aI != us)
							{
								CombatBehaviour combatBehaviour = aI.BehaviourStack.CurrentBehaviour() as CombatBehaviour;
								if ((bool)combatBehaviour)
								{
									vector3 = combatBehaviour.GetTargetPosition();
								}
							}
							if ((vector3 - vector2).sqrMagnitude < num2)
							{
								flag = false;
								break;
							}
						}
						if (flag)
						{
							Vector3 vector4 = vector2 + Vector3.up - aiToCoverPosition;
							float magnitude = vector4.magnitude;
							if (!PhysicsHelper.RaycastVision(aiToCoverPosition, vector4 / magnitude, magnitude, aiToCover.gameObject))
							{
								flag = false;
							}
						}
						if (flag)
						{
							array[num8++] = vector2;
						}
					}
				}
			}
			if (num8 > 0)
			{
				tacticalPoint = array[UnityEngine.Random.Range(0, num8)];
				return true;
			}
		}
		tacticalPoint = Vector3.zero;
		return false;
	}

	/// <summary>
	/// Only colliders tagged StaticObject count. GetCoverPoint calls this only after its Raycast
	/// has succeeded, so a collider is present.
	/// </summary>
	public static bool ValidRayHit(RaycastHit rayHit)
	{
		return rayHit.collider.CompareTag("StaticObject");
	}

	/// <summary>
	/// True only when the target was seen this update and the player's selected gun is aiming with
	/// our AI's game object as its AimTarget.
	/// </summary>
	protected bool IsAimedOn(ref UpdateData updateData)
	{
		PlayerControl player = updateData.m_target.GetPlayer();
		Gun gun = player.Inventory.GetGun(player.Inventory.m_WeaponSelectState);
		if (updateData.m_timeSinceLastSawTarget == 0.0 && (bool)gun && gun.aiming && gun.AimTarget == m_parentBehaviour.AIObj.gameObject)
		{
			return true;
		}
		return false;
	}

	protected bool EvadeIfAimedOn(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		if (IsAimedOn(ref updateData))
		{
			updateReturnData.Set(Type.Evade);
			return true;
		}
		return false;
	}

	protected bool EvadeIfTooClose(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		// Compares squared distances: with m_minAttackDistance 3, Evade triggers below a squared
		// distance of 9, and only when the target was seen this update.
		if (updateData.m_timeSinceLastSawTarget == 0.0 && (m_parentBehaviour.AIObj.transform.position - updateData.m_target.transform.position).sqrMagnitude < updateData.m_minAttackDistance * updateData.m_minAttackDistance)
		{
			updateReturnData.Set(Type.Evade);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Decides whether to throw the grenade in our selected gear slot, and returns true with
	/// ThrowGrenade set when it does. The target must have been seen within 10 seconds, and no
	/// living AI, ourselves included, may be within the grenade's blast radius of the target. The
	/// director must also report more than 4 seconds since the last grenade at this player. It then
	/// waits for the target to stay within 2 units of one spot for 1.5 seconds, and most failed
	/// checks reset that wait.
	/// </summary>
	protected bool ConsiderThrowingGrenade(ref UpdateData updateData, ref UpdateReturnData updateReturnData)
	{
		Grenade grenade = m_parentBehaviour.AIObj.Inventory.StoredGear[m_parentBehaviour.AIObj.Inventory.m_GearSelectState][0] as Grenade;
		if (updateData.m_timeSinceLastSawTarget <= 10f && (bool)grenade && m_parentBehaviour.AIObj.AnimatorComponent.GetInteger(AnimationID.ExplosionReaction) == 0)
		{
			// Smallest squared distance from any living AI to the target. It stays infinity if
			// none is alive, which passes the radius test.
			float num = float.PositiveInfinity;
			Vector3 position = updateData.m_target.transform.position;
			AI[] all_AI = AIManager.all_AI;
			foreach (AI aI in all_AI)
			{
				if (aI.GetHealthComponent().Alive())
				{
					float sqrMagnitude = (aI.transform.position - position).sqrMagnitude;
					if (sqrMagnitude < num)
					{
						num = sqrMagnitude;
					}
				}
			}
			PlayerControl player = updateData.m_target.GetPlayer();
			if (num > grenade.AffectRadiusSq && m_parentBehaviour.AIDirector.TimeSinceGrenadeThrownAtPlayer(player) > 4f)
			{
				if (m_parentBehaviour.GrenadePositionTimer < 1.5f)
				{
					m_parentBehaviour.GrenadePositionTimer += updateData.m_behaviourUpdateTime.deltaTime;
					if (!m_parentBehaviour.LastPositionSet)
					{
						m_parentBehaviour.LastCheckedGrenadePos = position;
						m_parentBehaviour.LastPositionSet = true;
					}
					// A squared drift above 4 means the target moved more than 2 units, so the 1.5
					// second wait restarts from the new spot.
					if ((m_parentBehaviour.LastCheckedGrenadePos - position).sqrMagnitude > 4f)
					{
						m_parentBehaviour.GrenadePositionTimer = 0f;
						m_parentBehaviour.LastPositionSet = false;
					}
				}
				else
				{
					float sqrMagnitude2 = (position - m_parentBehaviour.AIObj.transform.position).sqrMagnitude;
					// A squared range of 9 to 49 means 3 to 7 units. Outside it the timer is not
					// reset, so the distance is checked again next update.
					if (sqrMagnitude2 >= 9f && sqrMagnitude2 <= 49f)
					{
						Vector3 direction = position - m_parentBehaviour.AIObj.m_ThrowingArcStandingPos.transform.position;
						if (!float.IsNaN(direction.x) && !float.IsNaN(direction.y) && !float.IsNaN(direction.z))
						{
							// Launches at 45 degrees. The horizontal distance d has height /
							// tan(45) added, and the speed sqrt(d * g / sin 90) follows from the
							// range formula. Example with gravity 9.81: a target 5 units away and
							// 1 below gives d = 4 and a speed of sqrt(4 * 9.81), about 6.3.
							float f = 45f;
							float y = direction.y;
							direction.y = 0f;
							float num2 = direction.magnitude;
							float num3 = f * ((float)Math.PI / 180f);
							direction.y = num2 * Mathf.Tan(num3);
							num2 += y / Mathf.Tan(num3);
							float num4 = Mathf.Sqrt(num2 * Physics.gravity.magnitude / Mathf.Sin(2f * num3));
							direction = direction.normalized * num4;
							grenade.CalculateTraject(m_parentBehaviour.AIObj.m_ThrowingArcStandingPos.transform.position, direction, m_parentBehaviour.TrajectPositionsBuffer);
							ThrowableItem.TrajectHitInfo trajectHitInfo = grenade.CheckTraject(m_parentBehaviour.TrajectPositionsBuffer, 6, grenade.castRadius);
							// A ray from just off the trajectory's end hit point toward the target
							// must hit the target's own object. Otherwise the throw is dropped and
							// the wait restarts.
							UnityEngine.Ray ray = new UnityEngine.Ray(trajectHitInfo.endHitPoint + trajectHitInfo.returnDirection * 0.05f, position - trajectHitInfo.endHitPoint);
							RaycastHit hitInfo = default(RaycastHit);
							hitInfo = new RaycastHit();
							if (UnityEngine.Physics.Raycast(ray, out hitInfo, Vector3.Distance(trajectHitInfo.endHitPoint, position)))
							{
								if (hitInfo.collider.gameObject == updateData.m_target.gameObject)
								{
									// The grenade is reparented through nullTransform and placed
									// in the left hand with the computed velocity. The director
									// records the throw, so the 4 second check above sees it.
									grenade.transform.parent = PersistentScripts.nullTransform;
									grenade.transform.position = m_parentBehaviour.AIObj.inventory.m_LeftHand.transform.position;
									grenade.transform.parent = m_parentBehaviour.AIObj.inventory.m_LeftHand.transform;
									grenade.CurrentThrowVel = direction;
									m_parentBehaviour.AIDirector.SetGrenadeThrownAtPlayer(player);
									m_parentBehaviour.GrenadePositionTimer = 0f;
									m_parentBehaviour.LastPositionSet = false;
									updateReturnData.Set(Type.ThrowGrenade);
									return true;
								}
								m_parentBehaviour.GrenadePositionTimer = 0f;
								m_parentBehaviour.LastPositionSet = false;
							}
							else
							{
								m_parentBehaviour.GrenadePositionTimer = 0f;
								m_parentBehaviour.LastPositionSet = false;
							}
						}
					}
				}
			}
			else
			{
				m_parentBehaviour.GrenadePositionTimer = 0f;
				m_parentBehaviour.LastPositionSet = false;
			}
		}
		else
		{
			m_parentBehaviour.GrenadePositionTimer = 0f;
			m_parentBehaviour.LastPositionSet = false;
		}
		return false;
	}

	/// <summary>
	/// Counts the other AI in the target player's combat session whose current behaviour is a
	/// CombatBehaviour in any combat state except RetreatToCover or HoldInCover. Two or more means
	/// enough are attacking.
	/// </summary>
	protected bool EnoughAIInCombatSessionAttacking()
	{
		int num = 0;
		IEnumerable<AI> forCombatSession = m_parentBehaviour.AIDirector.GetAIForCombatSession(m_parentBehaviour.TargetPlayer);
		foreach (AI item in forCombatSession)
		{
			if (!(item == m_parentBehaviour.AIObj) && item.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>())
			{
				CombatBehaviour combatBehaviour = item.BehaviourStack.CurrentBehaviour() as CombatBehaviour;
				if ((bool)combatBehaviour && combatBehaviour.GetCurrentCombatType() != Type.RetreatToCover && combatBehaviour.GetCurrentCombatType() != Type.HoldInCover)
				{
					num++;
				}
			}
		}
		return num >= 2;
	}
}
