/*
 * Prepares the main migration window when it loads and stops a running job on request. On load it
 * styles three grids, creates a timestamped log file beside the executable and hashes a machine
 * identifier. It then lists saved jobs, selects the first one, and, outside demo mode, reads
 * stored credentials from the registry and may log in automatically. The stop handler sets the
 * shared GlobalApp.stopThread flag and shows a wait window for a fixed time. It then marks the
 * job's row as partially migrated and swaps the Stop button back to Start. GlobalApp holds the
 * state shared across these steps, including the current job, credentials and the running and stop
 * flags.
 */
using QuavaVex;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Form = System.Windows.Forms.Form;
using MessageBox = System.Windows.Forms.MessageBox;
using Microsoft.Win32;
using QuavaVex.Properties;


namespace QuavaVex
{


    public partial class Form1 : Form
    {

        // ======================================================================
        // FORM CREATION
        // HANDLES FORM EVENTS AND INITIALIZES THE FORM
        // ----------------------------------------------------------------------

        private async void Form1_Load(object sender, EventArgs e)
        {
            // Widens the splitters to 8 pixels so the panel borders drawn by Panel1_Paint on each
            // side stay apart and the splitter is easier to grab.
            splitContainerBottom.SplitterWidth = 8;
            splitContainerLast.SplitterWidth = 8;
            // Visual styles must be off, or the header colours and font set on the next lines are
            // ignored by the themed renderer.
            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            dataGridView1.ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
            dataGridView1.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Regular);
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.GridColor = Color.FromArgb(240, 240, 240);
            dataGridView1.BorderStyle = BorderStyle.None;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToResizeRows = false;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            dataGridView1.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            dataGridView1.DefaultCellStyle.SelectionBackColor = Color.LightGray;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.MultiSelect = false;

            // to preserve selection color while cell is clicked
            dataGridView1.ColumnHeadersDefaultCellStyle.SelectionBackColor = dataGridView1.ColumnHeadersDefaultCellStyle.BackColor;
            // The header selection colours are copied from the normal header colours set above, so
            // this must run after those assignments.
            dataGridView1.ColumnHeadersDefaultCellStyle.SelectionForeColor = dataGridView1.ColumnHeadersDefaultCellStyle.ForeColor;
        

            // BaseDirectory normally ends with a path separator, so the folder names below are
            // appended without adding one.
            string sPath = AppDomain.CurrentDomain.BaseDirectory;
            if (!Directory.Exists(sPath + "LogFile"))
            {
                Directory.CreateDirectory(sPath + "LogFile");
            }

            // A new log file is created on each launch, named from the current local time with
            // underscores in place of colons, which file names cannot contain; the tt suffix keeps
            // the 12-hour hh values apart.
            GlobalApp.mLogHandle = new TextWriterTraceListener(sPath + @"LogFile\" + DateTime.Now.ToString("dd-MM-yyyy hh_mm_ss tt") + ".log", "GlobalApp.mLogHandle");

            // This is the first log entry, so the listener must be created on the line above
            // before anything is logged.
            LogManager.Logs("Initializing...QuavaVex");

            // Generate a MachineHash value from the MAC address of the machine, app bin path, and software name.
            string macAddress = GetMacAddress();
            // SHA-256 yields 32 bytes, which BitConverter renders as 64 hex digits joined by 31
            // dashes; removing the dashes leaves a 64-character uppercase string. Moving the
            // executable changes sPath and therefore changes the hash.
            using (SHA256 sha256 = SHA256.Create())
            {
                GlobalApp.MachineHash = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(macAddress + sPath + "Cylarel Migrator for Outlook"))).Replace("-", "");
            }



            // Columns are cleared before being rebuilt, so every column in dataGridView1 comes
            // from the code below, in this order.
            dataGridView1.Columns.Clear();

            // Create a DataGridViewComboBoxColumn for the Action column.
            DataGridViewComboBoxColumn actionColumn = new DataGridViewComboBoxColumn
            {
                Name = "Action",
                HeaderText = "Action",
                DataPropertyName = "Action",
                FlatStyle = System.Windows.Forms.FlatStyle.Flat // Optional: flat style for a modern look
            };
            // Migrate and Don't migrate are the only values the Action combo offers; a bound value
            // outside this list would not match any item.
            actionColumn.Items.Add("Migrate");
            actionColumn.Items.Add("Don't migrate");
            actionColumn.ReadOnly = false;
            // The handlers are attached while the grid is being built; the Action column added
            // next is the only editable column, because all the others are made read-only.
            dataGridView1.CurrentCellDirtyStateChanged += DataGridView1_CurrentCellDirtyStateChanged;
            dataGridView1.CellValueChanged += DataGridView1_CellValueChanged;

            // Add the column to the DataGridView.
            dataGridView1.Columns.Add(actionColumn);


            // The resulting column order is 0 Action, 1 Source mailbox, 2 Source type, 3 Target, 4
            // Target type, 5 progress bar, 6 to 10 item counts, 11 start, 12 end, 13 status and 14
            // hidden job name. Code that reads cells by index depends on this order.
            DataGridViewTextBoxColumn column1 = new DataGridViewTextBoxColumn();
            column1.HeaderText = "Source mailbox";
            column1.Width = 200;
            column1.ReadOnly = true;
            dataGridView1.Columns.Add(column1);

            DataGridViewTextBoxColumn column2 = new DataGridViewTextBoxColumn();
            column2.HeaderText = "Source type";
            column2.Width = 110;
            column2.ReadOnly = true;
            dataGridView1.Columns.Add(column2);

            DataGridViewTextBoxColumn column3 = new DataGridViewTextBoxColumn();
            column3.HeaderText = "Target";
            column3.Width = 200;
            column3.ReadOnly = true;
            dataGridView1.Columns.Add(column3);

            DataGridViewTextBoxColumn column4 = new DataGridViewTextBoxColumn();
            column4.HeaderText = "Target type";
            column4.Width = 110;
            column4.ReadOnly = true;
            dataGridView1.Columns.Add(column4);

            // This is a custom progress-bar column, not a standard WinForms column type.
            Sample.DataGridViewProgressColumn myCol = new Sample.DataGridViewProgressColumn();
            myCol.HeaderText = "Migration progress";
            myCol.Width = 200;
            myCol.ReadOnly = true;
            dataGridView1.Columns.Add(myCol);

            DataGridViewTextBoxColumn column5 = new DataGridViewTextBoxColumn();
            column5.HeaderText = "Total items";
            column5.Width = 100;
            column5.ReadOnly = true;
            dataGridView1.Columns.Add(column5);

            DataGridViewTextBoxColumn column6 = new DataGridViewTextBoxColumn();
            column6.HeaderText = "Migrated items";
            column6.Width = 100;
            column6.ReadOnly = true;
            dataGridView1.Columns.Add(column6);

            DataGridViewTextBoxColumn column7 = new DataGridViewTextBoxColumn();
            column7.HeaderText = "Filtered items";
            column7.Width = 100;
            column7.ReadOnly = true;
            dataGridView1.Columns.Add(column7);

            DataGridViewTextBoxColumn column8 = new DataGridViewTextBoxColumn();
            column8.HeaderText = "Failed items";
            column8.Width = 100;
            column8.ReadOnly = true;
            dataGridView1.Columns.Add(column8);

            DataGridViewTextBoxColumn column9 = new DataGridViewTextBoxColumn();
            column9.HeaderText = "Already migrated items";
            column9.Width = 110;
            column9.ReadOnly = true;
            dataGridView1.Columns.Add(column9);

            DataGridViewTextBoxColumn column10 = new DataGridViewTextBoxColumn();
            column10.HeaderText = "Start Date";
            column10.Width = 150;
            column10.ReadOnly = true;
            dataGridView1.Columns.Add(column10);

            DataGridViewTextBoxColumn column11 = new DataGridViewTextBoxColumn();
            column11.HeaderText = "End date";
            column11.Width = 150;
            column11.ReadOnly = true;
            dataGridView1.Columns.Add(column11);

            DataGridViewTextBoxColumn column12 = new DataGridViewTextBoxColumn();
            column12.HeaderText = "Migration status";
            column12.Width = 500;
            column12.ReadOnly = true;
            dataGridView1.Columns.Add(column12);

            // The hidden last column (index 14) keeps the job name on each row without showing it
            // to the user.
            DataGridViewTextBoxColumn column13 = new DataGridViewTextBoxColumn();
            column13.HeaderText = "JobNameHiddenColumn";
            column13.Width = 100;
            column13.ReadOnly = true;
            column13.Visible = false;
            dataGridView1.Columns.Add(column13);

            dataGridView1.BorderStyle = BorderStyle.None;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.ColumnHeadersDefaultCellStyle.Padding = new Padding(0, 0, 0, 0);
            dataGridView1.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
            // EnableResizing on the line above is what allows this fixed header height to take
            // effect; with automatic sizing the value would be overwritten.
            dataGridView1.ColumnHeadersHeight = 35; // Set the desired height

            // One handler draws the border for all three panels, because it measures whichever
            // control raised the event.
            splitContainerBottom.Panel1.Paint += Panel1_Paint;
            splitContainerLast.Panel1.Paint += Panel1_Paint;
            splitContainerLast.Panel2.Paint += Panel1_Paint;

            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            // Custom cell painting replaces the default grid lines with thin light-grey lines; the
            // same handler is attached to dataGridView2 further down.
            dataGridView1.CellPainting += dataGridView1_CellPainting;
            // Every column is made unsortable, so clicking a header never reorders rows.
            foreach (DataGridViewColumn col in dataGridView1.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // dataGridView2 repeats the look of dataGridView1 but is fully read-only, so it has no
            // editable column.
            dataGridView2.EnableHeadersVisualStyles = false;
            dataGridView2.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            dataGridView2.ColumnHeadersDefaultCellStyle.ForeColor = Color.Black;
            dataGridView2.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9f, FontStyle.Regular);
            dataGridView2.BackgroundColor = Color.White;
            dataGridView2.GridColor = Color.FromArgb(240, 240, 240);
            dataGridView2.BorderStyle = BorderStyle.None;
            dataGridView2.RowHeadersVisible = false;
            dataGridView2.AllowUserToAddRows = false;
            dataGridView2.AllowUserToResizeRows = false;
            dataGridView2.ReadOnly = true;
            dataGridView2.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView2.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.None;
            dataGridView2.DefaultCellStyle.WrapMode = DataGridViewTriState.False;
            dataGridView2.DefaultCellStyle.SelectionBackColor = Color.LightGray;
            dataGridView2.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView2.MultiSelect = false;

            // to preserve selection color while cell is clicked
            dataGridView2.ColumnHeadersDefaultCellStyle.SelectionBackColor = dataGridView2.ColumnHeadersDefaultCellStyle.BackColor;
            dataGridView2.ColumnHeadersDefaultCellStyle.SelectionForeColor = dataGridView2.ColumnHeadersDefaultCellStyle.ForeColor;
            dataGridView2.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            dataGridView2.ScrollBars = ScrollBars.Both;


            dataGridView2.Columns.Clear();


            // The folder grid has eight columns, and the last one, Failed reason, is the one
            // stretched on resize.
            DataGridViewTextBoxColumn column2_1 = new DataGridViewTextBoxColumn();
            column2_1.HeaderText = "Folder path";
            column2_1.Width = 200;
            // The sort modes set on this column and on Total items are overridden by the loop
            // further down, which makes every column of this grid unsortable.
            column2_1.SortMode = DataGridViewColumnSortMode.Automatic;
            dataGridView2.Columns.Add(column2_1);

            DataGridViewTextBoxColumn column2_2 = new DataGridViewTextBoxColumn();
            column2_2.HeaderText = "Total items";
            column2_2.Width = 100;
            column2_2.SortMode = DataGridViewColumnSortMode.Programmatic;
            dataGridView2.Columns.Add(column2_2);

            DataGridViewTextBoxColumn column2_3 = new DataGridViewTextBoxColumn();
            column2_3.HeaderText = "Migrated items";
            column2_3.Width = 100;
            dataGridView2.Columns.Add(column2_3);

            DataGridViewTextBoxColumn column2_4 = new DataGridViewTextBoxColumn();
            column2_4.HeaderText = "Filtered items";
            column2_4.Width = 100;
            dataGridView2.Columns.Add(column2_4);

            DataGridViewTextBoxColumn column2_5 = new DataGridViewTextBoxColumn();
            column2_5.HeaderText = "Failed item";
            column2_5.Width = 100;
            dataGridView2.Columns.Add(column2_5);

            DataGridViewTextBoxColumn column2_6 = new DataGridViewTextBoxColumn();
            column2_6.HeaderText = "Already migrated items";
            column2_6.Width = 150;
            dataGridView2.Columns.Add(column2_6);

            Sample.DataGridViewProgressColumn myCol1 = new Sample.DataGridViewProgressColumn();
            myCol1.HeaderText = "Migration Progress";
            myCol1.Width = 100;
            dataGridView2.Columns.Add(myCol1);

            DataGridViewTextBoxColumn column2_8 = new DataGridViewTextBoxColumn();
            column2_8.HeaderText = "Failed reason";
            column2_8.Width = 200;
            dataGridView2.Columns.Add(column2_8);

            dataGridView2.BorderStyle = BorderStyle.None;
            dataGridView2.RowHeadersVisible = false;
            dataGridView2.ColumnHeadersDefaultCellStyle.Padding = new Padding(0, 0, 0, 0);
            dataGridView2.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridView2.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;

            dataGridView2.ColumnHeadersHeight = 28; // Set the desired height

            dataGridView2.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            dataGridView2.EnableHeadersVisualStyles = false;
            dataGridView2.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridView2.CellPainting += dataGridView1_CellPainting;
            dataGridView1.DefaultCellStyle.SelectionForeColor = Color.FromArgb(70, 70, 70);
            dataGridView2.DefaultCellStyle.SelectionForeColor = Color.FromArgb(70, 70, 70);

            // This runs after all eight columns are added, so it overrides the Automatic and
            // Programmatic modes assigned earlier.
            foreach (DataGridViewColumn col in dataGridView2.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // On resize, the last column takes the space left after the other columns plus a
            // 20-pixel margin, but never less than 200. For example, the first seven widths sum to
            // 850; at a client width of 1200 the last column becomes 1200-850-20 = 330, while at
            // 900 it stays at 200 and the horizontal scrollbar appears.
            dataGridView2.Resize += (s, args) =>
            {
                if (dataGridView2.Columns.Count == 0)
                    return;

                int sum = 0;
                for (int i = 0; i < dataGridView2.Columns.Count - 1; i++)
                    sum += dataGridView2.Columns[i].Width;

                dataGridView2.Columns[dataGridView2.Columns.Count - 1].Width = Math.Max(200, dataGridView2.ClientSize.Width - sum - 20);
            };

            // The job list columns are added only when the grid has none, so any columns it
            // already has are left as they are. Column 0 holds the status image and column 1 holds
            // the job name, which the stop handler reads by index.
            if (dataGridViewJob.Columns.Count == 0)
            {
                // Image column
                var imgCol = new DataGridViewImageColumn
                {
                    Name = "bmp",
                    FillWeight = 20
                };
                dataGridViewJob.Columns.Add(imgCol);

                // Job name column
                var nameCol = new DataGridViewTextBoxColumn
                {
                    Name = "JobNameCol",
                    FillWeight = 80,
                    Width = 10
                };
                dataGridViewJob.Columns.Add(nameCol);
            }
            // Optional: Hide headers, prevent adding/deleting, etc.
            dataGridViewJob.ColumnHeadersVisible = false;
            dataGridViewJob.RowHeadersVisible = false;
            dataGridViewJob.ReadOnly = true;
            dataGridViewJob.AllowUserToAddRows = false;
            dataGridViewJob.AllowUserToDeleteRows = false;
            dataGridViewJob.AllowUserToResizeRows = false;
            dataGridViewJob.AllowUserToResizeColumns = false;
            dataGridViewJob.AllowUserToOrderColumns = false;
            dataGridViewJob.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridViewJob.DefaultCellStyle.BackColor = Color.White;
            dataGridViewJob.BorderStyle = BorderStyle.None;
            // With Fill mode the 20/80 FillWeight values split the width between the image and the
            // name, and the Width of 10 set on the name column only acts as a starting value.
            dataGridViewJob.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;

            dataGridViewJob.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridViewJob.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;

            // Make rows taller
            dataGridViewJob.RowTemplate.Height = 56;

            // Populate from DB
            var jobs = LoadAllJobsIntoGrid();

            // With at least one job, the first row becomes the current job: its name selects the
            // job id, saved jobs are restored and their details loaded, in that order.
            if (jobs.Count > 0)
            {
                JobCount = jobs.Count;


                // Use the job in the first row
                currentjobName = dataGridViewJob.Rows[0].Cells["JobNameCol"].Value.ToString();
                GlobalApp.mCurrentJob.CurrentJobId = GetJobIdFromJobInfo(currentjobName); 

                RestoreJobs(currentjobName);
                GetJobDetailsByJobInfo(currentjobName);
                // The label is cleared first, so the result is, for a job named A, "Job progress:
                // (A)", with job_name taken from GlobalApp.mCurrentJob after the calls above.
                label1.Text = "";
                label1.Text = "Job progress: " + label1.Text + " (" + GlobalApp.mCurrentJob.job_name + ")";
                // No job is running yet at load time, so Pause starts disabled.
                PauseButton.Enabled = false;
            }
            else
            {
                // With no saved jobs, only New stays usable, since Edit, Delete, Start and Pause
                // all need a selected job.
                EditButton.Enabled = false;
                DeleteButton.Enabled = false;
                StartButton.Enabled = false;
                PauseButton.Enabled = false;
            }
            // New is clicked on every load, after the job setup above, whether or not jobs exist.
            NewButton.PerformClick();

            // Add tooltips
            toolTip.SetToolTip(pictureBox3, "Save mailbox migration report");
            toolTip.SetToolTip(pictureBox4, "Save folder migration report");
            // Credentials are read only outside demo mode. Any exception while opening the key,
            // reading it or decrypting is logged, and loading goes on without credentials.
            if (!GlobalApp.bDemo)
            {
                try
                {
                    // The key under HKLM is opened with write access even though it is only read
                    // here.
                    RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(GlobalApp.subkey, true);
                    if (registryKey != null)
                    {
                        object _user = registryKey.GetValue("user");
                        object _pass = registryKey.GetValue("pass");
                        object autoLogin = registryKey.GetValue("autologin");
                        registryKey.Close();
                        if (_user != null)
                        {                        
                            // The user name is decrypted whenever the value exists, but the
                            // password only when it is non-empty, so an empty stored password
                            // leaves GlobalApp._authPass unchanged.
                            GlobalApp._authUser = AesGcmEncryption.Decrypt(_user.ToString(), GlobalApp.encryptionKey);
                        }
                        if (_pass != null && _pass.ToString() != "")
                        {
                           GlobalApp._authPass = AesGcmEncryption.Decrypt(_pass.ToString(), GlobalApp.encryptionKey);
                        }
                        // Auto-login runs only when the stored value is exactly "1". It is
                        // awaited, so the log lines around it show when the login attempt started
                        // and ended.
                        if (autoLogin.ToString() == "1")
                        {
                            LogManager.Logs("Activation First");
                            await AutoLogIn();
                            LogManager.Logs("Activation Last");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logs("Error Read User & Pass Registry:  " + ex.Message);
                }
            }
            // Sets the Action column editable again after the awaited login, once loading has
            // finished.
            actionColumn.ReadOnly = false;
        }

        /// <summary>
        /// Logs in to the licence service with the credentials Form1_Load placed in GlobalApp. On
        /// success it relabels SubLoginButton as Logout; a rejected login or an exception is only
        /// logged, so the form stays usable either way. Because it is awaited from the load handler
        /// on the UI thread, the button update runs back on that thread.
        /// </summary>
        public async Task AutoLogIn()
        {
            LicenseManager licenseManager = new LicenseManager(new ApiHelper());
            try
            {
                var response = await licenseManager.LoginAsync(GlobalApp._authUser, GlobalApp._authPass);

                if (response.Success)
                {
                    LogManager.Logs($"Cloud auto-login completed successfully for UserID: {GlobalApp._authUser}");
                    SubLoginButton.Text = "Logout";
                }
                else
                {
                    LogManager.Logs($"Error(AutoLogIn1): {response.Message}");
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs("Error(AutoLogIn2): " + ex.Message);
            }
        }

        private void Panel1_Paint(object sender, PaintEventArgs e)
        {
            using (Pen pen = new Pen(Color.FromArgb(200, 200, 200)))
            {
                var ctrl = sender as Control;
                // One pixel is taken off width and height because DrawRectangle covers width+1 by
                // height+1 pixels; without it the right and bottom edges would fall outside the
                // panel.
                e.Graphics.DrawRectangle(pen, 0, 0, ctrl.Width - 1, ctrl.Height - 1);
            }
        }
        private void dataGridView1_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only data cells are custom-painted; header cells (row or column index -1) keep the
            // default painting.
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // The background and content are painted first, so the lines drawn next sit on top
                // of them.
                e.PaintBackground(e.ClipBounds, true);
                e.PaintContent(e.ClipBounds);
                using (Pen pen = new Pen(Color.FromArgb(240, 240, 240), 0.5f))
                {
                    // Draws the cell's right edge and bottom edge in light grey, giving each cell
                    // a thin border on those two sides.
                    e.Graphics.DrawLine(pen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom);
                    e.Graphics.DrawLine(pen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right, e.CellBounds.Bottom - 1);
                }
                // Handled stops the grid from painting the cell again over the custom lines.
                e.Handled = true;
            }
        }

        // ======================================================================
        // STOP THE JOB
        // ----------------------------------------------------------------------
        private void StopButton_Click(object sender, EventArgs e)
        {
            Progress.WaitWndFun waitWindow = new Progress.WaitWndFun();
            // The first mapping's mailbox type decides the path: a PST export asks for
            // confirmation first, while any other type stops at once.
            if (jobform.mappingList[0].MailboxType == "PST")
            {
                StartStop stopDialog = new StartStop(1, "Stop job " + "\"" + GlobalApp.mCurrentJob.job_name + "\"", "You are exporting to PST, If you stop the 'process' then new PST's will be created for all the files.");

                DialogResult dlgResult = stopDialog.ShowDialog(this);
                // Only Yes or OK set the stop flag; No or Cancel leave it as it was, and the
                // dialog is disposed in both cases.
                if (dlgResult == System.Windows.Forms.DialogResult.Yes || dlgResult == System.Windows.Forms.DialogResult.OK)
                {
                    GlobalApp.stopThread = true;
                }
                else if (dlgResult == System.Windows.Forms.DialogResult.No || dlgResult == System.Windows.Forms.DialogResult.Cancel)
                {
                    stopDialog.Close();
                }
                stopDialog.Dispose();

                // The stop work below runs only when the flag is set, so a declined dialog leaves
                // the job running and the buttons untouched.
                if (GlobalApp.stopThread == true)
                {
                    GlobalApp.sLoadingFormTitle = "Please wait...";
                    GlobalApp.sLoadingFormText = "Wait while stopping the job '" + GlobalApp.mCurrentJob.job_name + "'";
                    waitWindow.Show(this);

                    // The wait lasts numMaxThread seconds plus one more, all on the UI thread; for
                    // example, a numMaxThread of 4 keeps the wait window up for about 5 seconds.
                    for (int i = 0; i < numMaxThread; i++)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    System.Threading.Thread.Sleep(1000);
                    waitWindow.Close();

                    // The job is marked as no longer running only after the wait, before the job
                    // list and buttons are updated.
                    GlobalApp.isjobRunning = false;
                    for (int i = 0; i < dataGridViewJob.Rows.Count; i++)
                    {
                        // Rows are matched by the job name in column 1, and every matching row
                        // gets the partial image and tooltip in column 0.
                        if (dataGridViewJob.Rows[i].Cells[1].Value.ToString() == GlobalApp.mCurrentJob.job_name)
                        {
                            dataGridViewJob.Rows[i].Cells[0].Value = QuavaVex.Properties.Resources.partial;
                            dataGridViewJob.Rows[i].Cells[0].ToolTipText = "Partially migrated";
                        }
                    }
                    // Refresh repaints each button immediately rather than waiting for the next
                    // paint cycle.
                    StopButton.Hide();
                    StopButton.Refresh();
                    StartButton.Show();
                    StartButton.Refresh();
                    // New, Edit and Delete are enabled again now that no job is running.
                    NewButton.Enabled = true;
                    EditButton.Enabled = true;
                    DeleteButton.Enabled = true;
                }
            }
            else
            {
                // Without the PST prompt, the flag is set at once and the same wait, row marking
                // and button swap follow as in the PST branch.
                GlobalApp.stopThread = true;
                GlobalApp.sLoadingFormTitle = "Please wait...";
                GlobalApp.sLoadingFormText = "Wait while stopping the job '" + GlobalApp.mCurrentJob.job_name + "'";
                waitWindow.Show(this);

                // The same numMaxThread+1 second wait as the PST branch, also on the UI thread.
                for (int i = 0; i < numMaxThread; i++)
                {
                    System.Threading.Thread.Sleep(1000);
                }

                System.Threading.Thread.Sleep(1000);
                waitWindow.Close();

                GlobalApp.isjobRunning = false;
                for (int i = 0; i < dataGridViewJob.Rows.Count; i++)
                {
                    // Matches the job by name in column 1 and marks it partially migrated, the
                    // same as the PST branch.
                    if (dataGridViewJob.Rows[i].Cells[1].Value.ToString() == GlobalApp.mCurrentJob.job_name)
                    {
                        dataGridViewJob.Rows[i].Cells[0].Value = QuavaVex.Properties.Resources.partial; 
                        dataGridViewJob.Rows[i].Cells[0].ToolTipText = "Partially migrated";
                    }
                }
                StopButton.Hide();
                StopButton.Refresh();
                StartButton.Show();
                StartButton.Refresh();
                NewButton.Enabled = true;
                EditButton.Enabled = true;
                DeleteButton.Enabled = true;
            }
        }
    }
}
