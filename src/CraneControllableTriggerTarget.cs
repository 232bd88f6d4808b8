using UnityEngine;

/// <summary>
/// Hangs m_dropObject kinematic on the hook, turns the crane about Y with the X stick between 0 and
/// the end angle, and on Select releases the object to physics and becomes Consumed, so it can be
/// used only once.
/// </summary>
public class CraneControllableTriggerTarget : ControllableTriggerTarget
{
	public GameObject m_crane;
	public GameObject m_craneHookPoint;
	public GameObject m_dropObject;

	public float m_endingRotationDegrees = 90.0f;
	public float m_rotationSpeed = 30.0f;	// degrees/second
	
	private float m_currentRotation;
	private Transform m_dropObjectOldParent;

	private Rigidbody m_rigidBody;


	protected override void Start () 
    {
        base.Start();

		if( m_craneHookPoint != null && m_dropObject != null )
		{
			Transform hookpointTransform = m_craneHookPoint.transform;
			m_dropObject.transform.position = new Vector3( hookpointTransform.position.x, hookpointTransform.position.y, hookpointTransform.position.z );

			// The original parent is kept so that Drop can put the object back into its own
			// hierarchy.
			m_dropObjectOldParent = m_dropObject.transform.parent;						
			m_dropObject.transform.parent = m_craneHookPoint.transform;
			m_rigidBody = m_dropObject.GetComponent<Rigidbody>();
			if( m_rigidBody != null )
			{
				m_rigidBody.velocity = Vector3.zero;
				m_rigidBody.angularVelocity = Vector3.zero;
				// Kinematic, so the object follows the hook instead of falling while it is
				// parented.
				m_rigidBody.isKinematic = true;
			}
			else
				Debug.LogError("CraneTriggerAction drop object doesn't have a rigidbody on it. You'll need to add one for it to drop.", m_dropObject );
		}
	}

	override protected void OnActiveUpdate ()
	{
        if( m_crane == null || m_controllingCollider == null ) 
        {
			return;
		}
	
		float dropValue = m_controllingCollider.m_controls.GetValue(PlayerControls.ActionMapEntry.ControllableSelect, PlayerControls.ActionType.Pressed, PlayerControls.CallingContext.Detect );
		if( dropValue > 0 )
		{
			//Note: we rely on the PlayerControls code to make sure that these values can only be true once - i.e. the pressed action won't be true every frame etc.
			Drop();
		}
		else
		{
			//    --/--           |                  |        
			//     / |   ->        |  B      ->       |        A
			//     / |             |                 /        / 
			//     A  B           A                 / B      B
			//   E   C   D       C D      
			//
			// Could rotate that B the wrong way due to some overshooting - opting for rotating it back to its starting place (i.e. D, no movement would be done because we just made made the rotation 0 the frame started at E)
				
			float controllerValue = m_controllingCollider.m_controls.GetValue(PlayerControls.ActionMapEntry.ControllableMovementX, PlayerControls.ActionType.Held, PlayerControls.CallingContext.Detect );  
			float rotationThisFrame = controllerValue * m_rotationSpeed * Time.deltaTime;
			float possiblyNewRotation = m_currentRotation + rotationThisFrame;
				
			// Same clamp as the claw. For example, at 10 degrees with a step of minus 15, the step
			// becomes minus 10 and the crane stops at 0.
			if( m_endingRotationDegrees > 0 )
			{
				// we're rotating the cranks in a postive direction (to end at higher numbers)
				if( possiblyNewRotation > m_endingRotationDegrees )
				{
					// rotation this frame would have moved us past the end
					// rotationThisFrame		should now be how much to constrain the rotate by (based on the overshoot)
					rotationThisFrame = m_endingRotationDegrees - m_currentRotation;

				}
				else if( possiblyNewRotation < 0.0f )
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
					rotationThisFrame = -m_currentRotation;		// going to behave as though we rotated by this amount (i.e. rotate down from current rotation to 0
				}
				// if possiblyNewRotation is  between 0 and m_endingRotationDegrees then we were good to go no need to constrain
			}
			else
			{
				// mirror of above
				// i.e. our ending rotation is -90.0f (counter clockwise) so currentRotatiosn etc. should be a a lower number
				if( possiblyNewRotation < m_endingRotationDegrees )
				{
					// rotation this frame would have moved us past the end
					// rotationThisFrame		should now be how much to constrain the rotate by (based on the overshoot)
					rotationThisFrame = m_endingRotationDegrees - m_currentRotation;
				}
				else if( possiblyNewRotation > 0.0f )
				{
					rotationThisFrame = -m_currentRotation;		// going to behave as though we rotated by this amount (i.e. rotate down from current rotation to 0
				}
			}
			
			m_crane.transform.Rotate( Vector3.up, rotationThisFrame );
			m_currentRotation += rotationThisFrame;		
		}
	}

    override protected string GetLeftStickPromptText()
    {
        return "Rotate Crane";
    }

    override protected string GetCrossButtonPromptText()
    {
        return "Drop Car";
    }
    
	private void Drop()
	{
		if( m_controllableState != ControllableState.Active )
		{
			Debug.LogError("Crane told to drop while not in active state.");
		}
		
		if( m_dropObject != null )
		{
			m_dropObject.transform.parent = m_dropObjectOldParent;
			if( m_rigidBody != null )
			{
				// Turned back to dynamic and woken, so gravity acts on the object from this frame
				// on.
				m_rigidBody.isKinematic = false;
				m_rigidBody.WakeUp();
			}
		}

		MoveToState(ControllableState.Consumed);
	}
}
