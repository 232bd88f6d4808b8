/*
 * Sends the owner toward the nearest playing player when that player is more than 10 units away,
 * and prefers players that no other AI is already targeting. It first scans every AI whose
 * starting class type is type5 and collects the players those AI are moving to or fighting. It
 * then skips those players unless two or more are already targeted, in which case every player
 * becomes eligible again. Distances are compared as squared values, so the threshold of 100 means
 * 10 units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FarFromPlayerSeekPlayer : DecisionBase
{
    private UserManager m_userManager;

    public FarFromPlayerSeekPlayer() : base() { }

    public override void Start()
    {
        base.Start();

        m_userManager = UserManager.Instance;
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        var alreadyTargettedPlayers = FindAlreadyTargetedPlayers();
        var smallestDistance = float.MaxValue;
        UserManager.Player closestGuardable = null;
        // Loops over player numbers and skips any slot that has no player.
        for (int i = 0; i < UserManager.PlayerNumbers.Count; i++)
        {
            var player = m_userManager.GetPlayer((UserManager.PlayerNumber)i);
            // Example: if one player is targeted by another AI, that player is skipped; if two are
            // targeted, both count again and the owner picks the nearest player overall.
            if (alreadyTargettedPlayers.Count >= 2 || !alreadyTargettedPlayers.Contains(player))
            {
                if (player != null)
                {
                    if (player.PlayerControl.playerState == PlayerControl.PlayerState.Playing)
                    {
                        var distance = (Owner.transform.position - player.PlayerControl.transform.position).sqrMagnitude;
                        if (distance < smallestDistance)
                        {
                            smallestDistance = distance;
                            closestGuardable = player;
                        }
                    }
                }
            }
        }

        // Because the distance is squared, a player 12 units away (144) triggers a move and one 9
        // units away (81) does not.
        if (closestGuardable != null && smallestDistance > 100f)
        {
            var move = ScriptableObject.CreateInstance<MoveToPlayer>();
            if (move.SetTargetCheckReturnValue(closestGuardable.PlayerControl))
            {
                OutputBehaviour = move;
                return true;
            }
            else
            {
                // The MoveToPlayer instance whose target was rejected is destroyed here.
                UnityEngine.Object.Destroy(move);
            }
        }

        return false;
    }

    public override bool ShouldPushDecisionOverCurrentBehaviourType(AIBehaviour.Type behaviourType)
    {
        return behaviourType != AIBehaviour.Type.MoveToPlayer;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }

    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat4;
    }

    /// <summary>
    /// Each player appears once in the list even when several AI target them, and only each AI's
    /// current top behaviour is examined.
    /// </summary>
    private List<UserManager.Player> FindAlreadyTargetedPlayers()
    {
        var alreadyTargettedPlayers = new List<UserManager.Player>();
        foreach (var ai in AIManager.all_AI)
        {
            if (ai.ClassType != null && ai.ClassType.StartingType == ClassType.type.type5)
            {
                if (ai.BehaviourStack.CurrentBehaviourIsType<MoveToPlayer>())
                {
                    var move = ai.BehaviourStack.CurrentBehaviour() as MoveToPlayer;
                    if (move.Target != null)
                    {
                        var target = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, move.Target);
                        if (target != null && !alreadyTargettedPlayers.Contains(target))
                        {
                            alreadyTargettedPlayers.Add(target);
                        }
                    }
                }
                else if (ai.BehaviourStack.CurrentBehaviourIsType<CombatBehaviour>())
                {
                    var combatBehaviour = ai.BehaviourStack.CurrentBehaviour() as CombatBehaviour;
                    if (combatBehaviour.Target != null && combatBehaviour.Target.gameObject != null)
                    {
                        var target = m_userManager.GetPlayerFromGameObject(UserManager.PlayerKind.Any, combatBehaviour.Target.gameObject);
                        if (target != null && !alreadyTargettedPlayers.Contains(target))
                        {
                            alreadyTargettedPlayers.Add(target);
                        }
                    }
                }
            }
        }

        return alreadyTargettedPlayers;
    }
}
