/*
 * Ends the level for players who step into an escape vehicle once its door, if a
 * VanTransitionController is set, is open. Activate picks up to two players and broadcasts one RPC
 * to all peers, the sender included, with a name hash and two net view IDs. Each peer's handler
 * then calls EndLevel once per ID. EndLevel freezes that player, either hands them to the van
 * transition or takes them out of play directly, and adjusts spectator camera and key ownership.
 * The collected-player count stored in Activate is read later by EndLevel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("New Triggers/Targets/Scene/Escape Vehicle Trigger Target")]
public class EscapeVehicleTriggerTarget : TriggerTarget
{
    private UserManager m_userManager;

    public GameObject m_exitLocation;
    public VanTransitionController m_VanTransitionController;
    public ExitCollectedPlayers m_CollectedPlayersTrigger;
    /// <summary>
    /// Set only in Activate and only when a collected-players trigger is assigned. It keeps its
    /// previous value otherwise, starting from 0.
    /// </summary>
    int m_LastActivatedCollectedPlayerCount = 0;

    protected override void Start()
    {
        base.Start();

        // The manager is cached here because EndLevel uses it for every lookup and player
        // enumeration.
        m_userManager = UserManager.Instance;
    }

    public override void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
    {
        base.Activate(activator, reason, conditionMet);

        // Without a net view, nothing past the base activation happens: no RPC is sent and no
        // EndLevel runs, not even locally.
        if (m_netView != null)
        {
            Int16   activatorID = (Int16)activator.CollideeNetViewID;
            // The value -1 marks "no second player"; EndLevel skips it.
            Int16   p2ID = -1;

            if (m_CollectedPlayersTrigger != null)
            {
                m_LastActivatedCollectedPlayerCount = m_CollectedPlayersTrigger.CollectedPlayers.Count;
            }

            // attempt multi-player dispatch

            if (m_LastActivatedCollectedPlayerCount > 1)
            {
                // Only the first two collected entries are used. Example: with three players
                // collected, the first becomes activatorID, the second becomes p2ID, and the third
                // is not sent. With one or none collected, activatorID stays the collidee and p2ID
                // stays -1.
                int playerCount = 0;

                foreach (var player in m_CollectedPlayersTrigger.CollectedPlayers)
                {
                    if (playerCount++ == 0)
                    {
                        activatorID = (Int16)player.Value.NetView.netViewID;
                    }
                    else
                    {
                        p2ID = (Int16)player.Value.NetView.netViewID;
                        break;
                    }
                }
            }

            // NetTargets.All includes the sender, so this peer runs EndLevel through the RPC as
            // well.
            m_netView.RPC("RPC_EscapeVehicleTriggerTarget_Activate", NetTargets.All, new object[] { NetHelpers.GetNameHash(gameObject.name), activatorID, p2ID });
        }
    }

    public override void OnStayTriggerNonEmpty()
    {
    }

    public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
    {
        // With no van controller the trigger always passes; with one, it fires only while the door
        // is in the Open state.
        if (m_VanTransitionController != null && m_VanTransitionController.CurrentDoorState != VanTransitionController.DoorTransitionState.Open)
        {
            return false;
        }

        return true;
    }

    [PunRPC]
    public void RPC_EscapeVehicleTriggerTarget_Activate(int goTargetNameHash, Int16 playerNetViewID1, Int16 playerNetViewID2)
    {
        if (DebugHelpers.LogNetGroupActive(DebugHelpers.LogNetGroup.NetEscapeVanTriggerTarget))
        {
            DebugHelpers.LogFormat(DebugHelpers.LogNetGroup.NetEscapeVanTriggerTarget, "RPC_EscapeVehicleTriggerTarget_Activate m_netView = {0} playerNetViewID = {1}, goTargetName = {2}",
                                                  m_netView.netViewID, playerNetViewID1, gameObject.name);
        }

        if (NetHelpers.HashMatchesName(gameObject.name, goTargetNameHash))
        {
            // The first player's escape fully completes, including the key hand-off, before the
            // second player is processed.
            EndLevel(playerNetViewID1);
            EndLevel(playerNetViewID2);            
        }
    }

    private void EndLevel (int playerNetViewID)
    {
        // Guards against the -1 placeholder. An ID with no matching player leads to a null player,
        // which is skipped as well.
        if (playerNetViewID != -1)
        {
            UserManager.PlayerNumber playerNumber   = m_userManager.GetPlayerNumberByNetViewID(playerNetViewID);
            UserManager.Player       player         = m_userManager.GetPlayer(playerNumber, false);

            if (player != null)
            {
                PlayerControl activatingPlayerControl = player.PlayerControl;
                // Root motion is turned off so the animator cannot move the player while they are
                // being moved into the vehicle.
                activatingPlayerControl.AnimatorComponent.applyRootMotion = false;

                activatingPlayerControl.AnimatedObjComponent.SetAnimationBool(AnimationID.IdlePlaying, false);
                // Movement, the control component, the inventory and the vision target are all
                // disabled, so the escaping player no longer acts or is sensed.
                activatingPlayerControl.m_LockMovement = true;
                activatingPlayerControl.enabled = false;
                activatingPlayerControl.Inventory.enabled = false;
                activatingPlayerControl.VisionSenseTarget.enabled = false;

                if (m_VanTransitionController != null)
                {
                    // When a van controller is present, it takes over with an Enter transition. In
                    // that branch this code sets no Escaped state and touches no colliders,
                    // gravity or renderers.
                    m_VanTransitionController.CreateTransitionEvent(activatingPlayerControl, VanTransitionController.TransitionType.Enter);
                }
                else
                {
                    // make them play a walking animation as we slide them into the exit vehicle - don't apply root motion inside PlayerControl (hence the false above)
                    activatingPlayerControl.AnimatedObjComponent.SetAnimationFloat(AnimationID.Speed, 0f);
                    activatingPlayerControl.SetAnimationVelocityValues(0f, 0f);

                    bool hasRemainingPlayers = false;

                    // The remaining-player check runs only for a single-player escape. After a
                    // two-player dispatch, renderers stay enabled.
                    if (m_LastActivatedCollectedPlayerCount <= 1)
                    {
                        using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                        {
                            while (players.MoveNext())
                            {
                                PlayerControl playerControl = players.Current.PlayerControl;

                                // A player counts as remaining only if they are a different player
                                // who is still in the Playing state.
                                if (playerControl != null && playerControl != activatingPlayerControl && playerControl.playerState == PlayerControl.PlayerState.Playing)
                                {
                                    hasRemainingPlayers = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (hasRemainingPlayers)
                    {
                        // The escaped player is hidden only while someone else is still playing.
                        Renderer[]  renderers = activatingPlayerControl.GetComponentsInChildren<Renderer>();

                        foreach (Renderer renderer in renderers)
                        {
                            renderer.enabled = false;
                        }
                    }

                    // Both colliders become triggers and gravity is switched off, so the player no
                    // longer collides or falls while being moved.
                    activatingPlayerControl.GetCollider(MovingEntity.ColliderType.Collision).isTrigger = true;
                    activatingPlayerControl.GetCollider(MovingEntity.ColliderType.Hit).isTrigger = true;
                    
                    activatingPlayerControl.rigidBody.useGravity = false;

                    activatingPlayerControl.playerState = PlayerControl.PlayerState.Escaped;
                }

                // The UI sound plays only for the local player and only in the safe house.
                if (Helpers.IsInSafeHouse() && player.IsLocal)
                {
                    UI_AudioPlayer.Instance.PlayUISound(UI_AudioPlayer.UISound.SelectGlobal);
                }
            
                if (NetConfig.NetOnlineMode && player.IsLocal)				// change spectator cam to other player (who is still alive)
                {
                    UserManager.Player spectatorPlayer = null;

                    // The spectator target is the first remote player found who is still alive. If
                    // none is found, the camera is left unchanged.
                    using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Remote))
                    {
                        while (players.MoveNext())
                        {
                            UserManager.Player remotePlayer = players.Current;

                            if (remotePlayer.Health.Alive() == true)
                            {
                                spectatorPlayer = remotePlayer;
                                break;
                            }
                        }
                    }

                    if (spectatorPlayer != null)
                    {
                        StartCoroutine(activatingPlayerControl.SpectatorCamEnable(spectatorPlayer));
                    }
                }

                // Keys go to the first other player who is alive and still Playing, and the loop
                // stops there. If no one qualifies, the escaped player keeps their keys.
                using (IEnumerator<UserManager.Player> players = m_userManager.GetPlayerEnumerator(UserManager.PlayerKind.Any))
                {
                    while (players.MoveNext())
                    {
                        UserManager.Player allyPlayer = players.Current;

                        if (allyPlayer != player && allyPlayer.Health.Alive() == true && allyPlayer.PlayerControl.playerState == PlayerControl.PlayerState.Playing)
                        {
                            player.Inventory.GiveKeysToInventory(allyPlayer.Inventory);
                            break;
                        }
                    }
                }
            }
        }
    }
}
