/*
 * Edits a clone of the Dimension Merge SCD configuration stored in the component, one tab per
 * area, and hands that clone back through Configuration. The constructor loads every tab from the
 * clone before any change handler is attached, so filling controls writes nothing back. Most
 * controls save into the clone as soon as their value changes. Changing tabs saves the tab that
 * was shown, found by parsing its caption back into KSCDTab, and OK saves the tab on screen. A
 * background ValidationThread reads the same clone; it starts when the form loads and is stopped
 * when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

namespace DalnoLin.SSIS
{
    partial class DimensionMergeSCDEditor : System.Windows.Forms.Form
    {
        #region Private Variables
        /// <summary>The tabs of the editor; each page's caption is the name of its value.</summary>
        private enum KSCDTab
        {
            /// <summary>
            /// Each tab's caption comes from EnumEx.GetName of its value, and SaveTab parses the
            /// caption back, so a value and its tab must stay in step. About has no case in
            /// SaveTab, so leaving it saves nothing.
            /// </summary>
            Existing_Dimension_Input_Column_Definitions, Column_Mapping, Row_Change_Detection, SCD_2_Date_Handling, Surrogate_Key_Handling,
            Inferred_Member_Behaviour, Output_Column_Selection, Auditing, Logging, Performance, About
        }

        /// <summary>
        /// Placeholder listed first in every counter combo box; a counter whose variable name is
        /// null is shown as this text.
        /// </summary>
        private const string COUNTER_NOT_USED = "<not used>";

        /// <summary>
        /// The configuration as loaded from the component, kept unedited; only its inputs'
        /// IsAttached flags are read here, to decide which mapping surfaces to show.
        /// </summary>
        private readonly DimensionMergeSCDConfiguration _configurationBeforeEditing;
        /// <summary>
        /// The clone that every tab writes into; Configuration returns this same instance, and the
        /// validation thread holds it too.
        /// </summary>
        private readonly DimensionMergeSCDConfiguration _configurationBeingEdited;
        private readonly ValidationThread _validationThread;
        /// <summary>
        /// Stays null when the source-system input is not attached, because its surface is then
        /// neither built nor shown.
        /// </summary>
        private DtsMappingSurfaceControlWrapper _sourceMappingSurfaceControlWrapper;
        /// <summary>
        /// Stays null when the special-members input is not attached, for the same reason.
        /// </summary>
        private DtsMappingSurfaceControlWrapper _specialMappingSurfaceControlWrapper;
        /// <summary>
        /// The output whose settings the Output Column Selection tab shows, one output at a time;
        /// saves on that tab are keyed by it, so it may change only after the old output is saved.
        /// </summary>
        private DimensionMergeSCDConfiguration.Output_Type _outputTypeShown;
        /// <summary>
        /// The tab whose controls were last shown. By the time SelectedIndexChanged fires,
        /// SelectedTab is already the new tab, so this field is what lets the old tab be saved.
        /// </summary>
        private TabPage _tabShown;
        #endregion

        #region Constructor
        /// <summary>
        /// Opens the editor on the configuration stored in the component, offering the package's variables.
        /// </summary>
        public DimensionMergeSCDEditor(IDTSComponentMetaData100 componentMetaData, Variables variables)
        {
            // Must run first, since every LoadTab method below fills designer-created controls.
            InitializeComponent();

            bool loadErrorOccurred = false;
            // If nothing usable is stored, the fresh configuration built from the component
            // metadata is used instead.
            _configurationBeforeEditing = (DimensionMergeSCDConfiguration)Utility.CustomProperty.Load(componentMetaData,
                DimensionMergeSCD.PROPERTY_CONFIGURATION, new DimensionMergeSCDConfiguration(componentMetaData), ref loadErrorOccurred);
            // Edits go to a clone so the loaded configuration stays unchanged until
            // DimensionMergeSCDUI stores the result on OK.
            _configurationBeingEdited = _configurationBeforeEditing.Clone();
            // The thread is given the edited instance itself, so each validation request sees the
            // latest edits.
            _validationThread = new ValidationThread(lvwValidation, _configurationBeingEdited);

            // One sorted list of qualified variable names serves every variable combo box;
            // LoadTab_Auditing copies it before adding its placeholder.
            List<string> variableNames = new List<string>();
            foreach (Variable variable in variables)
            {
                variableNames.Add(variable.QualifiedName);
            }
            variableNames.Sort();

            LoadTab_ExistingDimensionInputColumnDefinitions();
            LoadTab_ColumnMapping();
            LoadTab_SCD2DateHandling(variableNames);
            LoadTab_SurrogateKeyHandling(variableNames);
            LoadTab_InferredMemberBehaviour();
            LoadTab_OutputColumnSelection();
            LoadTab_Auditing(variableNames);
            LoadTab_Logging();
            LoadTab_Performance();
            LoadTab_About();
            // Performance controls are hooked only after LoadTab_Performance has set them, so
            // loading does not trigger a save.
            HookChanges(tpgPerformance_ControlValueChanged, chkSuppressWarningSortOptimized, chkSuppressWarningSurrogateKey, chkSuppressWarningSKOptimized,
                nudTimeout, rbtThreadingDisabled, rbtThreadingAutomatic, rbtThreadingManual, nudThreadingManualCount, cboHashingAlgorithm);
            RefreshTab_Performance();

            // Recorded before the handler below is attached, so the first tab change saves the tab
            // that opened.
            _tabShown = tabSCDConfig.SelectedTab;
            RefreshTab();
            // Attached only after all tabs are loaded, so filling the tab pages cannot trigger
            // SaveTab.
            tabSCDConfig.SelectedIndexChanged += tabSCDConfig_SelectedIndexChanged;
            // Only leaving a tab calls SaveTab for it, so OK has to save the tab still on screen.
            btnOK.Click += btnOK_Click;
            // The first validation runs once the form is loading, after every tab has been filled
            // from the clone.
            Load += delegate { _validationThread.ValidateAsynchronously(); };
            // Stop waits for the worker thread to end, so closing the form blocks until any
            // validation under way is done.
            FormClosed += delegate { _validationThread.Stop(); };
        }
        #endregion

        /// <summary>The configuration as edited.</summary>
        public DimensionMergeSCDConfiguration Configuration
        {
            // The same instance the editor changed, not a copy; it holds every saved edit.
            get { return _configurationBeingEdited; }
        }

        #region Tabloader Behavioural Methods

        private void LoadTab_ExistingDimensionInputColumnDefinitions()
        {
            tpgExistingDimensionInputColumnDefinitions.Text = SSISUtility.EnumEx.GetName(KSCDTab.Existing_Dimension_Input_Column_Definitions);

            foreach (DimensionMergeSCDConfiguration.InputColumnDefinition col in _configurationBeingEdited.InputColumnDefinitions)
            {
                // Each row shows a definition's name, data type and column-type name; the Tag
                // keeps the definition object itself, so the change handler can update it
                // directly.
                int iRow = dgvExistingDimensionColumns.Rows.Add(col.Name, col.DataType.ToString(), SSISUtility.EnumEx.GetName(col.ColumnType));
                dgvExistingDimensionColumns.Rows[iRow].Tag = col;
            }
            // Committing on every dirty-state change makes a combo-box cell raise CellValueChanged
            // as soon as a choice is made, not only when the cell is left.
            dgvExistingDimensionColumns.CurrentCellDirtyStateChanged += delegate { dgvExistingDimensionColumns.CommitEdit(DataGridViewDataErrorContexts.Commit); };
            dgvExistingDimensionColumns.CellValueChanged += dgvExistingDimensionColumns_CellValueChanged;
        }

        private void LoadTab_ColumnMapping()
        {
            tpgColumnMapping.Text = SSISUtility.EnumEx.GetName(KSCDTab.Column_Mapping);

            // The surface is hidden when the input is not attached, and no wrapper is made for it.
            mscSourceSystem.Visible = _configurationBeforeEditing.Input_SourceSystem.IsAttached;
            if (_configurationBeforeEditing.Input_SourceSystem.IsAttached)
            {
                // The lambda picks which side of each definition this surface maps: the
                // source-system column here, the special-members column below.
                _sourceMappingSurfaceControlWrapper = NewMappingSurfaceWrapper(mscSourceSystem, _configurationBeingEdited.Input_SourceSystem, col => col.SourceSystemColumn);
            }
            mscSpecialMembers.Visible = _configurationBeforeEditing.Input_SpecialMembers.IsAttached;
            if (_configurationBeforeEditing.Input_SpecialMembers.IsAttached)
            {
                _specialMappingSurfaceControlWrapper = NewMappingSurfaceWrapper(mscSpecialMembers, _configurationBeingEdited.Input_SpecialMembers, col => col.SpecialMembersColumn);
            }
        }

        /// <summary>Shows an input's columns against the existing dimension's, with the current mappings.</summary>
        private DtsMappingSurfaceControlWrapper NewMappingSurfaceWrapper(Microsoft.DataTransformationServices.Design.DtsMappingSurfaceControl mappingSurface,
            DimensionMergeSCDConfiguration.InputInformation input, Func<DimensionMergeSCDConfiguration.InputColumnDefinition, ColumnInformation> mappedColumn)
        {
            DtsMappingSurfaceControlWrapper.MappingList lstMap = new DtsMappingSurfaceControlWrapper.MappingList();
            foreach (DimensionMergeSCDConfiguration.InputColumnDefinition col in _configurationBeingEdited.InputColumnDefinitions)
            {
                // Only definitions that already have a column on this input are drawn as mappings,
                // from the existing-dimension column to that input column.
                if (mappedColumn(col) != null)
                {
                    lstMap.AddMapping(col.ExistingDimensionColumn, mappedColumn(col));
                }
            }
            // The existing dimension input is always on one side of the surface and the given
            // input on the other.
            DtsMappingSurfaceControlWrapper wrapper = new DtsMappingSurfaceControlWrapper(mappingSurface, ttpColumnMapping,
                _configurationBeingEdited.Input_ExistingDimension.Name, _configurationBeingEdited.Input_ExistingDimension.Columns, input.Name, input.Columns, lstMap);
            // Both creating and deleting a link save the whole mapping tab straight away.
            wrapper.AfterMappingCreated += tpgColumnMapping_MappingChanged;
            wrapper.AfterMappingDeleted += tpgColumnMapping_MappingChanged;
            return wrapper;
        }

        private void LoadTab_SCD2DateHandling(List<string> variableNames)
        {
            tpgSCD2DateHandling.Text = SSISUtility.EnumEx.GetName(KSCDTab.SCD_2_Date_Handling);

            DimensionMergeSCDConfiguration.SCD2DateHandler dateHandling = _configurationBeingEdited.SCD2DateHandling;
            FillComboBox(cboSCD2NowDateVar, variableNames, dateHandling.NowVariableName);
            FillComboBox(cboSCD2GapGranularityUnit, SSISUtility.EnumEx.GetNames(typeof(DimensionMergeSCDConfiguration.SCD2DateHandler.GapGranularityUnitType)),
                SSISUtility.EnumEx.GetName(dateHandling.GapGranularityUnit));
            FillComboBox(cboSCD2LastExpiry, SSISUtility.EnumEx.GetNames(typeof(DimensionMergeSCDConfiguration.SCD2DateHandler.DesiredExpirySettingForCurrentRecordType)),
                SSISUtility.EnumEx.GetName(dateHandling.DesiredExpirySettingForCurrentRecord));
            FillComboBox(cboSCD2SpecificExpiry, variableNames, dateHandling.SpecifiedExpiryVariableForCurrentRecords);
            // A null expiry date is shown as the picker's MaxDate.
            dtpSCD2SpecificExpiry.Value = dateHandling.SpecifiedExpiryDateForCurrentRecords ?? dtpSCD2SpecificExpiry.MaxDate;
            // Runs before the handlers are hooked, so setting dependent controls here saves
            // nothing.
            RefreshTab_SCD2DateHandling();

            // Hooked last, so the values set above are not written back as edits.
            HookChanges(tpgSCD2DateHandling_ControlValueChanged, cboSCD2NowDateVar, cboSCD2GapGranularityUnit, cboSCD2LastExpiry, dtpSCD2SpecificExpiry, cboSCD2SpecificExpiry);
        }

        private void LoadTab_SurrogateKeyHandling(List<string> variableNames)
        {
            tpgSurrogateKeyHandling.Text = SSISUtility.EnumEx.GetName(KSCDTab.Surrogate_Key_Handling);

            DimensionMergeSCDConfiguration.SurrogateKeyHandler keyHandling = _configurationBeingEdited.SurrogateKeyHandling;
            // Each radio pair is set from one flag, so exactly one button in each pair starts
            // checked.
            rbtSurrogateKeyMaintained.Checked = keyHandling.ManageKeys;
            rbtSurrogateKeyNotMaintained.Checked = !keyHandling.ManageKeys;
            rbtSurrogateKeySeedVariable.Checked = keyHandling.SeedByVariable;
            rbtSurrogateKeySeedManual.Checked = !keyHandling.SeedByVariable;
            nudSurrogateKeySeed.Value = keyHandling.SeedManual;
            FillComboBox(cboSurrogateKeySeedVars, variableNames, keyHandling.SeedVariable);
            chkSurrogateKeySeedVariableGuarantee.Checked = keyHandling.SeedVariableGuaranteed;
            rbtSurrogateKeyIncrementVariable.Checked = keyHandling.IncrementByVariable;
            rbtSurrogateKeyIncrementManual.Checked = !keyHandling.IncrementByVariable;
            nudSurrogateKeyIncrement.Value = keyHandling.IncrementManual;
            FillComboBox(cboSurrogateKeyIncrementVars, variableNames, keyHandling.IncrementVariable);
            RefreshTab_SurrogateKeyHandling();

            // Only one button of each pair is hooked; switching within a pair changes that
            // button's Checked either way, so every switch still saves.
            HookChanges(tpgSurrogateKeyHandling_ControlValueChanged, rbtSurrogateKeyMaintained, rbtSurrogateKeySeedManual, rbtSurrogateKeySeedVariable,
                nudSurrogateKeySeed, cboSurrogateKeySeedVars, chkSurrogateKeySeedVariableGuarantee, rbtSurrogateKeyIncrementManual,
                rbtSurrogateKeyIncrementVariable, nudSurrogateKeyIncrement, cboSurrogateKeyIncrementVars);
        }

        private void LoadTab_InferredMemberBehaviour()
        {
            tpgInferredMemberBehaviour.Text = SSISUtility.EnumEx.GetName(KSCDTab.Inferred_Member_Behaviour);

            RefreshTab_InferredMemberBehaviour();
            // Validated fires when a text box loses focus after validating, so these values are
            // saved once per edit rather than on every keystroke.
            txtInferredValueTrue.Validated += tpgInferredMemberBehaviour_ControlValueChanged;
            txtInferredValueFalse.Validated += tpgInferredMemberBehaviour_ControlValueChanged;
        }

        private void LoadTab_OutputColumnSelection()
        {
            tpgOutputColumnSelection.Text = SSISUtility.EnumEx.GetName(KSCDTab.Output_Column_Selection);

            // The tab always opens on the Unchanged output, whatever was shown last time.
            _outputTypeShown = DimensionMergeSCDConfiguration.Output_Type.Unchanged;
            FillComboBox(cboOutputType, SSISUtility.EnumEx.GetNames(typeof(DimensionMergeSCDConfiguration.Output_Type)), SSISUtility.EnumEx.GetName(_outputTypeShown));
            RefreshTab_OutputColumnSelection();

            // Hooked after the combo box is filled, so the initial selection does not save.
            cboOutputType.SelectedIndexChanged += cboOutputType_SelectedIndexChanged;
        }

        private void LoadTab_Auditing(List<string> variableNames)
        {
            tpgAuditing.Text = SSISUtility.EnumEx.GetName(KSCDTab.Auditing);

            // A copy, so the placeholder does not leak into the variable lists of other tabs.
            List<string> counterNames = new List<string>(variableNames);
            counterNames.Insert(0, COUNTER_NOT_USED);
            // A null counter variable maps to the placeholder, which FillComboBox then selects.
            FillComboBox(cboCounterInput_ExistingDimension, counterNames, _configurationBeingEdited.CounterInputExistingDimension ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterInput_SourceSystem, counterNames, _configurationBeingEdited.CounterInputSourceSystem ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterInput_SpecialMembers, counterNames, _configurationBeingEdited.CounterInputSpecialMembers ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterOutput_Unchanged, counterNames, _configurationBeingEdited.CounterOutputUnchanged ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterOutput_New, counterNames, _configurationBeingEdited.CounterOutputNew ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterOutput_Deleted, counterNames, _configurationBeingEdited.CounterOutputDeleted ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterOutput_SCD1Update, counterNames, _configurationBeingEdited.CounterOutputSCD1Update ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterOutput_SCD2Expired, counterNames, _configurationBeingEdited.CounterOutputSCD2Expired ?? COUNTER_NOT_USED);
            FillComboBox(cboCounterOutput_InvalidInput, counterNames, _configurationBeingEdited.CounterOutputInvalidInput ?? COUNTER_NOT_USED);
            RefreshTab_Auditing();

            HookChanges(tpgAuditing_ControlValueChanged, cboCounterInput_ExistingDimension, cboCounterInput_SourceSystem, cboCounterInput_SpecialMembers,
                cboCounterOutput_Unchanged, cboCounterOutput_New, cboCounterOutput_Deleted, cboCounterOutput_SCD1Update, cboCounterOutput_SCD2Expired,
                cboCounterOutput_InvalidInput);
        }

        private void LoadTab_Logging()
        {
            tpgLogging.Text = SSISUtility.EnumEx.GetName(KSCDTab.Logging);

            // Each check box shows whether one debug message type is turned on.
            chkDebugStatus.Checked = _configurationBeingEdited.GetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.Status);
            chkDebugAPI.Checked = _configurationBeingEdited.GetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.API);
            chkDebugThreading.Checked = _configurationBeingEdited.GetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.Threading);
            chkDebugBKInput.Checked = _configurationBeingEdited.GetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.BKInput);
            chkDebugBKMatching.Checked = _configurationBeingEdited.GetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.BKMatching);
            chkDebugSCDProcessing.Checked = _configurationBeingEdited.GetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.SCDProcessing);
            chkDebugOutput.Checked = _configurationBeingEdited.GetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.Output);

            HookChanges(tpgLogging_ControlValueChanged, chkDebugStatus, chkDebugAPI, chkDebugThreading, chkDebugBKInput, chkDebugBKMatching, chkDebugSCDProcessing, chkDebugOutput);
        }

        /// <summary>Fills a combo box with its choices and shows the current one.</summary>
        private static void FillComboBox(ComboBox cboFill, IEnumerable<string> items, string current)
        {
            // Clearing first means filling again does not duplicate the choices.
            cboFill.Items.Clear();
            foreach (string strItem in items)
            {
                cboFill.Items.Add(strItem);
            }
            // SelectedItem picks the matching entry; Text is set as well, so an editable combo box
            // can still show a current value that is not in the list.
            cboFill.SelectedItem = current;
            cboFill.Text = current;
        }

        /// <summary>Calls the handler whenever the value of any of the controls changes.</summary>
        private static void HookChanges(EventHandler handler, params Control[] controls)
        {
            foreach (Control control in controls)
            {
                // Each control type is hooked on the event that reports its own value change.
                // Drop-down-list combo boxes use SelectedIndexChanged because their text cannot be
                // typed; every other control, editable combo boxes included, falls back to
                // TextChanged.
                if (control is CheckBox)
                    ((CheckBox)control).CheckedChanged += handler;
                else if (control is RadioButton)
                    ((RadioButton)control).CheckedChanged += handler;
                else if (control is NumericUpDown)
                    ((NumericUpDown)control).ValueChanged += handler;
                else if (control is DateTimePicker)
                    ((DateTimePicker)control).ValueChanged += handler;
                else if (control is ComboBox && ((ComboBox)control).DropDownStyle == ComboBoxStyle.DropDownList)
                    ((ComboBox)control).SelectedIndexChanged += handler;
                else
                    control.TextChanged += handler;
            }
        }
        #endregion

        #region Tab Saver Behavioural Methods

        private void SaveTab(TabPage tabToSave)
        {
            // The caption is the tab's enum name, so the parsed value selects that tab's save
            // method.
            switch ((KSCDTab)SSISUtility.EnumEx.Parse(typeof(KSCDTab), tabToSave.Text))
            {
                case KSCDTab.Existing_Dimension_Input_Column_Definitions:
                    SaveTab_ExistingDimensionInputColumnDefinitions();
                    break;
                case KSCDTab.Column_Mapping:
                    SaveTab_ColumnMapping();
                    break;
                case KSCDTab.Row_Change_Detection:
                    SaveTab_RowChangeDetection();
                    break;
                case KSCDTab.SCD_2_Date_Handling:
                    SaveTab_SCD2DateHandling();
                    break;
                case KSCDTab.Surrogate_Key_Handling:
                    SaveTab_SurrogateKeyHandling();
                    break;
                case KSCDTab.Inferred_Member_Behaviour:
                    SaveTab_InferredMemberBehaviour();
                    break;
                case KSCDTab.Output_Column_Selection:
                    // Saves the settings of the output currently shown, the only one whose values
                    // are in the controls.
                    SaveTab_OutputColumnSelection(_outputTypeShown);
                    break;
                case KSCDTab.Auditing:
                    SaveTab_Auditing();
                    break;
                case KSCDTab.Logging:
                    SaveTab_Logging();
                    break;
                case KSCDTab.Performance:
                    SaveTab_Performance();
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Tab Refresher Behavioural Methods

        private void RefreshTab_OutputColumnSelection()
        {
            // Handlers are detached while values are set in code, so a refresh does not save
            // straight back. Removing before adding also leaves exactly one subscription after
            // each refresh, the first one included.
            chkSuppressOutputNotAttachedWarning.CheckedChanged -= tpgOutputColumnSelection_ControlValueChanged;
            chkRouteRowsToAnotherOutput.CheckedChanged -= tpgOutputColumnSelection_ControlValueChanged;
            chkSuppressOutputNotAttachedWarning.Checked = _configurationBeingEdited.GetOutputColumnDefinitionList(_outputTypeShown).UserIsAwareOutputIsntAttached;
            // The routing check box is hidden except for the Deleted and New_SCD2 outputs, each of
            // which gives it its own caption and flag.
            chkRouteRowsToAnotherOutput.Visible = false;
            if (_outputTypeShown == DimensionMergeSCDConfiguration.Output_Type.Deleted)
            {
                chkRouteRowsToAnotherOutput.Visible = true;
                chkRouteRowsToAnotherOutput.Text = "Send deleted rows to the Expired SCD2 output";
                chkRouteRowsToAnotherOutput.Checked = _configurationBeingEdited.ObsoleteRouteDeletedRowsToSCD2Expired;
            }
            else if (_outputTypeShown == DimensionMergeSCDConfiguration.Output_Type.New_SCD2)
            {
                chkRouteRowsToAnotherOutput.Visible = true;
                chkRouteRowsToAnotherOutput.Text = "Send new SCD2 rows to the New output";
                chkRouteRowsToAnotherOutput.Checked = _configurationBeingEdited.ObsoleteRouteSCD2NewRowsToNew;
            }
            chkSuppressOutputNotAttachedWarning.CheckedChanged += tpgOutputColumnSelection_ControlValueChanged;
            chkRouteRowsToAnotherOutput.CheckedChanged += tpgOutputColumnSelection_ControlValueChanged;
        }

        private void RefreshTab_Auditing()
        {
            // The auditing columns are chosen on the first tab, so list them again
            dgvAuditing.CellValueChanged -= dgvAuditing_CellValueChanged;
            // The handler is already detached, so rebuilding the rows does not write values back
            // into the definitions.
            dgvAuditing.Rows.Clear();
            foreach (DimensionMergeSCDConfiguration.InputColumnDefinition col in _configurationBeingEdited.InputColumnDefinitions.GetItems(DimensionMergeSCDConfiguration.SCDColumnTypeGroup.Auditing))
            {
                // Convert.ToString turns a null audit value into an empty string for display; the
                // Tag keeps the definition for the change handler.
                int iRow = dgvAuditing.Rows.Add(col.Name, col.DataType.ToString(), Convert.ToString(col.AuditValueUnspecified));
                dgvAuditing.Rows[iRow].Tag = col;
            }
            dgvAuditing.CellValueChanged += dgvAuditing_CellValueChanged;
        }

        private void RefreshTab_Logging()
        {
            // All changes on this form propogate immediately, so don't need anything here
        }

        private void RefreshTab_Performance()
        {
            // The thread count can only be edited while manual threading is chosen.
            nudThreadingManualCount.Enabled = rbtThreadingManual.Checked;
        }
        #endregion

        #region Event Handlers

        private void tabSCDConfig_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Saves the tab being left, recorded in _tabShown, before switching the record to the
            // newly selected tab.
            SaveTab(_tabShown);
            _tabShown = tabSCDConfig.SelectedTab;
            RefreshTab();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Without this, changes on the tab still on screen would only be saved by its
            // immediate handlers.
            SaveTab(tabSCDConfig.SelectedTab);
        }

        private void dgvExistingDimensionColumns_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // The edited cell's text is parsed as an SCDColumnType and written to the definition
            // held in the row's Tag; the whole tab is then saved.
            DimensionMergeSCDConfiguration.InputColumnDefinition col = (DimensionMergeSCDConfiguration.InputColumnDefinition)dgvExistingDimensionColumns.Rows[e.RowIndex].Tag;
            col.ColumnType = (DimensionMergeSCDConfiguration.SCDColumnType)SSISUtility.EnumEx.Parse(typeof(DimensionMergeSCDConfiguration.SCDColumnType),
                (string)dgvExistingDimensionColumns.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
            SaveTab_ExistingDimensionInputColumnDefinitions();
        }

        private void dgvAuditing_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DimensionMergeSCDConfiguration.InputColumnDefinition col = (DimensionMergeSCDConfiguration.InputColumnDefinition)dgvAuditing.Rows[e.RowIndex].Tag;
            // The raw cell value, not a string, is stored as the column's audit value.
            col.AuditValueUnspecified = dgvAuditing.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
        }

        private void tpgColumnMapping_MappingChanged(object sender, AfterMappingEventArgs e)
        {
            SaveTab_ColumnMapping();
        }

        private void tpgSCD2DateHandling_ControlValueChanged(object sender, EventArgs e)
        {
            // Save first, then refresh, so controls that depend on the new values are updated.
            SaveTab_SCD2DateHandling();
            RefreshTab_SCD2DateHandling();
        }

        private void tpgSurrogateKeyHandling_ControlValueChanged(object sender, EventArgs e)
        {
            SaveTab_SurrogateKeyHandling();
            RefreshTab_SurrogateKeyHandling();
        }

        private void tpgInferredMemberBehaviour_ControlValueChanged(object sender, EventArgs e)
        {
            SaveTab_InferredMemberBehaviour();
            RefreshTab_InferredMemberBehaviour();
        }

        private void cboOutputType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Saves the output that was shown before _outputTypeShown moves to the newly chosen
            // one; reversing these steps would write the old controls' values into the new output.
            SaveTab_OutputColumnSelection(_outputTypeShown);
            _outputTypeShown = (DimensionMergeSCDConfiguration.Output_Type)SSISUtility.EnumEx.Parse(typeof(DimensionMergeSCDConfiguration.Output_Type), cboOutputType.Text);
            RefreshTab_OutputColumnSelection();
        }

        private void tpgOutputColumnSelection_ControlValueChanged(object sender, EventArgs e)
        {
            // Saves under the output currently shown; the check boxes are hooked again by each
            // RefreshTab_OutputColumnSelection.
            SaveTab_OutputColumnSelection(_outputTypeShown);
        }

        private void tpgAuditing_ControlValueChanged(object sender, EventArgs e)
        {
            SaveTab_Auditing();
        }

        private void tpgLogging_ControlValueChanged(object sender, EventArgs e)
        {
            SaveTab_Logging();
        }

        private void tpgPerformance_ControlValueChanged(object sender, EventArgs e)
        {
            // Refreshing after the save keeps the manual thread count enabled only while manual
            // threading is selected.
            SaveTab_Performance();
            RefreshTab_Performance();
        }
        #endregion
    }
}
