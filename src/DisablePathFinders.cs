/*
 * Holds an AI in place for the whole state. Path finding is disabled on entry and the entry
 * position is recorded. Every frame the AI is moved back to that position, and on exit path
 * finding is enabled again with the key returned at entry.
 */
using UnityEngine;

public class DisablePathFinders : StateMachineBehaviour
{
	AI 		m_AI;
	/// <summary>
	/// Key returned by DisablePathFinding; exit passes it back to EnablePathFinding.
	/// </summary>
	int 	m_PathfindingIndex;
	Vector3 pos;
	
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		m_AI = MovingEntity.GetAI(animator.gameObject);
		
		if (m_AI != null)
		{
			m_PathfindingIndex = m_AI.DisablePathFinding("DisablePathFinders");
			pos = m_AI.transform.position;
		}
	}

	override public void OnStateUpdate( Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_AI != null)
			m_AI.transform.position = pos;
	}
	
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (m_AI != null)
		{
			m_AI.EnablePathFinding(m_PathfindingIndex);
			m_PathfindingIndex = 0;
		}
	}
}
