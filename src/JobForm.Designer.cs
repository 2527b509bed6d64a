using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EmailAddress = Microsoft.Exchange.WebServices.Data.EmailAddress;

namespace QuavaVex
{
    public partial class JobForm : Form
    {

        private void SelectSourceLabel_Click(object sender, EventArgs e)
        {
            counter = 2;
            SelectSourceLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            if (selectedFiles.Count > 0)
            {
                SelectSourcePanel.Show();
                SelectSourcePSTListGrid.Show();
                if (MultipleMailboxRadio.Checked)
                {
                    SelectSourceAddFileBtn.Show();
                }
                
            }
            else
            {
                SelectSourcePanel.Show();
                SelectSourcePSTListGrid.Hide();
            }
            if (!MultipleMailboxRadio.Checked)
            {
                SelectSourceAddFileBtn.Hide();
            }
            JobFormBackButton.Enabled = true;
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = Color.FromArgb(221, 230, 242);
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;
        }

        private void SelectTargetLabel_Click(object sender, EventArgs e)
        {
            SelectTargetLabel.Enabled = true;
            SelectTargetPanel.Show();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();
            counter = 3;
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = Color.FromArgb(221, 230, 242);
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;
        }

        private void ConnectTargetLabel_click(Object sender, EventArgs e)
        {
            counter = 4;
            ConnectTargetLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            if (ExchangeTargetRadio.Checked)
            {
                ExConnPanel.Show();
                if (ImportMapUsingCSV)
                {
                    foreach (var item in mappingList)
                    {
                        item.ExportingTo = "Exchange";
                    }
                }
            }
            else if (M365TargetRadio.Checked)
            {
                M365ConnPanel.Show();
                if (ImportMapUsingCSV)
                {
                    foreach (var item in mappingList)
                    {
                        item.ExportingTo = "M365";
                    }
                }
                if (SingleMailboxRadio.Checked)
                {
                    IndividualLoginM365Btn.Enabled = true;
                    LoginGlblAdminBtn.Enabled = false;
                }
                else if (beditButtonFlag == 1)
                {
                    if(GlobalApp.mCurrentJob.M365MannualRegistration =="1" && GlobalApp.mCurrentJob.M365AutoRegistration != "1")
                    {
                        IndividualLoginM365Btn.Enabled = false;
                        LoginGlblAdminBtn.Enabled = false;
                    }
                    else
                    {
                        if(string.IsNullOrEmpty(GlobalApp.mCurrentJob.GlobalServiceToken) && string.IsNullOrEmpty(GlobalApp.mCurrentJob.IndividualServiceToken))
                        {
                            IndividualLoginM365Btn.Enabled = false;
                            LoginGlblAdminBtn.Enabled = true;
                        }                            
                        
                    }
                }
                else
                {
                    IndividualLoginM365Btn.Enabled = false;
                    LoginGlblAdminBtn.Enabled = true;
                } 
            }
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = Color.FromArgb(221, 230, 242);
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;
        }

        private void TargetMailboxesLabel_Click(object sender, EventArgs e)
        {
            counter = 5;
            TargetMailboxesLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Show();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();
            if (ExchangeTargetRadio.Checked || M365TargetRadio.Checked)
            {
                if(allUsers.Count > 0)
                {
                    EmailAddress user = allUsers[0];
                    if (!IsValidEmail(user.ToString()))
                    {
                        allUsers.Clear();
                    }
                    else
                    {
                        if(Exvalidate == true)
                        {
                            allUsers.Clear();
                        }
                    }
                }               
            }
            LoadMailboxesToGrid();
            StyleMailboxListGrid();            
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = Color.FromArgb(221, 230, 242);
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;

        }

        private void MapMailboxesLabel_Click(object sender, EventArgs e)
        {
            counter = 6;
            MapMailboxesLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Show();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();
            if (PSTTargetRadio.Checked)
            {                
                if(selectedFiles.Count >= 1)
                {
                    foreach (string sourceFile in selectedFiles)
                    {                        
                        allUsers.Add(sourceFile);
                    }
                }
                label26.Text = "You can change the destination path where the"
                                + " output files will be saved. By default, the"
                                + " output files are save at the source location path.";                
                checkBox1.Show();
            }
            else
            {
                label26.Text = string.Empty;
                label26.Text = "Map mailboxes (to be migrated) to the destination mailboxes."
                    + " Change mapping from the 'Edit' column. If you want to move the mailbox in a specific folder of the target"
                    + " mailbox, enter the folder name under 'Move To Folder' column.";
                checkBox1.Hide();
                
            }
            InitializeOutputPSTGrid();
            LoadMappingsToGrid(selectedFiles, allUsers);
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = Color.FromArgb(221, 230, 242);
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;
        }

        private void DateFilterLabel_Click(object sender, EventArgs e)
        {
            counter = 7;
            DateFilterLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Show();
            FolderFilterpanel.Hide();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = Color.FromArgb(221, 230, 242);
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;
        }

        private void FolderFilterLabel_Click(object sender, EventArgs e)
        {
            counter = 8;
            FolderFilterLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Show();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = Color.FromArgb(221, 230, 242);
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;
        }

        private void MaxConcurrLabel_Click(object sender, EventArgs e)
        {
            if (!EmailChkbox.Checked && !ContactChckBox.Checked && !CalanderChkBox.Checked && !TasksChkBox.Checked && !NoteschckBox.Checked
                && !JournalchckBox.Checked && !JunkChckBox.Checked && !DeletedChckBox.Checked && !DraftChckBox.Checked)
            {
                MessageForm messageForm = new MessageForm(2, "Folder type filter", "At least one folder type must be selected to proceed.");
                messageForm.ShowDialog();
                return;
            }
            counter = 9;
            MaxConcurrLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            SummaryPanel.Hide();
            MaxConcurrPanel.Show();
            MaxConcurrCmbBox.Items.Clear();
            MaxConcurrCmbBox.Items.AddRange(Enumerable.Range(1, 10).Cast<object>().ToArray());
            MaxConcurrCmbBox.SelectedItem = 5;
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = Color.FromArgb(221, 230, 242);
            SummaryLabel.BackColor = SystemColors.Control;
        }

        private void SummaryLabel_Click(object sender, EventArgs e)
        {
            counter = 10;
            SummaryLabel.Enabled = true;
            SelectTargetPanel.Hide();
            CreateJobPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            MaxConcurrPanel.Hide();
            SummaryPanel.Show();
            CreateJobLabel.BackColor = SystemColors.Control;
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = Color.FromArgb(221, 230, 242);
            FinishButtonJobForm.Enabled = true;
            NextButtonJobForm.Enabled = false;
            maxConcurency = int.Parse(MaxConcurrCmbBox.SelectedItem.ToString());
            m_jobNameLabel.Text = ": " + GlobalApp.mCurrentJob.job_name;
            m_sourceTypeLabel.Text = ": Outlook data file";
            if (ExchangeTargetRadio.Checked)
            {
                m_targetLabel.Text = ": Exchange";
            }
            else if (M365TargetRadio.Checked)
            {
                m_targetLabel.Text = ": Microsoft 365";
            }
            else
            {
                m_targetLabel.Text = ": PST";
            }
            if (!ImportMapUsingCSV)
            {
                m_totalMbox.Text = ": " + selectedFiles.Count.ToString();
            }
            else
            {
                m_totalMbox.Text = ": " + mappingList.Count.ToString();
            }
            
            if (checkBox1.Checked)
            {
                m_AutoSplitPSTLabel.Text = ": Yes";
            }
            else
            {
                m_AutoSplitPSTLabel.Text = ": No";
            }
            string dateFilterText = "";
            if (FilterMigrateAllRadio.Checked)
            {
                dateFilterText = "Migrate all items";
            }
            else if (MigrateolderthanRadio.Checked)
            {
                dateFilterText = "Migrate only items older than " + dateTimePicker1.Value.ToString("MM/dd/yyyy");
            }
            else if (MigrateitemsnotolderthanRadio.Checked)
            {
                dateFilterText = "Migrate only items not older than " + dateTimePicker2.Value.ToString("MM/dd/yyyy");
            }
            else if (SpecificfilterRadio.Checked)
            {
                dateFilterText = "Migrate only items from " + dateTimePicker3.Value.ToString("MM/dd/yyyy") + " to " + dateTimePicker4.Value.ToString("MM/dd/yyyy");
            }
            m_dateFilterLabel.Text = ": " + dateFilterText;
            string excludeFilterText = "";
            if (!EmailChkbox.Checked)
            {
                excludeFilterText = "Emails, ";
            }
            if (!ContactChckBox.Checked)
            {
                excludeFilterText += "Contacts, ";
            }
            if (!CalanderChkBox.Checked)
            {
                excludeFilterText += "Calendars, ";
            }
            if (!TasksChkBox.Checked)
            {
                excludeFilterText += "Tasks, ";
            }
            if (!NoteschckBox.Checked)
            {
                excludeFilterText += "Notes, ";
            }
            if (!JournalchckBox.Checked)
            {
                excludeFilterText += "Journals, ";
            }
            if (!JunkChckBox.Checked)
            {
                excludeFilterText += "Junk email, ";
            }
            if (!DeletedChckBox.Checked)
            {
                excludeFilterText += "Deleted items, ";
            }
            if (!DraftChckBox.Checked)
            {
                excludeFilterText += "Drafts, ";
            }
            excludeFilterText = excludeFilterText.TrimEnd(' ');
            excludeFilterText = excludeFilterText.TrimEnd(',');
            if (excludeFilterText == "")
            {
                m_FolderfilterLabel.Text = ": Migrate all items";
            }
            else
            {
                m_FolderfilterLabel.Text = ": Exclude - " + excludeFilterText;
            }


            m_ConcurentmboxLabel.Text = ": " + maxConcurency.ToString();
        }

        private void SingleorMultipleRadio_click(object sender, EventArgs e)
        {
            MultipleMailboxRadio.Checked = true;
            MultipleMailboxRadio.Enabled = true;
            SingleMailboxRadio.Enabled = true;
            ImportButton.Enabled = false;
            ImportMapUsingCSV = false;
        }

        private void SingleMailboxRadio_click(object sender, EventArgs e)
        {
            MultipleMailboxRadio.Checked = false;
            SingleMailboxRadio.Checked = true;
            selectedFiles.Clear();
        }

        private void CSVOptionRadio_click(object sender, EventArgs e)
        {
            MultipleMailboxRadio.Checked = false;
            SingleMailboxRadio.Checked = false;
            MultipleMailboxRadio.Enabled = false;
            SingleMailboxRadio.Enabled = false;
            ImportButton.Enabled = true;
            ImportMapUsingCSV = true;
        }

        private void ImportButton_Click(object sender, System.EventArgs e)
        {
            string csvFilePath = "";
            using OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "Select already mapped CSV";
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            openFileDialog.FilterIndex = 2;
            openFileDialog.RestoreDirectory = true;
            invalidCsv = 0;
            CSVImported = false;
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                CSVImported = true;
                csvFilePath = openFileDialog.FileName;
                string secondHeader = "";
                // An empty file, or one another program holds, has no header to read and
                // falls to the invalid CSV message below.
                string exportCheckFirstRow = "";
                try
                {
                    exportCheckFirstRow = File.ReadLines(csvFilePath).FirstOrDefault() ?? "";
                }
                catch (IOException)
                {
                    invalidCsv = 1;
                }
                string[] items = exportCheckFirstRow.Split(',');
                if (items.Length > 1)
                {
                    secondHeader = items[1];
                }
                if (secondHeader == "Destination Path")
                {
                    ParsePSTCsv(csvFilePath);
                }
                else if (secondHeader == "Destination mailbox")
                {
                    ParseLive_M365csv(csvFilePath);
                }
                else
                {
                    invalidCsv = 1;
                }

                if (invalidCsv == 1)
                {
                    MessageForm messageForm = new MessageForm(2, "Invalid CSV", "Failed to load CSV \n\nDownload the sample template and use it as reference to create a valid CSV.");
                    messageForm.ShowDialog();
                    this.DialogResult = DialogResult.None;
                    ImportMapUsingCSV = false;
                    return;
                }
                MessageForm fetchSuccessfull = new MessageForm(1, "CSV imported successfully", "Successfully fetched list of all mailboxes from CSV.");
                fetchSuccessfull.ShowDialog();
                ImportMapUsingCSV = true;
            }
        }

        private async void LoadMailboxesToGrid()
        {
            if (ExchangeTargetRadio.Checked)
            {
                if (allUsers.Count > 0)
                {
                    var displayData = allUsers.Select(user => new { EmailAddress = user.Address }).ToList();
                    MailboxListGrid.DataSource = displayData;
                    MailboxListGrid.Columns[0].HeaderText = "List of Mailboxes";
                }
                else
                {
                    allUsers = connection.AutoFetchExUsers();
                    var displayData = allUsers.Select(user => new { EmailAddress = user.Address }).ToList();
                    MailboxListGrid.DataSource = displayData;
                    MailboxListGrid.Columns[0].HeaderText = "List of Mailboxes";
                }
            }
            else if (M365TargetRadio.Checked)
            {
                if (MannualRegisterM365Radio.Checked)
                {
                    if (allUsers.Count > 0)
                    {
                        var displayData = allUsers.Select(user => new { EmailAddress = user.Address }).ToList();
                        MailboxListGrid.DataSource = displayData;
                        MailboxListGrid.Columns[0].HeaderText = "List of Mailboxes";
                        MailboxListGrid.ClearSelection();
                    }
                    else
                    {
                        var usersList = await connection.AutoFetchM365Users(ClientId, TenantId, SecretValue);
                        foreach (var m365Address in usersList)
                        {
                            allUsers.Add(m365Address.Address);
                        }
                        var displayData = allUsers.Select(user => new { EmailAddress = user.Address }).ToList();
                        MailboxListGrid.DataSource = displayData;
                        MailboxListGrid.Columns[0].HeaderText = "List of Mailboxes";
                        MailboxListGrid.ClearSelection();
                    }
                }
                else if (AutoRegisterRadio.Checked)
                {
                    if (allUsers.Count > 0)
                    {
                        var displayData = allUsers.Select(user => new { EmailAddress = user.Address }).ToList();
                        MailboxListGrid.DataSource = displayData;
                        MailboxListGrid.Columns[0].HeaderText = "List of Mailboxes";
                        MailboxListGrid.ClearSelection();
                    }
                    else
                    {
                        var usersList = await connection.AutoFetchM365Users(ClientId, TenantId, SecretValue);
                        foreach (var m365Address in usersList)
                        {
                            allUsers.Add(m365Address.Address);
                        }
                        var displayData = allUsers.Select(user => new { EmailAddress = user.Address }).ToList();
                        MailboxListGrid.DataSource = displayData;
                        MailboxListGrid.Columns[0].HeaderText = "List of Mailboxes";
                        MailboxListGrid.ClearSelection();
                    }
                }
            }
            label30.Text = "If you have more than '" + allUsers.Count.ToString() + "' mailboxes in target then 'Load mailboxes using CSV' to list all the mailboxes.";
        }

        private void StyleMailboxListGrid()
        {
            MailboxListGrid.EnableHeadersVisualStyles = false;
            MailboxListGrid.ColumnHeadersDefaultCellStyle.BackColor = Color.White;
            MailboxListGrid.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9, FontStyle.Regular);
            MailboxListGrid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            MailboxListGrid.RowHeadersVisible = false;
            MailboxListGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MailboxListGrid.MultiSelect = false;
            MailboxListGrid.ReadOnly = true;
            MailboxListGrid.AllowUserToAddRows = false;
            MailboxListGrid.AllowUserToResizeRows = false;
            MailboxListGrid.AllowUserToResizeColumns = false;
            MailboxListGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            MailboxListGrid.BorderStyle = BorderStyle.FixedSingle;
            MailboxListGrid.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            MailboxListGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            MailboxListGrid.ClearSelection();
            MailboxListGrid.DefaultCellStyle.SelectionBackColor = Color.LightGray;
            MailboxListGrid.ColumnHeadersDefaultCellStyle.SelectionBackColor = MailboxListGrid.ColumnHeadersDefaultCellStyle.BackColor;
            MailboxListGrid.ColumnHeadersDefaultCellStyle.SelectionForeColor = MailboxListGrid.ColumnHeadersDefaultCellStyle.ForeColor;
            MailboxListGrid.RowsDefaultCellStyle.BackColor = Color.White;
            MailboxListGrid.RowsDefaultCellStyle.ForeColor = Color.FromArgb(70, 70, 70);
            MailboxListGrid.DefaultCellStyle.SelectionForeColor = Color.FromArgb(70, 70, 70);
        }
    }
}
