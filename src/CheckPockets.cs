/*
 * Reacts once when a responsibility stops being OK: it plays a check-pockets animation and camera
 * show, then, when the animation trigger comes, caches a threat event, drops the responsibility
 * and sets up a search. The state goes Ok, NoticedMissing, RespondedToMissing, so the reaction
 * starts once and finishes once. InitCheck must be called before the first update; a null
 * responsibility or one that is OK ends the behaviour with no reaction. If the behaviour leaves
 * the stack mid-animation, LeavingTopOfStack finishes the reaction so it is not lost.
 */
using UnityEngine;
using System;

public class CheckPockets : AIBehaviour
{
    public CheckPockets() : base(AIBehaviour.Type.CheckPockets) { }

	private enum State
	{
		Ok,
		NoticedMissing,
		RespondedToMissing,
	}

    /// <summary>
    /// Set by InitCheck; a null value makes the first update end the behaviour.
    /// </summary>
    private AIResponsibility m_responsibility;
    /// <summary>
    /// Starts at Ok in InitCheck and only moves forward.
    /// </summary>
    private State m_currentState;

    public void InitCheck(AIResponsibility responsibility)
    {
        m_responsibility = responsibility;

        m_currentState = State.Ok;
    }
	
	public override AIManager.MovementSpeed GetMovementSpeed(){return AIManager.MovementSpeed.WalkingSpeed;}
    public override StateOfMind GetStateOfMind() { return StateOfMind.Calm; }

    public override void LeavingTopOfStack()
    {
        base.LeavingTopOfStack();
		// Finishes the reaction if the animation trigger never came, but not if it has already
		// run.
		if (m_currentState == State.NoticedMissing)
		{
			EndBehaviourNoticedMissing();
		}
    }

    public override bool ShouldHeadLookAround()
    {
        return false;
    }
	
    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        if(m_responsibility == null)
        {
            KillSelf();
            return;
        }

        // Checked every frame, so the behaviour ends if the responsibility becomes OK while the
        // animation plays.
        if (m_responsibility.CheckIsResponsibilityOK())
        {
            KillSelf();
        }
        else
        {
            // The camera show and animation start only on the first not-OK frame.
            if (m_currentState == State.Ok)
            {
                CameraShow.Create(AIObj.gameObject, AIObj.VisionSenseTarget.Colliders, new float[1], 4.0f, 2.0f, CameraShow.CameraPullType.OnlyIfSingleLocalPlayer, GetPIPReason(), CameraShow.CameraShowPriority.Normal);
				// The animation int is reset to 0 in EndBehaviourNoticedMissing.
				AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, (int)GeneralInteraction.CheckPockets);
                m_currentState = State.NoticedMissing;
            }
        }

        base.ExecuteBehaviour(updateTime);
    }

	public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
	{
		base.AnimationTrigger(behaviourAnimation);
		// This animation event, sent partway through the check-pockets animation, finishes the
		// reaction.
		if (behaviourAnimation == BehaviourAnimationEnum.NoticedPickPocketed)
		{
			EndBehaviourNoticedMissing();
		}
	}

	private void EndBehaviourNoticedMissing()
	{
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0);

		GameObject responsibilityObj = m_responsibility.GetCheckGameObject();
		// The trigger component on the object picks the event: a custom threat uses its threat
		// points, otherwise its own threat event; with no component it falls back to
		// BeenPickPocketed with the check-pockets VO.
		GlobalThreatTrigger globalThreat = responsibilityObj.GetComponent<GlobalThreatTrigger>();
		if (globalThreat != null)
		{
			if (globalThreat.m_threatEvent == AIDirector.ThreatEvent.CustomThreat)
			{
				AIObj.AIThreatEventCache.CacheEventReport(new AIThreatEvent(new ObjectAIThreatId(responsibilityObj, true) , AIObj.gameObject, globalThreat.m_ThreatPoints, globalThreat.m_threatVO, responsibilityObj, AIObj.m_aiDirector));
			}
			else
			{
				AIObj.AIThreatEventCache.CacheEventReport(new AIThreatEvent(new ObjectAIThreatId(responsibilityObj, true), AIObj.gameObject, globalThreat.m_threatEvent, globalThreat.m_threatVO, responsibilityObj, AIObj.m_aiDirector));
			}
		}
		else
		{
			AIObj.AIThreatEventCache.CacheEventReport(new AIThreatEvent(new ObjectAIThreatId(responsibilityObj, true), AIObj.gameObject, AIDirector.ThreatEvent.BeenPickPocketed, VOManager.VO.CheckPockets, responsibilityObj, AIObj.m_aiDirector));
		}

		AIObj.RemoveResponsibility(m_responsibility);

		// AINormal AI get a good generic disposition or a local search; AINPC AI get a delayed
		// disposition change below; others get neither.
		if (AIObj is AINormal)
			StackParent.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearch(DispositionOptions.Disposition.SearchMap);
		else if (AIObj is AINPC)
		{
			//Wait a bit before searching map
			Instruct instructBehaviour = CreateInstance<Instruct>();
			SetNewDispositionBehaviour dispositionBehaviour = CreateInstance<SetNewDispositionBehaviour>();
			dispositionBehaviour.Init(DispositionOptions.Disposition.SearchMap);
			instructBehaviour.Init(dispositionBehaviour, Instruct.EndBehaviour.Nothing);
			// Adds an Instruct on the stack that sets a SearchMap disposition, so the change
			// happens after a delay.
			AIObj.BehaviourStack.AddToStackWithPreservation(this, instructBehaviour);
		}

		// Set before KillSelf so a later LeavingTopOfStack won't run this again.
		m_currentState = State.RespondedToMissing;
		KillSelf();
	}

    private LocalisationID GetPIPReason()
    {
        GameObject responsibilityObj = m_responsibility.GetCheckGameObject();
        GlobalThreatTrigger globalThreat = responsibilityObj.GetComponent<GlobalThreatTrigger>();
        // EMPTY_STRING means the component sets no reason, so the default check-pockets reason is
        // used.
        if (globalThreat != null && globalThreat.CameraShowReason != LocalisationID.EMPTY_STRING)
        {
            return globalThreat.CameraShowReason;
        }
        
        return LocalisationID.PIPREASON_CHECK_POCKETS;
    }
}
