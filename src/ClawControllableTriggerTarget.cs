using UnityEngine;

/// <summary>
/// Turns the targets about their local Z by the Y stick, held between 0 and
/// m_endingRotationDegrees. A Select press returns control. For example, with speed 30 and
/// deltaTime 0.5 at a current rotation of 80 and end 90, the raw step of 15 is cut to 10.
/// </summary>
public class ClawControllableTriggerTarget : ControllableTriggerTarget
{
    public float m_endingRotationDegrees = 90.0f;
    public float m_rotationSpeed = 30.0f;    // degrees/second

    private float m_currentRotation;

    override protected void OnActiveUpdate()
    {
        if (m_targets == null || m_targets.Length == 0 || m_controllingCollider == null)
        {
            return;
        }

        float rotationPercentageForFrame = m_controllingCollider.m_controls.GetValue(PlayerControls.ActionMapEntry.ControllableSelect, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect);
        // The Select press is checked first, so a frame that stops applies no rotation.
        if (rotationPercentageForFrame > 0)
        {
            //Note: we rely on the PlayerControls code to make sure that these values can only be true once - i.e. the pressed action won't be true every frame etc.
            Stop();
        }
        else
        {
            //    --/--           |                  |        
            //     / |   ->        |  B      ->       |        A
            //     / |             |                 /        / 
            //     A  B           A                 / B      B
            //   E   C   D       C D      
            //
            // Could rotate that B the wrong way due to some overshooting - opting for rotating it back to its starting place (i.e. D, no movement would be done because we just make made the rotation 0 the frame started at E)

            float controllerValue = m_controllingCollider.m_controls.GetValue(PlayerControls.ActionMapEntry.ControllableMovementY, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect);
            float rotationThisFrame = controllerValue * m_rotationSpeed * Time.deltaTime;
            float possiblyNewRotation = m_currentRotation + rotationThisFrame;

            // The angle is clamped to the range from 0 to the end angle in either sign. A negative
            // end angle swaps which bound is checked first.
            if (m_endingRotationDegrees > 0)
            {
                // we're rotating the cranks in a postive direction (to end at higher numbers)
                if (possiblyNewRotation > m_endingRotationDegrees)
                {
                    // rotation this frame would have moved us past the end
                    // rotationThisFrame        should now be how much to constrain the rotate by (based on the overshoot)
                    rotationThisFrame = m_endingRotationDegrees - m_currentRotation;
                }
                else if (possiblyNewRotation < 0.0f)
                {
                    // This can happen if the rotation speed is so high that we over-shoot by more than the angle we're rotating
                    // i.e. if we were rotating straight down (0,-1,0), at 35 degrees and the rotation speed was 80
                    //       (0,-1,0) 
                    //        / ^
                    //       /  |              -- K
                    //      /35 |              --/-
                    //     ----->               / rotation speed 
                    //  rot axis                                      -> now rotating positively!!!
                    //
                    //  -rot speed/degrees around that would be -1.61803399 - big enough that we'll enter the negative degrees and want to constrain
                    // this precludes us from moving backwards but rotation speeds should be high enough that people won't notice
                    rotationThisFrame = -m_currentRotation;     // going to behave as though we rotated by this amount (i.e. rotate down from current rotation to 0
                }
                // if possiblyNewRotation is  between 0 and m_endingRotationDegrees then we were good to go no need to constrain
            }
            else
            {
                // mirror of above
                // i.e. our ending rotation is -90.0f (counter clockwise) so currentRotatiosn etc. should be a a lower number
                if (possiblyNewRotation < m_endingRotationDegrees)
                {
                    // rotation this frame would have moved us past the end
                    // rotationThisFrame        should now be how much to constrain the rotate by (based on the overshoot)
                    rotationThisFrame = m_endingRotationDegrees - m_currentRotation;
                }
                else if (possiblyNewRotation > 0.0f)
                {
                    rotationThisFrame = -m_currentRotation;     // going to behave as though we rotated by this amount (i.e. rotate down from current rotation to 0
                }
            }

            foreach (GameObject target in m_targets)
            {
                target.transform.Rotate(Vector3.forward, rotationThisFrame);
            }

            // The total is tracked in this field rather than read back from the transform, so the
            // clamp assumes nothing else rotates the targets.
            m_currentRotation += rotationThisFrame;
        }
    }

    override protected string GetLeftStickPromptText()
    {
        return "Raise/Lower Claw";
    }

    override protected string GetCrossButtonPromptText()
    {
        return "Stop";
    }

    /// <summary>
    /// Goes back to Inactive, so the trigger can be used again.
    /// </summary>
    private void Stop()
    {
        if (m_controllableState != ControllableState.Active)
        {
            Debug.LogError("Crane told to stop while not in active state.");
        }

        MoveToState(ControllableState.Inactive);
    }
}
