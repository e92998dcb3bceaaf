/*
 * Carries a source and a destination column as event data, plus a cancel flag that the constructor
 * starts at false. Handlers write the flag through Cancel, and code holding the arguments reads it
 * back through Cancelled.
 */
using System;

namespace DalnoLin.SSIS
{
    public class BeforeMappingEventArgs : EventArgs
    {
        private Boolean _cancel;
        private ColumnInformation _sourceColumn;
        private ColumnInformation _destColumn;

        public BeforeMappingEventArgs(ColumnInformation sourceColumn, ColumnInformation destColumn)
        {
            _cancel = false;
            _sourceColumn = sourceColumn;
            _destColumn = destColumn;
        }

        /// <summary>
        /// Write-only, and each set overwrites the flag, so a later false clears an earlier true.
        /// </summary>
        public Boolean Cancel
        {
            set { _cancel = value; }
        }

        public Boolean Cancelled
        {
            get { return _cancel; }
        }

        public ColumnInformation SourceColumn
        {
            get { return _sourceColumn; }
        }

        public ColumnInformation DestColumn
        {
            get { return _destColumn; }
        }
    }
}
