/*
 * Seat that hides itself from vision and removes its navmesh cut while occupied. Awake moves each
 * non-trigger child collider to the ignore-raycast layer, and Start caches components, turns off
 * gravity and picks the reference point on the side opposite m_ChairSide. Update copies
 * m_SeatOccupied onto the VisionSenseTarget and NavmeshCut every frame.
 */
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(NavmeshCut))]
[RequireComponent(typeof(VisionSenseTarget))]
public class Seat : MonoBehaviour
{
	public bool m_SeatOccupied { get; set; }

	private VisionSenseTarget m_VisionSenseTarget { get; set; }

	public GameObject m_PositionRef { get; set; }

	private void Awake()
	{
		Collider[] componentsInChildren = base.GetComponentsInChildren<Collider>();
		foreach (Collider collider in componentsInChildren)
		{
			if (!collider.isTrigger)
			{
				// Trigger colliders keep their layer; only solid ones are moved.
				collider.gameObject.layer = MultiFloor.ignoreRaycastLayer;
			}
		}
	}

	private void Start()
	{
		this.m_VisionSenseTarget = base.GetComponent<VisionSenseTarget>();
		this.m_RigidBody = base.GetComponent<Rigidbody>();
		this.m_RigidBody.useGravity = false;
		this.m_NavmeshCut = base.GetComponent<NavmeshCut>();
		// Left picks the right-hand reference and Right the left; if either reference is missing,
		// an error is logged and m_PositionRef is not assigned here.
		if (this.m_RightPositionRef != null && this.m_LeftPositionRef != null)
		{
			if (this.m_ChairSide == Seat.RefPositionSide.Left)
			{
				this.m_PositionRef = this.m_RightPositionRef;
			}
			else if (this.m_ChairSide == Seat.RefPositionSide.Right)
			{
				this.m_PositionRef = this.m_LeftPositionRef;
			}
		}
		else
		{
			Debug.LogError("This is either an old chair that needs replacing (Most likely) or is missing the reference points", base.gameObject);
		}
	}

	private void Update()
	{
		if (this.m_SeatOccupied)
		{
			this.m_VisionSenseTarget.enabled = false;
			if (this.m_NavmeshCut != null)
			{
				this.m_NavmeshCut.enabled = false;
			}
		}
		else
		{
			this.m_VisionSenseTarget.enabled = true;
			if (this.m_NavmeshCut != null)
			{
				this.m_NavmeshCut.enabled = true;
			}
		}
	}

	private Rigidbody m_RigidBody;

	private NavmeshCut m_NavmeshCut;

	public GameObject m_LeftPositionRef;

	public GameObject m_RightPositionRef;

	public GameObject m_TakeDownPosition;

	public Seat.RefPositionSide m_ChairSide;

	public int m_RandomChance = 50;

	public float m_SitDownTime = 5f;

	public enum RefPositionSide
	{
		Left,
		Right
	}
}
