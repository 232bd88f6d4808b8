using UnityEngine;
using UnityEngine.UI;

/*!
 * \brief	Controls the screen fade transition
 */
public class UI_ScreenFadeTransition : MonoBehaviour
{
	//! \brief	The possible states 
	public enum FadeState
	{
		FadeIn,
		FadeOut,
	}

	//! \brief	a delegate for doing completion callbacks
	public delegate void TransitionFinish();
	private TransitionFinish transitionFinishCallback = null;

	public Image m_screenCoverImage;			//< The screen cover image
	public GameObject[] m_disableObject;		//< The object to disable
	public UI_Blur m_blur;						//< The blur object

	private Color m_workColor = new Color();	//< Colour used for doing the lerping
	private float m_fadeInLength = 0.3f;		//< How long it takes to fade in
	private float m_fadeStartTime = 0.0f;		//< When the fade began

	private bool m_isFading = false;			//< flag to tell us if we have started fading

	private FadeState m_currentFadeState = FadeState.FadeIn;	//< The current fade state	

	/*!
	 * \brief	This method is called every frame
	 */
	void Update()
	{
		if (m_isFading == true)
		{
			// Real time is used, so the fade also runs while Time.timeScale is 0. At 0.15 s into
			// the 0.3 s fade, alpha is 0.5.
			float alpha = Time.realtimeSinceStartup - m_fadeStartTime;

			if(m_currentFadeState ==FadeState.FadeOut)
			{
				// Lerp clamps its factor, so the alpha reaches exactly 0 or 1 and these exact
				// comparisons end each phase.
				if (m_workColor.a != 0.0f)
				{
					m_workColor.a = Mathf.Lerp(1.0f, 0.0f, alpha / m_fadeInLength);
				}
				else
				{
					// With no callback, m_isFading stays true and the cover keeps being written
					// every frame.
					if (transitionFinishCallback != null)
					{
						TransitionFinish callback = transitionFinishCallback;
						transitionFinishCallback = null;
						m_isFading = false;
						callback();
					}
				}
			}

			if (m_currentFadeState == FadeState.FadeIn)
			{
				if (m_workColor.a != 1.0f)
				{
					m_workColor.a = Mathf.Lerp(0.0f, 1.0f, alpha / m_fadeInLength);
				}
				else
				{
					// The fade-out restarts its timer here, once the cover is fully opaque.
					m_currentFadeState = FadeState.FadeOut;
					m_fadeStartTime = Time.realtimeSinceStartup;
					foreach(GameObject obj in m_disableObject)
					{
						if(obj != null)
						obj.SetActive(false); 
					}

					if(m_blur != null)
					{
						m_blur.enabled = false;
					}
				}
			}

				
			m_screenCoverImage.color = m_workColor;
		}
	}

	/*!
	 * \brief		This method will start the fading
	 * \param[in]	callbackMethod	the method to call back to when the fade is complete
	 */
	public void StartTransition(TransitionFinish callbackMethod)
	{
		// The callback is added to any pending ones, and all are cleared once the fade
		// completes.
		transitionFinishCallback += callbackMethod;
		m_currentFadeState = FadeState.FadeIn;
		m_workColor = m_screenCoverImage.color;
		m_fadeStartTime = Time.realtimeSinceStartup;
		m_isFading = true;
		
	}
}
