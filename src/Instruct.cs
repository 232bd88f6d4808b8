/*
 * Makes an AI run to the nearest suitable other AI, measured by path length, push a supplied
 * behaviour onto that AI's stack, and then end, optionally fleeing. Init must supply the
 * instruction before Start runs. Start launches a coroutine on the AI that repeats the search
 * every RepeatSearchTime seconds, and its callback fills m_target and sets m_searched.
 * ExecuteBehaviour waits for the first search to complete, follows the target, and on arrival
 * transfers local knowledge and hands over the instruction. Each ending path in this class goes
 * through Kill, which applies the chosen end behaviour before KillSelf.
 */
using UnityEngine;
using System.Collections;

public class Instruct : AIBehaviour
{
	public enum EndBehaviour
	{
		Nothing,
		Flee
	};

	AIBehaviour m_instruction;
	AI m_target = null;
	SimpleNode m_targetSimpleNode;
	bool m_searched = false;
	IEnumerator m_coroutine = null;
	public float RepeatSearchTime = 2.0f; // find new nearest guard after this many seconds
	EndBehaviour m_endBehaviour = EndBehaviour.Nothing;

	public Instruct() : base(Type.Instruct) {}

	public void Init( AIBehaviour instruction, EndBehaviour endBehaviour = EndBehaviour.Nothing )
	{
		m_instruction = instruction;
		m_endBehaviour = endBehaviour;
	}

	public override eBehaviourIndicator BehaviourIndicator
    {
        get { return eBehaviourIndicator.Scared; }
    }

	public override void Start()
	{
		base.Start();
		// Without a manager or an AI object no search runs, so m_searched is set at once; with no
		// target, the first ExecuteBehaviour then ends the behaviour.
		if(m_AiManager && AIObj != null)
		{	m_coroutine = RepeatFindNearestGuard();
			AIObj.StartCoroutine(m_coroutine);
		}
		else
		{	m_searched = true;
		}

		// The node starts at the AI's own position and is re-aimed at the chosen target on each
		// update once a target exists.
		if(m_targetSimpleNode == null)
		{	m_targetSimpleNode = new SimpleNode();
			if(m_targetSimpleNode.SetTargetPositionCheckReturnValue( AIObj.transform.position, true))
			{	PopulateTargetNodeList(m_targetSimpleNode, true, -1);
			}
			else
			{	Debug.LogWarning("Not doing instruct as target position is bad", AIObj);
				Kill();
			}
		}

	}

	private bool FindNearestGuardTest(AI ai)
	{
		bool accept = false;

		// Rejects null, the AI itself, and inactive objects before looking at class types.
		if(ai != null && ai.gameObject != AIObj.gameObject && ai.gameObject.activeInHierarchy == true)
		{
			ClassType otherClassType = ai.ClassType;
			ClassType thisClassType = AIObj.ClassType;
			// The implicit bool on ai checks that the Unity object is still alive; the candidate
			// must also be conscious and not stunned.
			if(otherClassType != null && ai && ai.IsConsciousNotStunned())
			{
				if(thisClassType == null)
				{
					// anyone will do
					accept = true;
				}
				else // only want other types
				if(thisClassType.StartingType == ClassType.type.type1 && otherClassType.StartingType == ClassType.type.type2)
				{
					// When this AI has a class type, only the pairing of this AI starting as type1
					// with the other starting as type2 is accepted; every other pairing is
					// rejected.
					accept = true;
				}
			}
		}

		return accept;
	}


	private void FindNearestGuardProcessResult(Helpers.ProcessObject<AI> o)
	{
		// A null result leaves any target from an earlier search in place rather than clearing it.
		if( o.m_object != null)
		{
			m_target = o.m_object;
		}

		// Set even when nothing was found, so the first completed search unblocks
		// ExecuteBehaviour, which then gives up if m_target is still null.
		m_searched = true;
	}

	protected IEnumerator RepeatFindNearestGuard()
	{
		// Repeats until StopCoroutine is called with the stored enumerator.
		while(true)
		{
			Helpers.ProcessClosestObjectByPathLength<AI>(AIObj.gameObject.transform.position, AIManager.all_AI,
				Helpers.GetPosition,
				FindNearestGuardTest,
				FindNearestGuardProcessResult
				);

			yield return new WaitForSeconds(RepeatSearchTime);
		}
	}

	public override AIManager.MovementSpeed GetMovementSpeed() { return AIManager.MovementSpeed.RunningSpeed; }

 
	public override AIBehaviour.StateOfMind GetStateOfMind(){ return AIBehaviour.StateOfMind.Suspicious; }

	protected override float StoppingDistance() { return 1.5f; }

	public override void ExecuteBehaviour(UpdateTime updateTime)
	{
		if( m_instruction == null)
		{
			Kill();
			return;
		}

		if(m_searched)
		{
			if(m_target != null)
			{
				bool validTargetNode = m_targetSimpleNode.SetTargetPositionCheckReturnValue( m_target.transform.position, true );
				if(validTargetNode)
				{
					if(IsAlmostAtStoppingDistance(targetPos))
					{
						AIObj.TransferLocalKnowledge( m_target.gameObject );
						// Clearing m_instruction after the push means that if this behaviour ran
						// again, the null check at the top would end it rather than hand the
						// instruction over twice.
						m_target.BehaviourStack.AddToStackWithPreservation( this, m_instruction );
						m_instruction = null;
						if(m_coroutine != null)	AIObj.StopCoroutine(m_coroutine);
						Kill();
					}
				}			
				else
				{
					Debug.LogWarning("Can't get to target so giving up", AIObj);
					if(m_coroutine != null)	AIObj.StopCoroutine(m_coroutine);
					Kill();
				}
			}
			else
			{
				// A search finished with no usable target, so the behaviour gives up.
				if(m_coroutine != null)	AIObj.StopCoroutine(m_coroutine);
				Kill();
			}
		}
        base.ExecuteBehaviour(updateTime);
    }

	private void Kill()
	{
		switch(m_endBehaviour)
		{
			case EndBehaviour.Nothing:
				break;
			case EndBehaviour.Flee:
			{
                // Flee goes onto this AI's own stack, added with preservation relative to this
                // behaviour.
                StackParent.AddToStackWithPreservation( this, ScriptableObject.CreateInstance<Flee>());
				break;
			}
		}

		KillSelf();
	}
}
