/*
 * Moves players into and out of a van and keeps the van's two door animators in step over the
 * network. The master client sends an RPC to all clients. Each client then builds a
 * VanTransitionEvent that walks the player to a free transition point and hands over to an
 * animation. EndTransitionEvent finishes that event, and CheckForMissedEnterEvents calls the
 * player's listener for any event past its timeout. Door state is changed only on the master or
 * offline side, through TransitionDoors, and written by OnPhotonSerializeView. Other clients copy
 * the received state into their animators during the execution phase. One instance is expected,
 * reachable through Instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;


public class VanTransitionController : MonoBehaviour, IPunObservable, ILevelState
{
    /// <summary>
    /// TransitionDoorsCR sends these to the animators as value + 1, so Closed becomes 1 and Open
    /// becomes 2.
    /// </summary>
    public enum DoorTransitionState
    {
        Closed,
        Open
    }

    /// <summary>
    /// Holds the door state plus one animator value per door, matching indices 0 and 1 of
    /// m_DoorAnimators. The controller keeps one copy it owns and one copy received from the
    /// network.
    /// </summary>
    private class VanDoorState
    {
        public VanTransitionController.DoorTransitionState m_currentDoorState;
        public byte[] m_doorAnimationValue = new byte[2];
    }

    public enum TransitionType
    {
        Enter,
        Exit,
    };

    /// <summary>
    /// Because this is a struct, inUse changes persist only when written through the array element,
    /// as GetClosestPoint and RemoveTransitionEvent do.
    /// </summary>
    [Serializable]
    public struct TransitionPositions
    {
        public Transform outsidePosition;
        public Transform insidePosition;

        public bool inUse { get; set; }
    }

    /// <summary>
    /// Tracks one player's transition in progress, from being steered onto the chosen point through
    /// to handing control to the animator.
    /// </summary>
    private class VanTransitionEvent
    {
        public struct TransitionData
        {
            /// <summary>
            /// Seconds after setup before CheckForMissedEnterEvents treats the event as overdue;
            /// for example, an event set up at time 10 is overdue after 12.
            /// </summary>
            public const float missedEventTimeOut = 2.0f;
            public PlayerControl player;
            public TransitionType transitionType;
            public ClosePointTransitionData closePointTransitionData;
            public float missedEventTimer;
        };

        public TransitionData m_EventTransitionData;

        /// <summary>
        /// Stays false while code steers and turns the player. Once true, UpdateTransition stops
        /// moving the player and leaves the animator in control.
        /// </summary>
        private bool m_AnimationControlled = false;
        /// <summary>
        /// Hand-over thresholds and speeds: within 0.5 degrees and 0.1 units of the point, turning
        /// with a slerp factor of 15 per second and moving at 2 units per second.
        /// </summary>
        private float m_RotationAngleAmount = 0.5f;
        private float m_RotateToDirSpeed = 15f;
        private float m_MoveToObjectAmount = 0.1f;
        private float m_MoveToObjectSpeed = 2f;

        /// <summary>
        /// Makes the player kinematic, gravity-free and non-colliding so code can place them
        /// freely, and ignores collision with the door colliders. PerformExitTransition undoes
        /// these settings when an exit ends.
        /// </summary>
        public void SetupTransitionEvent(PlayerControl player, TransitionType transitionType, ClosePointTransitionData closePointTransitionData, VanTransitionController vanController)
        {
            m_EventTransitionData = default(TransitionData);
            m_EventTransitionData.player = player;
            m_EventTransitionData.transitionType = transitionType;
            m_EventTransitionData.closePointTransitionData = closePointTransitionData;
            m_EventTransitionData.missedEventTimer = Time.time + TransitionData.missedEventTimeOut;
            player.GetCollider(MovingEntity.ColliderType.Collision).enabled = false;
            player.GetCollider(MovingEntity.ColliderType.Hit).enabled = false;

            player.GetCollider(MovingEntity.ColliderType.Collision).isTrigger = true;
            player.GetCollider(MovingEntity.ColliderType.Hit).isTrigger = true;
            player.rigidBody.useGravity = false;
            player.rigidBody.isKinematic = true;

            player.AnimatedObjComponent.SetAnimationBool(AnimationID.IdlePlaying, false);

            foreach (Collider vanDoorCollider in vanController.m_DoorCollisions)
            {
                Helpers.IgnoreCollision(player.GetCollider(MovingEntity.ColliderType.Collision), vanDoorCollider, true);
                Helpers.IgnoreCollision(player.GetCollider(MovingEntity.ColliderType.Collision), vanDoorCollider, true);
            }
        }

        /// <summary>
        /// Called every frame for each active event by UpdateTransitionEvents. Nothing happens if
        /// the event has no player or no target point.
        /// </summary>
        public void UpdateTransition()
        {
            if (m_EventTransitionData.player != null && m_EventTransitionData.closePointTransitionData.closestPosition != null)
            {
                // The target keeps the player's own height, and distance is measured in the XZ
                // plane only, so a height difference never blocks the hand-over.
                Vector3 closestPosition = new Vector3(m_EventTransitionData.closePointTransitionData.closestPosition.position.x, m_EventTransitionData.player.transform.position.y, m_EventTransitionData.closePointTransitionData.closestPosition.position.z);
                float distance = Vector2.Distance(new Vector2(m_EventTransitionData.player.transform.position.x, m_EventTransitionData.player.transform.position.z), new Vector2(m_EventTransitionData.closePointTransitionData.closestPosition.transform.position.x, m_EventTransitionData.closePointTransitionData.closestPosition.transform.position.z));
                if (!m_AnimationControlled)
                {
                    Quaternion lookRotation = Quaternion.LookRotation(m_EventTransitionData.closePointTransitionData.closestPosition.forward);
                    // At 60 fps the slerp factor is about 0.25, so each frame closes about a
                    // quarter of the remaining angle.
                    Quaternion rotation = Quaternion.Slerp(m_EventTransitionData.player.transform.rotation, lookRotation, Time.deltaTime * m_RotateToDirSpeed);
                    m_EventTransitionData.player.transform.rotation = rotation;

                    Gun gun = m_EventTransitionData.player.Inventory.GetGun(m_EventTransitionData.player.Inventory.m_WeaponSelectState);
                    if (gun != null && gun.holdType == ItemKing.WeaponHoldType.BothHands)
                    {
                        m_EventTransitionData.player.AnimatedObjComponent.SetAnimationFloat(AnimationID.HoldingRifleMask, 1);
                    }
                    // MoveTowards never overshoots; at 2 units per second and 60 fps the player
                    // covers about 0.033 units per frame.
                    m_EventTransitionData.player.transform.position = Vector3.MoveTowards(m_EventTransitionData.player.transform.position, closestPosition, m_MoveToObjectSpeed * Time.deltaTime);
                    // The remaining direction is projected onto the player's forward and right
                    // axes to drive the strafe blend. Once the target is reached, the normalized
                    // zero vector gives zero velocities.
                    Vector3 moveDir = (closestPosition - m_EventTransitionData.player.transform.position).normalized;

                    float forwardVelocity = Vector3.Dot(moveDir, m_EventTransitionData.player.transform.forward) * m_MoveToObjectSpeed;
                    float rightVelocity = Vector3.Dot(moveDir, m_EventTransitionData.player.transform.right) * m_MoveToObjectSpeed;
                    int animType = 1;
                    if (m_EventTransitionData.player.SneakingEnabled)
                    {
                        animType = 2;
                    }
                    m_EventTransitionData.player.AnimatedObjComponent.SetAnimationInt(AnimationID.InteractStrafe, animType);
                    m_EventTransitionData.player.SetAnimationVelocityValues(rightVelocity, forwardVelocity);
                }

                // Both the angle and the distance must be within thresholds, and the flag makes
                // this branch run only once per event.
                if (!m_AnimationControlled && (Quaternion.Angle(m_EventTransitionData.player.transform.rotation, m_EventTransitionData.closePointTransitionData.closestPosition.rotation) < m_RotationAngleAmount && distance <= m_MoveToObjectAmount))
                {
                    m_AnimationControlled = true;
                    m_EventTransitionData.player.AnimatedObjComponent.SetAnimationInt(AnimationID.InteractStrafe, 0);
                    m_EventTransitionData.player.AnimatedObjComponent.SetAnimationFloat(AnimationID.Speed, 0);
                    m_EventTransitionData.player.SetAnimationVelocityValues(0, 0);
                    if (m_EventTransitionData.transitionType == TransitionType.Enter)
                    {
                        // Enter uses LevelTransition 3 and Exit uses 2. PrimeVanExitDelay sets 1,
                        // and PerformExitTransition resets it to 0. LevelTransitionType is 1 for a
                        // two-handed gun and 0 otherwise.
                        m_EventTransitionData.player.AnimatedObjComponent.SetAnimationInt(AnimationID.LevelTransition, 3);
                        Gun gun = m_EventTransitionData.player.Inventory.GetGun(m_EventTransitionData.player.Inventory.m_WeaponSelectState);
                        if (gun != null)
                        {
                            float levelTransitionType = 0;
                            if (gun.holdType == ItemKing.WeaponHoldType.BothHands)
                            {
                                levelTransitionType = 1;
                            }
                            m_EventTransitionData.player.AnimatedObjComponent.SetAnimationFloat(AnimationID.LevelTransitionType, levelTransitionType);
                        }

                    }
                    else if (m_EventTransitionData.transitionType == TransitionType.Exit)
                    {
                        m_EventTransitionData.player.AnimatedObjComponent.SetAnimationInt(AnimationID.LevelTransition, 2);
                    }

                }

            }
        }
    }

    /// <summary>
    /// Invoked with the player at the end of an exit transition; handlers are added through
    /// RegisterVanTransitionOverCallBack.
    /// </summary>
    public delegate void VanTransitionOver(PlayerControl playerControl);
    //Collision Stuff
    public Collider m_InsideCollision;
    /// <summary>
    /// Fetched in Start and used by CreateTransitionEvent to send the RPC.
    /// </summary>
    NetView m_NetView;

    private VanTransitionOver m_vanTransitionOverCallBack;

    private VanDoorState m_vanDoorState = new VanDoorState();
    private VanDoorState m_networkVanDoorState = new VanDoorState();

    /// <summary>
    /// Bumped by ForceSyncNetworkVanDoorState and when the player count changes. It is written to
    /// and read from the stream with the door state.
    /// </summary>
    private int m_networkVanStateForceSend = 0;

    private static VanTransitionController m_instance = null;
    /// <summary>
    /// Records the chosen point, the array it came from and the slot index, so
    /// RemoveTransitionEvent can clear that slot's inUse flag.
    /// </summary>
    private struct ClosePointTransitionData
    {
        public int closestPositionStructure;
        public Transform closestPosition;
        public TransitionPositions[] closestPositions;
    };

    /// <summary>
    /// RPC_CreateTransitionEvent uses the one-slot array for a single player and the two-slot array
    /// when there is more than one player.
    /// </summary>
    public TransitionPositions[] m_SinglePlayerTransitionPoints = new TransitionPositions[1];
    public TransitionPositions[] m_MultiPlayerTransitionPoints = new TransitionPositions[2];
    /// <summary>
    /// Door 0 starts first and door 1 follows 0.15 seconds later in TransitionDoorsCR.
    /// </summary>
    public Animator[] m_DoorAnimators = new Animator[2];
    public Collider[] m_DoorCollisions = new Collider[2];

    private List<VanTransitionEvent> m_ActiveTransitionEvents = new List<VanTransitionEvent>();
    /// <summary>
    /// Seconds after the exit event is created before the doors may close again in the safehouse.
    /// </summary>
    private float m_ReverseDoorDelay = 2f;

    /// <summary>
    /// Starts at -1 so the first write in OnPhotonSerializeView always forces a sync.
    /// </summary>
    private int m_lastPlayerCount = -1;

    /// <summary>
    /// Every load state change forces a door resync. On unload, pending transition events are
    /// dropped without being ended.
    /// </summary>
    void ILevelState.LevelLoadStateChanged(LevelData.LevelLoadState state)
    {
        ForceSyncNetworkVanDoorState();

        if (state == LevelData.LevelLoadState.Unloading)
        {
            m_ActiveTransitionEvents.Clear();
        }
    }
    public static VanTransitionController Instance
    {

        get
        {
            return m_instance;
        }
    }

    /// <summary>
    /// Keeps the first instance; a duplicate logs an error and does not replace it.
    /// </summary>
    public void Awake()
    {
        if (m_instance != null)
        {
            Debug.LogError("More than one VanTransitionController instance has been created, it expects to be a singleton.", this);
        }
        else
        {
            m_instance = this;
        }
    }

    public void OnDestroy()
    {
        // Only the registered instance clears the static, so destroying a duplicate leaves
        // Instance intact.
        if (m_instance == this)
        {
            m_instance = null;
        }
    }

    public DoorTransitionState CurrentDoorState
    {
        get
        {
            return m_vanDoorState.m_currentDoorState;
        }
        private set
        {
            m_vanDoorState.m_currentDoorState = value;
        }
    }

    private void Start()
    {
        m_NetView = GetComponent<NetView>();
    }

    // Update is called once per frame
    private void Update()
    {
        // Transition events advance every frame on every client. Received door state is applied
        // only on online non-master clients during the execution phase.
        UpdateTransitionEvents();
        if (GameLogic.GameplayPhase == GameLogic.Phase.Execution)
        {
            if (!NetManager.offlineMode && !NetManager.isMasterClient)
            {
                UpdateNetworkVanDoorState();
            }
        }

        CheckForMissedEnterEvents();
    }

    /// <summary>
    /// Despite its name, this checks every active event, enter or exit. Overdue events are gathered
    /// first and handled in a second pass, so the active list is not being walked while the
    /// player's listener runs. The list is allocated only when something is overdue.
    /// </summary>
    private void CheckForMissedEnterEvents()
    {
        List<VanTransitionEvent> events = null;
        float time = Time.time;
        int count = m_ActiveTransitionEvents.Count;
        for (int eventIndex = 0; eventIndex < count; eventIndex++)
        {
            VanTransitionEvent ev = m_ActiveTransitionEvents[eventIndex];
            if (time > ev.m_EventTransitionData.missedEventTimer)
            {
                if (events == null)
                {
                    events = new List<VanTransitionEvent>();
                }
                events.Add(ev);
            }
        }

        if (events != null)
        {
            count = events.Count;
            for (int eventIndex = 0; eventIndex < count; eventIndex++)
            {
                VanTransitionEvent ev = events[eventIndex];
                ev.m_EventTransitionData.player.VanTransitionCompleteAnimationListener();
            }
        }
    }

    /// <summary>
    /// Animators are set only when a received value differs, so they are not re-triggered every
    /// frame.
    /// </summary>
    private void UpdateNetworkVanDoorState()
    {
        if (m_vanDoorState.m_currentDoorState != m_networkVanDoorState.m_currentDoorState)
        {
            m_vanDoorState.m_currentDoorState = m_networkVanDoorState.m_currentDoorState;
        }
        if (m_vanDoorState.m_doorAnimationValue[0] != m_networkVanDoorState.m_doorAnimationValue[0])
        {
            m_vanDoorState.m_doorAnimationValue[0] = m_networkVanDoorState.m_doorAnimationValue[0];
            m_DoorAnimators[0].SetInteger("DoorState", m_vanDoorState.m_doorAnimationValue[0]);
        }
        if (m_vanDoorState.m_doorAnimationValue[1] != m_networkVanDoorState.m_doorAnimationValue[1])
        {
            m_vanDoorState.m_doorAnimationValue[1] = m_networkVanDoorState.m_doorAnimationValue[1];
            m_DoorAnimators[1].SetInteger("DoorState", m_vanDoorState.m_doorAnimationValue[1]);
        }
    }

    private void UpdateTransitionEvents()
    {
        int num = m_ActiveTransitionEvents.Count;
        for (int i = 0; i < num; i++)
        {
            VanTransitionEvent vanEvent = m_ActiveTransitionEvents[i];
            vanEvent.UpdateTransition();
        }
    }

    /// <summary>
    /// Sends only from a master client that has a NetView. The RPC goes to all clients, the sender
    /// included, so every client builds its own event.
    /// </summary>
    public void CreateTransitionEvent(PlayerControl player, TransitionType transitionType)
    {
        if ((NetManager.offlineMode || NetManager.isMasterClient) && m_NetView && NetManager.isMasterClient)
        {
            byte transitionTypeAsByte = (byte)transitionType;
            // The player is sent as a short NetView ID and the type as a byte.
            m_NetView.RPC("RPC_CreateTransitionEvent", NetTargets.All, (short)player.NetView.netViewID, transitionTypeAsByte);
        }
    }

    /// <summary>
    /// If the NetView ID does not resolve to a player with a PlayerControl, the call does nothing.
    /// </summary>
    [PunRPC]
    public void RPC_CreateTransitionEvent(short playerNetID, byte transitionTypeAsByte)
    {
        UserManager.PlayerNumber playerNumber = UserManager.Instance.GetPlayerNumberByNetViewID(playerNetID);

        UserManager.Player userManagerPlayer = UserManager.Instance.GetPlayer(playerNumber, true);

        PlayerControl playerControl = null;
        if (userManagerPlayer != null)
        {
            playerControl = userManagerPlayer.PlayerControl;
        }
        if (playerControl != null)
        {
            if (playerControl.SafehouseVanSwapper != null)
            {
                playerControl.SafehouseVanSwapper.ForceVanToTop();
            }
            // Exit moves the player to their van spawn, shows the mesh and gun again, and restores
            // the layer that PrimeVanExitDelay saved in PrimedSwapLayer.
            if (transitionTypeAsByte == (byte)TransitionType.Exit)
            {
                SpawnPoint spawnPoint = SpawnPoint.Instance;
                if (spawnPoint != null)
                {
                    if (spawnPoint.m_VanSpawn)
                    {
                        Transform vanSpawn = null;
                        vanSpawn = spawnPoint.GetVanSpawn((int)userManagerPlayer.PlayerNumber);
                        if (vanSpawn != null)
                        {
                            TeleportVolume.Teleport(userManagerPlayer.PlayerGO, vanSpawn.position, vanSpawn.rotation);
                        }
                    }
                }

                playerControl.SetCharacterMeshRendererEnabled(true);
                Gun gun = playerControl.Inventory.GetGun(playerControl.Inventory.m_WeaponSelectState);
                if (gun != null)
                {
                    gun.m_Renderer.enabled = true;
                }
                playerControl.gameObject.layer = playerControl.PrimedSwapLayer;
            }

            PlayerInventory inv = playerControl.player.Inventory;

            // If this is a remote (ghost) player we need to make sure that they have the correct visibility.
            // This is because the ghost player's items might not have been around when we hid them last time.
            Item weapon = inv.GetItem(0, inv.StoredWeapons[inv.m_WeaponSelectState]);
            if(weapon != null)
            {
                weapon.SetLayerToOwner();
            }

            Item gear = inv.GetItem(0, inv.StoredGear[inv.m_GearSelectState]);
            if(gear != null)
            {
                gear.SetLayerToOwner();
            }

            // The player stays unharmable and unstunnable until PerformExitTransition clears these
            // flags.
            playerControl.GetHealthComponent().Indestructable = true;
            playerControl.GetHealthComponent().UnStunnable = true;
            playerControl.m_CurrentVanTransitionController = this;
            VanTransitionEvent newVanTransitionEvent = new VanTransitionEvent();
            ClosePointTransitionData closePointTransitionData = new ClosePointTransitionData();
            // For example, with two players, the two-slot multiplayer array is searched for a free
            // point.
            if (UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Any) > 1)
            {
                closePointTransitionData = GetClosestPoint(playerControl, m_MultiPlayerTransitionPoints, (TransitionType)transitionTypeAsByte);
            }
            else
            {
                closePointTransitionData = GetClosestPoint(playerControl, m_SinglePlayerTransitionPoints, (TransitionType)transitionTypeAsByte);
            }
            newVanTransitionEvent.SetupTransitionEvent(playerControl, (TransitionType)transitionTypeAsByte, closePointTransitionData, this);
            m_ActiveTransitionEvents.Add(newVanTransitionEvent);
        }
    }

    /// <summary>
    /// Sets LevelTransition to 1, makes the player invulnerable and kinematic, and teleports them
    /// to their van spawn. The bypass flag is passed through to the animator setters.
    /// </summary>
    internal void PrimeVanExitDelay(PlayerControl pControl, bool bypassCanSetAnimParam=false)
    {
        //Prime the anim for exit
        Helpers.IgnoreCollision(pControl.GetCollider(PlayerControl.ColliderType.Collision), m_InsideCollision, true);

        pControl.AnimatedObjComponent.SetAnimationInt(AnimationID.LevelTransition, 1, bypassCanSetAnimParam); 
        Gun gun = pControl.Inventory.GetGun(pControl.Inventory.m_WeaponSelectState);
        if (gun != null)
        {
            float levelTransitionType = 0;
            if (gun.holdType == ItemKing.WeaponHoldType.BothHands)
            {
                levelTransitionType = 1;
            }
            pControl.AnimatedObjComponent.SetAnimationFloat(AnimationID.LevelTransitionType, levelTransitionType, bypassCanSetAnimParam);
        }
        pControl.GetHealthComponent().Indestructable = true;
        pControl.GetHealthComponent().UnStunnable = true;
        pControl.rigidBody.useGravity = false;
        pControl.rigidBody.isKinematic = true;

        SpawnPoint spawnPoint = SpawnPoint.Instance;
        if (spawnPoint != null)
        {
            if (spawnPoint.m_VanSpawn)
            {
                Transform vanSpawn = null;
                vanSpawn = spawnPoint.GetVanSpawn((int)pControl.PlayerNumber);
                if (vanSpawn != null)
                {
                    TeleportVolume.Teleport(pControl.gameObject, vanSpawn.position, vanSpawn.rotation);
                }
            }
        }

        // Only the owning client switches its observer to animation velocity;
        // PerformExitTransition switches it back.
        if (pControl.NetView != null && pControl.NetView.isMine)
        {
            pControl.PlayerObserved.UseAnimationVelocity = true;
        }

        // Keep them invisible
        if (pControl.PrimedSwapLayer == -1)
        {
            pControl.PrimedSwapLayer = pControl.gameObject.layer;
            pControl.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        }
    }

    /// <summary>
    /// Primes the player for leaving the van; on the master the doors
    /// are opened and the exit transition started after the delay.
    /// </summary>
    /// <param name="delayTime">Delay time.</param>
    /// <param name="pControl">P control.</param>
    public void VanExitDelay(float delayTime, PlayerControl pControl, bool calledFromRPC=false)
    {
        // Every caller primes the player, but only the master or offline client schedules the door
        // opening and the exit event.
        PrimeVanExitDelay(pControl, calledFromRPC);

        //Prime the animations and stuff so when we exit we fly right out.                           

        if ((NetManager.offlineMode || NetManager.isMasterClient))
        {
            StartCoroutine(VanExitDelayCR(delayTime, pControl));
        }
    }

    /// <summary>
    /// For example, with delayTime 1, the doors open and the exit event starts at 1 second. In the
    /// safehouse, the doors may close at 3 seconds if the swapper reports DoorsClosed.
    /// </summary>
    IEnumerator VanExitDelayCR(float delayTime, PlayerControl pControl)
    {
        yield return new WaitForSeconds(delayTime);
        TransitionDoors(DoorTransitionState.Open);
        CreateTransitionEvent(pControl, TransitionType.Exit);


        // reset the camera to follow the player who exited the van...
        // so that it will not try to follow the players that have not exited the van yet..
        UserManager.Player player = UserManager.Instance.GetLocalLeadPlayer();
        player.cameraBehaviour.SetFakePlayer(null, null);

        if (Helpers.IsInSafeHouse() == true)
        {
            yield return new WaitForSeconds(m_ReverseDoorDelay);
            if (pControl.SafehouseVanSwapper.DoorsClosed)
            {
                TransitionDoors(DoorTransitionState.Closed);
            }
        }
    }

    /// <summary>
    /// Finishes the first event belonging to this player. Enter hides the player, and Exit restores
    /// physics and damage. The event is then removed and its slot freed. The loop breaks right
    /// after removal because the list has changed.
    /// </summary>
    public void EndTransitionEvent(PlayerControl endRequestPlayer)
    {
        int num = m_ActiveTransitionEvents.Count;
        for (int index = 0; index < num; index++)
        {
            VanTransitionEvent vanTransition = m_ActiveTransitionEvents[index];
            if (endRequestPlayer == vanTransition.m_EventTransitionData.player)
            {
                endRequestPlayer.m_CurrentVanTransitionController = null;
                if (vanTransition.m_EventTransitionData.transitionType == TransitionType.Enter)
                {
                    PerformEnterTransition(endRequestPlayer);
                }
                else if (vanTransition.m_EventTransitionData.transitionType == TransitionType.Exit)
                {
                    PerformExitTransition(endRequestPlayer);
                }
                RemoveTransitionEvent(vanTransition);
                break;
            }
        }
    }

    /// <summary>
    /// The colliders disabled in SetupTransitionEvent stay disabled, and the player is marked
    /// Escaped.
    /// </summary>
    private void PerformEnterTransition(PlayerControl playerControl)
    {
        playerControl.AnimatorComponent.enabled = false;
        playerControl.SetCharacterMeshRendererEnabled(false);

        foreach (Item item in playerControl.Inventory.GetAllKindsOfEverything())
        {
            item.m_Renderer.enabled = false;
        }

        playerControl.playerState = PlayerControl.PlayerState.Escaped;
    }

    /// <summary>
    /// Runs the registered callbacks first, then reverses each setting made by SetupTransitionEvent
    /// and by the priming for exit.
    /// </summary>
    private void PerformExitTransition(PlayerControl endRequestPlayer)
    {
        if (m_vanTransitionOverCallBack != null)
        {
            m_vanTransitionOverCallBack(endRequestPlayer);
        }
        endRequestPlayer.GetCollider(MovingEntity.ColliderType.Collision).enabled = true;
        endRequestPlayer.GetCollider(MovingEntity.ColliderType.Hit).enabled = true;

        endRequestPlayer.GetCollider(MovingEntity.ColliderType.Collision).isTrigger = false;
        endRequestPlayer.GetCollider(MovingEntity.ColliderType.Hit).isTrigger = false;
        endRequestPlayer.rigidBody.useGravity = true;
        endRequestPlayer.rigidBody.isKinematic = false;
        endRequestPlayer.AnimatedObjComponent.SetAnimationInt(AnimationID.LevelTransition, 0);

        foreach (Collider doorCollider in m_DoorCollisions)
        {
            Helpers.IgnoreCollision(endRequestPlayer.GetCollider(MovingEntity.ColliderType.Collision), doorCollider, false);
            Helpers.IgnoreCollision(endRequestPlayer.GetCollider(MovingEntity.ColliderType.Collision), doorCollider, false);
        }
        endRequestPlayer.GetHealthComponent().Indestructable = false;
        endRequestPlayer.GetHealthComponent().UnStunnable = false;

        if (endRequestPlayer.NetView != null && endRequestPlayer.NetView.isMine)
        {
            endRequestPlayer.PlayerObserved.UseAnimationVelocity = false;
        }
    }

    /// <summary>
    /// Frees the slot recorded by GetClosestPoint so a later player can take it.
    /// </summary>
    private void RemoveTransitionEvent(VanTransitionEvent vanTransition)
    {
        if (vanTransition != null)
        {
            if (vanTransition.m_EventTransitionData.closePointTransitionData.closestPositions != null)
            {
                vanTransition.m_EventTransitionData.closePointTransitionData.closestPositions[vanTransition.m_EventTransitionData.closePointTransitionData.closestPositionStructure].inUse = false;
            }
            m_ActiveTransitionEvents.Remove(vanTransition);
        }
    }

    /// <summary>
    /// Uses +=, so each registered handler is called in turn.
    /// </summary>
    public void RegisterVanTransitionOverCallBack(VanTransitionOver vanTransitionOver)
    {
        m_vanTransitionOverCallBack += vanTransitionOver;
    }

    /// <summary>
    /// Enter picks among the outside marks and Exit among the inside marks, skipping slots in use.
    /// It chooses the nearest by plain distance and marks that slot as in use. For example, with
    /// free slots 3 and 5 units away, the 3-unit slot is taken and the next player gets the other.
    /// If no slot is free, closestPosition comes back null and UpdateTransition does nothing.
    /// </summary>
    private ClosePointTransitionData GetClosestPoint(PlayerControl player, TransitionPositions[] transforms, TransitionType transitionType)
    {
        Transform bestTarget = null;
        float closestDistanceSqr = Mathf.Infinity;
        Vector3 currentPosition = player.transform.position;
        // Holds up to two candidates, indexed like the transforms array.
        Transform[] availablePositions = new Transform[2];
        ClosePointTransitionData closedPointTransition = new ClosePointTransitionData();
        if (transitionType == TransitionType.Enter)
        {
            for (int index = 0; index < transforms.Length; index++)
            {
                if (!transforms[index].inUse)
                {
                    availablePositions[index] = transforms[index].outsidePosition;
                }
            }
        }
        else if (transitionType == TransitionType.Exit)
        {
            for (int index = 0; index < transforms.Length; index++)
            {
                if (!transforms[index].inUse)
                {
                    availablePositions[index] = transforms[index].insidePosition;
                }
            }
        }

        foreach (Transform potentialTarget in availablePositions)
        {
            if (potentialTarget != null)
            {
                float dSqrToTarget = Vector3.Distance(potentialTarget.position, currentPosition);
                if (dSqrToTarget < closestDistanceSqr)
                {
                    bestTarget = potentialTarget;
                    closestDistanceSqr = dSqrToTarget;
                }
            }
        }

        for (int index = 0; index < transforms.Length; index++)
        {
            if (bestTarget == transforms[index].insidePosition || bestTarget == transforms[index].outsidePosition)
            {
                transforms[index].inUse = true;
                closedPointTransition.closestPositionStructure = index;
                closedPointTransition.closestPositions = transforms;
                break;
            }
        }

        closedPointTransition.closestPosition = bestTarget;
        return closedPointTransition;
    }

    /// <summary>
    /// Only the master or offline client changes doors; other clients receive the change through
    /// OnPhotonSerializeView.
    /// </summary>
    public void TransitionDoors(DoorTransitionState doorState)
    {
        if (NetManager.offlineMode || NetManager.isMasterClient)
        {
            StartCoroutine(TransitionDoorsCR(doorState));
        }
    }

    IEnumerator TransitionDoorsCR(DoorTransitionState doorState)
    {
        CurrentDoorState = doorState;
        // Closed maps to 1 and Open to 2, leaving 0 as the byte array's starting value before any
        // door change.
        byte doorAnimationValue = (byte)(doorState + 1);
        m_vanDoorState.m_doorAnimationValue[0] = doorAnimationValue;
        m_DoorAnimators[0].SetInteger("DoorState", doorAnimationValue);
        yield return new WaitForSeconds(0.15f);
        m_vanDoorState.m_doorAnimationValue[1] = doorAnimationValue;
        m_DoorAnimators[1].SetInteger("DoorState", doorAnimationValue);
    }

    public void ForceSyncNetworkVanDoorState()
    {
        m_networkVanStateForceSend++;
    }

    /// <summary>
    /// The read order must match the write order: an int counter, a state byte, then two door
    /// bytes. A change in player count forces a sync and records the new count.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {     
        if (stream.isWriting)
        {
            int numPlayer = UserManager.Instance.GetNumPlayers(UserManager.PlayerKind.Any);
            if (m_lastPlayerCount != numPlayer)
            {
                ForceSyncNetworkVanDoorState();
                m_lastPlayerCount = numPlayer;
            }

            stream.SendNext(m_networkVanStateForceSend);
            stream.SendNext((byte)m_vanDoorState.m_currentDoorState);
            stream.SendNext(m_vanDoorState.m_doorAnimationValue[0]);
            stream.SendNext(m_vanDoorState.m_doorAnimationValue[1]);
        }
        else
        {
            m_networkVanStateForceSend = (int)stream.ReceiveNext();
            m_networkVanDoorState.m_currentDoorState = (DoorTransitionState)((int)(byte)stream.ReceiveNext());
            m_networkVanDoorState.m_doorAnimationValue[0] = (byte)stream.ReceiveNext();
            m_networkVanDoorState.m_doorAnimationValue[1] = (byte)stream.ReceiveNext();
        }
    }
};
