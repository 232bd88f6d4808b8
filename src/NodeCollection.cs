/*
 * Collects the NodeManager paths among its children, including inactive ones, and picks one at
 * random weighted by path_Weight, optionally excluding one path. Only managers that are enabled
 * and active in the hierarchy take part.
 */
using UnityEngine;

[RequireComponent(typeof(GuidComponent))]
public class NodeCollection : MonoBehaviour, IRandContainer
{
    private NodeManager[] m_nodeManagers;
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

    private void Awake()
    {
        ((IRandContainer)this).InitialiseRand();
        m_nodeManagers = gameObject.GetComponentsInChildren<NodeManager>(true);
	}

    private void OnDestroy()
    {
        ((IRandContainer)this).DestroyRand();
    }

    /// <summary>
    /// Makes two passes with the same filter: the first sums the weights, and the second walks them
    /// until the draw falls below a weight. Example: weights 2 and 5 with a draw of 4. 4 is not
    /// below 2, so it becomes 2, which is below 5, and the second path is chosen.
    /// </summary>
    public NodeManager GetRandomPath(NodeManager excludedPath = null)
    {
        int weight = 0;
        bool foundAnActivePath = false;
        foreach (NodeManager a in m_nodeManagers)
        {
            if (a.enabled && a.gameObject.activeInHierarchy)
            {
                if (a != excludedPath)
                {
                    weight += a.path_Weight;
                    foundAnActivePath = true;
                }
            }
        }

        int randomWeight = 0;
        if (m_random != null)
        {
            randomWeight = m_random.Range(0, weight);
        }
        foreach (NodeManager a in m_nodeManagers)
        {
            if (a.enabled && a.gameObject.activeInHierarchy)
            {
                if (a != excludedPath)
                {
                    if (randomWeight < a.path_Weight)
                        return a;
                    randomWeight -= a.path_Weight;
                }
            }
        }
        // Returning null without an error means no path was eligible. The error is logged when
        // paths existed but none was picked, such as when every weight is zero.
        if (foundAnActivePath)
        {
            Debug.LogError("Node collection didn't find a random path.", this);
        }
        return null;
    }
}
