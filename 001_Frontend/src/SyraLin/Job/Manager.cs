/*
 * Runs queued callbacks on a fixed set of worker threads. Init creates the queue and starts
 * iNumThreads threads, each with its own ManualResetEvent. A worker takes items under the queue
 * lock; when the queue is empty it pushes its event onto m_FreeThreads and waits on it. AddJob
 * queues an item and wakes at most one idle worker. Shutdown clears m_bRunning and sets every
 * parked event so waiting workers see the flag and return.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Frontend;

namespace SyraLin.Job
{
	public static class Manager
    {
		[SyraLin.Base.MergerCustomReset]
		internal static void VersionChangeReset()
		{
			ResetStatics();
		}

		internal static void VersionChangeRestart()
		{
			InitStatics();
		}

		internal static void VersionChangeInit()
		{
			IncrementResetCounter();
			InitStatics();
		}

        /// <summary>
        /// Each thread has its own copy. The initializer runs only on the first thread, and other
        /// threads start with null anyway.
        /// </summary>
        [ThreadStatic]
        private static string m_WorkerName = null;

        private struct WorkItem
        {
            public WaitCallback m_Callback;
            public object m_Param;
            public WorkItem (WaitCallback callback, object param)
            {
                m_Callback = callback;
                m_Param = param;
            }
        }

        private static Queue<WorkItem> m_WorkItems;
        private static volatile bool m_bRunning;
        private static Stack<ManualResetEvent> m_FreeThreads;
        private static int m_PoolSize;

   
        public static void Init(int iNumThreads)
        {
            m_WorkItems = new Queue<WorkItem>(1000);    // reserve the capacity of 1000
            m_FreeThreads = new Stack<ManualResetEvent>(iNumThreads);
            m_PoolSize = iNumThreads;
   
            m_bRunning = true;
            for (int i = 0; i < iNumThreads; i ++)
            {
			    // New threads are foreground by default, so they keep the process alive until they
			    // return after Shutdown.
			    Thread workerThread = new Thread(StartWorker);
                workerThread.Name = "Job Manager " + i;
                ManualResetEvent threadWaiter = new ManualResetEvent(false);
			    workerThread.Start( threadWaiter );
            }
        }

        private static void StartWorker(object objParam)
        {
            ManualResetEvent threadWaiter = (ManualResetEvent)objParam;

            WorkItem workItem = new WorkItem();
            while( m_bRunning )
            {
                bool bHasWork = false;
                lock( m_WorkItems )
                {
                    if(m_WorkItems.Count > 0)
                    {
                        workItem = (WorkItem)m_WorkItems.Dequeue();
                        bHasWork = true;
                    }
                    else
                    {
                        // Reset and Push happen under the lock AddJob also takes. A job queued
                        // after this check therefore finds the event and sets it, and the WaitOne
                        // below returns at once instead of missing the signal.
                        threadWaiter.Reset();
                        m_FreeThreads.Push( threadWaiter );
                        bHasWork = false;
                    }
                }

                // check if we need to shutdown
                if( !m_bRunning )
                {
                    return;
                }

                if(bHasWork)
                {
                    // The thread-local name is cleared before each callback so a name from a
                    // previous job on this thread does not carry over.
                    try
                    {
                        // -----------------------------
                        // reset the thread name
                        m_WorkerName = null;
                        // -----------------------------

                        workItem.m_Callback(workItem.m_Param);
                    }
                    catch(System.Exception)
                    {
                        // if someone throws an exception out of their portion of the work item we can't kill
                        // the entire thread pool because someone messed up.  just ignore the exception.
                    }
                }
                // no work, wait to get signaled
                else
                {
                    // Blocks until AddJob or Shutdown sets this event; the loop then rechecks
                    // m_bRunning and the queue.
                    threadWaiter.WaitOne();
                }
            }

        }
                
        /// <summary>
        /// Requires Init first, since locking a null queue throws. Only one parked worker is woken
        /// per job; if all workers are busy, the item waits until a worker's next pass.
        /// </summary>
        public static void AddJob(WaitCallback callback, object param = null)
        {
            lock( m_WorkItems )
            {
			    m_WorkItems.Enqueue(new WorkItem(callback, param));

                // tell someone there is work
                if( m_FreeThreads.Count > 0 )
                {
                    ManualResetEvent thread = (ManualResetEvent)m_FreeThreads.Pop();
                    thread.Set();
                }
            }

        }

        /// <summary>
        /// A worker busy in a callback finishes it and returns at the m_bRunning check. Items still
        /// queued are dropped with the queue.
        /// </summary>
        public static void Shutdown()
        {
            m_bRunning = false;

            // signal all the sleeping threads we are done
            if( m_FreeThreads != null )
            {
                while( m_FreeThreads.Count > 0 )
                {
                    ManualResetEvent thread = (ManualResetEvent)m_FreeThreads.Pop();
                    thread.Set();
                }
            }



            if( m_WorkItems != null )
            {
                // Entering and leaving the lock waits until no worker holds it before the queue
                // reference is cleared.
                lock( m_WorkItems )
                {
                }

                m_WorkItems = null;
            }
            m_FreeThreads = null;
            m_PoolSize = 0;
        }

        public static void ResetStatics()
        {
            m_PoolSize = 0;
            m_WorkerName = null;
            m_FreeThreads = null;
            m_bRunning = false;
            m_WorkItems = null;
        }

        public static void InitStatics()
        {
            m_WorkerName = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void IncrementResetCounter()
        {
            VersionManager.ResetCounter++;
        }
    }
}
