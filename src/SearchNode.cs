/*
 * Lets at most one AI hold a search point at a time. Claim and ReleaseClaim log an error, and
 * leave the holder unchanged, when the call does not match the current claim. The renderer is
 * hidden at Start.
 */
using UnityEngine;

public class SearchNode : MonoBehaviour
{
    private AI m_claimingByAI;

    public bool IsClaimed
    {
        get
        {
            return m_claimingByAI != null;
        }
    }

    private void Start()
    {
        gameObject.GetComponent<Renderer>().enabled = false;
    }

    public void Claim(AI claimingAI)
    {
        if (m_claimingByAI == null)
        {
            m_claimingByAI = claimingAI;
        }
        else
        {
            Debug.LogError(claimingAI.name + "is trying to claim a search node which is already claimed by " + m_claimingByAI.name, this);
        }
    }

    public void ReleaseClaim(AI claimingAI)
    {
        // Only the current holder can release the claim; any other AI, including when the node is
        // unclaimed, gets an error.
        if (m_claimingByAI == claimingAI)
        {
            m_claimingByAI = null;
        }
        else
        {
            Debug.LogError(claimingAI.name + "is trying to release a claim on a search node which is claimed by " + (m_claimingByAI != null ? m_claimingByAI.name : "nobody"), this);
        }
    }
}
