using System;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// Parameters passed in when handling an AfterMapping event.
    /// </summary>
    public class AfterMappingEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Both columns are stored as given, with no null check. Neither property has a setter, so
        /// the pair stays fixed once the event is raised.
        /// </summary>
        public AfterMappingEventArgs(ColumnInformation sourceColumn, ColumnInformation destColumn)
        {
            _sourceColumn = sourceColumn;
            _destColumn = destColumn;
        }

        #endregion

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

        ColumnInformation _sourceColumn;
        ColumnInformation _destColumn;
    }

}
