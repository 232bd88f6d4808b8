/*
 * Wraps the Animator on a credits section, setting its ScrollStarted and AnimationSpeed
 * parameters, and passes Advance calls up to the parent credits screen controller.
 */
using UnityEngine;

public class UI_CreditsAnimatedSection : MonoBehaviour
{

    Animator m_animator;
    UI_CreditsScreenController m_parentScreenController;

    void OnEnable()
    {
        Init();
    }

    void OnDisable()
    {
        if(m_animator.enabled && m_animator.gameObject.activeInHierarchy)
        {
            m_animator.SetBool("ScrollStarted", false);
        }
    }

    void Init()
    {
        // The Animator and parent controller are looked up lazily, so StartAnimation and Reset
        // work even if called before OnEnable. The scroll flag is cleared on the first lookup.
        if(m_animator == null)
        {
            m_animator = gameObject.GetComponent<Animator>();
             m_animator.SetBool("ScrollStarted", false);
        }
        
        if(m_parentScreenController == null)
        {
            m_parentScreenController = gameObject.GetComponentInParent<UI_CreditsScreenController>();
        }
    }

    public void StartAnimation()
    {
        Init();
        m_animator.SetBool("ScrollStarted", true);
    }

    public void Reset()
    {
        Init();
        m_animator.SetBool("ScrollStarted", false);
    }

    public void SetSpeed(float speed)
    {
        m_animator.SetFloat("AnimationSpeed", speed);
    }

    public void Advance()
    {
        m_parentScreenController.Advance();
    }
}
