using UnityEngine;

// This is an Expensive implementation because it means that OnTriggerEnter,
//   OnTriggerExit and OnTriggerStay all get routed through the same implementation.
// So if an object is in a Stay situation, it will not only get Stay messages, but will
//   get Enter and Exit too. Each is asked to go through the same cached pending lookup
//   table in order to cull redundant messages, which means it's more expensive in terms of
//   processing than just having OnTriggerStay spoof an Enter message, but the difference
//   is negligable and the gains in terms of reduced object processing are noticeable if you have
//   many objects with OnTriggerStay implementations.

public class OnTriggerEnterExitStayFilterEXPENSIVE : OnTriggerEnterExitFilterBase
{
    /// <summary>
    /// The name argument is not used; only the base Init is called.
    /// </summary>
    public void Init(string name, Collider[] sourceColliders, TriggerCallback onTriggerEnterCB, TriggerCallback onTriggerExitCB, TriggerCallback onTriggerStayCB)
    {
        Init(sourceColliders, onTriggerEnterCB, onTriggerExitCB, onTriggerStayCB);
    }

    /// <summary>
    /// Queues an Enter. If the pair already has events this frame, the queue is compacted in place:
    /// a pending Exit for it is removed and cancels this Enter, and any earlier Enter for it is
    /// removed as a duplicate.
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
                        // While nothing has been dropped yet the write index equals the read
                        // index, so the slot stays in place without a copy.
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
				// The lookup key is left in place after a cancel; a stale key only costs a
				// redundant scan later.
				if(!lookUpContains)
				{
					m_sharedData.m_lookUp.Add(k);
				}
            }
        }
    }

    /// <summary>
    /// Mirror of OnTriggerEnter: a pending Enter cancels with this Exit, and an earlier Exit is
    /// dropped.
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

    /// <summary>
    /// Stay is appended once per pair per frame; a Stay already pending for the pair is not queued
    /// again.
    /// </summary>
    private void OnTriggerStay(Collider collider)
    {
        if (m_sharedData.m_pending != null)
        {
            var k = new KeyData(this, collider);
            var d = new Data(k, Type.Stay);

            bool lookUpContains = m_sharedData.m_lookUp.Contains(k);
            if (lookUpContains)
            {
                for (int i = 0; i < m_sharedData.m_pendingCount; i++)
                {
                    if (m_sharedData.m_pending[i].Equals(d))
                    {
                        return;
                    }
                }
            }

            m_sharedData.addPending(d);
            if (!lookUpContains)
            {
                m_sharedData.m_lookUp.Add(k);
            }
        }
    }
}
