using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.DataTransformationServices.Design;

namespace DalnoLin.SSIS
{
    partial class DimensionMergeSCDEditor
    {
        #region Controls
        private TabControl tabSCDConfig;
        private ListView lvwValidation;
        private ImageList imlValidation;
        private Button btnOK;
        private Button btnCancel;

        private TabPage tpgExistingDimensionInputColumnDefinitions;
        private DataGridView dgvExistingDimensionColumns;

        private TabPage tpgColumnMapping;
        private DtsMappingSurfaceControl mscSourceSystem;
        private DtsMappingSurfaceControl mscSpecialMembers;
        private ToolTip ttpColumnMapping;

        private TabPage tpgSCD2DateHandling;
        private ComboBox cboSCD2NowDateVar;
        private ComboBox cboSCD2GapGranularityUnit;
        private ComboBox cboSCD2GapOffset;
        private ComboBox cboSCD2LastExpiry;
        private DateTimePicker dtpSCD2SpecificExpiry;
        private ComboBox cboSCD2SpecificExpiry;
        private Label lblSCD2CurrentMemberIndicator;
        private Label lblCurrentMemberTrue;
        private TextBox txtCurrentMemberTrue;
        private Label lblCurrentMemberFalse;
        private TextBox txtCurrentMemberFalse;

        private TabPage tpgSurrogateKeyHandling;
        private RadioButton rbtSurrogateKeyMaintained;
        private RadioButton rbtSurrogateKeyNotMaintained;
        private RadioButton rbtSurrogateKeySeedManual;
        private NumericUpDown nudSurrogateKeySeed;
        private RadioButton rbtSurrogateKeySeedVariable;
        private ComboBox cboSurrogateKeySeedVars;
        private CheckBox chkSurrogateKeySeedVariableGuarantee;
        private RadioButton rbtSurrogateKeyIncrementManual;
        private NumericUpDown nudSurrogateKeyIncrement;
        private RadioButton rbtSurrogateKeyIncrementVariable;
        private ComboBox cboSurrogateKeyIncrementVars;

        private TabPage tpgInferredMemberBehaviour;
        private Label lblInferredMemberBehaviour;
        private Label lblInferredMemberTrue;
        private TextBox txtInferredValueTrue;
        private Label lblInferredMemberFalse;
        private TextBox txtInferredValueFalse;

        private TabPage tpgOutputColumnSelection;
        private ComboBox cboOutputType;
        private CheckBox chkSuppressOutputNotAttachedWarning;
        private CheckBox chkRouteRowsToAnotherOutput;

        private TabPage tpgAuditing;
        private ComboBox cboCounterInput_ExistingDimension;
        private ComboBox cboCounterInput_SourceSystem;
        private ComboBox cboCounterInput_SpecialMembers;
        private ComboBox cboCounterOutput_Unchanged;
        private ComboBox cboCounterOutput_New;
        private ComboBox cboCounterOutput_Deleted;
        private ComboBox cboCounterOutput_SCD1Update;
        private ComboBox cboCounterOutput_SCD2Expired;
        private ComboBox cboCounterOutput_InvalidInput;
        private DataGridView dgvAuditing;

        private TabPage tpgLogging;
        private CheckBox chkDebugStatus;
        private CheckBox chkDebugAPI;
        private CheckBox chkDebugThreading;
        private CheckBox chkDebugBKInput;
        private CheckBox chkDebugBKMatching;
        private CheckBox chkDebugSCDProcessing;
        private CheckBox chkDebugOutput;

        private TabPage tpgPerformance;
        private CheckBox chkSuppressWarningSortOptimized;
        private CheckBox chkSuppressWarningSurrogateKey;
        private CheckBox chkSuppressWarningSKOptimized;
        private NumericUpDown nudTimeout;
        private RadioButton rbtThreadingDisabled;
        private RadioButton rbtThreadingAutomatic;
        private RadioButton rbtThreadingManual;
        private NumericUpDown nudThreadingManualCount;
        private ComboBox cboHashingAlgorithm;
        private LinkLabel llbHashLink;

        private TabPage tpgAbout;
        private RichTextBox rtbAbout;
        #endregion

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            SuspendLayout();
            Text = "Dimension Merge Slowly Changing Dimension Editor";
            ClientSize = new Size(760, 560);
            StartPosition = FormStartPosition.CenterParent;

            tabSCDConfig = new TabControl { Dock = DockStyle.Fill };
            tpgExistingDimensionInputColumnDefinitions = new TabPage();
            tpgColumnMapping = new TabPage();
            tpgSCD2DateHandling = new TabPage();
            tpgSurrogateKeyHandling = new TabPage();
            tpgInferredMemberBehaviour = new TabPage();
            tpgOutputColumnSelection = new TabPage();
            tpgAuditing = new TabPage();
            tpgLogging = new TabPage();
            tpgPerformance = new TabPage();
            tpgAbout = new TabPage("About");
            tabSCDConfig.TabPages.AddRange(new TabPage[] { tpgExistingDimensionInputColumnDefinitions, tpgColumnMapping, tpgSCD2DateHandling,
                tpgSurrogateKeyHandling, tpgInferredMemberBehaviour, tpgOutputColumnSelection, tpgAuditing, tpgLogging, tpgPerformance, tpgAbout });

            // Existing Dimension Input Column Definitions
            dgvExistingDimensionColumns = NewGrid(tpgExistingDimensionInputColumnDefinitions, DockStyle.Fill);
            DataGridViewComboBoxColumn colColumnType = new DataGridViewComboBoxColumn { HeaderText = "Column Type", Width = 200 };
            colColumnType.Items.AddRange(SSISUtility.EnumEx.GetNames(typeof(DimensionMergeSCDConfiguration.SCDColumnType)));
            dgvExistingDimensionColumns.Columns.Add(colColumnType);

            // Column Mapping
            ttpColumnMapping = new ToolTip();
            mscSpecialMembers = new DtsMappingSurfaceControl { Dock = DockStyle.Fill };
            mscSourceSystem = new DtsMappingSurfaceControl { Dock = DockStyle.Top, Height = 200 };
            tpgColumnMapping.Controls.Add(mscSpecialMembers);
            tpgColumnMapping.Controls.Add(mscSourceSystem);

            // SCD 2 Date Handling
            Control page = tpgSCD2DateHandling;
            AddLabel(page, "Variable holding the current date:", 10, 14);
            cboSCD2NowDateVar = Add(page, new ComboBox(), 240, 10, 300);
            AddLabel(page, "Gap granularity:", 10, 44);
            cboSCD2GapGranularityUnit = Add(page, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 240, 40, 150);
            AddLabel(page, "Gap between expiry and effective dates:", 10, 74);
            cboSCD2GapOffset = Add(page, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 240, 70, 150);
            AddLabel(page, "Expiry date of current records:", 10, 104);
            cboSCD2LastExpiry = Add(page, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 240, 100, 150);
            dtpSCD2SpecificExpiry = Add(page, new DateTimePicker(), 400, 100, 200);
            cboSCD2SpecificExpiry = Add(page, new ComboBox(), 400, 100, 200);
            lblSCD2CurrentMemberIndicator = AddLabel(page, "", 10, 144);
            lblCurrentMemberTrue = AddLabel(page, "Current record value:", 10, 174);
            txtCurrentMemberTrue = Add(page, new TextBox(), 240, 170, 150);
            lblCurrentMemberFalse = AddLabel(page, "Expired record value:", 10, 204);
            txtCurrentMemberFalse = Add(page, new TextBox(), 240, 200, 150);

            // Surrogate Key Handling
            page = tpgSurrogateKeyHandling;
            GroupBox grpManage = Add(page, new GroupBox { Text = "Surrogate keys", Height = 75 }, 10, 10, 700);
            rbtSurrogateKeyMaintained = Add(grpManage, new RadioButton { Text = "Assign surrogate keys to new members in this component" }, 10, 20, 600);
            rbtSurrogateKeyNotMaintained = Add(grpManage, new RadioButton { Text = "Surrogate keys are assigned elsewhere" }, 10, 45, 600);
            GroupBox grpSeed = Add(page, new GroupBox { Text = "First key", Height = 105 }, 10, 95, 700);
            rbtSurrogateKeySeedManual = Add(grpSeed, new RadioButton { Text = "Start at:" }, 10, 20, 220);
            nudSurrogateKeySeed = Add(grpSeed, NewNumber(long.MinValue, long.MaxValue), 240, 20, 150);
            rbtSurrogateKeySeedVariable = Add(grpSeed, new RadioButton { Text = "Start after the value of:" }, 10, 48, 220);
            cboSurrogateKeySeedVars = Add(grpSeed, new ComboBox(), 240, 48, 300);
            chkSurrogateKeySeedVariableGuarantee = Add(grpSeed, new CheckBox { Text = "The variable's value is guaranteed to be the highest key in use" }, 30, 76, 600);
            GroupBox grpIncrement = Add(page, new GroupBox { Text = "Increment", Height = 80 }, 10, 210, 700);
            rbtSurrogateKeyIncrementManual = Add(grpIncrement, new RadioButton { Text = "Increment by:" }, 10, 20, 220);
            nudSurrogateKeyIncrement = Add(grpIncrement, NewNumber(long.MinValue, long.MaxValue), 240, 20, 150);
            rbtSurrogateKeyIncrementVariable = Add(grpIncrement, new RadioButton { Text = "Increment by the value of:" }, 10, 48, 220);
            cboSurrogateKeyIncrementVars = Add(grpIncrement, new ComboBox(), 240, 48, 300);

            // Inferred Member Behaviour
            page = tpgInferredMemberBehaviour;
            lblInferredMemberBehaviour = AddLabel(page, "", 10, 14);
            lblInferredMemberTrue = AddLabel(page, "Inferred member value:", 10, 44);
            txtInferredValueTrue = Add(page, new TextBox(), 240, 40, 150);
            lblInferredMemberFalse = AddLabel(page, "Complete member value:", 10, 74);
            txtInferredValueFalse = Add(page, new TextBox(), 240, 70, 150);

            // Output Column Selection
            page = tpgOutputColumnSelection;
            AddLabel(page, "Output:", 10, 14);
            cboOutputType = Add(page, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 240, 10, 200);
            chkSuppressOutputNotAttachedWarning = Add(page, new CheckBox { Text = "Don't warn when this output is not attached" }, 10, 44, 600);
            chkRouteRowsToAnotherOutput = Add(page, new CheckBox(), 10, 74, 600);

            // Auditing
            page = tpgAuditing;
            string[] counters = { "Existing Dimension rows received:", "Source System rows received:", "Special Members rows received:",
                "Unchanged rows sent:", "New rows sent:", "Deleted rows sent:", "Updated SCD1 rows sent:", "Expired SCD2 rows sent:", "Invalid Input rows sent:" };
            ComboBox[] counterCombos = new ComboBox[counters.Length];
            for (int i = 0; i < counters.Length; i++)
            {
                AddLabel(page, counters[i], 10 + (i / 5) * 370, 14 + (i % 5) * 28);
                counterCombos[i] = Add(page, new ComboBox(), 200 + (i / 5) * 370, 10 + (i % 5) * 28, 160);
            }
            cboCounterInput_ExistingDimension = counterCombos[0];
            cboCounterInput_SourceSystem = counterCombos[1];
            cboCounterInput_SpecialMembers = counterCombos[2];
            cboCounterOutput_Unchanged = counterCombos[3];
            cboCounterOutput_New = counterCombos[4];
            cboCounterOutput_Deleted = counterCombos[5];
            cboCounterOutput_SCD1Update = counterCombos[6];
            cboCounterOutput_SCD2Expired = counterCombos[7];
            cboCounterOutput_InvalidInput = counterCombos[8];
            dgvAuditing = NewGrid(page, DockStyle.Bottom);
            dgvAuditing.Height = 180;
            dgvAuditing.DefaultCellStyle.DataSourceNullValue = null;
            dgvAuditing.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Value when unspecified", Width = 250 });

            // Logging
            page = tpgLogging;
            string[] debugTypes = SSISUtility.EnumEx.GetNames(typeof(DimensionMergeSCDConfiguration.DebugMessageType));
            CheckBox[] debugBoxes = new CheckBox[debugTypes.Length];
            for (int i = 0; i < debugTypes.Length; i++)
            {
                debugBoxes[i] = Add(page, new CheckBox { Text = "Log " + debugTypes[i] + " messages" }, 10, 10 + i * 28, 400);
            }
            chkDebugStatus = debugBoxes[0];
            chkDebugAPI = debugBoxes[1];
            chkDebugThreading = debugBoxes[2];
            chkDebugBKInput = debugBoxes[3];
            chkDebugBKMatching = debugBoxes[4];
            chkDebugSCDProcessing = debugBoxes[5];
            chkDebugOutput = debugBoxes[6];

            // Performance
            page = tpgPerformance;
            chkSuppressWarningSortOptimized = Add(page, new CheckBox { Text = "Don't warn when the inputs could be sorted for speed" }, 10, 10, 600);
            chkSuppressWarningSurrogateKey = Add(page, new CheckBox { Text = "Don't warn when no surrogate key column is identified" }, 10, 38, 600);
            chkSuppressWarningSKOptimized = Add(page, new CheckBox { Text = "Don't warn when surrogate key handling could be faster" }, 10, 66, 600);
            AddLabel(page, "Processing timeout (seconds):", 10, 100);
            nudTimeout = Add(page, NewNumber(0, int.MaxValue), 240, 96, 120);
            GroupBox grpThreading = Add(page, new GroupBox { Text = "Threading", Height = 105 }, 10, 130, 700);
            rbtThreadingDisabled = Add(grpThreading, new RadioButton { Text = "Single thread" }, 10, 20, 220);
            rbtThreadingAutomatic = Add(grpThreading, new RadioButton { Text = "One thread per processor" }, 10, 46, 220);
            rbtThreadingManual = Add(grpThreading, new RadioButton { Text = "Number of threads:" }, 10, 72, 220);
            nudThreadingManualCount = Add(grpThreading, NewNumber(1, 1024), 240, 72, 120);
            AddLabel(page, "Hashing algorithm:", 10, 250);
            cboHashingAlgorithm = Add(page, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, 240, 246, 250);
            llbHashLink = Add(page, new LinkLabel(), 240, 276, 450);

            // About
            rtbAbout = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
            tpgAbout.Controls.Add(rtbAbout);

            // Validation messages, OK and Cancel
            imlValidation = new ImageList();
            imlValidation.Images.Add(SystemIcons.Exclamation);
            imlValidation.Images.Add(SystemIcons.Information);
            lvwValidation = new ListView { Dock = DockStyle.Bottom, Height = 90, View = View.List, SmallImageList = imlValidation };
            Panel pnlButtons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
            btnOK = Add(pnlButtons, new Button { Text = "OK", DialogResult = DialogResult.OK }, 580, 8, 80);
            btnCancel = Add(pnlButtons, new Button { Text = "Cancel", DialogResult = DialogResult.Cancel }, 670, 8, 80);
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            Controls.Add(tabSCDConfig);
            Controls.Add(lvwValidation);
            Controls.Add(pnlButtons);

            foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                Control control = field.GetValue(this) as Control;
                if (control != null)
                {
                    control.Name = field.Name;
                }
            }
            ResumeLayout(false);
        }

        private static T Add<T>(Control parent, T control, int x, int y, int width) where T : Control
        {
            control.SetBounds(x, y, width, control.Height);
            parent.Controls.Add(control);
            return control;
        }

        private static Label AddLabel(Control parent, string text, int x, int y)
        {
            return Add(parent, new Label { Text = text, AutoSize = true }, x, y, 200);
        }

        private static NumericUpDown NewNumber(decimal minimum, decimal maximum)
        {
            return new NumericUpDown { Minimum = minimum, Maximum = maximum };
        }

        /// <summary>A grid of columns: their name and data type, read only, then the columns the tab edits.</summary>
        private static DataGridView NewGrid(Control parent, DockStyle dock)
        {
            DataGridView grid = new DataGridView { Dock = dock, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Column", ReadOnly = true, Width = 200 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Data Type", ReadOnly = true, Width = 150 });
            parent.Controls.Add(grid);
            return grid;
        }
        #endregion
    }
}
