using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CARMAContextMenuHandler.Tests
{
    /// <summary>
    /// Answers the windows that a test opens: a WinForms timer on the test's thread looks at the
    /// last open form, hands it to the test's handler, and records the captions seen. Every test
    /// starts with settings of its own in a new temporary folder.
    /// </summary>
    public class Ui : IDisposable
    {
        public readonly List<string> Captions = new List<string>();
        public readonly string Folder;
        private readonly Timer timer = new Timer();
        private readonly Dictionary<Form, bool> handled = new Dictionary<Form, bool>();

        /// <summary>
        /// Called for each new form; return true once the form is dealt with. A form that the
        /// handler leaves alone is closed after ten seconds, so no test hangs.
        /// </summary>
        public Func<Form, bool> Handler = form => false;

        public Ui()
        {
            Folder = Path.Combine(Path.GetTempPath(), "carma-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Folder, "config"));
            Environment.SetEnvironmentVariable("CARMA_OUTBOX", Path.Combine(Folder, "outbox"));
            timer.Interval = 100;
            timer.Tick += Tick;
            timer.Start();
        }

        private readonly HashSet<Form> running = new HashSet<Form>();
        private readonly Dictionary<Form, DateTime> deadlines = new Dictionary<Form, DateTime>();

        /// <summary>
        /// The handler runs from the form's message queue, not inside the tick, so a window it
        /// opens is handled in turn while it waits.
        /// </summary>
        private void Tick(object sender, EventArgs e)
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !(f is LoadingForm));
            if (form == null || handled.ContainsKey(form) || running.Contains(form))
            {
                return;
            }
            if (!deadlines.ContainsKey(form))
            {
                Captions.Add(form.Text);
                deadlines[form] = DateTime.Now.AddSeconds(10);
            }
            if (DateTime.Now > deadlines[form])
            {
                handled[form] = true;
                form.Close();
                return;
            }
            running.Add(form);
            form.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    if (Handler(form))
                    {
                        handled[form] = true;
                    }
                }
                finally
                {
                    running.Remove(form);
                }
            }));
        }

        /// <summary>
        /// Sets the form's DialogResult, as pressing its button of that result or answering a
        /// message box does.
        /// </summary>
        public static void Press(Form form, DialogResult result)
        {
            form.DialogResult = result;
        }

        /// <summary>
        /// The path of a file in the test's folder as Windows writes it; the program splits paths
        /// at backslashes, and MONO_IOMAP=all maps them back.
        /// </summary>
        public string Win(string name)
        {
            return Path.Combine(Folder, name).Replace('/', '\\');
        }

        public static Control Find(Control parent, string name)
        {
            return parent.Controls.Find(name, true).FirstOrDefault();
        }

        /// <summary>
        /// The page a tab control shows once the queued messages have run: its selected page
        /// when that page alone is visible, else -1.
        /// </summary>
        public static int Shown(Control form, string tabControl)
        {
            Application.DoEvents();
            TabControl tabs = (TabControl)Find(form, tabControl);
            bool alone = tabs.TabPages.Cast<TabPage>().All(page => page.Visible == (page == tabs.SelectedTab));
            return alone ? tabs.SelectedIndex : -1;
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
