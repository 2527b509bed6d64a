using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Xunit;

namespace QuavaVex.Tests
{
    /// <summary>
    /// The job wizard as the main window's New and Edit open it, driven step by step through its
    /// own buttons and handlers; the dialogs it opens are answered as a user would.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// Runs a Form1 handler that opens the wizard and drives the wizard once it is up. It stays
        /// open until Finish closes it, or is cancelled after the steps; a failure inside is rethrown.
        /// The dialogs the steps open are answered by timers of their own (Press), as this one is busy.
        /// </summary>
        static List<string> Wizard(Form1 form, string handler, Action<JobForm> steps)
        {
            Priv.Get<JobForm>(form, "jobform").Tag = null; // the start's wizard was answered already
            Exception failure = null;
            var seen = Ui.Answering(() => Priv.Call(form, handler, null, EventArgs.Empty), f =>
            {
                if (!(f is JobForm w)) return DialogResult.OK;
                try { steps(w); } catch (Exception e) { failure = e; }
                return failure == null && w.DialogResult == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
            });
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
            return seen;
        }

        static T Get<T>(JobForm w, string name) => Priv.Get<T>(w, name);
        static int Step(JobForm w) => Priv.Get<int>(w, "counter");
        static List<string> Press(JobForm w, string button, Func<Form, DialogResult> answer = null) =>
            Ui.Answering(() => Get<Button>(w, button).PerformClick(), answer);
        static List<string> Next(JobForm w) => Press(w, "NextButtonJobForm");

        /// <summary>Picks the store file in the open-file dialog (under Mono a Form: its name box and
        /// Open button); null cancels the dialog.</summary>
        static List<string> PickFile(JobForm w, string file, string button = "SelectFileButton") => Press(w, button, f =>
        {
            var name = All(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox));
            if (file == null || name == null || f.AcceptButton == null) return DialogResult.Cancel;
            name.Text = file;
            f.AcceptButton.PerformClick();
            return f.DialogResult == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
        });

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Clicks a cell of the mapping grid's first row, answering the dialog it opens.</summary>
        static void ClickMapping(JobForm w, string column, Func<Form, DialogResult> answer)
        {
            var grid = Get<DataGridView>(w, "OutputPSTGrid");
            Ui.Answering(() => Priv.Call(w, "OutputPSTGrid_CellClick", grid, new DataGridViewCellEventArgs(grid.Columns[column].Index, 0)), answer);
        }

        /// <summary>Step 1 to the summary for a PST job of one store file, "Auto split PST" ticked or
        /// left as the new wizard shows it, then Finish.</summary>
        internal static List<string> MakePstJob(Form1 form, string name, string source, string output, Action<JobForm> dates = null, bool autoSplit = false) => Wizard(form, "NewButton_Click", w =>
        {
            Get<TextBox>(w, "textBox1").Text = name;
            Next(w);
            PickFile(w, source);
            Next(w);
            Assert.Equal(3, Step(w));
            Get<RadioButton>(w, "PSTTargetRadio").Checked = true;
            Next(w);
            Assert.Equal(6, Step(w));
            // By default the output lies beside the source; Browse moves it to the chosen folder.
            Assert.Equal(Path.ChangeExtension(source, ".pst"), w.mappingList.Single().DestinationPath);
            ClickMapping(w, "Action", f =>
            {
                Priv.Get<FolderBrowserDialog>(f, "owner").SelectedPath = output;
                return DialogResult.OK;
            });
            if (autoSplit) Get<CheckBox>(w, "checkBox1").Checked = true;
            ToSummaryAndFinish(w, dates);
        });

        /// <summary>Step 1 to the summary for a PST job of one store file, its output beside it.</summary>
        static void PstJobToSummary(JobForm w, string name, string source)
        {
            Get<TextBox>(w, "textBox1").Text = name;
            Next(w);
            PickFile(w, source);
            Next(w);
            Get<RadioButton>(w, "PSTTargetRadio").Checked = true;
            for (int step = 6; step <= 10; step++) Next(w);
        }

        /// <summary>From the mapping step through the filters (dates chosen on the date step) and
        /// concurrency to the summary, then Finish.</summary>
        static void ToSummaryAndFinish(JobForm w, Action<JobForm> dates = null)
        {
            for (int step = 7; step <= 10; step++)
            {
                Next(w);
                Assert.Equal(step, Step(w));
                if (step == 7) dates?.Invoke(w);
            }
            Press(w, "FinishButtonJobForm");
        }

        /// <summary>JobInfo.db with its write lock held, as by another program writing to it, until
        /// disposed; reads still go through.</summary>
        static IDisposable LockedJobs()
        {
            var con = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(Workspace.Dir, "JobInfo.db"));
            con.Open();
            new System.Data.SQLite.SQLiteCommand("BEGIN IMMEDIATE", con).ExecuteNonQuery();
            return con;
        }

        /// <summary>Finish on the summary, answering its message; returns the message's text.</summary>
        static string FinishAnswered(JobForm w)
        {
            string text = null;
            Press(w, "FinishButtonJobForm", f => { text = Priv.Get<string>(f, "msgbox_text"); return DialogResult.OK; });
            return text;
        }

        static string[] ListedJobs(Form1 form) =>
            Priv.Get<DataGridView>(form, "dataGridViewJob").Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells["JobNameCol"].Value?.ToString()).ToArray();

        /// <summary>Step 1's mapping CSV: an empty file, one whose header is neither template's, or one
        /// that another program holds, is reported as invalid and leaves CSV mapping off.</summary>
        [Theory]
        [InlineData("", false)]
        [InlineData("Source file,Destination\nC:\\box.ost,D:\\out", false)]
        [InlineData("Source,Destination Path,Custom name", true)]
        public void AnUnreadableMappingCsvIsReportedInvalid(string text, bool locked)
        {
            Workspace.Fresh();
            string csv = Path.Combine(Workspace.NewFolder("csv"), "map.csv");
            File.WriteAllText(csv, text);
            using (var form = Jobs.Open())
            using (locked ? File.Open(csv, FileMode.Open, FileAccess.ReadWrite, FileShare.None) : null)
                Wizard(form, "NewButton_Click", w =>
                {
                    Get<RadioButton>(w, "CSVOptionRadio").PerformClick();
                    var seen = PickFile(w, csv, "ImportButton");
                    Assert.Contains(seen, s => s.StartsWith("MessageForm: Invalid CSV"));
                    Assert.DoesNotContain(seen, s => s.Contains("CSV imported successfully"));
                    Assert.False(w.ImportMapUsingCSV);
                });
        }

        /// <summary>Going back from the concurrency or summary step by the step labels leaves only
        /// the chosen step's panel shown.</summary>
        [Fact]
        public void StepLabelsBackFromTheSummaryHideTheLaterPanels()
        {
            Workspace.Fresh();
            using (var form = Jobs.Open())
                Wizard(form, "NewButton_Click", w =>
                {
                    PstJobToSummary(w, "Back", Jobs.Source("back"));
                    Assert.Equal(10, Step(w));
                    Priv.Call(w, "MaxConcurrLabel_Click", null, EventArgs.Empty);
                    Assert.False(Get<Panel>(w, "SummaryPanel").Visible);
                    Priv.Call(w, "DateFilterLabel_Click", null, EventArgs.Empty);
                    Assert.Equal(new[] { "FilterPanel" }, w.Controls.OfType<Panel>().Where(p => p.Visible && p.Name.EndsWith("anel")).Select(p => p.Name));
                });
        }

        /// <summary>A global admin registration that returns OK but whose connection fails, after an
        /// earlier login had connected, leaves the step not connected and says why.</summary>
        [Fact]
        public void GlobalAdminRegistrationWhoseConnectionFailsIsNotConnected()
        {
            Workspace.Fresh();
            using (var w = new JobForm())
            {
                Ui.Answering(() => w.Show());
                Priv.Set(w, "M365Connection_status", true);
                // The registration returns OK without an app to connect with.
                var seen = Ui.Answering(() => Priv.Call(w, "LoginGlblAdminBtn_Click", null, EventArgs.Empty), f => DialogResult.OK);
                Assert.False(Priv.Get<bool>(w, "M365Connection_status"));
                Assert.Contains(seen, s => s.StartsWith("MessageForm: Failed"));
            }
        }

        [Fact]
        public void PstJobMadeThroughEveryStepIsSavedAndListed()
        {
            Workspace.Fresh();
            string source = Jobs.Source("archive"), output = Workspace.NewFolder("out");
            using (var form = Jobs.Open())
            {
                var seen = MakePstJob(form, "Archive", source, output);

                Assert.Contains(seen, s => s.Contains("Job name 'Archive' created successfully."));
                Assert.Equal(new[] { "Archive|Multiple Mailbox|PST" }, Jobs.Rows("SELECT jobinfo, source, destination FROM JobDetails WHERE jobinfo = @j", "Archive"));
                Assert.Equal(new[] { source + "|" + output + @"\archive.pst|PST" },
                    Jobs.Rows("SELECT SourceMailbox, Target, TargetType FROM MigrationDetails WHERE JobName = @j", "Archive"));
                Assert.Equal(new[] { "Archive" }, ListedJobs(form));

                // A job that can't be stored, JobInfo.db being locked, keeps the wizard open with the cause.
                string text = null;
                seen = Wizard(form, "NewButton_Click", w =>
                {
                    PstJobToSummary(w, "Unsaved", source);
                    using (LockedJobs()) text = FinishAnswered(w);
                    Assert.Equal(DialogResult.None, w.DialogResult);
                });
                Assert.Contains("locked", text);
                Assert.DoesNotContain(seen, s => s.Contains("created successfully"));
                Assert.Equal(new[] { "Archive" }, ListedJobs(form));
            }
        }

        [Fact]
        public void DateRangeOfAPstJobIsKeptAfterARestartAndTakesInItsWholeEndDay()
        {
            Workspace.Fresh();
            string source = Jobs.Source("dated"), output = Workspace.NewFolder("out");
            DateTime from = new DateTime(2024, 10, 2), to = new DateTime(2024, 10, 4);
            using (var setup = Jobs.Open())
            {
                MakePstJob(setup, "Dated", source, output, w =>
                {
                    Get<RadioButton>(w, "SpecificfilterRadio").Checked = true;
                    Get<DateTimePicker>(w, "dateTimePicker3").Value = from;
                    Get<DateTimePicker>(w, "dateTimePicker4").Value = to;
                });
                // A later job of the same run with other dates.
                MakePstJob(setup, "Later", Jobs.Source("later"), output, w => Get<RadioButton>(w, "MigrateolderthanRadio").Checked = true);
            }

            using (var form = Jobs.Open())
            {
                Ui.Answering(() => Priv.Call(form, "dataGridViewJob_CellClick", null, new DataGridViewCellEventArgs(1, 0)));
                var shown = TypeDescriptor.GetProperties(Priv.Get<PropertyGrid>(form, "propertyGrid1").SelectedObject);
                Assert.Equal("Migrate only items from " + from.ToShortDateString() + " to " + to.ToShortDateString(), shown["Date Filter"].GetValue(null));

                // Start hands the picked job to the workers; the export runs behind the licence gate.
                GlobalApp.mThreadJob = GlobalApp.mCurrentJob;
                string dest = Path.Combine(Workspace.NewFolder("dated"), "out.pst");
                PstExportTests.Export(form, source, dest);
                var back = PstExportTests.ReadBack(dest);
                // The end day's mail came at 14:30.
                Assert.Equal(new[] { "Quarterly report", "Lunch on Friday?", "Grüße aus München", "RE: Lunch on Friday?" },
                    new[] { "Inbox", "Inbox\\Projects", "Sent Items" }.SelectMany(f => PstExportTests.Subjects(back, f)));
            }
        }

        [Fact]
        public void ExchangeJobValidatesListsAndMapsTheStandInsMailboxes()
        {
            Workspace.Fresh();
            // A host of its own in the run's EWS stand-in data.
            string host = "wiz-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test";
            string admin = "admin@" + host, target = "target@" + host, hostDir = Path.Combine(Environment.GetEnvironmentVariable("QUAVAVEX_EWS_DATA"), host);
            foreach (var box in new[] { admin, target }) Directory.CreateDirectory(Path.Combine(hostDir, box));
            File.WriteAllText(Path.Combine(hostDir, "accounts.txt"), admin + " Wiz-pass1\n");
            string source = Jobs.Source("user");

            using (var form = Jobs.Open())
            {
                Wizard(form, "NewButton_Click", w =>
                {
                    Get<TextBox>(w, "textBox1").Text = "ToExchange";
                    Next(w);
                    PickFile(w, source);
                    Next(w);
                    Assert.True(Get<RadioButton>(w, "ExchangeTargetRadio").Checked);
                    Next(w);
                    Assert.Equal(4, Step(w));
                    Get<TextBox>(w, "MailAddTextBox").Text = admin;
                    Get<TextBox>(w, "PassTextBox").Text = "Wiz-pass1";
                    var failed = Ui.Answering(() =>
                    {
                        Get<Button>(w, "ExValidateButton").PerformClick();
                        Assert.True(Ui.WaitFor(() => !Application.OpenForms.Cast<Form>().Any(f => f.Name == "LoadingDialog")));
                    });
                    Assert.Empty(failed);
                    Assert.True(Priv.Get<bool>(w, "ExConnection_status"));
                    Next(w);
                    Assert.Equal(5, Step(w));
                    var listed = Get<DataGridView>(w, "MailboxListGrid").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value?.ToString());
                    Assert.Equal(new[] { admin, target }, listed.OrderBy(a => a));
                    Next(w);
                    Assert.Equal(6, Step(w));
                    var unclicked = DialogResult.None;
                    ClickMapping(w, "Edit", f =>
                    {
                        // Select with no row clicked, on opening and after a tab switch, picks nothing.
                        // A grid that has the focus on opening gets its first row made current, as
                        // .NET Framework's grid does on taking the focus (Mono's does not).
                        var select = Priv.Get<Button>(f, "SlctMboxSelectBtn");
                        var boxes = Priv.Get<DataGridView>(f, "SlctMboxListGrid");
                        if (f.ActiveControl == boxes) boxes.CurrentCell = boxes.Rows[0].Cells[0];
                        select.PerformClick();
                        Priv.Call(f, "ArchiveMbox_Click_1", null, EventArgs.Empty);
                        Priv.Call(f, "PrimaryMbox_Click_1", null, EventArgs.Empty);
                        select.PerformClick();
                        unclicked = f.DialogResult;
                        // Searched for, the target is the one row left to select.
                        Priv.Get<TextBox>(f, "SearchTextBox1").Text = target;
                        boxes.CurrentCell = boxes.Rows[0].Cells[0];
                        Priv.Get<Button>(f, "SlctMboxSelectBtn").PerformClick();
                        return f.DialogResult == DialogResult.OK ? DialogResult.OK : DialogResult.Cancel;
                    });
                    Assert.Equal(DialogResult.None, unclicked);
                    Assert.Equal(target, w.mappingList.Single().TargetMailbox);
                    ToSummaryAndFinish(w);
                });

                Assert.Equal(new[] { "Exchange Server|1|" + admin }, Jobs.Rows("SELECT destination, TargetConnType, TargetEmail_Ex FROM JobDetails WHERE jobinfo = @j", "ToExchange"));
                Assert.Equal(new[] { source + "|" + target + "|Primary mailbox" },
                    Jobs.Rows("SELECT SourceMailbox, Target, TargetType FROM MigrationDetails WHERE JobName = @j", "ToExchange"));
                Assert.Equal(new[] { "ToExchange" }, ListedJobs(form));
            }
        }

        [Fact]
        public void EditReopensTheSavedPstJobWithItsValuesLocked()
        {
            Workspace.Fresh();
            string source = Jobs.Source("kept"), output = Workspace.NewFolder("out");
            using (var setup = Jobs.Open()) MakePstJob(setup, "Kept", source, output);

            // A fresh window loads the job from JobInfo.db.
            using (var form = Jobs.Open())
                Wizard(form, "EditButton_Click", w =>
                {
                    Assert.Equal("Edit migration Job - Kept", w.Text);
                    var name = Get<TextBox>(w, "textBox1");
                    Assert.Equal("Kept", name.Text);
                    Assert.False(name.Enabled);
                    Assert.True(Get<RadioButton>(w, "PSTTargetRadio").Checked);
                    Assert.False(Get<RadioButton>(w, "PSTTargetRadio").Enabled);
                    var row = w.mappingList.Single();
                    Assert.Equal(source, row.SourceFilePath);
                    Assert.Equal(output + @"\kept.pst", row.DestinationPath);
                    // Source and target are fixed, so Next goes straight to the date filter.
                    Next(w);
                    Assert.Equal(7, Step(w));
                    // An edit that can't be stored, JobInfo.db being locked, keeps the wizard open with the cause.
                    for (int step = 8; step <= 10; step++) Next(w);
                    using (LockedJobs()) Assert.Contains("locked", FinishAnswered(w));
                    Assert.Equal(DialogResult.None, w.DialogResult);
                });
        }

        [Fact]
        public void BlankJobNameIsStoppedOnStepOne()
        {
            Workspace.Fresh();
            using (var form = Jobs.Open())
                Wizard(form, "NewButton_Click", w =>
                {
                    var name = Get<TextBox>(w, "textBox1");
                    name.Text = "   ";
                    Assert.Contains(Next(w), s => s.StartsWith("MessageForm") && s.Contains("Enter a Job name."));
                    Assert.Equal(1, Step(w));
                    Assert.Equal("", name.Text);
                    Assert.True(Get<Panel>(w, "CreateJobPanel").Visible);
                });
        }

        [Fact]
        public void NoFilePickedIsStoppedOnTheSourceStep()
        {
            Workspace.Fresh();
            using (var form = Jobs.Open())
                Wizard(form, "NewButton_Click", w =>
                {
                    Get<TextBox>(w, "textBox1").Text = "NoFile";
                    Next(w);
                    // The file dialog cancelled, then Next with nothing picked: each is stopped.
                    var seen = PickFile(w, null).Concat(Next(w));
                    Assert.Equal(2, seen.Count(s => s.StartsWith("MessageForm") && s.Contains("Please select file to continue.")));
                    Assert.Equal(2, Step(w));
                    Assert.True(Get<Panel>(w, "SelectSourcePanel").Visible);
                });
        }

        [Fact]
        public void PickingAgainOnTheSourceStepKeepsEachFileOnce()
        {
            Workspace.Fresh();
            string first = Jobs.Source("first"), second = Jobs.Source("second");
            using (var form = Jobs.Open())
                foreach (bool single in new[] { true, false })
                    Wizard(form, "NewButton_Click", w =>
                    {
                        Get<TextBox>(w, "textBox1").Text = "Again";
                        if (single) Get<RadioButton>(w, "SingleMailboxRadio").PerformClick();
                        Next(w);
                        // A single mailbox's second pick replaces the first; the same files picked again are listed once.
                        PickFile(w, first);
                        PickFile(w, single ? second : first);
                        Assert.Equal(new[] { single ? second : first }, Get<List<string>>(w, "selectedFiles"));
                        Assert.Equal(1, Get<DataGridView>(w, "SelectSourcePSTListGrid").Rows.Count);
                    });
        }

        [Fact]
        public void EditedJobsUntickedContactsCanBeTickedAgain()
        {
            Workspace.Fresh();
            using (var setup = Jobs.Open())
                MakePstJob(setup, "NoContacts", Jobs.Source("nocontacts"), Workspace.NewFolder("out"), w => Get<CheckBox>(w, "ContactChckBox").Checked = false);
            using (var form = Jobs.Open())
                Wizard(form, "EditButton_Click", w =>
                {
                    var contacts = Get<CheckBox>(w, "ContactChckBox");
                    Assert.False(contacts.Checked);
                    Assert.True(contacts.Enabled);
                });
        }

        /// <summary>An Exchange job of one store file to the stand-in's mailbox admin@HOST (a host of
        /// its own), made through every step; onMailboxes runs on the target-mailbox step.</summary>
        static void MakeExchangeJob(Form1 form, string name, Action<JobForm> onMailboxes = null)
        {
            string host = "wiz-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".test", admin = "admin@" + host;
            string hostDir = Path.Combine(Environment.GetEnvironmentVariable("QUAVAVEX_EWS_DATA"), host);
            foreach (var box in new[] { admin, "target@" + host }) Directory.CreateDirectory(Path.Combine(hostDir, box));
            File.WriteAllText(Path.Combine(hostDir, "accounts.txt"), admin + " Wiz-pass1\n");
            Wizard(form, "NewButton_Click", w =>
            {
                Get<TextBox>(w, "textBox1").Text = name;
                Next(w);
                PickFile(w, Jobs.Source(name));
                Next(w);
                Next(w);
                Get<TextBox>(w, "MailAddTextBox").Text = admin;
                Assert.Empty(ExValidate(w, "Wiz-pass1"));
                Next(w);
                Assert.Equal(5, Step(w));
                onMailboxes?.Invoke(w);
                Next(w);
                ToSummaryAndFinish(w);
            });
        }

        /// <summary>Validates the Exchange step with the password; returns the dialogs it opened.</summary>
        static List<string> ExValidate(JobForm w, string password)
        {
            Get<TextBox>(w, "PassTextBox").Text = password;
            return Ui.Answering(() =>
            {
                Get<Button>(w, "ExValidateButton").PerformClick();
                Assert.True(Ui.WaitFor(() => !Application.OpenForms.Cast<Form>().Any(f => f.Name == "LoadingDialog")));
            });
        }

        [Fact]
        public void CancelledTargetMailboxCsvKeepsTheListedMailboxes()
        {
            Workspace.Fresh();
            using (var form = Jobs.Open())
                MakeExchangeJob(form, "CsvCancelled", w =>
                {
                    Press(w, "LoadTargetMailbxCSVBtn");
                    Assert.Equal(2, Get<List<Microsoft.Exchange.WebServices.Data.EmailAddress>>(w, "allUsers").Count);
                    Assert.Equal(2, Get<DataGridView>(w, "MailboxListGrid").Rows.Count);
                });
        }

        [Fact]
        public void EditWhoseExchangeValidationFailsStaysOnTheConnectionStep()
        {
            Workspace.Fresh();
            using (var setup = Jobs.Open()) MakeExchangeJob(setup, "BadPass");
            using (var form = Jobs.Open())
                Wizard(form, "EditButton_Click", w =>
                {
                    Next(w);
                    Assert.Equal(4, Step(w));
                    Assert.Contains(ExValidate(w, "wrong"), s => s.Contains("Connection failed"));
                    Assert.Contains(Next(w), s => s.Contains("Please validate the connection first"));
                    Assert.Equal(4, Step(w));
                });
        }
    }
}
