/*
 * Prepares the migration-job wizard when the form opens, either blank for a new job or filled from
 * GlobalApp.mCurrentJob for editing, and runs a live search over the mailbox mapping grid. The
 * load handler picks its path from beditButtonFlag: 0 resets every step to defaults, and 1 copies
 * the stored job's target, credentials and item filters into the controls and then locks most of
 * them. Both paths show only the first step panel and apply the same styling to the source file
 * grid. The three textBox6 handlers share mappingList with the load code, so the search always
 * filters whatever mapping rows the form currently holds.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Data.OleDb;
using System.Drawing;
using System.Management;
using System.ComponentModel;
using Microsoft.Graph.Models;
using System.Media;
using Azure.Identity;
using System.Data.SQLite;
using Azure.Core;

namespace QuavaVex
{
    public partial class JobForm : Form
    {
        /// <summary>
        /// Runs on form load and branches on beditButtonFlag: 0 builds a fresh job, 1 reloads the
        /// current job for editing, and any other value changes nothing except resetting
        /// nbackBtnFlag. Any exception is caught and only its message is logged, so a failure
        /// partway through leaves the rest of the setup undone for that load.
        /// </summary>
        private void JobForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Cleared on both paths, so back-button state from an earlier session does not
                // carry into this one.
                nbackBtnFlag = 0;
                if (beditButtonFlag == 0)
                {
                    {
                        // Called before the explicit panel and label setup below, so the Show,
                        // Hide and Enabled calls that follow decide the final state of the first
                        // step.
                        CreateJobLabel_Click(sender, e);
                        ShowIcon = false;
                        CenterToScreen();
                        ShowInTaskbar = false;
                        // Clears the previous job's data first; the defaults below are then
                        // written on top of an empty job.
                        EmptyJobData();
                        //step1 default state
                        CreateJobLabel.BackColor = Color.FromArgb(221, 230, 242);
                        // Only the first step panel is visible on open; each later step panel
                        // stays hidden until the wizard moves to it.
                        CreateJobPanel.Show();
                        SelectSourcePanel.Hide();
                        ExConnPanel.Hide();
                        M365ConnPanel.Hide();
                        MapMailboxPanel.Hide();
                        TargetMailboxPanel.Hide();
                        FilterPanel.Hide();
                        FolderFilterpanel.Hide();
                        MaxConcurrPanel.Hide();
                        SummaryPanel.Hide();

                        // At step one there is nothing to go back to and the job is incomplete, so
                        // Back and Finish both start disabled.
                        JobFormBackButton.Enabled = false;
                        FinishButtonJobForm.Enabled = false;

                        // New jobs default to an Exchange Server target with the multiple-mailbox
                        // option and manual Microsoft 365 registration selected.
                        ExchangeTargetRadio.Checked = true;

                        SingleorMultipleRadio.Checked = true;
                        MultipleMailboxRadio.Checked = true;
                        MannualRegisterM365Radio.Enabled = true;
                        AutoRegisterRadio.Enabled = true;

                        ImportButton.Enabled = false;
                        MannualRegisterM365Radio.Checked = true;

                        // Empties any file list left from an earlier job so the new job starts
                        // with no source files.
                        if (selectedFiles.Count > 0)
                        {
                            selectedFiles.Clear();
                        }

                        this.Text = "Create migration job";

                        // The source grid is display-only: no new-row line, no row headers, no
                        // resizing and no edits, with whole-row selection.
                        SelectSourcePSTListGrid.AllowUserToAddRows = false;
                        SelectSourcePSTListGrid.AllowUserToResizeRows = false;
                        SelectSourcePSTListGrid.AllowUserToResizeColumns = false;
                        SelectSourcePSTListGrid.RowHeadersVisible = false;
                        SelectSourcePSTListGrid.ReadOnly = true;
                        SelectSourcePSTListGrid.EnableHeadersVisualStyles = false;
                        SelectSourcePSTListGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

                        // Styling
                        SelectSourcePSTListGrid.RowsDefaultCellStyle.Font = new Font("Segoe UI", 8.5f); // Smaller row font
                        SelectSourcePSTListGrid.RowsDefaultCellStyle.ForeColor = Color.FromArgb(70, 70, 70);
                        SelectSourcePSTListGrid.RowsDefaultCellStyle.BackColor = Color.White;
                        SelectSourcePSTListGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
                        SelectSourcePSTListGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                        // Header height is fixed at 32 pixels, and DisableResizing above stops the
                        // user from dragging it.
                        SelectSourcePSTListGrid.ColumnHeadersHeight = 32;

                        // General appearance
                        SelectSourcePSTListGrid.DefaultCellStyle.BackColor = Color.White;
                        SelectSourcePSTListGrid.DefaultCellStyle.SelectionBackColor = Color.LightBlue; // Slightly darker selection
                        SelectSourcePSTListGrid.EnableHeadersVisualStyles = false;

                        // Header styling
                        SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(240, 240, 240);
                        SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(70, 70, 70);
                        SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 8.5f); // Smaller header font

                        // Colors
                        SelectSourcePSTListGrid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
                        SelectSourcePSTListGrid.GridColor = Color.LightGray;
                        // Fill stretches the columns across the grid width, which matters because
                        // users cannot resize columns themselves.
                        SelectSourcePSTListGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                        // Replaces the LightBlue selection color set above, so selected rows end
                        // up light gray with the dark gray text set below.
                        SelectSourcePSTListGrid.DefaultCellStyle.SelectionBackColor = Color.LightGray;
                        // Header selection colors are set equal to the normal header colors, so a
                        // selected header looks the same as an unselected one.
                        SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.SelectionBackColor = SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.BackColor;
                        SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.SelectionForeColor = SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.ForeColor;
                        // Clears the default first-row selection so the grid opens with no row
                        // highlighted.
                        SelectSourcePSTListGrid.ClearSelection();
                        SelectSourcePSTListGrid.DefaultCellStyle.SelectionForeColor = Color.FromArgb(70, 70, 70);

                        //filter
                        FilterMigrateAllRadio.Checked = true;

                        DraftChckBox.Checked = true;
                        DeletedChckBox.Checked = true;
                        JunkChckBox.Checked = true;
                        JournalchckBox.Checked = true;
                        NoteschckBox.Checked = true;
                        TasksChkBox.Checked = true;
                        CalanderChkBox.Checked = true;
                        ContactChckBox.Checked = true;
                        EmailChkbox.Checked = true;

                        //step1 default state
                        CreateJobLabel.Enabled = true;
                        // Only the first step label is enabled; the labels for later steps stay
                        // disabled until the user moves forward.
                        SelectSourceLabel.Enabled = false;
                        SelectTargetLabel.Enabled = false;
                        ConnectTargetLabel.Enabled = false;
                        TargetMailboxesLabel.Enabled = false;
                        MapMailboxesLabel.Enabled = false;
                        DateFilterLabel.Enabled = false;
                        FolderFilterLabel.Enabled = false;
                        MaxConcurrLabel.Enabled = false;
                        SummaryLabel.Enabled = false;
                        Exvalidate = false;

                        // A new, empty mapping list replaces any rows left from an earlier job, so
                        // the mapping and search grids start empty.
                        mappingList = new BindingList<MailboxMappingRow>();

                        // Re-enables every input that the edit path locks, so a form opened
                        // earlier in edit mode does not stay locked when reused to create a job.
                        textBox1.Enabled = true;
                        MultipleMailboxRadio.Enabled = true;
                        SingleMailboxRadio.Enabled = true;
                        CSVOptionRadio.Enabled = true;
                        SelectSourcePSTListGrid.Enabled = true;
                        ExchangeTargetRadio.Enabled = true;
                        M365TargetRadio.Enabled = true;
                        PSTTargetRadio.Enabled = true;
                        AutoDiscoverChkbox.Enabled = true;
                        ExIPTextBox.Enabled = true;
                        MailAddTextBox.Enabled = true;
                        MailAddTextBox.Enabled = true;
                        ExValidateButton.Enabled = true;
                        M365EmailId.Enabled = true;
                        M365ClientId.Enabled = true;
                        M365TenantId.Enabled = true;
                        M365SecretId.Enabled = true;
                        ValidateBtnM365.Enabled = true;
                        MailboxListGrid.Enabled = true;
                        OutputPSTGrid.Enabled = true;
                        textBox6.Enabled = true;
                        SingleorMultipleRadio.Enabled = true;
                        SelectFileButton.Enabled = true;
                    }
                }
                else if (beditButtonFlag == 1)
                {
                    //Main Form to click on Edit Button
                    CreateJobLabel.Enabled = false;
                    SelectSourceLabel.Enabled = false;
                    SelectTargetLabel.Enabled = false;
                    ConnectTargetLabel.Enabled = false;
                    TargetMailboxesLabel.Enabled = false;
                    MapMailboxesLabel.Enabled = false;
                    DateFilterLabel.Enabled = false;
                    FolderFilterLabel.Enabled = false;
                    MaxConcurrLabel.Enabled = false;
                    SummaryLabel.Enabled = false;
                    // Reads GlobalApp.mCurrentJob directly; if it is null, the exception is caught
                    // and logged and the rest of the edit setup is skipped.
                    this.Text = "Edit migration Job - " + GlobalApp.mCurrentJob.job_name;
                    CreateJobLabel_Click(sender, e);
                    ShowIcon = false;
                    CenterToScreen();
                    ShowInTaskbar = false;
                    //step1 default state
                    CreateJobLabel.BackColor = Color.FromArgb(221, 230, 242);
                    CreateJobPanel.Show();
                    SelectSourcePanel.Hide();
                    ExConnPanel.Hide();
                    M365ConnPanel.Hide();
                    MapMailboxPanel.Hide();
                    TargetMailboxPanel.Hide();
                    FilterPanel.Hide();
                    FolderFilterpanel.Hide();
                    MaxConcurrPanel.Hide();
                    SummaryPanel.Hide();

                    JobFormBackButton.Enabled = false;
                    FinishButtonJobForm.Enabled = false;

                    // Both lists are rebuilt from mappingList, which is not replaced on this path,
                    // so it must already hold the job's rows; if it is empty, both lists stay
                    // empty.
                    selectedFiles.Clear();
                    allUsers.Clear();

                    // Each mapping row adds exactly one entry to selectedFiles and one to
                    // allUsers, so index i in one list pairs with index i in the other.
                    foreach (var item in mappingList)
                    {

                        string selectedFile = item.SourceFilePath;
                        selectedFiles.Add(selectedFile);

                        // A non-empty destination path takes precedence over the mailbox. Example:
                        // a row with an empty DestinationPath and TargetMailbox "user1" adds
                        // "user1" to allUsers.
                        if (!string.IsNullOrEmpty(item.DestinationPath))
                        {
                            allUsers.Add(item.DestinationPath);
                        }
                        else
                        {
                            allUsers.Add(item.TargetMailbox);
                        }

                    }

                    OutputPSTGrid.Enabled = false;

                    //Disable the Label Depends on Job Target type (Main Form To Edit Job)
                    if (GlobalApp.mCurrentJob.targetType == "PST")
                    {
                        PSTTargetRadio.Checked = true;
                        PSTTargetRadio.Enabled = false;

                    }

                    else if (GlobalApp.mCurrentJob.targetType == "Exchange Server")
                    {
                        ExchangeTargetRadio.Checked = true;
                        M365TargetRadio.Checked = false;
                        ExchangeTargetRadio.Enabled = false;

                        // A stored Exchange address means a direct connection, so autodiscover is
                        // turned off and the address is shown; an empty or null address means
                        // autodiscover was used.
                        if ((GlobalApp.mCurrentJob.ExIP) != "" && !String.IsNullOrEmpty(GlobalApp.mCurrentJob.ExIP))
                        {
                            AutoDiscoverChkbox.Checked = false;
                            AutoDiscoverChkbox.Enabled = false;
                            MailAddTextBox.Text = GlobalApp.mCurrentJob.ExEmail;
                            MailAddTextBox.Enabled = false;
                            // The stored EncryptPassEX value is put into the password box
                            // unchanged.
                            PassTextBox.Text = GlobalApp.mCurrentJob.EncryptPassEX;
                            ExIPTextBox.Text = GlobalApp.mCurrentJob.ExIP;
                            ExAutoDiscoverCheck = false;
                        }
                        else
                        {

                            AutoDiscoverChkbox.Checked = true;
                            AutoDiscoverChkbox.Enabled = false;
                            MailAddTextBox.Text = GlobalApp.mCurrentJob.ExEmail;
                            MailAddTextBox.Enabled = false;
                            PassTextBox.Text = GlobalApp.mCurrentJob.EncryptPassEX;
                            ExAutoDiscoverCheck = true;
                        }

                        // The saved Exchange connection is treated as already validated: the
                        // validate image is shown and the Exchange status flags are set to true.
                        ExValidateButton.Enabled = true;
                        ExValidateButtonPicBox.Image = Properties.Resources.validate;
                        Exvalidate = true;
                        M365Connection_status = false;
                        ExConnection_status = true;

                    }

                    else if (GlobalApp.mCurrentJob.targetType == "Microsoft 365")
                    {
                        ExchangeTargetRadio.Checked = false;
                        M365TargetRadio.Checked = true;

                        // Manual registration is restored only when M365MannualRegistration is "1"
                        // and M365AutoRegistration is not "1"; if both are "1", the job is handled
                        // as auto-registered in the else branch.
                        if(GlobalApp.mCurrentJob.M365MannualRegistration == "1" && GlobalApp.mCurrentJob.M365AutoRegistration != "1") {

                            MannualRegisterM365Radio.Checked = true;
                            MannualRegisterM365Radio.Enabled = false;
                            M365EmailId.Enabled = false;
                            M365EmailId.Text = GlobalApp.mCurrentJob.M365Email;
                            M365ClientId.Enabled = false;
                            M365ClientId.Text = GlobalApp.mCurrentJob.ClientId;
                            M365TenantId.Enabled = false;
                            M365TenantId.Text = GlobalApp.mCurrentJob.TenantId;
                            M365SecretId.Enabled = true;
                            M365SecretId.Text = GlobalApp.mCurrentJob.EncryptSecretM365;
                            M365validatePicBox.Image = Properties.Resources.validate;
                            M365GlobalAdminPicBox.Image = Properties.Resources.not_validate;
                            M365IndividualLoginPicBox.Image = Properties.Resources.not_validate;
                            LoginGlblAdminBtn.Enabled = false;
                            IndividualLoginM365Btn.Enabled = false;
                            M365Connection_status = true;
                            Exvalidate = false;
                            ValidateBtnM365.Enabled = true;
                            SingleMailboxRadio.Checked = false;

                        }

                        else
                        {


                            // Auto-registered jobs show the auto option locked, with manual
                            // registration and the secret validation turned off.
                            AutoRegisterRadio.Checked = true;
                            AutoRegisterRadio.Enabled = false;
                            LoginGlblAdminBtn.Enabled = false;
                            IndividualLoginM365Btn.Enabled = false;
                            MannualRegisterM365Radio.Checked = false;
                            MannualRegisterM365Radio.Enabled = false;
                            M365SecretId.Enabled = false;
                            ValidateBtnM365.Enabled = false;
                            M365validatePicBox.Image = Properties.Resources.not_validate;

                            //setting default states

                            if (string.IsNullOrEmpty(GlobalApp.mCurrentJob.GlobalServiceToken) && string.IsNullOrEmpty(GlobalApp.mCurrentJob.IndividualServiceToken))
                            {
                                M365GlobalAdminPicBox.Image = Properties.Resources.validate;
                                LoginGlblAdminBtn.Enabled = true;
                                IndividualLoginM365Btn.Enabled = false;
                                M365Connection_status = true;
                                Exvalidate = false;
                                SingleMailboxRadio.Checked = false;
                                MultipleMailboxRadio.Checked = true;
                            }

                            else
                            {
                                M365GlobalAdminPicBox.Image = Properties.Resources.not_validate;
                                LoginGlblAdminBtn.Enabled = false;
                                IndividualLoginM365Btn.Enabled = false;
                                M365Connection_status = true;
                                Exvalidate = false;
                                SingleMailboxRadio.Checked = false;
                                MultipleMailboxRadio.Checked = false;

                            }

                            // An individual token shows the individual login as validated, enables
                            // its button and selects the single-mailbox option. This runs after
                            // the global-token check above and overrides the button states it set.
                            if (!string.IsNullOrEmpty(GlobalApp.mCurrentJob.IndividualServiceToken))
                            {
                                M365IndividualLoginPicBox.Image = Properties.Resources.validate;
                                LoginGlblAdminBtn.Enabled = false;
                                IndividualLoginM365Btn.Enabled = true;
                                M365Connection_status = true;
                                Exvalidate = false;
                                SingleMailboxRadio.Checked = true;
                            }
                            else
                            {
                                M365IndividualLoginPicBox.Image = Properties.Resources.not_validate;
                                LoginGlblAdminBtn.Enabled = false;
                                IndividualLoginM365Btn.Enabled = false;
                                M365Connection_status = true;
                                Exvalidate = false;
                                SingleMailboxRadio.Checked = false;
                            }

                        }
                    }

                    if (ExchangeTargetRadio.Checked == true)
                    {
                        ExchangeTargetRadio.Checked = true;
                        ExchangeTargetRadio.Enabled = false;
                    }
                    else if (M365TargetRadio.Checked == false)
                    {
                        M365TargetRadio.Checked = false;
                        ExchangeTargetRadio.Enabled = false;
                    }
                    // The Exchange email and password boxes are refilled from the job whatever the
                    // target type; the server address box is filled only when autodiscover is off.
                    if (AutoDiscoverChkbox.Checked == true)
                    {
                        AutoDiscoverChkbox.Checked = true;
                        MailAddTextBox.Text = GlobalApp.mCurrentJob.ExEmail;
                        PassTextBox.Text = GlobalApp.mCurrentJob.EncryptPassEX;
                        AutoDiscoverChkbox.Enabled = false;
                    }
                    else
                    {
                        AutoDiscoverChkbox.Checked = false;
                        MailAddTextBox.Text = GlobalApp.mCurrentJob.ExEmail;
                        PassTextBox.Text = GlobalApp.mCurrentJob.EncryptPassEX;
                        ExIPTextBox.Text = GlobalApp.mCurrentJob.ExIP;
                        AutoDiscoverChkbox.Enabled = false;
                    }

                    if (SingleorMultipleRadio.Checked == true)
                    {
                        SingleorMultipleRadio.Checked = true;
                        SingleorMultipleRadio.Enabled = false;
                    }
                    else
                    {
                        SingleorMultipleRadio.Checked = false;
                        SingleorMultipleRadio.Enabled = false;
                    }

                    // Import stays disabled for jobs mapped from a CSV file; otherwise
                    // ImportButton keeps its current state.
                    if(ImportMapUsingCSV == true)
                    {
                        ImportButton.Enabled = false;
                    }

                    //Click on the next button in the Main Form to disable the text box to remove focus state

                    textBox1.Text = GlobalApp.mCurrentJob.job_name;
                    // Locks the job name, source selection, target choice, connection fields and
                    // mapping grids, so an edited job keeps its source, target and mappings. The
                    // controls not listed here keep the states set above.
                    textBox1.Enabled = false;
                    MultipleMailboxRadio.Enabled = false;
                    SingleMailboxRadio.Enabled = false;
                    CSVOptionRadio.Enabled = false;
                    SelectSourcePSTListGrid.Enabled = false;
                    ExchangeTargetRadio.Enabled = false;
                    M365TargetRadio.Enabled = false;
                    PSTTargetRadio.Enabled = false;
                    AutoDiscoverChkbox.Enabled = false;
                    ExIPTextBox.Enabled = false;
                    MailAddTextBox.Enabled = false;
                    M365EmailId.Enabled = false;
                    M365ClientId.Enabled = false;
                    M365TenantId.Enabled = false;
                    MailboxListGrid.Enabled = false;
                    OutputPSTGrid.Enabled = false;
                    textBox6.Enabled = false;
                    SelectFileButton.Enabled = false;

                    if (AutoRegisterRadio.Checked == true)
                    {
                        AutoRegisterRadio.Checked = true;
                        AutoRegisterRadio.Enabled = false;
                    }
                    else
                    {
                        AutoRegisterRadio.Checked = false;
                        AutoRegisterRadio.Enabled = false;
                    }

                    // Filter
                    FilterMigrateAllRadio.Checked = true;
                    FilterMigrateAllRadio.Enabled = true;
                    DraftChckBox.Enabled = true;

                    // A filter value of 1 checks its box; any other value, such as 0, unchecks it.
                    // The same rule applies to every item type below.
                    if (GlobalApp.mCurrentJob.DraftFilter == 1)
                    {
                        DraftChckBox.Checked = true;
                    }
                    else
                    {
                        DraftChckBox.Checked = false;
                    }

                    DeletedChckBox.Enabled = true;

                    if (GlobalApp.mCurrentJob.DeletedFilter == 1)
                    {
                        DeletedChckBox.Checked = true;
                    }
                    else
                    {
                        DeletedChckBox.Checked = false;
                    }

                    JunkChckBox.Enabled = true;

                    if (GlobalApp.mCurrentJob.JunkEmailFilter == 1)
                    {
                        JunkChckBox.Checked = true;
                    }
                    else
                    {
                        JunkChckBox.Checked = false;
                    }

                    JournalchckBox.Enabled = true;

                    if (GlobalApp.mCurrentJob.JournalFilter == 1)
                    {
                        JournalchckBox.Checked = true;
                    }
                    else
                    {
                        JournalchckBox.Checked = false;
                    }

                    NoteschckBox.Enabled = true;

                    if (GlobalApp.mCurrentJob.NotesFilter == 1)
                    {
                        NoteschckBox.Checked = true;
                    }
                    else
                    {
                        NoteschckBox.Checked = false;
                    }

                    TasksChkBox.Enabled = true;

                    if (GlobalApp.mCurrentJob.TaskFilter == 1)
                    {
                        TasksChkBox.Checked = true;
                    }
                    else
                    {
                        TasksChkBox.Checked = false;
                    }

                    CalanderChkBox.Enabled = true;

                    if (GlobalApp.mCurrentJob.CalenderFilter == 1)
                    {
                        CalanderChkBox.Checked = true;
                    }
                    else
                    {
                        CalanderChkBox.Checked = false;
                    }

                    ContactChckBox.Enabled = true;

                    if (GlobalApp.mCurrentJob.ContactFilter == 1)
                    {
                        ContactChckBox.Checked = true;
                    }
                    else
                    {
                        ContactChckBox.Checked = false;
                    }

                    EmailChkbox.Enabled = true;

                    if (GlobalApp.mCurrentJob.EmailFilter == 1)
                    {
                        EmailChkbox.Checked = true;
                    }
                    else
                    {
                        EmailChkbox.Checked = false;
                    }

                    // Same grid setup as the create path, so the source grid looks the same in
                    // both modes.
                    SelectSourcePSTListGrid.AllowUserToAddRows = false;
                    SelectSourcePSTListGrid.AllowUserToResizeRows = false;
                    SelectSourcePSTListGrid.AllowUserToResizeColumns = false;
                    SelectSourcePSTListGrid.RowHeadersVisible = false;
                    SelectSourcePSTListGrid.ReadOnly = true;
                    SelectSourcePSTListGrid.EnableHeadersVisualStyles = false;
                    SelectSourcePSTListGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

                    // Styling
                    SelectSourcePSTListGrid.RowsDefaultCellStyle.Font = new Font("Segoe UI", 8.5f); // Smaller row font
                    SelectSourcePSTListGrid.RowsDefaultCellStyle.ForeColor = Color.FromArgb(70, 70, 70);
                    SelectSourcePSTListGrid.RowsDefaultCellStyle.BackColor = Color.White;
                    SelectSourcePSTListGrid.CellBorderStyle = DataGridViewCellBorderStyle.None;
                    SelectSourcePSTListGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                    SelectSourcePSTListGrid.ColumnHeadersHeight = 32;

                    // General appearance
                    SelectSourcePSTListGrid.DefaultCellStyle.BackColor = Color.White;
                    SelectSourcePSTListGrid.DefaultCellStyle.SelectionBackColor = Color.LightBlue; // Slightly darker selection
                    SelectSourcePSTListGrid.EnableHeadersVisualStyles = false;

                    // Header styling
                    SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(240, 240, 240);
                    SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.ForeColor = Color.FromArgb(70, 70, 70);
                    SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 8.5f); // Smaller header font

                    // Colors
                    SelectSourcePSTListGrid.CellBorderStyle = DataGridViewCellBorderStyle.Single;
                    SelectSourcePSTListGrid.GridColor = Color.LightGray;
                    SelectSourcePSTListGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
                    SelectSourcePSTListGrid.DefaultCellStyle.SelectionBackColor = Color.LightGray;
                    SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.SelectionBackColor = SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.BackColor;
                    SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.SelectionForeColor = SelectSourcePSTListGrid.ColumnHeadersDefaultCellStyle.ForeColor;
                    SelectSourcePSTListGrid.ClearSelection();
                    SelectSourcePSTListGrid.DefaultCellStyle.SelectionForeColor = Color.FromArgb(70, 70, 70);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; nothing is shown to the user and the form stays open
                // in whatever state was reached.
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// Filters the mapping grid as the search text changes. The text is trimmed and lowercased,
        /// and a row matches when its source file path or target mailbox contains it, in any letter
        /// case. Rows whose field is null simply fail that part of the match.
        /// </summary>
        private void TextBox6_TextChanged(object sender, EventArgs e)
        {
            string searchText = textBox6.Text.Trim().ToLower();

            // Empty or all-space text shows every row again. Clearing the box in TextBox6_Enter
            // comes through here and restores the full list.
            if (string.IsNullOrEmpty(searchText))
            {
                // Show all rows if search box is empty

                OutputPSTGrid.DataSource = new BindingList<MailboxMappingRow>(mappingList);
                return;
            }

            // Filter the list (match file path or mailbox)
            var filtered = mappingList
                .Where(m =>
                    (m.SourceFilePath != null && m.SourceFilePath.ToLower().Contains(searchText)) ||
                    (m.TargetMailbox != null && m.TargetMailbox.ToLower().Contains(searchText)))
                .ToList();

            // Create a new BindingList for the DataGridView
            OutputPSTGrid.DataSource = new BindingList<MailboxMappingRow>(filtered);
        }

        /// <summary>
        /// Removes the grey placeholder when the box gains focus, so typing starts from an empty
        /// box; any other text the user typed is kept.
        /// </summary>
        private void TextBox6_Enter(object sender, EventArgs e)
        {
            if (textBox6.Text == "Search for mailbox")
            {
                textBox6.Text = "";
                textBox6.ForeColor = System.Drawing.Color.Black;
            }
        }
        /// <summary>
        /// Puts the placeholder back when the box is left empty or blank.
        /// </summary>
        private void TextBox6_Leave(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(textBox6.Text))
            {
                // Setting the placeholder raises TextChanged, which filters the grid by the
                // placeholder words themselves.
                textBox6.Text = "Search for mailbox";
                textBox6.ForeColor = System.Drawing.Color.Gray;

                // Rebinding to the full list here undoes that filter, so the grid shows every row
                // again after the placeholder returns.
                OutputPSTGrid.DataSource = new BindingList<MailboxMappingRow>(mappingList);
            }
        }
    }
}
