/*
 * Moves an AI to a target object, plays one interaction animation there, and then ends. Each
 * AnimationType carries an InteractAnimInfo attribute, read through AnimationTypeCache and
 * EnumHelpers.GetAttribute, that gives the animator value, a display name and an exit-time flag.
 * Callers set animationType and m_TargetPosition before Start. Start fills the target node and
 * disables path finding under a key. ExecuteBehaviour waits until the AI is near the target, then
 * sets the GeneralInteraction animator int and turns the AI toward the target's forward direction
 * for a fixed time before resetting the int. Exit-time types can instead end early on the
 * ButtonPressed animation event. LeavingTopOfStack undoes the animation, path finding and sound,
 * and ends the behaviour.
 */
using System;
using UnityEngine;

public class TriggerActionAnimation : AIBehaviour
{
    /// <summary>
    /// animValue is written to the GeneralInteraction animator int. When exitTime is true, the
    /// ButtonPressed animation event ends the behaviour.
    /// </summary>
    public class InteractAnimInfo : Attribute
    {
        public int animValue
        {
            get; private set;
        }
        public string animInteractName
        {
            get; private set;
        }

        public bool exitTime
        {
            get; private set;
        }

        public InteractAnimInfo(int AnimationValue, string AnimationInteractName, bool ExitTime)
        {
            animValue = AnimationValue;
            animInteractName = AnimationInteractName;
            exitTime = ExitTime;
        }
    }

    /// <summary>
    /// The enum's own implicit values 0 to 3 index the cache, while the animator value is the
    /// separate attribute number. For example, ButtonPressLow is index 3 but sends 7.
    /// </summary>
    public enum AnimationType
    {
        [InteractAnimInfo(1, "Keyboard Typing", false)]
        KeyboardTyping,

        [InteractAnimInfo(2, "Keypad Touch", false)]
        Keypadtouch,

        [InteractAnimInfo(3, "Button Press", true)]
        ButtonPress,

        //Set the number to whatever your desired interaction is. Set false/ true as whether or not there is an exit time for your animation
        [InteractAnimInfo(7, "Button Press Low", true)]
        ButtonPressLow,
    }

    public static EnumCacheContiguous<AnimationType> AnimationTypeCache = new EnumCacheContiguous<AnimationType>();

    /// <summary>
    /// Any lookup failure is logged and returns 0, the same value used to clear GeneralInteraction,
    /// so no interaction plays.
    /// </summary>
    private int GetAnimInteractValue(AnimationType Interaction)
    {
        int returnValue;
        try
        {
            System.Enum enum0 = AnimationTypeCache.Get((int)Interaction);
            returnValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enum0).animValue;
        }
        catch (System.Exception exception)
        {
            Debug.LogException(exception);
            returnValue = 0;
        }

        return returnValue;
    }

    /// <summary>
    /// Returns an empty string when the lookup fails.
    /// </summary>
    private string GetAnimInteractName(AnimationType Interaction)
    {
        string ReturnValue;
        try
        {
            System.Enum enum0 = AnimationTypeCache.Get((int)Interaction);
            ReturnValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enum0).animInteractName;
        }
        catch (System.Exception exception)
        {
            Debug.LogException(exception);
            ReturnValue = string.Empty;
        }

        return ReturnValue;
    }

    /// <summary>
    /// Returns false on failure, so that type then ends only through the loop timer.
    /// </summary>
    private bool GetAnimationExitTimeValue(AnimationType Interaction)
    {
        bool ReturnValue;
        try
        {
            System.Enum enum0 = AnimationTypeCache.Get((int)Interaction);
            ReturnValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enum0).exitTime;
        }
        catch (System.Exception exception)
        {
            Debug.LogException(exception);
            ReturnValue = false;
        }

        return ReturnValue;
    }

    private AnimationType m_AnimationType;

    public AnimationType animationType
    {
        get { return m_AnimationType; }
        set { m_AnimationType = value; }
    }
    public GameObject m_TargetPosition { get; set; }

    private SimpleNode m_targetSimpleNode;
    private bool m_AnimationSet = false;
    /// <summary>
    /// Seconds spent turning toward the target after the animation is triggered, before the
    /// behaviour ends.
    /// </summary>
    private float m_AnimationLoopTime = 4f;
    private float m_AnimationLooptimer = 0f;
    /// <summary>
    /// Multiplied by the frame delta to give the per-frame slerp fraction.
    /// </summary>
    private float m_RotateToSeatDirSpeed = 3f;
    private bool m_pathFindingDisabled;
    private int m_pathFindingDisabledKey;
    /// <summary>
    /// Passed to Play to receive the playing sound, so LeavingTopOfStack can stop it.
    /// </summary>
    private AudioClipInstance m_audioClipInstance = new AudioClipInstance();

    public TriggerActionAnimation()
        : base(Type.TriggerActionAnimation)
    {
    }

    /// <summary>
    /// Walks every index from 0 to the value count minus 1, reading each attribute. The values read
    /// are not kept, so the loop only puts each index through Get and GetAttribute once.
    /// </summary>
    public static void PrePopulateAnimationTypeCache()
    {
        int num = Enum.GetValues(typeof(AnimationType)).Length;
        for (int i = 0; i < num; i++)
        {
            System.Enum enum0 = AnimationTypeCache.Get(i);
            int animationValue = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enum0).animValue;
            string animationInteractName = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enum0).animInteractName;
            bool AnimExitTime = EnumHelpers.GetAttribute<InteractAnimInfo>(ref enum0).exitTime;
        }
    }

    public override void Start()
    {
        base.Start();
        m_targetSimpleNode = new SimpleNode();
        // m_TargetPosition must be set by now. The node list is filled only when the position is
        // accepted.
        if (m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_TargetPosition.transform.position))
        {
            PopulateTargetNodeList(m_targetSimpleNode);
        }

        // The flag and key together make LeavingTopOfStack re-enable path finding only once.
        if (!m_pathFindingDisabled)
        {
            m_pathFindingDisabledKey = AIObj.DisablePathFinding("Trigger action animation");
            m_pathFindingDisabled = true;
        }
    }

    public override void LeavingTopOfStack()
    {
        base.LeavingTopOfStack();
        AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0, false);

        //if AI was stopped, then enable their pathfinding again now
        if (m_pathFindingDisabled)
        {
            AIObj.EnablePathFinding(m_pathFindingDisabledKey);
            m_pathFindingDisabled = false;
        }
        if (m_audioClipInstance != null && m_audioClipInstance.Valid)
        {
            audio_Manager.Stop(m_audioClipInstance, false);
        }
        KillSelf();
    }

    public override AIManager.MovementSpeed GetMovementSpeed()
    {
        return AIManager.MovementSpeed.WalkingSpeed;
    }

    public override float GetMaxSpeedSlowdownRate()
    {
        return float.MaxValue;
    }

    public override AIBehaviour.StateOfMind GetStateOfMind()
    {
        return AIObj.stateOfMind;
    }

    public override AI.VisionConeType GetVisionConeType()
    {
        return AI.VisionConeType.Preoccupied;
    }

    public override void ExecuteBehaviour(UpdateTime updateTime)
    {
        base.ExecuteBehaviour(updateTime);

        if (!m_AnimationSet)
        {
            // Waits until the AI is within a 1-unit margin of the target node's stopping distance.
            if (IsAlmostAtStoppingDistance(targetPos, 1f))
            {
                //if all is fine, trigger the animation
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, GetAnimInteractValue(m_AnimationType), false);

                if (m_AnimationType == AnimationType.KeyboardTyping || m_AnimationType == AnimationType.Keypadtouch)
                {
                    // Only the typing and keypad types play the machine sound, positioned on the
                    // AI's own object.
                    audio_Manager.Play("Int_Machines", AudioManager.Category.SFX, false, PooledObject<AudioLocation>.GetInstance().Construct(AIObj.gameObject, false, -1f, 2f, false, true, false), false, m_audioClipInstance, null, 1f, 1f, null, 0);
                }

                m_AnimationSet = true;
            }
        }

        else
        {
            // For example, at 60 frames per second the 4-second turn phase lasts about 240 frames.
            if (m_AnimationLooptimer < m_AnimationLoopTime)
            {
                //Slerp guard to look at his seat's forward direction
                m_AnimationLooptimer += updateTime.deltaTime;
                Quaternion targetDirection = Quaternion.LookRotation(m_TargetPosition.transform.forward);

                // Smoothly rotate towards the target point.
                Quaternion curQ = Quaternion.Slerp(AIObj.transform.rotation, targetDirection, updateTime.deltaTime * m_RotateToSeatDirSpeed);

                AIObj.transform.rotation = curQ;
            }

            else
            {
                // When the timer runs out, the behaviour ends whatever the exit-time flag says.
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0, false);
                KillSelf();
            }
        }
    }

    public override void AnimationTrigger(BehaviourAnimationEnum behaviourAnimation)
    {
        base.AnimationTrigger(behaviourAnimation);

        if (behaviourAnimation == BehaviourAnimationEnum.ButtonPressed)
        {
            // Only ButtonPress and ButtonPressLow end here. Typing and keypad ignore the event and
            // wait for the timer.
            if (GetAnimationExitTimeValue(m_AnimationType))
            {
                AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.GeneralInteraction, 0, false);

                //Force the AI's rotation to that of the seat
                AIObj.transform.rotation = m_TargetPosition.transform.rotation;

                KillSelf();
            }
        }
    }
}
