using System.Collections.Generic;
using UnityEngine;

// Use to classify what the surface type of a collider is, so that the various visual shaders can do transparency and render things properly
public class SurfaceObject : MonoBehaviour  {

    /// <summary>
    /// Assigned per component in the inspector; GetSurfaceType returns null for objects that were
    /// never registered.
    /// </summary>
    public enum SurfaceType
    {
        Glass, Wood, Metal }

    public SurfaceObject.SurfaceType m_surfaceType;


    //---Public---

    // returns the surface type of a game object or null if the surface type is not defined
    public static SurfaceType? GetSurfaceType(GameObject go)
    {
        SurfaceObject surfaceObj;
        // Keyed by the collider's GameObject, which may be a descendant of the object holding the
        // component.
        if (m_surfaceGameObjects.TryGetValue(go, out surfaceObj))
            return surfaceObj.m_surfaceType;

        return null;
    }


    //---Monobehavior---

    void OnEnable()
    {
        // add to dictionary all game objects that have the surface type
        AddForChildrenRecursive(this.transform);
    }

    private void OnDisable()
    {
        // Removes only objects this component registered, so entries owned by another
        // SurfaceObject remain.
        foreach (GameObject g in m_localSurfaceGameObjects)
        {
            if(m_surfaceGameObjects.ContainsKey(g))
                m_surfaceGameObjects.Remove(g);
        }

        m_localSurfaceGameObjects.Clear();
    }

    
    //---Private---

    // static attribute to keep track of all game objects with a surface defined
    protected static Dictionary<GameObject, SurfaceObject> m_surfaceGameObjects = new Dictionary<GameObject, SurfaceObject>();

    // game objects with surface type defined
    protected HashSet<GameObject> m_localSurfaceGameObjects = new HashSet<GameObject>();

    // go through the whole hierarchy of game objects recursively and add to dictionary
    private void AddForChildrenRecursive(Transform trans)
    {
        var col = trans.GetComponent<Collider>();
        if (col != null)
        {
            // The first SurfaceObject enabled over a collider keeps it; later ones log an error
            // offline and do not take it over.
            if(m_surfaceGameObjects.ContainsKey(trans.gameObject))
            {
                if (!NetManager.NetOnlineMode)
                {
                    Debug.LogError("Multiple SurfaceObject on a game object, this is not allowed [click me]", trans.gameObject);
                }
            }
            else
            {
                m_surfaceGameObjects.Add(trans.gameObject, this);
                // Records ownership so OnDisable can undo exactly these registrations.
                m_localSurfaceGameObjects.Add(trans.gameObject);
            }
        }

        int count = trans.childCount;
        // Recursion depth equals the hierarchy depth below this transform.
        for (int i = 0; i < count; i++)
            AddForChildrenRecursive(trans.GetChild(i));

        return;
    }

}


// use the see through glass like the windows
public class VisionTransparentObject : SurfaceObject
{

    public static bool IsTransparent(GameObject go)
    {
        SurfaceObject surfaceObj;
        if (m_surfaceGameObjects.TryGetValue(go, out surfaceObj))
        {
            // Holds only for colliders whose owning component is this subclass; other surface
            // types or unregistered objects are not transparent.
            return surfaceObj is VisionTransparentObject;
        }

        return false;
    }

}
