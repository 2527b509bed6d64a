/*
 * Drives a multi-step wizard that builds a mailbox migration job, with one panel and one side
 * label per step and the counter field giving the step the help button opens. The constructor
 * builds the controls, creates the connection and database helpers around this form, and hooks
 * every control event to its handler. It also caps the date pickers at today, sets up a shared
 * tooltip and starts a fresh GlobalApp.mCurrentJob. Exchange and Microsoft 365 validation is
 * tracked by status flags and status icons. Editing any credential box clears its flag and icon,
 * and mouse-enter handlers rebuild the tooltips from those flags. The global admin login collects
 * app credentials through GlobalApp, connects, and keeps the resulting ExchangeService in
 * _service.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Identity.Client;
using Microsoft.Exchange.WebServices.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using System.Net.Mail;
using System.Threading;
using System.Web;
using Microsoft.Graph;
using Azure.Identity;
using System.Management;
using Microsoft.Graph.Models;
using DataTable = System.Data.DataTable;
using static QuavaVex.Program;

namespace QuavaVex
{
    public partial class JobForm : Form
    {
        /// <summary>
        /// Created in the constructor with this form passed in, right after the connection helper.
        /// </summary>
        private DatabaseClass databaseClass;
        /// <summary>
        /// Step number read by JobFormHelpButton_Click: values 1 to 10 each pick one help page, and
        /// any other value, including the default 0, opens nothing.
        /// </summary>
        private int counter;

        private bool ExMigration;
        private bool M365Migration;
        private string singleselectedfile;
        public string ExEmail;
        public string ExIP;
        public string ExPassword;
        public bool ExAutoDiscoverCheck;
        /// <summary>
        /// Cleared whenever the Exchange IP, email or password text changes;
        /// ExValidateButtonPicBox_MouseEnter reads it to pick the success or the "provide your
        /// credentials" tooltip.
        /// </summary>
        private bool ExConnection_status;

        /// <summary>
        /// Filled from the GlobalApp auto-registration values after the admin login dialog returns
        /// OK, whether or not the connection that follows succeeds.
        /// </summary>
        public string M365Email;
        public string ClientId;
        public string TenantId;
        public string SecretValue;
        /// <summary>
        /// Set true by LoginGlblAdminBtn_Click when a service object comes back, false when it does
        /// not, and cleared by edits to any of the four Microsoft 365 text boxes;
        /// M365ConnPanel_MouseEnter reads it.
        /// </summary>
        private bool M365Connection_status;

        public string job_name;


        public bool Exconn = false;
        public bool M365Conn = false;


        public int maxConcurency;

        /// <summary>
        /// Set true by the global admin login button; the auto and manual registration flags below
        /// are always set as an opposite pair by the two registration radio handlers.
        /// </summary>
        public bool M365GlobalAdminService;
        public bool M365IndividualService;
        public bool M365AutoRegisteration;
        public bool M365MannualRegistration;
        public bool ImportMapUsingCSV;
        public bool CSVImported;

        private System.Collections.Generic.List<string> selectedFiles = new System.Collections.Generic.List<string>();
        private System.Collections.Generic.List<Microsoft.Exchange.WebServices.Data.EmailAddress> allUsers = new System.Collections.Generic.List<Microsoft.Exchange.WebServices.Data.EmailAddress>();

        // Holds the row index currently open in the context menu
        private int _selectedRowIndex = -1;

        // Holds which menu item was clicked
        private string _selectedAction = string.Empty;

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add pairs without a null check.
        /// </summary>
        public List<Tuple<string, string>> Users { get; set; } = new List<Tuple<string, string>>();

        /// <summary>
        /// One ToolTip serves both the help icons and the validation icons; SetToolTip replaces a
        /// control's text, so the mouse-enter handlers can change the message each time they run.
        /// </summary>
        ToolTip toolTip1 = new ToolTip();
        public BindingList<MailboxMappingRow> mappingList;

        public BindingList<MailboxMappingRow> NewmappingList;


        /// <summary>
        /// Built in the constructor with this form; its M365Connection call returns the service
        /// object or null, and gives the reason for a failure through an out parameter.
        /// </summary>
        public Connection connection;

        private bool bTargetMailboxCsv = false;
        private EncryptionHelper EncryptionHelper = new EncryptionHelper();

        /// <summary>
        /// Cleared along with ExConnection_status when the password text changes.
        /// </summary>
        private bool Exvalidate = false;
        public int invalidCsv = 0;


        /// <summary>
        /// Loaded once from the resources when the form is created, so each use shares the same
        /// Image instance.
        /// </summary>
        private readonly System.Drawing.Image validateImage = Properties.Resources.validate;
        private readonly System.Drawing.Image mappedImage = Properties.Resources.mapped;

        public byte beditButtonFlag = 0;

        public int nbackBtnFlag = 0;

        /// <summary>
        /// Holds the Microsoft 365 ExchangeService from the last admin login; set back to null
        /// before each new attempt, so it is null after any failed one.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ExchangeService _service = null;

        /// <summary>
        /// Control fields from here down are created and laid out by InitializeComponent; the
        /// constructor only adds event hookups and settings on top of them.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel CreateJobPanel;
        private System.Windows.Forms.Label CreateJobLabel;
        private System.Windows.Forms.Button JobFormHelpButton;
        private System.Windows.Forms.Button JobFormBackButton;
        private System.Windows.Forms.Button NextButtonJobForm;
        private System.Windows.Forms.Button FinishButtonJobForm;
        private System.Windows.Forms.Button CancelButtonJobForm;
        private System.Windows.Forms.Label SelectSourceLabel;
        private System.Windows.Forms.Label SelectTargetLabel;
        private System.Windows.Forms.Label ConnectTargetLabel;
        private System.Windows.Forms.Label TargetMailboxesLabel;
        private System.Windows.Forms.Label MapMailboxesLabel;
        private System.Windows.Forms.Label DateFilterLabel;
        private System.Windows.Forms.Label FolderFilterLabel;
        private System.Windows.Forms.Label MaxConcurrLabel;
        private System.Windows.Forms.Label SummaryLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.RadioButton SingleorMultipleRadio;
        private System.Windows.Forms.RadioButton CSVOptionRadio;
        private System.Windows.Forms.Button ImportButton;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.LinkLabel TempCSVDownloadLink;
        private System.Windows.Forms.LinkLabel AppRegisterMannualSteps;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel SelectSourcePanel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button SelectFileButton;
        private System.Windows.Forms.Button SelectSourceAddFileBtn;
        private System.Windows.Forms.DataGridView SelectSourcePSTListGrid;
        private System.Windows.Forms.Panel SelectTargetPanel;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.RadioButton PSTTargetRadio;
        private System.Windows.Forms.RadioButton M365TargetRadio;
        private System.Windows.Forms.RadioButton ExchangeTargetRadio;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Panel ExConnPanel;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.CheckBox AutoDiscoverChkbox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox ExIPTextBox;
        private System.Windows.Forms.TextBox MailAddTextBox;
        private System.Windows.Forms.CheckBox ExAdminLoginChkBox;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Button ExValidateButton;
        private System.Windows.Forms.TextBox PassTextBox;
        private System.Windows.Forms.Panel M365ConnPanel;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.RadioButton AutoRegisterRadio;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Button LoginGlblAdminBtn;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Button IndividualLoginM365Btn;
        private System.Windows.Forms.RadioButton MannualRegisterM365Radio;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox M365EmailId;
        private System.Windows.Forms.TextBox M365ClientId;
        private System.Windows.Forms.TextBox M365TenantId;
        private System.Windows.Forms.TextBox M365SecretId;
        private System.Windows.Forms.Button ValidateBtnM365;
        private System.Windows.Forms.Panel MapMailboxPanel;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.TextBox textBox6;
        private System.Windows.Forms.PictureBox SearchpictureBox1;
        private System.Windows.Forms.PictureBox SelectFilepictureBox;
        private System.Windows.Forms.DataGridView OutputPSTGrid;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Panel TargetMailboxPanel;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.DataGridView MailboxListGrid;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.Button LoadTargetMailbxCSVBtn;
        private System.Windows.Forms.Panel FilterPanel;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.RadioButton SpecificfilterRadio;
        private System.Windows.Forms.RadioButton MigrateitemsnotolderthanRadio;
        private System.Windows.Forms.RadioButton MigrateolderthanRadio;
        private System.Windows.Forms.RadioButton FilterMigrateAllRadio;
        private System.Windows.Forms.DateTimePicker dateTimePicker1;
        private System.Windows.Forms.DateTimePicker dateTimePicker4;
        private System.Windows.Forms.DateTimePicker dateTimePicker3;
        private System.Windows.Forms.DateTimePicker dateTimePicker2;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.Panel FolderFilterpanel;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.CheckBox JournalchckBox;
        private System.Windows.Forms.CheckBox NoteschckBox;
        private System.Windows.Forms.CheckBox TasksChkBox;
        private System.Windows.Forms.CheckBox CalanderChkBox;
        private System.Windows.Forms.CheckBox ContactChckBox;
        private System.Windows.Forms.CheckBox EmailChkbox;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.CheckBox DraftChckBox;
        private System.Windows.Forms.CheckBox DeletedChckBox;
        private System.Windows.Forms.CheckBox JunkChckBox;
        private System.Windows.Forms.Panel MaxConcurrPanel;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label label40;
        private System.Windows.Forms.ComboBox MaxConcurrCmbBox;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Panel SummaryPanel;
        private System.Windows.Forms.RadioButton SingleMailboxRadio;
        private System.Windows.Forms.RadioButton MultipleMailboxRadio;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.PictureBox ExValidateButtonPicBox;
        private System.Windows.Forms.PictureBox AutoDiscoverHelpPicBox;
        private System.Windows.Forms.PictureBox IP_FQDNHelpPicBox;
        private System.Windows.Forms.PictureBox MailHelpPicBox;
        private System.Windows.Forms.PictureBox CsvExportHelpPicBox;
        private System.Windows.Forms.PictureBox M365GlobalAdminPicBox;
        private System.Windows.Forms.PictureBox M365IndividualLoginPicBox;
        private System.Windows.Forms.PictureBox M365validatePicBox;
        private System.Windows.Forms.Label label51;
        private System.Windows.Forms.Label label50;
        private System.Windows.Forms.Label label49;
        private System.Windows.Forms.Label label48;
        private System.Windows.Forms.Label label47;
        private System.Windows.Forms.Label label46;
        private System.Windows.Forms.Label label45;
        private System.Windows.Forms.Label label44;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.Label label42;
        private System.Windows.Forms.Label m_jobNameLabel;
        private System.Windows.Forms.Label m_sourceTypeLabel;
        private System.Windows.Forms.Label m_targetLabel;
        private System.Windows.Forms.Label m_totalMbox;
        private System.Windows.Forms.Label m_AutoSplitPSTLabel;
        private System.Windows.Forms.Label m_dateFilterLabel;
        private System.Windows.Forms.Label m_FolderfilterLabel;
        private System.Windows.Forms.Label m_ConcurentmboxLabel;
        private System.Windows.Forms.ContextMenuStrip editMenu;

        public JobForm()
        {
            // Any exception during setup is only written to the console, so the form can still
            // open with the hookups made before the failure and none after it.
            try
            {
                // Must run first: every line below uses controls that this call creates.
                InitializeComponent();
                // Both helpers receive this form, so they are created after the controls exist.
                connection = new Connection(this);
                databaseClass = new DatabaseClass(this);
                ShowIcon = false;
                CenterToScreen();
                ShowInTaskbar = false;
                // These two step panels start hidden when the form is built.
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                ImportButton.Click += ImportButton_Click;
                CSVOptionRadio.Click += CSVOptionRadio_click;
                SingleorMultipleRadio.Click += SingleorMultipleRadio_click;
                SingleMailboxRadio.Click += SingleMailboxRadio_click;
                ExValidateButton.Click += ExValidateButton_click;
                AutoDiscoverChkbox.Click += AutoDiscoverChkbox_click;
                ValidateBtnM365.Click += ValidateBtnM365_click;
                // JobForm_Load runs when the form is first shown, after this constructor has
                // finished.
                this.Load += new EventHandler(this.JobForm_Load);
                groupBox2.Paint += groupBox2_Paint;
                NextButtonJobForm.Click += NextButtonJobForm_Click;
                FinishButtonJobForm.Click += FinishButtonJobForm_Click;
                LoadTargetMailbxCSVBtn.Click += LoadTargetMailbxCSVBtn_Click;
                CancelButtonJobForm.Click += CancelButtonJobForm_Click;
                MannualRegisterM365Radio.Click += MannualRegisterM365Radio_Click;
                IndividualLoginM365Btn.Click += IndividualLoginM365Btn_Click;
                LoginGlblAdminBtn.Click += LoginGlblAdminBtn_Click;
                SelectFileButton.Click += SelectFileButton_Click;
                JobFormBackButton.Click += JobFormBackButton_Click;
                // This is a second Click handler on the same radio button; on each click both
                // handlers run, in the order they were added.
                MannualRegisterM365Radio.Click += MannualRegisterM365Radio_Click1;
                AutoRegisterRadio.Click += AutoRegisterRadio_Click;
                SelectSourceAddFileBtn.Click += SelectSourceAddFileBtn_Click;
                this.textBox6.TextChanged += new System.EventHandler(this.TextBox6_TextChanged);
                this.textBox6.Enter += new System.EventHandler(this.TextBox6_Enter);
                this.textBox6.Leave += new System.EventHandler(this.TextBox6_Leave);
                // CellEndEdit fires once an edit is committed, and CellValueChanged fires on every
                // value change, including ones made from code.
                this.OutputPSTGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.OutputPSTGrid_CellEndEdit);
                this.OutputPSTGrid.CellValueChanged += new DataGridViewCellEventHandler(OutputPSTGrid_CellValueChanged);
                OutputPSTGrid.CellClick += OutputPSTGrid_CellClick;
                // Editing any Exchange or Microsoft 365 credential box marks that connection as
                // not validated, so a success status never outlives the values it was checked
                // with.
                MailAddTextBox.TextChanged += MailAddTextBox_TextChanged;
                PassTextBox.TextChanged += PassTextBox_TextChanged;
                ExIPTextBox.TextChanged += ExIPTextBox_TextChanged;
                M365SecretId.TextChanged += M365SecretId_TextChanged;
                M365EmailId.TextChanged += M365EmailId_TextChanged;
                M365ClientId.TextChanged += M365ClientId_TextChanged;
                M365TenantId.TextChanged += M365TenantId_TextChanged;
                JobFormHelpButton.Click += JobFormHelpButton_Click;
                ExValidateButtonPicBox.MouseEnter += ExValidateButtonPicBox_MouseEnter;
                M365ConnPanel.MouseEnter += M365ConnPanel_MouseEnter;
                TempCSVDownloadLink.Click += TempCSVDownloadLink_Click;
                AppRegisterMannualSteps.Click += AppRegisterMannualSteps_Click;
                CreateJobLabel.Click += CreateJobLabel_Click;
                SelectSourceLabel.Click += SelectSourceLabel_Click;
                SelectTargetLabel.Click += SelectTargetLabel_Click;
                ConnectTargetLabel.Click += ConnectTargetLabel_click;
                TargetMailboxesLabel.Click += TargetMailboxesLabel_Click;
                MapMailboxesLabel.Click += MapMailboxesLabel_Click;
                DateFilterLabel.Click += DateFilterLabel_Click;
                FolderFilterLabel.Click += FolderFilterLabel_Click;
                MaxConcurrLabel.Click += MaxConcurrLabel_Click;
                SummaryLabel.Click += SummaryLabel_Click;

                // Taking .Date drops the time of day, so today is the latest date a picker allows;
                // the limit is fixed when the form is built and does not move if the form stays
                // open past midnight.
                dateTimePicker1.MaxDate = DateTime.Now.Date;
                dateTimePicker2.MaxDate = DateTime.Now.Date;
                dateTimePicker3.MaxDate = DateTime.Now.Date;
                dateTimePicker4.MaxDate = DateTime.Now.Date;


                // Delays are in milliseconds: a tip stays up 5 s, shows 0.5 s after hover, and 0.2
                // s when moving between controls; ShowAlways shows tips even when the form is not
                // active.
                toolTip1.AutoPopDelay = 5000;
                toolTip1.InitialDelay = 500;
                toolTip1.ReshowDelay = 200;
                toolTip1.ShowAlways = true;
                toolTip1.SetToolTip(this.AutoDiscoverHelpPicBox, "click here");
                toolTip1.SetToolTip(this.IP_FQDNHelpPicBox, "click here");
                toolTip1.SetToolTip(this.MailHelpPicBox, "click here");
                toolTip1.SetToolTip(this.CsvExportHelpPicBox, "Steps to download CSV from server");
                AutoDiscoverHelpPicBox.Click += AutoDiscoverHelpPicBox_Click;
                IP_FQDNHelpPicBox.Click += IP_FQDNHelpPicBox_Click;
                MailHelpPicBox.Click += MailHelpPicBox_Click;
                CsvExportHelpPicBox.Click += CsvExportHelpPicBox_Click;

                // Each new JobForm replaces the shared current job with an empty record, so
                // settings from an earlier job do not carry into this one.
                GlobalApp.mCurrentJob = new GlobalApp.structjob();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }





        /// <summary>
        /// Process.Start with an address opens it in the default handler; any failure is logged and
        /// the click does nothing else.
        /// </summary>
        private void AppRegisterMannualSteps_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://docs.example/help/register-application-in-entra-id-azure-ad.html");
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// Copies two sample CSV files from the application's startup folder into the folder the
        /// user picks; if the dialog is not confirmed nothing is copied.
        /// </summary>
        private void TempCSVDownloadLink_Click(object sender, EventArgs e)
        {
            try
            {
                SaveReport saveReport = new SaveReport("Download sample CSV");
                if (saveReport.ShowDialog() == DialogResult.OK)
                {
                    string startupPath = System.Windows.Forms.Application.StartupPath;
                    string storepath = saveReport.strpath;
                    string liveM365SamplePath = Path.Combine(startupPath, "csvLive&M365.csv");
                    string pstSamplePath = Path.Combine(startupPath, "csvPST.csv");

                    // The copies keep the sample file names, so the target folder ends up with
                    // files of the same names.
                    string liveM365CopyPath = Path.Combine(storepath, Path.GetFileName(liveM365SamplePath));
                    string pstCopyPath = Path.Combine(storepath, Path.GetFileName(pstSamplePath));

                    // Overwrite is true, so same-named files already in the folder are replaced;
                    // if the first copy succeeds and the second throws, the first copy stays and
                    // the error is logged.
                    System.IO.File.Copy(liveM365SamplePath, liveM365CopyPath, true);
                    System.IO.File.Copy(pstSamplePath, pstCopyPath, true);
                }

            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }

        }

        /// <summary>
        /// Rebuilds the three Microsoft 365 tooltips each time the mouse enters the panel, so they
        /// follow the current status and mode. With the status true, auto registration and a single
        /// mailbox (individual button enabled, admin button disabled), the individual icon says
        /// validated and the admin icon asks for credentials; in manual mode only the validate icon
        /// says validated.
        /// </summary>
        private void M365ConnPanel_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                if (M365Connection_status == true)
                {
                    if (AutoRegisterRadio.Checked == true && IndividualLoginM365Btn.Enabled == true)
                    {
                        toolTip1.SetToolTip(M365IndividualLoginPicBox, "Connection to the server sucessfully validated using the provided credentials");

                    }
                    else
                    {
                        toolTip1.SetToolTip(M365IndividualLoginPicBox, "Provide your credentials and click 'validate'");
                    }
                    if (AutoRegisterRadio.Checked == true && LoginGlblAdminBtn.Enabled == true)
                    {
                        toolTip1.SetToolTip(M365GlobalAdminPicBox, "Connection to the server sucessfully validated using the provided credentials");
                    }
                    else
                    {
                        toolTip1.SetToolTip(M365GlobalAdminPicBox, "Provide your credentials and click 'validate'");
                    }
                    if (MannualRegisterM365Radio.Checked == true)
                    {
                        toolTip1.SetToolTip(M365validatePicBox, "Connection to the server sucessfully validated using the provided credentials");
                    }
                    else
                    {
                        toolTip1.SetToolTip(M365validatePicBox, "Provide your credentials and click 'validate'");
                    }
                }
                else
                {
                    // Without a validated connection all three icons ask for credentials, whatever
                    // the mode.
                    toolTip1.SetToolTip(M365IndividualLoginPicBox, "Provide your credentials and click 'validate'");
                    toolTip1.SetToolTip(M365GlobalAdminPicBox, "Provide your credentials and click 'validate'");
                    toolTip1.SetToolTip(M365validatePicBox, "Provide your credentials and click 'validate'");
                }

            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }

        }

        /// <summary>
        /// Chooses the Exchange tooltip from ExConnection_status when the mouse enters the icon, so
        /// edits that clear the flag change the message on the next hover.
        /// </summary>
        private void ExValidateButtonPicBox_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                if (ExConnection_status == true)
                {
                    toolTip1.SetToolTip(ExValidateButtonPicBox, "Connection to the server successfully validated using the provided credentials");
                }
                else
                {
                    toolTip1.SetToolTip(ExValidateButtonPicBox, "Provide your credentials and click 'validate'");
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }

        }

        /// <summary>
        /// Opens the help page that matches the current step in the default handler; failures to
        /// start it are logged.
        /// </summary>
        private void JobFormHelpButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (counter == 1)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/create-a-new-migration-job.html");
                }
                else if (counter == 2)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/select-source-file.html");
                }
                else if (counter == 3)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/select-target.html");
                }
                else if (counter == 4)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/connect-to-target.html");
                }
                else if (counter == 5)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/preview-the-list-of-fetched-target-mailboxes.html");
                }
                else if (counter == 6)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/map-mailboxes.html");
                }
                else if (counter == 7)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/choose-date-filter.html");
                }
                else if (counter == 8)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/choose-folder-type-filter.html");
                }
                else if (counter == 9)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/set-maximum-concurrent-mailbox-migration.html");
                }
                else if (counter == 10)
                {
                    System.Diagnostics.Process.Start("https://docs.example/help/view-job-summary.html");
                }

            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }

        }

        /// <summary>
        /// This and the three handlers below treat any edit to tenant, client, email or secret
        /// alike: the validate icon goes back to not validated and the status flag is cleared.
        /// </summary>
        private void M365TenantId_TextChanged(object sender, EventArgs e)
        {
            M365validatePicBox.Image = Properties.Resources.not_validate;
            M365Connection_status = false;
        }

        private void M365ClientId_TextChanged(object sender, EventArgs e)
        {
            M365validatePicBox.Image = Properties.Resources.not_validate;
            M365Connection_status = false;
        }

        private void M365EmailId_TextChanged(object sender, EventArgs e)
        {
            M365validatePicBox.Image = Properties.Resources.not_validate;
            M365Connection_status = false;
        }

        private void M365SecretId_TextChanged(object sender, EventArgs e)
        {
            M365validatePicBox.Image = Properties.Resources.not_validate;
            M365Connection_status = false;
        }

        /// <summary>
        /// Same reset as for Microsoft 365, applied to the Exchange icon and status flag.
        /// </summary>
        private void ExIPTextBox_TextChanged(object sender, EventArgs e)
        {
            ExValidateButtonPicBox.Image = Properties.Resources.not_validate;
            ExConnection_status = false;
        }


        /// <summary>
        /// The password box also clears Exvalidate, which the IP and email handlers leave alone.
        /// </summary>
        private void PassTextBox_TextChanged(object sender, EventArgs e)
        {
            ExValidateButtonPicBox.Image = Properties.Resources.not_validate;
            Exvalidate = false;
            ExConnection_status = false;
        }

        private void MailAddTextBox_TextChanged(object sender, EventArgs e)
        {
            ExValidateButtonPicBox.Image = Properties.Resources.not_validate;
            ExConnection_status = false;
        }

        private void CsvExportHelpPicBox_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start("https://docs.example/support/kb/exporting-exchange-mailboxes-list-to-csv-file");
        }

        /// <summary>
        /// Shown modally: the rest of the form waits until the message box is closed.
        /// </summary>
        private void MailHelpPicBox_Click(object sender, EventArgs e)
        {
            MessageForm messageForm = new MessageForm(1, "Connect to Exchange Server", "Account chosen for migration must be impersonated.");
            messageForm.ShowDialog();
        }

        private void IP_FQDNHelpPicBox_Click(object sender, EventArgs e)
        {
            MesageMedium mesageMedium = new MesageMedium(1, "Connect to Exchange Server", "Enter IP address/FQDN. To extract the FQDN (Fully Qualified Domain Name) of an Exchange server, run the following command using Exchange management shell: \n\nGet-Exchangeserver | Select FQDN");
            mesageMedium.ShowDialog();
        }

        private void AutoDiscoverHelpPicBox_Click(object sender, EventArgs e)
        {
            MesageMedium mesageMedium = new MesageMedium(1, "Use Autodiscover Email", "Use Autodiscover email option to establish the connection with your Exchange server using email address and password. Autodiscovery Service must be enabled to use this option.\n\nNOTE: Your domain must also be registered with the Microsoft DNS.");
            mesageMedium.ShowDialog();
        }

        /// <summary>
        /// Runs the global admin login. It marks admin mode, clears the shared source app values so
        /// the connection never uses ones left from an earlier run, and shows a non-modal loading
        /// dialog owned by this form. It then opens the AutoRegistration dialog modally. Only an OK
        /// result goes on to connect with the values found in GlobalApp afterwards.
        /// </summary>
        private async void LoginGlblAdminBtn_Click(object sender, EventArgs e)
        {
            M365GlobalAdminService = true;           // Service Administrator
            GlobalApp.IsSource_AutoAppValidate = false;
            M365GlobalAdminPicBox.Image = Properties.Resources.not_validate;
            LoadingDialog loadingDialogform = new LoadingDialog();
            loadingDialogform.Show(this);

            GlobalApp.Auto_SourceAppEmailID = string.Empty;
            GlobalApp.Auto_SourceappId = string.Empty;
            GlobalApp.Auto_SourcetenantId = string.Empty;
            GlobalApp.Auto_SourceclientSecretValue = string.Empty;

            AutoRegistration autoRegistration = new AutoRegistration(1);

            if (autoRegistration.ShowDialog() == DialogResult.OK)
            {

                // Cleared first so that, if the connection fails, _service ends up null rather
                // than holding an earlier connection.
                _service = null;
                Thread.Sleep(3000);
                // Passes mode 1 and the four GlobalApp values; a null result means failure, with
                // the reason in ErrorMessage.
                _service = connection.M365Connection(1, GlobalApp.Auto_SourceAppEmailID, GlobalApp.Auto_SourceappId, GlobalApp.Auto_SourcetenantId, GlobalApp.Auto_SourceclientSecretValue, out string ErrorMessage);
                loadingDialogform.Close();
                // Copied into the public fields before the result is checked, so they hold the
                // values just tried even after a failure.
                M365Email = GlobalApp.Auto_SourceAppEmailID;
                ClientId = GlobalApp.Auto_SourceappId;
                TenantId = GlobalApp.Auto_SourcetenantId;
                SecretValue = GlobalApp.Auto_SourceclientSecretValue;

                // The status flag follows this attempt: a failure clears a connection made
                // earlier and says why, while the icon was already reset to not validated at the
                // start.
                if (_service != null)
                {
                    M365Connection_status = true;
                    M365GlobalAdminPicBox.Image = Properties.Resources.validate;
                }
                else
                {
                    M365Connection_status = false;
                    MessageForm messageForm = new MessageForm(3, "Failed", "Connection failed\n\n" + ErrorMessage);
                    messageForm.ShowDialog();
                }
            }
            else
            {
                // Cancel path: the loading dialog closes, the icon stays not validated and
                // M365Connection_status keeps whatever value it had.
                loadingDialogform.Close();
                M365GlobalAdminPicBox.Image = Properties.Resources.not_validate;
            }
        }


        /// <summary>
        /// In auto registration, exactly one login button is enabled, chosen by the mailbox radio:
        /// single mailbox enables the individual login, otherwise the global admin login. The
        /// manual entry boxes and their validate button are disabled.
        /// </summary>
        private void AutoRegisterRadio_Click(object sender, EventArgs e)
        {
            if (SingleMailboxRadio.Checked)
            {
                IndividualLoginM365Btn.Enabled = true;
                LoginGlblAdminBtn.Enabled = false;
            }
            else
            {
                IndividualLoginM365Btn.Enabled = false;
                LoginGlblAdminBtn.Enabled = true;
            }
            ValidateBtnM365.Enabled = false;
            M365AutoRegisteration = true;
            M365MannualRegistration = false;
            M365EmailId.Enabled = false;
            M365ClientId.Enabled = false;
            M365TenantId.Enabled = false;
            M365SecretId.Enabled = false;

        }

        /// <summary>
        /// Manual registration is the mirror image: the four entry boxes and the validate button
        /// are enabled, and both auto login buttons are disabled.
        /// </summary>
        private void MannualRegisterM365Radio_Click1(object sender, EventArgs e)
        {
            ValidateBtnM365.Enabled = true;
            LoginGlblAdminBtn.Enabled = false;
            IndividualLoginM365Btn.Enabled = false;
            M365AutoRegisteration = false;
            M365MannualRegistration = true;
            M365EmailId.Enabled = true;
            M365ClientId.Enabled = true;
            M365TenantId.Enabled = true;
            M365SecretId.Enabled = true;

        }

        private void panel3_Paint(object sender, PaintEventArgs e)
        {
            this.Dock = DockStyle.Fill;
        }

        private void SelectSourcePanel_Paint(object sender, PaintEventArgs e)
        {
            this.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Draws the group box itself: the background is cleared, the title is drawn at x = 10, and
        /// a white frame starts halfway down the title height, leaving a gap behind the text. For a
        /// title measuring 60 by 14 pixels, halfheight is 7 and the top line runs from 0 to 10 and
        /// from 70 to Width - 1.
        /// </summary>
        private void groupBox2_Paint(object sender, PaintEventArgs e)
        {
            GroupBox box = sender as GroupBox;
            Color frameColor = Color.White;

            SizeF textSize = e.Graphics.MeasureString(box.Text, box.Font);
            // The measured size is truncated to whole pixels, so the gap can be up to one pixel
            // narrower than the drawn text.
            Rectangle textBounds = new Rectangle(10, 0, (int)textSize.Width, (int)textSize.Height);
            // Clearing with the box's own back color erases anything drawn before the title and
            // lines go on.
            e.Graphics.Clear(box.BackColor);


            e.Graphics.DrawString(box.Text, box.Font, Brushes.Black, textBounds);

            // The pen is disposed when the block ends; the five lines are the two top pieces on
            // either side of the title, then the left, right and bottom sides.
            using (Pen p = new Pen(frameColor))
            {
                int halfheight = textBounds.Height / 2;
                e.Graphics.DrawLine(p, 0, halfheight, 10, halfheight);
                e.Graphics.DrawLine(p, 10 + textBounds.Width, halfheight, box.Width - 1, halfheight);
                e.Graphics.DrawLine(p, 0, halfheight, 0, box.Height - 1);
                e.Graphics.DrawLine(p, box.Width - 1, halfheight, box.Width - 1, box.Height - 1);
                e.Graphics.DrawLine(p, 0, box.Height - 1, box.Width - 1, box.Height - 1);
            }
        }
    }
}
