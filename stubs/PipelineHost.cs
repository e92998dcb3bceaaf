// Stand-in for SSIS's PipelineHost and design-time assemblies (Microsoft.SqlServer.Dts.Pipeline and
// Microsoft.SqlServer.Dts.Pipeline.Design): the base class of a data-flow component, the attribute that names
// its editor, and the interface the SSIS designer opens that editor through.
// SSIS is the host and is not rebuilt: only the members that the DalnoLin code calls.
using System;
using System.Windows.Forms;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

namespace Microsoft.SqlServer.Dts.Pipeline
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DtsPipelineComponentAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string UITypeName { get; set; }
    }

    /// <summary>
    /// ProvideComponentProperties is empty here; in SSIS the base version adds an input and an
    /// output.
    /// </summary>
    public class PipelineComponent
    {
        /// <summary>The metadata the host gives the component.</summary>
        public IDTSComponentMetaData100 ComponentMetaData { get; set; }

        /// <summary>Called by the designer when the component is dropped on a data flow.</summary>
        public virtual void ProvideComponentProperties()
        {
        }
    }
}

namespace Microsoft.SqlServer.Dts.Pipeline.Design
{
    public interface IDtsComponentUI
    {
        void Initialize(IDTSComponentMetaData100 dtsComponentMetadata, IServiceProvider serviceProvider);
        bool Edit(IWin32Window parentWindow, Variables variables, Connections connections);
        void New(IWin32Window parentWindow);
        void Delete(IWin32Window parentWindow);
        void Help(IWin32Window parentWindow);
    }
}
