using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static DalnoLin.SSIS.Tests.EditorDriver;
using Config = DalnoLin.SSIS.DimensionMergeSCDConfiguration;

namespace DalnoLin.SSIS.Tests
{
    public class DimensionMergeSCDEditorTests
    {
        [Fact]
        public void PerformanceSettingsReachTheComponentAndShowAgain()
        {
            var md = Designer.DropComponent(true);
            Assert.True(Edit(md, editor =>
            {
                ShowTab(editor, "Performance");
                Find<CheckBox>(editor, "chkSuppressWarningSortOptimized").Checked = true;
                Find<NumericUpDown>(editor, "nudTimeout").Value = 600;
                Find<RadioButton>(editor, "rbtThreadingManual").Checked = true;
                Assert.True(Find<NumericUpDown>(editor, "nudThreadingManualCount").Enabled);
                Find<NumericUpDown>(editor, "nudThreadingManualCount").Value = 3;
                Find<ComboBox>(editor, "cboHashingAlgorithm").SelectedItem = "Austin Appleby Murmur2Hash";
                Assert.Equal("http://murmurhash.example/", Find<LinkLabel>(editor, "llbHashLink").Text);
            }, true));

            Config stored = Designer.LoadConfiguration(md);
            Assert.True(stored.SuppressWarningForSortOptimizing);
            Assert.Equal(600, stored.ProcessingTimeout);
            Assert.Equal(3, stored.NumProcessingThreads);
            Assert.Equal(SSISUtility.Hashing.HashAlgorithm.Austin_Appleby_Murmur2Hash, stored.HashingAlgorithm);
            Edit(md, editor =>
            {
                Assert.Equal(600, Find<NumericUpDown>(editor, "nudTimeout").Value);
                Assert.True(Find<RadioButton>(editor, "rbtThreadingManual").Checked);
                Assert.Equal(3, Find<NumericUpDown>(editor, "nudThreadingManualCount").Value);
                Assert.Equal("Austin Appleby Murmur2Hash", Find<ComboBox>(editor, "cboHashingAlgorithm").SelectedItem);
            }, false);
        }
    }
}
