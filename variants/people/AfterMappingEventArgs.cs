/*
 * Carries the source and destination columns of a mapping that has been made; both are fixed at
 * construction.
 */
using System;

namespace DalnoLin.SSIS
{
	public class AfterMappingEventArgs : EventArgs
	{
		private readonly ColumnInformation _sourceColumn;
		private readonly ColumnInformation _destColumn;
		
		public AfterMappingEventArgs(
			ColumnInformation sourceColumn, 
			ColumnInformation destColumn)
		{
			_sourceColumn = sourceColumn;
			_destColumn = destColumn;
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
