using System;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Parameters passed in when handling a BeforeMapping event.
    /// </summary>
    public class BeforeMappingEventArgs : EventArgs
    {
        #region Contructors

        public BeforeMappingEventArgs(ColumnInformation sourceColumn, ColumnInformation destColumn)
        {
            // Mapping goes ahead unless a handler sets Cancel to true.
            _cancel = false;
            _sourceColumn = sourceColumn;
            _destColumn = destColumn;
        }

        #endregion

        /// <summary>
        /// Sets whether or not to cancel this column mapping.
        /// </summary>
        public bool Cancel
        {
            // Write-only; the result is read through Cancelled. When several handlers run, the
            // last value set wins, so a later handler can undo an earlier cancel.
            set { _cancel = value; }
        }

        /// <summary>
        /// True to cancel, false to proceed with mapping this column.
        /// </summary>
        public bool Cancelled
        {
            get { return _cancel; }
        }

        /// <summary>
        /// The source column to be sent for mapping.
        /// </summary>
        public ColumnInformation SourceColumn
        {
            get { return _sourceColumn; }
        }

        /// <summary>
        /// The destination column to be mapped.
        /// </summary>
        public ColumnInformation DestColumn
        {
            get { return _destColumn; }
        }

        bool _cancel;
        ColumnInformation _sourceColumn;
        ColumnInformation _destColumn;
    }
}
