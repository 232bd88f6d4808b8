/*
 * A stationary suspicious behaviour that plays a sound-reaction animation whenever it reaches the
 * top of the stack. It ends itself when a reaction or Invalid animation trigger arrives, or when
 * it leaves the top of the stack.
 */
using UnityEngine;

public class InvestigateReactOnly : AIBehaviour
{
  //------------------------
  // Creation
  //------------------------
  public InvestigateReactOnly()
    : base(AIBehaviour.Type.LookAtInvestigateTarget)
  {
  }
  
  //------------------------
  // Functions
  //------------------------
  public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
  {
    get
    {
      return AIBehaviour.eBehaviourIndicator.Suspicious;
    }
  }
  
  public override AIBehaviour.StateOfMind GetStateOfMind()
  {
    return AIBehaviour.StateOfMind.Suspicious;
  }

  public override AIManager.MovementSpeed GetMovementSpeed()
  {
    return AIManager.MovementSpeed.Stationary;
  }

  public override bool ShouldHeadLookAround()
  {
    return false;
  }

  public override void Start()
  {
    base.Start();
  }

  public override void TopOfStack()
  {
    base.TopOfStack();
    
    PlaySoundReactionAnimation();
  }

  public override void LeavingTopOfStack()
  {
    base.LeavingTopOfStack();
    
    // Being covered by another behaviour ends this one, so it never resumes.
    KillSelf();
  }

  public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
  {
    base.AnimationTrigger(behaviourAnimation);
    
    // Either reaction type ends it, whichever was played.
    if ((behaviourAnimation == BehaviourAnimationEnum.HeardSomethingReaction) ||
        (behaviourAnimation == BehaviourAnimationEnum.SeenSomethingReaction) ||
        (behaviourAnimation == BehaviourAnimationEnum.Invalid))
    {
      KillSelf();
    }
  }
}
