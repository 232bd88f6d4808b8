namespace AlvoVo
{
    /// <summary>
    /// State starts as Done, so WaitOnResults returns at once until SignalReady moves the job to
    /// Ready; DoThreadWork moves it back to Done.
    /// </summary>
    public class ThreadJobInstance // wrapper around a job that the threading system uses to manage the job's state
    {
        private IThreadWorker m_worker = null;
        private IThreadJob m_job;
        private object m_jobData;
        /// <summary>
        /// Volatile because WaitOnResults polls this field from another thread without taking the
        /// lock.
        /// </summary>
        private volatile JobState m_state = JobState.Done;
        private ThreadingSystem m_threadingSystem = null;
        
        public ThreadJobInstance(IThreadJob job, object jobData)
        {
            m_state = JobState.Done;
            m_worker = null;
            m_job = job;
            m_jobData = jobData;

            UnityEngine.Debug.Log("Creating thread job instance " + name);
        }
        
        ~ThreadJobInstance()
        {
            UnityEngine.Debug.Log("Destroying thread job instance " + name);
        }

        public string name { get { return m_job != null ? m_job.jobName : "null"; } }

        public void SetThreadingSystem(ThreadingSystem threadingSystem)
        {
            UnityEngine.Debug.Log("Setting threading system for thread job instance " + name + " to " + (threadingSystem ? threadingSystem.name : "null")); ;
            m_threadingSystem = threadingSystem;
        }
        
        /// <summary>
        /// Spins until a worker has run the job. It never returns if the job was signalled ready
        /// but no worker ever picks it up.
        /// </summary>
        public void WaitOnResults()
        {
            while (m_state != JobState.Done)
            {
                if (m_threadingSystem != null)
                {
                    m_threadingSystem.NotifyWaitingOnResults(this);
                }
                // spin wait until then (ideally calling the version of sleep that just informs the OS we want to yield timeslice)
                System.Threading.Thread.Sleep(0);
            }
        }

        /// <summary>
        /// The lock is held while the state changes, so SetWorker and DoThreadWork never see a
        /// half-made transition. With a threading system, that system decides which worker runs the
        /// job; otherwise any worker already attached is woken directly.
        /// </summary>
        public void SignalReady(bool tryStartImmediatly = false)
        {
            // got to be safe with these state changes, pessimistic is bad, using a lock here isn't too much of a performance issue as signal ready is not called that often in game code
            System.Threading.Monitor.Enter(this);
            try
            {
                // we still need to be thread safe here
                m_state = JobState.Ready;
                if (m_threadingSystem != null)
                {
                    m_threadingSystem.NotifyReady(this, tryStartImmediatly, true);
                }
                else if (m_worker != null)
                {
                    m_worker.SetJobReadyToStart();
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// With block false the lock is taken by polling every 1 ms rather than waiting on it.
        /// </summary>
        public void SetWorker(IThreadWorker worker, bool block)
        {
            if (block)
            {
                System.Threading.Monitor.Enter(this);
            }
            else
            {
                while (!System.Threading.Monitor.TryEnter(this))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            try
            {
                m_worker = worker;

                if (m_worker != null)
                {
                    // we still need to be thread safe here
                    if (m_state == JobState.Ready)
                    {
                        m_worker.SetJobReadyToStart();
                    }
                    else
                    {
                        if(m_threadingSystem != null)
                        {
                            UnityEngine.Debug.LogError("Job not ready when setting the worker");
                        }
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Runs the job's ThreadFunc while holding this instance's lock, then marks it Done before
        /// telling the threading system, so a waiter is released even if the system hands this
        /// worker new work.
        /// </summary>
        public void DoThreadWork(bool block)
        {
            if (block)
            {
                System.Threading.Monitor.Enter(this);
            }
            else
            {
                while (!System.Threading.Monitor.TryEnter(this))
                {
                    System.Threading.Thread.Sleep(1);
                }
            }

            try
            {
                // If ThreadFunc throws, the state stays Ready, the finish notice is skipped, and
                // WaitOnResults keeps spinning.
                m_job.ThreadFunc(m_jobData);
                m_state = JobState.Done;

                if (m_threadingSystem != null)
                {
                    m_threadingSystem.NotifyFinished(m_worker, this, block);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        public enum JobState
        {
            Ready,
            Done,
        };
    };
}
