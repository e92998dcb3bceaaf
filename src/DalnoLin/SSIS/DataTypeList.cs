/*
 * Builds fixed groupings of the SSIS wrapper DataType enum values and answers membership checks
 * against them. The static constructor walks every enum value once, adding each to All and sorting
 * it into the integral, date/time and boolean groups by matching text in its name. Callers can
 * also build their own list from an array and test it with Contains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalnoLin.SSIS
{
    public class DataTypeList
    {
        public static readonly DataTypeList All;
        public static readonly DataTypeList IntegralValued;
        public static readonly DataTypeList DateValued;
        public static readonly DataTypeList BooleanValued;

        private readonly List<Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType> _list;

        static DataTypeList()
        {
            All = new DataTypeList();
            IntegralValued = new DataTypeList();
            DateValued = new DataTypeList();
            BooleanValued = new DataTypeList();

            foreach (Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType dataType in Enum.GetValues(typeof(Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType)))
            {
                All.Add(dataType);

                // DT_IMAGE is left out because its name contains "DT_I"; the "DT_UI" test adds the
                // unsigned types, which the "DT_I" test does not match.
                if((dataType.ToString().Contains("DT_I") && dataType != Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_IMAGE) || dataType.ToString().Contains("DT_UI"))
                {
                    IntegralValued.Add(dataType);
                }

                // Names containing DATE or TIME count, except those that also contain BYREF.
                if ((dataType.ToString().Contains("DATE") || dataType.ToString().Contains("TIME")) && !dataType.ToString().Contains("BYREF"))
                {
                    DateValued.Add(dataType);
                }

                if (dataType == Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_BOOL)
                {
                    BooleanValued.Add(dataType);
                }
            }
        }

        /// <summary>
        /// Leaves the list empty so the static constructor can fill the preset groups through the
        /// private Add.
        /// </summary>
        private DataTypeList()
        {
            this._list = new List<Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType>();
        }
        public DataTypeList(Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType[] dataTypes)
        {
            this._list = new List<Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType>();
            // The array's order and any duplicates are kept; a null array throws here.
            foreach (Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType dataType in dataTypes)
            {
                this._list.Add(dataType);
            }
        }

        private void Add(Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType dataType)
        {
            this._list.Add(dataType);
        }
        public bool Contains(Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType dataType)
        {
            // Linear scan, so an empty list always gives false.
            foreach (Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType d in this._list)
            {
                if (dataType == d)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
