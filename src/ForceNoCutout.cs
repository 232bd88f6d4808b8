/*
 * Logs an error linked to its own object each time one wakes in a scene.
 */
using UnityEngine;

// Deprecated script
public class ForceNoCutout : MonoBehaviour
{
    void Awake()
    {
        Debug.LogError("ForceNoCutout in scene. These are deprecated and should be removed [click me]", this);
    }
}
