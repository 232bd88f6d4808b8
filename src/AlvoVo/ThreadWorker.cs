using System;
using System.Threading;

namespace AlvoVo
{
    /// <summary>
    /// Owns one background thread that sleeps on an auto-reset event and runs whatever job is held
    /// when it wakes. The finished event stays set while idle.
    /// </summary>
    public class ThreadWorker : IDisposable , IThreadWorker
    {
        private Thread m_thread = null;

        private AutoResetEvent m_jobReadyEvent = null;
        private ManualResetEvent m_jobFinishedEvent = null;
        private bool m_running = false;

        private ThreadJobInstance m_job = null;
        private int m_numWaitingForJobToFinish = 0;

        private static int m_uniqueId = 0;

        public ThreadWorker()
        {
            UnityEngine.Debug.Log("New thread worker");
            StartThread();
        }

        void IThreadWorker.DisposeThreadWorker()
        {
            Dispose();
        }

        void IThreadWorker.SetJob(ThreadJobInstance job, bool block)
        {
            if(block)
            {
                System.Threading.Monitor.Enter(this);
            }
            else
            {
                // Polls for the lock every 1 ms. The early return covers the one case where
                // waiting would hang: clearing the job while another caller holds the lock waiting
                // for that same job to finish.
                while (!System.Threading.Monitor.TryEnter(this))
                {
                    // If we're trying to assign a worker a job that's currently waiting for a cancel/finish and the worker doesn't know about that but just wants to get rid of it (because it's done)
                    // this deadlocks
                    // This is a bit of a hax since we can't pass the "remove me" as an actual null job
                    if(job == null && m_numWaitingForJobToFinish > 0)
                    {
                        return;
                    }

                    System.Threading.Thread.Sleep(1);
                }
            }
            try
            {
                StopJob(block); // stop any job we might already have

                m_job = job;
                if (m_job != null)
                {
                    m_job.SetWorker(this, block);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// The finished event is reset before the ready event is set, so a waiter can never see the
        /// previous run's Set as completion of this run.
        /// </summary>
        bool IThreadWorker.SetJobReadyToStart()
        {
            m_jobFinishedEvent.Reset();
            return m_jobReadyEvent.Set();
        }

        ~ThreadWorker()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            UnityEngine.Debug.Log("Disposing thread worker");
            if (disposing)
            {
                // Dispose any managed classes here
            }
            StopThread(true);
        }
        
        /// <summary>
        /// The counter goes up before the wait, so the non-blocking SetJob above can see that a
        /// stop is in progress. With block false there is no wait at all, and the job is detached
        /// at once.
        /// </summary>
        private void StopJob(bool block)
        {
            if(m_job != null)
            {
                // We need to increment this before waiting on the job to finish, or else we can end up thinking there isn't a job to wait on because we've just started one stopping (and doing nothing because the val was uninitialised)
                System.Threading.Interlocked.Increment(ref m_numWaitingForJobToFinish);
                WaitForJobToFinish(block);
                System.Threading.Interlocked.Decrement(ref m_numWaitingForJobToFinish);
                m_job.SetWorker(null, block);
                m_job = null;
            }
        }

        private void StartThread()
        {
            // Any thread already running is stopped first, so a second call does not leave an
            // orphan thread reading events that have been replaced.
            StopThread(true);
            m_jobReadyEvent = new AutoResetEvent(false); // create the start gun object first
            // Created already set, so a stop issued before any job has run does not block.
            m_jobFinishedEvent = new ManualResetEvent(true);

            m_thread = new Thread(new ParameterizedThreadStart(ThreadFunc));
            m_thread.Name = "ThreadWorker" + (m_uniqueId++);
            m_thread.IsBackground = true;
            UnityEngine.Debug.Log("Starting thread worker " + m_thread.Name);
            m_running = true;
            m_thread.Start(this);
        }

        private void StopThread(bool block)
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
                if (m_thread != null)
                {
                    UnityEngine.Debug.Log("Stopping thread worker " + m_thread.Name);
                    m_running = false;
                    // important to get the race conditions right here in the right order
                    // we dont know if the thread has started waiting for the start gun yet
                    // or even if it's in the middle of executing a job (realistically it'll be inbetween time slices most of the time)
                    while (!m_thread.Join(10))
                    {
                        m_jobReadyEvent.Set();
                    }
                    m_thread = null;
                    m_jobReadyEvent = null;
                    m_jobFinishedEvent = null;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        private static void ThreadFunc(object _threadInfo)
        {
            ThreadWorker threadInfo = (ThreadWorker)_threadInfo;

            try
            {
                while (threadInfo.m_running)
                {
                    threadInfo.m_jobReadyEvent.WaitOne();

                    // The running flag is checked again after waking, because StopThread wakes the
                    // thread only so it can leave the loop.
                    if (threadInfo.m_running && threadInfo.m_job != null)
                    {
                        try
                        {
                            // A job exception is caught here so that the finished event is still
                            // set and the thread keeps running.
                            threadInfo.m_job.DoThreadWork(false);
                        }
                        catch(Exception e)
                        {
                            UnityEngine.Debug.LogError("Exception thrown while doing thread work on thread " + threadInfo.m_thread.Name);
                            UnityEngine.Debug.LogException(e);
                        }
                    }

                    // Set on every wake-up, even when there was no job, so waiters in StopJob are
                    // released.
                    threadInfo.m_jobFinishedEvent.Set();

                    // give up our timeslice immediatly because we have very little work to do and don't want to delay any other threads hogging the scheduler
                    Thread.Sleep(0);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Unhandled exception on thread " + threadInfo.m_thread.Name);
                UnityEngine.Debug.LogException(e);
            }

            UnityEngine.Debug.Log("Thread worker thread exiting " + threadInfo.m_thread.Name);
        }

        private void WaitForJobToFinish(bool block)
        {
            if(block)
            {
                m_jobFinishedEvent.WaitOne();
            }
        }
    }
}
