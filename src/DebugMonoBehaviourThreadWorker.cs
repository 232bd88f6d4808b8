/*
 * Worker with no thread of its own: SetJobReadyToStart does nothing but return true, and a job
 * only runs, synchronously on the caller's thread, when SetJob replaces it through StopJob.
 */
using UnityEngine;
using AlvoVo;

public class DebugMonoBehaviourThreadWorker : MonoBehaviour , IThreadWorker
{
    private ThreadJobInstance m_job = null;

    void IThreadWorker.DisposeThreadWorker()
    {
        Destroy(gameObject);
    }

    void IThreadWorker.SetJob(ThreadJobInstance job, bool block)
    {
        while (m_job != null)
        {
            StopJob(block);
        }

        m_job = job;
        if (m_job != null)
        {
            m_job.SetWorker(this, block);
        }
    }

    bool IThreadWorker.SetJobReadyToStart()
    {
        return true;
    }

    private void StopJob(bool block)
    {
        if (m_job != null)
        {
            ThreadJobInstance jobToComplete = m_job;
            // Cleared before running the job, so if DoThreadWork leads back into SetJob on this
            // worker it sees no current job; the loop above then handles any job assigned
            // meanwhile.
            m_job = null;
            jobToComplete.DoThreadWork(block);
            jobToComplete.SetWorker(null, block);
        }
    }
}
