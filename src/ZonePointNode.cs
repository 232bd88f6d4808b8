/*
 * INode wrapping a zone point. Its target position is read from the zone point on each call, while
 * its rotation and next node are fixed by Init. GetNextNode passes the path direction through
 * unchanged, and a null next ends the chain.
 */
using UnityEngine;

public class ZonePointNode : INode
{
	private ZonePoint m_zonePoint;

	private Quaternion m_rotation;

	private INode m_next;

	INode INode.GetNextNode(PathDirection pathDirection, out PathDirection newPathDirection)
	{
		newPathDirection = pathDirection;
		return m_next;
	}

	bool INode.NodeEnabled()
	{
		return true;
	}

	Quaternion INode.GetTargetRotation()
	{
		return m_rotation;
	}

	Vector3 INode.GetTargetPosition()
	{
		return m_zonePoint.GetZonePointPosition();
	}

	public void Init(ZonePoint zonePoint, Quaternion rotation, INode next = null)
	{
		m_zonePoint = zonePoint;
		m_rotation = rotation;
		m_next = next;
	}

	public ZonePoint GetZonePoint()
	{
		return m_zonePoint;
	}
}
