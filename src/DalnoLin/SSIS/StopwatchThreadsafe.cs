using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Threadsafe stopwatch, that supports individual timing for multiple thread IDs.
    /// </summary>
    /// <remarks>
    /// Access to Elapsed time is cumulative from all thread sensitive stopwatches.
    /// </remarks>
    public class StopwatchThreadsafe
    {
        /// <summary>
        /// Keys are managed thread IDs (int) and values are Stopwatch instances. The Hashtable
        /// indexer returns null for a thread that has never called Start.
        /// </summary>
        private readonly Hashtable _stopwatches;
        private readonly Object _lock = new Object();

        /// <summary>
        /// Constructor
        /// </summary>
        public StopwatchThreadsafe()
        {
            _stopwatches = new Hashtable();
        }

        /// <summary>
        /// Copy constructor, destroys properties in oldStopwatch while moving them to the copy.
        /// </summary>
        /// <param name="oldStopwatch"></param>
        public StopwatchThreadsafe(StopwatchThreadsafe oldStopwatch)
        {
            // Holding the old instance's lock stops Start and Stop on other threads from touching
            // its table during the move. The new instance has its own lock.
            lock (oldStopwatch._lock)
            {
                // The clone is shallow, so the copy now owns the same Stopwatch objects. Once the
                // old table is cleared, only threads whose watch is running get an entry back.
                // Stopped threads get a new entry on their next Start.
                _stopwatches = (Hashtable)oldStopwatch._stopwatches.Clone();
                oldStopwatch._stopwatches.Clear();
                foreach (DictionaryEntry stopwatchEntry in _stopwatches)
                {
                    int id = (int)stopwatchEntry.Key;
                    Stopwatch oldValue = (Stopwatch)stopwatchEntry.Value;

                    if (oldValue.IsRunning)
                    { // This preserves time in any current intervals, allowing continuous measures
                        Stopwatch currentValue = new Stopwatch();
                        // Stopping the shared instance freezes the copy's figure for this thread.
                        // The new watch then carries the rest of the same wait.
                        oldValue.Stop();
                        currentValue.Start();
                        oldStopwatch._stopwatches.Add(id, currentValue);
                    }
                }
            }
        }

        /// <summary>
        /// Elapsed time on all thread sensitive stopwatches combined.
        /// </summary>
        public TimeSpan Elapsed 
        {
            get
            {
                // The total is a sum over threads, not wall-clock time. An empty table gives
                // TimeSpan.Zero.
                TimeSpan result = new TimeSpan();
                lock (_lock)
                {
                    foreach (Stopwatch eachStopwatch in _stopwatches.Values)
                    {
                        result += eachStopwatch.Elapsed;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Identifies and starts the local thread stopwatch.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                // Each thread only ever touches its own entry. The lock is still needed because
                // adding an entry changes the shared table.
                Stopwatch localThreadStopwatch = (Stopwatch)_stopwatches[Thread.CurrentThread.ManagedThreadId];
                if (localThreadStopwatch == null)
                {
                    localThreadStopwatch = new Stopwatch();
                    _stopwatches[Thread.CurrentThread.ManagedThreadId] = localThreadStopwatch;
                }

                // Starting an already running Stopwatch has no effect. Repeated Starts from one
                // thread without a Stop therefore count only once.
                localThreadStopwatch.Start();
            }
        }

        /// <summary>
        /// Identifies and stops the local thread stopwatch.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                Stopwatch localThreadStopwatch = (Stopwatch)_stopwatches[Thread.CurrentThread.ManagedThreadId];
                // A Stop from a thread with no entry, such as one that never started or whose
                // entry was dropped by the copy constructor, does nothing.
                if (localThreadStopwatch != null)
                {
                    localThreadStopwatch.Stop();
                }
            }
        }
    }
}
