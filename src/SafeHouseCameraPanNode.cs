/*
 * Each frame, once the local lead player exists and has either been in the safe house before or
 * may not take the tour, turns on this node's animator and its listed behaviours, which the tour
 * otherwise turns on after its one-second delay.
 */
using UnityEngine;

public class SafeHouseCameraPanNode : MonoBehaviour
{
    public RenderOutline[] m_targetOutlines;
    public string m_titleBoxTextLocalisationID;
    public string m_informationBoxTextLocalisationID;
    public Animator m_animator;
    public float m_cameraSmoothness = 4;
    public string m_audioClipName;
    public Behaviour[] m_ActivateComponents;
    /// <summary>
    /// Latches after the first pass so the behaviour list is enabled only once, while the animator
    /// check still runs every frame.
    /// </summary>
    private bool m_AllComponentsActivated = false;

    UserManager.Player player;

    public void Update()
    {
        player = UserManager.Instance.GetLocalLeadPlayer();

        if (player != null)
        {
            if (!player.PlayerStats.GetFirstTimeInSafeHouse() || !SafeHouseGameLogic.Instance.OkayToDoTour())
            {
                if (m_animator != null && !m_animator.enabled)
                {
                    m_animator.enabled = true;
                }

                if (!m_AllComponentsActivated)
                {
                    for (int i = 0; i < m_ActivateComponents.Length; ++i)
                    {
                        m_ActivateComponents[i].enabled = true;
                    }

                    m_AllComponentsActivated = true;
                }
            }
        }
    }
}
