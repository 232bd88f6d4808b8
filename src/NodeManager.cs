/*
 * One path: at Awake it caches its child Node components, including inactive ones. It answers
 * nearest-node queries for itself, or for a random sibling path in the parent NodeCollection.
 * While enabled it passes nav mesh change events on to every cached node.
 */
using UnityEngine;

public class NodeManager : MonoBehaviour
{
	public int path_Weight;
    public float minTimeOnPath = 10.0f;
    public float maxTimeOnPath = 60.0f;
    public bool pickNewPathAfterTime;

    private NodeCollection m_parentCollection;

    public Node[] Nodes { get { return m_nodes; } }
    private Node[] m_nodes;

	private void Awake()
	{
        if (transform.parent != null)
        {
            m_parentCollection = transform.parent.GetComponent<NodeCollection>();
        }

        // m_nodes stays null until Awake runs, and GetClosestNode reports that case as an error.
        m_nodes = gameObject.GetComponentsInChildren<Node>(true);
    }

    /// <summary>
    /// Compares squared distances, which avoids square roots without changing the order. Disabled
    /// nodes are skipped, and null is returned when none is enabled.
    /// </summary>
    public INode GetClosestNode(Vector3 position)
    {
        INode closestNode = null;
        float minDist = float.PositiveInfinity;

        if (m_nodes != null)
        {
            foreach (INode node in m_nodes)
            {
                if (node.NodeEnabled())
                {
                    float dist = (node.GetTargetPosition() - position).sqrMagnitude;
                    if (dist < minDist)
                    {
                       closestNode = node;
                       minDist = dist;
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Trying to put AI on NodeManager that has never been active, Probably Active AI with inactive node managers in scene [CLICK ME]",gameObject);
        }

        return closestNode;
    }

	public INode GetClosestNodeOnRandomSiblingPath(Vector3 position)
    {
        if (m_parentCollection != null)
        {
            // Passes itself as the excluded path, so the AI is moved to a different path.
            NodeManager nodeManager = m_parentCollection.GetRandomPath(this);
            if (nodeManager != null)
            {
                return nodeManager.GetClosestNode(position);
            }
        }
        return null;
    }

	private void OnNavMeshChanged()
	{
		for (int i = 0; i < m_nodes.Length; i++)
		{
			Node node = m_nodes[i];
			node.OnNavMeshChanged();
		}
	}

	private void OnEnable()
	{
		// The subscription follows the enable state, so disabled managers receive no nav mesh
		// changes.
		NavMeshLoader.m_onNavMeshChanged += OnNavMeshChanged;
	}

	private void OnDisable()
	{
		NavMeshLoader.m_onNavMeshChanged -= OnNavMeshChanged;
	}
}
