/*
 * Builds a component's metadata by hand, gives each of its three named inputs a set of upstream
 * columns and adds three package variables. It then finds the editor's type through the
 * component's DtsPipelineComponent attribute, creates the editor by reflection, runs its Edit and
 * prints every custom property afterwards. Attach looks each input up by name, and the collection
 * throws a COMException for a name it lacks, so the inputs must exist before the Attach calls.
 */
using System;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Design;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace DalnoLin.SSIS.Example
{
    /// <summary>
    /// Does the SSIS designer's part: drops a Dimension Merge SCD component on a data flow, wires upstream columns
    /// to its inputs, opens its editor, then prints what the editor stored in the component.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ComponentMetaData100 metadata = new ComponentMetaData100 { Name = "Dimension Merge SCD" };
            new DimensionMergeSCD { ComponentMetaData = metadata }.ProvideComponentProperties();

            // Arguments alternate column name and DataType, so this call gives the
            // existing-dimension input five upstream columns.
            Attach(metadata, DimensionMergeSCD.INPUT_EXISTING_DIMENSION, "CustomerKey", DataType.DT_I4, "CustomerCode", DataType.DT_WSTR,
                "Name", DataType.DT_WSTR, "IsCurrent", DataType.DT_STR, "ValidFrom", DataType.DT_DBTIMESTAMP);
            Attach(metadata, DimensionMergeSCD.INPUT_SOURCE_SYSTEM, "CustomerCode", DataType.DT_WSTR, "Name", DataType.DT_WSTR);
            Attach(metadata, DimensionMergeSCD.INPUT_SPECIAL_MEMBERS, "CustomerKey", DataType.DT_I4, "CustomerCode", DataType.DT_WSTR);

            TaskHost package = new TaskHost();
            package.Variables.Add("StartTime", true, "System", DateTime.Now);
            package.Variables.Add("RowsInserted", false, "User", 0);
            package.Variables.Add("LastCustomerKey", false, "User", 0);

            // GetCustomAttribute gives null when the attribute is absent, and the next line would
            // then fail on UITypeName.
            DtsPipelineComponentAttribute attribute = (DtsPipelineComponentAttribute)Attribute.GetCustomAttribute(typeof(DimensionMergeSCD), typeof(DtsPipelineComponentAttribute));
            // Passing true makes Type.GetType throw when the editor's type name cannot be
            // resolved, instead of returning null.
            IDtsComponentUI ui = (IDtsComponentUI)Activator.CreateInstance(Type.GetType(attribute.UITypeName, true));
            ui.Initialize(metadata, null);
            bool edited = ui.Edit(null, package.Variables, new Connections());

            Console.WriteLine("Edit returned " + edited);
            foreach (IDTSCustomProperty100 property in metadata.CustomPropertyCollection)
            {
                Console.WriteLine(property.Name + ": " + property.Value);
            }
        }

        private static void Attach(ComponentMetaData100 metadata, string input, params object[] namesAndTypes)
        {
            ColumnCollection100 upstream = new ColumnCollection100();
            // Reads pairs, with i as the name and i + 1 as its type; a list of odd length throws
            // IndexOutOfRangeException on its last name.
            for (int i = 0; i < namesAndTypes.Length; i += 2)
            {
                Column100 column = upstream.New();
                column.Name = (string)namesAndTypes[i];
                // Every column gets length 50 and zero precision, scale and code page, whatever
                // its type.
                column.SetDataTypeProperties((DataType)namesAndTypes[i + 1], 50, 0, 0, 0);
            }
            ((Input100)metadata.InputCollection[input]).Attach(upstream);
        }
    }
}
