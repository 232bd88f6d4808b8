using UnityEngine;

//
// Allows us to hook into a button press to start tutorial. We also need it for condition testing.
//

[AddComponentMenu("New Triggers/Targets/Tutorial/Tutorial Trigger Target")]

public class TutorialTriggerTarget : TriggerTarget
{
	/// <summary>
	/// Gets a reference to the tutorial controller
	/// </summary>
	private TutorialController m_tutorialController;

	#region MonoBehaviour
	protected override void Awake()
	{
		base.Awake();
		// Looked up once in Awake, so a TutorialController must already be in the scene at load.
		m_tutorialController = FindObjectOfType<TutorialController>();
	}
	#endregion

	override public void Activate(TriggerCollider.TriggerColliderState activator, TriggerCollider.ActivateReason reason, TriggerCondition conditionMet)
	{
		base.Activate(activator, reason, conditionMet);

		// Each activation toggles the tutorial, so a second activation switches it off again.
		m_tutorialController.TutorialActive = !m_tutorialController.TutorialActive;
	}

	public override void OnStayTriggerNonEmpty()
	{
		// nothing
	}

	public override bool SpecificShouldTrigger(TriggerCollider.TriggerColliderState triggerColliderState)
	{
		// Can trigger only inside the safe house.
		return Helpers.IsInSafeHouse();
	}
}
