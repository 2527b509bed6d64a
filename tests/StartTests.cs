/*
 * Starts the main window on an empty program folder and checks its first-run state: no jobs
 * listed, the job grid's name column at index 1, fifteen columns in the mailbox grid, Start
 * disabled, a log file written, and the new-job wizard opened as a dialog.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace QuavaVex.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowComesUpWithItsJobListLogAndTheNewJobWizard()
        {
            Workspace.Fresh();
            using (var form = new Form1())
            {
                var seen = Ui.Answering(() => form.Show());
                var jobs = Priv.Get<DataGridView>(form, "dataGridViewJob");
                Assert.Equal(0, jobs.Rows.Count);
                Assert.Equal("JobNameCol", jobs.Columns[1].Name);
                Assert.Equal(15, Priv.Get<DataGridView>(form, "dataGridView1").Columns.Count);
                Assert.Contains(seen, s => s.StartsWith("JobForm"));
                Assert.False(Priv.Get<Button>(form, "StartButton").Enabled);
                Assert.NotEmpty(Directory.GetFiles(Workspace.Dir + "LogFile", "*.log"));
            }
        }
    }
}
