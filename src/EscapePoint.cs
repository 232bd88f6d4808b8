/*
 * Registers itself with the scene's AIDirector while enabled. At Start, it logs an error if it is
 * not on the navmesh.
 */
using UnityEngine;

public class EscapePoint : MonoBehaviour
{
	[Tests.SceneValidation.TestNullGameObjectReferences]
	public GameObject[] m_guardPositions;
	AIDirector m_aiDirector;

	void Start()
	{
		// assert that escape point is on the nav mesh
		if (AstarPath.active != null) {
			Pathfinding.NNInfo nodePoint = AstarPath.active.GetNearest (transform.position, Pathfinding.NNConstraint.None);
			// The point's height is swapped for the node's, so only horizontal offset counts. 0.01
			// squared means a tolerance of 0.1 units.
			float distanceToNode = (nodePoint.clampedPosition - new Vector3(transform.position.x, nodePoint.clampedPosition.y, transform.position.z)).sqrMagnitude;
			if (distanceToNode > 0.01f) {
				Debug.LogError("This node is not on the nav mesh! Cannot escape/Flee/scared!", this);
            }
		}
	}

	void OnEnable()
    {
        // The director is looked up again on every enable.
        m_aiDirector = FindObjectOfType<AIDirector>();
        m_aiDirector.AddEscapePoint( this );
    }

    void OnDisable()
    {
        if( m_aiDirector != null )
            m_aiDirector.RemoveEscapePoint( this );
    }
}
