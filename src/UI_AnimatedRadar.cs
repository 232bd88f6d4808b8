/*
 * Spins several radar images at fixed rates and spins a set of highlight images at a shared random
 * speed that is re-rolled at random intervals. Each image field may be left unassigned, since each
 * is null-checked before use. All rotation uses unscaled delta time.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AnimatedRadar : MonoBehaviour
{
    //right/disabling/data controller
    public Image m_spinnerImageBottomLeft;
    public Image m_spinnerImageBottomRight;
    public Image m_outsideBlob;
    public Image[] m_spinnersHighlight;

    private float m_spinningSpeed;
    private float m_lastChangeTime;
    private float m_timeTillNextChange;

	void Start ()
    {
        ChooseNewSpinningSpeed();
	}
	
	void Update ()
    {

        if (m_spinnerImageBottomLeft != null)
        {
            m_spinnerImageBottomLeft.transform.Rotate(Vector3.forward, 35 * Time.unscaledDeltaTime);
        }
        if (m_spinnerImageBottomRight != null)
        {
            // Rates are in degrees per second about z; the negative rate makes this spinner turn
            // opposite to the bottom-left one.
            m_spinnerImageBottomRight.transform.Rotate(Vector3.forward, -55 * Time.unscaledDeltaTime);
        }
        if (m_outsideBlob != null)
        {
            m_outsideBlob.transform.Rotate(Vector3.forward, 30 * Time.unscaledDeltaTime);
        }

        if (m_spinnersHighlight != null)
        {
            foreach (Image image in m_spinnersHighlight)
            {
                image.transform.Rotate(Vector3.forward, m_spinningSpeed * Time.unscaledDeltaTime);
            }
        }

        if (Time.realtimeSinceStartup - m_lastChangeTime > m_timeTillNextChange)
        {
            ChooseNewSpinningSpeed();
        }
        
	}

    private void ChooseNewSpinningSpeed()
    {
        // Picks a new interval of 0 to 2 seconds and a new speed between -300 and 300 degrees per
        // second, so the highlights can also reverse direction.
        m_timeTillNextChange = UnityEngine.Random.Range(0f, 20f) / 10f;
        m_spinningSpeed = UnityEngine.Random.Range(-30f, 30f) * 10f;
        m_lastChangeTime = Time.realtimeSinceStartup;
    }
}
