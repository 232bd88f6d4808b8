/*
 * Starts a conversation between two calm AI who stand close together on nearly flat ground, with
 * the owner as the transmitter. Each instance keeps a cooldown timer. The timer grows by the frame
 * delta on each check while the owner has senses, and it is reset to zero whenever the owner is
 * already conversing or blocked. It must reach 40 seconds on both the owner and the chosen partner
 * before a conversation can start. Partners are taken from the sensed objects in order, and the
 * first one that passes every test is used. The conversation type comes from a random roll, and
 * jokes are possible only above level tier zero.
 */
using UnityEngine;

public class SeenAIInteract : DecisionBase
{
    /// <summary>
    /// Percent bands on a 0 to 100 roll: above tier 0, jokes take the first 10 and arguments the
    /// next 30.
    /// </summary>
    private const float kPercentageChanceJoke = 10f;
    private const float kPercentageChanceArgue = 30f;
    /// <summary>
    /// This is a squared distance, so partners must be within 2.5 units.
    /// </summary>
    private const float kMinSquareDistanceToConverse = 6.25f;

    private float m_chanceCooldownTimer;
    private float m_chanceTimeCooldown = 40f;
    private BasicRand m_random;

    /// <summary>
    /// Both ground normals must have a y value above this, which means the ground tilt must be
    /// under about 11.5 degrees.
    /// </summary>
    private float m_interactionNormalYMinValue = 0.98f;

    public SeenAIInteract() : base() { }

    public override void Start()
    {
        base.Start();
        m_random = Owner.CreateRand();
        // Starting the timer at the full cooldown lets the first conversation happen without a
        // 40-second wait.
        m_chanceCooldownTimer = m_chanceTimeCooldown;
    }

    public override void UpdateDecision(UpdateTime updateTime)
    {
        if (AlreadyInConversationOrPreventingBehaviour(Owner))
        {
            // Because the timer is reset here, the 40-second wait begins only after a conversation
            // or blocking behaviour has ended.
            m_chanceCooldownTimer = 0f;
        }
    }

    protected override bool ConditionsSatisfied(SensedObject[] sensedObjects, int numSensedObjects, UpdateTime updateTime)
    {
        if (Owner.Senses != null)
        {
            // The timer advances only while the owner has senses, because this line is inside that
            // check.
            m_chanceCooldownTimer += updateTime.deltaTime;

            if (m_chanceCooldownTimer >= m_chanceTimeCooldown && Owner.stateOfMind == AIBehaviour.StateOfMind.Calm)
            {
                if (!AlreadyInConversationOrPreventingBehaviour(Owner))
                {
                    for (int i = 0; i < numSensedObjects; i++)
                    {
                        SensedObject s = sensedObjects[i];

                        // Null entries and sensed objects that are not AI are skipped.
                        AINormal aiNormal = s == null ? null : MovingEntity.GetAINormal(s.GetGameObject());
                        if (aiNormal != null)
                        {
                            if (aiNormal.IsConsciousNotStunned())
                            {
                                if (aiNormal.stateOfMind == AIBehaviour.StateOfMind.Calm)
                                {
                                    if (!AlreadyInConversationOrPreventingBehaviour(aiNormal))
                                    {
                                        // The partner must have its own SeenAIInteract with a
                                        // finished cooldown; an AI without that decision never
                                        // qualifies.
                                        if (ConversationCooldownIsOver(aiNormal))
                                        {
                                            var squareDist = (aiNormal.transform.position - Owner.transform.position).sqrMagnitude;
                                            if (squareDist <= kMinSquareDistanceToConverse)
                                            {
                                                // Both AI must be standing on a collider, and both
                                                // must pass the flat-ground test below.
                                                if (Owner.groundInfo.collider != null)
                                                {
                                                    if (aiNormal.groundInfo.collider != null)
                                                    {
                                                        if (Owner.groundInfo.normal.y > m_interactionNormalYMinValue)
                                                        {
                                                            if (aiNormal.groundInfo.normal.y > m_interactionNormalYMinValue)
                                                            {
                                                                // Resetting the owner's timer here prevents a new
                                                                // conversation from starting on the very next check.
                                                                m_chanceCooldownTimer = 0f;

                                                                var interDecision = ScriptableObject.CreateInstance<InteractingWithAI>();
                                                                interDecision.m_InteractingAI = aiNormal;
                                                                interDecision.CurrentInteractionStatus = InteractingWithAI.InteractionStatus.Transimitter;

                                                                // Example above tier 0: a roll of 7 gives a joke, 25
                                                                // gives an argument and 60 gives talk. At tier 0, a
                                                                // roll of 25 gives an argument and 35 gives talk.
                                                                float rand = m_random.Range(0.0f, 100.0f);
                                                                if (LevelData.levelTier > 0)
                                                                {
                                                                    if (rand <= kPercentageChanceJoke)
                                                                    {
                                                                        interDecision.InteractionType = InteractingWithAI.InteractType.JokeInteract;
                                                                    }
                                                                    else if (rand <= kPercentageChanceJoke + kPercentageChanceArgue)
                                                                    {
                                                                        interDecision.InteractionType = InteractingWithAI.InteractType.ArgueInteract;
                                                                    }
                                                                    else
                                                                    {
                                                                        interDecision.InteractionType = InteractingWithAI.InteractType.TalkInteract;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    interDecision.InteractionType = rand <= kPercentageChanceArgue ? InteractingWithAI.InteractType.ArgueInteract : InteractingWithAI.InteractType.TalkInteract;
                                                                }

                                                                OutputBehaviour = interDecision;
                                                                return true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
        return false;
    }

    private bool AlreadyInConversationOrPreventingBehaviour(AI ai)
    {
        // Any of these three behaviours on top of the stack, or a live interact request, blocks a
        // new conversation.
        if (ai.BehaviourStack.CurrentBehaviourIsType<InteractingWithAI>() || ai.BehaviourStack.CurrentBehaviourIsType<CheckOnResponsibility>() || ai.BehaviourStack.CurrentBehaviourIsType<CheckPockets>())
        {
            return true;
        }

        var interactRequested = ai.DecisionManager.GetDecisionOfType<InteractRequested>();
        // ActionRequested also clears requests older than one second as a side effect.
        if (interactRequested != null && interactRequested.ActionRequested)
        {
            return true;
        }

        return false;
    }

    private bool ConversationCooldownIsOver(AI ai)
    {
        var seenAIInteractDecision = ai.DecisionManager.GetDecisionOfType<SeenAIInteract>();
        // Reads the partner's timer directly and compares it against the owner's cooldown length.
        return seenAIInteractDecision != null && seenAIInteractDecision.m_chanceCooldownTimer >= m_chanceTimeCooldown;
    }

    public override AIDirector.ThreatLevel GetMinAllowedThreatLevel()
    {
        return AIDirector.ThreatLevel.Threat1;
    }

    public override AIDirector.ThreatLevel GetMaxAllowedThreatLevel()
    {
        // Both bounds are Threat1, so this decision is allowed only at that single threat level.
        return AIDirector.ThreatLevel.Threat1;
    }
}
