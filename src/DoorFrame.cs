/*
 * Copies the parent's layer onto this object and its direct children when it awakens, in the
 * editor as well as in play.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DoorFrame : MonoBehaviour
{
    public bool m_applyToChildrenOnly;

    private void Awake()
    {
        GameObject parent = transform.parent.gameObject;
        int layer = parent.layer;

        if (!m_applyToChildrenOnly)
        {
            gameObject.layer = layer;
        }

        // Only direct children are visited, and none of them change when the parent's layer is the
        // ignore-raycast layer.
        foreach (Transform child in transform)
        {
            if (layer != MultiFloor.ignoreRaycastLayer && 
                child.gameObject.layer != MultiFloor.stopChangeLayerRecursion)
            {
                child.gameObject.layer = layer;
            }
        }
    }
}
