/*
 * Moves settings between a dimension merge SCD component's edited configuration and the controls
 * on its editor tabs. The load methods fill controls from _configurationBeingEdited. The save
 * methods copy control values back into that object and then call
 * _validationThread.ValidateAsynchronously. The refresh methods set control visibility, enabled
 * state and label text from the configuration and from the current control values. RefreshTab()
 * finds the active tab by parsing the tab's caption back into a KSCDTab, so captions must match
 * the names EnumEx produces. Where a refresh repopulates controls in code, it first detaches
 * tpgSCD2DateHandling_ControlValueChanged and reattaches it afterwards, so that handler does not
 * fire for those changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Design;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace DalnoLin.SSIS
{
    partial class DimensionMergeSCDEditor : System.Windows.Forms.Form
    {
        #region Tabloader Behavioural Methods

        /// <summary>
        /// Fills the Performance tab from the configuration. Thread count is encoded as a single
        /// integer: -1 means threading is disabled, 0 means automatic, and any other value is a
        /// manual thread count. SaveTab_Performance writes the same encoding back.
        /// </summary>
        private void LoadTab_Performance()
        {
            // The caption is taken from the enum name so that RefreshTab() can parse it back into
            // KSCDTab.
            tpgPerformance.Text = SSISUtility.EnumEx.GetName(KSCDTab.Performance);

            chkSuppressWarningSortOptimized.Checked = _configurationBeingEdited.SuppressWarningForSortOptimizing;
            chkSuppressWarningSurrogateKey.Checked = _configurationBeingEdited.SuppressWarningForUnspecifiedSurrogateKey;
            chkSuppressWarningSKOptimized.Checked = _configurationBeingEdited.SuppressWarningForSurrogateKeyOptimizing;

            // NumericUpDown throws ArgumentOutOfRangeException when Value lies outside
            // Minimum..Maximum, so a stored timeout must fit the control's range.
            nudTimeout.Value = _configurationBeingEdited.ProcessingTimeout;

            // For example, a stored value of 4 selects the manual option and shows 4 in the count
            // box. Values -1 and 0 leave the count box at whatever it already holds.
            if (_configurationBeingEdited.NumProcessingThreads == -1)
            {
                rbtThreadingDisabled.Checked = true;
            }
            else if (_configurationBeingEdited.NumProcessingThreads == 0)
            {
                rbtThreadingAutomatic.Checked = true;
            }
            else
            {
                rbtThreadingManual.Checked = true;
                // This is the only branch that touches the count box, so the box must accept every
                // positive count the configuration can hold.
                nudThreadingManualCount.Value = _configurationBeingEdited.NumProcessingThreads;
            }

            // The list is cleared first so that loading the tab again does not add each algorithm
            // name twice.
            cboHashingAlgorithm.Items.Clear();
            foreach (string strItem in SSISUtility.EnumEx.GetNames(typeof(SSISUtility.Hashing.HashAlgorithm)))
            {
                cboHashingAlgorithm.Items.Add(strItem);
            }
            // The selection is matched by the enum name string. This works because the items were
            // added from EnumEx.GetNames for the same enum type.
            cboHashingAlgorithm.SelectedItem = SSISUtility.EnumEx.GetName(_configurationBeingEdited.HashingAlgorithm);
            // The label shows the text returned for the chosen algorithm. The next lines turn that
            // whole text into one link whose LinkData is that same string.
            llbHashLink.Text = SSISUtility.Hashing.HashFunctionInformationLink(_configurationBeingEdited.HashingAlgorithm);
            llbHashLink.Links.Clear();
            // The link starts at 0 and runs for the full text length, so the entire label is
            // clickable.
            llbHashLink.Links.Add(0, llbHashLink.Text.Length, llbHashLink.Text);
        }

        /// <summary>
        /// Puts a fixed rich-text document into the About box. No configuration data is read.
        /// </summary>
        private void LoadTab_About()
        {
            rtbAbout.Rtf = @"{\rtf1\ansi\ansicpg1252\deff0\deflang1033\deflangfe1033{\fonttbl{\f0\fswiss\fprq2\fcharset0 Arial Black;}{\f1\fswiss\fprq2\fcharset0 Arial;}}{\colortbl ;\red0\green0\blue0;}{\*\generator Msftedit 5.41.21.2508;}\viewkind4\uc1\pard\qc\cf1\b\f0\fs28 Dimension Merge Slowly Changing Dimension Component for SSIS\par\cf0\b0\i\f1\fs20 Created By Alex Morgan\i0\par\pard\par" +
                          @"This is an open-source project hosted on CodePlex (http://scdproject.example).  The project site has complete installation and usage documentation, as well as source code for the component.\par\par" +
                          @"For further information on the component, SQL Server Integration Services, and the Kimball Method of building a dimensional data warehouse:\par" +
                          @"* Alex Morgan's Blog - http://author-blog.example/\par* Dimension Merge SCD Component CodePlex project - http://scdproject.example \par* MSDN SQL Server Integration Services portal - http://msdn.microsoft.com/en-us/sqlserver/cc510302.aspx\par\par}";
        }
        #endregion

        #region Tab Saver Behavioural Methods

        private void SaveTab_ExistingDimensionInputColumnDefinitions()
        {
            // All changes on this tab are immediately written to the editor, so just revalidate
            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// Rebuilds the column mappings from the two mapping surfaces. For each input that is
        /// attached, every existing mapping of that kind is removed first. Then each line on the
        /// surface is applied again, so a line deleted on the surface disappears from the
        /// configuration. The first column of each mapping names an existing-dimension column, and
        /// the second column describes the column it maps to.
        /// </summary>
        private void SaveTab_ColumnMapping()
        {
            DtsMappingSurfaceControlWrapper.MappingList lstMap;
            // Attachment is checked on _configurationBeforeEditing, not on the copy being edited.
            // When an input is unattached, its mappings are left as they were.
            if(_configurationBeforeEditing.Input_SourceSystem.IsAttached)
            {
                lstMap = _sourceMappingSurfaceControlWrapper.GetMappingList();
                // Clearing must come before the loop. Otherwise mappings dropped from the surface
                // would survive alongside the new ones.
                _configurationBeingEdited.InputColumnDefinitions.RemoveAllSourceSystemColumnMappings();

                foreach (DtsMappingSurfaceControlWrapper.Mapping mapping in lstMap)
                {
                    // The lookup result is used without a null check, so each left-hand name on
                    // the surface must match an existing-dimension column definition.
                    DimensionMergeSCDConfiguration.InputColumnDefinition mappedCol = _configurationBeingEdited.InputColumnDefinitions.GetItemByExistingDimension(mapping.FirstColumnName);
                    mappedCol.MapSourceSystemColumn(mapping.SecondColumnInformation);
                }
            }

            // This repeats the source-system steps for the special-members input and its own
            // mapping surface.
            if (_configurationBeforeEditing.Input_SpecialMembers.IsAttached)
            {
                lstMap = _specialMappingSurfaceControlWrapper.GetMappingList();
                _configurationBeingEdited.InputColumnDefinitions.RemoveAllSpecialMembersColumnMappings();

                foreach (DtsMappingSurfaceControlWrapper.Mapping mapping in lstMap)
                {
                    DimensionMergeSCDConfiguration.InputColumnDefinition mappedCol = _configurationBeingEdited.InputColumnDefinitions.GetItemByExistingDimension(mapping.FirstColumnName);
                    mappedCol.MapSpecialMembersColumn(mapping.SecondColumnInformation);
                }
            }

            _validationThread.ValidateAsynchronously();
        }

        private void SaveTab_RowChangeDetection()
        {
            // All changes on this tab are immediately written to the editor, so just revalidate
            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// Copies the SCD 2 date settings from the tab into the configuration. The gap offset is
        /// parsed back from display text that RefreshTab_SCD2DateHandling built, so the steps must
        /// run in the order shown.
        /// </summary>
        private void SaveTab_SCD2DateHandling()
        {
            _configurationBeingEdited.SCD2DateHandling.NowVariableName = cboSCD2NowDateVar.Text;
            // The old granularity name is captured before the next line overwrites it. The offset
            // combo items still contain that old word, because RefreshTab_SCD2DateHandling
            // replaced "Unit" with the granularity text when it built them.
            string strOldGranularity = SSISUtility.EnumEx.GetName(_configurationBeingEdited.SCD2DateHandling.GapGranularityUnit);
            _configurationBeingEdited.SCD2DateHandling.GapGranularityUnit = (DimensionMergeSCDConfiguration.SCD2DateHandler.GapGranularityUnitType)SSISUtility.EnumEx.Parse(typeof(DimensionMergeSCDConfiguration.SCD2DateHandler.GapGranularityUnitType), cboSCD2GapGranularityUnit.Text);
            // This reverses the display substitution. If the old granularity name is G, an item
            // shown as "xGy" becomes the enum name "xUnity" before parsing. Every occurrence of G
            // in the text is replaced.
            _configurationBeingEdited.SCD2DateHandling.GapOffset = (DimensionMergeSCDConfiguration.SCD2DateHandler.GapOffsetType)SSISUtility.EnumEx.Parse(typeof(DimensionMergeSCDConfiguration.SCD2DateHandler.GapOffsetType), cboSCD2GapOffset.Text.Replace(strOldGranularity, "Unit"));
            _configurationBeingEdited.SCD2DateHandling.DesiredExpirySettingForCurrentRecord = (DimensionMergeSCDConfiguration.SCD2DateHandler.DesiredExpirySettingForCurrentRecordType)SSISUtility.EnumEx.Parse(typeof(DimensionMergeSCDConfiguration.SCD2DateHandler.DesiredExpirySettingForCurrentRecordType), cboSCD2LastExpiry.Text);
            // The picker's MaxDate is the marker for "no specific date". Leaving the picker at
            // MaxDate stores null, and any earlier date is stored as-is.
            if (dtpSCD2SpecificExpiry.Value == dtpSCD2SpecificExpiry.MaxDate)
            {
                _configurationBeingEdited.SCD2DateHandling.SpecifiedExpiryDateForCurrentRecords = null;
            }
            else
            {
                _configurationBeingEdited.SCD2DateHandling.SpecifiedExpiryDateForCurrentRecords = dtpSCD2SpecificExpiry.Value;
            }
            // The variable name is stored whichever expiry option is selected. The other expiry
            // fields are kept the same way.
            _configurationBeingEdited.SCD2DateHandling.SpecifiedExpiryVariableForCurrentRecords = cboSCD2SpecificExpiry.Text;

            // Indicator values are stored only when an SCD2CurrentRecord column is defined.
            // String-typed columns keep the raw text. Integral columns parse both boxes as Int64.
            // DT_BOOL and other types store nothing here.
            if (_configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.SCD2CurrentRecord) != null)
            {
                if (SSISUtility.DataTypeList.StringValued.Contains(_configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.SCD2CurrentRecord).DataType))
                {
                    _configurationBeingEdited.SCD2CurrentMemberTrueValueForStrings = txtCurrentMemberTrue.Text;
                    _configurationBeingEdited.SCD2CurrentMemberFalseValueForStrings = txtCurrentMemberFalse.Text;
                }
                else if (SSISUtility.DataTypeList.IntegralValued.Contains(_configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.SCD2CurrentRecord).DataType))
                {
                    // A value that is not a valid Int64, such as "abc" or empty text, throws and
                    // is swallowed. For example, true "1" with false "abc" stores 1 for true and
                    // leaves the false value unchanged, because the first assignment has already
                    // happened.
                    try
                    {
                        _configurationBeingEdited.SCD2CurrentMemberTrueValueForIntegers = Convert.ToInt64(txtCurrentMemberTrue.Text);
                        _configurationBeingEdited.SCD2CurrentMemberFalseValueForIntegers = Convert.ToInt64(txtCurrentMemberFalse.Text);
                    }
                    catch { }
                }
            }

            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// Copies every surrogate key control into the configuration, whether or not the control is
        /// enabled. Manual values and variable names are therefore kept even while another option
        /// is chosen. The boolean flags record which option is selected.
        /// </summary>
        private void SaveTab_SurrogateKeyHandling()
        {
            _configurationBeingEdited.SurrogateKeyHandling.ManageKeys = rbtSurrogateKeyMaintained.Checked;
            _configurationBeingEdited.SurrogateKeyHandling.SeedByVariable = rbtSurrogateKeySeedVariable.Checked;
            // The NumericUpDown value is a decimal and is stored without conversion.
            _configurationBeingEdited.SurrogateKeyHandling.SeedManual = nudSurrogateKeySeed.Value;
            _configurationBeingEdited.SurrogateKeyHandling.SeedVariable = cboSurrogateKeySeedVars.Text;
            _configurationBeingEdited.SurrogateKeyHandling.SeedVariableGuaranteed = chkSurrogateKeySeedVariableGuarantee.Checked;
            _configurationBeingEdited.SurrogateKeyHandling.IncrementByVariable = rbtSurrogateKeyIncrementVariable.Checked;
            _configurationBeingEdited.SurrogateKeyHandling.IncrementManual = nudSurrogateKeyIncrement.Value;
            _configurationBeingEdited.SurrogateKeyHandling.IncrementVariable = cboSurrogateKeyIncrementVars.Text;

            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// Stores inferred-member indicator values by the indicator column's type, using the same
        /// rules as the current-member values in SaveTab_SCD2DateHandling. Nothing is stored when
        /// no InferredMemberIndicator column exists, or when it is DT_BOOL or another type.
        /// </summary>
        private void SaveTab_InferredMemberBehaviour()
        {
            if (_configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.InferredMemberIndicator) != null)
            {
                if (SSISUtility.DataTypeList.StringValued.Contains(_configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.InferredMemberIndicator).DataType))
                {
                    _configurationBeingEdited.InferredMemberTrueValueForStrings = txtInferredValueTrue.Text;
                    _configurationBeingEdited.InferredMemberFalseValueForStrings = txtInferredValueFalse.Text;
                }
                else if (SSISUtility.DataTypeList.IntegralValued.Contains(_configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.InferredMemberIndicator).DataType))
                {
                    // As with the current-member values, an unparsable box is swallowed. If the
                    // true box parses but the false box fails, the true value has already been
                    // stored.
                    try
                    {
                        _configurationBeingEdited.InferredMemberTrueValueForIntegers = Convert.ToInt64(txtInferredValueTrue.Text);
                        _configurationBeingEdited.InferredMemberFalseValueForIntegers = Convert.ToInt64(txtInferredValueFalse.Text);
                    }
                    catch { }
                }
            }
            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// One set of checkboxes serves every output, and outputType decides which settings they
        /// write. The suppress-warning box always goes to that output's column list. The route box
        /// is stored only for Deleted and New_SCD2, each into its own setting; for any other output
        /// it is ignored.
        /// </summary>
        private void SaveTab_OutputColumnSelection(DimensionMergeSCDConfiguration.Output_Type outputType)
        {
            DimensionMergeSCDConfiguration.OutputColumnDefinitionList defs = _configurationBeingEdited.GetOutputColumnDefinitionList(outputType);
            defs.UserIsAwareOutputIsntAttached = chkSuppressOutputNotAttachedWarning.Checked;
            if (outputType == DimensionMergeSCDConfiguration.Output_Type.Deleted)
            {
                _configurationBeingEdited.ObsoleteRouteDeletedRowsToSCD2Expired = chkRouteRowsToAnotherOutput.Checked;
            }
            else if (outputType == DimensionMergeSCDConfiguration.Output_Type.New_SCD2)
            {
                _configurationBeingEdited.ObsoleteRouteSCD2NewRowsToNew = chkRouteRowsToAnotherOutput.Checked;
            }
            // All changes on this tab are immediately written to the editor, so just revalidate
            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// Stores the row-counter variable chosen for each input and output, then converts each
        /// auditing column's unspecified value to a typed copy by data type. Any conversion that
        /// throws clears the raw value to null, so a later load sees no value instead of a bad one.
        /// </summary>
        private void SaveTab_Auditing()
        {
            _configurationBeingEdited.CounterInputExistingDimension = ReadCounter(cboCounterInput_ExistingDimension);
            _configurationBeingEdited.CounterInputSourceSystem = ReadCounter(cboCounterInput_SourceSystem);
            _configurationBeingEdited.CounterInputSpecialMembers = ReadCounter(cboCounterInput_SpecialMembers);
            _configurationBeingEdited.CounterOutputUnchanged = ReadCounter(cboCounterOutput_Unchanged);
            _configurationBeingEdited.CounterOutputNew = ReadCounter(cboCounterOutput_New);
            _configurationBeingEdited.CounterOutputDeleted = ReadCounter(cboCounterOutput_Deleted);
            _configurationBeingEdited.CounterOutputSCD1Update = ReadCounter(cboCounterOutput_SCD1Update);
            _configurationBeingEdited.CounterOutputSCD2Expired = ReadCounter(cboCounterOutput_SCD2Expired);
            _configurationBeingEdited.CounterOutputInvalidInput = ReadCounter(cboCounterOutput_InvalidInput);

            // Date types go to a DateTime, integral types to the CLR type that matches the SSIS
            // type, and string types to a string. Types that fall in none of the lists are left
            // untouched.
            foreach (DimensionMergeSCDConfiguration.InputColumnDefinition col in _configurationBeingEdited.InputColumnDefinitions.GetItems(DimensionMergeSCDConfiguration.SCDColumnTypeGroup.Auditing))
            {
                try
                {
                    if (SSISUtility.DataTypeList.DateValued.Contains(col.DataType))
                    {
                        // Convert.ToDateTime returns DateTime.MinValue for a null value instead of
                        // throwing. Text that cannot be read as a date throws and reaches the
                        // catch.
                        col.AuditValueUnspecifiedDateTime = Convert.ToDateTime(col.AuditValueUnspecified);
                    }
                    else if (SSISUtility.DataTypeList.IntegralValued.Contains(col.DataType))
                    {
                        // Each DT_ code is converted through its own sized type, so the value is
                        // range-checked for that column. For example, "300" on a DT_UI1 column
                        // makes Convert.ToByte throw OverflowException, and the catch then sets
                        // AuditValueUnspecified to null. A null raw value converts to 0 rather
                        // than throwing.
                        switch (col.DataType)
                        {
                            case DataType.DT_I1:
                                col.AuditValueUnspecifiedInteger = Convert.ToSByte(col.AuditValueUnspecified);
                                break;
                            case DataType.DT_UI1:
                                col.AuditValueUnspecifiedInteger = Convert.ToByte(col.AuditValueUnspecified);
                                break;
                            case DataType.DT_I2:
                                col.AuditValueUnspecifiedInteger = Convert.ToInt16(col.AuditValueUnspecified);
                                break;
                            case DataType.DT_I4:
                                col.AuditValueUnspecifiedInteger = Convert.ToInt32(col.AuditValueUnspecified);
                                break;
                            case DataType.DT_I8:
                                col.AuditValueUnspecifiedInteger = Convert.ToInt64(col.AuditValueUnspecified);
                                break;
                            case DataType.DT_UI2:
                                col.AuditValueUnspecifiedInteger = Convert.ToUInt16(col.AuditValueUnspecified);
                                break;
                            case DataType.DT_UI4:
                                col.AuditValueUnspecifiedInteger = Convert.ToUInt32(col.AuditValueUnspecified);
                                break;
                            case DataType.DT_UI8:
                                col.AuditValueUnspecifiedInteger = Convert.ToUInt64(col.AuditValueUnspecified);
                                break;
                            // An integral type that has no case here keeps whatever typed value it
                            // already had.
                            default:
                                break;
                        }
                    }
                    else if (SSISUtility.DataTypeList.StringValued.Contains(col.DataType))
                    {
                        col.AuditValueUnspecifiedString = Convert.ToString(col.AuditValueUnspecified);
                    }
                }
                catch
                {
                    // Only the raw value is cleared. Typed copies written for this column on
                    // earlier saves stay as they were.
                    col.AuditValueUnspecified = null;
                }
            }

            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// Turns the "not used" choice into null, which means no counter is set. Any other text,
        /// including a name typed by the user, is returned exactly as entered.
        /// </summary>
        private string ReadCounter(ComboBox cboCounter)
        {
            if (cboCounter.Text == COUNTER_NOT_USED)
                return null;
            else
                return cboCounter.Text;
        }

        /// <summary>
        /// Maps one checkbox to each of seven debug message categories. Each category is set
        /// explicitly, so an unchecked box turns its messages off.
        /// </summary>
        private void SaveTab_Logging()
        {
            _configurationBeingEdited.SetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.Status, chkDebugStatus.Checked);
            _configurationBeingEdited.SetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.API, chkDebugAPI.Checked);
            _configurationBeingEdited.SetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.Threading, chkDebugThreading.Checked);
            _configurationBeingEdited.SetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.BKInput, chkDebugBKInput.Checked);
            _configurationBeingEdited.SetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.BKMatching, chkDebugBKMatching.Checked);
            _configurationBeingEdited.SetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.SCDProcessing, chkDebugSCDProcessing.Checked);
            _configurationBeingEdited.SetDebugShow(DimensionMergeSCDConfiguration.DebugMessageType.Output, chkDebugOutput.Checked);

            _validationThread.ValidateAsynchronously();
        }

        /// <summary>
        /// Writes the Performance tab back into the configuration, using the thread encoding
        /// LoadTab_Performance reads: -1 for disabled, 0 for automatic, and the manual count
        /// otherwise.
        /// </summary>
        private void SaveTab_Performance()
        {
            _configurationBeingEdited.SuppressWarningForSortOptimizing = chkSuppressWarningSortOptimized.Checked;
            _configurationBeingEdited.SuppressWarningForUnspecifiedSurrogateKey = chkSuppressWarningSurrogateKey.Checked;
            _configurationBeingEdited.SuppressWarningForSurrogateKeyOptimizing = chkSuppressWarningSKOptimized.Checked;
            // Casting the decimal control value to int drops any fractional part, so 30.9 would be
            // stored as 30.
            _configurationBeingEdited.ProcessingTimeout = (int)nudTimeout.Value;
            if (rbtThreadingDisabled.Checked)
            {
                _configurationBeingEdited.NumProcessingThreads = -1;
            }
            else if (rbtThreadingAutomatic.Checked)
            {
                _configurationBeingEdited.NumProcessingThreads = 0;
            }
            else // Manual
            {
                // A manual count is stored as entered. If the control allowed 0 or -1, those would
                // read back as automatic or disabled.
                _configurationBeingEdited.NumProcessingThreads = (int)nudThreadingManualCount.Value;
            }
            // The selected item is the enum name that LoadTab_Performance added, so it parses back
            // to the same algorithm.
            _configurationBeingEdited.HashingAlgorithm = (SSISUtility.Hashing.HashAlgorithm)SSISUtility.EnumEx.Parse(typeof(SSISUtility.Hashing.HashAlgorithm), (string)cboHashingAlgorithm.SelectedItem);
            // The link text is rebuilt here so the label follows a newly chosen algorithm without
            // reloading the tab.
            llbHashLink.Text = SSISUtility.Hashing.HashFunctionInformationLink(_configurationBeingEdited.HashingAlgorithm);
            llbHashLink.Links.Clear();
            llbHashLink.Links.Add(0, llbHashLink.Text.Length, llbHashLink.Text);

            _validationThread.ValidateAsynchronously();
        }
        #endregion

        #region Tab Refresher Behavioural Methods

        /// <summary>
        /// Finds the active tab by parsing its caption into KSCDTab and refreshes it. This relies
        /// on the captions having been set from EnumEx.GetName of the same enum.
        /// </summary>
        private void RefreshTab()
        {
            RefreshTab((KSCDTab)SSISUtility.EnumEx.Parse(typeof(KSCDTab), tabSCDConfig.SelectedTab.Text));
        }

        /// <summary>
        /// Sends each tab value to its refresh method. A value without a case falls to default and
        /// nothing happens.
        /// </summary>
        private void RefreshTab(KSCDTab tabToRefresh)
        {
            switch (tabToRefresh)
            {
                case KSCDTab.Existing_Dimension_Input_Column_Definitions:
                    RefreshTab_ExistingDimensionInputColumnDefinitions();
                    break;
                case KSCDTab.Column_Mapping:
                    RefreshTab_ColumnMapping();
                    break;
                case KSCDTab.Row_Change_Detection:
                    RefreshTab_RowChangeDetection();
                    break;
                case KSCDTab.SCD_2_Date_Handling:
                    RefreshTab_SCD2DateHandling();
                    break;
                case KSCDTab.Surrogate_Key_Handling:
                    RefreshTab_SurrogateKeyHandling();
                    break;
                case KSCDTab.Inferred_Member_Behaviour:
                    RefreshTab_InferredMemberBehaviour();
                    break;
                case KSCDTab.Output_Column_Selection:
                    RefreshTab_OutputColumnSelection();
                    break;
                case KSCDTab.Auditing:
                    RefreshTab_Auditing();
                    break;
                case KSCDTab.Logging:
                    RefreshTab_Logging();
                    break;
                case KSCDTab.Performance:
                    RefreshTab_Performance();
                    break;
                default:
                    break;
            }
        }

        private void RefreshTab_ExistingDimensionInputColumnDefinitions()
        {
            // All changes on this form propogate immediately, so don't need anything here
        }

        /// <summary>
        /// Does nothing. Mapping changes reach the configuration only through
        /// SaveTab_ColumnMapping.
        /// </summary>
        private void RefreshTab_ColumnMapping()
        {
        }

        private void RefreshTab_RowChangeDetection()
        {
            // All changes on this form propogate immediately, so don't need anything here
        }

        /// <summary>
        /// Brings the SCD 2 tab in line with the other controls. It rebuilds the gap offset list
        /// using the current granularity word, shows the expiry control that fits the selected
        /// expiry option, and chooses how the current-member indicator is presented from its column
        /// type.
        /// </summary>
        private void RefreshTab_SCD2DateHandling()
        {
            // The handler is detached while items are cleared, added and selected, so rebuilding
            // the list in code does not fire it. It is reattached at the end.
            cboSCD2GapOffset.SelectedIndexChanged -= tpgSCD2DateHandling_ControlValueChanged;
            cboSCD2GapOffset.Items.Clear();
            foreach (string strGapOffset in SSISUtility.EnumEx.GetNames(typeof(DimensionMergeSCDConfiguration.SCD2DateHandler.GapOffsetType)))
            {
                // Each enum name is shown with "Unit" replaced by the granularity text. For
                // example, with granularity G, the name "xUnity" appears as "xGy".
                // SaveTab_SCD2DateHandling reverses this.
                cboSCD2GapOffset.Items.Add(strGapOffset.Replace("Unit", cboSCD2GapGranularityUnit.Text));
            }
            // The current offset is selected by the same substitution, so the text matches one of
            // the new items.
            cboSCD2GapOffset.Text = SSISUtility.EnumEx.GetName(_configurationBeingEdited.SCD2DateHandling.GapOffset).Replace("Unit", cboSCD2GapGranularityUnit.Text);
            cboSCD2GapOffset.SelectedIndexChanged += tpgSCD2DateHandling_ControlValueChanged;

            // At most one expiry control is visible. The date picker shows for the specific-date
            // option and the variable combo for the variable option. Other options hide both.
            dtpSCD2SpecificExpiry.Visible = (cboSCD2LastExpiry.Text == SSISUtility.EnumEx.GetName(DimensionMergeSCDConfiguration.SCD2DateHandler.DesiredExpirySettingForCurrentRecordType.Specified_Date));
            cboSCD2SpecificExpiry.Visible = (cboSCD2LastExpiry.Text == SSISUtility.EnumEx.GetName(DimensionMergeSCDConfiguration.SCD2DateHandler.DesiredExpirySettingForCurrentRecordType.Variable));

            // There are five cases for the indicator column: none, DT_BOOL, string, integral, and
            // any other type. The value boxes are shown only for string and integral columns,
            // since DT_BOOL needs no true or false values.
            DimensionMergeSCDConfiguration.InputColumnDefinition tmpCurrentMemberCol = _configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.SCD2CurrentRecord);
            if (tmpCurrentMemberCol == null)
            {
                lblCurrentMemberTrue.Visible = false;
                txtCurrentMemberTrue.Visible = false;
                lblCurrentMemberFalse.Visible = false;
                txtCurrentMemberFalse.Visible = false;
                lblSCD2CurrentMemberIndicator.Text = "No Current Member column is identified";
            }
            else if (tmpCurrentMemberCol.DataType == DataType.DT_BOOL)
            {
                lblCurrentMemberTrue.Visible = false;
                txtCurrentMemberTrue.Visible = false;
                lblCurrentMemberFalse.Visible = false;
                txtCurrentMemberFalse.Visible = false;
                lblSCD2CurrentMemberIndicator.Text = "Current Member column is a DT_BOOL - true indicates the current member";
            }
            else if (SSISUtility.DataTypeList.StringValued.Contains(tmpCurrentMemberCol.DataType))
            {
                lblCurrentMemberTrue.Visible = true;
                txtCurrentMemberTrue.Visible = true;
                lblCurrentMemberFalse.Visible = true;
                txtCurrentMemberFalse.Visible = true;
                // Handlers are detached while the boxes are filled from the configuration, so
                // loading the stored values does not fire them.
                txtCurrentMemberTrue.TextChanged -= tpgSCD2DateHandling_ControlValueChanged;
                txtCurrentMemberFalse.TextChanged -= tpgSCD2DateHandling_ControlValueChanged;
                txtCurrentMemberTrue.Text = _configurationBeingEdited.SCD2CurrentMemberTrueValueForStrings;
                txtCurrentMemberFalse.Text = _configurationBeingEdited.SCD2CurrentMemberFalseValueForStrings;
                // String values appear quoted in the label. For example, a stored true value "Y"
                // on a DT_STR column reads "Current Member column is a DT_STR - 'Y' indicates the
                // current member".
                lblSCD2CurrentMemberIndicator.Text = "Current Member column is a " + tmpCurrentMemberCol.DataType + " - '" + txtCurrentMemberTrue.Text + "' indicates the current member";
                txtCurrentMemberTrue.TextChanged += tpgSCD2DateHandling_ControlValueChanged;
                txtCurrentMemberFalse.TextChanged += tpgSCD2DateHandling_ControlValueChanged;
            }
            else if (SSISUtility.DataTypeList.IntegralValued.Contains(tmpCurrentMemberCol.DataType))
            {
                lblCurrentMemberTrue.Visible = true;
                txtCurrentMemberTrue.Visible = true;
                lblCurrentMemberFalse.Visible = true;
                txtCurrentMemberFalse.Visible = true;
                txtCurrentMemberTrue.TextChanged -= tpgSCD2DateHandling_ControlValueChanged;
                txtCurrentMemberFalse.TextChanged -= tpgSCD2DateHandling_ControlValueChanged;
                // Integers are shown with ToString, and the label leaves them unquoted. For
                // example, 1 on a DT_I4 column reads "Current Member column is a DT_I4 - 1
                // indicates the current member".
                txtCurrentMemberTrue.Text = _configurationBeingEdited.SCD2CurrentMemberTrueValueForIntegers.ToString();
                txtCurrentMemberFalse.Text = _configurationBeingEdited.SCD2CurrentMemberFalseValueForIntegers.ToString();
                lblSCD2CurrentMemberIndicator.Text = "Current Member column is a " + tmpCurrentMemberCol.DataType + " - " + txtCurrentMemberTrue.Text + " indicates the current member";
                txtCurrentMemberTrue.TextChanged += tpgSCD2DateHandling_ControlValueChanged;
                txtCurrentMemberFalse.TextChanged += tpgSCD2DateHandling_ControlValueChanged;
            }
            else
            {
                lblCurrentMemberTrue.Visible = false;
                txtCurrentMemberTrue.Visible = false;
                lblCurrentMemberFalse.Visible = false;
                txtCurrentMemberFalse.Visible = false;
                lblSCD2CurrentMemberIndicator.Text = "Current Member column is a " + tmpCurrentMemberCol.DataType + " - this is not a valid type for the current member column";
            }
        }

        /// <summary>
        /// Enables each surrogate key control only when it applies. All seed and increment options
        /// depend on keys being maintained, and each value control also needs its own option
        /// selected. For example, with keys maintained and the seed variable chosen, the seed
        /// variable combo and guarantee box are enabled and the manual seed box is disabled.
        /// </summary>
        private void RefreshTab_SurrogateKeyHandling()
        {
            rbtSurrogateKeySeedManual.Enabled = rbtSurrogateKeyMaintained.Checked;
            rbtSurrogateKeySeedVariable.Enabled = rbtSurrogateKeyMaintained.Checked;
            nudSurrogateKeySeed.Enabled = rbtSurrogateKeyMaintained.Checked && rbtSurrogateKeySeedManual.Checked;
            cboSurrogateKeySeedVars.Enabled = rbtSurrogateKeyMaintained.Checked && rbtSurrogateKeySeedVariable.Checked;
            chkSurrogateKeySeedVariableGuarantee.Enabled = rbtSurrogateKeyMaintained.Checked && rbtSurrogateKeySeedVariable.Checked;
            rbtSurrogateKeyIncrementManual.Enabled = rbtSurrogateKeyMaintained.Checked;
            rbtSurrogateKeyIncrementVariable.Enabled = rbtSurrogateKeyMaintained.Checked;
            nudSurrogateKeyIncrement.Enabled = rbtSurrogateKeyMaintained.Checked && rbtSurrogateKeyIncrementManual.Checked;
            cboSurrogateKeyIncrementVars.Enabled = rbtSurrogateKeyMaintained.Checked && rbtSurrogateKeyIncrementVariable.Checked;
        }

        /// <summary>
        /// Shows the inferred-member value boxes and label for the indicator column's type. It uses
        /// the same five cases as the SCD 2 current-member refresh: none, DT_BOOL, string, integral
        /// and other.
        /// </summary>
        private void RefreshTab_InferredMemberBehaviour()
        {
            DimensionMergeSCDConfiguration.InputColumnDefinition tmpInferredMemberCol = _configurationBeingEdited.InputColumnDefinitions.GetItem(DimensionMergeSCDConfiguration.SCDColumnType.InferredMemberIndicator);
            if (tmpInferredMemberCol == null)
            {
                lblInferredMemberTrue.Visible = false;
                txtInferredValueTrue.Visible = false;
                lblInferredMemberFalse.Visible = false;
                txtInferredValueFalse.Visible = false;
                lblInferredMemberBehaviour.Text = "No Inferred Member column is identified";
            }
            else if (tmpInferredMemberCol.DataType == DataType.DT_BOOL)
            {
                lblInferredMemberTrue.Visible = false;
                txtInferredValueTrue.Visible = false;
                lblInferredMemberFalse.Visible = false;
                txtInferredValueFalse.Visible = false;
                lblInferredMemberBehaviour.Text = "Inferred Member column is a DT_BOOL - true indicates the inferred member";
            }
            else if (SSISUtility.DataTypeList.StringValued.Contains(tmpInferredMemberCol.DataType))
            {
                lblInferredMemberTrue.Visible = true;
                txtInferredValueTrue.Visible = true;
                lblInferredMemberFalse.Visible = true;
                txtInferredValueFalse.Visible = true;
                // The boxes are filled from the configuration with TextChanged handlers still
                // attached, so any handlers wired to them run for these assignments.
                txtInferredValueTrue.Text = _configurationBeingEdited.InferredMemberTrueValueForStrings;
                txtInferredValueFalse.Text = _configurationBeingEdited.InferredMemberFalseValueForStrings;
                lblInferredMemberBehaviour.Text = "Inferred Member column is a " + tmpInferredMemberCol.DataType + " - '" + txtInferredValueTrue.Text + "' indicates the inferred member";
            }
            else if (SSISUtility.DataTypeList.IntegralValued.Contains(tmpInferredMemberCol.DataType))
            {
                lblInferredMemberTrue.Visible = true;
                txtInferredValueTrue.Visible = true;
                lblInferredMemberFalse.Visible = true;
                txtInferredValueFalse.Visible = true;
                txtInferredValueTrue.Text = _configurationBeingEdited.InferredMemberTrueValueForIntegers.ToString();
                txtInferredValueFalse.Text = _configurationBeingEdited.InferredMemberFalseValueForIntegers.ToString();
                // As with the current-member label, integer values are unquoted and string values
                // are quoted, so the label reflects the true value just loaded.
                lblInferredMemberBehaviour.Text = "Inferred Member column is a " + tmpInferredMemberCol.DataType + " - " + txtInferredValueTrue.Text + " indicates the inferred member";
            }
            else
            {
                lblInferredMemberTrue.Visible = false;
                txtInferredValueTrue.Visible = false;
                lblInferredMemberFalse.Visible = false;
                txtInferredValueFalse.Visible = false;
                lblInferredMemberBehaviour.Text = "Inferred Member column is a " + tmpInferredMemberCol.DataType + " - this is not a valid type for the inferred member column";
            }
        }
        #endregion
    }
}
