/*
 * Collects row counters and wait-time measurements for one reporting interval, shared by several
 * threads and guarded by one lock object. Each counter has a getter and an Add method that
 * increments it under the lock, and each delay has Start and Stop methods and an Elapsed getter.
 * ExtractAndReset copies every counter and timer into a new instance under the same lock, then
 * zeroes or replaces the live ones so counting continues into a new interval. Two delays use a
 * single shared Stopwatch, while the matching and caching delays use StopwatchThreadsafe, which
 * keeps one stopwatch per managed thread id and sums them. A caller periodically calls
 * ExtractAndReset and reads the finished interval's figures from the returned copy.
 */
using System;
using System.Diagnostics;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Basic sum and interval information about DimensionMergeSCD processing.
    /// </summary>
    /// <remarks>
    /// For efficiency and correctness in multi-threaded operations, the object model provided is 
    /// designed around an extract-and-reset pattern where data can be captured and aggregated for
    /// periodic output.
    /// </remarks>
    internal class StatisticsStruct
    {
        // Interval time
        private DateTime _intervalStart;
        /// <summary>
        /// Stays DateTime.MinValue on the live instance; only ExtractAndReset sets a real end time,
        /// and only on the copy it returns.
        /// </summary>
        private DateTime _intervalEnd;

        // Input statistics
        private int _inputExistingDimensionRowsReceived = 0;
        private int _inputSpecialMembersRowsReceived = 0;
        private int _inputSourceSystemRowsReceived = 0;

        // Output statistics
        private int _outputUnchangedRowsSent = 0;
        private int _outputNewRowsSent = 0;
        private int _outputDeletedRowsSent = 0;
        private int _outputUpdatedSCD1RowsSent = 0;
        private int _outputExpiredSCD2RowsSent = 0;
        private int _outputNewSCD2RowsSent = 0;

        // Match Prep statistics
        private int _matchPrepWorkUnitsBuilt = 0;
        private int _matchPrepRowsBuiltIntoWorkUnits = 0;
        private int _matchPrepBulkMatchedRows = 0;

        // Matching Decision Information
        private int _matchingSkippedRows = 0;
        private int _matchingRegularDeterminations = 0;
        private int _matchingSortOptimizationDeterminations = 0;
        private int _matchingUndetermined = 0;

        // Delays (Cache, Match, Process)
        private readonly object _lock = new object();
        /// <summary>
        /// A single Stopwatch shared by all threads: Start on one that is already running has no
        /// effect, and any thread's Stop stops it. Overlapping waits from several threads are
        /// therefore measured once, as one wall-clock span.
        /// </summary>
        private Stopwatch _threadDelayReceivingInputRowsStopwatch;
        // Multithreaded Stopwatches
        // (copy and extract operations are also thread sensitive)
        private StopwatchThreadsafe _threadDelayCachingRowsStopwatch;
        /// <summary>
        /// Keeps a separate stopwatch per managed thread and sums them, so two threads that each
        /// wait 1 second at the same time report 2 seconds here. The single-Stopwatch fields would
        /// report 1 second for the same case.
        /// </summary>
        private StopwatchThreadsafe _threadDelayMatchingRowsStopwatch;
        private Stopwatch _threadDelayProcessingRowsStopwatch;

        /// <summary>
        /// Constructor
        /// </summary>
        public StatisticsStruct()
        {
            // The interval starts when the instance is built; MinValue marks an end that is not
            // yet known.
            _intervalStart = DateTime.Now;
            _intervalEnd = DateTime.MinValue;
            _threadDelayReceivingInputRowsStopwatch = new Stopwatch();
            _threadDelayCachingRowsStopwatch = new StopwatchThreadsafe();
            _threadDelayMatchingRowsStopwatch = new StopwatchThreadsafe();
            _threadDelayProcessingRowsStopwatch = new Stopwatch();
        }

        #region Public Properties
        public DateTime IntervalStart { get { return _intervalStart; } }
        public DateTime IntervalEnd { get { return _intervalEnd; } }

        public int InputExistingDimensionRowsReceived { get { return _inputExistingDimensionRowsReceived; } }
        /// <summary>
        /// Every Add takes the shared lock, so concurrent increments from different threads are not
        /// lost. The same lock is taken by ExtractAndReset, so an Add lands either wholly before or
        /// wholly after an extraction.
        /// </summary>
        public void InputExistingDimensionRowsReceivedAdd(int add) { lock (_lock) { _inputExistingDimensionRowsReceived += add; } }
        public int InputSpecialMembersRowsReceived { get { return _inputSpecialMembersRowsReceived; } }
        public void InputSpecialMembersRowsReceivedAdd(int add) { lock (_lock) { _inputSpecialMembersRowsReceived += add; } }
        public int InputSourceSystemRowsReceived { get { return _inputSourceSystemRowsReceived; } }
        public void InputSourceSystemRowsReceivedAdd(int add) { lock (_lock) { _inputSourceSystemRowsReceived += add; } }

        public int OutputUnchangedRowsSent { get { return _outputUnchangedRowsSent; } }
        public void OutputUnchangedRowsSentAdd(int add) { lock (_lock) { _outputUnchangedRowsSent += add; } }
        public int OutputNewRowsSent { get { return _outputNewRowsSent; } }
        public void OutputNewRowsSentAdd(int add) { lock (_lock) { _outputNewRowsSent += add; } }
        public int OutputDeletedRowsSent { get { return _outputDeletedRowsSent; } }
        public void OutputDeletedRowsSentAdd(int add) { lock (_lock) { _outputDeletedRowsSent += add; } }
        public int OutputUpdatedSCD1RowsSent { get { return _outputUpdatedSCD1RowsSent; } }
        public void OutputUpdatedSCD1RowsSentAdd(int add) { lock (_lock) { _outputUpdatedSCD1RowsSent += add; } }
        public int OutputExpiredSCD2RowsSent { get { return _outputExpiredSCD2RowsSent; } }
        public void OutputExpiredSCD2RowsSentAdd(int add) { lock (_lock) { _outputExpiredSCD2RowsSent += add; } }
        public int OutputNewSCD2RowsSent { get { return _outputNewSCD2RowsSent; } }
        public void OutputNewSCD2RowsSentAdd(int add) { lock (_lock) { _outputNewSCD2RowsSent += add; } }

        public int MatchPrepWorkUnitsBuilt { get { return _matchPrepWorkUnitsBuilt; } }
        public void MatchPrepWorkUnitsBuiltAdd(int add) { lock (_lock) { _matchPrepWorkUnitsBuilt += add; } }
        public int MatchPrepRowsBuiltIntoWorkUnits { get { return _matchPrepRowsBuiltIntoWorkUnits; } }
        public void MatchPrepRowsBuiltIntoWorkUnitsAdd(int add) { lock (_lock) { _matchPrepRowsBuiltIntoWorkUnits += add; } }
        public int MatchPrepBulkMatchedRows { get { return _matchPrepBulkMatchedRows; } }
        public void MatchPrepBulkMatchedRowsAdd(int add) { lock (_lock) { _matchPrepBulkMatchedRows += add; } }

        public int MatchingSkippedRows { get { return _matchingSkippedRows; } }
        public void MatchingSkippedRowsAdd(int add) { lock (_lock) { _matchingSkippedRows += add; } }
        public int MatchingRegularDeterminations { get { return _matchingRegularDeterminations; } }
        public void MatchingRegularDeterminationsAdd(int add) { lock (_lock) { _matchingRegularDeterminations += add; } }
        public int MatchingSortOptimizationDeterminations { get { return _matchingSortOptimizationDeterminations; } }
        public void MatchingSortOptimizationDeterminationsAdd(int add) { lock (_lock) { _matchingSortOptimizationDeterminations += add; } }
        public int MatchingUndetermined { get { return _matchingUndetermined; } }
        public void MatchingUndeterminedAdd(int add) { lock (_lock) { _matchingUndetermined += add; } }

        /// <summary>
        /// Elapsed getters read without taking the lock; the Start and Stop methods below do take
        /// it.
        /// </summary>
        public TimeSpan ThreadDelayReceivingInputRows { get { return _threadDelayReceivingInputRowsStopwatch.Elapsed; } }
        public void ThreadDelayReceivingInputRowsStart() { lock (_lock) { _threadDelayReceivingInputRowsStopwatch.Start(); } }
        public void ThreadDelayReceivingInputRowsStop() { lock (_lock) { _threadDelayReceivingInputRowsStopwatch.Stop(); } }
        public TimeSpan ThreadDelayProcessingRows { get { return _threadDelayProcessingRowsStopwatch.Elapsed; } }
        public void ThreadDelayProcessingRowsStart() { lock (_lock) { _threadDelayProcessingRowsStopwatch.Start(); } }
        public void ThreadDelayProcessingRowsStop() { lock (_lock) { _threadDelayProcessingRowsStopwatch.Stop(); } }
        public TimeSpan ThreadDelayMatchingRows { get { return _threadDelayMatchingRowsStopwatch.Elapsed; } }
        public void ThreadDelayMatchingRowsStart() { lock (_lock) { _threadDelayMatchingRowsStopwatch.Start(); } }
        public void ThreadDelayMatchingRowsStop() { lock (_lock) { _threadDelayMatchingRowsStopwatch.Stop(); } }
        public TimeSpan ThreadDelayCachingRows { get { return _threadDelayCachingRowsStopwatch.Elapsed; } }
        /// <summary>
        /// StopwatchThreadsafe looks up the calling thread's id, so only a Stop from the same
        /// thread ends this timing. The class lock is taken before the stopwatch's own lock, the
        /// same order the copy constructor in ExtractAndReset uses.
        /// </summary>
        public void ThreadDelayCachingRowsStart() { lock (_lock) { _threadDelayCachingRowsStopwatch.Start(); } }
        public void ThreadDelayCachingRowsStop() { lock (_lock) { _threadDelayCachingRowsStopwatch.Stop(); } }
        #endregion Public Properties

        #region Copy
        /// <summary>
        /// Create a copy of a statistics structure holding the statistics of the current interval,
        /// then reset this structure so a new interval starts.
        /// </summary>
        /// <returns></returns>
        public StatisticsStruct ExtractAndReset()
        {
            // Built before taking the lock; its fresh start time and new stopwatches are
            // overwritten below, except that the live ones are what get replaced.
            StatisticsStruct copy = new StatisticsStruct();
            try
            {
                // Lock everything we're touching, so no changes can occur while we're copying
                lock (_lock)
                {
                    // Copy/Reset Interval Time
                    copy._intervalStart = this._intervalStart;
                    // DateTime.Now is read twice, so the copy's end and the live instance's new
                    // start can differ by a tiny amount. Example: an interval that began at
                    // 10:00:00 and is extracted at 10:05:00 yields a copy covering 10:00:00 to
                    // 10:05:00, and the live instance restarts at 10:05:00.
                    copy._intervalEnd = DateTime.Now;
                    this._intervalStart = DateTime.Now;
                    this._intervalEnd = DateTime.MinValue;

                    // Copy/Reset Input Statistics
                    copy._inputExistingDimensionRowsReceived = this._inputExistingDimensionRowsReceived;
                    copy._inputSpecialMembersRowsReceived = this._inputSpecialMembersRowsReceived;
                    copy._inputSourceSystemRowsReceived = this._inputSourceSystemRowsReceived;
                    // Resetting inside the same lock as the copy means no Add can fall between
                    // copying and zeroing, so no increment is lost or counted in two intervals.
                    this._inputExistingDimensionRowsReceived = 0;
                    this._inputSpecialMembersRowsReceived = 0;
                    this._inputSourceSystemRowsReceived = 0;

                    // Copy/Reset Output Statistics
                    copy._outputUnchangedRowsSent = this._outputUnchangedRowsSent;
                    copy._outputNewRowsSent = this._outputNewRowsSent;
                    copy._outputDeletedRowsSent = this._outputDeletedRowsSent;
                    copy._outputUpdatedSCD1RowsSent = this._outputUpdatedSCD1RowsSent;
                    copy._outputExpiredSCD2RowsSent = this._outputExpiredSCD2RowsSent;
                    copy._outputNewSCD2RowsSent = this._outputNewSCD2RowsSent;
                    this._outputUnchangedRowsSent = 0;
                    this._outputNewRowsSent = 0;
                    this._outputDeletedRowsSent = 0;
                    this._outputUpdatedSCD1RowsSent = 0;
                    this._outputExpiredSCD2RowsSent = 0;
                    this._outputNewSCD2RowsSent = 0;

                    // Copy/Reset Match Prep Statistics
                    copy._matchPrepWorkUnitsBuilt = this._matchPrepWorkUnitsBuilt;
                    copy._matchPrepRowsBuiltIntoWorkUnits = this._matchPrepRowsBuiltIntoWorkUnits;
                    copy._matchPrepBulkMatchedRows = this._matchPrepBulkMatchedRows;
                    this._matchPrepWorkUnitsBuilt = 0;
                    this._matchPrepRowsBuiltIntoWorkUnits = 0;
                    this._matchPrepBulkMatchedRows = 0;

                    // Copy/Reset Matching Decision Information
                    copy._matchingSkippedRows = this._matchingSkippedRows;
                    copy._matchingRegularDeterminations = this._matchingRegularDeterminations;
                    copy._matchingSortOptimizationDeterminations = this._matchingSortOptimizationDeterminations;
                    copy._matchingUndetermined = this._matchingUndetermined;
                    this._matchingSkippedRows = 0;
                    this._matchingRegularDeterminations = 0;
                    this._matchingSortOptimizationDeterminations = 0;
                    this._matchingUndetermined = 0;

                    #region Copy/Reset Delay
                    // ...ReceivingInputRows
                    copy._threadDelayReceivingInputRowsStopwatch = _threadDelayReceivingInputRowsStopwatch;
                    _threadDelayReceivingInputRowsStopwatch = new Stopwatch();
                    // If a wait is in progress it is split at the extraction point. Example: a
                    // wait running 3 seconds before extraction and 2 seconds after reports 3
                    // seconds in the copy and 2 seconds in the next interval.
                    if (copy._threadDelayReceivingInputRowsStopwatch.IsRunning)
                    { // This preserves time in any current intervals, allowing continuous measures
                        copy._threadDelayReceivingInputRowsStopwatch.Stop();
                        _threadDelayReceivingInputRowsStopwatch.Start();
                    }

                    // ...ProcessingRows
                    copy._threadDelayProcessingRowsStopwatch = _threadDelayProcessingRowsStopwatch;
                    // Same handover and split as the receiving stopwatch above.
                    _threadDelayProcessingRowsStopwatch = new Stopwatch();
                    if (copy._threadDelayProcessingRowsStopwatch.IsRunning) 
                    { // This preserves time in any current intervals, allowing continuous measures
                        copy._threadDelayProcessingRowsStopwatch.Stop();
                        _threadDelayProcessingRowsStopwatch.Start();
                    }

                    // ...MatchingRows
                    copy._threadDelayMatchingRowsStopwatch = new StopwatchThreadsafe(_threadDelayMatchingRowsStopwatch);

                    // ...CachingRows
                    copy._threadDelayCachingRowsStopwatch = new StopwatchThreadsafe(_threadDelayCachingRowsStopwatch);

                    #endregion Copy/Reset Delay
                }
            }
            catch (Exception ex)
            {
                // The lock statement has already released the lock before this runs. The original
                // exception is kept as the inner exception, and its message is appended to a fixed
                // prefix.
                throw new Exception("Error in extract and reset of StatisticsStruct: " + ex.Message, ex);
            }

            // The returned copy holds the finished interval's counters, times and moved
            // stopwatches, while this instance keeps counting from zero.
            return copy;
        }
        #endregion Copy
    }
}
