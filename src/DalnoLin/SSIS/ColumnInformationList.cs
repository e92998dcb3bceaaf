/*
 * Holds a list of ColumnInformation objects with lookups by column name or lineage ID. It can be
 * filled by copying every column of an SSIS virtual input.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace DalnoLin.SSIS
{
	public class ColumnInformationList : List<ColumnInformation>
	{
		public ColumnInformationList()
		{
		}
		
		/// <summary>
		/// This is a linear, case-sensitive scan that returns the first match and throws instead of
		/// returning null when no column has the name.
		/// </summary>
		public ColumnInformation this[string columnName]
		{
			get 
			{
				foreach (ColumnInformation ci in this)
				{
					if (ci.Name == columnName)
					{
						return ci;
					}
				}
				
				throw new ArgumentOutOfRangeException("columnName", "Column '" + columnName + "' was not in the list.");
			}
		}
		
		public bool Contains(int lineageID)
		{
			foreach (ColumnInformation ci in this)
			{
				if (ci.LineageID == lineageID)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The this[i] here is the inherited integer indexer, not the name lookup; it returns the
		/// first matching position, or -1.
		/// </summary>
		public int IndexOf(int lineageID)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].LineageID == lineageID)
				{
					return i;
				}
			}
			return -1;
		}
		
		public ColumnInformationList(
			IDTSVirtualInputColumnCollection100 virtualColumns)
		{
			// Columns are copied in the order the collection enumerates them.
			foreach(IDTSVirtualInputColumn100 virtualColumn in virtualColumns)
			{
				this.Add(new ColumnInformation(virtualColumn.Name,
				                               virtualColumn.LineageID,
				                               virtualColumn.DataType,
				                               virtualColumn.Length,
				                               virtualColumn.Precision,
				                               virtualColumn.Scale,
				                               virtualColumn.CodePage));
			}
		}
	}
}
