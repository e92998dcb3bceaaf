using System;
using System.Windows.Forms;
using Microsoft.SqlServer.Dts.Pipeline.Design;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

namespace DalnoLin.SSIS
{
    /// <summary>
    /// The class the SSIS designer calls to edit a Dimension Merge SCD component.
    /// </summary>
    public class DimensionMergeSCDUI : IDtsComponentUI
    {
        private IDTSComponentMetaData100 _componentMetaData;

        /// <summary>
        /// Keeps the metadata for Edit; the service provider is not used.
        /// </summary>
        public void Initialize(IDTSComponentMetaData100 dtsComponentMetadata, IServiceProvider serviceProvider)
        {
            _componentMetaData = dtsComponentMetadata;
        }

        /// <summary>Opens the editor; on OK the edited configuration is stored in the component.</summary>
        public bool Edit(IWin32Window parentWindow, Variables variables, Connections connections)
        {
            // The editor is disposed whichever way the dialog closes.
            using (DimensionMergeSCDEditor editor = new DimensionMergeSCDEditor(_componentMetaData, variables))
            {
                // Only OK stores the editor's configuration; Cancel leaves the component as it was
                // and returns false.
                if (editor.ShowDialog(parentWindow) == DialogResult.OK)
                {
                    Utility.CustomProperty.Save(_componentMetaData, DimensionMergeSCD.PROPERTY_CONFIGURATION, editor.Configuration, false);
                    // Returning true tells the designer that the component was changed.
                    return true;
                }
            }
            return false;
        }

        public void New(IWin32Window parentWindow)
        {
        }

        public void Delete(IWin32Window parentWindow)
        {
        }

        public void Help(IWin32Window parentWindow)
        {
        }
    }
}
