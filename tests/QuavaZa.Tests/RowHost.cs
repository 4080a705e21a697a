using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DSkin.Controls;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace QuavaZa.Tests
{
    /// <summary>
    /// A window on its own UI thread, with the nesting the main window gives the task rows: the
    /// downloading flow panel in a tab page of a tab control whose other page holds the completed
    /// list, named 已完成列表.
    /// </summary>
    public sealed class RowHost : IDisposable
    {
        public Form Form;
        public DSkinFlowLayoutPanel Downloading, Completed;

        public RowHost() : this(null) { }

        /// <summary>Runs the window that make gives, or the nesting above when it is null.</summary>
        public RowHost(Func<Form> make)
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                Form = make == null ? Nesting() : make();
                Form.Shown += (s, e) => ready.Set();
                Application.Run(Form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            ready.WaitOne();
        }

        private Form Nesting()
        {
            Form form = new Form { Width = 1100, Height = 700 };
            DSkinTabControl tabs = new DSkinTabControl { Dock = DockStyle.Fill };
            DSkinTabPage downloading = new DSkinTabPage(), completed = new DSkinTabPage();
            Downloading = new DSkinFlowLayoutPanel { Dock = DockStyle.Fill };
            Completed = new DSkinFlowLayoutPanel { Dock = DockStyle.Fill, Name = "已完成列表" };
            downloading.Controls.Add(Downloading);
            completed.Controls.Add(Completed);
            tabs.TabPages.Add(downloading);
            tabs.TabPages.Add(completed);
            form.Controls.Add(tabs);
            return form;
        }

        public T Run<T>(Func<T> work)
        {
            return (T)Form.Invoke(work);
        }

        public void Run(Action work)
        {
            Form.Invoke(work);
        }

        /// <summary>
        /// Answers the next message box with the given caption by pressing its button, as a user
        /// would.
        /// </summary>
        public static void Answer(string caption, string button)
        {
            Assert(SiteFixture.WaitFor(() =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption && f.Visible);
                if (box == null) return false;
                box.Invoke((Action)(() => All(box).OfType<Button>().First(b => b.Text == button).PerformClick()));
                return true;
            }, 20), "no message box " + caption);
        }

        /// <summary>Raises a control's event through its protected On... method, as the input would.</summary>
        public static void Raise(System.Windows.Forms.Control target, string method, EventArgs e)
        {
            target.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(target, new object[] { e });
        }

        public static System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control root)
        {
            foreach (System.Windows.Forms.Control c in root.Controls)
            {
                yield return c;
                foreach (System.Windows.Forms.Control d in All(c)) yield return d;
            }
        }

        private static void Assert(bool ok, string message)
        {
            Xunit.Assert.True(ok, message);
        }

        public void Dispose()
        {
            // Every window a row opened lives on this UI thread; closing the host last ends it.
            Run(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList()) f.Close();
                Form.Close();
            });
        }
    }
}
