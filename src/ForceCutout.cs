/*
 * Logs an error pointing at its own object whenever one wakes in a scene.
 */
using UnityEngine;

// Deprecated script
public class ForceCutout : MonoBehaviour
{
    void Awake()
    {
        Debug.LogError("ForceCutout in scene. These are deprecated and should be removed [click me]", this);
    }
}
