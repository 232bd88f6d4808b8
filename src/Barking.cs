/*
 * Keeps the AI facing Target and sends a "Barking" message up its hierarchy each update while it
 * is almost at stopping distance; once it is not, it sends false and ends itself. Target must be
 * set before the first update because it is read without a check.
 */
using UnityEngine;

public class Barking : AIBehaviour
{
	public Barking() : base(AIBehaviour.Type.Barking) {}

    public GameObject Target {get{return m_Target;} set{m_Target=value;}}
    private GameObject m_Target = null;
	
    public override void Start()
    {
        // Sends true at start so listeners begin barking before the first update.
        AIObj.SendMessageUpwards("Barking", true, SendMessageOptions.DontRequireReceiver);
        base.Start();
    }
	
	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if(IsAlmostAtStoppingDistance(Target.transform.position))
        {
            AIObj.SendMessageUpwards("Barking", true, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            AIObj.SendMessageUpwards("Barking", false, SendMessageOptions.DontRequireReceiver);
            KillSelf();
        }
        // Still faces the target on the frame the behaviour ends.
        AIObj.transform.LookAt(Target.transform.position);
        base.ExecuteBehaviour(updateTime);
	}
	
	public override AIManager.MovementSpeed GetMovementSpeed() {return AIManager.MovementSpeed.WalkingSpeed;}
    public override StateOfMind GetStateOfMind() { return StateOfMind.Agro; }
}
