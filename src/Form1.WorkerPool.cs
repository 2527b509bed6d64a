/*
 * Migrates every mailbox row of the current job using a fixed number of worker slots, each running
 * one row at a time on its own background thread. One lock guards a shared counter that hands out
 * row indexes. When a slot finishes a row it counts itself done and, unless a stop was requested,
 * claims the next index and starts a fresh thread for it. Each worker chooses PST export, Exchange
 * or M365 from the row's fields and calls the matching migration method. When the count of
 * finished rows equals the count of claimed rows, a single worker updates the job grid, the job
 * status and the job record, shows the result dialogs and restores the toolbar buttons.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
namespace QuavaVex
{
    public partial class Form1 : Form
    {
        #region MultiThread
        /// <summary>
        /// Runs every configured mailbox row of the job on up to numMaxThread worker threads. Each
        /// slot pulls the next unclaimed row index, migrates it, then refills itself from its
        /// finally block until the rows run out or a stop is requested. The completion dialogs, job
        /// status update and button reset run on whichever worker sees the processed count equal
        /// the finished count.
        /// </summary>
        public async void StartMigrationForAllRows()
        {
            // Guards nextIndexToProcess, ThreadsComplete and jobCompleted. These are locals
            // captured by the closures below, so every worker started by one call shares them,
            // while another call to this method gets its own set.
            object locker = new object();
            // The next row index to hand out. It only grows, and after each claim it equals the
            // number of rows claimed so far.
            int nextIndexToProcess = 0;
            // Counts rows whose worker has reached its finally block, whether the row migrated,
            // was skipped or threw.
            int ThreadsComplete = 0;
            // Set by the worker that runs the completion block, so a later worker that also sees
            // equal counts does nothing.
            bool jobCompleted = false;
            // Read once, so changing numMaxThread while the job runs does not change the number of
            // slots. With 0 the loop below starts no slot and nothing runs.
            int threadCount = numMaxThread;
            // Holds the current thread of each slot. Every refill replaces the slot's entry with
            // the new thread.
            var oThreadArray = new Thread[threadCount];

            // Claims one row for the given slot and starts a thread for it. It is called once per
            // slot at the start, and again from each worker's finally block, where it runs on that
            // worker's thread before the worker's own completion check.
            void CreateNewThread(int threadSlot)
            {
                int indexToProcess;
                lock (locker)
                {
                    // Once every row is claimed the slot goes idle and no thread is started for
                    // it. With an empty mapping list every slot returns here, so no worker runs
                    // and the completion block below never fires.
                    if (nextIndexToProcess >= jobform.mappingList.Count)
                        return;


                    // The post-increment takes the current value and advances it under the lock,
                    // so no two slots get the same row: with nextIndexToProcess at 2, this slot
                    // takes row 2 and the next claim gets row 3.
                    indexToProcess = nextIndexToProcess++;
                }
                // Set on every claim. It is cleared by a worker that sees a stop, or by the
                // completion block.
                GlobalApp.isjobRunning = true;

                // The worker reads its row from this fresh list, which is built from every row of
                // mappingList at this moment. Every slot start copies the whole list, so 50 rows
                // cost 50 copies per start and 2,500 copies over the whole job.
                var newmappinglist = new BindingList<JobForm.MailboxMappingRow>();
                if (jobform.mappingList != null)
                {
                    foreach (JobForm.MailboxMappingRow detail in jobform.mappingList)
                    {
                        // A field-by-field copy. The migration calls below receive this copy, so
                        // any writes they make to the row go to it and not to the element held in
                        // jobform.mappingList.
                        JobForm.MailboxMappingRow rowCopy = new JobForm.MailboxMappingRow
                        {
                            mJob_Name = detail.mJob_Name,
                            Priority = detail.Priority,
                            SourceFilePath = detail.SourceFilePath,
                            TargetMailbox = detail.TargetMailbox,
                            MailboxType = detail.MailboxType,
                            Editcolumn = detail.Editcolumn,
                            DestinationPath = detail.DestinationPath,
                            OutputPSTName = detail.OutputPSTName,
                            Remove = detail.Remove,
                            Action = detail.Action,
                            PublicFolder = detail.PublicFolder,
                            ExportingTo = detail.ExportingTo,
                            MoveToFolder = detail.MoveToFolder,
                            bMigrationStatus = detail.bMigrationStatus,
                            btotalItems = detail.btotalItems,
                            bMigrationProcess = detail.bMigrationProcess,
                            bmigratedItems = detail.bmigratedItems,
                            bfailedItems = detail.bfailedItems,
                            bfilteredItems = detail.bfilteredItems,
                            balreadyMigrated = detail.balreadyMigrated,
                            bStartDate = detail.bStartDate,
                            bEndDate = detail.bEndDate,
                            bMigrationState = detail.bMigrationState,
                            mailboxGuid = detail.mailboxGuid
                        };
                        newmappinglist.Add(rowCopy);
                    }
                }

                // Every slot start repeats this, so the job row's icon, its "Running" tooltip and
                // the database state "2" are written again for each mailbox row, not only once per
                // job. The grid is matched on the job-name text in column 1. A slot refilled from a
                // worker's finally block hands this to the window's thread.
                Invoke((MethodInvoker)(() =>
                {
                    for (int li = 0; li < dataGridViewJob.Rows.Count; li++)
                    {
                        // The null-conditional keeps a grid row with an empty job-name cell from
                        // throwing; that row simply does not match.
                        if (dataGridViewJob.Rows[li].Cells[1].Value?.ToString() == GlobalApp.mThreadJob.job_name)
                        {
                            dataGridViewJob.Rows[li].Cells[0].Value = QuavaVex.Properties.Resources.start;
                            dataGridViewJob.Rows[li].Cells[0].ToolTipText = "Running";
                            GlobalApp.mThreadJob.JobState = "2"; // Running
                            UpdateJobStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, "2");
                        }
                    }
                }));

                // The thread body captures indexToProcess and newmappinglist from this call, so
                // each thread keeps its own row even after the slot has been refilled.
                oThreadArray[threadSlot] = new Thread(() =>
                {
                    JobForm.MailboxMappingRow mailbox = newmappinglist[indexToProcess];
                    // Each worker waits on pauseEvent before it registers or touches its row, so a
                    // row held here has no rowStatus entry yet.
                    pauseEvent.Wait();
                    try
                    {
                        // Register this row before anything else runs
                        lock (rowStatusLock)
                        {
                            // Keyed by source path: a second row with the same SourceFilePath
                            // replaces the first row's entry instead of adding a new one.
                            rowStatus[mailbox.SourceFilePath] = new RowMigrationInfo
                            {
                                SourceFilePath = mailbox.SourceFilePath
                            };
                        }

                        // Console lines carry the slot number, so a slot's rows can be followed
                        // across its successive threads.
                        Console.WriteLine($"[Thread {threadSlot}] Started: {mailbox.SourceFilePath}");
                        // An exact, case-sensitive match on "PST", unlike the lowercased
                        // mailbox-type tests below. A row that matches none of the three branches
                        // runs nothing, yet still logs Completed and is counted in finally.
                        if (mailbox.MailboxType == "PST")
                        {
                            // Rows already in migration state "1" are skipped but still counted as
                            // finished, so the job moves past them.
                            if (mailbox.bMigrationState != "1")
                            {
                                // Resets the row's grid counters to zero, with the job's start
                                // time and DateTime.MinValue (new DateTime()) as the end time. It
                                // then records a start time for the job before the conversion
                                // begins; the other two branches do the same.
                                UpdateGrid(GlobalApp.mThreadJob.job_name, mailbox.SourceFilePath, 0, 0, 0, 0, 0, 0, "", GlobalApp.CurrentdateTime, new DateTime());
                                UpdateMigrationStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, DateTime.Now, new DateTime());
                                // A PST export logs DestinationPath as its target, while the
                                // Exchange branch logs TargetMailbox.
                                LogManager.Logs("Exporting to PST " + mailbox.SourceFilePath + " -> " + mailbox.DestinationPath);
                                CheckAsposeLicense();
                                OstToPSTMigration(mailbox);
                            }
                        }
                        else if (mailbox.ExportingTo == "Exchange")
                        {
                            // Unlike the PST branch, this one also needs the thread job's JobState
                            // not to be "0". Each slot start sets it to "2", so this holds unless
                            // it is changed after that.
                            if (GlobalApp.mThreadJob.JobState != "0" && mailbox.bMigrationState != "1")
                            {
                                UpdateGrid(GlobalApp.mThreadJob.job_name, mailbox.SourceFilePath, 0, 0, 0, 0, 0, 0, "", GlobalApp.CurrentdateTime, new DateTime());
                                UpdateMigrationStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, DateTime.Now, new DateTime());
                                LogManager.Logs("Exporting to Exchange " + mailbox.SourceFilePath + " -> " + mailbox.TargetMailbox);
                                // Exconn and M365Conn are fields on the shared jobform. When rows
                                // of both targets run at once, whichever worker writes last
                                // decides their values.
                                jobform.Exconn = true;
                                jobform.M365Conn = false;
                                CheckAsposeLicense();
                                // Any ExAutoDiscoverCheck value other than true leaves
                                // autodiscover false.
                                bool autodiscover = false;
                                if (jobform.ExAutoDiscoverCheck == true)
                                {
                                    autodiscover = true;
                                }
                                // Each arm below maps the lowercased MailboxType to 1 for primary,
                                // 2 for archive and 3 for public folders; any other type calls
                                // nothing. A null MailboxType throws on ToLower, which the catch
                                // below logs while finally still counts the row.
                                if (!string.IsNullOrEmpty(mailbox.MoveToFolder))
                                {

                                    LogManager.Logs("Exporting to Exchange move to folder ! = null hence : " + mailbox.MoveToFolder);
                                    // Here the "Click to specify" text counts as no folder and is
                                    // sent as an empty string, the same as the null or empty case
                                    // below.
                                    if (mailbox.MoveToFolder != "Click to specify")
                                    {
                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToEx_M365Migration(1, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToEx_M365Migration(2, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToEx_M365Migration(3, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                    }
                                    else
                                    {
                                        // define defailt  value of move folder param >> "":string.empty
                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToEx_M365Migration(1, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToEx_M365Migration(2, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToEx_M365Migration(3, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                    }
                                }
                                else
                                {
                                    // No move-to folder was set, so each call gets an empty folder
                                    // name.
                                    if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                        OstToEx_M365Migration(1, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                    else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                        OstToEx_M365Migration(2, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                    else if (mailbox.MailboxType.ToLower() == "public folders")
                                        OstToEx_M365Migration(3, autodiscover, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                }

                            }
                        }
                        else if (mailbox.ExportingTo == "M365")
                        {
                            // In this branch JobState and both registration flags are read from
                            // mCurrentJob, while the credentials and the job name come from
                            // mThreadJob.
                            if (GlobalApp.mCurrentJob.JobState != "0" && mailbox.bMigrationState != "1")
                            {
                                UpdateGrid(GlobalApp.mThreadJob.job_name, mailbox.SourceFilePath, 0, 0, 0, 0, 0, 0, "", GlobalApp.CurrentdateTime, new DateTime());
                                UpdateMigrationStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, DateTime.Now, new DateTime());                                
                                CheckAsposeLicense();
                                jobform.Exconn = false;
                                jobform.M365Conn = true;
                                // Three login paths are tried in order: automatic registration
                                // with the individual service, then manual registration, then the
                                // global admin service. If none applies, the row runs nothing.
                                // Only the first path uses OstToEx_M365Migration, with
                                // autodiscover fixed to false and the Exchange account fields.
                                if (GlobalApp.mCurrentJob.M365AutoRegistration == "1" && jobform.M365IndividualService == true)
                                {
                                    // In this branch only null or empty counts as no folder; a
                                    // "Click to specify" value is passed through as the folder
                                    // name.
                                    if (!string.IsNullOrEmpty(mailbox.MoveToFolder))
                                    {
                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToEx_M365Migration(1, false, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToEx_M365Migration(2, false, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToEx_M365Migration(3, false, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                    }
                                    else
                                    {

                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToEx_M365Migration(1, false, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToEx_M365Migration(2, false, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToEx_M365Migration(3, false, GlobalApp.mThreadJob.ExEmail, GlobalApp.mThreadJob.EncryptPassEX, mailbox.SourceFilePath, mailbox, GlobalApp.mThreadJob.ExIP, mailbox.TargetMailbox, "");
                                    }

                                }
                                else if (GlobalApp.mCurrentJob.M365MannualRegistration == "1")
                                {

                                    // Manual registration passes the M365 email, client id, tenant
                                    // id and EncryptSecretM365 from mThreadJob instead of the
                                    // Exchange account fields.
                                    if (!string.IsNullOrEmpty(mailbox.MoveToFolder))
                                    {
                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToM365MigrationMannual(1, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToM365MigrationMannual(2, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToM365MigrationMannual(3, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                    }
                                    else
                                    {
                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToM365MigrationMannual(1, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToM365MigrationMannual(2, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToM365MigrationMannual(3, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, "");
                                    }
                                }
                                else if (jobform.M365GlobalAdminService == true)
                                {
                                    // Same calls and arguments as the manual-registration arm
                                    // above, reached only when that flag is not "1".
                                    if (!string.IsNullOrEmpty(mailbox.MoveToFolder))
                                    {
                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToM365MigrationMannual(1, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToM365MigrationMannual(2, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToM365MigrationMannual(3, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, mailbox.MoveToFolder);
                                    }
                                    else
                                    {
                                        if (mailbox.MailboxType.ToLower() == "primary mailbox")
                                            OstToM365MigrationMannual(1, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "archive mailbox")
                                            OstToM365MigrationMannual(2, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, "");
                                        else if (mailbox.MailboxType.ToLower() == "public folders")
                                            OstToM365MigrationMannual(3, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, mailbox.SourceFilePath, mailbox, mailbox.TargetMailbox, "");
                                    }
                                }
                            }
                        }

                        Console.WriteLine($"[Thread {threadSlot}] Completed: {mailbox.SourceFilePath}");
                    }
                    catch (Exception ex)
                    {
                        // The exception message goes only to the console; this catch writes no
                        // LogManager entry and changes nothing in the grid.
                        Console.WriteLine($"[Thread {threadSlot}] Error: {ex.Message}");
                    }
                    finally
                    {
                        // A row that threw is counted too, so the job still reaches its
                        // completion block.
                        lock (locker) ThreadsComplete++;
                        // Refilling here runs CreateNewThread on this worker, including its Invoke
                        // onto the window's thread, so this worker waits for that before it
                        // reaches the completion check below. A stop leaves the slot empty.
                        if (GlobalApp.stopThread != true)
                            CreateNewThread(threadSlot);
                        else
                            GlobalApp.isjobRunning = false;
                    }

                    // This runs after the refill call has already started the next thread for this
                    // slot. After the last row, every row claimed has finished, so the two counts
                    // are equal; only the first worker to see it runs the completion.
                    bool lastRow;
                    lock (locker)
                    {
                        // Worked example: 5 rows and 2 slots claim indexes 0 to 4, leaving
                        // nextIndexToProcess at 5, and only the worker whose increment made
                        // ThreadsComplete 5 sees a match. If a stop came after 3 claims, the
                        // counts meet at 3 instead.
                        lastRow = nextIndexToProcess == ThreadsComplete && !jobCompleted;
                        jobCompleted |= lastRow;
                    }
                    if (lastRow)
                    {

                        // Stamped once by the completing worker and sent with the job record in
                        // both branches below.
                        GlobalApp.JobEndDateTime = DateTime.Now;
                        // A stop is reported like a partial run, with the partial icon, status "1"
                        // and the partial dialog; the abort dialog is then shown after it.
                        if (GlobalApp.bPartialComplete == true || GlobalApp.stopThread == true)
                        {

                            // Here the icon is set before the status write and the dialog. In the
                            // completed branch the dialog comes first and the icon changes only
                            // after it closes.
                            Invoke((MethodInvoker)(() =>
                            {
                                for (int index = 0; index < dataGridViewJob.Rows.Count; index++)
                                {
                                    if (dataGridViewJob.Rows[index].Cells[1].Value.ToString() == GlobalApp.mThreadJob.job_name)
                                    {
                                        dataGridViewJob.Rows[index].Cells[0].Value = QuavaVex.Properties.Resources.partial;
                                        dataGridViewJob.Rows[index].Cells[0].ToolTipText = "Partially migrated";
                                    }
                                }
                            }));
                            // Writes status "1" here against "0" in the completed branch, and the
                            // job record is sent with 3 here and 4 there.
                            UpdateJobStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, "1");
                            apiUpsertJob("/api/migrator/upsert", GlobalApp.mThreadJob.JobGUID, GlobalApp.mThreadJob.job_name, 3, GlobalApp.CurrentdateTime, 1, GlobalApp.JobEndDateTime);
                            GlobalApp.isjobRunning = false;
                            // The dialog is built on this worker and shown on the window's thread.
                            // Invoke blocks until it closes, so the abort dialog and the button
                            // reset wait for the user.
                            LargeMessage completionMessage = new LargeMessage(1, "Job partially completed", "Migration job \"" + GlobalApp.mThreadJob.job_name + "\" partially completed at " + DateTime.Now.ToString() + "." + GlobalApp.sTextJobComplete);
                            Invoke((MethodInvoker)(() =>
                            {
                                completionMessage.ShowDialog(this);
                            }));
                            // Only a job the user stopped is reported as aborted by the user.
                            if (GlobalApp.stopThread == true)
                            {
                                MessageForm abortMessage = new MessageForm(1, "Stop job \"" + GlobalApp.mThreadJob.job_name + "\"", "Migration job \"" + GlobalApp.mThreadJob.job_name + "\" aborted by user at " + DateTime.Now.ToString() + ".");
                                Invoke((MethodInvoker)(() =>
                                {
                                    abortMessage.ShowDialog(this);
                                }));
                            }
                        }
                        else
                        {
                            // The stop flag is read again here, so a stop set after the test above
                            // skips the dialog and the icon but still writes status "0" and sends
                            // the record.
                            if (GlobalApp.stopThread != true)
                            {
                                GlobalApp.isjobRunning = false;
                                LargeMessage completionMessage = new LargeMessage(1, "Job completed", "Migration job \"" + GlobalApp.mThreadJob.job_name + "\" successfully completed at " + DateTime.Now.ToString() + "." + GlobalApp.sTextJobComplete);
                                // The worker blocks on this dialog, so the grid icon below changes
                                // only after the user closes it.
                                Invoke((MethodInvoker)(() =>
                                {
                                    completionMessage.ShowDialog(this);
                                }));
                                Invoke((MethodInvoker)(() =>
                                {
                                    for (int index = 0; index < dataGridViewJob.Rows.Count; index++)
                                    {
                                        if (dataGridViewJob.Rows[index].Cells[1].Value.ToString() == GlobalApp.mThreadJob.job_name)
                                        {
                                            dataGridViewJob.Rows[index].Cells[0].Value = QuavaVex.Properties.Resources.finish;
                                            dataGridViewJob.Rows[index].Cells[0].ToolTipText = "Completed";
                                        }

                                    }
                                }));
                            }
                            // Written whether or not the block above ran.
                            UpdateJobStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, "0");
                            apiUpsertJob("/api/migrator/upsert", GlobalApp.mThreadJob.JobGUID, GlobalApp.mThreadJob.job_name, 4, GlobalApp.CurrentdateTime, 1, GlobalApp.JobEndDateTime);

                        }

                        // This block runs on a worker thread, so each control normally takes its
                        // Invoke branch. After it, NewButton, EditButton and DeleteButton are
                        // enabled again, StopButton is hidden and StartButton is shown.
                        if (NewButton.InvokeRequired)
                        {
                            NewButton.Invoke((MethodInvoker)(() =>
                            {
                                NewButton.Enabled = true;
                            }));
                        }
                        else
                        {
                            NewButton.Enabled = true;
                        }
                        if (EditButton.InvokeRequired)
                        {
                            EditButton.Invoke((MethodInvoker)(() =>
                            {
                                EditButton.Enabled = true;
                            }));
                        }
                        else
                        {
                            EditButton.Enabled = true;
                        }
                        if (DeleteButton.InvokeRequired)
                        {
                            DeleteButton.Invoke((MethodInvoker)(() =>
                            {
                                DeleteButton.Enabled = true;
                            }));
                        }
                        else
                        {
                            DeleteButton.Enabled = true;
                        }

                        if (StopButton.InvokeRequired)
                        {
                            StopButton.Invoke((MethodInvoker)(() =>
                            {
                                this.StopButton.Hide();
                            }));
                        }
                        else
                        {
                            this.StopButton.Hide();
                        }

                        if (StartButton.InvokeRequired)
                        {
                            StartButton.Invoke((MethodInvoker)(() =>
                            {
                                this.StartButton.Show();
                            }));
                        }
                        else
                        {
                            this.StartButton.Show();
                        }

                        if (PauseButton.InvokeRequired)
                        {
                            PauseButton.Invoke((MethodInvoker)(() =>
                            {
                                this.PauseButton.Enabled = false;
                            }));
                        }
                        else
                        {
                            this.PauseButton.Enabled = true;
                        }
                    }
                });
                // Background threads do not keep the process alive, so closing the application
                // ends a running row without waiting for it.
                oThreadArray[threadSlot].IsBackground = true;
                // The call returns right after the start without waiting for the row, which lets
                // the initial loop start every slot in turn.
                oThreadArray[threadSlot].Start();
            }

            // Each slot takes its first row here; from then on it refills itself.
            for (int slot = 0; slot < threadCount; slot++)
                CreateNewThread(slot);
        }
        #endregion
    }
}
