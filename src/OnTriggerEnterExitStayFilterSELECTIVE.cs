/*
 * Feeds only trigger enter and exit messages into the shared queue, collapsing duplicates and
 * letting an Exit and an Enter for the same pair cancel before dispatch. Since there is no stay
 * handler, Stay callbacks reach these filters only through pairs added with TrackTriggerStay.
 */
using UnityEngine;

// This is a Selective implementation: only OnTriggerEnter and
//   OnTriggerExit get routed through the shared filter.

public class OnTriggerEnterExitStayFilterSELECTIVE : OnTriggerEnterExitFilterBase
{
    /// <summary>
    /// Must run before any trigger message arrives, because the handlers below read the shared data
    /// that base Init creates.
    /// </summary>
    public void Init(string name, Collider[] sourceColliders, TriggerCallback onTriggerEnterCB, TriggerCallback onTriggerExitCB, TriggerCallback onTriggerStayCB)
    {
        Init(sourceColliders, onTriggerEnterCB, onTriggerExitCB, onTriggerStayCB);
    }

    /// <summary>
    /// On a lookup miss it simply appends Enter. Otherwise it compacts the queue, dropping an older
    /// Enter for the pair (the new one is appended at the end). If an Exit for the pair is queued,
    /// that Exit is dropped and no Enter is added. For example, [Exit(A,c)] followed by Enter(A,c)
    /// becomes [].
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        if (m_sharedData.m_pending != null)
        {
            var k = new KeyData(this, collider);
            var d = new Data(k, Type.Enter);

            bool addPending = true;
            bool lookUpContains = m_sharedData.m_lookUp.Contains(k);
            if (lookUpContains)
            {
                Data cancelPrevious = new Data(k, Type.Exit);
                int currentCount = m_sharedData.m_pendingCount;
                m_sharedData.m_pendingCount = 0; // We generate an all new pending queue excluding any messages that cancel each other out.
                for (int i = 0; i < currentCount; i++)
                {
                    if (m_sharedData.m_pending[i].Equals(cancelPrevious))
                    {
                        addPending = false;
                    }
                    else if (!m_sharedData.m_pending[i].Equals(d))
                    {
                        // The write index trails the read index i; until something is dropped they
                        // are equal, so entries stay put without copying.
                        if (m_sharedData.m_pendingCount == i)
                        {
                            m_sharedData.m_pendingCount++;
                        }
                        else
                        {
                            m_sharedData.m_pending[m_sharedData.m_pendingCount++] = m_sharedData.m_pending[i];
                        }
                    }
                }
            }

            if (addPending)
            {
				m_sharedData.addPending(d);
				if(!lookUpContains)
				{
					m_sharedData.m_lookUp.Add(k);
				}
            }
        }
    }

    /// <summary>
    /// Mirror of OnTriggerEnter: a queued Enter for the pair cancels this Exit, so Enter then Exit
    /// before Process fires neither callback.
    /// </summary>
    private void OnTriggerExit(Collider collider)
    {
        if (m_sharedData.m_pending != null)
        {
            var k = new KeyData(this, collider);
            var d = new Data(k, Type.Exit);

			bool addPending = true;
			bool lookUpContains = m_sharedData.m_lookUp.Contains(k);
			if (lookUpContains)
			{
				Data cancelPrevious = new Data(k, Type.Enter);
				int currentCount = m_sharedData.m_pendingCount;
				m_sharedData.m_pendingCount = 0; // We generate an all new pending queue excluding any messages that cancel each other out.
				for (int i = 0; i < currentCount; i++)
				{
					if (m_sharedData.m_pending[i].Equals(cancelPrevious))
					{
						addPending = false;
					}
					else if (!m_sharedData.m_pending[i].Equals(d))
					{
						if (m_sharedData.m_pendingCount == i)
						{
							m_sharedData.m_pendingCount++;
						}
						else
						{
							m_sharedData.m_pending[m_sharedData.m_pendingCount++] = m_sharedData.m_pending[i];
						}
					}
				}
			}

			if (addPending)
			{
				m_sharedData.addPending(d);
				if(!lookUpContains)
				{
					m_sharedData.m_lookUp.Add(k);
				}
			}
        }
    }
}
