/*
 * Represents one end of a vent or pipe link. OpenVent broadcasts an RPC that, on every client,
 * swaps the closed model and the open trigger for the enter trigger. EnterVent passes this vent's
 * entry point and travel time to the player's VentPlayerControl, which then moves the player
 * toward m_exitVent.
 */
using UnityEngine;

public class Vent : MonoBehaviour
{
    public Vent.VentType m_ventType;
    /// <summary>
    /// The other end of the link; the transition event travels to this vent's m_exitPosition.
    /// </summary>
    public Vent m_exitVent;
    public Transform m_enterPosition;
    public Transform m_exitPosition;
    public GameObject m_openVentTrigger;
    public GameObject m_enterVentTrigger;
    public GameObject m_closedVentModel;

    NetView m_netView;
    /// <summary>
    /// Number of seconds the in-vent move lasts.
    /// </summary>
    public float m_travelTime = 3f;

	void Start ()
    {
		// Caches the NetView once; without one, OpenVent sends nothing.
		if ( m_netView == null )
        {
			m_netView = GetComponent<NetView>();
			if ( m_netView != null && m_netView.netViewID != 0 && DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetViewID ) )
            {
				DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetViewID, "Vent: {0} - NetView = {1} - ViewID = {2}", gameObject, m_netView, m_netView.netViewID );
			}
        }
	}

	public void OpenVent()
	{
		if ( m_netView != null )
		{
			m_netView.RPC( "RPC_OpenVent", NetTargets.All, new object[0] );
		}
	}

	[PunRPC]
	void RPC_OpenVent()
	{
		if ( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetVentTriggerTarget ) )
        {
			DebugHelpers.LogFormat( DebugHelpers.LogNetGroup.NetVentTriggerTarget, "RPC_OpenVent - goTargetName= {0}", gameObject.name );
        }
		
        if ( m_closedVentModel != null )
        {
            m_closedVentModel.SetActive( false );
        }

        if ( m_openVentTrigger != null )
        {
            m_openVentTrigger.SetActive( false );
        }

        if (m_enterVentTrigger != null )
        {
            m_enterVentTrigger.SetActive( true );
        }
	}

	public void EnterVent( PlayerControl playerControl )
	{
		playerControl.m_VentPlayerControl.CreateVentTransitionEvent( m_enterPosition, m_travelTime, playerControl, this );
	}

	public enum VentType
	{
		Vent,
		Pipe
	}
}
