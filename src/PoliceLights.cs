/*
 * Alternates two light objects on a randomized cycle. Awake creates the per-object Rand before
 * Start draws the cycle length from it. Update then shows lights[0] for the first half of each
 * cycle and lights[1] for the second, and restarts the timer when the cycle ends.
 */
using UnityEngine;

[RequireComponent(typeof(GuidComponent))]
public class PoliceLights : MonoBehaviour, IRandContainer
{
    public GameObject[] lights = new GameObject[2];

    private float timer;
    private float flash_Time;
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

	void Awake()
	{
		((IRandContainer)this).InitialiseRand();
	}

	void OnDestroy()
	{
		((IRandContainer)this).DestroyRand();
	}

	void Start ()
	{
		// Example: a draw of 0.6 gives each light 0.3 seconds before the other takes over.
		flash_Time = m_random.Range( 0.5f, 0.8f );
	}

	void Update ()
	{
		timer += Time.deltaTime;
		if ( timer < flash_Time / 2f )
		{
			lights[0].SetActive( true );
			lights[1].SetActive( false );
		}
		else
		{
			lights[0].SetActive( false );
			lights[1].SetActive( true );
		}
		if ( timer >= flash_Time )
		{
			timer = 0f;
		}
	}
}
