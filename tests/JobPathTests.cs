using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuavaVex.Tests
{
    /// <summary>
    /// The job paths of the main window: Start's worker pool, picking a job, deleting a job.
    /// Jobs are saved by the wizard's own Finish handler and listed by a freshly started window.
    /// </summary>
    public class JobPathTests
    {
        /// <summary>
        /// Reads the name column of every job row in grid order; a cell with no value gives a null
        /// entry instead of throwing.
        /// </summary>
        static string[] ListedJobs(Form1 form) =>
            Priv.Get<DataGridView>(form, "dataGridViewJob").Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells["JobNameCol"].Value?.ToString()).ToArray();

        /// <summary>
        /// Column 1 of the mapping grid holds the source path, so it compares directly with the
        /// paths returned by Jobs.Source.
        /// </summary>
        static string[] MappedSources(Form1 form) =>
            Priv.Get<DataGridView>(form, "dataGridView1").Rows.Cast<DataGridViewRow>()
                .Select(r => r.Cells[1].Value?.ToString()).ToArray();

        [Fact]
        public void StartClaimsEachMigrateRowOnceAndEndsWithTheJobsCompletion()
        {
            Workspace.Fresh();
            // The unselected row sits between selected ones, so the run must pass over it and
            // still reach b and c.
            string a = Jobs.Source("a"), b = Jobs.Source("b"), skipped = Jobs.Source("skipped"), c = Jobs.Source("c");
            using (var setup = new Form1())
                Jobs.Save(setup, "Pool", 2, (a, true), (skipped, false), (b, true), (c, true));

            using (var form = Jobs.Open())
            {
                // Start's licence gates are passed over: its hand-over to the workers begins here.
                Priv.Set(form, "numMaxThread", GlobalApp.mCurrentJob.MaxConcourncey);
                GlobalApp.mThreadJob = GlobalApp.mCurrentJob;
                var pause = Priv.Get<Button>(form, "PauseButton");
                // PerformClick raises Click only on an enabled button, and the completion is
                // detected by Pause becoming disabled again.
                pause.Enabled = true;
                string logFile = Path.Combine(Workspace.NewFolder("log"), "run.log");
                // A new log file for this run, so the per-source counts below see only this run's
                // lines.
                GlobalApp.mLogHandle = new System.Diagnostics.TextWriterTraceListener(logFile);
                // The job list is changed on the window's thread only, also by a worker that
                // takes the next row while the job is paused.
                var jobs = Priv.Get<DataGridView>(form, "dataGridViewJob");
                bool offThread = false;
                // The |= keeps one off-thread change recorded even if later changes happen on the
                // window's thread.
                jobs.CellValueChanged += (s, e) => offThread |= jobs.InvokeRequired;
                var rowStatus = Priv.Get<System.Collections.Generic.Dictionary<string, RowMigrationInfo>>(form, "rowStatus");
                // Reads rowStatus under the same lock object the form uses for it, because a
                // Dictionary read during a write from another thread is not safe.
                bool Begun(string row) { lock (Priv.Get<object>(form, "rowStatusLock")) return rowStatus.ContainsKey(row); }
                var seen = Ui.Answering(() =>
                {
                    form.StartMigrationForAllRows();
                    // Row a has begun (its grid update waits for this thread) when Pause is clicked.
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => Begun(a), 10000));
                    pause.PerformClick();
                    Assert.True(Ui.WaitFor(() => jobs.Rows[0].Cells[0].Value == QuavaVex.Properties.Resources.start));
                    // The second click resumes the paused job, which must then run to completion.
                    pause.PerformClick();
                    // The completion handling ends by disabling Pause.
                    Assert.True(Ui.WaitFor(() => !pause.Enabled));
                }, f => DialogResult.OK);
                Assert.False(offThread);

                // Closing flushes the listener; otherwise the file may be incomplete when read.
                GlobalApp.mLogHandle.Close();
                string log = File.ReadAllText(logFile);
                foreach (var migrated in new[] { a, b, c })
                    Assert.Single(log.Split('\n'), l => l.Contains("Exporting to PST " + migrated + " "));
                Assert.DoesNotContain("Exporting to PST " + skipped, log);
                Assert.Single(seen, s => s.Contains("Job completed"));
                Assert.Equal("0", Jobs.State("Pool"));
                var jobRow = Priv.Get<DataGridView>(form, "dataGridViewJob").Rows[0];
                Assert.Same(QuavaVex.Properties.Resources.finish, jobRow.Cells[0].Value);
                Assert.Equal(2, Priv.Get<int>(form, "numMaxThread"));
            }
        }

        [Fact]
        public void PickingAJobShowsItsOwnMappingsFolderProgressAndId()
        {
            Workspace.Fresh();
            string first = Jobs.Source("first"), second = Jobs.Source("second");
            using (var setup = new Form1())
            {
                Jobs.Save(setup, "First", 1, (first, true));
                Jobs.Save(setup, "Second", 1, (second, true));
            }

            using (var form = Jobs.Open())
            {
                Assert.Equal(new[] { "First", "Second" }, ListedJobs(form));
                Assert.Equal(new[] { first }, MappedSources(form));

                // The folder progress the workers keep for the second job's source file.
                GlobalApp.mCurrentJob.job_name = "Second";
                // The folder database path depends on the current job name, so it is switched to
                // put the progress where the second job's lookup reads it.
                string folderDb = (string)Priv.Call(form, "GetDatabasePathForFile", second);
                var db = Priv.Get<DatabaseClass>(form, "nDatabaseClass");
                db.Init(folderDb);
                db.SetFolderTotal(folderDb, second, "Inbox", 3, 2, 0, 1, 0, 2);
                // Restored so that the click itself has to switch the current job.
                GlobalApp.mCurrentJob.job_name = "First";

                // Row 1 is the second listed job.
                Ui.Answering(() => Priv.Call(form, "dataGridViewJob_CellClick", null, new DataGridViewCellEventArgs(1, 1)));

                Assert.Equal("Second", GlobalApp.mCurrentJob.job_name);
                // Job ids follow save order, starting at 1.
                Assert.Equal(2, GlobalApp.mCurrentJob.CurrentJobId);
                Assert.Equal(new[] { second }, MappedSources(form));
                var folders = Priv.Get<DataGridView>(form, "dataGridView2");
                // A single folder row shows that none of the first job's progress is carried over.
                Assert.Equal(1, folders.Rows.Count);
                Assert.Equal("Inbox", folders.Rows[0].Cells[0].Value?.ToString());
            }
        }

        [Fact]
        public void ActionChosenInTheGridIsStoredForItsRowOnlyAndShownAfterARestart()
        {
            Workspace.Fresh();
            string a = Jobs.Source("a"), b = Jobs.Source("b");
            using (var setup = new Form1()) Jobs.Save(setup, "Choice", 1, (a, true), (b, true));
            string[] Stored() => Jobs.Rows("SELECT MigrationState FROM MigrationDetails WHERE JobName = @j ORDER BY rowid", "Choice");

            using (var form = Jobs.Open())
            {
                var grid = Priv.Get<DataGridView>(form, "dataGridView1");
                var mapping = Priv.Get<JobForm>(form, "jobform").mappingList;
                // The second row's Action cell is clicked until its list is open (under Mono the
                // first click empties the cell and ends the edit), an entry is picked, then another cell is clicked.
                void Choose(string action)
                {
                    // At most two attempts, so a cell that never opens its list fails the cast
                    // below instead of looping.
                    for (int click = 0; click < 2 && grid.EditingControl == null; click++)
                    {
                        grid.CurrentCell = grid.Rows[1].Cells[0];
                        grid.BeginEdit(true);
                    }
                    ((ComboBox)grid.EditingControl).SelectedItem = action;
                    // Moving to another cell commits the edit.
                    grid.CurrentCell = grid.Rows[0].Cells[1];
                }

                Choose("Don't migrate");
                // Only the second row is marked "1"; the first stays "0".
                Assert.Equal(new[] { "0", "1" }, Stored());
                Assert.Equal(new[] { "0", "1" }, mapping.Select(m => m.bMigrationState));
                Choose("Migrate");
                Assert.Equal(new[] { "0", "0" }, Stored());
                Assert.Equal(new[] { "0", "0" }, mapping.Select(m => m.bMigrationState));
                // Not checked here; the reopened window below must show this last choice.
                Choose("Don't migrate");
            }

            using (var form = Jobs.Open())
                Assert.Equal(new[] { "Migrate", "Don't migrate" },
                    Priv.Get<DataGridView>(form, "dataGridView1").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value?.ToString()));
        }

        [Fact]
        public void AJobStoredWithoutAStateIsListedWithTheOthers()
        {
            Workspace.Fresh();
            using (var setup = new Form1())
            {
                Jobs.Save(setup, "NoState", 1, (Jobs.Source("first"), true));
                Jobs.Save(setup, "Other", 1, (Jobs.Source("second"), true));
            }
            // Written straight to the table, because saving through the wizard always stores a
            // state.
            Jobs.Rows("UPDATE JobDetails SET State = NULL WHERE jobinfo = @j", "NoState");

            using (var form = Jobs.Open())
            {
                Assert.Equal(new[] { "NoState", "Other" }, ListedJobs(form));
                Assert.Equal("NoState", GlobalApp.mCurrentJob.job_name);
            }
        }

        [Fact]
        public void DeletingOneOfThreeJobsLeavesTheOthersListedAndTheNextCurrent()
        {
            Workspace.Fresh();
            string first = Jobs.Source("first"), second = Jobs.Source("second");
            using (var setup = new Form1())
            {
                Jobs.Save(setup, "Gone", 1, (first, true));
                Jobs.Save(setup, "Kept", 1, (second, true));
                Jobs.Save(setup, "Last", 1, (Jobs.Source("last"), true));
            }

            using (var form = Jobs.Open())
            {
                Assert.Equal("Gone", GlobalApp.mCurrentJob.job_name);
                var seen = Ui.Answering(() => Priv.Call(form, "DeleteButton_Click", null, EventArgs.Empty), f => DialogResult.Yes);

                // The delete confirmation was shown, and it was answered Yes.
                Assert.Contains(seen, s => s.StartsWith("StartStop"));
                Assert.Equal(new[] { "Kept", "Last" }, ListedJobs(form));
                Assert.Equal("Kept", GlobalApp.mCurrentJob.job_name);
                Assert.Equal(new[] { second }, MappedSources(form));
                // A null state means no stored row remains for the deleted job.
                Assert.Null(Jobs.State("Gone"));
            }
        }

    }
}
