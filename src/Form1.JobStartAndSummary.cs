/*
 * Starts a migration job, creates new jobs and shows the selected job's settings and mailbox rows
 * in the main form's grids. Start requires at least one dataGridView1 row set to "Migrate".
 * Outside demo mode it also checks the connection, the auth token and the license count. It then
 * puts the buttons into running state, posts the job to the upsert endpoint, copies
 * GlobalApp.mCurrentJob field by field into GlobalApp.mThreadJob and calls
 * StartMigrationForAllRows. Selecting a job row calls RestoreJobs and GetJobDetailsByJobInfo, then
 * LoadMappingListToGrid and UpdatePropertyGrid rebuild both grids from jobform.mappingList and
 * GlobalApp.mCurrentJob. Clicking a mailbox row fills the progress label and the folder grid from
 * a per-file database.
 */
using System;
using System.Reflection;
using Microsoft.Graph;
using Microsoft.Exchange.WebServices.Data;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Net.Http;
using Microsoft.Identity.Client;
using Microsoft.Graph.Models;
using System.Linq;
using System.Timers;
using System.IO;
using Microsoft.Win32;

namespace QuavaVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs the pre-start checks in order: marked rows, then connection, token and licenses
        /// outside demo mode. Each failed check shows a dialog and returns before any state is
        /// touched. GlobalApp.isjobRunning is read only after every check has passed.
        /// </summary>
        private void StartButton_Click(object sender, EventArgs e)
        {
            // Counts only rows whose action cell reads exactly "Migrate", so "Don't migrate" rows
            // and empty cells do not count toward starting.
            int count = 0;

            // Check if at least one row is marked as "Migrate"
            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                // Column 0 is the action column that LoadMappingListToGrid fills with "Migrate" or
                // "Don't migrate". A null value is skipped rather than converted.
                var actionCell = dataGridView1.Rows[i].Cells[0].Value;
                if (actionCell != null && actionCell.ToString() == "Migrate")
                {
                    count++;
                }
            }

            // With no row marked, nothing has changed yet, so returning here leaves the buttons
            // and the global job state as they were.
            if (count == 0)
            {
                MessageForm info = new MessageForm(
                    1,
                    "No mailbox selected",
                    "No mailbox is marked for migration. Select at least one mailbox to proceed."
                );
                info.ShowDialog();
                return;
            }

            // Demo mode skips the connection, token and license checks entirely and goes straight
            // to the running-state check.
            if (GlobalApp.bDemo == false)
            {
                if (CheckConnection() == false)
                {
                    MessageForm info = new MessageForm(2, "Internet required", "The application needs to connect to the internet to proceed.");
                    info.ShowDialog();
                    return;
                }

                // Without a token the method always returns, even after the Activation dialog
                // closes, so the user has to press Start again once activated.
                if (string.IsNullOrEmpty(GlobalApp._authToken))
                {
                    BuyNow info = new BuyNow(1, "Connect to licensing server", "If you already have the mailbox migration licenses, click 'Connect' to login to licensing server.\r\n\r\nTo buy the licenses for your migration job, click 'Buy Now' button.");
                    if (info.ShowDialog() == DialogResult.OK)
                    {
                        Activation activation = new Activation();
                        activation.ShowDialog();
                    }
                    return;
                }

                // Both license values are reset before the query. If LicenseAvailable does not set
                // _authLicense, the comparison below sees 0 available.
                GlobalApp._authLicense = 0;
                GlobalApp._authGroupKey = "";
                string pURL = "/api/LicenseConsumption/available?productCode=" + GlobalApp.PRODUCT_CODE;
                LicenseAvailable(pURL, HttpMethod.Get);

                // The required count is every row in jobform.mappingList, not only the rows marked
                // "Migrate". Five mapped mailboxes with two marked still require 5.
                int totalreqLicName = 0;
                totalreqLicName = jobform.mappingList.Count;
                // With 3 available and 5 required the dialog shows both numbers. Only Cancel stops
                // the start; any other result carries on with the run.
                if (GlobalApp._authLicense < totalreqLicName)
                {
                    MessageContinue info = new MessageContinue(1, "Available Licenses", "Mailboxes from the job queue require additional licenses for migration.\r\n\r\nAvailable licenses: "+GlobalApp._authLicense.ToString()+", Required licenses: "+totalreqLicName.ToString()+"\r\n\r\nBuy more licenses to start migration of mailboxes in the queue or 'Continue' with migration of mailboxes already in process.");
                    if (info.ShowDialog() == DialogResult.Cancel)
                    {
                        return;
                    }
                }
            }

            // GlobalApp.isjobRunning is the single-job guard. A second click while a job runs
            // lands in the else branch and changes nothing.
            if (!GlobalApp.isjobRunning)
            {
                // Refresh forces an immediate repaint so the button change shows before the long
                // start-up work below.
                StartButton.Hide();
                StartButton.Refresh();
                // When called from a thread other than the UI thread, StopButton is shown and
                // enabled through Invoke. On the UI thread the same changes are made directly,
                // with a repaint.
                if (StopButton.InvokeRequired)
                {
                    StopButton.Invoke(new MethodInvoker(delegate
                    {
                        StopButton.Show();
                    }));
                    StopButton.Invoke(new MethodInvoker(delegate {
                        StopButton.Enabled = true;
                    }));
                }
                else
                {
                    StopButton.Show();
                    StopButton.Refresh();
                    StopButton.Enabled = true;
                }
                // New, Edit and Delete stay disabled while the job runs, so the job list and
                // mapping cannot be changed under the workers.
                NewButton.Enabled = false;
                NewButton.Refresh();
                EditButton.Enabled = false;
                EditButton.Refresh();
                DeleteButton.Enabled = false;
                DeleteButton.Refresh();

                // Start and end times both take the same moment. The upsert then sends the job
                // GUID, the name and this start time before the running flags are set.
                GlobalApp.CurrentdateTime = DateTime.Now;
                GlobalApp.JobEndDateTime = DateTime.Now;
                apiUpsertJob("/api/migrator/upsert",GlobalApp.mCurrentJob.JobGUID, GlobalApp.mCurrentJob.job_name, 0, GlobalApp.CurrentdateTime, 1);
                PauseButton.Enabled = true;

                // The running flag is set before the workers start, so any later click on Start is
                // refused by the guard above.
                GlobalApp.isjobRunning = true;
                GlobalApp.bPartialComplete = false;
                // The worker slot count comes from the job's MaxConcourncey value, read again here
                // in case the job was edited after creation.
                this.numMaxThread = GlobalApp.mCurrentJob.MaxConcourncey;

                // stopThread is cleared at every start, so a stop left over from an earlier run
                // does not end this one at once.
                GlobalApp.stopThread = false;
                // A fresh structjob receives each field by hand. A field added to structjob but
                // not copied here keeps its default value in the thread copy. Later assignments to
                // mCurrentJob's fields do not change this copy.
                GlobalApp.mThreadJob = new GlobalApp.structjob();
                GlobalApp.mThreadJob.lastjobId = GlobalApp.mCurrentJob.lastjobId;
                GlobalApp.mThreadJob.job_name = GlobalApp.mCurrentJob.job_name;
                GlobalApp.mThreadJob.sourceType = GlobalApp.mCurrentJob.sourceType;
                GlobalApp.mThreadJob.targetType = GlobalApp.mCurrentJob.targetType;
                GlobalApp.mThreadJob.chksourceadmin = GlobalApp.mCurrentJob.chksourceadmin;
                GlobalApp.mThreadJob.CreateDate = GlobalApp.mCurrentJob.CreateDate;
                GlobalApp.mThreadJob.ExEmail = GlobalApp.mCurrentJob.ExEmail;
                GlobalApp.mThreadJob.M365Email = GlobalApp.mCurrentJob.M365Email;
                GlobalApp.mThreadJob.EncryptPassEX = GlobalApp.mCurrentJob.EncryptPassEX;
                GlobalApp.mThreadJob.ExIP = GlobalApp.mCurrentJob.ExIP;
                GlobalApp.mThreadJob.TargetLocation = GlobalApp.mCurrentJob.TargetLocation;
                GlobalApp.mThreadJob.ClientId = GlobalApp.mCurrentJob.ClientId;
                GlobalApp.mThreadJob.TenantId = GlobalApp.mCurrentJob.TenantId;
                GlobalApp.mThreadJob.EncryptSecretM365 = GlobalApp.mCurrentJob.EncryptSecretM365;
                GlobalApp.mThreadJob.AutoSplit = GlobalApp.mCurrentJob.AutoSplit;
                GlobalApp.mThreadJob.InputTypeCSV = GlobalApp.mCurrentJob.InputTypeCSV;
                GlobalApp.mThreadJob.DateFilter = GlobalApp.mCurrentJob.DateFilter;
                GlobalApp.mThreadJob.StartDate = GlobalApp.mCurrentJob.StartDate;
                GlobalApp.mThreadJob.EndDate = GlobalApp.mCurrentJob.EndDate;
                GlobalApp.mThreadJob.EmailFilter = GlobalApp.mCurrentJob.EmailFilter;
                GlobalApp.mThreadJob.ContactFilter = GlobalApp.mCurrentJob.ContactFilter;
                GlobalApp.mThreadJob.CalenderFilter = GlobalApp.mCurrentJob.CalenderFilter;
                GlobalApp.mThreadJob.TaskFilter = GlobalApp.mCurrentJob.TaskFilter;
                GlobalApp.mThreadJob.NotesFilter = GlobalApp.mCurrentJob.NotesFilter;
                GlobalApp.mThreadJob.JournalFilter = GlobalApp.mCurrentJob.JournalFilter;
                GlobalApp.mThreadJob.JunkEmailFilter = GlobalApp.mCurrentJob.JunkEmailFilter;
                GlobalApp.mThreadJob.DeletedFilter = GlobalApp.mCurrentJob.DeletedFilter;
                GlobalApp.mThreadJob.DraftFilter = GlobalApp.mCurrentJob.DraftFilter;
                GlobalApp.mThreadJob.MaxConcourncey = GlobalApp.mCurrentJob.MaxConcourncey;
                GlobalApp.mThreadJob.JobGUID = GlobalApp.mCurrentJob.JobGUID;
                GlobalApp.mThreadJob.IndividualServiceToken = GlobalApp.mCurrentJob.IndividualServiceToken;
                GlobalApp.mThreadJob.GlobalServiceToken = GlobalApp.mCurrentJob.GlobalServiceToken;
                GlobalApp.mThreadJob.M365AutoRegistration = GlobalApp.mCurrentJob.M365AutoRegistration;
                GlobalApp.mThreadJob.M365MannualRegistration = GlobalApp.mCurrentJob.M365MannualRegistration;
                GlobalApp.mThreadJob.CurrentJobId = GlobalApp.mCurrentJob.CurrentJobId;
                GlobalApp.mThreadJob.ConnType = GlobalApp.mCurrentJob.ConnType;
                GlobalApp.mThreadJob.JobState = GlobalApp.mCurrentJob.JobState;
                GlobalApp.mThreadJob.MoveToFolder = GlobalApp.mCurrentJob.MoveToFolder;

                // The worker pool claims the mapping rows on numMaxThread slots.
                StartMigrationForAllRows();
            }
            else
            {
                MessageForm info = new MessageForm(1, "General", "Only one job can run at a time");
                info.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the job dialog for a new job. OK adds the job row, selects it and rebuilds both
        /// grids. Cancel puts back the mapping rows the form showed before, or reloads the first
        /// job when there were none.
        /// </summary>
        private void NewButton_Click(object sender, EventArgs e)
        {
            jobform.beditButtonFlag = 0;
            // The current mapping rows are copied before EmptyJobData runs, so a cancelled dialog
            // can add them back to jobform.mappingList.
            BindingList<JobForm.MailboxMappingRow> retainlist = new BindingList<JobForm.MailboxMappingRow>();
            if (jobform.mappingList != null && jobform.mappingList.Count > 0)
            {
                foreach (var item in jobform.mappingList)
                {
                    retainlist.Add(item);
                }
            }
            
            jobform.EmptyJobData();
            DialogResult ans = jobform.ShowDialog();
            if (ans == DialogResult.OK)
            {
                // The index is read before Rows.Add, so it points at the new row. With 3 rows the
                // new job lands at index 3.
                int j = this.dataGridViewJob.Rows.Count;
                dataGridViewJob.Rows.Add();

                // Each new job starts with the not-started icon and matching tooltip in column 0
                // and its name in column 1.
                dataGridViewJob.Rows[j].Cells[0].Value = Properties.Resources.notstart;
                dataGridViewJob.Rows[j].Cells[1].Value = jobform.job_name;
                dataGridViewJob.Rows[j].Cells[0].ToolTipText = "Not started";

                // After the Add the count is at least one. The last row, the new job, is selected
                // and its Edit, Delete and Start buttons are enabled.
                if (dataGridViewJob.Rows.Count > 0)
                {
                    int index = dataGridViewJob.Rows.Count - 1;
                    dataGridViewJob.ClearSelection();
                    dataGridViewJob.Rows[index].Selected = true;
                    EditButton.Enabled = true;
                    DeleteButton.Enabled = true;
                    StartButton.Enabled = true;
                }
                
                // The grids are rebuilt from the mapping list the dialog produced. The thread
                // array is sized from MaxConcourncey, so a value of 4 gives four slots.
                LoadMappingListToGrid();
                this.numMaxThread = GlobalApp.mCurrentJob.MaxConcourncey;

                //create an array of Threads
                this.oThreadArray = new Thread[numMaxThread];
                UpdatePropertyGrid(jobform.mappingList);
                // The label is cleared first, so the concatenation always yields "Job progress:"
                // followed by the job name in parentheses.
                label1.Text = "";
                label1.Text = "Job progress: " + label1.Text + " (" + GlobalApp.mCurrentJob.job_name + ")";
                // The confirmation is owned by this form, so it stays on top of the main window
                // until closed.
                MessageForm info = new MessageForm(1, "Job created", "Job name '"+GlobalApp.mCurrentJob.job_name+"' created successfully.\r\n\r\nClick 'Start' under the 'JOB' tab to start migration.");
                info.ShowDialog(this);
            }
            else
            {
                // With nothing retained, the first job row is reloaded when any job exists by
                // simulating a click on cell (0, 0). The summary then follows the restored list.
                if (retainlist.Count == 0)
                {
                    if (JobCount > 0)
                    {
                        dataGridViewJob_CellClick(this.dataGridViewJob, new DataGridViewCellEventArgs(0, 0));
                    }
                    UpdatePropertyGrid(jobform.mappingList);
                }
                else
                {
                    // The retained rows are appended back to jobform.mappingList in their original
                    // order before the summary is redrawn.
                    foreach (var item in retainlist)
                    {
                        jobform.mappingList.Add(item);
                    }
                    UpdatePropertyGrid(jobform.mappingList);
                }
            }
        }

        /// <summary>
        /// Builds a read-only summary of the current job for propertyGrid1 from
        /// GlobalApp.mCurrentJob and the mapping rows. The first row's MailboxType picks the PST
        /// layout or the mailbox layout for the whole list. Grid access goes through Invoke, so the
        /// method can be called from a worker thread.
        /// </summary>
        public void UpdatePropertyGrid(BindingList<JobForm.MailboxMappingRow> mappinglist)
        {
            try
            {
                // An empty list takes the else branch, which assigns an empty summary so the grid
                // shows nothing from a previous job.
                if (mappinglist.Count > 0)
                {
                    JobForm.MailboxMappingRow row = mappinglist[0];
                    String Mailboxtype = row.MailboxType;
                    PropetyGridClass summary = new PropetyGridClass();
                    // The summary is attached before its properties are added. The Refresh at the
                    // end of each branch is what makes the added entries appear.
                    this.Invoke(new MethodInvoker(delegate {
                        propertyGrid1.SelectedObject = summary;
                    }));

                    if (Mailboxtype == "PST")
                    {
                        // Tab characters sort before letters, so with the grid's alphabetical
                        // category order more leading tabs place a category higher. Job has 6,
                        // Target mailbox type 5, Target mailbox 3, Map mailboxes 2, Filter
                        // settings 1 and Max concurrency none, which puts it last.
                        CustomProperty tempProp = new CustomProperty("Job name", GlobalApp.mCurrentJob.job_name, "\t\t\t\t\t\tJob", true, true);
                        summary.Add(tempProp);
                        tempProp = new CustomProperty("Create date", GlobalApp.mCurrentJob.CreateDate, "\t\t\t\t\t\tJob", true, true);
                        summary.Add(tempProp);
                        tempProp = new CustomProperty("Target Type", GlobalApp.mCurrentJob.targetType, "\t\t\t\t\t\tJob", true, true);
                        summary.Add(tempProp);

                        if (row.MailboxType == "Primary mailbox")
                        {
                            tempProp = new CustomProperty("Primary mailbox", "Yes", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Primary mailbox", "No", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        summary.Add(tempProp);

                        if (row.MailboxType == "Archive mailbox")
                        {
                            tempProp = new CustomProperty("Archive mailbox", "Yes", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Archive mailbox", "No", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        summary.Add(tempProp);

                        if (row.MailboxType == "Public folders")
                        {
                            tempProp = new CustomProperty("Public folders", "Yes", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Public folders", "No", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        summary.Add(tempProp);

                        // In the PST layout each entry maps a source file path to its destination
                        // path, one entry per mapping row.
                        for (int i = 0; i < mappinglist.Count; i++)
                        {
                            JobForm.MailboxMappingRow dr1 = mappinglist[i];
                            String mbxsrc = dr1.SourceFilePath;
                            String mbxdest = dr1.DestinationPath;
                            tempProp = new CustomProperty(mbxsrc, mbxdest, "\t\tMap mailboxes", true, true);
                            summary.Add(tempProp);
                        }

                        // DateFilter 1 to 4 each select a phrase, with dates in the short format
                        // of the current culture. Any other value leaves the text empty.
                        string dfilter = "";
                        if (GlobalApp.mCurrentJob.DateFilter == 1)
                        {
                            dfilter = "Migrate all items";
                        }
                        else if (GlobalApp.mCurrentJob.DateFilter == 2)
                        {
                            dfilter = "Migrate only items older than "+GlobalApp.mCurrentJob.StartDate.ToShortDateString();
                        }
                        else if (GlobalApp.mCurrentJob.DateFilter == 3)
                        {
                            dfilter = "Migrate only items not older than " + GlobalApp.mCurrentJob.StartDate.ToShortDateString();
                        }
                        else if (GlobalApp.mCurrentJob.DateFilter == 4)
                        {
                            dfilter = "Migrate only items from "+GlobalApp.mCurrentJob.StartDate.ToShortDateString()+" to "+GlobalApp.mCurrentJob.EndDate.ToShortDateString();
                        }
                        tempProp = new CustomProperty("Date Filter", dfilter, "\tFilter settings", true, true);
                        summary.Add(tempProp);
                        
                        // A flag of 0 puts that folder type on the exclude list. Emails and Drafts
                        // at 0 give "Emails, Drafts, ", and the space is trimmed before the comma,
                        // giving "Emails, Drafts".
                        string foldertypefilter = "";
                        if (GlobalApp.mCurrentJob.EmailFilter == 0)
                        {
                            foldertypefilter += "Emails, ";
                        }
                        if (GlobalApp.mCurrentJob.ContactFilter == 0)
                        {
                            foldertypefilter += "Contacts, ";
                        }
                        if (GlobalApp.mCurrentJob.CalenderFilter == 0)
                        {
                            foldertypefilter += "Calendars, ";
                        }
                        if (GlobalApp.mCurrentJob.TaskFilter == 0)
                        {
                            foldertypefilter += "Tasks, ";
                        }
                        if (GlobalApp.mCurrentJob.NotesFilter == 0)
                        {
                            foldertypefilter += "Notes, ";
                        }
                        if (GlobalApp.mCurrentJob.JournalFilter == 0)
                        {
                            foldertypefilter += "Journals, ";
                        }
                        if (GlobalApp.mCurrentJob.JunkEmailFilter == 0)
                        {
                            foldertypefilter += "Junk email, ";
                        }
                        if (GlobalApp.mCurrentJob.DeletedFilter == 0)
                        {
                            foldertypefilter += "Deleted items, ";
                        }
                        if (GlobalApp.mCurrentJob.DraftFilter == 0)
                        {
                            foldertypefilter += "Drafts, ";
                        }
                        foldertypefilter = foldertypefilter.TrimEnd(' ');
                        foldertypefilter = foldertypefilter.TrimEnd(',');

                        // When no flag is 0, the list stays empty and the entry reads "Migrate all
                        // items" instead of an empty exclusion.
                        if (foldertypefilter == "")
                        {
                            tempProp = new CustomProperty("Folder type filter", "Migrate all items", "\tFilter settings", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Folder type filter", "Exclude - " + foldertypefilter, "\tFilter settings", true, true);
                        }
                        summary.Add(tempProp);
                        tempProp = new CustomProperty("Concurrent mailboxes", GlobalApp.mCurrentJob.MaxConcourncey, "Max concurrency", true, true);
                        summary.Add(tempProp);
                        this.Invoke(new MethodInvoker(delegate {
                            propertyGrid1.Refresh();
                        }));
                        
                    }
                    else
                    {
                        // The mailbox layout repeats the job and mailbox-type entries of the PST
                        // layout, then adds a target-server section chosen by targetType.
                        CustomProperty tempProp = new CustomProperty("Job name", GlobalApp.mCurrentJob.job_name, "\t\t\t\t\t\tJob", true, true);
                        summary.Add(tempProp);
                        tempProp = new CustomProperty("Create date", GlobalApp.mCurrentJob.CreateDate, "\t\t\t\t\t\tJob", true, true);
                        summary.Add(tempProp);
                        tempProp = new CustomProperty("Target Type", GlobalApp.mCurrentJob.targetType, "\t\t\t\t\t\tJob", true, true);
                        summary.Add(tempProp);

                        if (row.MailboxType == "Primary mailbox")
                        {
                            tempProp = new CustomProperty("Primary mailbox", "Yes", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Primary mailbox", "No", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        summary.Add(tempProp);

                        if (row.MailboxType == "Archive mailbox")
                        {
                            tempProp = new CustomProperty("Archive mailbox", "Yes", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Archive mailbox", "No", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        summary.Add(tempProp);

                        if (row.MailboxType == "Public folders")
                        {
                            tempProp = new CustomProperty("Public folders", "Yes", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Public folders", "No", "\t\t\t\t\tTarget mailbox type", true, true);
                        }
                        summary.Add(tempProp);
                        
                        // An Exchange target with a server IP or name lists that server. Without
                        // one it is labelled Autodiscover and shows only the login. Any targetType
                        // other than these two and "Microsoft 365" adds no target section.
                        if (GlobalApp.mCurrentJob.targetType == "Exchange Server" && !String.IsNullOrEmpty(GlobalApp.mCurrentJob.ExIP)) // For Exchange Server
                        {
                            tempProp = new CustomProperty("Target server type", "Exchange Server", "\t\t\tTarget mailbox", true, true);
                            summary.Add(tempProp);
                            tempProp = new CustomProperty("Server IP/Name", GlobalApp.mCurrentJob.ExIP, "\t\t\tTarget mailbox", true, true);
                            summary.Add(tempProp);
                            tempProp = new CustomProperty("Target login Id", GlobalApp.mCurrentJob.ExEmail, "\t\t\tTarget mailbox", true, true);
                            summary.Add(tempProp);
                        }
                        else
                        if (GlobalApp.mCurrentJob.targetType == "Exchange Server")
                        {
                            tempProp = new CustomProperty("Target server type", "Exchange Server(Autodiscover)", "\t\t\tTarget mailbox", true, true);
                            summary.Add(tempProp);
                            tempProp = new CustomProperty("Target login Id", GlobalApp.mCurrentJob.ExEmail, "\t\t\tTarget mailbox", true, true);
                            summary.Add(tempProp);
                        }

                        if (GlobalApp.mCurrentJob.targetType == "Microsoft 365")    // For O365
                        {
                            tempProp = new CustomProperty("Target type", "Microsoft 365", "\t\t\tTarget mailbox", true, true);
                            summary.Add(tempProp);
                            tempProp = new CustomProperty("Target login Id", GlobalApp.mCurrentJob.M365Email, "\t\t\tTarget mailbox", true, true);
                            summary.Add(tempProp);
                        }

                        // Destinations use TargetMailbox with a suffix by mailbox type. A target
                        // of "sales" on an archive row reads "sales (Archive)"; public-folder rows
                        // get no suffix.
                        for (int i = 0; i < mappinglist.Count; i++)
                        {
                            JobForm.MailboxMappingRow dr2 = mappinglist[i];
                            String srctxt = dr2.SourceFilePath;
                            String desttxt = dr2.TargetMailbox;
                            if (dr2.MailboxType == "Primary mailbox")
                            {
                                desttxt = desttxt + " (Primary)";
                            }
                            else if (dr2.MailboxType == "Archive mailbox")
                            {
                                desttxt = desttxt + " (Archive)";
                            }

                            tempProp = new CustomProperty(srctxt, desttxt, "\t\tMap mailboxes", true, true);
                            summary.Add(tempProp);
                        }

                        // The date and folder-type entries are built the same way as in the PST
                        // layout, so a change to one layout usually needs the same change here.
                        string dfilter = "";
                        if (GlobalApp.mCurrentJob.DateFilter == 1)
                        {
                            dfilter = "Migrate all items";
                        }
                        else if (GlobalApp.mCurrentJob.DateFilter == 2)
                        {
                            dfilter = "Migrate only items older than " + GlobalApp.mCurrentJob.StartDate.ToShortDateString();
                        }
                        else if (GlobalApp.mCurrentJob.DateFilter == 3)
                        {
                            dfilter = "Migrate only items not older than " + GlobalApp.mCurrentJob.StartDate.ToShortDateString();
                        }
                        else if (GlobalApp.mCurrentJob.DateFilter == 4)
                        {
                            dfilter = "Migrate only items from " + GlobalApp.mCurrentJob.StartDate.ToShortDateString() + " to " + GlobalApp.mCurrentJob.EndDate.ToShortDateString();
                        }
                        tempProp = new CustomProperty("Date Filter", dfilter, "\tFilter settings", true, true);
                        summary.Add(tempProp);

                        string foldertypefilter = "";
                        if (GlobalApp.mCurrentJob.EmailFilter == 0)
                        {
                            foldertypefilter += "Emails, ";
                        }
                        if (GlobalApp.mCurrentJob.ContactFilter == 0)
                        {
                            foldertypefilter += "Contacts, ";
                        }
                        if (GlobalApp.mCurrentJob.CalenderFilter == 0)
                        {
                            foldertypefilter += "Calendars, ";
                        }
                        if (GlobalApp.mCurrentJob.TaskFilter == 0)
                        {
                            foldertypefilter += "Tasks, ";
                        }
                        if (GlobalApp.mCurrentJob.NotesFilter == 0)
                        {
                            foldertypefilter += "Notes, ";
                        }
                        if (GlobalApp.mCurrentJob.JournalFilter == 0)
                        {
                            foldertypefilter += "Journals, ";
                        }
                        if (GlobalApp.mCurrentJob.JunkEmailFilter == 0)
                        {
                            foldertypefilter += "Junk email, ";
                        }
                        if (GlobalApp.mCurrentJob.DeletedFilter == 0)
                        {
                            foldertypefilter += "Deleted items, ";
                        }
                        if (GlobalApp.mCurrentJob.DraftFilter == 0)
                        {
                            foldertypefilter += "Drafts, ";
                        }
                        foldertypefilter = foldertypefilter.TrimEnd(' ');
                        foldertypefilter = foldertypefilter.TrimEnd(',');

                        if (foldertypefilter == "")
                        {
                            tempProp = new CustomProperty("Folder type filter", "Migrate all items", "\tFilter settings", true, true);
                        }
                        else
                        {
                            tempProp = new CustomProperty("Folder type filter", "Exclude - " + foldertypefilter, "\tFilter settings", true, true);
                        }
                        summary.Add(tempProp);
                        tempProp = new CustomProperty("Concurrent mailboxes", GlobalApp.mCurrentJob.MaxConcourncey, "Max concurrency", true, true);
                        summary.Add(tempProp);
                        this.Invoke(new MethodInvoker(delegate {
                            propertyGrid1.Refresh();
                        }));
                        
                    }
                } else
                {
                    PropetyGridClass summary = new PropetyGridClass();
                    this.Invoke(new MethodInvoker(delegate {
                        propertyGrid1.SelectedObject = summary;
                    }));
                    this.Invoke(new MethodInvoker(delegate {
                        propertyGrid1.Refresh();
                    }));
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void DataGridViewJob_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Loads the clicked job and rebuilds the label, the mailbox grid and the summary from it.
        /// Header clicks, with a row index of -1, are ignored.
        /// </summary>
        private void dataGridViewJob_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                // The job name is read from the JobNameCol cell, and the restore calls take that
                // name as their key.
                currentjobName = dataGridViewJob.Rows[e.RowIndex].Cells["JobNameCol"].Value.ToString();
                RestoreJobs(currentjobName);
                GetJobDetailsByJobInfo(currentjobName);

                label1.Text = "";
                label1.Text = "Job progress: " + label1.Text + " (" + GlobalApp.mCurrentJob.job_name + ")";
                LoadMappingListToGrid();
                UpdatePropertyGrid(jobform.mappingList);

                // Stop and Pause are enabled only when JobState is the string "2". Any other
                // value, including null, disables both.
                if (GlobalApp.mCurrentJob.JobState == "2")
                {
                    StopButton.Enabled = true;
                    PauseButton.Enabled = true;
                }
                else
                {
                    StopButton.Enabled = false;
                    PauseButton.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Header clicks are ignored. A click on the Action column makes that cell current and
        /// starts editing at once, so the choice between "Migrate" and "Don't migrate" opens on the
        /// first click.
        /// </summary>
        private void DataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex == -1)
            {
                return;
            }
            if (e.RowIndex >= 0 && dataGridView1.Columns[e.ColumnIndex].Name == "Action")
            {
                dataGridView1.CurrentCell = dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex];
                dataGridView1.BeginEdit(true);
            }
        }

        /// <summary>
        /// Shows the clicked mailbox's label and folder progress. The folder grid is cleared first,
        /// so a row with no path or no database leaves it empty rather than showing the last
        /// mailbox's folders.
        /// </summary>
        private void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;

            dataGridView2.ClearSelection();
            dataGridView2.ForeColor = Color.Black;
            dataGridView2.Rows.Clear();

            // Column 1 holds the source file path, which is the key for both the mapping lookup
            // and the database.
            var pathCell = dataGridView1.Rows[e.RowIndex].Cells[1];
            if (pathCell.Value == null)
                return;

            string fileName = pathCell.Value.ToString();
            if (string.IsNullOrWhiteSpace(fileName))
                return;

            // The selected source is kept in selectedFolderViewSource before the database lookup,
            // so it is set even when no database file exists.
            selectedFolderViewSource = fileName;

            string dbPath = GetDatabasePathForFile(fileName);

            // Every mapping row with this source path rewrites the label, so when several rows
            // share one file the last one wins.
            foreach (var row in jobform.mappingList)
            {
                String mailtext = "";
                if (row.SourceFilePath == fileName)
                {
                    if (row.ExportingTo == "PST")
                    {
                        DatagridView2label.Text = "";
                        mailtext = "Mailbox progress: " + DatagridView2label.Text + " (" + fileName + " -> " + row.DestinationPath + ")";
                        // Text longer than maxLength is cut and given "...". With maxLength 40, a
                        // 55-character label becomes 40 characters plus the dots.
                        DatagridView2label.Text = mailtext.Length > maxLength ? mailtext.Substring(0, maxLength) + "..." : mailtext;
                    }
                    else
                    {
                        DatagridView2label.Text = "";
                        mailtext = "Mailbox progress: " + DatagridView2label.Text + " (" + fileName + " -> " + row.TargetMailbox + ")";
                        DatagridView2label.Text = mailtext.Length > maxLength ? mailtext.Substring(0, maxLength) + "..." : mailtext;
                    }
                }
            }

            // A file whose database is not yet on disk keeps the label set above but gets an empty
            // folder grid.
            if (!File.Exists(dbPath))
                return;

            var folders = nDatabaseClass.GetFolders(dbPath, fileName);

            UpdateFolderGridFromDb(folders);
        }

        /// <summary>
        /// Rebuilds dataGridView1 from jobform.mappingList, one row per mapping. Each row's stored
        /// counters and times are then passed to UpdateGrid. The values are set through form
        /// fields, so after the loop those fields hold the last row's values.
        /// </summary>
        private void LoadMappingListToGrid()
        {
            dataGridView1.Rows.Clear();
            if (jobform.mappingList.Count > 0)
            {
                foreach (JobForm.MailboxMappingRow row in jobform.mappingList) 
                {
                    sourcefile = row.SourceFilePath;
                    target = row.TargetMailbox;
                    mailboxtype = row.MailboxType;
                    m_outputPSPath = row.DestinationPath;
                    m_PstName = row.OutputPSTName;
                    // This rebuilt target is used only in the mailbox branch. PST rows show
                    // DestinationPath instead.
                    if (!String.IsNullOrWhiteSpace(m_PstName))
                    {
                        // The name goes into the target's folder. For example, "C:\out\a.pst" with
                        // the name "b" gives "C:\out\b.pst".
                        m_tempPath = Path.GetDirectoryName(target);
                        m_tempPath = Path.Combine(m_tempPath, m_PstName + ".pst");
                        target = m_tempPath;
                    }
                    if (mailboxtype == "PST")
                    {
                        // Column order: action, source, type text, target, mailbox type, then -1
                        // and zeroed counters, three empty cells and the job name. A
                        // bMigrationState other than "0" or "1" adds no row, but UpdateGrid is
                        // still called for it.
                        if (row.bMigrationState == "0")
                        {
                            dataGridView1.Rows.Add("Migrate", sourcefile, "Outlook data file", m_outputPSPath, mailboxtype, -1, 0, 0, 0, 0, 0, null, null, null, row.mJob_Name);
                        }
                        else if (row.bMigrationState == "1")
                        {
                            dataGridView1.Rows.Add("Don't migrate", sourcefile, "Outlook data file", m_outputPSPath, mailboxtype, -1, 0, 0, 0, 0, 0, null, null, null, row.mJob_Name);
                        }
                        dataGridView1.ClearSelection();
                        // The counters are parsed with Int32.Parse and the times with
                        // DateTime.Parse, so a null or non-numeric stored value throws out of this
                        // method. The PST branch always passes 0 as the already-migrated count.
                        if (!string.IsNullOrEmpty(row.bStartDate) && !string.IsNullOrEmpty(row.bEndDate))
                        {
                            UpdateGrid(row.mJob_Name, sourcefile, Int32.Parse(row.btotalItems), Int32.Parse(row.bmigratedItems), Int32.Parse(row.bMigrationProcess), Int32.Parse(row.bfailedItems), Int32.Parse(row.bfilteredItems), 0, "", DateTime.Parse(row.bStartDate), DateTime.Parse(row.bEndDate));
                        }
                        else
                        {
                            UpdateGrid(row.mJob_Name, sourcefile, Int32.Parse(row.btotalItems), Int32.Parse(row.bmigratedItems), Int32.Parse(row.bMigrationProcess), Int32.Parse(row.bfailedItems), Int32.Parse(row.bfilteredItems), 0, "");
                        }
                    }
                    else
                    {
                        if (row.bMigrationState == "0")
                        {
                            dataGridView1.Rows.Add("Migrate", sourcefile, "Outlook data file", target, mailboxtype, -1, 0, 0, 0, 0, 0, null, null, null, row.mJob_Name);
                        }
                        else if (row.bMigrationState == "1")
                        {
                            dataGridView1.Rows.Add("Don't migrate", sourcefile, "Outlook data file", target, mailboxtype, -1, 0, 0, 0, 0, 0, null, null, null, row.mJob_Name);
                        }
                        dataGridView1.ClearSelection();
                        // A row whose bMigrationStatus is "3" has bMigrationProcess set to "-1" on
                        // the mapping object itself, so the change persists in mappingList after
                        // the grid is rebuilt.
                        if (row.bMigrationStatus == "3")
                        {
                            row.bMigrationProcess = "-1";
                        }
                        // Start and end times are passed only when both are stored. Otherwise the
                        // overload without times is used.
                        if (!string.IsNullOrEmpty(row.bStartDate) && !string.IsNullOrEmpty(row.bEndDate))
                        {
                            UpdateGrid(row.mJob_Name, sourcefile, Int32.Parse(row.btotalItems), Int32.Parse(row.bmigratedItems), Int32.Parse(row.bMigrationProcess), Int32.Parse(row.bfailedItems), Int32.Parse(row.bfilteredItems), Int32.Parse(row.balreadyMigrated), "", DateTime.Parse(row.bStartDate), DateTime.Parse(row.bEndDate));
                        }
                        else
                        {
                            UpdateGrid(row.mJob_Name, sourcefile, Int32.Parse(row.btotalItems), Int32.Parse(row.bmigratedItems), Int32.Parse(row.bMigrationProcess), Int32.Parse(row.bfailedItems), Int32.Parse(row.bfilteredItems), Int32.Parse(row.balreadyMigrated), "");
                        }
                    }
                } 
            }
        }
        /// <summary>
        /// Applies the Aspose.Email license from a resource embedded in this assembly under a name
        /// made of the namespace plus the file name. The using block disposes the stream once
        /// SetLicense has read it.
        /// </summary>
        public void CheckAsposeLicense()
        {
            Aspose.Email.License licEmail = new Aspose.Email.License();

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("QuavaVex.Aspose.Email.NET.lic"))
            {
                licEmail.SetLicense(stream);
            }
        }
    }
}
