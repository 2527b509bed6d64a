using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuavaVex.Tests
{
    /// <summary>
    /// Runs program code that opens modal dialogs: a timer on the same thread answers each dialog
    /// that comes up and records its type and caption.
    /// </summary>
    internal static class Ui
    {
        public static List<string> Answering(Action action, Func<Form, DialogResult> answer = null)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (!f.Modal || !f.Visible || f.Tag as string == "answered") continue;
                    f.Tag = "answered";
                    seen.Add(f.GetType().Name + ": " + f.Text + " " + TextOf(f));
                    f.DialogResult = answer == null ? DialogResult.Cancel : answer(f);
                    break;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }

        /// <summary>Pumps the message loop until the condition holds or the time runs out.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.Elapsed.TotalSeconds > seconds) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        private static string TextOf(Control c)
        {
            string s = "";
            foreach (Control child in c.Controls)
                s += (child is Label || child is TextBox ? child.Text + " " : "") + TextOf(child);
            return s;
        }
    }

    /// <summary>Reaches the program's private members as its own handlers do.</summary>
    internal static class Priv
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static T Get<T>(object o, string name)
        {
            var t = o.GetType();
            var f = t.GetField(name, All);
            return (T)(f != null ? f.GetValue(o) : t.GetProperty(name, All).GetValue(o));
        }

        public static void Set(object o, string name, object value) => o.GetType().GetField(name, All).SetValue(o, value);

        public static object Call(object o, string name, params object[] args)
        {
            try { return o.GetType().GetMethod(name, All).Invoke(o, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }

    /// <summary>A clean program folder: no job database, no per-file databases, a log sink.</summary>
    internal static class Workspace
    {
        public static string Dir => AppDomain.CurrentDomain.BaseDirectory;

        public static void Fresh()
        {
            foreach (var f in Directory.GetFiles(Dir, "*.db")) File.Delete(f);
            GlobalApp.mLogHandle = new TextWriterTraceListener(Path.Combine(Dir, "tests.log"));
            GlobalApp.FolderMap.Clear();
            GlobalApp.stopThread = false;
            GlobalApp.isjobRunning = false;
            GlobalApp._authToken = "";
        }

        public static string NewFolder(string name)
        {
            string d = Path.Combine(Path.GetTempPath(), "quavavex-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }
    }
}
