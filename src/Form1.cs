/*
 * Main window of a mailbox migration tool. It runs the top tab bar and the job toolbar, lists jobs
 * in dataGridViewJob, and shows each mapped mailbox with a Migrate / Don't migrate choice in
 * dataGridView1. It keeps folder-level progress rows in dataGridView2, which it exports as an HTML
 * report. Job state is spread over GlobalApp statics (mCurrentJob, isjobRunning), the shared
 * JobForm's mappingList and the DatabaseClass store, and the handlers here read and update all
 * three. Pausing works through pauseEvent, and the four tab handlers swap which button group is
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using HTMLReportEngine;
using Aspose.Email.Storage.Pst;
using Microsoft.Exchange.WebServices.Data;
using static QuavaVex.GlobalApp;
using QuavaVex.Properties;


namespace QuavaVex
{
    public partial class Form1 : Form
    {
        private Connection Connection2;
        /// <summary>
        /// One JobForm instance lives as long as the form. Edit shows it modally, and its
        /// mappingList is what the property grid, the Action choice and the delete reset read.
        /// </summary>
        JobForm jobform = new JobForm();
        /// <summary>
        /// Built in the constructor with this form passed in; its dbPath is the path handed to
        /// DeleteJob and UpdateMigrationStatusWithJobId.
        /// </summary>
        private DatabaseClass nDatabaseClass;
        private string sourcefile = "";
        private string target = "";
        private string mailboxtype = "";
        private string m_PstName = "";
        private string m_outputPSPath = "";
        private string m_tempPath = "";
        /// <summary>
        /// Default bounds of the date range; Date starts equal to endDate.
        /// </summary>
        private DateTime startDate = new DateTime(2010, 1, 1);
        private DateTime endDate = new DateTime(2024, 12, 31);
        private DateTime Date = new DateTime(2024, 12, 31);
        public FolderId parentFolderId;
        FolderInfo LastFolder;
        private int nTotalCount = 0;
        private string FinalFolderPath = "";
        int numMaxThread;
        Thread[] oThreadArray;
        int currentJobId;
        string[] ThreadArray;
        string currentjobName = "";
        /// <summary>
        /// Created signaled, so any wait on it returns at once until PauseButton_Click calls Reset;
        /// Set lets waits pass again.
        /// </summary>
        private System.Threading.ManualResetEventSlim pauseEvent = new ManualResetEventSlim(true);
        private int maxLength = 125; // Set the maximum length as needed
        int flag = 0;
        int temp = 0;
        DateTime now;
        int counter = 0;
        int JobCount;
        /// <summary>
        /// One ToolTip serves every hover handler, so each handler sets ToolTipTitle before calling
        /// Show; a title stays until the next handler replaces it.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip = new System.Windows.Forms.ToolTip();
        /// <summary>
        /// Tracks pauseEvent: PauseButton_Click sets it true when it calls Reset and false when it
        /// calls Set, and flips the button caption with it.
        /// </summary>
        private bool isPaused = false;
        private Size originalSize;
        private Point originalLocation;
        /// <summary>
        /// Keyed by string, with rowStatusLock as the lock object paired with it.
        /// </summary>
        private Dictionary<string, RowMigrationInfo> rowStatus = new Dictionary<string, RowMigrationInfo>();
        private object rowStatusLock = new object();
        /// <summary>
        /// Set to 0 by DeleteButton_Click before the confirmation dialog opens; being public, code
        /// outside this form can read or set it.
        /// </summary>
        public int bDeleteflag;
        private string selectedFolderViewSource;

        Panel panelWithBorder = new Panel();

        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private Button JobButton;
        private Button HelpButton;
        private Button BuyNowButton;
        private Button LoginButton;
        private Panel panel2;
        private Button NewButton;
        private Button EditButton;
        private Button DeleteButton;
        private Button StartButton;
        private Panel verticalLine;
        private Button PauseButton;
        private Button SubHelpButton;
        private Button KnowledgeBaseButton;
        private Button SupportButton;
        private Button AboutButton;
        private Button SubBuyNowButton;
        private Button SubLoginButton;
        private PictureBox pictureBox1;
        private SplitContainer splitContainerForm;
        private DataGridView dataGridViewJob;
        private SplitContainer splitContainerBottom;
        private SplitContainer splitContainerLast;
        private Label DatagridView2label;
        private DataGridView dataGridView2;
        private DataGridView dataGridView1;
        private PictureBox pictureBox3;
        private Label label1;
        private PictureBox pictureBox4;
        private Label JobSummaryLabel;
        private PropertyGrid propertyGrid1;
        private Button StopButton;
        private Button buttonRegister;


        /// <summary>
        /// Builds the form in the Job tab state. The Job tab gets the selected color and every
        /// help, buy, login and register sub-button is hidden, so only the job toolbar shows.
        /// DatabaseClass receives this form after InitializeComponent has created its controls.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            JobButton.BackColor = Color.FromArgb(37, 78, 151);
            nDatabaseClass = new DatabaseClass(this);
            KnowledgeBaseButton.Hide();
            SupportButton.Hide();
            AboutButton.Hide();
            SubBuyNowButton.Hide();
            SubLoginButton.Hide();
            buttonRegister.Hide();

            Connection2 = new Connection();

            StopButton.Hide();

            SubLoginButton.Hide();
            SubBuyNowButton.Hide();
            SubHelpButton.Hide();

            // Handlers are attached in code here; each Paint handler redraws its button's caption
            // whenever that button is disabled.
            NewButton.Click += new EventHandler(NewButton_Click);
            LoginButton.Click += new EventHandler(OnClickLogin);

            this.Load += Form1_Load;
            this.FormClosing += Form1_FormClosing;
            SubLoginButton.Click += SubLoginButton_Click;
            StartButton.Click += new EventHandler(StartButton_Click);
            
            dataGridView1.CellContentClick += new DataGridViewCellEventHandler(dataGridView1_CellContentClick);
            JobButton.Click += OnClickJob;
            HelpButton.Click += OnClickHelpButton;
            BuyNowButton.Click += OnClickBuyNow;
            AboutButton.Click += AboutButton_Click;
            dataGridViewJob.CellClick += dataGridViewJob_CellClick;
            StopButton.Click += StopButton_Click;
            PauseButton.Click += PauseButton_Click;

            PauseButton.Paint += PauseButton_Paint;
            NewButton.Paint += NewButton_Paint;
            EditButton.Paint += EditButton_Paint;
            DeleteButton.Paint += DeleteButton_Paint;
            StopButton.Paint += StopButton_Paint;
            StartButton.Paint += StartButton_Paint;

            pictureBox3.Click += PictureBox3_Click;
            pictureBox4.Click += PictureBox4_Click;
            SubHelpButton.Click += SubHelpButton_Click;
            KnowledgeBaseButton.Click += KnowledgeBaseButton_Click;
            SupportButton.Click += SupportButton_Click;

            SubBuyNowButton.Click += SubBuyNowButton_Click;
            buttonRegister.Click += ButtonRegister_Click;
            EditButton.Click += EditButton_Click;
            DeleteButton.Click += DeleteButton_Click;

            dataGridViewJob.CellMouseEnter += DataGridViewJob_CellMouseEnter;

            pictureBox4.MouseClick += PictureBox4_MouseClick;

            dataGridView1.CellBeginEdit += DataGridView1_CellBeginEdit;

            // Timings are in milliseconds: a tip appears after 500, hides after 5000 and waits 200
            // between tips. ShowAlways keeps tips working when the form is not active, and the
            // Export title is replaced by each hover handler.
            toolTip.AutoPopDelay = 5000;
            toolTip.InitialDelay = 500;
            toolTip.ReshowDelay = 200;
            toolTip.ShowAlways = true;
            toolTip.ToolTipTitle = "Export";

            // The window icon is taken from the icon embedded in the running executable.
            this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
           
            this.WindowState = FormWindowState.Maximized;
            // Starts with an empty current job; handlers throughout the form read
            // GlobalApp.mCurrentJob.job_name.
            GlobalApp.mCurrentJob = new structjob();
                        
            dataGridViewJob.ShowCellToolTips = true;

        }

        /// <summary>
        /// Cancels editing of the Action column while GlobalApp.isjobRunning is true, so a
        /// mailbox's Migrate / Don't migrate choice cannot change during a run; other columns stay
        /// editable.
        /// </summary>
        private void DataGridView1_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (dataGridView1.Columns[e.ColumnIndex].Name == "Action" && GlobalApp.isjobRunning == true)
            {
                e.Cancel = true; // Prevent entering edit mode
            }
        }

        /// <summary>
        /// Exports dataGridView2 as an HTML report on a left click. The user picks a folder in
        /// SaveReport, the file name gets a timestamp, eight fields are declared and
        /// HTMLReportEngine writes the grid's rows. Any exception, including one from saving or
        /// opening the file, is logged rather than shown.
        /// </summary>
        private void PictureBox4_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Left)
                {
                    SaveReport saveReport = new SaveReport("Export mailbox migration report");
                    if (saveReport.ShowDialog() == DialogResult.OK)
                    {
                        // After OK, strpath holds the chosen folder, to which the file name is
                        // appended below.
                        string reportPath = saveReport.strpath;
                        // Dropping a trailing backslash keeps the join below to one separator: a
                        // chosen D:\out\ becomes D:\out, then D:\out\JobMigrationReport_....htm.
                        reportPath = reportPath.TrimEnd('\\');
                        // Example name: JobMigrationReport_03072024_141530.htm. The HH format is a
                        // 24 hour clock, so exports twelve hours apart get different names.
                        reportPath = reportPath + "\\JobMigrationReport_" + (DateTime.Now.ToString("MMddyyyy_HHmmss")) + ".htm";
                        HTMLReportEngine.Report report = new HTMLReportEngine.Report();
                        // The report rows come from dataGridView2, so an empty one has nothing to save.
                        if (dataGridView2.RowCount == 0)
                        {
                            MessageForm msgform = new MessageForm(1, "Save job status", "There is no job in progress to save status log.");
                            msgform.ShowDialog();
                            return;
                        }
                        // The title carries the current job's name. Each Field is added with the
                        // same text twice, a width and the color 240,240,240, and widths run from
                        // 40 for progress to 200 for the failure reason.
                        report.ReportTitle = "Mailbox migration progress: " + GlobalApp.mCurrentJob.job_name;
                        report.ReportFields.Add(
                            new HTMLReportEngine.Field("Folder path", "Folder path", 140,
                            Color.FromArgb(240, 240, 240)));
                        report.ReportFields.Add(new HTMLReportEngine.Field("Total items", "Total items", 50,
                            Color.FromArgb(240, 240, 240)));
                        report.ReportFields.Add(new HTMLReportEngine.Field("Migrated items", "Migrated items", 50,
                            Color.FromArgb(240, 240, 240)));
                        report.ReportFields.Add(new HTMLReportEngine.Field("Filtered items", "Filtered items", 50,
                            Color.FromArgb(240, 240, 240)));
                        report.ReportFields.Add(new HTMLReportEngine.Field("Failed items", "Failed items", 50,
                            Color.FromArgb(240, 240, 240)));
                        report.ReportFields.Add(new HTMLReportEngine.Field("Already migrated items", "Already migrated items", 50,
                            Color.FromArgb(240, 240, 240)));
                        report.ReportFields.Add(new HTMLReportEngine.Field("Migration progress", "Migration progress", 40,
                             Color.FromArgb(240, 240, 240)));
                        report.ReportFields.Add(new HTMLReportEngine.Field("Failed reason", "Failed reason", 200,
                            Color.FromArgb(240, 240, 240)));
                        report.SaveReport(dataGridView2, reportPath);
                        // IsOpen is the dialog's open-after-save choice; Process.Start on the .htm
                        // path opens it with the program associated with that file type.
                        if (saveReport.IsOpen)
                        {
                            System.Diagnostics.Process.Start(reportPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// Runs after the button's own drawing. When the button is disabled it draws the caption
        /// again in LightSlateGray, centered. Example: a 100 px wide button with a 40 px caption
        /// gets x = (100 - 40) / 2 = 30, and the height is centered the same way.
        /// </summary>
        private void StartButton_Paint(object sender, PaintEventArgs e)
        {
            if (!StartButton.Enabled)
            {
                using (Brush brush = new SolidBrush(Color.LightSlateGray))
                {
                    e.Graphics.DrawString(StartButton.Text, StartButton.Font, brush,
                        (StartButton.Width - e.Graphics.MeasureString(StartButton.Text, StartButton.Font).Width) / 2,
                        (StartButton.Height - e.Graphics.MeasureString(StartButton.Text, StartButton.Font).Height) / 2);
                }
            }
        }

        /// <summary>
        /// Sets the job grid's tooltip when the pointer enters a cell of the bmp column; header
        /// cells with index -1 are skipped. The status is found by comparing the cell value with
        /// each Resources image using == on object, which is reference equality. When none matches,
        /// the text stays empty.
        /// </summary>
        private void DataGridViewJob_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && dataGridViewJob.Columns[e.ColumnIndex].Name == "bmp")
                {
                    object cellValue = dataGridViewJob.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;

                    string tooltipText = "";

                    if (cellValue == Resources.notstart)
                    {
                        tooltipText = "Not Started";
                    }
                    else if (cellValue == Resources.start)
                    {
                        tooltipText = "In Progress";
                    }
                    else if (cellValue == Resources.finish)
                    {
                        tooltipText = "Completed";
                    }
                    else if (cellValue == Resources.partial)
                    {
                        tooltipText = "Partially completed";
                    }
                    // The tip is set on the whole grid, not on the cell, so its text changes as
                    // the pointer moves between rows.
                    toolTip.SetToolTip(dataGridViewJob, tooltipText);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Deletes the current job after a confirmation dialog, and refuses with a message while a
        /// job is running. After the database delete, matching rows leave the job list and the
        /// first remaining job becomes current.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (GlobalApp.isjobRunning == true)
                {
                    MessageForm msgform = new MessageForm(1, GlobalApp.sProductName,
                        "Stop the currently running job to delete.");
                    msgform.ShowDialog();
                    return;
                }
                bDeleteflag = 0;
                // The job name appears in both the dialog title and its text; only a Yes result
                // goes on to delete.
                StartStop confirmDialog = new StartStop(1, "Delete job - '" + GlobalApp.mCurrentJob.job_name + "'", "You are about to permanently delete job '" + GlobalApp.mCurrentJob.job_name + "'. This operation cannot be reverted.\r\n\r\nAre you sure you want to proceed?");

                if (confirmDialog.ShowDialog() == DialogResult.Yes)
                {
                    {
                        // The database delete comes first, so if DeleteJob throws, the grid code
                        // is skipped, the list stays as it was and the exception is logged.
                        nDatabaseClass.DeleteJob(nDatabaseClass.dbPath, GlobalApp.mCurrentJob.job_name);

                        if (dataGridViewJob.Rows.Count > 0)
                        {
                            // Only the deleted job's row leaves the list; the others stay.
                            for (int i = dataGridViewJob.Rows.Count - 1; i >= 0; i--)
                            {
                                // The ?. turns a null cell value into null, so an empty name cell
                                // never matches the job name.
                                if (dataGridViewJob.Rows[i].Cells["JobNameCol"].Value?.ToString() == GlobalApp.mCurrentJob.job_name)
                                    dataGridViewJob.Rows.RemoveAt(i);
                            }
                            dataGridViewJob.Refresh();
                            if (dataGridViewJob.Rows.Count > 0)
                            {
                                // The first remaining row becomes the current job. Its name is
                                // passed to RestoreJobs and GetJobDetailsByJobInfo, then the
                                // property grid is filled from jobform.mappingList.
                                GlobalApp.mCurrentJob.job_name = dataGridViewJob.Rows[0].Cells["JobNameCol"].Value.ToString();
                                RestoreJobs(GlobalApp.mCurrentJob.job_name);
                                GetJobDetailsByJobInfo(GlobalApp.mCurrentJob.job_name);
                                UpdatePropertyGrid(jobform.mappingList);
                                // With no mappings, both mailbox grids are cleared, the job
                                // actions are disabled and the two labels return to their default
                                // captions. When no job rows remain at all, this reset is not
                                // reached.
                                if (jobform.mappingList.Count == 0)
                                {
                                    dataGridView1.Rows.Clear();
                                    dataGridView2.Rows.Clear();
                                    StartButton.Enabled = false;
                                    EditButton.Enabled = false;
                                    PauseButton.Enabled = false;
                                    DeleteButton.Enabled = false;
                                    this.label1.Text = "";
                                    this.label1.Text = "Job progress";
                                    this.DatagridView2label.Text = "";
                                    this.DatagridView2label.Text = "Mailbox progress";
                                }
                            }
                        }
                    
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }
        /// <summary>
        /// Hover handlers set a title and a text on the shared toolTip and show it beside their own
        /// button.
        /// </summary>
        private void NewButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "New job";
            toolTip.Show("Create a new migration job.", NewButton);
        }
        private void EditButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Edit job";
            toolTip.Show("Edit the selected job.", EditButton);
        }
        private void DeleteButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Delete job";
            toolTip.Show("Delete the selected job.", DeleteButton);
        }
        private void StartButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Start job";
            toolTip.Show("Start the selected job and the migration process of\nmapped mailboxes. If the job was paused, the\nprogram will pick up from where it left off.", StartButton);
        }
        private void StopButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Stop job";
            toolTip.Show("Stop the selected job.", StopButton);
        }
        /// <summary>
        /// The tip follows the caption that PauseButton_Click switches between Pause and Resume,
        /// and any other caption shows nothing. Refresh repaints the button, so a disabled button's
        /// gray caption is drawn again.
        /// </summary>
        private void PauseButton_MouseHover(object sender, EventArgs e)
        {
            if (PauseButton.Text == "Pause")
            {
                toolTip.ToolTipTitle = "Pause job";
                toolTip.Show("Pause the selected job.", PauseButton);
            }
            else if (PauseButton.Text == "Resume")
            {
                toolTip.ToolTipTitle = "Resume job";
                toolTip.Show("Resume the selected job.", PauseButton);
            }
            PauseButton.Refresh();
        }
        private void AboutButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "About";
            toolTip.Show("About " + GlobalApp.sProductName, AboutButton);
        }
        /// <summary>
        /// The Login or Logout wording follows SubLoginButton.Text, which OnClickLogin sets from
        /// GlobalApp._authToken.
        /// </summary>
        private void SubLoginButton_MouseHover(object sender, EventArgs e)
        {
            if (SubLoginButton.Text == "Login")
            {
                toolTip.ToolTipTitle = "Login";
                toolTip.Show("Login to licensing server", SubLoginButton);
            }
            else
            {
                toolTip.ToolTipTitle = "Logout";
                toolTip.Show("Logout to licensing server", SubLoginButton);
            }
        }
        private void SubBuyNowButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Buy Now";
            toolTip.Show("Buy Now " + GlobalApp.sProductName, SubBuyNowButton);
        }
        private void SubHelpButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Help";
            toolTip.Show("Help " + GlobalApp.sProductName, SubHelpButton);
        }
        private void KnowledgeBaseButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Knowledgebase";
            toolTip.Show("Knowledgebase " + GlobalApp.sProductName, KnowledgeBaseButton);
        }
        private void SupportButton_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Support";
            toolTip.Show("Support " + GlobalApp.sProductName, SupportButton);
        }
        private void buttonRegister_MouseHover(object sender, EventArgs e)
        {
            toolTip.ToolTipTitle = "Register";
            toolTip.Show("Register to licensing server", buttonRegister);
        }
        /// <summary>
        /// Opens the shared JobForm modally with beditButtonFlag set to 1. ShowDialog blocks, so
        /// the property grid is refreshed from mappingList only after the dialog closes.
        /// </summary>
        private void EditButton_Click(object sender, EventArgs e)
        {
            try
            {
                jobform.beditButtonFlag = 1;
                jobform.ShowDialog();
                UpdatePropertyGrid(jobform.mappingList);
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }
        /// <summary>
        /// Opens the purchase page in the default browser, the same address SubBuyNowButton_Click
        /// opens; a failure to start it is logged.
        /// </summary>
        private void ButtonRegister_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/store/mail-tools/buy-now.php");
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }
        private void SubBuyNowButton_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/store/mail-tools/buy-now.php");
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }
        /// <summary>
        /// The support, knowledge base and help buttons each open a fixed web page the same way,
        /// logging any failure to start the browser.
        /// </summary>
        private void SupportButton_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/support/");
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }
        private void KnowledgeBaseButton_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/support/kb/");
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }
        private void SubHelpButton_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.vendor.example/help/mail-tool-about.html");
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// A combo cell keeps a new selection uncommitted until the cell loses focus. Committing as
        /// soon as the cell turns dirty stores the choice right after the user selects it.
        /// </summary>
        private void DataGridView1_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridView1.IsCurrentCellDirty)
            {
                dataGridView1.CommitEdit(DataGridViewDataErrorContexts.Commit);
                StoreMigrationChoice();
            }
        }

        /// <summary>
        /// Mono raises no CurrentCellDirtyStateChanged for the Action combo: the choice comes in
        /// CellValueChanged when the edit ends, while the cell is still in edit mode (rows added or
        /// set by the program are not). The empty value of the edit's first click is no choice.
        /// </summary>
        private void DataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Mono.Runtime resolves only under Mono, so on .NET this handler does nothing and the
            // dirty-state handler alone stores the choice, never twice. Column 0 is the Action
            // column, the same Cells[0] that StoreMigrationChoice reads.
            object choice = dataGridView1.CurrentCell?.Value;
            if (Type.GetType("Mono.Runtime") != null && e.ColumnIndex == 0 && dataGridView1.IsCurrentCellInEditMode && (Equals(choice, "Migrate") || Equals(choice, "Don't migrate")))
                StoreMigrationChoice();
        }

        /// <summary>Stores the current row's Action choice in the database and the in-memory mapping.</summary>
        private void StoreMigrationChoice()
        {
            try
            {
                // Column 0 holds the Action combo and column 1 the source path that identifies the
                // mailbox. If column 0 is not a combo cell the cast throws, and the catch below
                // ignores the exception.
                DataGridViewComboBoxCell actionCell = (DataGridViewComboBoxCell)dataGridView1.CurrentRow.Cells[0];
                DataGridViewCell sourceCell = dataGridView1.CurrentRow.Cells[1];

                if (actionCell.Value != null)
                {
                    // Migrate is stored as "0"; any other value, including Don't migrate, is
                    // stored as "1", both in the database and in the mapping.
                    if (actionCell.Value.ToString() == "Migrate")
                    {
                        UpdateMigrationStatusWithJobId(nDatabaseClass.dbPath, GlobalApp.mCurrentJob.job_name, sourceCell.Value.ToString(), "0");
                    }
                    else
                    {
                        UpdateMigrationStatusWithJobId(nDatabaseClass.dbPath, GlobalApp.mCurrentJob.job_name, sourceCell.Value.ToString(), "1");
                    }
                    dataGridView1.Invalidate();
                    // Only the first mapping whose SourceFilePath equals the row's source path is
                    // changed; the break stops the loop there.
                    for (int i = 0; i < jobform.mappingList.Count; i++)
                    {
                        JobForm.MailboxMappingRow mapping = jobform.mappingList[i];
                        if (mapping.SourceFilePath == sourceCell.Value.ToString())
                        {
                            if (actionCell.Value.ToString() == "Migrate")
                            {
                                mapping.bMigrationState = "0";
                                break;
                            }
                            else
                            {
                                mapping.bMigrationState = "1";
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Redraws one row with its current values and may be called from any thread. Off the UI
        /// thread it calls itself again through Invoke, which waits until the UI thread has run it.
        /// An out-of-range index, including any index on an empty grid, returns with no change.
        /// </summary>
        private void RefreshRow(DataGridView dgv, int rowIndex)
        {
            // Ensure that the method is invoked on the UI thread
            if (dgv.InvokeRequired)
            {
                dgv.Invoke(new MethodInvoker(() => RefreshRow(dgv, rowIndex)));
                return;
            }

            // Ensure the row index is valid
            if (rowIndex < 0 || rowIndex >= dgv.Rows.Count)
                return;

            // Commit and end any edit mode
            dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            dgv.EndEdit();

            // Invalidate the specific row and refresh the DataGridView
            dgv.InvalidateRow(rowIndex);
            dgv.Refresh();

            // Update all cells in the row to trigger a refresh
            foreach (DataGridViewCell cell in dgv.Rows[rowIndex].Cells)
            {
                // UpdateCellValue makes each cell read its value again and redraw after the commit
                // above.
                dgv.UpdateCellValue(cell.ColumnIndex, rowIndex);
            }
        }

        /// <summary>
        /// Leaving the picture undoes the hover effect of PictureBox3_MouseEnter: the centered
        /// image and the default cursor return.
        /// </summary>
        private void PictureBox3_MouseLeave(object sender, EventArgs e)
        {
            pictureBox3.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBox3.Cursor = Cursors.Default;
        }
        private void PictureBox3_MouseEnter(object sender, EventArgs e)
        {
            // Change the size mode to zoom when hovering
            pictureBox3.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox3.Cursor = Cursors.Hand; // Set the cursor to a hand
        }
        /// <summary>
        /// Sets a fixed 20 by 20 size while the pointer hovers over the picture.
        /// </summary>
        private void PictureBox4_MouseHover(object sender, EventArgs e)
        {
            pictureBox4.Size = new Size(20, 20); // Adjust the size as needed
        }

        private void PictureBox4_Click(object sender, EventArgs e)
        {

        }
        private void PictureBox3_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Toggles pause for the current job. Reset makes any wait on pauseEvent block and Set
        /// releases it, while isPaused, the button caption and the job row's status image follow.
        /// Rows are matched by the job name in column 1, and the image goes in column 0.
        /// </summary>
        private void PauseButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (!isPaused)
                {
                    pauseEvent.Reset(); // Signal the thread to pause
                    PauseButton.Text = "Resume";
                    isPaused = true;

                    // Update the current job's status image while the job is paused
                    for (int i = 0; i < dataGridViewJob.Rows.Count; i++)
                    {

                        // A null name cell throws here; the exception is logged, and the rows
                        // after it keep their image while pauseEvent has already changed.
                        if (dataGridViewJob.Rows[i].Cells[1].Value.ToString() == GlobalApp.mCurrentJob.job_name)
                        { dataGridViewJob.Rows[i].Cells[0].Value = Resources.pause; dataGridViewJob.Rows[i].Cells[0].ToolTipText = "Pause"; }
                    }
                }
                else
                {
                    pauseEvent.Set(); // Signal the thread to resume
                    PauseButton.Text = "Pause";
                    isPaused = false;

                    // Update the current job's status image while the job is running
                    for (int i = 0; i < dataGridViewJob.Rows.Count; i++)
                    {

                        if (dataGridViewJob.Rows[i].Cells[1].Value.ToString() == GlobalApp.mCurrentJob.job_name)
                        { dataGridViewJob.Rows[i].Cells[0].Value = Resources.start; dataGridViewJob.Rows[i].Cells[0].ToolTipText = "Running"; }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs("Exception: " + ex.Message);
            }
        }

        private void DataGridView2_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }
        /// <summary>
        /// Same gray caption redraw as StartButton_Paint, for the Delete button.
        /// </summary>
        private void DeleteButton_Paint(object sender, PaintEventArgs e)
        {
            if (!DeleteButton.Enabled)
            {
                using (Brush brush = new SolidBrush(Color.LightSlateGray))
                {
                    e.Graphics.DrawString(DeleteButton.Text, DeleteButton.Font, brush,
                        (DeleteButton.Width - e.Graphics.MeasureString(DeleteButton.Text, DeleteButton.Font).Width) / 2,
                        (DeleteButton.Height - e.Graphics.MeasureString(DeleteButton.Text, DeleteButton.Font).Height) / 2);
                }
            }
        }
        private void StopButton_Paint(object sender, PaintEventArgs e)
        {
            if (!StopButton.Enabled)
            {
                using (Brush brush = new SolidBrush(Color.LightSlateGray))
                {
                    e.Graphics.DrawString(StopButton.Text, StopButton.Font, brush,
                        (StopButton.Width - e.Graphics.MeasureString(StopButton.Text, StopButton.Font).Width) / 2,
                        (StopButton.Height - e.Graphics.MeasureString(StopButton.Text, StopButton.Font).Height) / 2);
                }
            }
        }
        private void EditButton_Paint(object sender, PaintEventArgs e)
        {
            if (!EditButton.Enabled)
            {
                using (Brush brush = new SolidBrush(Color.LightSlateGray))
                {
                    e.Graphics.DrawString(EditButton.Text, EditButton.Font, brush,
                        (EditButton.Width - e.Graphics.MeasureString(EditButton.Text, EditButton.Font).Width) / 2,
                        (EditButton.Height - e.Graphics.MeasureString(EditButton.Text, EditButton.Font).Height) / 2);
                }
            }
        }
        private void NewButton_Paint(object sender, PaintEventArgs e)
        {
            if (!NewButton.Enabled)
            {
                using (Brush brush = new SolidBrush(Color.LightSlateGray))
                {
                    e.Graphics.DrawString(NewButton.Text, NewButton.Font, brush,
                        (NewButton.Width - e.Graphics.MeasureString(NewButton.Text, NewButton.Font).Width) / 2,
                        (NewButton.Height - e.Graphics.MeasureString(NewButton.Text, NewButton.Font).Height) / 2);
                }
            }
        }
        private void PauseButton_Paint(object sender, PaintEventArgs e)
        {
            if (!PauseButton.Enabled)
            {
                using (Brush brush = new SolidBrush(Color.LightSlateGray))
                {
                    e.Graphics.DrawString(PauseButton.Text, PauseButton.Font, brush,
                        (PauseButton.Width - e.Graphics.MeasureString(PauseButton.Text, PauseButton.Font).Width) / 2,
                        (PauseButton.Height - e.Graphics.MeasureString(PauseButton.Text, PauseButton.Font).Height) / 2);
                }
            }
        }
        /// <summary>
        /// The four tab handlers share one pattern: the clicked tab gets color 37,78,151, the other
        /// three get 0,32,90, and only that tab's button group is shown. The Job tab shows New,
        /// Edit, Delete, Start and Pause with the separator; Stop stays hidden in every tab.
        /// </summary>
        private void OnClickJob(object sender, EventArgs e)
        {
            JobButton.BackColor = Color.FromArgb(37, 78, 151);
            HelpButton.BackColor = Color.FromArgb(00, 32, 90);
            BuyNowButton.BackColor = Color.FromArgb(00, 32, 90);
            LoginButton.BackColor = Color.FromArgb(00, 32, 90);

            NewButton.Show();
            EditButton.Show();
            DeleteButton.Show();
            verticalLine.Show();
            StartButton.Show();
            PauseButton.Show();
            StopButton.Hide();
            StopButton.Refresh();

            SubHelpButton.Hide();
            KnowledgeBaseButton.Hide();
            SupportButton.Hide();
            AboutButton.Hide();
            SubBuyNowButton.Hide();
            SubLoginButton.Hide();
            buttonRegister.Hide();
        }

        /// <summary>
        /// Help tab: shows the help, knowledge base, support and about buttons and hides the rest.
        /// </summary>
        private void OnClickHelpButton(object sender, EventArgs e)
        {
            HelpButton.BackColor = Color.FromArgb(37, 78, 151);
            JobButton.BackColor = Color.FromArgb(00, 32, 90);
            BuyNowButton.BackColor = Color.FromArgb(00, 32, 90);
            LoginButton.BackColor = Color.FromArgb(00, 32, 90);

            SubHelpButton.Show();
            KnowledgeBaseButton.Show();
            SupportButton.Show();
            AboutButton.Show();

            NewButton.Hide();
            EditButton.Hide();
            DeleteButton.Hide();
            verticalLine.Hide();
            StartButton.Hide();
            PauseButton.Hide();
            SubBuyNowButton.Hide();
            SubLoginButton.Hide();
            buttonRegister.Hide();
            StopButton.Hide();
            StopButton.Refresh();
        }

        /// <summary>
        /// Buy Now tab: of the sub-buttons, only SubBuyNowButton is shown.
        /// </summary>
        private void OnClickBuyNow(object sender, EventArgs e)
        {
            BuyNowButton.BackColor = Color.FromArgb(37, 78, 151);
            HelpButton.BackColor = Color.FromArgb(00, 32, 90);
            JobButton.BackColor = Color.FromArgb(00, 32, 90);
            LoginButton.BackColor = Color.FromArgb(00, 32, 90);

            SubBuyNowButton.Show();

            NewButton.Hide();
            EditButton.Hide();
            DeleteButton.Hide();
            verticalLine.Hide();
            StartButton.Hide();
            PauseButton.Hide();
            SubLoginButton.Hide();
            buttonRegister.Hide();
            SubHelpButton.Hide();
            KnowledgeBaseButton.Hide();
            SupportButton.Hide();
            AboutButton.Hide();
            StopButton.Hide();
            StopButton.Refresh();
        }

        /// <summary>
        /// Login tab: shows the login and register buttons. The login caption reads Login when
        /// GlobalApp._authToken is null, empty or whitespace, and Logout otherwise.
        /// </summary>
        private void OnClickLogin(object sender, EventArgs e)
        {

            LoginButton.BackColor = Color.FromArgb(37, 78, 151);
            HelpButton.BackColor = Color.FromArgb(00, 32, 90);
            JobButton.BackColor = Color.FromArgb(00, 32, 90);
            BuyNowButton.BackColor = Color.FromArgb(00, 32, 90);

            SubLoginButton.Show();
            buttonRegister.Show();
            if (string.IsNullOrWhiteSpace(GlobalApp._authToken))
            {
                SubLoginButton.Text = "Login";
            }
            else
            {
                SubLoginButton.Text = "Logout";
            }

            NewButton.Hide();
            EditButton.Hide();
            DeleteButton.Hide();
            verticalLine.Hide();
            StartButton.Hide();
            PauseButton.Hide();
            SubHelpButton.Hide();
            KnowledgeBaseButton.Hide();
            SupportButton.Hide();
            AboutButton.Hide();
            SubBuyNowButton.Hide();
            StopButton.Hide();
            StopButton.Refresh();
        }
        

       

        /// <summary>
        /// These handlers have empty bodies, so raising their events changes nothing.
        /// </summary>
        private void splitContainerBottom_Panel1_Paint(object sender, PaintEventArgs e)
        {

        }
        private void groupBoxJob_Enter(object sender, EventArgs e)
        {

        }
        private void pictureBoxJob_Click(object sender, EventArgs e)
        {

        }

        private void dataGridView2_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }
    }
}
