/*
 * Drifts a set of UI elements back and forth along x between 0 and 480 local units and spins a
 * sphere object. Start wraps every RectTransform in an AnimatedBitData, which places it at a
 * random x and picks its first target. Update then ticks each one and rotates the sphere 35
 * degrees per second about z using unscaled delta time, so it keeps turning while Time.timeScale
 * is 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AnimatedBottomBar : MonoBehaviour
{
    //Bottom bar controller
    public RectTransform[] m_animatedBits;
    public GameObject m_sphere;

    private AnimatedBitData[] m_animatedBitData;
	
	void Start ()
    {
       m_animatedBitData = new AnimatedBitData[m_animatedBits.Length];

       for (int i = 0; i < m_animatedBits.Length; i++)
        {
            m_animatedBitData[i] = new AnimatedBitData(m_animatedBits[i]);
        }        
	}

    private class AnimatedBitData
    {
        /// <summary>
        /// Upper bound of the random x range, with 0 as the lower bound; because this is a float,
        /// start positions and targets use the float overload of Random.Range.
        /// </summary>
        const float maxX = 480;

        public RectTransform m_rectTransform;

        

        private float m_beginMoveTime;
        private float m_nextMoveLength;
        
        private float m_targetX;
        private float m_beginLerpValue;

        private bool m_targetValueLess;

        public AnimatedBitData(RectTransform rectTransform)
        {
            m_rectTransform = rectTransform;

            m_rectTransform.localPosition = new Vector3(UnityEngine.Random.Range(0, maxX), m_rectTransform.localPosition.y, 0);
            ChooseNextPos();
        }

        private void ChooseNextPos()
        {
            m_beginMoveTime = Time.realtimeSinceStartup;
            //lerp time between 3-7 secs
            m_nextMoveLength = UnityEngine.Random.Range(30f, 70f) / 10f;

            //choose destination and begin lerp
            m_beginLerpValue = m_rectTransform.localPosition.x;
            m_targetX = UnityEngine.Random.Range(0, maxX);

            // The direction decides which comparison in Update ends the move: true means moving
            // toward a smaller x.
            if (m_targetX < m_beginLerpValue)
            {
                m_targetValueLess = true;
            }
            else
            {
                m_targetValueLess = false;
            }
        }

        public void Update()
        {
            float currentX = m_rectTransform.localPosition.x;

            float timePassed = Time.realtimeSinceStartup - m_beginMoveTime;

            float lerpValue = currentX;

            if (m_targetValueLess)
            {
                //goes right to left
                if(currentX > m_targetX)
                {
                    // Lerp clamps at 1, so after m_nextMoveLength seconds x equals the target; on
                    // the next frame the comparison fails and a new destination is chosen starting
                    // from the current x.
                    lerpValue = Mathf.Lerp(m_beginLerpValue, m_targetX, timePassed / m_nextMoveLength);
                }
                else
                {
                    ChooseNextPos();
                }
            }
            else
            {
                //goes left to right
                if (currentX < m_targetX)
                {
                    lerpValue = Mathf.Lerp(m_beginLerpValue, m_targetX, timePassed / m_nextMoveLength);
                }
                else
                {
                    ChooseNextPos();
                }
            }

            // Only x is animated: y is kept and z is forced to 0.
            m_rectTransform.localPosition = new Vector3(lerpValue, m_rectTransform.localPosition.y, 0);
        }
    }

	void Update ()
    {
        foreach (AnimatedBitData list in m_animatedBitData)
        {            
            list.Update();
        }

        m_sphere.transform.Rotate(Vector3.forward, 35 * Time.unscaledDeltaTime);
	}
}
