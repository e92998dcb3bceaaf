/*
 * Tests DimensionMergeSCDConfiguration against metadata built by the Designer helpers. It covers
 * the inputs, outputs and default configuration that ProvideComponentProperties creates. It checks
 * that a save into the Configuration property and a load back give the same encoded text, and that
 * a Clone shares no settings or mappings with its source. It also covers looking up column
 * definitions by type, group and name, and the findings that Validate returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Xunit;
using Config = DalnoLin.SSIS.DimensionMergeSCDConfiguration;

namespace DalnoLin.SSIS.Tests
{
    public class DimensionMergeSCDConfigurationTests
    {
        [Fact]
        public void ProvideComponentPropertiesGivesTheInputsOutputsAndDefaultConfiguration()
        {
            // Nothing is attached upstream here. The default configuration therefore has no column
            // definitions and sees the Source System input as unattached.
            ComponentMetaData100 md = new ComponentMetaData100 { Name = "Dimension Merge SCD" };
            new DimensionMergeSCD { ComponentMetaData = md }.ProvideComponentProperties();

            Assert.Equal(new[] { "Existing Dimension", "Source System", "Special Members" }, md.InputCollection.Cast<IDTSInput100>().Select(i => i.Name));
            Assert.Equal(new[] { "Unchanged", "New", "Deleted", "Updated SCD1", "Expired SCD2", "New SCD2", "Invalid Input" },
                md.OutputCollection.Cast<IDTSOutput100>().Select(o => o.Name));
            // Single() asserts that the whole configuration lives in one custom property, stored
            // as XML text.
            IDTSCustomProperty100 property = md.CustomPropertyCollection.Cast<IDTSCustomProperty100>().Single();
            Assert.Equal("Configuration", property.Name);
            Assert.StartsWith("<DimensionMergeSCDConfiguration ", (string)property.Value);

            Config config = Designer.LoadConfiguration(md);
            Assert.Equal(300, config.ProcessingTimeout);
            Assert.False(config.Input_SourceSystem.IsAttached);
            Assert.Empty(config.InputColumnDefinitions);
        }

        [Fact]
        public void ChangedSettingsAndMappingsAreSavedIntoTheComponentAndLoadedBackEqual()
        {
            // With upstream columns attached, the test expects one column definition for each of
            // the seven Existing Dimension columns.
            ComponentMetaData100 md = Designer.DropComponent(true);
            Config config = Designer.LoadConfiguration(md);
            Assert.Equal(7, config.InputColumnDefinitions.Count);
            Assert.Equal(2, config.Input_SpecialMembers.Columns.Count);

            // Settings of many kinds are moved away from their defaults, so the save and load
            // round trip has to carry each of them.
            config.SCD2DateHandling.NowVariableName = "User::Now";
            config.SCD2DateHandling.GapGranularityUnit = Config.SCD2DateHandler.GapGranularityUnitType.Minute;
            config.SCD2DateHandling.GapOffset = Config.SCD2DateHandler.GapOffsetType.Minus_One_Unit;
            config.SCD2DateHandling.SpecifiedExpiryDateForCurrentRecords = new DateTime(2030, 12, 31, 23, 59, 0);
            config.SurrogateKeyHandling.ManageKeys = true;
            config.SurrogateKeyHandling.SeedManual = 1000;
            config.SurrogateKeyHandling.IncrementVariable = "User::Step";
            config.InferredMemberFalseValueForIntegers = -1;
            config.CounterOutputNew = "User::NewRows";
            // A null counter name has to come back from the round trip as null.
            config.CounterOutputDeleted = null;
            config.HashingAlgorithm = SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash;
            config.NumProcessingThreads = 4;
            config.SetDebugShow(Config.DebugMessageType.BKMatching, true);
            config.SetDebugShow(Config.DebugMessageType.Output, true);
            config.GetOutputColumnDefinitionList(Config.Output_Type.Invalid_Input).UserIsAwareOutputIsntAttached = true;
            config.InputColumnDefinitions.GetItemByExistingDimension("IsCurrent").ColumnType = Config.SCDColumnType.SCD2CurrentRecord;
            config.InputColumnDefinitions.GetItemByExistingDimension("CustomerKey").MapSourceSystemColumn(config.Input_SourceSystem.Columns["SrcKey"]);
            config.InputColumnDefinitions.GetItemByExistingDimension("Name").MapSpecialMembersColumn(config.Input_SpecialMembers.Columns["SpecialName"]);
            // Batch is a DT_UI8 column. Its unspecified audit value is set to ulong.MaxValue both
            // as text and as a number, to check that the largest value survives.
            Config.InputColumnDefinition batch = config.InputColumnDefinitions.GetItemByExistingDimension("Batch");
            batch.ColumnType = Config.SCDColumnType.Audit;
            batch.AuditValueUnspecified = "18446744073709551615";
            batch.AuditValueUnspecifiedInteger = ulong.MaxValue;
            config.InputColumnDefinitions.GetItemByExistingDimension("Updated").AuditValueUnspecifiedDateTime = new DateTime(1900, 1, 1);

            Utility.CustomProperty.Save(md, DimensionMergeSCD.PROPERTY_CONFIGURATION, config, false);
            Config loaded = Designer.LoadConfiguration(md);

            // Equal encoded text checks the whole configuration at once. The checks after it pin
            // values that text could distort: a date to the minute, the decimal seed, a null,
            // flags and mappings.
            Assert.Equal(config.EncodeToString(), loaded.EncodeToString());
            Assert.Equal(new DateTime(2030, 12, 31, 23, 59, 0), loaded.SCD2DateHandling.SpecifiedExpiryDateForCurrentRecords);
            Assert.Equal(1000m, loaded.SurrogateKeyHandling.SeedManual);
            Assert.Null(loaded.CounterOutputDeleted);
            Assert.True(loaded.GetDebugShow(Config.DebugMessageType.BKMatching));
            Assert.False(loaded.GetDebugShow(Config.DebugMessageType.Status));
            Assert.Equal(ulong.MaxValue, loaded.InputColumnDefinitions.GetItemByExistingDimension("Batch").AuditValueUnspecifiedInteger);
            // The loaded mapping is expected to carry the same lineage ID as the Source System
            // column it was mapped to.
            Assert.Equal(config.Input_SourceSystem.Columns["SrcKey"].LineageID,
                loaded.InputColumnDefinitions.GetItemByExistingDimension("CustomerKey").SourceSystemColumn.LineageID);
            Assert.Equal("SpecialName", loaded.InputColumnDefinitions.GetItemByExistingDimension("Name").SpecialMembersColumn.Name);
            Assert.True(loaded.GetOutputColumnDefinitionList(Config.Output_Type.Invalid_Input).UserIsAwareOutputIsntAttached);

            // The clone starts with the same encoded text. Changing its seed and dropping its
            // mappings must leave the loaded configuration unchanged.
            Config copy = loaded.Clone();
            Assert.Equal(loaded.EncodeToString(), copy.EncodeToString());
            copy.SurrogateKeyHandling.SeedManual = 5;
            copy.InputColumnDefinitions.RemoveAllSourceSystemColumnMappings();
            Assert.Equal(1000m, loaded.SurrogateKeyHandling.SeedManual);
            Assert.NotNull(loaded.InputColumnDefinitions.GetItemByExistingDimension("CustomerKey").SourceSystemColumn);
        }

        [Fact]
        public void ColumnDefinitionsAreFoundByTypeGroupAndNameAndTheirMappingsRemoved()
        {
            Config config = new Config(Designer.DropComponent(true));
            Config.InputColumnDefinitionList defs = config.InputColumnDefinitions;
            // GetItem returns null for a column type that no definition has yet.
            Assert.Null(defs.GetItem(Config.SCDColumnType.InferredMemberIndicator));
            defs.GetItemByExistingDimension("IsInferred").ColumnType = Config.SCDColumnType.InferredMemberIndicator;
            defs.GetItemByExistingDimension("Updated").ColumnType = Config.SCDColumnType.Audit;
            defs.GetItemByExistingDimension("Batch").ColumnType = Config.SCDColumnType.Audit;
            Assert.Equal(DataType.DT_I4, defs.GetItem(Config.SCDColumnType.InferredMemberIndicator).DataType);
            // GetItems returns every definition whose type falls in the group, in column order, so
            // Updated comes before Batch.
            Assert.Equal(new[] { "Updated", "Batch" }, defs.GetItems(Config.SCDColumnTypeGroup.Auditing).Select(d => d.Name));
            Assert.Null(defs.GetItemByExistingDimension("Missing"));

            defs.GetItemByExistingDimension("CustomerKey").MapSourceSystemColumn(config.Input_SourceSystem.Columns["SrcKey"]);
            defs.GetItemByExistingDimension("CustomerKey").MapSpecialMembersColumn(config.Input_SpecialMembers.Columns["SpecialKey"]);
            // Each removal clears only its own kind of mapping. Removing the Source System
            // mappings leaves CustomerKey's Special Members mapping in place.
            defs.RemoveAllSourceSystemColumnMappings();
            Assert.Null(defs.GetItemByExistingDimension("CustomerKey").SourceSystemColumn);
            Assert.NotNull(defs.GetItemByExistingDimension("CustomerKey").SpecialMembersColumn);
            defs.RemoveAllSpecialMembersColumnMappings();
            Assert.Null(defs.GetItemByExistingDimension("CustomerKey").SpecialMembersColumn);
        }

        [Fact]
        public void ValidationFlagsInvalidIndicatorTypesAndUnattachedOutputs()
        {
            Config config = new Config(Designer.DropComponent(true));
            // A fresh configuration with Special Members attached reports just one finding, a
            // warning that Invalid Input is unattached. Setting the awareness flag silences it.
            Assert.Equal(new[] { "The Invalid Input output is not attached" }, config.Validate().Select(r => r.Message));
            Assert.False(config.Validate()[0].IsError);
            config.GetOutputColumnDefinitionList(Config.Output_Type.Invalid_Input).UserIsAwareOutputIsntAttached = true;
            Assert.Empty(config.Validate());

            config.InputColumnDefinitions.GetItemByExistingDimension("IsCurrent").ColumnType = Config.SCDColumnType.SCD2CurrentRecord;
            config.InputColumnDefinitions.GetItemByExistingDimension("IsInferred").ColumnType = Config.SCDColumnType.InferredMemberIndicator;
            Assert.Empty(config.Validate());

            // IsCurrent and IsInferred go back to Other, so only the DT_DBTIMESTAMP column Updated
            // holds a role. Only its error is then reported.
            config.InputColumnDefinitions.GetItemByExistingDimension("IsCurrent").ColumnType = Config.SCDColumnType.Other;
            config.InputColumnDefinitions.GetItemByExistingDimension("Updated").ColumnType = Config.SCDColumnType.SCD2CurrentRecord;
            config.InputColumnDefinitions.GetItemByExistingDimension("IsInferred").ColumnType = Config.SCDColumnType.Other;
            List<WarningOrError> results = config.Validate();
            // The message names the column and its type, and the finding is an error rather than a
            // warning.
            Assert.Equal(new[] { "Current Member column Updated is a DT_DBTIMESTAMP - this is not a valid type for the current member column" }, results.Select(r => r.Message));
            Assert.True(results[0].IsError);

            config.InputColumnDefinitions.GetItemByExistingDimension("Updated").ColumnType = Config.SCDColumnType.InferredMemberIndicator;
            Assert.Equal(new[] { "Inferred Member column Updated is a DT_DBTIMESTAMP - this is not a valid type for the inferred member column" }, config.Validate().Select(r => r.Message));
        }
    }
}
