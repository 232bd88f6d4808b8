/*
 * Drives a hold-to-confirm progress image. While GUI accept is held and a locator parent's
 * Animator is Highlighted or Pressed, the image copies that locator's transform, turns opaque and
 * lowers its material "_Cutoff" by 0.01 per frame. Once the cutoff drops below 0.5, the callback
 * name at the matching index is sent once to the pause-menu controller. Otherwise the cutoff
 * resets to 1, the image hides and the message is re-armed. m_timerLocators and m_callbacks pair
 * by index.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ButtonHeldProgressBar : MonoBehaviour
{
	/// <summary>
	/// Each locator's parent must carry the Animator whose state is checked each frame.
	/// </summary>
	public GameObject[] m_timerLocators;
	private delegate void Callback();
	/// <summary>
	/// Method names passed to SendMessage on m_controller; entry i belongs to m_timerLocators[i].
	/// </summary>
	public string[] m_callbacks;
	
	public UI_PauseMenuController m_controller;
	
	private Image	m_image;
	private float	m_cutoff;
	private bool	m_messageSent;
	
    private Animator[]		    m_animators;
    private RectTransform[]		m_rectTransforms;
    
	
	RectTransform m_rectTransform;
	
	private void Start()
	{
		m_image			= GetComponent<Image>();
		m_cutoff		= 1.0f;
		m_image.color	= new Color(1.0f,1.0f,1.0f,0.0f);
		m_image.material.SetFloat("_Cutoff", m_cutoff);
		// Replaces any controller set in the Inspector with the nearest one among the parents.
		m_controller	= GetComponentInParent<UI_PauseMenuController>();
		m_messageSent	= false;
		m_rectTransform = GetComponent<RectTransform>();
		
		// With no locators the arrays stay null, but Update's loop then runs zero times and never
		// reads them.
		if(m_timerLocators.Length > 0)
		{
			m_animators = new Animator[m_timerLocators.Length];
			m_rectTransforms = new RectTransform[m_timerLocators.Length];
			
            for(int i = 0; i < m_timerLocators.Length; ++i)
            {
                GameObject timerLocator = m_timerLocators[i];
                m_animators[i]		=  timerLocator.transform.parent.GetComponent<Animator>();
                m_rectTransforms[i] = timerLocator.GetComponent<RectTransform>();
            }
		}
	}
	
	private void Update()
	{
        bool a = false;


        uint i = 0;

        if (UI_Controls_Helper.GetButtonAnyPad(PlayerControls.ActionMapEntry.GUIAccept, PlayerControls.ActionType.Pressed, false))
        {
            for (int j = 0; j < m_timerLocators.Length; ++j)
            {
                GameObject timerLocator = m_timerLocators[j];
                Animator animator = m_animators[j];
                if (animator != null)
                {
                    if (animator.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.Highlighted) || animator.GetCurrentAnimatorStateInfo(0).IsID(AnimationStateID.Pressed))
                    {
                        a = true;
                        m_image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                        // Starting from 1.0 at 0.01 per frame, the cutoff falls below 0.5 after
                        // about 50 to 51 frames of holding.
                        m_cutoff = Mathf.Clamp(m_cutoff - 0.01f, 0.0f, 1.0f);
                        m_image.material.SetFloat("_Cutoff", m_cutoff);

                        RectTransform otherRect = m_rectTransforms[j];
                        m_rectTransform.localRotation = otherRect.localRotation;
                        m_rectTransform.localScale = otherRect.localScale;
                        m_rectTransform.sizeDelta = otherRect.sizeDelta;
                        m_rectTransform.localPosition = otherRect.localPosition;

                        transform.position = timerLocator.transform.position;
                        transform.rotation = timerLocator.transform.rotation;
                        transform.localScale = timerLocator.transform.localScale;



                        // m_messageSent limits each hold to one callback; only the reset branch
                        // below clears it.
                        if (m_cutoff < 0.5f && !m_messageSent)
                        {
                            m_controller.SendMessage(m_callbacks[i]);
                            m_messageSent = true;
                        }
                    }
                }
               i++;
            }
        }
		
		// a stays false when accept is not held or no watched Animator is Highlighted or Pressed,
		// so the bar starts over from a full cutoff.
		if(!a)
		{
			m_cutoff		= 1.0f;
			m_image.color	= new Color(1.0f,1.0f,1.0f,0.0f);
			m_image.material.SetFloat("_Cutoff", m_cutoff);
			
			m_messageSent = false;
		}
	}
}
