/*
 * Runs configuration validation on one background thread, started on the first request, and shows
 * each result in a list view. Each request stores a fresh clone as the single pending item and
 * signals an auto-reset event. Requests made while a validation runs overwrite the pending item,
 * so only the latest configuration is validated next. Results reach the list through BeginInvoke
 * on the UI thread. Stop sets a flag, wakes the thread and waits for it to end.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Validates the configuration being edited off the UI thread, and shows the warnings and errors in a list.
    /// </summary>
    internal class ValidationThread
    {
        private readonly ListView _resultsList;
        private readonly DimensionMergeSCDConfiguration _configuration;
        private readonly AutoResetEvent _wake = new AutoResetEvent(false);
        private readonly object _lock = new object();
        private DimensionMergeSCDConfiguration _pending;
        private bool _stopping;
        private Thread _thread;

        public ValidationThread(ListView resultsList, DimensionMergeSCDConfiguration configuration)
        {
            _resultsList = resultsList;
            _configuration = configuration;
        }

        /// <summary>Validates a copy of the configuration as it stands now; the list shows the result when it is done.</summary>
        public void ValidateAsynchronously()
        {
            lock (_lock)
            {
                // A clone, so edits made while validating do not change what is being checked.
                _pending = _configuration.Clone();
                if (_thread == null)
                {
                    _thread = new Thread(Run) { IsBackground = true, Name = "Dimension Merge SCD validation" };
                    _thread.Start();
                }
            }
            // Signalled outside the lock; several signals before the thread wakes count as one.
            _wake.Set();
        }

        public void Stop()
        {
            lock (_lock)
            {
                _stopping = true;
            }
            _wake.Set();
            // Join waits for any validation in progress to finish before returning.
            if (_thread != null)
            {
                _thread.Join();
            }
        }

        private void Run()
        {
            while (true)
            {
                _wake.WaitOne();
                DimensionMergeSCDConfiguration toValidate;
                lock (_lock)
                {
                    if (_stopping)
                    {
                        // The flag is checked under the lock straight after each wake, so Stop
                        // wins over any pending request.
                        return;
                    }
                    toValidate = _pending;
                    _pending = null;
                }
                // Null when an earlier loop already took the request this wake-up was for.
                if (toValidate == null)
                {
                    continue;
                }

                List<WarningOrError> results = toValidate.Validate();
                try
                {
                    // BeginInvoke hands the results to the UI thread without waiting for them to
                    // be shown.
                    _resultsList.BeginInvoke((MethodInvoker)delegate { ShowResults(results); });
                }
                catch (InvalidOperationException)
                {
                    // The list is gone: the editor closed while validating
                }
            }
        }

        private void ShowResults(List<WarningOrError> results)
        {
            _resultsList.BeginUpdate();
            _resultsList.Items.Clear();
            foreach (WarningOrError result in results)
            {
                // Image index 0 marks an error and 1 a warning.
                _resultsList.Items.Add(result.Message, result.IsError ? 0 : 1);
            }
            _resultsList.EndUpdate();
        }
    }
}
