/*
 * Runs once: on reaching the top of the stack it passes the disposition given to Init, with a long
 * local search duration, to the stack's disposition behaviour, then kills itself.
 */
using UnityEngine;

public class SetNewDispositionBehaviour : AIBehaviour
{
	DispositionOptions.Disposition m_newDisposition;
	
	public SetNewDispositionBehaviour()
		: base(Type.SetNewDispositionBehaviour)
	{}
	
	public void Init(DispositionOptions.Disposition newDisposition)
	{
		m_newDisposition = newDisposition;
	}
	
	public override void TopOfStack()
	{
		base.TopOfStack();
		
		StackParent.dispositionBehaviour.EnsureGoodGenericDispositionOrLocalSearch(m_newDisposition, LocalSearch.Duration.Long, null);
		KillSelf();
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed()
	{
		return AIManager.MovementSpeed.WalkingSpeed;
	}
	
	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		// Keeps the AI's current state of mind rather than setting one.
		return AIObj.stateOfMind;
	}
	
}
