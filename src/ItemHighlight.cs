using UnityEngine;

/// <summary>
/// Pulses a highlight by driving scale and tint alpha from two curves on a looping timer.
/// </summary>
public class ItemHighlight : MonoBehaviour 
{
    public AnimationCurve m_scaleFCurve;
    public AnimationCurve m_alphaFCurve;

    float m_time;
    float m_maxTime;
    Renderer m_renderer;

	// Use this for initialization
	void Start () 
    {
        m_renderer = GetComponent<Renderer>();

        m_time = 0.0f;
        // The loop length is the longer of the two curves' last key times. For example, 2 and 1.5
        // give 2. Each curve needs at least one key.
        m_maxTime = Mathf.Max(m_scaleFCurve.keys[m_scaleFCurve.length - 1].time, m_alphaFCurve.keys[m_alphaFCurve.length - 1].time);
	}

    private void OnDestroy()
    {
        if (m_renderer != null)
        {
            Destroy(m_renderer.material);
        }
    }

    // Update is called once per frame
    void Update () 
    {
        //update this time
        m_time += Time.deltaTime;
        if(m_time > m_maxTime)
        {
            // Subtracting keeps the leftover time, so the loop doesn't drift.
            m_time -= m_maxTime;
        }

        //get the values from each curve
        float newScale = m_scaleFCurve.Evaluate(m_time);
        float newAlpha = m_alphaFCurve.Evaluate(m_time);

        //apply values
        m_renderer.material.SetColor("_TintColor", new Color(1.0f, 1.0f, 1.0f, newAlpha));
        transform.localScale = new Vector3(newScale, newScale, 1.0f);

	    
	}
}
