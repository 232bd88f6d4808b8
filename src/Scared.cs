/*
 * Makes an AI play a scared animation for a set time once it reaches the top of its behaviour
 * stack, then run toward the nearest object tagged as an escape node. TopOfStack sets the speed to
 * stationary, loads the escape nodes on first use and places the target node at the AI's own
 * position. ExecuteBehaviour counts scared_Timer up to scared_Time, then switches to running speed
 * and retargets toward the closest escape node each tick. After the scared phase it pushes an
 * Instruct that wraps an Investigate, at most once per instance. Any failure to place a target
 * ends the behaviour through KillSelf.
 */
using UnityEngine;

public class Scared : AIBehaviour
{
	/// <summary>
	/// Seconds spent scared so far, compared against scared_Time on every tick.
	/// </summary>
	float scared_Timer = 0;
	/// <summary>
	/// Length of the scared phase in seconds, overridable through ScaredTime.
	/// </summary>
	float scared_Time = 3;
	/// <summary>
	/// Filled the first time TopOfStack finds it null, and reused after that.
	/// </summary>
	GameObject[] escape_Nodes;
	SimpleNode m_targetSimpleNode;
	GameObject m_targetNode;
	
	/// <summary>
	/// Set once an Instruct has been pushed, so help is fetched at most once.
	/// </summary>
	bool instructedComplete = false;
	
	/// <summary>
	/// Stays Stationary while scared and becomes RunningSpeed once the timer runs out.
	/// </summary>
	AIManager.MovementSpeed m_movementSpeed = AIManager.MovementSpeed.Stationary;
	
	public Scared()
		: base(Type.Scared)
	{
	}
	
	public float ScaredTime{
		set{
			scared_Time = value;
		}
	}
	
	public override AIBehaviour.eBehaviourIndicator BehaviourIndicator
	{
		get { return AIBehaviour.eBehaviourIndicator.Scared; }
	}
	
	public override AIBehaviour.StateOfMind GetStateOfMind()
	{
		return AIBehaviour.StateOfMind.Scared;
	}
	
	// Use this for initialization
	public override void TopOfStack(){
		base.TopOfStack();
		
		m_movementSpeed = AIManager.MovementSpeed.Stationary;
		
		if(escape_Nodes == null){
			GetEscapeNodes();
		}
		
		// Clearing this makes the first tick after the timer treat the closest escape node as new
		// and retarget the SimpleNode.
		m_targetNode = null;
		m_targetSimpleNode = new SimpleNode();
		// The target starts at the AI's own position, so there is nowhere to move while the scared
		// animation plays.
		if(m_targetSimpleNode.SetTargetPositionCheckReturnValue(AIObj.transform.position, true))
		{
			PopulateTargetNodeList(m_targetSimpleNode, false);
		}else
		{
			Debug.LogWarning("Can't set initial position so killing scared", AIObj);
			KillSelf();
		}
		
	}

	public override AIManager.MovementSpeed GetMovementSpeed(){
		return m_movementSpeed;
	}
	
	public override void LeavingTopOfStack(){

		
		base.LeavingTopOfStack();
		// Both parameters are cleared so the scared pose does not carry over into the next
		// behaviour.
		AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.Scared,false);
		AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.ThreatenReaction,0);
	}
	
	public override void ExecuteBehaviour(UpdateTime updateTime){
		
		if(scared_Timer < scared_Time){
			scared_Timer += updateTime.deltaTime;
			AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.Scared,true);
		}else{
			
			AIObj.AnimatedObjComponent.SetAnimationBool(AnimationID.Scared,false);	
			AIObj.AnimatedObjComponent.SetAnimationInt(AnimationID.ThreatenReaction, 0);
			
			m_movementSpeed = AIManager.MovementSpeed.RunningSpeed;
			
			// The closest node is recomputed on every tick, but the SimpleNode is only retargeted
			// when that node changes.
			GameObject closestNode = GetClosestObject(escape_Nodes);
			if(closestNode != null){	
				if(closestNode != m_targetNode){
					m_targetNode = closestNode;
					if(!m_targetSimpleNode.SetTargetPositionCheckReturnValue(m_targetNode.transform.position, true))
					{
						Debug.LogWarning("Target node is not in a good position so killing scared behaviour", m_targetNode);
						KillSelf();
						return;
					}
				}
			}else{
				Debug.LogWarning("Don't have an escape node to escape to so killing scared behaviour", AIObj);
				KillSelf();
				return;
			}
			
			// This is skipped while an Instruct is already on the stack or after one has been
			// pushed.
			if(!AIObj.BehaviourStack.BehaviourTypeInStack<Instruct>() && !instructedComplete){
				
				Investigate investigate = ScriptableObject.CreateInstance<Investigate>();
				// The Investigate targets the AI's current position. If it fails to initialise, it
				// is destroyed and the behaviour ends.
				if (investigate.InitCheckReturnValue(AIObj.transform.position, Investigate.SearchType.MoveToTarget, Investigate.EndBehaviour.LocalSearch, 1.5f, Investigate.Reason.Instructed))
				{
					Instruct instruct = ScriptableObject.CreateInstance<Instruct>();
					instruct.Init(investigate, Instruct.EndBehaviour.Nothing);
					AIObj.BehaviourStack.AddToStackWithoutPreservation(instruct);
					instructedComplete = true;
				}else
				{
					Destroy(investigate);
					Debug.LogWarning("Not fetching a guard to help as we failed to initialise an investigate behaviour", AIObj);
					KillSelf();
				}
			}
		}
		
		base.ExecuteBehaviour(updateTime);
	}
	
	void GetEscapeNodes(){
		// Every object tagged EscapeNode is kept, including nodes that fail the graph check below.
		escape_Nodes = GameObject.FindGameObjectsWithTag("EscapeNode");
		
		foreach(GameObject node in escape_Nodes){
			if(AstarPath.active != null)
			{
				Pathfinding.NNInfo info = AstarPath.active.GetNearest(node.transform.position);
				// The node's x and z are paired with the clamped point's y, so height is ignored.
				// Example: node (3,5,4) and clamped point (0,1,0) give (-3,0,-4), a squared
				// distance of 25.
				float dist = (info.clampedPosition - new Vector3(node.transform.position.x, info.clampedPosition.y, node.transform.position.z)).sqrMagnitude;
				if(dist > StoppingDistClose) {
					Debug.LogError("This node is not on the nav mesh! Cannot escape/Flee/scared!", node);
				}
			}
		}
	}
}
