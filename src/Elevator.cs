/*
 * Moves the contents of two linked carriages between stations A and B. m_elevatorLocation steps A,
 * AtoB, B, BtoA, and m_lerp runs from 0 at A to 1 at B over m_duration seconds, while
 * m_waitingForDoors and m_waitingForElevator gate each phase. Requests set a transit state and
 * close the departing doors; UpdateElevator waits for them, counts the lerp, then
 * SetElevatorLocationDirect teleports the source carriage's contents and the arrival doors open.
 * The ShouldTrigger queries report whether a request would be accepted, and the loot methods swap
 * an item between a player's inventory and a carriage.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Elevator/Elevator")]
public class Elevator : GenericDeterministicUpdateObject
{
    /// <summary>
    /// Decides what moves between carriages: only PlayerNavigation and LootTransporter teleport
    /// contents on arrival, and only PlayerNavigation gets the limbo-floor step at departure. Start
    /// also expects CarriageB for those two types.
    /// </summary>
    [SerializeField]
    private ElevatorType m_type;
    [SerializeField]
    private ElevatorCarriage m_carriageA;
    [SerializeField]
    private ElevatorCarriage m_carriageB;
    /// <summary>
    /// Applied once in Start through SetElevatorLocationDirect, which maps A and BtoA to resting at
    /// A, and AtoB and B to resting at B.
    /// </summary>
    public ElevatorLocation m_initialElevatorLocation = ElevatorLocation.A;
    public enum ElevatorLocation { A, AtoB, B, BtoA };
    public enum ElevatorStation { A, B };
    public enum ElevatorType { MissionStart, AIReinforcement, PlayerNavigation, LootTransporter };

    private AudioClipInstance m_audioClipInstance = new AudioClipInstance();
    private AudioManager m_audioManager;

    public float m_duration = 3f;
    [Range(1, 8)]
    public int m_limboFloorNumber = 8; // Expectation is that the standard limbo floor is the backbone (8).

    /// <summary>
    /// The transit values AtoB and BtoA are set only together with m_waitingForElevator = true, and
    /// SetElevatorLocationDirect always collapses the state back to A or B.
    /// </summary>
    private ElevatorLocation m_elevatorLocation = ElevatorLocation.A;
    /// <summary>
    /// Transit progress, with 0 at A and 1 at B; it rises during AtoB and falls during BtoA by dt /
    /// m_duration per update.
    /// </summary>
    private float m_lerp = 0;
    /// <summary>
    /// True while a carriage's doors are still moving toward the state the current phase needs;
    /// UpdateElevator rechecks it before any travel happens.
    /// </summary>
    private bool m_waitingForDoors = false;
    /// <summary>
    /// True from the moment travel is requested until SetElevatorLocationDirect finishes the
    /// arrival.
    /// </summary>
    private bool m_waitingForElevator = false;

    /// <summary>
    /// Static, so it is shared by all elevators; the same parameter set is passed to every
    /// Act_Elevator play in OperateElevator.
    /// </summary>
    private static KeyValuePair<string, AudioParameterValue>[] m_audioParams = new KeyValuePair<string, AudioParameterValue>[] { new KeyValuePair<string, AudioParameterValue>("Progress", new AudioParameterValue().SetFloat(1.1f)) };

    public override bool DoUpdate
    {
        get
        {
            return true;
        }
    }

    public override bool DoLateUpdate
    {
        get
        {
            return false;
        }
    }

    public override bool DoFixedUpdate
    {
        get
        {
            return false;
        }
    }

    public ElevatorType Type
    {
        get
        {
            return m_type;
        }
        set
        {
            m_type = value;
        }
    }

    public ElevatorCarriage CarriageA
    {
        get
        {
            return m_carriageA;
        }
        set
        {
            m_carriageA = value;
        }
    }

    public ElevatorCarriage CarriageB
    {
        get
        {
            return m_carriageB;
        }
        set
        {
            m_carriageB = value;
        }
    }

    protected override void Start()
    {
        base.Start();

        // Missing carriages are logged and Start carries on; CarriageB is required only for the
        // two types that move contents between carriages.
        if (CarriageA == null)
        {
            Debug.LogErrorFormat(gameObject, "Elevator.Start - type '{0}' requires a valid CarriageA object", Type.ToString());
        }

        if (Type == ElevatorType.PlayerNavigation || Type == ElevatorType.LootTransporter)
        {
            if (CarriageB == null)
            {
                Debug.LogErrorFormat(gameObject, "Elevator.Start - type '{0}' requires a valid CarriageB object", Type.ToString());
            }
        }

        // Each carriage renderer is initialised with the layer of the limbo floor, the floor
        // UpdateElevator puts PlayerNavigation contents on at departure.
        if (CarriageA != null)
        {
            if (CarriageA.m_elevatorRenderer != null)
            {
                CarriageA.m_elevatorRenderer.Init(MultiFloor.FloorNumberToLayer(m_limboFloorNumber));
            }
        }

        if (CarriageB != null)
        {
            if (CarriageB.m_elevatorRenderer != null)
            {
                CarriageB.m_elevatorRenderer.Init(MultiFloor.FloorNumberToLayer(m_limboFloorNumber));
            }
        }

        // Fetched before SetElevatorLocationDirect below, which uses it to stop any clip still
        // held in m_audioClipInstance.
        m_audioManager = (AudioManager)PersistentScripts.AudioManager;

        SetElevatorLocationDirect(m_initialElevatorLocation);
    }

    /// <summary>
    /// Picks the carriage pair for a trip ending at the given location: for A or BtoA the source is
    /// CarriageB and the destination is CarriageA, otherwise the reverse, and the contents come
    /// from the source carriage.
    /// </summary>
    private void GetElevatorData(ElevatorLocation elevatorLocation, out ElevatorCarriage source, out ElevatorCarriage dest, out List<Collider> contents)
    {
        if (elevatorLocation == ElevatorLocation.A || elevatorLocation == ElevatorLocation.BtoA)
        {
            // An elevator with no CarriageB yields null contents here, so
            // SetElevatorLocationDirect skips its teleport step for arrivals at A.
            contents = CarriageB != null ? CarriageB.Contents : null;
            source = CarriageB;
            dest = CarriageA;
        }
        else
        {
            contents = CarriageA.Contents;
            source = CarriageA;
            dest = CarriageB;
        }
    }

    /// <summary>
    /// Snaps the elevator to rest at one end and finishes the trip that ends there. It stops any
    /// elevator sound, sets the state and m_lerp to the end values, and for PlayerNavigation and
    /// LootTransporter teleports the source carriage's contents into the destination carriage. It
    /// clears m_waitingForElevator but leaves m_waitingForDoors to the caller.
    /// </summary>
    private void SetElevatorLocationDirect(ElevatorLocation elevatorLocation)
    {
        if (m_audioClipInstance != null && m_audioClipInstance.Valid)
        {
            m_audioManager.Stop(m_audioClipInstance);
        }

        ElevatorCarriage carriageSource = null;
        ElevatorCarriage carriageDest = null;
        List<Collider> contents = null;
        GetElevatorData(elevatorLocation, out carriageSource, out carriageDest, out contents);

        bool teleportDestinationValid = false;

        // Transit values collapse to the end they were heading for: BtoA ends at A with m_lerp 0,
        // and AtoB ends at B with m_lerp 1.
        if (elevatorLocation == ElevatorLocation.A || elevatorLocation == ElevatorLocation.BtoA)
        {
            m_elevatorLocation = ElevatorLocation.A;
            m_lerp = 0f;
        }
        else
        {
            m_elevatorLocation = ElevatorLocation.B;
            m_lerp = 1f;
        }

        if (carriageDest != null && contents != null)
        {
            Vector3 teleportSourcePosition = Vector3.zero;
            Quaternion teleportSourceRotation = Quaternion.identity;
            Vector3 offsetVec = Vector3.zero;

            // Each object's placement relative to the spawn point is kept only when the source
            // carriage supplies one; otherwise objects land wherever Teleport puts them.
            if (carriageSource != null && carriageSource.m_teleportDestination != null)
            {
                teleportDestinationValid = carriageSource.m_teleportDestination.GetSpawnPosition(out teleportSourcePosition, out teleportSourceRotation);
            }

            switch (m_type)
            {
                // These two types move nothing between carriages; only the renderer player lists
                // below are handed over.
                case ElevatorType.MissionStart:
                    {
                        break;
                    }
                case ElevatorType.AIReinforcement:
                    {
                        break;
                    }
                case ElevatorType.PlayerNavigation:
                case ElevatorType.LootTransporter: // Same teleport teardown as player navigation, except you don't need to move any players around as they travelled inside of other entities.
                    {
                        foreach (Collider contentslCollider in contents)
                        {
                            if (contentslCollider != null && contentslCollider.gameObject != null)
                            {
                                // Records the object's offset from the source spawn point and its
                                // rotation before Teleport changes them.
                                if (teleportDestinationValid)
                                {
                                    offsetVec = contentslCollider.gameObject.transform.position - teleportSourcePosition;
                                    teleportSourceRotation = contentslCollider.gameObject.transform.rotation;
                                }

                                TeleportVolume.Teleport(contentslCollider.gameObject, carriageDest.m_teleportDestination);

                                // Reapplies the recorded offset after the teleport with its height
                                // replaced: 0 for moving entities, 0.5 for anything else. For
                                // example, an item 2 units right of and 0.1 above the source spawn
                                // ends 2 units right and 0.5 up from where Teleport put it, facing
                                // as before.
                                if (teleportDestinationValid)
                                {
                                    if (MovingEntity.GetMovingEntity(contentslCollider.gameObject, true) != null)
                                    {
                                        offsetVec.y = 0;
                                    }
                                    else
                                    {
                                        offsetVec.y = 0.5f;
                                    }
                                    
                                    contentslCollider.gameObject.transform.position += offsetVec;
                                    contentslCollider.gameObject.transform.rotation = teleportSourceRotation;
                                }

                                // Carriages flagged with m_applyVisibilityLayer put each object on
                                // their own floor number and visible floors, replacing the limbo
                                // floor set at departure for PlayerNavigation.
                                if (carriageDest.m_applyVisibilityLayer == true)
                                {
                                    FloorVolume.SetFloor(contentslCollider.gameObject, carriageDest.m_floorNumber, FloorFilter.SetFloorReason.Teleport, carriageDest.m_visibleFloors, true);
                                }
                            }
                        }

                        break;
                    }
            }

            // When both carriages have renderers, the players listed in the source renderer are
            // handed to the destination renderer and the source list is emptied.
            bool doVisibilityUpdate = (carriageSource.m_elevatorRenderer != null && carriageDest.m_elevatorRenderer != null);
            if (doVisibilityUpdate)
            {
                carriageDest.m_elevatorRenderer.CopyPlayers(carriageSource.m_elevatorRenderer);
                carriageSource.m_elevatorRenderer.ClearPlayersInside();
            }
        }

        // Ends the trip; callers arriving from UpdateElevator then open the destination doors and
        // set m_waitingForDoors themselves.
        m_waitingForElevator = false;
    }
    /// <summary>
    /// Decides whether a new request is refused. When NetManager reports offline and online mode
    /// enabled, only travel counts, so a request is accepted while doors are still moving;
    /// otherwise moving doors block it too.
    /// </summary>
    private bool IsUnderway()
    {
        if (NetManager.NetOfflineAndOnlineModeEnabled())
        {
            return m_waitingForElevator;
        }
        else
        {
            return m_waitingForElevator || m_waitingForDoors;
        }
    }

    /// <summary>
    /// Brings the elevator to station A. From B it starts BtoA travel and first closes CarriageB's
    /// doors if they are not closed; already at A it only opens CarriageA's doors if needed. Each
    /// branch sets m_waitingForDoors so UpdateElevator waits for the door change.
    /// </summary>
    private void CallElevatorA()
    {
        if (!IsUnderway())
        {
            m_waitingForElevator = m_elevatorLocation != ElevatorLocation.A;
            if (m_waitingForElevator)
            {
                m_elevatorLocation = ElevatorLocation.BtoA;

                m_waitingForDoors = CarriageB.doorState != ElevatorCarriage.DoorState.Closed;

                if (m_waitingForDoors)
                {
                    CarriageB.CloseElevatorDoors();
                }
            }
            else
            {
                m_waitingForDoors = CarriageA.doorState != ElevatorCarriage.DoorState.Open;

                if (m_waitingForDoors)
                {
                    CarriageA.OpenElevatorDoors();
                }
            }
        }
    }

    /// <summary>
    /// Mirror of CallElevatorA for station B: it starts AtoB travel, closing CarriageA's doors,
    /// when the elevator is not at B.
    /// </summary>
    private void CallElevatorB()
    {
        if (!IsUnderway())
        {
            m_waitingForElevator = m_elevatorLocation != ElevatorLocation.B;
            if (m_waitingForElevator)
            {
                m_elevatorLocation = ElevatorLocation.AtoB;

                m_waitingForDoors = CarriageA.doorState != ElevatorCarriage.DoorState.Closed;

                if (m_waitingForDoors)
                {
                    CarriageA.CloseElevatorDoors();
                }
            }
            else
            {
                m_waitingForDoors = CarriageB.doorState != ElevatorCarriage.DoorState.Open;

                if (m_waitingForDoors)
                {
                    CarriageB.OpenElevatorDoors();
                }
            }
        }
    }

    public void CallElevator(ElevatorStation station)
    {
        switch (station)
        {
            case ElevatorStation.A:
                {
                    CallElevatorA();
                    break;
                }
            case ElevatorStation.B:
                {
                    CallElevatorB();
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// Sends the elevator from A to B only when it rests at A and nothing is underway; at any other
    /// location it does nothing.
    /// </summary>
    private void OperateElevatorA()
    {
        if (!IsUnderway())
        {
            if (m_elevatorLocation == ElevatorLocation.A)
            {
                m_waitingForElevator = true;
                m_elevatorLocation = ElevatorLocation.AtoB;

                m_waitingForDoors = CarriageA.doorState != ElevatorCarriage.DoorState.Closed;

                if (m_waitingForDoors)
                {
                    CarriageA.CloseElevatorDoors();
                }
            }
        }
    }

    /// <summary>
    /// Mirror of OperateElevatorA: it sends the elevator from B to A only when it rests at B.
    /// </summary>
    private void OperateElevatorB()
    {
        if (!IsUnderway())
        {
            if (m_elevatorLocation == ElevatorLocation.B)
            {
                m_waitingForElevator = true;
                m_elevatorLocation = ElevatorLocation.BtoA;

                m_waitingForDoors = CarriageB.doorState != ElevatorCarriage.DoorState.Closed;

                if (m_waitingForDoors)
                {
                    CarriageB.CloseElevatorDoors();
                }
            }
        }
    }

    /// <summary>
    /// Runs the operate request for the station, then plays Act_Elevator through
    /// m_audioClipInstance on that station's carriage, or on this object for an unknown station.
    /// The sound plays whether or not the request was accepted.
    /// </summary>
    public void OperateElevator(ElevatorStation station)
    {
        GameObject objToAttachAudioTo = gameObject;

        switch (station)
        {
            case ElevatorStation.A:
                {
                    OperateElevatorA();
                    objToAttachAudioTo = CarriageA.gameObject;
                    break;
                }
            case ElevatorStation.B:
                {
                    OperateElevatorB();
                    objToAttachAudioTo = CarriageB.gameObject;
                    break;
                }
            default:
                break;
        }

        if (m_audioManager != null)
        {
            m_audioManager.Play("Act_Elevator", AudioManager.Category.SFX, true, 
                               PooledObject<AudioLocation>.GetInstance().Construct(objToAttachAudioTo, -1f, 2f, false, objToAttachAudioTo.transform.position, true), 
                               false, m_audioClipInstance, null, 1f, 1f, m_audioParams);
        }
    }

    public override void DUOUpdate()
    {
        base.DUOUpdate();
        UpdateElevator(Time.deltaTime);
    }

    /// <summary>
    /// Advances one phase per call. While doors move it only refreshes m_waitingForDoors against
    /// the state the location needs: open at A or B, closed during AtoB or BtoA. Once the doors are
    /// done, it runs the departure step, counts m_lerp, and at the far end calls
    /// SetElevatorLocationDirect, opens that carriage's doors and waits for them again.
    /// </summary>
    private void UpdateElevator(float dt)
    {
        if (m_waitingForDoors)
        {
            if (m_elevatorLocation == ElevatorLocation.A)
            {
                m_waitingForDoors = CarriageA.doorState != ElevatorCarriage.DoorState.Open;
            }
            else if (m_elevatorLocation == ElevatorLocation.AtoB)
            {
                m_waitingForDoors = CarriageA.doorState != ElevatorCarriage.DoorState.Closed;
            }
            else if (m_elevatorLocation == ElevatorLocation.BtoA)
            {
                m_waitingForDoors = CarriageB.doorState != ElevatorCarriage.DoorState.Closed;
            }
            else if (m_elevatorLocation == ElevatorLocation.B)
            {
                m_waitingForDoors = CarriageB.doorState != ElevatorCarriage.DoorState.Open;
            }
        }
        else if (m_waitingForElevator)
        {
            // Matches the first travel update, while m_lerp still equals the start value that
            // SetElevatorLocationDirect gave it.
            if ((m_elevatorLocation == ElevatorLocation.AtoB && m_lerp == 0f) ||
                (m_elevatorLocation == ElevatorLocation.BtoA && m_lerp == 1f))
            {
                // For PlayerNavigation, the departing contents move onto the limbo floor, and the
                // source renderer's player list is cleared and rebuilt from the players found in
                // the carriage.
                if (Type == ElevatorType.PlayerNavigation)
                {
                    ElevatorCarriage carriageSource = null;
                    ElevatorCarriage carriageDest = null;
                    List<Collider> contents = null;
                    GetElevatorData(m_elevatorLocation, out carriageSource, out carriageDest, out contents);

                    if (carriageDest != null && contents != null)
                    {
                        bool doVisibilityUpdate = (carriageSource.m_elevatorRenderer != null && carriageDest.m_elevatorRenderer != null);
                        if (doVisibilityUpdate)
                        {
                            carriageSource.m_elevatorRenderer.ClearPlayersInside();
                        }

                        // Visible-floor mask with only the limbo floor set; floors number from 1,
                        // so m_limboFloorNumber 8 sets index 7 and leaves the other entries false.
                        bool[] m_visibleElevatorFloor = new bool[8];
                        for (int i = 0; i < 8; ++i) // Assumes 8 floors.
                        {
                            m_visibleElevatorFloor[i] = i == m_limboFloorNumber - 1;
                        }

                        foreach (Collider contentslCollider in contents)
                        {
                            if (contentslCollider != null && contentslCollider.gameObject != null)
                            {
                                FloorVolume.SetFloor(contentslCollider.gameObject, m_limboFloorNumber, FloorFilter.SetFloorReason.ElevatorIn, m_visibleElevatorFloor, false);

                                if (doVisibilityUpdate)
                                {
                                    PlayerControl pc = MovingEntity.GetPlayer(contentslCollider.gameObject, true);
                                    if (pc != null)
                                    {
                                        carriageSource.m_elevatorRenderer.AddPlayerInside(pc);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (m_elevatorLocation == ElevatorLocation.AtoB)
            {
                // With m_duration 3 and a 60 fps frame time of about 0.0167 s, m_lerp gains about
                // 0.0056 per update and reaches 1 after about 180 updates.
                m_lerp += dt / m_duration;
                if (m_lerp >= 1)
                {
                    SetElevatorLocationDirect(ElevatorLocation.B);
                    CarriageB.OpenElevatorDoors();
                    // Returns to the door phase, so no travel updates run until CarriageB's doors
                    // report open.
                    m_waitingForDoors = true;
                }
            }
            else if (m_elevatorLocation == ElevatorLocation.BtoA)
            {
                m_lerp -= dt / m_duration;
                // Arrival at A is detected only once m_lerp drops below 0, so a value landing
                // exactly on 0 takes one more update, unlike the >= 1 test for B.
                if (m_lerp < 0f)
                {
                    SetElevatorLocationDirect(ElevatorLocation.A);
                    CarriageA.OpenElevatorDoors();
                    m_waitingForDoors = true;
                }
            }
        }
    }

    /// <summary>
    /// Call triggers fire only when nothing is underway, the called station's doors are closed or
    /// closing, and the other carriage is not occupied. The elevator's location is not checked
    /// here.
    /// </summary>
    public bool ElevatorCallTriggerTargetShouldTrigger(ElevatorStation station)
    {
        if (IsUnderway())
        {
            return false;
        }

        switch (station)
        {
            case ElevatorStation.A:
                {
                    return (CarriageA.doorState == ElevatorCarriage.DoorState.Closed || CarriageA.doorState == ElevatorCarriage.DoorState.Closing) && !CarriageB.IsOccupied;
                }
            case ElevatorStation.B:
                {
                    return (CarriageB.doorState == ElevatorCarriage.DoorState.Closed || CarriageB.doorState == ElevatorCarriage.DoorState.Closing) && !CarriageA.IsOccupied;
                }
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Accepts any station, unknown values included, whenever nothing is underway; OperateElevatorA
    /// and OperateElevatorB then ignore the request unless the elevator rests at that station.
    /// </summary>
    public bool ElevatorOperateTriggerTargetShouldTrigger(ElevatorStation station)
    {
        if (IsUnderway())
        {
            return false;
        }

        switch (station)
        {
            case ElevatorStation.A:
                {
                    return true;
                }
            case ElevatorStation.B:
                {
                    return true;
                }
            default:
                break;
        }
        return true;
    }

    internal bool ElevatorLootCallSendTriggerTargetShouldTrigger(ElevatorStation station)
    {
        if (IsUnderway())
        {
            return false;
        }

        switch (station)
        {
            case ElevatorStation.A:
                {
                    return true;
                }
            case ElevatorStation.B:
                {
                    return true;
                }
            default:
                break;
        }
        return true;
    }

    /// <summary>
    /// Sends the elevator to the opposite end whichever station asks: resting at A it calls B,
    /// resting at B it calls A. In transit neither branch matches, and the called method's own
    /// IsUnderway check can still refuse.
    /// </summary>
    public void LootCallSend(ElevatorStation station)
    {
        switch (station)
        {
            case ElevatorStation.A:
                {
                    if (m_elevatorLocation == ElevatorLocation.A)
                    {
                        CallElevatorB();
                    }
                    else if (m_elevatorLocation == ElevatorLocation.B)
                    {
                        CallElevatorA();
                    }
                    break;
                }
            case ElevatorStation.B:
                {
                    if (m_elevatorLocation == ElevatorLocation.A)
                    {
                        CallElevatorB();
                    }
                    else if (m_elevatorLocation == ElevatorLocation.B)
                    {
                        CallElevatorA();
                    }
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// True only when nothing is underway, the elevator rests at the asking station, and
    /// GetLootPlaceRetrieveItems finds something to retrieve or place.
    /// </summary>
    public bool ElevatorLootPlaceRetrieveTriggerTargetShouldTrigger(ElevatorStation station, TriggerCollider.TriggerColliderState triggerColliderState)
    {
        if (IsUnderway())
        {
            return false;
        }

        switch (station)
        {
            case ElevatorStation.A:
                {
                    if (m_elevatorLocation != ElevatorLocation.A)
                    {
                        return false;
                    }

                    break;
                }
            case ElevatorStation.B:
                {
                    if (m_elevatorLocation != ElevatorLocation.B)
                    {
                        return false;
                    }

                    break;
                }
            default:
                return false;
        }

        Item placeItem = null;
        Item retrieveItem = null;
        GetLootPlaceRetrieveItems(station, triggerColliderState, out placeItem, out retrieveItem);

        return retrieveItem != null || placeItem != null;
    }

    /// <summary>
    /// Picks the loot action for a player at a station. The first carriage collider with an Item in
    /// its parents is the retrieve candidate; if the player cannot pick it up, both outputs stay
    /// null. Only when no Item is found is a place offered, using entry 0 of StoredWeapons for the
    /// current m_WeaponSelectState. A non-player inventory gets nulls.
    /// </summary>
    private void GetLootPlaceRetrieveItems(ElevatorStation station, TriggerCollider.TriggerColliderState triggerColliderState, out Item placeItem, out Item retrieveItem)
    {
        retrieveItem = null;
        placeItem = null;

        PlayerInventory playerInv = triggerColliderState.m_inventory as PlayerInventory;
        if (playerInv != null)
        {
            List<Collider> contents = null;
            switch (station)
            {
                case ElevatorStation.A:
                    {
                        contents = CarriageA.Contents;
                        break;
                    }
                case ElevatorStation.B:
                    {
                        contents = CarriageB.Contents;
                        break;
                    }
                default:
                    break;
            }

            if (contents != null)
            {
                foreach (Collider contentslCollider in contents)
                {
                    if (contentslCollider != null)
                    {
                        retrieveItem = contentslCollider.GetComponentInParent<Item>();
                        if (retrieveItem != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (retrieveItem != null)
            {
                if (playerInv != null && !playerInv.CanPickup(retrieveItem))
                {
                    retrieveItem = null;
                }
            }
            else
            {
                placeItem = playerInv.StoredWeapons[playerInv.m_WeaponSelectState][0];
            }
        }
    }

    /// <summary>
    /// Carries out the action GetLootPlaceRetrieveItems picks, without checking IsUnderway or the
    /// elevator's location; those checks live in
    /// ElevatorLootPlaceRetrieveTriggerTargetShouldTrigger.
    /// </summary>
    public void LootPlaceRetrieve(ElevatorStation station, TriggerCollider.TriggerColliderState triggerColliderState)
    {
        PlayerInventory playerInv = triggerColliderState.m_inventory as PlayerInventory;
        if (playerInv != null)
        {
            Item placeItem = null;
            Item retrieveItem = null;
            GetLootPlaceRetrieveItems(station, triggerColliderState, out placeItem, out retrieveItem);

            if (retrieveItem != null)
            {
                // Retrieval moves the item to the triggering object's position and rotation, then
                // makes it the inventory's pickup target.
                TeleportVolume.Teleport(retrieveItem.gameObject, triggerColliderState.m_gameObject.transform.position, triggerColliderState.m_gameObject.transform.rotation);
                playerInv.TargetItemForPickup(retrieveItem);
            }
            else if (placeItem != null)
            {
                ElevatorCarriage carriageDest = null;
                switch (station)
                {
                    case ElevatorStation.A:
                        {
                            carriageDest = CarriageA;
                            break;
                        }
                    case ElevatorStation.B:
                        {
                            carriageDest = CarriageB;
                            break;
                        }
                    default:
                        break;
                }

                if (carriageDest != null)
                {
                    // Placing passes the selected slot and the carriage's spawn point to the
                    // inventory's PlaceItem, then teleports the item there and applies the
                    // carriage floor when flagged.
                    playerInv.PlaceItem(playerInv.m_WeaponSelectState, carriageDest.m_teleportDestination);

                    TeleportVolume.Teleport(placeItem.gameObject, carriageDest.m_teleportDestination);

                    if (carriageDest.m_applyVisibilityLayer == true)
                    {
                        FloorVolume.SetFloor(placeItem.gameObject, carriageDest.m_floorNumber, FloorFilter.SetFloorReason.Teleport, carriageDest.m_visibleFloors, true);
                    }
                }
            }
        }
    }
}
