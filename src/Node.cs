/*
 * A waypoint on a patrol path, linked to other nodes by next, previous and optional branch
 * references. It decides where an AI heads after reaching it. GetNextNode follows the link for the
 * current direction, picks a weighted branch through RandomPath, reverses at ping-pong ends, or
 * asks the parent NodeManager for the closest node on a random sibling path. A trigger filter on
 * the node's colliders tells the AI's current behaviour when it arrives. m_manager is found only
 * in Start, so before then no sibling-path lookups or arrival reports happen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(GuidComponent))]
public class Node : MonoBehaviour, INode, IRandContainer
{
    public Node m_nextNode;
    public Node m_previousNode;
    public Node m_branchingNode;
	public bool branch_Node;
    /// <summary>
    /// Relative chance of this node being picked when a neighbouring node branches in RandomPath. A
    /// warning is logged if it is zero.
    /// </summary>
    public int node_Weight;
    public float wait_Time;
    public bool pingPong;
    public AnimatedAction.Animation m_animationToPerformAtNode;
    public TriggerCollider m_triggerToFireAtAnimationEnd;
    private NodeManager m_manager;
    /// <summary>
    /// Position recorded after the first snap in Awake. Each nav mesh change snaps again from this
    /// point rather than from wherever the node has moved.
    /// </summary>
    private Vector3 initalPosition;

    private OnTriggerEnterExitStayFilterSELECTIVE m_onTriggerFilter; 
    private Rand m_random;
    
    void IRandContainer.InitialiseRand()
    {
        if (m_random == null)
        {
            m_random = new Rand();
            m_random.Init(this);
        }
    }
    void IRandContainer.DestroyRand()
    {
        if (m_random != null)
        {
            m_random.Dispose();
            m_random = null;
        }
    }

    Vector3 INode.GetTargetPosition()
    {
        return transform.position;
    }
    Quaternion INode.GetTargetRotation()
    {
        return transform.rotation;
    }
    bool INode.NodeEnabled()
    {
        return gameObject.activeInHierarchy;
    }
    INode INode.GetNextNode(PathDirection pathDirection, out PathDirection newPathDirection)
    {
        INode nextNode = null;
        newPathDirection = pathDirection;
        var gaveUp = false;

        // The node counts as fully inactive only when both the node and its manager are inactive.
        // In that case m_manager is known to be non-null, because childManagerInactive already
        // checks it.
        var nodeInactive = !((INode)this).NodeEnabled();
        var childManagerInactive = m_manager != null && !m_manager.isActiveAndEnabled;
        var fullyInactive = nodeInactive && childManagerInactive;

		if (fullyInactive)
		{
			nextNode = m_manager.GetClosestNodeOnRandomSiblingPath(this.transform.position);
		}

        // Reached when the node is active, or when no sibling path returned a node.
        if (nextNode == null)
        {
            if (m_branchingNode != null)
            {
                nextNode = RandomPath();
            }
            else
            {
                var forwards = pathDirection == PathDirection.Forwards;

                // A ping-pong end steps back along the previous link and flips the direction. Any
                // other end node tries a sibling path and, failing that, returns itself flagged as
                // giving up, so no self-target error is logged.
                if (IsEndNode)
                {
                    if (pingPong)
                    {
                        nextNode = m_previousNode;
                        newPathDirection = forwards ? PathDirection.Backwards : PathDirection.Forwards;
                    }
                    else
                    {
                        if (m_manager != null)
						{
							nextNode = m_manager.GetClosestNodeOnRandomSiblingPath(this.transform.position);
						}

						if (nextNode == null)
						{
							// Give up
							gaveUp = true;
							nextNode = this;
						}
                    }
                }
                else
                {
                    nextNode = forwards ? m_nextNode : m_previousNode;
                }

				
				if (!gaveUp && nextNode != null && nextNode.Equals(this))
				{
					Debug.LogError("Node.GetNextNode - target node is self. Please check previous/next nodes are correctly configured.", gameObject);
				}
            }

        }

        return nextNode;
    }

	private void Awake()
	{
		Collider[] thisNodesColliders = GetComponents<Collider>();
        m_onTriggerFilter = gameObject.AddComponent<OnTriggerEnterExitStayFilterSELECTIVE>();
        m_onTriggerFilter.Init("Node", thisNodesColliders, FilteredOnTriggerEnter, null, FilteredOnTriggerStay);

        ((IRandContainer)this).InitialiseRand();

        // The node's own colliders are moved out of raycasts. initalPosition is taken after the
        // snap so that later snaps start from the same point.
        gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        SnapNodeToNavMesh(transform.position);
        initalPosition = transform.position;

        // IsEndNode compares the two links, so a node with exactly one link set is not an end node
        // and is reported here.
        if (!IsEndNode)
        {
            if (m_nextNode == null)
            {
                Debug.LogError("Node is not an end node and next node is null.", this);
            }
            if (m_previousNode == null)
            {
                Debug.LogError("Node is not an end node and previous node is null.", this);
            }
        }
    }

    private void OnDestroy()
    {
        ((IRandContainer)this).DestroyRand();
    }

    private void Start()
	{
		// Requires a parent transform. A missing NodeManager leaves m_manager null, which disables
		// sibling paths and arrival checks.
		m_manager = transform.parent.GetComponent<NodeManager>();
    }
	
	public void OnNavMeshChanged()
	{
		SnapNodeToNavMesh(initalPosition);
	}
	
	private void SnapNodeToNavMesh(Vector3 targetPoint)
	{
    }

	private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1.0f, 1.0f, 1.0f);
        Gizmos.DrawSphere(transform.position, 0.5f);

        const float lineAlpha = 0.25f;

        if (m_nextNode != null)
        {
            Gizmos.color = new Color(1.0f, 0.0f, 0.0f, lineAlpha);
            Gizmos.DrawLine(transform.position, m_nextNode.transform.position);
        }

        if (m_branchingNode != null)
        {
            Gizmos.color = new Color(1.0f, 1.0f, 0.5f, lineAlpha);
            Gizmos.DrawLine(transform.position, m_branchingNode.transform.position);
        }
    }

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1.0f, 0.5f, 0.15f);
		Gizmos.DrawWireSphere(transform.position, 0.5f);

        if(m_nextNode != null)
        {
            Gizmos.color = new Color(1.0f, 0.0f, 0.0f);
            Gizmos.DrawLine(transform.position, m_nextNode.transform.position);
        }

        if (m_branchingNode != null)
        {
            Gizmos.color = new Color(1.0f, 1.0f, 0.5f);
            Gizmos.DrawLine(transform.position, m_branchingNode.transform.position);
        }
    }

	public bool IsEndNode
    {
        get
        {
            // True when both links point to the same node or both are null. An end node of an open
            // path therefore stores its only neighbour in both fields.
            return (m_nextNode == m_previousNode);
        }
    }

    // Common trigger logic to quickly weed out collision with other characters (cheap way of implementing nodes as a barrier to other objects)
    private AI CommonTriggerCheck(Collider collider)
    {
		// Only colliders registered as a MovingEntity are considered, and only once a manager is
		// known.
		var scope_enteringAI = m_manager != null && ColliderRegistry<MovingEntity>.ColliderIsRegistered(collider);

		if ( scope_enteringAI)
        {
			var scope_ai = ColliderRegistry<MovingEntity>.GetRegisteredObjectForCollider(collider) as AI;
            if (scope_ai != null && scope_ai.BehaviourStack != null)
            {
                // Sanity check
                return scope_ai;
            }
        }
        return null;
    }

    private void FilteredOnTriggerEnter(Collider collider)
    {
        AI ai = CommonTriggerCheck(collider);
        if (ai != null)
        {
            // Entering only starts stay tracking; the arrival check runs in FilteredOnTriggerStay.
            m_onTriggerFilter.TrackTriggerStay(collider);
        }
    }
    private void FilteredOnTriggerStay(Collider collider)
    {
        AI ai = CommonTriggerCheck(collider);
        if (ai != null)
        {
            AIBehaviour currentBehaviour = ai.BehaviourStack.CurrentBehaviour();
            if (currentBehaviour != null && currentBehaviour.targetNode != null && currentBehaviour.targetNode.Equals(this))
            {
                // Reports arrival once per visit. It fires only when this node is the behaviour's
                // target and is not already its last reached node.
                if (currentBehaviour.lastTargetNodeReached == null || !(currentBehaviour.lastTargetNodeReached.Equals(this)))
                {
                    currentBehaviour.ReachedTargetNode(this);
                }
            }
        }
    }

	/// <summary>
	/// Weighted pick between m_nextNode and m_branchingNode. Example: weights 3 and 1 sum to 4. A
	/// draw of 2 is below 3 and picks the next node; a draw of 3 drops to 0 after subtracting 3,
	/// which is below 1, and picks the branch. Without m_random the draw is 0.
	/// </summary>
	Node RandomPath()
    {

        int weight = 0;
		List<Node> pathList = new List<Node>();
		pathList.Add(this.m_nextNode);
		pathList.Add(this.m_branchingNode);
        for(int i = 0; i < pathList.Count; i++)
        {
            Node pathNode = pathList[i];
            weight += pathNode.node_Weight;
            if (pathNode.node_Weight == 0)
                Debug.LogWarning("Branching node " + i + " does not have a weighting, one needs assigning for the random to work!",pathList[i]);
        }

		int randomWeight = m_random != null ? m_random.Range(0, weight) : 0;
        for(int i = 0; i < pathList.Count; i++)
        {
            Node pathNode = pathList[i];
            if (randomWeight < pathNode.node_Weight)
                return pathNode;
            randomWeight -= pathNode.node_Weight;
        }
		// Reached only when no node's weight exceeded the draw, for example when both weights are
		// zero.
		return this.m_nextNode;
    }
}
