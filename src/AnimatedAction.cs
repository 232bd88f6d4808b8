/*
 * Moves the AI at walking speed to a point, then stops, turns to face the point and holds the
 * pick-up animation for a set time before ending itself. InitCheckReturnValue stores the wait
 * time, the optional finish trigger and the optional kill check, and builds the path target; it
 * returns false when the target position can't be set. Each update first asks the optional
 * delegate whether to stop, then counts the wait down only while the AI is within one unit of the
 * target. Every way out goes through Kill, which ends the behaviour and clears both animation
 * parameters.
 */
using Pathfinding;
using UnityEngine;

public class AnimatedAction : AIBehaviour
{
    public delegate bool ShouldKillBehaviour(AnimatedAction behaviour);

    public enum Animation
    {
        None,
        Placeholder
    }

    // Public
    public AnimatedAction() : base(AIBehaviour.Type.AnimatedAction) { }

    /// <summary>
    /// Returns false without building a path when the target position is rejected, and the other
    /// fields are already stored by then.
    /// </summary>
    public bool InitCheckReturnValue(Vector3 position, Animation animation, float time, TriggerCollider triggerWhenFinished, ShouldKillBehaviour shouldKillBehaviour = null)
    {
        m_animationWaitTime = time;
        m_animationFinishedTrigger = triggerWhenFinished;
        m_shouldKillBehaviour = shouldKillBehaviour;

        m_targetSimpleNode = new SimpleNode();
        if (m_targetSimpleNode.SetTargetPositionCheckReturnValue(position))
        {
            PopulateTargetNodeList(m_targetSimpleNode);
            return true;
        }

        return false;
    }

    // Overridden
    public override eBehaviourIndicator BehaviourIndicator
    {
        get
        {
            return eBehaviourIndicator.None;
        }
    }

    public override StateOfMind GetStateOfMind()
    {
        return StateOfMind.Calm;
    }

    public override void TopOfStack()
    {
        base.TopOfStack();
        m_movementSpeed = AIManager.MovementSpeed.WalkingSpeed;
    }

    public override void LeavingTopOfStack()
    {
        base.LeavingTopOfStack();
        Kill();
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        base.ExecuteBehaviour(updateTime);
        // The delegate is asked before any movement or animation work, so it can end the behaviour
        // on any frame, even before the AI arrives.
        if (m_shouldKillBehaviour != null && m_shouldKillBehaviour(this))
        {
            Kill();
            return;
        }

        // If we are at the position, look at the target and start the animation
        if ((AIObj.transform.position - targetPos).sqrMagnitude < 1.0f)
        {
            // Stop
            m_movementSpeed = AIManager.MovementSpeed.Stationary;

            // Look at target
            AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.PickingUpItem, true);
            // The animation parameters are set again on every frame the AI is in range, not just
            // once on arrival.
            AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.PickUpHeight, 1);
            // Uses the AI's own height for the look point so it turns only around the vertical
            // axis and never tilts.
            AIObj.transform.LookAt(new Vector3(targetPos.x, AIObj.transform.position.y, targetPos.z));

            // Wait until animation end time
            m_animationWaitTime -= updateTime.deltaTime;
            // The countdown only runs while the AI is in range; for example, a time of 2.0 with
            // 0.5 per update fires after four updates at the spot.
            if (m_animationWaitTime <= 0)
            {
                if (m_animationFinishedTrigger != null)
                {
                    m_animationFinishedTrigger.ForceActivate();
                }
                // The trigger fires before Kill, and only when the wait runs out, not when the
                // delegate or leaving the stack ends the behaviour.
                Kill();
            }
        }
    }

    // Private
    private void Kill()
    {
        // Also called from LeavingTopOfStack, so the animation parameters are reset however the
        // behaviour ends.
        KillSelf();

        // Reset animation
        AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.PickingUpItem, false);
        AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.PickUpHeight, 0);
    }

    // Pseudo Get only
    public override AIManager.MovementSpeed GetMovementSpeed()  { return m_movementSpeed; }

    // Pseudo-override
    public override float GetMaxSpeedSlowdownRate()             { return float.MaxValue; }

    // Member variables
    private ShouldKillBehaviour m_shouldKillBehaviour;
    /// <summary>
    /// Holds the target position and is built fresh in each InitCheckReturnValue call.
    /// </summary>
    private SimpleNode m_targetSimpleNode;

    private TriggerCollider m_animationFinishedTrigger;
    /// <summary>
    /// Remaining seconds to hold the animation, reduced by deltaTime only while within one unit of
    /// the target.
    /// </summary>
    private float m_animationWaitTime;

    private AIManager.MovementSpeed m_movementSpeed;
}
