using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using AlvoVo;

/// <summary>
/// Central pool with 4 worker threads and at most kMaxJobs ready jobs. Jobs waiting for a worker
/// and workers waiting for a job are queued under this object's lock. The ready ring is lock-free,
/// and the prodder thread drains it every 2 ms.
/// </summary>
public class ThreadingSystem : MonoBehaviour
{
    private int m_numThreads = 4;

    public const int kMaxJobs = 128;

    public static ThreadingSystem instance { get; private set; }

    private IThreadWorker[] m_workers; // all the workers
    private ThreadJobInstance[] m_jobs; // all currently active job instances

    private Queue<IThreadWorker> m_waitingWorkers; // workers waiting to be given work. Only used when spawning jobs is infrequent
    private int m_numWaitingWorkers = 0;
    
    private Queue<ThreadJobInstance> m_waitingJobs; // jobs waiting to be given work. Only used when waiting for work to become available is infrequent. We don't make this any bigger than 128 jobs!
    private ThreadJobInstance[] m_readyJobs = null; // circular buffer - we don't ever let it beyond MAX_JOBS for simplicity's sake, same with the other queues
    private int m_numreadyJobs = 0;

    // thread that constantly checks for new jobs to run on the threads (or, in the case of the time slice thread worker, to just tell it so it knows to do stuff)
    // I don't know a better simple way to say "this job is done signal the worker that the job is done" except for a thread that iterates through them all
    // I'm sure there is though - maybe the Microsoft "Active Objects" thread library (http://msdn.microsoft.com/en-us/library/dd984010.aspx)? 
    private Thread m_prodderThread = null;
    private bool m_prodderRunning = false;

    public void AddJob(ThreadJobInstance job)
    {
        UnityEngine.Debug.Log("Adding threading job " + job.name);
        System.Threading.Monitor.Enter(this);
        try
        {
            job.SetThreadingSystem(this);
            Helpers.AddToArray<ThreadJobInstance>(ref m_jobs, job);
        }
        finally
        {
            System.Threading.Monitor.Exit(this);
        }
    }

    public void RemoveJob(ThreadJobInstance job)
    {
        UnityEngine.Debug.Log("Removing threading job " + job.name);
        System.Threading.Monitor.Enter(this);
        try
        {
            // Blocks until the job is Done, while holding the system lock. A job that needs this
            // lock to finish can therefore stall here.
            job.WaitOnResults();
            job.SetThreadingSystem(null);
            Helpers.RemoveFromArrayQuick<ThreadJobInstance>(ref m_jobs, job);
        }
        finally
        {
            System.Threading.Monitor.Exit(this);
        }
    }

    public void NotifyReady(ThreadJobInstance job, bool tryStartImmediatly, bool block)
    {
        bool lockTaken = false;
        // Without tryStartImmediatly the lock is never taken; the job goes into the lock-free
        // ready array, and the prodder hands it out later.
        if (tryStartImmediatly)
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
            lockTaken = true;
        }

        if (lockTaken)
        {
            try
            {
                // worker to give work to and job to give both available - give the worker the job
                if (!GiveWork(null, job, block))
                {
                    // no worker available right now, so just add job to queue list
                    m_waitingJobs.Enqueue(job);
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        else
        {
            // The slot is reserved by the increment before anything is written. For example, with
            // 3 ready jobs the increment returns 4 and the job is written at index 3.
            int newNumJobs = Interlocked.Increment(ref m_numreadyJobs);
            int newJobOffset = newNumJobs - 1;

            if (newJobOffset < kMaxJobs)
            {
                // overflow can't happen in normal operation as there can't be more active threading system jobs than queue slots
                // this is extremely serious if this happens, as there is no way for us to know from here who to notify without doing something horrific with weakrefs
                m_readyJobs[newJobOffset] = job;
            }
            else
            {
                UnityEngine.Debug.LogError("CRITICAL ERROR: Too many thread jobs");
                // since we incremented before check we need to undo
                Interlocked.Decrement(ref m_numreadyJobs);
            }
        }
    }

    public void NotifyWaitingOnResults(ThreadJobInstance job)
    {
        // we don't do this anymore because there's no point - if the thing that's waiting (by waiting, we mean doing nothing but waiting) was a thread we would never find out about it doing that - we would just assume it was doing actual work
        // we're doing nothing like this because it's not necessary, just have our threads signal they are ready for another job
        // this is only exposed for the benefit of non-threaded ThreadWorkers (like main thread workers and debug workers)
    }

    /// <summary>
    /// Called from the worker's thread while it still holds the job's lock. An idle worker is
    /// detached from its job and queued, and only then is the ready array drained.
    /// </summary>
    public void NotifyFinished(IThreadWorker worker, ThreadJobInstance job, bool block)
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
            // see if there are any more jobs to distribute - we always do this on notifies from worker threads because we know they are threads (and not time slice threads which request work every frame)
            if (!GiveWork(worker, null, block))
            {
                // Non-blocking SetJob with a null job may return early without detaching, so the
                // worker is queued either way.
                worker.SetJob(null, block);
                m_waitingWorkers.Enqueue(worker);
                Interlocked.Increment(ref m_numWaitingWorkers);
            }
        }
        finally
        {
            CheckReadyJobs(block); // give our job away
            System.Threading.Monitor.Exit(this);
        }
    }

    public void AssignWorkToWorkers(bool block)
    {
        // These counts are read without the lock, as a cheap filter to skip locking when there is
        // nothing to pair; CheckReadyJobs checks them again.
        if (m_numreadyJobs > 0 && m_numWaitingWorkers > 0)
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
                CheckReadyJobs(block);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }

    /// <summary>
    /// A null worker or job is filled from its queue. Returns false when either one is still
    /// missing, and then takes nothing from the job queue.
    /// </summary>
    private bool GiveWork(IThreadWorker worker, ThreadJobInstance job, bool block)
    {
        // No worker? Take a waiting one from the queue.
        if (worker == null && m_waitingWorkers.Count > 0)
        {
            Interlocked.Decrement(ref m_numWaitingWorkers);
            worker = m_waitingWorkers.Dequeue();
        }

        if (worker != null)
        {
            // No job? Take a waiting one from the queue.
            if (job == null && m_waitingJobs.Count > 0)
            {
                job = m_waitingJobs.Dequeue();
            }

            if (job != null)
            {
                worker.SetJob(job, block);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pops jobs from the top of the ready array without a lock: first it takes the slot contents
    /// by swapping them with null, then it lowers the count by compare-exchange. If the count
    /// changed in between, the taken job is written back on the next pass and the pop is retried.
    /// </summary>
    private void CheckReadyJobs(bool block)
    {
        while (m_numreadyJobs > 0)
        {
            int originalValue = 0;
            int newJobOffset = 0;
            ThreadJobInstance readyJob = null;

            do
            {
                if(readyJob != null)
                {
                    m_readyJobs[newJobOffset] = readyJob;
                }

                originalValue = m_numreadyJobs;
                if (originalValue == 0)
                {
                    // someone ninja'd us
                    return;
                }

                newJobOffset = originalValue - 1;
                readyJob = m_readyJobs[newJobOffset];

                // Claim the slot
                if (readyJob !=
                    Interlocked.CompareExchange(ref m_readyJobs[newJobOffset], null, readyJob))
                {
                    readyJob = null;
                }
            }
            while (readyJob == null || originalValue != Interlocked.CompareExchange(ref m_numreadyJobs, newJobOffset, originalValue));

            // Re-enters NotifyReady with the lock request, which either starts the job on a
            // waiting worker or moves it to the waiting-job queue.
            NotifyReady(readyJob, true, block);
        }
    }

    void Awake()
    {
        UnityEngine.Debug.Log("Initialising threading system");
        instance = this;

        m_jobs = new ThreadJobInstance[0];
        m_waitingJobs = new Queue<ThreadJobInstance>(kMaxJobs);
        m_readyJobs = new ThreadJobInstance[kMaxJobs];

        // Every worker starts out idle, so the queue and the counter are both filled to
        // m_numThreads.
        m_waitingWorkers = new Queue<IThreadWorker>(m_numThreads);
        m_workers = new IThreadWorker[m_numThreads];

        for (int i = 0; i < m_numThreads; ++i)
        {
            m_workers[i] = new ThreadWorker();
            m_waitingWorkers.Enqueue(m_workers[i]);
            Interlocked.Increment(ref m_numWaitingWorkers);
        }
        StartProdder();
    }

    void OnDestroy()
    {
        UnityEngine.Debug.Log("Destroying threading system");
        // The prodder is stopped before the workers are disposed, so it cannot hand work to a
        // worker that is being torn down.
        StopProdder();
        instance = null;
        m_jobs = null;
        if (m_workers != null)
        {
            for (int i = 0; i < m_numThreads; ++i)
            {
                if (m_workers[i] != null)
                {
                    m_workers[i].DisposeThreadWorker();
                    m_workers[i] = null;
                }
            }
            m_workers = null;
        }
    }

    private void StartProdder()
    {
        m_prodderThread = new Thread(new ParameterizedThreadStart(ProdderThreadFunc));
        m_prodderThread.Name = "ThreadingSystemProdder";
        m_prodderThread.IsBackground = true;
        UnityEngine.Debug.Log("Starting threading system prodder");
        m_prodderRunning = true;
        m_prodderThread.Start(this);
    }

    private void StopProdder()
    {
        if (m_prodderThread != null)
        {
            UnityEngine.Debug.Log("Stopping threading system prodder");
            m_prodderRunning = false;
            m_prodderThread.Join();
            m_prodderThread = null;
        }
    }

    private static void ProdderThreadFunc(object _threadInfo)
    {
        ThreadingSystem threadingSystem = (ThreadingSystem)_threadInfo;

        try
        {
            while (threadingSystem.m_prodderRunning)
            {
                threadingSystem.AssignWorkToWorkers(false);
                Thread.Sleep(2);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("Unhandled exception on prodder thread");
            UnityEngine.Debug.LogException(e);
        }

        UnityEngine.Debug.Log("Prodder thread exiting");
    }
};
