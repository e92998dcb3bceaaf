using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace DalnoLin.SSIS
{
    public class ColumnInformationList : List<ColumnInformation>
    {
        /// <summary>
        /// Initializes a new instance of the ColumnInformationList class that is empty.
        /// </summary>
        public ColumnInformationList()
        {
        }

        /// <summary>
        /// Returns the ColumnInformation for the specified column.
        /// </summary>
        public ColumnInformation this[string columnName]
        {
            get
            {
                foreach(ColumnInformation info in this)
                {
                    // Name matching is ordinal and case-sensitive. With duplicate names, the first
                    // entry in list order wins.
                    if (info.Name == columnName)
                    {
                        return info;
                    }
                }

                // A missing name throws rather than returning null, so callers must know the
                // column is present.
                throw (new ArgumentOutOfRangeException("columnName", 
                    "Column '" + columnName + "' was not in the list."));
            }
        }

        /// <summary>
        /// Initializes a new instance of the ColumnInformationList class that contains
        /// objects from the specified virtual input column collection.
        /// </summary>
        public ColumnInformationList(IDTSVirtualInputColumnCollection100 virtualColumns)
        {
            foreach (IDTSVirtualInputColumn100 column in virtualColumns)
            {
                // Entries keep the order of the virtual input collection. Column properties are
                // read once here, when the list is built.
                this.Add(new ColumnInformation(column.Name, column.LineageID, column.DataType,
                    column.Length, column.Precision, column.Scale, column.CodePage));
            }
        }
    }
}
