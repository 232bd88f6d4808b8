using UnityEngine;

/// <summary>
/// Forces the layer at Start and logs an error every frame while something else has changed it; it
/// does not restore it.
/// </summary>
public class AssignLayer : MonoBehaviour
{
    public int m_layer;

	// Use this for initialization
	void Start ()
    {
        gameObject.layer = m_layer;
    }
	
	// Update is called once per frame
	void Update ()
    {
        if(gameObject.layer != m_layer)
        {
            Debug.LogError("Someone changed our layer", this);
        }
	}
}
