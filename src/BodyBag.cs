/*
 * A carryable bag that can hold a bagged AI and keeps a static lookup from its tracking collider's
 * GameObject to itself. Awake registers the bag and OnDestroy unregisters it, so GetBodyBag finds
 * only live bags. Once BagAI runs, each update moves the AI to the bag's position, and stashing
 * the bag asks the AI to disable.
 */
using UnityEngine;
using System.Collections.Generic;

public class BodyBag : GenericCarryable, ITrackable {

    private const int AllBodyBagsReserveCapacity = 64;

    /// <summary>
    /// Keyed by the tracking collider's GameObject, not the bag's own; Dictionary.Add in Awake
    /// needs each key to be distinct.
    /// </summary>
    private static Dictionary<GameObject, BodyBag> m_gameObjectToBodyBag = new Dictionary<GameObject, BodyBag>( AllBodyBagsReserveCapacity );

    //
    // Inspector set
    //
    public Collider m_trackingCollider = null;
    
    //
    //Private Variabes
    //
    private AI m_ai = null;
    public bool AIBagged { get; private set; }

    //
    // Impliment ITrackable
    //
    public virtual Collider GetTrackableCollider() {
        return m_trackingCollider;
    }
    
    /// <summary>
    /// Returns null when go is null or not registered; nullOK only suppresses the error log.
    /// </summary>
    public static BodyBag GetBodyBag( GameObject go, bool nullOK= false )
    {
        if( go != null )
        {
            BodyBag rtn;
            if ( m_gameObjectToBodyBag.TryGetValue( go, out rtn ) )
            {
                return rtn;
            }
            else if ( !nullOK )
            {
                UnityEngine.Debug.LogError( "Unknown BodyBag " + go.ToString(), go );
            }
        }
        else if ( !nullOK )
        {
            UnityEngine.Debug.LogError( "BodyBag.GetBodyBag - passed in null go" );
        }
        return null;
    }

    public void BagAI( AI ai )
    {
        // The stored AI is used later by DUOUpdate and Stashed.
        AIBagged = true;
        m_ai = ai;
        m_ai.SetBagged();
    }

    //
    // Unity Implementations
    //
    protected override void Awake()
    {
        base.Awake();
        m_gameObjectToBodyBag.Add( m_trackingCollider.gameObject, this );
    }

    protected override void OnDestroy()
    {
        m_gameObjectToBodyBag.Remove( m_trackingCollider.gameObject );
        base.OnDestroy();
    }

    // Overrides and extends UpdateThingOwnedUpdate
    public override bool DoUpdate
    {
        get { return true;  }
    }
    public override void DUOUpdate()
    {
        base.DUOUpdate();

        // The AI is moved only after BagAI has set m_ai.
        if (AIBagged)
        {
            m_ai.transform.position = this.transform.position;
        }
    }

    // overrides Item
    public override void Stashed()
    {
        base.Stashed();
        // Stashing the bag passes the disable request on to the bagged AI.
        m_ai.RequestDisable();
    }

    public bool InShadow( MovingEntity relativeTo ) {
        return m_visionSenseTarget.InShadow( relativeTo );
    }
    public override void Pickup () {
        base.Pickup();
    }
}
