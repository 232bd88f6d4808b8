/*
 * Slides a pair of doors between open and closed marker positions and tracks what sits inside the
 * carriage's trigger volume. OpenElevatorDoors and CloseElevatorDoors only switch the state and
 * start a sound. Each frame DUOUpdate then moves m_lerp from 0 to 1 over m_duration seconds and
 * hands the value to a Boing spring, which settles it before the state becomes Open or Closed.
 * Trigger callbacks, routed through a filter added in Awake, maintain m_collidersInTrigger keyed
 * by GameObject, and RefreshContents rebuilds Occupants, Contents and IsOccupied from it. A static
 * list of enabled carriages lets a spawned item be entered into any carriage whose bounds it
 * overlaps.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Elevator/Carriage")]
public class ElevatorCarriage : GenericDeterministicUpdateObject, IHealthListener
{
    /// <summary>
    /// Opening and Closing are the animated states handled in UpdateDoorState, and Open and Closed
    /// are rest states reached through SetDoorStateDirect.
    /// </summary>
    public enum DoorState
    {
        Open,
        Opening,
        Closed,
        Closing
    }

    //Public variables
    public DoorState doorState { get; private set; }

    /// <summary>
    /// Seconds for the linear sweep before the spring settle; m_lerp moves by dt / m_duration per
    /// frame, so 1 sweeps from 0 to 1 in one second.
    /// </summary>
    public float m_duration = 1f;
    [Range(1, 8)]
    [HideInInspector]
    public int m_floorNumber = 1;
    /// <summary>
    /// Applied in Start without animation; Opening starts from the closed position and Closing from
    /// the open one, so either still animates from there.
    /// </summary>
    public DoorState m_initialDoorState;
    public TeleportDestinationVolume m_teleportDestination;

    public GameObject m_door1;
    public GameObject m_door2;

    public ElevatorRenderer m_elevatorRenderer;

    /// <summary>
    /// Only the local positions of these markers are used; they are written straight into the
    /// doors' local positions, so they are read as if in each door's parent space.
    /// </summary>
    public Transform m_door1Open;
    public Transform m_door1Closed;
    public Transform m_door2Open;
    public Transform m_door2Closed;

    [HideInInspector]
    public bool[] m_visibleFloors = new bool[8];
    [HideInInspector]
    public bool m_applyVisibilityLayer = false;

    /// <summary>
    /// True when at least one Player- or AI-tagged collider inside has live Health or no Health at
    /// all; it is recomputed only by RefreshContents and cleared in OnDisable.
    /// </summary>
    public bool IsOccupied { get; private set; }
    /// <summary>
    /// Player and AI colliders, living or dead; the same list instance is cleared and refilled on
    /// each refresh, so a held reference sees later changes.
    /// </summary>
    public List<Collider> Occupants
    {
        get { return m_occupants; }
    }

    /// <summary>
    /// Occupants plus placed remote devices (root collider only) and colliders carrying an Item.
    /// </summary>
    public List<Collider> Contents
    {
        get { return m_contents; }
    }

    //private vars
    private float m_lerp;
    private Boing m_boing;
    /// <summary>
    /// While true the spring owns m_lerp and the linear sweep is skipped.
    /// </summary>
    private bool m_doingBoing;

    /// <summary>
    /// One entry per GameObject, so further enter events from the same object are ignored until it
    /// exits.
    /// </summary>
    public Dictionary<GameObject, TriggerCollider.TriggerColliderState> m_collidersInTrigger = new Dictionary<GameObject, TriggerCollider.TriggerColliderState>();
    private List<Collider> m_occupants = new List<Collider>();
    private List<Collider> m_contents = new List<Collider>();

    private Collider m_collider;

    private AudioManager m_audioManager;

    /// <summary>
    /// Holds every enabled carriage; HandleItemSpawnedInCarriages walks it.
    /// </summary>
    private static List<ElevatorCarriage> m_allElevatorCarriages = new List<ElevatorCarriage>();
    /// <summary>
    /// Both directions play the same sound event; only this Progress parameter tells open apart
    /// from close.
    /// </summary>
    private static KeyValuePair<string, AudioParameterValue>[] m_audioParamsOpenDoors = {
        new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetFloat(0f))
    };
    private static KeyValuePair<string, AudioParameterValue>[] m_audioParamsCloseDoors = {
        new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetFloat(2.1f))
    };

    /// <summary>
    /// Registered on each Health that enters and removed on exit; only a death goes on to
    /// OnOccupantDeath, so IsOccupied drops when the last living occupant dies.
    /// </summary>
    void IHealthListener.HealthChanged(Health health, float oldHealth, float newHealth, float stunTime,
        DamageDealer doneBy, DamageDealer.DamageType damageType, ItemKing.Item itemType, Vector3 damagePoint)
    {
        if (health.Dead())
        {
            OnOccupantDeath(health.gameObject);
        }
    }

    public override bool DoFixedUpdate
    {
        get { return false; }
    }

    public override bool DoLateUpdate
    {
        get { return false; }
    }

    /// <summary>
    /// Only the regular update is requested, which drives the door animation and the collider
    /// re-enabling.
    /// </summary>
    public override bool DoUpdate
    {
        get { return true; }
    }

    protected override void Awake()
    {
        base.Awake();

        // The carriage's own collider is the trigger, and its bounds are also the test area for
        // spawned items.
        m_collider = GetComponent<Collider>();

        gameObject.AddComponent<OnTriggerEnterExitFilter>().Init("ElevatorCarriage",
                                                                 new[] { m_collider },
                                                                 FilteredOnTriggerEnter,
                                                                 FilteredOnTriggerExit);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Paired with the removal in OnDisable, so only enabled carriages receive spawned items.
        m_allElevatorCarriages.Add(this);
    }

    public void OpenElevatorDoors()
    {
        if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "OpenElevatorDoors : {0} - IsOccupied = {1} State = {2}",
                name, IsOccupied, doorState.ToString());
        }

        // Calling this while already Open or Opening does nothing and restarts no sound; reversing
        // a close keeps m_lerp, so the doors head back from where they are.
        if (doorState == DoorState.Closed || doorState == DoorState.Closing)
        {
            if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "OpenElevatorDoors : {0} - State = {1}<-->{2}",
                    gameObject.ToString(), doorState.ToString(), DoorState.Opening.ToString());
            }
            doorState = DoorState.Opening;
            // Cancels a spring settle in progress so the linear sweep takes over again from the
            // current m_lerp.
            m_doingBoing = false;

            // m_audioManager is set in Start, so a call before Start moves the doors silently.
            if(m_audioManager != null)
            {
                m_audioManager.Play("Act_Elevator", AudioManager.Category.SFX, false, 
                                    AudioLocation.GetInstance().Construct( gameObject, -1f, 2f, false, gameObject.transform.position, true, false ),
                                    false, null, null, 1f, 1f,
                                    m_audioParamsOpenDoors, 0);
            }
        }
    }

    public void CloseElevatorDoors()
    {
        if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "CloseElevatorDoors : {0} - IsOccupied = {1} State = {2}",
                name, IsOccupied, doorState.ToString());
        }

        // Mirror of OpenElevatorDoors: only Open or Opening can start closing, and the doors
        // reverse from their current position.
        if (doorState == DoorState.Open || doorState == DoorState.Opening)
        {
            doorState = DoorState.Closing;
            m_doingBoing = false;

            if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
            {
                DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, "CloseElevatorDoors : {0} - State = {1}<-->{2}",
                    gameObject.ToString(), doorState.ToString(), DoorState.Opening.ToString());
            }

            if(m_audioManager != null)
            {
                m_audioManager.Play("Act_Elevator", AudioManager.Category.SFX, false,
                                    AudioLocation.GetInstance().Construct( gameObject, -1f, 2f, false, gameObject.transform.position, true, false ),
                                    false, null, null, 1f, 1f,
                                    m_audioParamsCloseDoors, 0);
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        m_boing = new Boing();
        // Fresh lists replace the field-initialized ones, so a reference from Occupants or
        // Contents taken before Start stops updating.
        m_occupants = new List<Collider>();
        m_contents = new List<Collider>();
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;

        SetDoorStateDirect(m_initialDoorState);

        // m_collidersInTrigger is not cleared here, so objects that entered before Start are
        // counted by this refresh.
        RefreshContents();
    }

    /// <summary>
    /// Snaps the doors to the start or end of a sweep: Open and Closing place them fully open,
    /// Opening and Closed fully closed, and any spring settle is dropped.
    /// </summary>
    void SetDoorStateDirect(DoorState doorStateDirect)
    {
        doorState = doorStateDirect;

        switch(doorState)
        {
            case DoorState.Open:
            case DoorState.Closing:
                m_lerp = 1f;
                if(m_door1 != null && m_door1Open != null) { m_door1.transform.localPosition = m_door1Open.localPosition; }
                if(m_door2 != null && m_door2Open != null) { m_door2.transform.localPosition = m_door2Open.localPosition; }
                break;

            case DoorState.Opening:
            case DoorState.Closed:
                m_lerp = 0f;
                if(m_door1 != null && m_door1Closed != null) { m_door1.transform.localPosition = m_door1Closed.localPosition; }
                if(m_door2 != null && m_door2Closed != null) { m_door2.transform.localPosition = m_door2Closed.localPosition; }
                break;
        }

        m_doingBoing = false;
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();

        UpdateDoorState(Time.deltaTime);

        // Runs every frame, turning back on the collision collider of each player or AI recorded
        // inside; a player's regular collider wins, and an AI's collision collider is used
        // otherwise.
        KeepOccupantsCollidersEnabled();
    }

    private void KeepOccupantsCollidersEnabled()
    {
        var enumerator = m_collidersInTrigger.GetEnumerator();
        while( enumerator.MoveNext() )
        {
            var triggerColliderState = enumerator.Current.Value;

            if( triggerColliderState != null )
            {
                Collider collider = null;
                
                if( triggerColliderState.m_playerControl != null
                 && triggerColliderState.m_playerControl.m_regularCollider != null )
                {
                    collider = triggerColliderState.m_playerControl.m_regularCollider;
                }
                else if( triggerColliderState.m_ai != null )
                {
                    collider = triggerColliderState.m_ai.GetCollider( MovingEntity.ColliderType.Collision );
                }
 
                if( collider != null )
                {
                    collider.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Example with m_duration 1 and dt 0.02: Opening climbs from 0 and passes 1 after 50 frames;
    /// the overshoot, say 1.01, becomes the spring's start value with target 1 and zero velocity.
    /// Closing also runs one spring step in the same frame, while Opening starts the spring on the
    /// next frame.
    /// </summary>
    void UpdateDoorState(float dt)
    {
        if(m_doingBoing)
        {
            UpdateBoing(dt);
        }
        else if(doorState == DoorState.Opening)
        {
            m_lerp += (dt / m_duration);
            LerpDoorPositions();
            if(m_lerp >= 1f)
            {
                m_boing.Value = m_lerp;
                m_boing.TargetValue = m_lerp = 1f;
                m_boing.Velocity = 0;
                m_doingBoing = true;
            }
        }
        else if(doorState == DoorState.Closing)
        {
            m_lerp -= (dt / m_duration);
            LerpDoorPositions();
            if(m_lerp <= 0f)
            {
                m_boing.Value = m_lerp;
                m_boing.TargetValue = m_lerp = 0f;
                m_boing.Velocity = 0;
                m_doingBoing = true;
                UpdateBoing(dt);
            }
        }
    }

    /// <summary>
    /// While the spring's Update returns true its value drives the doors; once it returns false the
    /// state is set to its rest value, which also places the doors exactly at the endpoint.
    /// </summary>
    void UpdateBoing(float dt)
    {
        if(m_boing.Update(dt))
        {
            m_lerp = m_boing.Value;
            LerpDoorPositions();
        }
        else
        {
            if(doorState == DoorState.Opening)
            {
                SetDoorStateDirect(DoorState.Open);
            }
            else if(doorState == DoorState.Closing)
            {
                SetDoorStateDirect(DoorState.Closed);
            }
        }
    }

    /// <summary>
    /// Position is closed + m_lerp * (open - closed): 0.5 puts each door halfway, and spring values
    /// outside 0..1 push the doors past the markers. A door with a missing marker is left where it
    /// is.
    /// </summary>
    void LerpDoorPositions()
    {
        if(m_door1 != null && m_door1Open != null && m_door1Closed != null)
        {
            m_door1.transform.localPosition = m_door1Closed.localPosition + (m_lerp * (m_door1Open.localPosition - m_door1Closed.localPosition));
        }
        if(m_door2 != null && m_door2Open != null && m_door2Closed != null)
        {
            m_door2.transform.localPosition = m_door2Closed.localPosition + (m_lerp * (m_door2Open.localPosition - m_door2Closed.localPosition));
        }
    }

    protected override void OnDisable()
    {
        m_allElevatorCarriages.Remove(this);

        // The colliders are gathered first because FilteredOnTriggerExit removes entries, and
        // changing a Dictionary during its enumeration throws.
        var colliders = new List<Collider>();
        var enumerator = m_collidersInTrigger.GetEnumerator();
        while( enumerator.MoveNext() )
        {
            colliders.Add( enumerator.Current.Value.m_collider );
        }

        foreach( var collider in colliders )
        {
            // Going through the exit path also removes each Health listener and refreshes the
            // lists.
            FilteredOnTriggerExit( collider );
        }

        // Clears anything the exit calls could not remove, such as entries whose collider is null.
        m_collidersInTrigger.Clear();

        IsOccupied = false;

        base.OnDisable();
    }

    /// <summary>
    /// The object must already be in m_collidersInTrigger, otherwise an error is logged. The dead
    /// occupant stays in Occupants and Contents, and only IsOccupied changes.
    /// </summary>
    void OnOccupantDeath(GameObject gameObject)
    {
        if (gameObject != null)
        {
            TriggerCollider.TriggerColliderState triggerColliderState = null;

            if( !m_collidersInTrigger.TryGetValue( gameObject, out triggerColliderState ) )
            {
                Debug.LogError( "PlayerDeath for a collider we don't have trigger state for." + gameObject.name, gameObject );
                return;
            }

            if( triggerColliderState != null )
            {
                RefreshContents();
            }
        }
    }

    /// <summary>
    /// An object already inside, unregistered moving entities and bagged AI are ignored. The entry
    /// is added before RefreshContents so the new collider counts, and only then is the Health
    /// listener added.
    /// </summary>
    private void FilteredOnTriggerEnter(Collider collider)
    {
        if( m_collidersInTrigger.ContainsKey( collider.gameObject ) )
        {
            return;
        }

        var triggerColliderState = new TriggerCollider.TriggerColliderState( collider, UserManager.Instance, false );

        if( triggerColliderState.m_movingEntity != null )
        {
            if( !ColliderRegistry<MovingEntity>.ColliderIsRegistered( collider ) )
            {
                return;
            }
        }

        if( triggerColliderState.m_ai != null
         && triggerColliderState.m_ai.BodyBag != null
         && triggerColliderState.m_ai.BodyBag.AIBagged )
        {
            return;
        }

        m_collidersInTrigger.Add( triggerColliderState.m_gameObject, triggerColliderState );

        RefreshContents();

        if(triggerColliderState.m_health != null)
        {
            triggerColliderState.m_health.AddHealthChangeListener(this);
        }

        if(DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetElevatorTriggerTarget))
        {
            DebugHelpers.LogFormat(
                DebugHelpers.LogNetGroup.NetElevatorTriggerTarget, 
                "ElevatorCarriage:FilteredOnTriggerEnter - collider = {0} m_collidersInTrigger = {1}",
                collider.ToString(), m_collidersInTrigger.Count );
        }
    }

    /// <summary>
    /// For a collider that has no entry, a temporary state is built only to decide whether to log,
    /// and nothing changes. Unregistered moving entities and bagged AI leave silently.
    /// </summary>
    private void FilteredOnTriggerExit( Collider collider )
    {
        TriggerCollider.TriggerColliderState triggerColliderState = null;

        if( collider != null )
        {
            if( !m_collidersInTrigger.TryGetValue( collider.gameObject, out triggerColliderState ) )
            {
                triggerColliderState = new TriggerCollider.TriggerColliderState( collider, UserManager.Instance, false );

                if( triggerColliderState.m_movingEntity == null
                 || ColliderRegistry<MovingEntity>.ColliderIsRegistered( collider ) )
                {
                    if( triggerColliderState.m_ai != null
                     && triggerColliderState.m_ai.BodyBag != null
                     && triggerColliderState.m_ai.BodyBag.AIBagged )
                    {
                        // callback from net AIBag is called after collider is actually removed, dont' complain about it.
                    }
                    else
                    {
                        Debug.LogError( "FilteredOnTriggerExit for a collider we don't have trigger state for." + collider.name, this );
                    }
                }

                return;
            }

            // Removed before RefreshContents so the leaving collider drops out of the lists.
            m_collidersInTrigger.Remove( collider.gameObject );

            RefreshContents();

            if( triggerColliderState.m_health != null )
            {
                triggerColliderState.m_health.RemoveHealthChangeListener( this );
            }
        }

        if( DebugHelpers.LogNetGroupActive( DebugHelpers.LogNetGroup.NetElevatorTriggerTarget ) )
        {
            DebugHelpers.LogFormat(
                DebugHelpers.LogNetGroup.NetElevatorTriggerTarget,
                "ElevatorCarriage:FilteredOnTriggerExit - collider = {0} m_collidersInTrigger = {1}",
                collider != null ? collider.ToString() : "null", m_collidersInTrigger.Count );
        }
    }


    /// <summary>
    /// Example: a dead Player and an Item inside give one occupant, two contents and IsOccupied
    /// false.
    /// </summary>
    private void RefreshContents()
    {
        bool isOccupied = false;

        m_occupants.Clear();
        m_contents.Clear();

        var enumerator = m_collidersInTrigger.GetEnumerator();

        while( enumerator.MoveNext() )
        {
            var triggerColliderState = enumerator.Current.Value;

            if(triggerColliderState != null)
            {
                var collider = triggerColliderState.m_collider;

                if(collider != null)
                {
                    if (collider.CompareTag("Player") || collider.CompareTag("AI"))
                    {
                        // A Player or AI with no Health counts as alive.
                        isOccupied = isOccupied || ((triggerColliderState.m_health != null) ? triggerColliderState.m_health.Alive() : true);

                        m_occupants.Add(collider);
                        m_contents.Add(collider);
                    }
                    else
                    {
                        PlacedRemoteDevice pd = collider.GetComponentInParent<PlacedRemoteDevice>();

                        if (pd != null)
                        {
                            // A device's collider counts only when it sits on the device's own
                            // transform, so colliders on its children are not added separately.
                            if (pd.transform == collider.transform)
                            {
                                m_contents.Add(collider);
                            }
                        }
                        else if (collider.GetComponent<Item>() != null)
                        {
                            m_contents.Add(collider);
                        }
                    }
                }
            }
        }

        IsOccupied = isOccupied;
    }

    /// <summary>
    /// Internal entry point that offers a spawned item to every enabled carriage.
    /// </summary>
    internal static void HandleItemSpawnedInCarriages( Collider spawnedItemCollider )
    {
        foreach( var elevatorCarriage in m_allElevatorCarriages )
        {
            elevatorCarriage.HandleItemSpawnedInCarriage( spawnedItemCollider );
        }
    }

    private void HandleItemSpawnedInCarriage( Collider spawnedItemCollider )
    {
        if( m_collider != null )
        {
            // Bounds are world-space axis-aligned boxes, so this is a coarse overlap test, and an
            // item near the edge may count as inside.
            if( m_collider.bounds.Intersects( spawnedItemCollider.bounds ) )
            {
                FilteredOnTriggerEnter( spawnedItemCollider );
            }
        }
    }
}
