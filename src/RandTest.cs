/*
 * Checks the distributions of a Rand instance by eye: Start initialises it, with or without a
 * fixed seed, and then each enabled test spawns tiny spheres at the positions it samples.
 * Scattered on an axis, a disc or a sphere, the dots show where the samples cluster or leave gaps.
 */
using UnityEngine;

public class RandTest : MonoBehaviour
{
    /// <summary>
    /// Each flag enables one test block in Start. All default to false, so by default Start only
    /// initialises m_rand.
    /// </summary>
    private bool m_useSeed = false;
    private bool m_testValue = false;
    private bool m_testRangeFloat = false;
    private bool m_testRangeInt = false;
    private bool m_testInsideUnitCircle = false;
    private bool m_testInsideUnitSphere = false;
    private bool m_testOnUnitSphere = false;
    private bool m_testRotation = false;

    Rand m_rand;

	// Use this for initialization
	void Start ()
    {
        m_rand = new Rand();

        // The fixed-seed branch should place identical dots on every run, which makes runs
        // comparable.
        if (m_useSeed) {
            m_rand.Init(this, 48694585);
        }
        else {
            m_rand.Init(this);
        }

        if (m_testValue)
        {
            // Ten thousand samples are enough to make the density along the x axis visible.
            for (int i = 0; i < 10000; ++i)
            {
                // a test
                GameObject newGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // At a scale of 0.01, every sample shows as a dot and overlaps stay readable.
                newGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                // Scaling value by 100 spreads the samples along the x axis, the same span the
                // float Range test uses.
                newGO.transform.position = new Vector3(m_rand.value * 100.0f, 0, 0);
            }
        }

        if (m_testRangeFloat)
        {
            for (int i = 0; i < 10000; ++i)
            {
                // a test
                GameObject newGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                newGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                newGO.transform.position = new Vector3(m_rand.Range(0.0f, 100.0f), 0, 0);
            }
        }

        if (m_testRangeInt)
        {
            // This test takes 100 samples instead of 10000, since integer results fall on few
            // distinct positions.
            for (int i = 0; i < 100; ++i)
            {
                // a test
                GameObject newGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                newGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                // Both literals are int, so this call resolves to the integer overload of Range.
                // The result widens to float for the Vector3.
                newGO.transform.position = new Vector3(m_rand.Range(0, 100), 0, 0);
            }
        }

        if (m_testInsideUnitCircle)
        {
            for (int i = 0; i < 10000; ++i)
            {
                // a test
                GameObject newGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // The 2D sample lands on the XY plane with z set to zero.
                Vector2 point = m_rand.insideUnitCircle;
                newGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                newGO.transform.position = new Vector3(point.x, point.y, 0.0f);
            }
        }

        if (m_testInsideUnitSphere)
        {
            for (int i = 0; i < 10000; ++i)
            {
                // a test
                GameObject newGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                newGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                newGO.transform.position = m_rand.insideUnitSphere;
            }
        }

        if (m_testOnUnitSphere)
        {
            for (int i = 0; i < 10000; ++i)
            {
                // a test
                GameObject newGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                newGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                newGO.transform.position = m_rand.onUnitSphere;
            }
        }

        if (m_testRotation)
        {
            for (int i = 0; i < 10000; ++i)
            {
                // a test
                GameObject newGO = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                newGO.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                // Rotating the forward unit vector turns each sampled rotation into a direction
                // that can be plotted.
                newGO.transform.position = m_rand.rotation * Vector3.forward;
            }
        }
    }
}
