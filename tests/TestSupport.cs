using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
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

    /// <summary>Jobs as the program makes them: saved by the wizard's Finish, listed by a started window.</summary>
    internal static class Jobs
    {
        /// <summary>A copy of the sample store to use as a job's source file.</summary>
        public static string Source(string name)
        {
            string path = Path.Combine(Workspace.NewFolder("src"), name + ".ost");
            File.Copy(Path.Combine(Workspace.Dir, "sample.ost"), path);
            return path;
        }

        /// <summary>Saves a PST job as the wizard's Finish does; rows are (source, migrate?).</summary>
        public static void Save(Form1 form, string name, int concurrency, params (string source, bool migrate)[] rows)
        {
            var wizard = Priv.Get<JobForm>(form, "jobform");
            wizard.EmptyJobData();
            GlobalApp.mCurrentJob = new GlobalApp.structjob { job_name = name };
            Priv.Set(wizard, "job_name", name);
            Priv.Set(wizard, "maxConcurency", concurrency);
            Priv.Get<CheckBox>(wizard, "EmailChkbox").Checked = true;
            string output = Workspace.NewFolder(name);
            if (wizard.mappingList == null) wizard.mappingList = new BindingList<JobForm.MailboxMappingRow>();
            foreach (var row in rows)
                wizard.mappingList.Add(new JobForm.MailboxMappingRow
                {
                    mJob_Name = name, SourceFilePath = row.source, MailboxType = "PST", TargetMailbox = output,
                    DestinationPath = output, btotalItems = "0", balreadyMigrated = "0", bfilteredItems = "0",
                    bfailedItems = "0", bMigrationProcess = "-1", bmigratedItems = "0", bMigrationStatus = "0",
                    bMigrationState = row.migrate ? "0" : "1", mailboxGuid = Guid.NewGuid().ToString()
                });
            Ui.Answering(() => Priv.Call(wizard, "FinishButtonJobForm_Click", null, EventArgs.Empty));
        }

        /// <summary>Starts the program's main window as Program.Main does, the wizard cancelled.</summary>
        public static Form1 Open()
        {
            var form = new Form1();
            Ui.Answering(() => form.Show());
            return form;
        }

        /// <summary>The rows a query of JobInfo.db gives for the job @j, each row's columns joined with "|".</summary>
        public static string[] Rows(string sql, string job)
        {
            using (var con = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(Workspace.Dir, "JobInfo.db")))
            {
                con.Open();
                var cmd = new System.Data.SQLite.SQLiteCommand(sql, con);
                cmd.Parameters.AddWithValue("@j", job);
                var rows = new List<string>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString())));
                return rows.ToArray();
            }
        }

        /// <summary>The job's state in JobInfo.db, or null when it has no row.</summary>
        public static string State(string job)
        {
            using (var con = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(Workspace.Dir, "JobInfo.db")))
            {
                con.Open();
                var cmd = new System.Data.SQLite.SQLiteCommand("SELECT State FROM JobDetails WHERE jobinfo = @j", con);
                cmd.Parameters.AddWithValue("@j", job);
                return cmd.ExecuteScalar()?.ToString();
            }
        }
    }
}
