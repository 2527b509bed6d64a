/*
 * Exercises the main window's report exports, job tooltip, property grid and wait window, and the
 * job wizard's CSV import and template download, by invoking the program's private handlers
 * through reflection. Every test first calls Workspace.Fresh, which deletes the program folder's
 * databases and resets shared static state. Tests that need jobs save them through one window and
 * then open a second, so the jobs are loaded as at start-up. Modal dialogs raised by a handler are
 * answered by Ui.Answering, mostly with Choose, which types a folder or file path into the dialog
 * and confirms it. Results are checked in the files written, the dialog captions recorded and the
 * controls' state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace QuavaVex.Tests
{
    /// <summary>
    /// The main window's report exports, job status tooltip and property grid, and the wizard's
    /// CSV import and template download, each through the program's own handlers.
    /// </summary>
    public class ReportAndDialogTests
    {
        /// <summary>Answers SaveReport with the folder, a file dialog with the file, anything else with OK.</summary>
        static Func<Form, DialogResult> Choose(string path) => f =>
        {
            // Save's own click sets the form's DialogResult, and that value is handed back, so
            // Answering doesn't replace the form's outcome with OK.
            if (f is SaveReport)
            {
                Priv.Get<TextBox>(f, "textBoxPath").Text = path;
                Priv.Get<Button>(f, "buttonSave").PerformClick();
                return f.DialogResult;
            }
            // The open-file dialog (under Mono a Form): type the file into its name box and press Open.
            var name = AllControls(f).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox));
            // The exact-type check skips ComboBox subclasses, so only a plain editable box
            // matches. A form with no such box, or with no accept button, is confirmed with OK.
            if (name == null || f.AcceptButton == null) return DialogResult.OK;
            name.Text = path;
            f.AcceptButton.PerformClick();
            return f.DialogResult;
        };

        /// <summary>
        /// Walks every descendant in pre-order, so boxes nested inside panels are found too: a
        /// panel holding one combo box yields the panel, then the box.
        /// </summary>
        static IEnumerable<Control> AllControls(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(AllControls(x)));

        /// <summary>
        /// Invokes a picture-box click handler with a null sender and a left click at (5, 5). It
        /// returns the captions of the dialogs raised, each answered with the folder.
        /// </summary>
        static List<string> Export(Form1 form, string handler, string folder) =>
            Ui.Answering(() => Priv.Call(form, handler, null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)), Choose(folder));

        [Fact]
        public void MailboxReportHoldsTheJobsRowsUnderTheGridsCaptions()
        {
            Workspace.Fresh();
            string source = Jobs.Source("Report");
            // The job is saved by one window and read by the window opened next, so the report is
            // built from what was stored.
            using (var setup = new Form1()) Jobs.Save(setup, "Report", 1, (source, true));
            using (var form = Jobs.Open())
            {
                string folder = Workspace.NewFolder("report");
                // Row 0 is read before exporting so its cells supply the expected report text,
                // whatever values the grid shows.
                var row = Priv.Get<DataGridView>(form, "dataGridView1").Rows[0];
                Export(form, "PictureBox3_MouseClick", folder);

                // Assert.Single fails unless the export wrote exactly one file matching the report
                // name pattern.
                string html = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "JobMigrationReport_*.htm")));
                Assert.Contains("Job migration progress report: Report", html);
                Assert.Contains("<th style=\"width:65px;background-color:#F0F0F0\">Source mailbox</th>", html);
                // Source mailbox, Source type, Target mailbox (the grid's "Target"), Target type.
                Assert.Contains("<tr><td>" + source + "</td><td>" + row.Cells[2].Value + "</td><td>" + row.Cells[3].Value
                    + "</td><td>" + row.Cells[4].Value + "</td>", html);
            }
        }

        [Fact]
        public void FolderReportHoldsTheSelectedSourcesFolderProgress()
        {
            Workspace.Fresh();
            using (var setup = new Form1())
            {
                string source = Jobs.Source("Folders");
                Jobs.Save(setup, "Folders", 1, (source, true));
                // The folder totals go into a per-source database whose path the program derives
                // from the source file. Init is called on it before SetFolderTotal writes the
                // Inbox row.
                string folderDb = (string)Priv.Call(setup, "GetDatabasePathForFile", source);
                var db = Priv.Get<DatabaseClass>(setup, "nDatabaseClass");
                db.Init(folderDb);
                // Only the first two counts, 7 and 5, are checked below, as the second and third
                // cells of the Inbox row.
                db.SetFolderTotal(folderDb, source, "Inbox", 7, 5, 1, 1, 0, 2);
            }
            using (var form = Jobs.Open())
            {
                string folder = Workspace.NewFolder("report");
                Export(form, "PictureBox4_MouseClick", folder);

                string html = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "JobMigrationReport_*.htm")));
                Assert.Contains("Mailbox migration progress: Folders", html);
                Assert.Contains(">Folder path</th>", html);
                Assert.Contains("<tr><td>Inbox</td><td>7</td><td>5</td>", html);
            }
        }

        [Fact]
        public void ExportWithNoJobSaysThereIsNothingToSaveAndWritesNoFile()
        {
            Workspace.Fresh();
            using (var form = Jobs.Open())
            {
                string folder = Workspace.NewFolder("report");
                // With no job saved, the handler shows a message instead of writing a report.
                // Choose answers that message like any dialog, and the folder must stay empty.
                var seen = Export(form, "PictureBox4_MouseClick", folder);

                Assert.Contains(seen, s => s.StartsWith("MessageForm: Save job status There is no job in progress to save status log."));
                Assert.Empty(Directory.GetFiles(folder));
            }
        }

        [Fact]
        public void PickingAJobShowsItsOwnSettingsInThePropertyGrid()
        {
            Workspace.Fresh();
            string second = Jobs.Source("Second");
            using (var setup = new Form1())
            {
                Jobs.Save(setup, "First", 1, (Jobs.Source("First"), true));
                // The concurrency of 3 differs from the first job's 1, so the grid can be shown to
                // hold the clicked job's settings.
                Jobs.Save(setup, "Second", 3, (second, true));
            }
            using (var form = Jobs.Open())
            {
                // Row 1 has to be the job "Second" for the assertions below to hold.
                Ui.Answering(() => Priv.Call(form, "dataGridViewJob_CellClick", null, new DataGridViewCellEventArgs(1, 1)));

                // TypeDescriptor returns the properties as the grid displays them, so they are
                // looked up by their shown names, such as the source path.
                var shown = TypeDescriptor.GetProperties(Priv.Get<PropertyGrid>(form, "propertyGrid1").SelectedObject);
                Assert.Equal("Second", shown["Job name"].GetValue(null));
                // The leading tabs are part of the category names and must match exactly.
                Assert.Equal("\t\t\t\t\t\tJob", shown["Job name"].Category);
                Assert.Equal("\t\tMap mailboxes", shown[second].Category);
                Assert.Equal(3, shown["Concurrent mailboxes"].GetValue(null));
                // Exactly one mapping property means only the clicked job's source is listed, not
                // the first job's as well.
                Assert.Single(shown.Cast<PropertyDescriptor>(), p => p.Category == "\t\tMap mailboxes");
            }
        }

        [Fact]
        public void StatusIconOfANewJobHasTheNotStartedTooltip()
        {
            Workspace.Fresh();
            using (var setup = new Form1()) Jobs.Save(setup, "Tip", 1, (Jobs.Source("Tip"), true));
            using (var form = Jobs.Open())
            {
                // Column 0 of row 0 belongs to the only job. The tooltip is read from the whole
                // grid control, which is where the handler sets it.
                Priv.Call(form, "DataGridViewJob_CellMouseEnter", null, new DataGridViewCellEventArgs(0, 0));

                var jobs = Priv.Get<DataGridView>(form, "dataGridViewJob");
                Assert.Equal("Not Started", Priv.Get<ToolTip>(form, "toolTip").GetToolTip(jobs));
            }
        }

        [Fact]
        public void WaitWindowClosesWhenItsFormIsCreatedMoreThanASecondLate()
        {
            Workspace.Fresh();
            using (var form = Jobs.Open())
            {
                // The display kept busy for 1.5 s (its X11 lock held) delays the wait window's form.
                object display = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("XlibLock", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // The event makes the test wait until the helper thread really holds the lock;
                // otherwise Show could run before the delay begins.
                var busy = new ManualResetEvent(false);
                // Holding the lock for 1.5 s delays creation of the wait form until more than a
                // second after Show.
                new Thread(() => { lock (display) { busy.Set(); Thread.Sleep(1500); } }).Start();
                busy.WaitOne();

                // As the Stop button does: Show, then Close.
                var wait = new Progress.WaitWndFun();
                wait.Show(form);
                // The loading thread is captured before Close, which must end it.
                var thread = Priv.Get<Thread>(wait, "loadthread");
                wait.Close();

                // Join returns false if the thread is still running after 10 s, meaning Close did
                // not reach the late-created form.
                bool closed = thread.Join(10000);
                var left = Priv.Get<Progress>(wait, "progress");
                // On failure, the leftover form is closed through its own thread with BeginInvoke,
                // so the stuck thread can finish instead of outliving the test.
                if (!closed) left.BeginInvoke(new Action(left.CloseLoadingForm));
                Assert.True(closed);
            }
        }

        /// <summary>Runs the wizard's Import CSV button on the file; returns the dialogs and the error dialog's status column.</summary>
        static (List<string> seen, List<string> status, JobForm wizard) Import(string csv)
        {
            // A new wizard for each import keeps invalidCsv and mappingList values from earlier
            // imports out of the result.
            var wizard = new JobForm();
            var status = new List<string>();
            var choose = Choose(csv);
            var seen = Ui.Answering(() => Priv.Call(wizard, "ImportButton_Click", null, EventArgs.Empty), f =>
            {
                // Column 4 of the error dialog holds each CSV row's status. It is collected before
                // Choose answers the dialog.
                if (f is CSVMappedError)
                    status.AddRange(Priv.Get<DataGridView>(f, "dataGridView1").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[4].Value?.ToString()));
                return choose(f);
            });
            // mappedCSVList is a static shared by all wizards, so it is cleared here to keep one
            // import's rows from reaching the next test.
            GlobalApp.mappedCSVList.Clear();
            return (seen, status, wizard);
        }

        [Theory]
        [InlineData("Source,Destination Path,Custom PST name", "C:\\in\\a.ost,D:\\out,Click to specify", "C:\\in\\notes.txt,,mine",
            "Source: Invalid Outlook data file path or extension; Target: Invalid Outlook data file path or extension")]
        [InlineData("Source,Destination mailbox,Target mailbox type,Custom folder name", "C:\\in\\a.ost,a@example.com,Primary mailbox,Inbox",
            "C:\\in\\b.pst,not-an-address,Archive mailbox,Old", "Target: Invalid email address")]
        public void ImportListsEachBadRowsErrorAndLoadsNothing(string header, string good, string bad, string error)
        {
            Workspace.Fresh();
            string csv = Path.Combine(Workspace.NewFolder("csv"), "map.csv");
            // A header, one valid row and one invalid row, so the status list has exactly two
            // entries.
            File.WriteAllLines(csv, new[] { header, good, bad });

            var (seen, status, wizard) = Import(csv);

            // Both rows are reported: the good one as mapped, the bad one with every failing check
            // joined by "; ".
            Assert.Equal(new[] { "Successfully mapped", error }, status);
            Assert.Contains(seen, s => s.StartsWith("MessageForm: Invalid CSV"));
            // One bad row rejects the whole file: invalidCsv is 1 and no mapping is loaded.
            Assert.Equal(1, wizard.invalidCsv);
            Assert.True(wizard.mappingList == null || wizard.mappingList.Count == 0);
            wizard.Dispose();
        }

        [Theory]
        [InlineData("csvPST.csv", 2, "D:\\PSTOutput\\john.pst")]
        [InlineData("csvLive&M365.csv", 3, "")]
        public void ShippedSampleCsvImportsItsMappings(string sample, int rows, string firstDestination)
        {
            Workspace.Fresh();
            // The sample CSVs are read from the program folder, where they ship.
            var (seen, status, wizard) = Import(Path.Combine(Workspace.Dir, sample));

            // Enumerable.Repeat builds the expected list, for example two "Successfully mapped"
            // entries for csvPST.csv.
            Assert.Equal(Enumerable.Repeat("Successfully mapped", rows), status);
            Assert.Contains(seen, s => s.StartsWith("MessageForm: CSV imported successfully"));
            Assert.Equal(rows, wizard.mappingList.Count);
            Assert.Equal("C:\\OutlookFiles\\john.ost", wizard.mappingList[0].SourceFilePath);
            // The mailbox sample gives no destination path, which may come back null; ?? maps that
            // to the empty string in the theory data.
            Assert.Equal(firstDestination, wizard.mappingList[0].DestinationPath ?? "");
            wizard.Dispose();
        }

        [Fact]
        public void TemplateDownloadCopiesBothSampleCsvsToTheChosenFolder()
        {
            Workspace.Fresh();
            string folder = Workspace.NewFolder("templates");
            // Choose answers the save dialog with the folder path.
            using (var wizard = new JobForm())
                Ui.Answering(() => Priv.Call(wizard, "TempCSVDownloadLink_Click", null, EventArgs.Empty), Choose(folder));

            // Each copy must have the same text as the sample in the program folder.
            foreach (var sample in new[] { "csvPST.csv", "csvLive&M365.csv" })
                Assert.Equal(File.ReadAllText(Path.Combine(Workspace.Dir, sample)), File.ReadAllText(Path.Combine(folder, sample)));
        }
    }
}
