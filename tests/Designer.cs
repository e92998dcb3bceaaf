/*
 * Test helpers that play the designer's part. DropComponent builds fresh metadata and lets
 * DimensionMergeSCD add its inputs, outputs and properties. It then attaches made-up upstream
 * columns to those inputs and marks outputs as attached. LoadConfiguration reads the saved
 * configuration back from the component's Configuration property. ProvideComponentProperties must
 * run first, because Attach looks the inputs up by name.
 */
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace DalnoLin.SSIS.Tests
{
    /// <summary>Does the SSIS designer's part: drops the component on a data flow and wires upstream columns to it.</summary>
    internal static class Designer
    {
        public static ComponentMetaData100 DropComponent(bool attachSpecialMembers)
        {
            ComponentMetaData100 md = new ComponentMetaData100 { Name = "Dimension Merge SCD" };
            new DimensionMergeSCD { ComponentMetaData = md }.ProvideComponentProperties();
            Attach(md, "Existing Dimension", "CustomerKey", DataType.DT_I4, "Name", DataType.DT_WSTR, "IsCurrent", DataType.DT_STR,
                "IsInferred", DataType.DT_I4, "Updated", DataType.DT_DBTIMESTAMP, "Batch", DataType.DT_UI8, "Source", DataType.DT_WSTR);
            Attach(md, "Source System", "SrcKey", DataType.DT_I4, "SrcName", DataType.DT_WSTR);
            if (attachSpecialMembers)
            {
                Attach(md, "Special Members", "SpecialKey", DataType.DT_I4, "SpecialName", DataType.DT_WSTR);
            }
            // Every output except Invalid Input counts as attached. A fresh configuration
            // therefore has exactly one unattached output to warn about.
            foreach (Output100 output in md.OutputCollection)
            {
                output.IsAttached = output.Name != "Invalid Input";
            }
            return md;
        }

        /// <summary>
        /// namesAndTypes alternates a column name and its DataType. Every column gets length 50 and
        /// zero precision, scale and code page. An odd count reads past the end of the array and
        /// throws.
        /// </summary>
        private static void Attach(ComponentMetaData100 md, string input, params object[] namesAndTypes)
        {
            ColumnCollection100 upstream = new ColumnCollection100();
            for (int i = 0; i < namesAndTypes.Length; i += 2)
            {
                Column100 column = upstream.New();
                column.Name = (string)namesAndTypes[i];
                column.SetDataTypeProperties((DataType)namesAndTypes[i + 1], 50, 0, 0, 0);
            }
            ((Input100)md.InputCollection[input]).Attach(upstream);
        }

        public static DimensionMergeSCDConfiguration LoadConfiguration(IDTSComponentMetaData100 md)
        {
            bool loadError = false;
            return (DimensionMergeSCDConfiguration)Utility.CustomProperty.Load(md, DimensionMergeSCD.PROPERTY_CONFIGURATION, new DimensionMergeSCDConfiguration(md), ref loadError);
        }
    }
}
