/*
 * Carries a proposed source-to-destination column mapping and lets a handler veto it before it is
 * made.
 */
using System;

namespace DalnoLin.SSIS
{
	public class BeforeMappingEventArgs : EventArgs
	{
		private bool _cancel;
		private readonly ColumnInformation _sourceColumn;
		private readonly ColumnInformation _destColumn;
		
		public BeforeMappingEventArgs(ColumnInformation sourceColumn, ColumnInformation destColumn)
		{
			_cancel = false;
			
			_sourceColumn = sourceColumn;
			_destColumn = destColumn;
		}
		
		/// <summary>
		/// The flag is write-only here and read back through Cancelled; it starts false, so the
		/// mapping proceeds unless some handler sets it.
		/// </summary>
		public bool Cancel 
		{
			set { _cancel = value; }
		}
		
		public bool Cancelled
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
