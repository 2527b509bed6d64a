/*
 * Drives the step-by-step job wizard: the Next and Back handlers read the shared counter (steps 1
 * to 10) and move between panels by hiding the ones being left and calling the label handler of
 * the step being entered. Each forward step first checks what it needs, such as a unique job name,
 * at least one file in selectedFiles, or a validated connection. The file pickers fill
 * selectedFiles, and the Exchange and Microsoft 365 validate or login handlers set the connection
 * status flags that step 4 reads. For an Exchange or Microsoft 365 target, one of those must
 * succeed before Next can pass step 4 for a new job. Flags such as beditButtonFlag and
 * ImportMapUsingCSV let edited jobs and CSV mappings skip steps.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ExchangeService = Microsoft.Exchange.WebServices.Data.ExchangeService;

namespace QuavaVex
{
    public partial class JobForm : Form
    {
        /// <summary>
        /// Advances the wizard by one step and picks its work by the current value of counter. Each
        /// branch checks what the step needs, hides the panels it leaves and calls the label
        /// handler of the next step. A failed check shows a message and returns, so the visible
        /// panel stays as it was. Branches read state set elsewhere: ImportMapUsingCSV, invalidCsv
        /// and CSVImported from the CSV import, selectedFiles from the file pickers, and the
        /// connection status flags from the validate handlers.
        /// </summary>
        private void NextButtonJobForm_Click(object sender, EventArgs e)
        {
            if (counter == 1)
            {
                // The two source modes exclude each other. Choosing mailboxes clears the CSV
                // option, and choosing CSV clears both mailbox radios. In mailbox mode, multiple
                // hides the Exchange admin login box and single hides the add file button.
                if (SingleorMultipleRadio.Checked)
                {
                    if (MultipleMailboxRadio.Checked)
                    {
                        ExAdminLoginChkBox.Hide();
                    }
                    else
                    {
                        SelectSourceAddFileBtn.Hide();
                    }
                    CSVOptionRadio.Checked = false;
                }
                else if (CSVOptionRadio.Checked)
                {
                    SingleorMultipleRadio.Checked = false;
                    MultipleMailboxRadio.Checked = false;
                }

                // Name validation runs only when beditButtonFlag is 0, so an edited job keeps its
                // stored name. A blank or whitespace-only name is also cleared from the box. A
                // duplicate name is left in place so the user can change it.
                if (beditButtonFlag == 0)
                {
                    if (string.IsNullOrWhiteSpace(textBox1.Text))
                    {
                        MessageForm message = new MessageForm(1, "General", "Enter a Job name.");
                        message.ShowDialog();
                        textBox1.Clear();
                        return;
                    }
                    else if (IsUniqueJobName(textBox1.Text) != true)
                    {
                        MessageForm message = new MessageForm(1, "General", "Enter a unique Job name.");
                        message.ShowDialog();
                        return;
                    }
                    else
                    {
                        // The name goes both to the form field and to the shared current job, and
                        // step 10 reads it back from the current job for the summary.
                        job_name = textBox1.Text;
                        GlobalApp.mCurrentJob.job_name = job_name;
                    }
                }

                // An edited job skips source and target selection. A PST target goes straight to
                // the date filter and any other target type goes to the connect step. The return
                // keeps the CSV checks below from running for an edited job.
                if (beditButtonFlag == 1)
                {
                    JobFormBackButton.Enabled = true;
                    string targetType = GlobalApp.mCurrentJob.targetType;
                    if (targetType != "PST")
                    {
                        ConnectTargetLabel_click(sender, e);
                    }
                    else
                    {
                        DateFilterLabel_Click(sender, e);

                    }
                    return;
                }
                else if (ImportMapUsingCSV == false && CSVOptionRadio.Checked == true)
                {
                    MessageForm m = new MessageForm(2, "Please select CSV file", "Please select CSV file to continue. ");
                    m.ShowDialog();
                    return;
                }

                // Without a CSV mapping, the next step is source file selection.
                if (ImportMapUsingCSV == false)
                {
                    JobFormBackButton.Enabled = true;
                    SelectSourceLabel_Click(sender, e);
                    SelectTargetPanel.Hide();
                    SelectSourcePanel.Show();

                    ExConnPanel.Hide();
                    ExConnPanel.Hide();
                    M365ConnPanel.Hide();
                    MapMailboxPanel.Hide();
                    TargetMailboxPanel.Hide();
                    FilterPanel.Hide();
                    FolderFilterpanel.Hide();
                    SummaryPanel.Hide();
                }
                else if (ImportMapUsingCSV == true && invalidCsv == 0 && CSVImported == true)
                {
                    JobFormBackButton.Enabled = true;
                    SelectTargetLabel_Click(sender, e);
                    SelectTargetPanel.Show();
                    SelectSourcePanel.Hide();

                    SelectSourcePSTListGrid.Hide();
                    SelectSourceAddFileBtn.Hide();
                    ExConnPanel.Hide();
                    ExConnPanel.Hide();
                    M365ConnPanel.Hide();
                    MapMailboxPanel.Hide();
                    TargetMailboxPanel.Hide();
                    FilterPanel.Hide();
                    FolderFilterpanel.Hide();
                    SummaryPanel.Hide();
                }
                else
                {
                    MessageForm m = new MessageForm(2, "Please select CSV file", "Please select CSV file to continue. ");
                    m.ShowDialog();
                    return;

                }

            }
            else if (counter == 2)
            {
                // Step 2 needs at least one entry in selectedFiles, which is filled by
                // SelectFileButton_Click or SelectSourceAddFileBtn_Click.
                if (selectedFiles.Count > 0)
                {
                    SelectTargetPanel.Hide();
                    CreateJobPanel.Hide();
                    SelectSourcePanel.Hide();
                    SelectSourcePSTListGrid.Hide();
                    SelectSourceAddFileBtn.Hide();
                    JobFormBackButton.Enabled = true;
                    SelectTargetLabel_Click(sender, e);
                    ExConnPanel.Hide();
                    M365ConnPanel.Hide();
                    MapMailboxPanel.Hide();
                    TargetMailboxPanel.Hide();
                    FilterPanel.Hide();
                    FolderFilterpanel.Hide();
                }
                else
                {
                    MessageForm m = new MessageForm(2, "Select file", "Please select file to continue. ");
                    m.ShowDialog();
                    return;
                }

            }
            else if (counter == 3)
            {
                // Auto-discover is switched on each time step 3 is left, so the check inside the
                // Exchange branch is always true and the IP box starts disabled.
                // AutoDiscoverChkbox_click lets the user turn it off again.
                AutoDiscoverChkbox.Checked = true;
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                FilterPanel.Hide();
                FolderFilterpanel.Hide();
                if (ExchangeTargetRadio.Checked)
                {
                    if (AutoDiscoverChkbox.Checked)
                    {
                        ExIPTextBox.Enabled = false;
                    }
                    ConnectTargetLabel_click(sender, e);
                    ExMigration = true;
                    ExConnPanel.Show();
                }
                else if (M365TargetRadio.Checked)
                {
                    ConnectTargetLabel_click(sender, e);
                    M365Migration = true;
                    M365ConnPanel.Show();
                    // Manual registration enables the four credential boxes and the validate
                    // button and disables both login buttons. Auto registration disables the boxes
                    // and the validate button and leaves the login buttons as they are.
                    if (MannualRegisterM365Radio.Checked)
                    {
                        LoginGlblAdminBtn.Enabled = false;
                        IndividualLoginM365Btn.Enabled = false;
                        ValidateBtnM365.Enabled = true;
                        M365EmailId.Enabled = true;
                        M365ClientId.Enabled = true;
                        M365TenantId.Enabled = true;
                        M365SecretId.Enabled = true;

                    }
                    else if (AutoRegisterRadio.Checked)
                    {

                        M365EmailId.Enabled = false;
                        M365ClientId.Enabled = false;
                        M365TenantId.Enabled = false;
                        M365SecretId.Enabled = false;
                        ValidateBtnM365.Enabled = false;
                    }

                }
                else if (PSTTargetRadio.Checked)
                {
                    // A PST target has no connection step. With a CSV mapping the mailbox pairs
                    // are already known, so the flow goes to the date filter; otherwise it goes to
                    // mailbox mapping.
                    if (ImportMapUsingCSV == true)
                    {
                        DateFilterLabel_Click(sender, e);
                    }
                    else
                    {
                        MapMailboxesLabel_Click(sender, e);
                    }
                }
            }
            else if (counter == 4)
            {
                FilterPanel.Hide();
                FolderFilterpanel.Hide();
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                MapMailboxPanel.Hide();
                // When editing, either an Exchange validation that succeeded or a working Microsoft
                // 365 connection lets the user go on to the date filter.
                if (beditButtonFlag == 1)
                {
                    if ((Exvalidate != true || ExConnection_status != true) && M365Connection_status != true)
                    {
                        MessageForm messageForm = new MessageForm(1, "Validation Required", "Please validate the connection first");
                        messageForm.ShowDialog();
                        return;
                    }
                    else
                    {
                        DateFilterLabel_Click(sender, e);
                    }

                }
                else
                {
                    // For a new job, the chosen target must have a validated connection. Exconn
                    // and M365Conn are set so that exactly one of them is true, which records the
                    // connection used by later steps.
                    if (ExchangeTargetRadio.Checked)
                    {
                        ExConnPanel.Show();
                        if (ExConnection_status == true)
                        {
                            Exconn = true;
                            M365Conn = false;
                            if (ImportMapUsingCSV == false)
                            {
                                TargetMailboxesLabel_Click(sender, e);
                            }
                            else
                            {
                                DateFilterLabel_Click(sender, e);

                            }
                        }
                        else
                        {
                            MessageBox.Show("Please validate the connection first");
                            return;
                        }


                    }
                    else if (M365TargetRadio.Checked)
                    {
                        M365Migration = true;
                        M365ConnPanel.Show();
                        // The registration mode is read again from the radios here, because the
                        // user may have switched it while on the connection step.
                        if (MannualRegisterM365Radio.Checked)
                        {
                            M365MannualRegistration = true;
                            M365AutoRegisteration = false;

                        }
                        else if (AutoRegisterRadio.Checked)
                        {
                            M365MannualRegistration = false;
                            M365AutoRegisteration = true;

                        }

                        if (M365AutoRegisteration == true)
                        {
                            // Auto registration accepts two kinds of login, and global admin is
                            // checked first. A global admin login leads to target mailboxes, or to
                            // the date filter with a CSV mapping. An individual login skips target
                            // mailboxes and goes to mailbox mapping. If neither pair holds, no
                            // message is shown and the step does not change.
                            if (M365Connection_status == true && M365GlobalAdminService == true)
                            {
                                M365Conn = true; Exconn = false;
                                if (ImportMapUsingCSV == false)
                                {
                                    TargetMailboxesLabel_Click(sender, e);
                                }
                                else
                                {
                                    DateFilterLabel_Click(sender, e);

                                }
                            }
                            else if (M365Connection_status == true && M365IndividualService == true)
                            {
                                M365Conn = true; Exconn = false;

                                CreateJobPanel.Hide();
                                SelectSourcePanel.Hide();
                                ExConnPanel.Hide();
                                M365ConnPanel.Hide();
                                TargetMailboxPanel.Hide();
                                FilterPanel.Hide();
                                FolderFilterpanel.Hide();
                                MapMailboxesLabel_Click(sender, e);
                            }
                        }
                        else if (M365MannualRegistration == true)
                        {
                            // Manual registration needs only M365Connection_status, which
                            // StartProcessWithLoaderM365 sets from its test result.
                            if (M365Connection_status == true)
                            {
                                M365Conn = true; Exconn = false;
                                if (ImportMapUsingCSV == false)
                                {
                                    TargetMailboxesLabel_Click(sender, e);
                                }
                                else
                                {
                                    DateFilterLabel_Click(sender, e);

                                }
                            }
                            else
                            {
                                MessageForm messageForm = new MessageForm(1, "Validation Required", "Please validate the connection first");
                                messageForm.ShowDialog();
                                return;
                            }

                        }
                    }
                }
            }
            else if (counter == 5)
            {
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                // Step 5 keeps the target mailbox panel visible and moves on to mailbox mapping.
                TargetMailboxPanel.Show();
                FilterPanel.Hide();
                FolderFilterpanel.Hide();
                MapMailboxPanel.Hide();
                MapMailboxesLabel_Click(sender, e);
            }
            else if (counter == 6)
            {
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                TargetMailboxPanel.Hide();
                FilterPanel.Hide();
                FolderFilterpanel.Hide();
                // Step 6 moves on to the date filter.
                DateFilterLabel_Click(sender, e);

            }
            else if (counter == 7)
            {
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                TargetMailboxPanel.Hide();
                FilterPanel.Show();

                FolderFilterpanel.Hide();
                MapMailboxPanel.Hide();
                // Step 7 shows the date filter panel and moves on to the folder filter.
                FolderFilterLabel_Click(sender, e);

            }
            else if (counter == 8)
            {
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                TargetMailboxPanel.Hide();
                FilterPanel.Hide();
                FolderFilterpanel.Show();
                MapMailboxPanel.Hide();
                MaxConcurrPanel.Hide();
                // Step 8 shows the folder filter panel and moves on to the concurrency step.
                MaxConcurrLabel_Click(sender, e);

            }
            else if (counter == 9)
            {
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                TargetMailboxPanel.Hide();
                FilterPanel.Hide();
                FolderFilterpanel.Hide();
                MapMailboxPanel.Hide();
                MaxConcurrPanel.Show();
                // The concurrency box gets the values 1 to 5 as boxed integers, so each item's
                // text is its number.
                MaxConcurrCmbBox.Items.AddRange(Enumerable.Range(1, 5).Cast<object>().ToArray());
                SummaryPanel.Hide();
                SummaryLabel_Click(sender, e);
                // Setting SelectedItem to the integer 1 finds the boxed item 1 by value equality,
                // so the first entry is selected. This gives step 10 a value to parse even if the
                // user picks nothing.
                MaxConcurrCmbBox.SelectedItem = 1;
            }
            else if (counter == 10)
            {
                CreateJobPanel.Hide();
                SelectSourcePanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                TargetMailboxPanel.Hide();
                FilterPanel.Hide();
                FolderFilterpanel.Hide();
                MapMailboxPanel.Hide();
                MaxConcurrPanel.Hide();
                SummaryPanel.Show();
                // On the last step Finish is enabled and Next is disabled. The back handler
                // enables Next again when it leaves step 10.
                FinishButtonJobForm.Enabled = true;
                NextButtonJobForm.Enabled = false;

                // The concurrency value is read through its text form: item 3 gives "3", which
                // parses to 3. An item must be selected, and step 9 ensures this.
                maxConcurency = int.Parse(MaxConcurrCmbBox.SelectedItem.ToString());
                m_jobNameLabel.Text = ": " + GlobalApp.mCurrentJob.job_name;
                m_sourceTypeLabel.Text = ": OST";
                // The target line follows whichever target radio is checked. It reads PST when
                // neither the Exchange nor the Microsoft 365 radio is checked.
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
                // The mailbox count equals the number of entries in selectedFiles.
                m_totalMbox.Text = ": " + selectedFiles.Count.ToString();
                // checkBox1 sets the auto split PST line of the summary.
                if (checkBox1.Checked == true)
                {
                    m_AutoSplitPSTLabel.Text = ": Yes";
                }
                else
                {
                    m_AutoSplitPSTLabel.Text = ": No";
                }
                // The date and folder filter lines are fixed text here; they are not read from the
                // filter panels.
                m_dateFilterLabel.Text = ": Migrate All items";
                m_FolderfilterLabel.Text = ": Migrate All Folders";


                m_ConcurentmboxLabel.Text = ": " + maxConcurency.ToString();

            }
        }

        /// <summary>
        /// Moves the wizard one step back and again branches on counter. Most branches show the
        /// previous panel and call that step's label handler. Label colors mark the current step:
        /// the active label gets Color.FromArgb(221, 230, 242) and the label being left gets
        /// SystemColors.Control.
        /// </summary>
        private void JobFormBackButton_Click(object sender, EventArgs e)
        {
            // Because this flag is set to 1 on entry, the edit checks at steps 4 and 7 below
            // depend only on beditButtonFlag.
            nbackBtnFlag = 1;
            if (counter == 2)
            {
                CreateJobPanel.Show();
                JobFormBackButton.Enabled = true;

                SelectSourcePanel.Hide();
                CreateJobLabel_Click(sender, e);
                CreateJobLabel.BackColor = Color.FromArgb(221, 230, 242);
                SelectSourceLabel.BackColor = SystemColors.Control;
            }
            else if (counter == 3)
            {
                SelectSourcePanel.Show();
                CreateJobPanel.Hide();
                SelectTargetPanel.Hide();
                SelectSourceLabel_Click(sender, e);
                SelectTargetLabel.BackColor = SystemColors.Control;
                SelectSourceLabel.BackColor = Color.FromArgb(221, 230, 242);

            }

            else if (counter == 4)
            {
                // When editing, Next jumps from step 1 past the source and target steps, so going
                // back from here returns to the job name step.
                if (beditButtonFlag == 1 && nbackBtnFlag == 1)
                {
                    CreateJobPanel.Show();
                    JobFormBackButton.Enabled = true;

                    SelectSourcePanel.Hide();
                    CreateJobLabel_Click(sender, e);
                    CreateJobLabel.BackColor = Color.FromArgb(221, 230, 242);
                    SelectSourceLabel.BackColor = SystemColors.Control;
                }
                else
                {
                    SelectSourcePanel.Hide();
                    CreateJobPanel.Hide();
                    ExConnPanel.Hide();
                    M365ConnPanel.Hide();

                    SelectTargetPanel.Show();
                    SelectTargetLabel_Click(sender, e);
                    SelectTargetLabel.BackColor = Color.FromArgb(221, 230, 242);
                    ConnectTargetLabel.BackColor = SystemColors.Control;
                }

            }
            else if (counter == 5)
            {
                SelectSourcePanel.Hide();
                CreateJobPanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                SelectTargetPanel.Hide();
                TargetMailboxPanel.Hide();
                // For an edited PST job, step 5 goes back to job creation. The target radio checks
                // below still run afterwards, and for an Exchange or Microsoft 365 radio they open
                // the connect step.
                if (beditButtonFlag == 1)
                {
                    if (GlobalApp.mCurrentJob.targetType == "PST")
                    {
                        CreateJobLabel_Click(sender, e);
                    }
                }
                TargetMailboxesLabel.BackColor = SystemColors.Control;
                // When the job is not an edited PST job, step 5 returns to the connection step of
                // the checked target.
                if (ExchangeTargetRadio.Checked)
                {
                    ExMigration = true;
                    ExConnPanel.Show();
                    ConnectTargetLabel_click(sender, e);
                }
                else if (M365TargetRadio.Checked)
                {
                    M365Migration = true;
                    M365ConnPanel.Show();
                    ConnectTargetLabel_click(sender, e);
                }


            }
            else if (counter == 6)
            {

                SelectSourcePanel.Hide();
                CreateJobPanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();
                MapMailboxPanel.Hide();
                TargetMailboxPanel.Hide();
                MapMailboxPanel.Hide();
                SelectTargetLabel.BackColor = Color.FromArgb(221, 230, 242);
                MapMailboxesLabel.BackColor = SystemColors.Control;
                SummaryPanel.Hide();
                // From step 6, an Exchange or Microsoft 365 target returns to target mailboxes. A
                // PST target has no connect or target mailbox step, so it returns to target
                // selection.
                if (ExchangeTargetRadio.Checked || M365TargetRadio.Checked)
                {
                    TargetMailboxesLabel_Click(sender, e);
                }
                else if (PSTTargetRadio.Checked)
                {
                    SelectTargetLabel_Click(sender, e);
                }


            }
            else if (counter == 7)
            {
                // An edited PST job goes back to the job name step. Other edited jobs go back to
                // the connection step, and ExMigration and M365Migration are set so that only the
                // checked target's flag is true.
                if (beditButtonFlag == 1 && nbackBtnFlag == 1)
                {
                    if (GlobalApp.mCurrentJob.targetType == "PST")
                    {
                        CreateJobLabel_Click(sender, e);
                    }
                    else
                    {
                        TargetMailboxesLabel.BackColor = SystemColors.Control;
                        if (ExchangeTargetRadio.Checked)
                        {
                            ExMigration = true;
                            M365Migration = false;
                            ExConnPanel.Show();
                            ConnectTargetLabel_click(sender, e);
                        }
                        else if (M365TargetRadio.Checked)
                        {
                            M365Migration = true;
                            ExMigration = false;
                            M365ConnPanel.Show();

                            ConnectTargetLabel_click(sender, e);
                        }



                    }

                }

                else
                {
                    // For a new job, step 7 returns to mailbox mapping with the target mailbox
                    // panel visible.
                    SelectSourcePanel.Hide();
                    CreateJobPanel.Hide();
                    ExConnPanel.Hide();
                    M365ConnPanel.Hide();

                    FilterPanel.Hide();
                    MapMailboxPanel.Hide();
                    TargetMailboxPanel.Show();
                    MapMailboxesLabel_Click(sender, e);
                    DateFilterLabel.BackColor = SystemColors.Control;
                }


            }
            else if (counter == 8)
            {
                // Step 8 hides the filter and summary panels and returns to the date filter.
                SelectSourcePanel.Hide();
                CreateJobPanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();

                FolderFilterpanel.Hide();
                FilterPanel.Hide();
                SummaryPanel.Hide();
                FolderFilterpanel.Hide();
                DateFilterLabel_Click(sender, e);
            }
            else if (counter == 9)
            {
                // Step 9 hides the concurrency panel and returns to the folder filter.
                SelectSourcePanel.Hide();
                CreateJobPanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();

                FolderFilterpanel.Hide();
                FilterPanel.Hide();
                SummaryPanel.Hide();
                MaxConcurrPanel.Hide();
                FolderFilterLabel_Click(sender, e);

            }
            else if (counter == 10)
            {
                // Step 10 hides the summary and returns to the concurrency step.
                SelectSourcePanel.Hide();
                CreateJobPanel.Hide();
                ExConnPanel.Hide();
                M365ConnPanel.Hide();

                FolderFilterpanel.Hide();
                FilterPanel.Hide();
                MaxConcurrPanel.Hide();
                SummaryPanel.Hide();
                MaxConcurrLabel_Click(sender, e);
                // Next was disabled on reaching step 10, so it is enabled again here.
                NextButtonJobForm.Enabled = true;
            }
        }

        /// <summary>
        /// Adds more files to the source list, then rebuilds the grid from selectedFiles. Each
        /// picked path already in the list gets its own message and is skipped, and new paths are
        /// appended in pick order. The grid is rebuilt even when the dialog is cancelled, so it
        /// always matches selectedFiles.
        /// </summary>
        private void SelectSourceAddFileBtn_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "OST and PST files (*.OST;*.PST)|*.ost;*.pst";
                openFileDialog.Multiselect = true;
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    foreach (string filepath in openFileDialog.FileNames)
                    {
                        if (selectedFiles.Contains(filepath))
                        {
                            MessageForm messageForm = new MessageForm(1, "Duplicate file", filepath + " \n\nThis file is already added.");
                            messageForm.ShowDialog();
                        }
                        else
                        {
                            selectedFiles.Add(filepath);
                        }
                    }
                }
                // The grid is cleared and refilled from the whole list instead of being appended
                // to, so each listed path appears once.
                SelectSourcePSTListGrid.Rows.Clear();
                if (selectedFiles.Count >= 1)
                {
                    foreach (string filepath in selectedFiles)
                    {
                        if (filepath != string.Empty)
                        {
                            FileInfo fi = new FileInfo(filepath);
                            string name = fi.Name;
                            string path = fi.DirectoryName;
                            // Size uses integer division, so 1536 bytes shows "1 KB" and a file
                            // under 1024 bytes shows "0 KB". Here the cell holds text with a " KB"
                            // suffix, while SelectFileButton_Click stores the bare number.
                            string size = (fi.Length / 1024).ToString() + " KB";
                            SelectSourcePSTListGrid.AllowUserToAddRows = false;
                            SelectSourcePSTListGrid.Rows.Add(name, path, size);
                            SelectSourcePSTListGrid.ClearSelection();
                            SelectSourceAddFileBtn.Focus();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks the source files for the chosen mailbox mode and lists them in the grid. Single
        /// mode allows one file and hides the add button. Multiple mode allows many files, skips
        /// paths already in the list and shows the add button for later additions. Cancelling with
        /// nothing selected shows a message and returns with the grid empty; cancelling with files
        /// already selected shows them again.
        /// </summary>
        private void SelectFileButton_Click(object sender, EventArgs e)
        {
            // The grid is cleared first. In multiple mode selectedFiles is not cleared, so earlier
            // picks stay in the list; in single mode the new pick replaces them.
            SelectSourcePSTListGrid.Rows.Clear();

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                if (SingleMailboxRadio.Checked == true)
                {
                    openFileDialog.Multiselect = false;
                }
                else
                {
                    openFileDialog.Multiselect = true;
                }
                openFileDialog.Filter = "OST and PST files (*.OST;*.PST)|*.ost;*.pst";
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // In single mode the pick replaces the whole list, so selectedFiles then holds
                    // exactly one path.
                    if (SingleMailboxRadio.Checked == true)
                    {
                        singleselectedfile = openFileDialog.FileName;
                        selectedFiles.Clear();
                        selectedFiles.Add(singleselectedfile);
                        SelectSourceAddFileBtn.Hide();
                    }
                    else
                    {
                        foreach (string selectedFilePath in openFileDialog.FileNames)
                        {
                            // Paths already in the list are skipped silently here, unlike the add
                            // button handler, which reports each one.
                            if (!selectedFiles.Contains(selectedFilePath))
                            {
                                selectedFiles.Add(selectedFilePath);
                            }
                        }
                        SelectSourceAddFileBtn.Show();

                    }
                }
                else if (selectedFiles.Count <= 0)
                {
                    MessageForm messageForm = new MessageForm(2, "Select file", "Please select file to continue. ");
                    messageForm.ShowDialog();
                    return;
                }
                SelectSourcePSTListGrid.Show();


                // Columns are created only on the first call. Later calls reuse them and only
                // refill the rows.
                if (SelectSourcePSTListGrid.Columns.Count == 0)
                {

                    SelectSourcePSTListGrid.RowHeadersVisible = false;
                    SelectSourcePSTListGrid.Columns.Add("FileName", "File Name");
                    SelectSourcePSTListGrid.Columns.Add("Path", "Path");
                    SelectSourcePSTListGrid.Columns.Add("Size", "Size (KB)");

                }
                foreach (DataGridViewColumn selectSourceColumn in SelectSourcePSTListGrid.Columns)
                {
                    // Fill mode shares the grid width among the three columns by their fill
                    // weights, so the grid has no horizontal scrolling.
                    selectSourceColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                string filepath = "";
                // In single mode only the chosen file is listed.
                if (SingleMailboxRadio.Checked == true)
                {
                    // If the dialog was cancelled in single mode, singleselectedfile still holds
                    // the earlier pick, and that file is shown again.
                    filepath = singleselectedfile;
                    if (filepath != string.Empty)
                    {
                        FileInfo fi = new FileInfo(filepath);
                        string name = fi.Name;
                        string path = fi.DirectoryName;
                        long size = fi.Length / 1024;
                        SelectSourcePSTListGrid.AllowUserToAddRows = false;
                        SelectSourcePSTListGrid.Rows.Add(name, path, size);
                        SelectSourcePSTListGrid.ClearSelection();
                        SelectSourceAddFileBtn.Focus();
                    }
                }
                else if (MultipleMailboxRadio.Checked == true)
                {

                    // In multiple mode every entry of selectedFiles is listed, including earlier
                    // picks.
                    if (selectedFiles.Count >= 1)
                    {
                        foreach (string filepath1 in selectedFiles)
                        {
                            filepath = filepath1;
                            if (filepath != string.Empty)
                            {
                                FileInfo fi = new FileInfo(filepath);
                                string name = fi.Name;
                                string path = fi.DirectoryName;
                                long size = fi.Length / 1024;
                                SelectSourcePSTListGrid.AllowUserToAddRows = false;
                                SelectSourcePSTListGrid.Rows.Add(name, path, size);
                                SelectSourcePSTListGrid.ClearSelection();
                                SelectSourceAddFileBtn.Focus();
                            }
                        }
                    }
                }
                else
                {
                    // If neither mode radio is checked, the picked files are still added to
                    // selectedFiles, but the grid gets no rows and only this message appears.
                    MessageBox.Show("No file selected");
                }
            }
        }

        /// <summary>
        /// Runs the Exchange connection test on a worker thread while a loading dialog is shown.
        /// The text boxes are read into locals on the UI thread first, because the lambda runs off
        /// that thread and must not touch controls. The credentials are also stored in the Ex
        /// fields for later steps. As an async void method it returns to its caller at the first
        /// await, so its exceptions are caught here.
        /// </summary>
        private async void StartProcessWithLoaderEx()
        {
            string email = MailAddTextBox.Text.Trim();
            string password = PassTextBox.Text.Trim();
            string ip = ExIPTextBox.Text.Trim();
            bool useAutoDiscover = AutoDiscoverChkbox.Checked;

            ExEmail = email;
            ExIP = ip;
            ExPassword = password;
            ExAutoDiscoverCheck = useAutoDiscover;

            LoadingDialog loadingDialog = new LoadingDialog();
            loadingDialog.Show(this);

            try
            {
                // The empty-field check is repeated inside the worker, and failing it throws into
                // the catch below, which shows "Error: Some or all fields are empty". Exceptions
                // from ExConnection land there too. In both cases the assignment never completes,
                // so ExConnection_status keeps its earlier value.
                ExConnection_status = await Task.Run(() =>
                {
                    // Validation
                    if (string.IsNullOrWhiteSpace(email) ||
                        string.IsNullOrWhiteSpace(password) ||
                        (!useAutoDiscover && string.IsNullOrWhiteSpace(ip)))
                    {
                        throw new InvalidOperationException("Some or all fields are empty");
                    }

                    // With auto-discover on, the IP is passed as null and the server is found by
                    // discovery. The resolved email from the out parameter is not used here.
                    return connection.ExConnection(
                        1,
                        useAutoDiscover,
                        email,
                        password,
                        out string resolvedEmail,
                        useAutoDiscover ? null : ip
                    );
                });

                // The loader stays up one more second after the test finishes, before the result
                // is shown.
                await Task.Delay(1000);
                loadingDialog.Close();

                // The icon and tooltip show the result. Step 4 of NextButtonJobForm_Click reads
                // ExConnection_status to decide whether the user may go on.
                if (ExConnection_status)
                {
                    ExValidateButtonPicBox.Image = Properties.Resources.mapped;

                    toolTip1.SetToolTip(ExValidateButtonPicBox, "Connection to the server successfully validated using the provided credentials");
                }
                else
                {
                    ExValidateButtonPicBox.Image = Properties.Resources.not_validate;
                    MessageForm messageForm = new MessageForm(3, "Failed", "Connection failed");
                    messageForm.ShowDialog();
                    toolTip1.SetToolTip(ExValidateButtonPicBox, "Provide your credentials and click 'Validate'");
                }
            }
            catch (Exception ex)
            {
                loadingDialog.Close();
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message, "Error");
            }
        }
        /// <summary>
        /// Exvalidate is set before the field check, so it records that validation was attempted,
        /// not that it succeeded. The step 4 edit path checks it with ExConnection_status.
        /// </summary>
        private void ExValidateButton_click(object sender, EventArgs e)
        {
            string email = MailAddTextBox.Text.Trim();
            string password = PassTextBox.Text.Trim();
            string ip = ExIPTextBox.Text.Trim();
            bool useAutoDiscover = AutoDiscoverChkbox.Checked;

            Exvalidate = true;

            ExEmail = email;
            ExIP = ip;
            ExPassword = password;
            ExAutoDiscoverCheck = useAutoDiscover;
            // The IP address is required only when auto-discover is off. Trimming plus
            // IsNullOrWhiteSpace makes whitespace-only input count as empty, and this check runs
            // before the loader appears.
            if (string.IsNullOrWhiteSpace(ExEmail) ||
                string.IsNullOrWhiteSpace(ExPassword) ||
                (!ExAutoDiscoverCheck && string.IsNullOrWhiteSpace(ExIP)))
            {
                MessageForm messageForm = new MessageForm(3, "Error", "Some or All the fields are Empty.");
                messageForm.ShowDialog();
                return;
            }
            StartProcessWithLoaderEx();
        }

        /// <summary>
        /// Keeps the IP box enabled exactly when auto-discover is off, which matches the rule that
        /// an IP is required only then.
        /// </summary>
        private void AutoDiscoverChkbox_click(object sender, EventArgs e)
        {
            if (AutoDiscoverChkbox.Checked)
            {
                ExIPTextBox.Enabled = false;
            }
            else
            {
                ExIPTextBox.Enabled = true;
            }
        }

        /// <summary>
        /// Starts the interactive Microsoft 365 login for one user. M365IndividualService is set
        /// before the await, so it stays true even if no service results. Success is then judged by
        /// the form's _service field rather than a return value. On success, the login's mail
        /// address joins allUsers and becomes M365Email, and M365Connection_status lets step 4
        /// route to mailbox mapping.
        /// </summary>
        private async void IndividualLoginM365Btn_Click(object sender, EventArgs e)
        {
            M365IndividualService = true;
            await connection.GenerateIndividualM365Service();
            if (_service != null)
            {
                M365Connection_status = true;
                M365IndividualLoginPicBox.Image = Properties.Resources.mapped;
                allUsers.Add(connection.mailid);
                M365Email = connection.mailid;
            }
        }

        /// <summary>
        /// Runs the Microsoft 365 app credential test on a worker thread under a loading dialog.
        /// The four values go into form fields first, and the lambda reads those fields on the
        /// worker thread. The connection counts as good when M365Connection returns a non-null
        /// service. The ExchangeService created at the start is replaced by that call's result.
        /// </summary>
        private async void StartProcessWithLoaderM365()
        {
            M365Email = M365EmailId.Text.Trim();
            ClientId = M365ClientId.Text.Trim();
            TenantId = M365TenantId.Text.Trim();
            SecretValue = M365SecretId.Text.Trim();
            ExchangeService exchangeService = new ExchangeService();

            LoadingDialog loadingDialog = new LoadingDialog();
            loadingDialog.Show(this);

            try
            {
                // Empty fields and connection errors both throw into the catch below, which leaves
                // M365Connection_status at its earlier value.
                M365Connection_status = await Task.Run(() =>
                {
                    // Validation inside background thread
                    if (string.IsNullOrWhiteSpace(M365Email) ||
                        string.IsNullOrWhiteSpace(ClientId) ||
                        string.IsNullOrWhiteSpace(TenantId) ||
                        string.IsNullOrWhiteSpace(SecretValue))
                    {
                        throw new InvalidOperationException("Some or all fields are empty");
                    }

                    exchangeService = connection.M365Connection(1, M365Email, ClientId, TenantId, SecretValue, out string resolvedEmail);
                    return exchangeService != null;
                });

                await Task.Delay(1000); // Optional UX delay
                loadingDialog.Close();

                // Only the icon changes here. Step 4 of NextButtonJobForm_Click reads
                // M365Connection_status to decide whether to continue.
                if (M365Connection_status)
                {
                    M365validatePicBox.Image = Properties.Resources.mapped;
                }
                else
                {
                    M365validatePicBox.Image = Properties.Resources.not_validate;
                    MessageBox.Show("Connection failed", "Failure");
                }
            }
            catch (Exception ex)
            {
                loadingDialog.Close();
                MessageBox.Show("Error: " + ex.Message, "Error");
            }
        }


        /// <summary>
        /// Switching to manual registration enables only the validate button and disables both
        /// login buttons. The credential boxes are enabled at step 3 of NextButtonJobForm_Click,
        /// not here.
        /// </summary>
        private void MannualRegisterM365Radio_Click(object sender, EventArgs e)
        {
            LoginGlblAdminBtn.Enabled = false;
            IndividualLoginM365Btn.Enabled = false;
            ValidateBtnM365.Enabled = true;
        }

        /// <summary>
        /// Checks the four Microsoft 365 fields before starting the test. Values are trimmed first,
        /// so whitespace-only input counts as empty: a tenant id of two spaces trims to length 0
        /// and stops here with a message.
        /// </summary>
        private void ValidateBtnM365_click(object sender, EventArgs e)
        {
            M365ConnPanel.Show();
            M365Email = M365EmailId.Text.Trim();
            ClientId = M365ClientId.Text.Trim();
            TenantId = M365TenantId.Text.Trim();
            SecretValue = M365SecretId.Text.Trim();

            bool emptyEmail = (M365Email.Length == 0); bool emptyClientId = (ClientId.Length == 0); bool emptyTenantId = (TenantId.Length == 0);
            bool emptySecret = (SecretValue.Length == 0);

            if (emptyEmail || emptyClientId || emptyTenantId || emptySecret)
            {
                MessageBox.Show("Some or all the fields are empty");
            }
            else
            {
                StartProcessWithLoaderM365();
            }
        }

        /// <summary>
        /// Returns the wizard to the first step. Counter goes back to 1 and Back is disabled
        /// because there is no earlier step. Every other panel is hidden, only the job name label
        /// is highlighted, and Next is enabled. JobFormBackButton_Click calls this when it goes
        /// back to the job name step.
        /// </summary>
        private void CreateJobLabel_Click(object sender, EventArgs e)
        {
            counter = 1;
            CreateJobLabel.Enabled = true;
            JobFormBackButton.Enabled = false;

            SelectTargetPanel.Hide();
            SelectSourcePanel.Hide();
            SelectSourcePSTListGrid.Hide();
            SelectSourceAddFileBtn.Hide();
            ExConnPanel.Hide();
            ExConnPanel.Hide();
            M365ConnPanel.Hide();
            MapMailboxPanel.Hide();
            TargetMailboxPanel.Hide();
            FilterPanel.Hide();
            FolderFilterpanel.Hide();
            CreateJobPanel.Show();
            MaxConcurrPanel.Hide();
            SummaryPanel.Hide();

            CreateJobLabel.BackColor = Color.FromArgb(221, 230, 242);
            SelectSourceLabel.BackColor = SystemColors.Control;
            SelectTargetLabel.BackColor = SystemColors.Control;
            ConnectTargetLabel.BackColor = SystemColors.Control;
            TargetMailboxesLabel.BackColor = SystemColors.Control;
            MapMailboxesLabel.BackColor = SystemColors.Control;
            DateFilterLabel.BackColor = SystemColors.Control;
            FolderFilterLabel.BackColor = SystemColors.Control;
            MaxConcurrLabel.BackColor = SystemColors.Control;
            SummaryLabel.BackColor = SystemColors.Control;
            NextButtonJobForm.Enabled = true;
        }

    }
}
