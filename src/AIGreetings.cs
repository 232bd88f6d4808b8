using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// AI can see other AI and, if conditions are met, will 
/// greet them with a VO line.
/// </summary>
public class AIGreetings {
	#region Data

	AIRequirement m_requirement = new AIRequirement(true, 0, 0, null, null);
	const float m_minTimeBetweenGreetings = 30f; // how long before this character will play another greeting VO
	const float m_minSqrDistToGreet = 3f * 3f; // sqr distance at which AI will start to notice another AI
	float m_timeUntilNextGreeting = 0f; // starts at 0 so will greet as soon as something happens fine. 
	AI m_ai; // self

	// AIs currently visible to this AI and so close that we can start an AI interaction with them
	List<AI>[] m_greetableAIDoubleBuffer = new List<AI>[2]; // buffered AI of this agent. 
	List<AI> m_currentlyGreetableAI = null;
	List<AI> m_previouslyGreetableAI = null;
	int m_currentlyGreetableAIBuffer = 0;

	#endregion

	public void Init(AI ai) {
		m_ai = ai;
		for(int i = 0; i < m_greetableAIDoubleBuffer.Length; i++) {
			m_greetableAIDoubleBuffer[i] = new List<AI>(32);
		}
		switchGreetableDoubleBuffer();
	}

	public void CleanUp() {
		m_ai = null;
		m_greetableAIDoubleBuffer = null;
		m_currentlyGreetableAI = null;
		m_previouslyGreetableAI = null;
	}

	void switchGreetableDoubleBuffer() {
		// Current and previous lists always point at different buffers, so clearing one never
		// empties the other.
		m_currentlyGreetableAI = m_greetableAIDoubleBuffer[m_currentlyGreetableAIBuffer];
		m_previouslyGreetableAI = m_greetableAIDoubleBuffer[1 - m_currentlyGreetableAIBuffer];
		// Flips the index, so the list filled this update becomes the previous list on the next
		// swap.
		m_currentlyGreetableAIBuffer = (m_currentlyGreetableAIBuffer + 1) % 2;
	}

	/// <summary>
	/// Update nearby AI and check to see if any of them meet the requirements for greeting. 
	/// </summary>
	public void UpdateCheckGreetings(UpdateTime updateTime) {
		m_timeUntilNextGreeting -= updateTime.deltaTime;

		// Refilled from scratch each update; a dead or stunned agent leaves it empty, so no one
		// counts as previously greetable next time.
		m_currentlyGreetableAI.Clear();
		if(m_ai != null && m_ai.GetHealthComponent().Alive() && !m_ai.GetHealthComponent().Stunned()) { // this agent has to be active
			RaycastHit ray;

			// Checked once per update, before the loop, so a greeting started during this loop
			// does not block another target in the same update.
			bool wouldBeAbleToGreet = !m_ai.BehaviourStack.BehaviourTypeInStack<InteractingWithAI>(); // if the agent would already be able to greet (or be greeting someone) they're OK to greet again.(if this test fails, we don't actively play the greeting)

			for(int j = 0, jMax = AIManager.all_AI.Length; j < jMax; j++) {
				AI other = AIManager.all_AI[j];
				if(other != null && other != m_ai && other.gameObject.activeInHierarchy && other.IsConsciousNotStunned()) {
					Vector3 axialIndependent = other.transform.position - m_ai.transform.position;

					// forward is unit length, so a dot above 0.25 means the other is within about
					// 75 degrees of facing and no further than 3 units.
					if(axialIndependent.sqrMagnitude <= m_minSqrDistToGreet && Vector3.Dot((m_ai.transform.forward), axialIndependent) > 0.25f) { // magic number: this AI must be roughly in front of the other (within +- 75 degrees is OK)
						if(m_requirement == null || m_requirement.MeetsRequirement(other)) {
							// check line of sight
							float mag = axialIndependent.magnitude;
							bool hitSomething = Physics.Raycast(m_ai.transform.position, axialIndependent / mag, out ray, mag); // cast ray towards the other agent
							// The ray must hit the other's own GameObject; a hit on a child
							// collider or on anything in between counts as blocked.
							if((hitSomething && ray.collider != null && ray.collider.gameObject == other.gameObject)) { // close enough to be interacted with and we have line of sight.
								m_currentlyGreetableAI.Add(other);
								// try to trigger greeting: fails if this agent shouldn't greet now (e.g. time delay, or already greeting), or if the other agent isn't in a good state to greet
								if(m_timeUntilNextGreeting <= 0f 
									&& m_ai.stateOfMind == AIBehaviour.StateOfMind.Calm 
									&& other.stateOfMind == AIBehaviour.StateOfMind.Calm 
									&& !m_previouslyGreetableAI.Contains(other)
									&& wouldBeAbleToGreet
									&& !other.BehaviourStack.BehaviourTypeInStack<InteractingWithAI>() // don't greet if already greeting
								) {

									m_ai.AIVO.RequestPlayVO(VOManager.VO.Greeting, 0); // catchup start curve 0.
									// Only one greeting per cooldown, so at most one other AI is
									// greeted in a single update.
									m_timeUntilNextGreeting = m_minTimeBetweenGreetings;
								}
							}
						}
					}
				}
			}

		}
		// The previous list is emptied before the swap makes it the current list, which the next
		// update clears again anyway.
		m_previouslyGreetableAI.Clear();
		switchGreetableDoubleBuffer();
	}
}
