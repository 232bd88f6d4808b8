/*
 * An investigation raised by seeing a body. It moves toward a player's position with Violence as
 * the reason, a threat of MaxSoundThreatLevel (1.0) and no follow-up search. On reaching the top
 * of the stack, it reports what the body means as a cached threat event.
 */
using UnityEngine;

public class InvestigateKillingOrStunning : Investigate
{
	private VisionSenseTarget 					m_bodyTriggeringInvestigate;

	public InvestigateKillingOrStunning() : base ()
	{
	}

	/// <summary>
	/// The body is stored for TopOfStack; the player's VisionSenseTarget supplies both the
	/// destination and the player to search towards.
	/// </summary>
	public bool InitCheckReturnValue(VisionSenseTarget bodyTriggeringInvestigate, VisionSenseTarget playerToInvestigate)
	{
		m_bodyTriggeringInvestigate = bodyTriggeringInvestigate;

		return InitCheckReturnValue( playerToInvestigate.ThreadSafePosition(), 
			SearchType.MoveToTarget,
			EndBehaviour.Nothing,
			MaxSoundThreatLevel,
			Reason.Violence,
			null,
			playerToInvestigate.GetMovingEntity() as PlayerControl);
	}

	public override void TopOfStack()
	{
		base.TopOfStack();

		AIDirector.ThreatEvent threatEvent = AISeenBodies.GetThreatEventForTarget( m_bodyTriggeringInvestigate );

		// A stunned body is keyed by its AI; any other threat is keyed by the body object and is
		// also cached as a found body.
		if (threatEvent == AIDirector.ThreatEvent.FoundStunnedBody)
		{
			AIObj.AIThreatEventCache.CacheEventReport( new AIThreatEvent( new StunnedAIThreatId(m_bodyTriggeringInvestigate.GetAI()), m_bodyTriggeringInvestigate.gameObject, threatEvent, VOManager.VO.None, m_bodyTriggeringInvestigate.gameObject, AIObj.m_aiDirector));
		}
		else if (threatEvent != AIDirector.ThreatEvent.NoThreat)
		{
			AIObj.AIThreatEventCache.CacheEventReport( new AIThreatEvent( new ObjectAIThreatId(m_bodyTriggeringInvestigate.gameObject), m_bodyTriggeringInvestigate.gameObject, threatEvent, VOManager.VO.None, m_bodyTriggeringInvestigate.gameObject, AIObj.m_aiDirector));
			AIObj.AIThreatEventCache.CacheBodyFound( m_bodyTriggeringInvestigate.gameObject );
		}
	}
}
