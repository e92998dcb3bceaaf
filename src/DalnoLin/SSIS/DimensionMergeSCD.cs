/*
 * Declares the pipeline component's inputs, outputs and configuration property at design time. It
 * creates three named inputs and one output per value of the configuration's output enumeration.
 * It then adds a custom property holding a configuration built from those inputs and outputs. The
 * configuration finds the inputs by the constants below and the outputs by the enumeration's
 * names, so both sets of names must keep agreeing.
 */
using System;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// The Dimension Merge Slowly Changing Dimension component: merges a source system's rows and the special
    /// members into an existing dimension, routing each row to the output of its kind.
    /// </summary>
    [DtsPipelineComponent(DisplayName = "Dimension Merge Slowly Changing Dimension",
        Description = "Merges source system and special member rows into an existing dimension",
        UITypeName = "DalnoLin.SSIS.DimensionMergeSCDUI, DalnoLin.SSIS")]
    public class DimensionMergeSCD : PipelineComponent
    {
        #region Constants
        /// <summary>
        /// These names are the keys the configuration's constructor uses to index the input
        /// collection.
        /// </summary>
        public const string INPUT_EXISTING_DIMENSION = "Existing Dimension";
        public const string INPUT_SOURCE_SYSTEM = "Source System";
        public const string INPUT_SPECIAL_MEMBERS = "Special Members";
        public const string PROPERTY_CONFIGURATION = "Configuration";
        #endregion

        #region Design Time Methods
        public override void ProvideComponentProperties()
        {
            foreach (string strInput in new string[] { INPUT_EXISTING_DIMENSION, INPUT_SOURCE_SYSTEM, INPUT_SPECIAL_MEMBERS })
            {
                ComponentMetaData.InputCollection.New().Name = strInput;
            }
            foreach (string strOutput in SSISUtility.EnumEx.GetNames(typeof(DimensionMergeSCDConfiguration.Output_Type)))
            {
                ComponentMetaData.OutputCollection.New().Name = strOutput;
            }

            // Must run after the inputs and outputs are created, because the configuration's
            // constructor looks each of them up by name in this same metadata.
            Utility.CustomProperty.Create(ComponentMetaData, PROPERTY_CONFIGURATION, new DimensionMergeSCDConfiguration(ComponentMetaData),
                "The configuration of the component, as edited in its editor", Utility.CustomProperty.CPEx.DenyExpressions);
        }
        #endregion
    }
}
