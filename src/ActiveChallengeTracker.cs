/*
 * Stores a target score array and a challenge type set by SetChallenge and cleared by
 * ClearChallenge. NumChallengeTypes doubles as the "no challenge" value for HasActiveChallenge.
 * HasBeatenChallenge returns false for every input, and logs a warning when the type is
 * NumChallengeTypes.
 */
using UnityEngine;

public class ActiveChallengeTracker : MonoBehaviour {
	public enum ChallengeType
	{
		TotalScore,
		NumChallengeTypes
	}
		
	PlayerScoreTracking.PlayerScoreData[] m_targetScore;
	/// <summary>
	/// Starts at the "no challenge" value.
	/// </summary>
	ChallengeType m_challengeType = ChallengeType.NumChallengeTypes;

	public bool HasBeatenChallenge( PlayerScoreTracking playerScore )
	{
		if( m_targetScore == null )
		{
			return false;
		}
		switch( m_challengeType )
		{
		case ChallengeType.TotalScore:
			return false;		//Not applicable
		// Leaves the switch, so the warning below is logged.
		case ChallengeType.NumChallengeTypes:
			break;
		}

		Debug.LogWarning( "Evaluating score against an unimplemented challenge type: " + m_challengeType.ToString() );
		return false;
	}
	
	//Given a score, and what the challenge was, set it.
	public void SetChallenge( PlayerScoreTracking.PlayerScoreData[] scores, ChallengeType challengeType )
	{
		m_targetScore = scores;
		m_challengeType = challengeType;
	}

	public void ClearChallenge()
	{
		m_targetScore = null;
		m_challengeType = ChallengeType.NumChallengeTypes;
	}

	public bool HasActiveChallenge()
	{
		return m_challengeType != ChallengeType.NumChallengeTypes;
	}
}
