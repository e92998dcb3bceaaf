/*
 * Tests that drive the component's editor form as a user would and check what reaches the stored
 * configuration. Each test takes a component from Designer.DropComponent, sometimes with its
 * configuration changed first through ComponentWith. It then runs EditorDriver.Edit with an action
 * that sets controls, and the form closes with OK or Cancel. Afterwards the test reads the
 * configuration back with Designer.LoadConfiguration. Most tests then reopen the editor and close
 * it with Cancel, to check that the stored values are loaded into the controls again without
 * saving anything.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DataTransformationServices.Design;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Xunit;
using static DalnoLin.SSIS.Tests.EditorDriver;
using Config = DalnoLin.SSIS.DimensionMergeSCDConfiguration;

namespace DalnoLin.SSIS.Tests
{
    /// <summary>
    /// Every test builds its own component, so the tests share no state apart from the static
    /// helpers used through EditorDriver.
    /// </summary>
    public class DimensionMergeSCDEditorTests
    {
        /// <summary>A component whose stored configuration has the change made to it.</summary>
        private static ComponentMetaData100 ComponentWith(Action<Config> change)
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            Config config = Designer.LoadConfiguration(md);
            change(config);
            // Without this save the change would be made only to the loaded copy, and the editor
            // would open on the unchanged stored configuration.
            Utility.CustomProperty.Save(md, DimensionMergeSCD.PROPERTY_CONFIGURATION, config, false);
            return md;
        }

        /// <summary>
        /// The column is looked up by its existing-dimension name and its SCD role is replaced, so
        /// only that one definition is changed.
        /// </summary>
        private static void SetColumnType(Config config, string column, Config.SCDColumnType columnType)
        {
            config.InputColumnDefinitions.GetItemByExistingDimension(column).ColumnType = columnType;
        }

        private static DataGridViewRow Row(Form editor, string grid, string column)
        {
            // Single throws when no row, or more than one row, has that name in cell 0, so a
            // missing column fails the test. Callers read and write cell 2 of the row, which holds
            // the column's type or value.
            return Find<DataGridView>(editor, grid).Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[0].Value == column);
        }

        private static string[] Messages(Form editor)
        {
            // The item texts are returned in list order, so a caller can compare the whole
            // validation list with SequenceEqual or check Length for an empty list.
            return Find<ListView>(editor, "lvwValidation").Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();
        }

        [Fact]
        public void PerformanceSettingsReachTheComponentAndShowAgain()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            // Edit returns the editor's result, and the assertion expects true because the form is
            // closed with OK.
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Performance");
                Find<CheckBox>(editor, "chkSuppressWarningSortOptimized").Checked = true;
                Find<NumericUpDown>(editor, "nudTimeout").Value = 600;
                Find<RadioButton>(editor, "rbtThreadingManual").Checked = true;
                // The manual thread count only becomes editable after the manual threading option
                // is checked.
                Assert.True(Find<NumericUpDown>(editor, "nudThreadingManualCount").Enabled);
                Find<NumericUpDown>(editor, "nudThreadingManualCount").Value = 3;
                // The combo lists enum names with spaces in place of underscores, and the stored
                // value at 60 is the matching enum member.
                Find<ComboBox>(editor, "cboHashingAlgorithm").SelectedItem = "Austin Appleby Murmur2Hash";
                // The link label follows the chosen hashing algorithm, and the expected text is
                // the same one HashFunctionInformationLink returns in SSISUtilityTests.
                Assert.Equal("http://murmurhash.example/", Find<LinkLabel>(editor, "llbHashLink").Text);
            }, true));

            Config stored = Designer.LoadConfiguration(md);
            Assert.True(stored.SuppressWarningForSortOptimizing);
            Assert.Equal(600, stored.ProcessingTimeout);
            Assert.Equal(3, stored.NumProcessingThreads);
            Assert.Equal(SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash, stored.HashingAlgorithm);
            // Closing with Cancel means this second pass only checks what the controls show on
            // load and stores nothing.
            Edit(md, editor =>
            {
                Assert.Equal(600, Find<NumericUpDown>(editor, "nudTimeout").Value);
                Assert.True(Find<RadioButton>(editor, "rbtThreadingManual").Checked);
                Assert.Equal(3, Find<NumericUpDown>(editor, "nudThreadingManualCount").Value);
                Assert.Equal("Austin Appleby Murmur2Hash", Find<ComboBox>(editor, "cboHashingAlgorithm").SelectedItem);
            }, false);
        }

        [Fact]
        public void SCD2DateHandlingSettingsReachTheComponentAndShowAgain()
        {
            // IsCurrent must already have the current-record role when the editor opens, because
            // the indicator label describes that column's type.
            ComponentMetaData100 md = ComponentWith(config => SetColumnType(config, "IsCurrent", Config.SCDColumnType.SCD2CurrentRecord));
            DateTime expiry = new DateTime(2030, 6, 30);
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "SCD 2 Date Handling");
                Label indicator = Find<Label>(editor, "lblSCD2CurrentMemberIndicator");
                // With no true value typed yet, the label shows the default indicator 'Y' for a
                // DT_STR column.
                Assert.Equal("Current Member column is a DT_STR - 'Y' indicates the current member", indicator.Text);
                Find<ComboBox>(editor, "cboSCD2NowDateVar").Text = "User::Now";
                Find<ComboBox>(editor, "cboSCD2GapGranularityUnit").SelectedItem = "Hour";
                ComboBox offset = Find<ComboBox>(editor, "cboSCD2GapOffset");
                // The offset items take their wording from the granularity unit. With Hour
                // selected, the non-None item reads "Minus One Hour", and it is stored as
                // Minus_One_Unit at 96.
                Assert.Equal(new[] { "None", "Minus One Hour" }, offset.Items.Cast<string>());
                offset.SelectedItem = "Minus One Hour";
                // The specific expiry picker is hidden until the last-expiry setting is "Specified
                // Date" at 86, and it is shown once that setting is chosen.
                Assert.False(Find<DateTimePicker>(editor, "dtpSCD2SpecificExpiry").Visible);
                Find<ComboBox>(editor, "cboSCD2LastExpiry").SelectedItem = "Specified Date";
                Assert.True(Find<DateTimePicker>(editor, "dtpSCD2SpecificExpiry").Visible);
                Find<DateTimePicker>(editor, "dtpSCD2SpecificExpiry").Value = expiry;
                Find<TextBox>(editor, "txtCurrentMemberTrue").Text = "Current";
                // The label is rebuilt as the true-value text changes, so typing "Current"
                // replaces 'Y' in the description.
                Assert.Equal("Current Member column is a DT_STR - 'Current' indicates the current member", indicator.Text);
            }, true));

            Config.SCD2DateHandler stored = Designer.LoadConfiguration(md).SCD2DateHandling;
            Assert.Equal("User::Now", stored.NowVariableName);
            Assert.Equal(Config.SCD2DateHandler.GapGranularityUnitType.Hour, stored.GapGranularityUnit);
            Assert.Equal(Config.SCD2DateHandler.GapOffsetType.Minus_One_Unit, stored.GapOffset);
            Assert.Equal(Config.SCD2DateHandler.DesiredExpirySettingForCurrentRecordType.Specified_Date, stored.DesiredExpirySettingForCurrentRecord);
            Assert.Equal(expiry, stored.SpecifiedExpiryDateForCurrentRecords);
            // The current-member true value is kept on the configuration itself and not on
            // SCD2DateHandling, so it is read from a fresh load.
            Assert.Equal("Current", Designer.LoadConfiguration(md).SCD2CurrentMemberTrueValueForStrings);
            Edit(md, editor =>
            {
                ShowTab(editor, "SCD 2 Date Handling");
                // Text is read here because it shows the entry the combo displays after the stored
                // offset and unit are loaded.
                Assert.Equal("Minus One Hour", Find<ComboBox>(editor, "cboSCD2GapOffset").Text);
                Assert.Equal(expiry, Find<DateTimePicker>(editor, "dtpSCD2SpecificExpiry").Value);
                Assert.Equal("Current", Find<TextBox>(editor, "txtCurrentMemberTrue").Text);
            }, false);
        }

        [Fact]
        public void SurrogateKeySettingsReachTheComponentAndShowAgain()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Surrogate Key Handling");
                // The seed-by-variable option stays disabled until surrogate keys are set to be
                // maintained at 117.
                Assert.False(Find<RadioButton>(editor, "rbtSurrogateKeySeedVariable").Enabled);
                Find<RadioButton>(editor, "rbtSurrogateKeyMaintained").Checked = true;
                Find<RadioButton>(editor, "rbtSurrogateKeySeedVariable").Checked = true;
                // Choosing a variable seed disables the manual seed number and enables the
                // variable combo.
                Assert.False(Find<NumericUpDown>(editor, "nudSurrogateKeySeed").Enabled);
                Assert.True(Find<ComboBox>(editor, "cboSurrogateKeySeedVars").Enabled);
                Find<ComboBox>(editor, "cboSurrogateKeySeedVars").Text = "User::LastKey";
                Find<CheckBox>(editor, "chkSurrogateKeySeedVariableGuarantee").Checked = true;
                Find<NumericUpDown>(editor, "nudSurrogateKeyIncrement").Value = 5;
            }, true));

            Config.SurrogateKeyHandler stored = Designer.LoadConfiguration(md).SurrogateKeyHandling;
            Assert.True(stored.ManageKeys);
            Assert.True(stored.SeedByVariable);
            Assert.Equal("User::LastKey", stored.SeedVariable);
            Assert.True(stored.SeedVariableGuaranteed);
            // The increment was never switched to a variable, so only the manual increment of 5 is
            // stored, as a decimal.
            Assert.False(stored.IncrementByVariable);
            Assert.Equal(5m, stored.IncrementManual);
            Edit(md, editor =>
            {
                Assert.True(Find<RadioButton>(editor, "rbtSurrogateKeySeedVariable").Checked);
                Assert.Equal("User::LastKey", Find<ComboBox>(editor, "cboSurrogateKeySeedVars").Text);
                // On reopening, the increment box is enabled, since increment by variable was left
                // off.
                Assert.True(Find<NumericUpDown>(editor, "nudSurrogateKeyIncrement").Enabled);
                Assert.Equal(5, Find<NumericUpDown>(editor, "nudSurrogateKeyIncrement").Value);
            }, false);
        }

        [Fact]
        public void InferredMemberValuesReachTheComponentAndShowAgain()
        {
            // IsInferred is given the inferred-member role up front, so the Inferred Member tab
            // can describe it as a DT_I4 column.
            ComponentMetaData100 md = ComponentWith(config => SetColumnType(config, "IsInferred", Config.SCDColumnType.InferredMemberIndicator));
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Inferred Member Behaviour");
                // Before anything is typed, the label shows the default integer indicator 1.
                Assert.Equal("Inferred Member column is a DT_I4 - 1 indicates the inferred member", Find<Label>(editor, "lblInferredMemberBehaviour").Text);
                // The text boxes hold numbers as text, and the configuration stores them as
                // integers, so "7" and "-7" come back as 7 and -7.
                Find<TextBox>(editor, "txtInferredValueTrue").Text = "7";
                Find<TextBox>(editor, "txtInferredValueFalse").Text = "-7";
            }, true));

            Config stored = Designer.LoadConfiguration(md);
            Assert.Equal(7, stored.InferredMemberTrueValueForIntegers);
            Assert.Equal(-7, stored.InferredMemberFalseValueForIntegers);
            Edit(md, editor =>
            {
                ShowTab(editor, "Inferred Member Behaviour");
                // After reopening, the label takes the stored true value, so 7 replaces the
                // default 1 in the description.
                Assert.Equal("Inferred Member column is a DT_I4 - 7 indicates the inferred member", Find<Label>(editor, "lblInferredMemberBehaviour").Text);
                Assert.Equal("-7", Find<TextBox>(editor, "txtInferredValueFalse").Text);
            }, false);
        }

        [Fact]
        public void EachOutputKeepsItsOwnSelectionsAndTheWarningGoes()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Output Column Selection");
                ComboBox output = Find<ComboBox>(editor, "cboOutputType");
                CheckBox aware = Find<CheckBox>(editor, "chkSuppressOutputNotAttachedWarning");
                CheckBox route = Find<CheckBox>(editor, "chkRouteRowsToAnotherOutput");
                // The routing box is hidden for the output shown first and appears for Deleted.
                Assert.False(route.Visible);
                output.SelectedItem = "Deleted";
                Assert.True(route.Visible);
                route.Checked = true;
                aware.Checked = true;
                output.SelectedItem = "New SCD2";
                // After switching to New SCD2, both boxes show New SCD2's own unset values. The
                // checks made for Deleted are kept for Deleted, as 190 and 191 confirm.
                Assert.False(route.Checked);
                Assert.False(aware.Checked);
                // Validation results appear after the editor handles messages, so WaitFor pumps
                // the message loop for up to five seconds until the warning is listed.
                Assert.True(WaitFor(() => Messages(editor).Contains("The Invalid Input output is not attached")));
                output.SelectedItem = "Invalid Input";
                aware.Checked = true;
                // Once the user is marked aware that Invalid Input is not attached, its warning
                // goes, and this test expects the list to be empty.
                Assert.True(WaitFor(() => Messages(editor).Length == 0));
            }, true));

            Config stored = Designer.LoadConfiguration(md);
            Assert.True(stored.GetOutputColumnDefinitionList(Config.Output_Type.Deleted).UserIsAwareOutputIsntAttached);
            Assert.True(stored.ObsoleteRouteDeletedRowsToSCD2Expired);
            Assert.False(stored.GetOutputColumnDefinitionList(Config.Output_Type.New_SCD2).UserIsAwareOutputIsntAttached);
            Assert.False(stored.ObsoleteRouteSCD2NewRowsToNew);
            Assert.True(stored.GetOutputColumnDefinitionList(Config.Output_Type.Invalid_Input).UserIsAwareOutputIsntAttached);
            Edit(md, editor =>
            {
                ShowTab(editor, "Output Column Selection");
                Find<ComboBox>(editor, "cboOutputType").SelectedItem = "Deleted";
                // Reselecting Deleted after reopening brings back its stored routing and awareness
                // flags.
                Assert.True(Find<CheckBox>(editor, "chkRouteRowsToAnotherOutput").Checked);
                Assert.True(Find<CheckBox>(editor, "chkSuppressOutputNotAttachedWarning").Checked);
            }, false);
        }

        [Fact]
        public void AuditingCountersReachTheComponentAndShowAgain()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Auditing");
                ComboBox newRows = Find<ComboBox>(editor, "cboCounterOutput_New");
                // The counter combo lists "<not used>" first and then the package variables sorted
                // by qualified name, including System ones. EditorDriver.PackageVariables adds
                // them in a different order.
                Assert.Equal(new[] { "<not used>", "System::StartTime", "User::LastKey", "User::Now", "User::RowsNew" }, newRows.Items.Cast<string>());
                Assert.Equal("<not used>", newRows.Text);
                newRows.SelectedItem = "User::RowsNew";
                Find<ComboBox>(editor, "cboCounterInput_SourceSystem").SelectedItem = "User::LastKey";
                // Choosing "<not used>" after a variable clears the counter, so 221 expects null
                // and not "User::LastKey".
                Find<ComboBox>(editor, "cboCounterInput_SourceSystem").SelectedItem = "<not used>";
            }, true));

            Config stored = Designer.LoadConfiguration(md);
            Assert.Equal("User::RowsNew", stored.CounterOutputNew);
            Assert.Null(stored.CounterInputSourceSystem);
            // A counter that was never touched stays null.
            Assert.Null(stored.CounterOutputDeleted);
            Edit(md, editor => Assert.Equal("User::RowsNew", Find<ComboBox>(editor, "cboCounterOutput_New").Text), false);
        }

        [Fact]
        public void LoggingChoicesReachTheComponentAndShowAgain()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Logging");
                Find<CheckBox>(editor, "chkDebugBKInput").Checked = true;
                Find<CheckBox>(editor, "chkDebugOutput").Checked = true;
            }, true));

            Config stored = Designer.LoadConfiguration(md);
            // Debug output is kept per message type. Only the two checked types are on, and
            // Status, which was left unchecked, stays off.
            Assert.True(stored.GetDebugShow(Config.DebugMessageType.BKInput));
            Assert.True(stored.GetDebugShow(Config.DebugMessageType.Output));
            Assert.False(stored.GetDebugShow(Config.DebugMessageType.Status));
            Edit(md, editor =>
            {
                Assert.True(Find<CheckBox>(editor, "chkDebugBKInput").Checked);
                Assert.False(Find<CheckBox>(editor, "chkDebugAPI").Checked);
            }, false);
        }

        [Fact]
        public void CancelStoresNothing()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            // EncodeToString gives the whole configuration as one string, so comparing the before
            // and after strings shows that nothing stored changed.
            string before = Designer.LoadConfiguration(md).EncodeToString();
            // Edit returns false because the form is closed with Cancel, even though the action
            // changed two tabs.
            Assert.False(Edit(md, editor =>
            {
                ShowTab(editor, "Performance");
                Find<NumericUpDown>(editor, "nudTimeout").Value = 1;
                ShowTab(editor, "Logging");
                Find<CheckBox>(editor, "chkDebugStatus").Checked = true;
            }, false));
            Assert.Equal(before, Designer.LoadConfiguration(md).EncodeToString());
        }

        [Fact]
        public void AnInvalidCurrentMemberColumnIsReportedUntilItIsMended()
        {
            // Updated is a DT_DBTIMESTAMP column, so making it the current-member column gives a
            // type error. Marking Invalid Input as known to be unattached keeps that warning out,
            // leaving the type error as the only message.
            ComponentMetaData100 md = ComponentWith(config =>
            {
                SetColumnType(config, "Updated", Config.SCDColumnType.SCD2CurrentRecord);
                config.GetOutputColumnDefinitionList(Config.Output_Type.Invalid_Input).UserIsAwareOutputIsntAttached = true;
            });
            Edit(md, editor =>
            {
                string message = "Current Member column Updated is a DT_DBTIMESTAMP - this is not a valid type for the current member column";
                // The validation list must hold exactly this one message once validation has run.
                Assert.True(WaitFor(() => Messages(editor).SequenceEqual(new[] { message })));
                Assert.Equal(0, Find<ListView>(editor, "lvwValidation").Items[0].ImageIndex);
                // Setting the grid's type cell to "Other" takes the current-member role off
                // Updated, and the validation list then empties.
                Row(editor, "dgvExistingDimensionColumns", "Updated").Cells[2].Value = "Other";
                Assert.True(WaitFor(() => Messages(editor).Length == 0));
            }, false);
        }

        [Fact]
        public void AColumnTypedOnTheFirstTabIsTheOneTheSCD2AndInferredTabsDescribe()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            Assert.True(Edit(md, editor =>
            {
                // The role grid is found by name across the whole form, so it can be edited
                // without selecting its tab first.
                Row(editor, "dgvExistingDimensionColumns", "IsCurrent").Cells[2].Value = "SCD2CurrentRecord";
                Row(editor, "dgvExistingDimensionColumns", "Batch").Cells[2].Value = "InferredMemberIndicator";
                ShowTab(editor, "SCD 2 Date Handling");
                // The SCD 2 tab takes its description from the column typed in the grid, so
                // IsCurrent, a DT_STR column, gets the default 'Y'.
                Assert.Equal("Current Member column is a DT_STR - 'Y' indicates the current member", Find<Label>(editor, "lblSCD2CurrentMemberIndicator").Text);
                ShowTab(editor, "Inferred Member Behaviour");
                // Batch is described as DT_UI8, the type the integer audit value at 339 is stored
                // in.
                Assert.Equal("Inferred Member column is a DT_UI8 - 1 indicates the inferred member", Find<Label>(editor, "lblInferredMemberBehaviour").Text);
            }, true));
            // GetItem by role finds the definition now holding SCD2CurrentRecord, which shows the
            // grid edit was stored.
            Assert.Equal("IsCurrent", Designer.LoadConfiguration(md).InputColumnDefinitions.GetItem(Config.SCDColumnType.SCD2CurrentRecord).Name);
        }

        [Fact]
        public void AMappingMadeOnTheColumnMappingTabIsStoredAndShownAgain()
        {
            ComponentMetaData100 md = Designer.DropComponent(true);
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Column Mapping");
                // AddConnector takes the existing-dimension column first and the incoming column
                // second, so each call links one dimension column to one source column.
                Find<DtsMappingSurfaceControl>(editor, "mscSourceSystem").AddConnector("Name", "SrcName");
                Find<DtsMappingSurfaceControl>(editor, "mscSpecialMembers").AddConnector("CustomerKey", "SpecialKey");
            }, true));

            Config stored = Designer.LoadConfiguration(md);
            // A mapping on the source-system surface is stored as the definition's
            // SourceSystemColumn, and one on the special-members surface as its
            // SpecialMembersColumn.
            Assert.Equal("SrcName", stored.InputColumnDefinitions.GetItemByExistingDimension("Name").SourceSystemColumn.Name);
            Assert.Equal("SpecialKey", stored.InputColumnDefinitions.GetItemByExistingDimension("CustomerKey").SpecialMembersColumn.Name);
            // Name was mapped only on the source-system surface, so it has no special-members
            // column.
            Assert.Null(stored.InputColumnDefinitions.GetItemByExistingDimension("Name").SpecialMembersColumn);
            Edit(md, editor =>
            {
                // After reopening, the surface holds exactly one connection, rebuilt from the
                // stored mapping, with the dimension column as its source end.
                DtsSurfaceConnection mapping = Find<DtsMappingSurfaceControl>(editor, "mscSourceSystem").Connections.Single();
                Assert.Equal("Name", mapping.SourceConnectorObject);
                Assert.Equal("SrcName", mapping.DestinationConnectorObject);
            }, false);
        }

        [Fact]
        public void UnspecifiedAuditValuesAreStoredConvertedOrCleared()
        {
            ComponentMetaData100 md = ComponentWith(config =>
            {
                foreach (string column in new[] { "Updated", "Batch", "Source", "IsInferred" })
                    SetColumnType(config, column, Config.SCDColumnType.Audit);
            });
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Auditing");
                Row(editor, "dgvAuditing", "Updated").Cells[2].Value = "2001-02-03";
                Row(editor, "dgvAuditing", "Batch").Cells[2].Value = "42";
                Row(editor, "dgvAuditing", "Source").Cells[2].Value = "etl";
                Row(editor, "dgvAuditing", "IsInferred").Cells[2].Value = "not a number";
            }, true));

            Config.InputColumnDefinitionList stored = Designer.LoadConfiguration(md).InputColumnDefinitions;
            // Updated is a date column, so "2001-02-03" is stored as a DateTime.
            Assert.Equal(new DateTime(2001, 2, 3), stored.GetItemByExistingDimension("Updated").AuditValueUnspecifiedDateTime);
            // Batch is an unsigned integer column, so "42" is stored as 42UL.
            Assert.Equal(42UL, stored.GetItemByExistingDimension("Batch").AuditValueUnspecifiedInteger);
            Assert.Equal("etl", stored.GetItemByExistingDimension("Source").AuditValueUnspecifiedString);
            // IsInferred is a DT_I4 column, so "not a number" cannot be converted and both the
            // general and integer values stay null.
            Assert.Null(stored.GetItemByExistingDimension("IsInferred").AuditValueUnspecified);
            Assert.Null(stored.GetItemByExistingDimension("IsInferred").AuditValueUnspecifiedInteger);
            Edit(md, editor =>
            {
                ShowTab(editor, "Auditing");
                Assert.Equal("42", Row(editor, "dgvAuditing", "Batch").Cells[2].Value);
                // A cleared value is shown again as an empty string, not as the rejected text.
                Assert.Equal("", Row(editor, "dgvAuditing", "IsInferred").Cells[2].Value);
            }, false);
        }
    }
}
