using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Design;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

namespace DalnoLin.SSIS.Tests
{
    /// <summary>Opens the editor through its UI class as the SSIS designer does, and acts on it as a user would.</summary>
    internal static class EditorDriver
    {
        /// <summary>
        /// Builds a variable set shaped like a package's: one read-only System variable and three
        /// User variables, all typed by their initial values.
        /// </summary>
        public static Variables PackageVariables()
        {
            TaskHost package = new TaskHost();
            package.Variables.Add("StartTime", true, "System", DateTime.Now);
            package.Variables.Add("Now", false, "User", DateTime.Now);
            package.Variables.Add("RowsNew", false, "User", 0);
            package.Variables.Add("LastKey", false, "User", 0);
            return package.Variables;
        }

        /// <summary>Edits the component: the action runs on the open editor, which then closes with OK or Cancel.</summary>
        public static bool Edit(IDTSComponentMetaData100 md, Action<Form> act, bool ok)
        {
            // The designer finds the UI class through the component's attribute
            string uiTypeName = ((DtsPipelineComponentAttribute)Attribute.GetCustomAttribute(typeof(DimensionMergeSCD), typeof(DtsPipelineComponentAttribute))).UITypeName;
            // Passing true makes a wrong UI type name throw here instead of yielding a null type.
            IDtsComponentUI ui = (IDtsComponentUI)Activator.CreateInstance(Type.GetType(uiTypeName, true));
            ui.Initialize(md, null);
            Exception failure = null;
            EventHandler onIdle = null;
            // The editor is modal, so the action runs from Idle events raised by the dialog's own
            // loop. The handler is declared before it is assigned so it can unsubscribe itself.
            onIdle = delegate
            {
                Form editor = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form is DimensionMergeSCDEditor && form.Visible);
                // Idle also fires before the editor is visible; wait for a later event.
                if (editor == null)
                {
                    return;
                }
                // Unsubscribe first so the action runs only once, even if it pumps messages
                // itself.
                Application.Idle -= onIdle;
                try
                {
                    act(editor);
                }
                catch (Exception e)
                {
                    // A failed action forces Cancel, so the dialog still closes and Edit returns.
                    failure = e;
                    ok = false;
                }
                Find<Button>(editor, ok ? "btnOK" : "btnCancel").PerformClick();
            };
            Application.Idle += onIdle;
            bool result = ui.Edit(null, PackageVariables(), new Connections());
            // Rethrown only after Edit returns, because an exception thrown inside the Idle
            // handler would escape into the dialog's message loop.
            if (failure != null)
            {
                throw new Exception("The action on the editor failed", failure);
            }
            return result;
        }

        public static T Find<T>(Form editor, string name) where T : Control
        {
            // Single throws when no control, or more than one control, has the name in any nested
            // container.
            return (T)editor.Controls.Find(name, true).Single();
        }

        public static void ShowTab(Form editor, string caption)
        {
            TabControl tabs = Find<TabControl>(editor, "tabSCDConfig");
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(page => page.Text == caption);
        }

        /// <summary>Lets the editor handle its messages until the condition holds, or five seconds pass.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            // The condition is checked once more after the loop, so a timeout still reports the
            // final state.
            DateTime until = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < until)
            {
                Application.DoEvents();
            }
            return condition();
        }
    }
}
