/*
 * Builds the job wizard entirely in code. The step labels sit in panel1 and the buttons in panel2,
 * while the step panels are stacked on one shared spot. PlaceControl gives each control its name,
 * text and bounds. AddStepPanel then places a step panel, hides it and fills it with its controls.
 * After the window's handle exists, JobForm_HandleCreated re-adds any step panel that already has
 * its own handle.
 */
using QuavaVex.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace QuavaVex
{
    public partial class JobForm : Form
    {
        /// <summary>
        /// Builds the wizard: the step labels down the left (panel1), the buttons along the bottom
        /// (panel2) and the ten step panels on one spot, of which the step handlers show one at a
        /// time. Only events that the constructor does not wire are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panel1 = new Panel();
            panel2 = new Panel();
            CreateJobLabel = new Label();
            SelectSourceLabel = new Label();
            SelectTargetLabel = new Label();
            ConnectTargetLabel = new Label();
            TargetMailboxesLabel = new Label();
            MapMailboxesLabel = new Label();
            DateFilterLabel = new Label();
            FolderFilterLabel = new Label();
            MaxConcurrLabel = new Label();
            SummaryLabel = new Label();
            JobFormHelpButton = new Button();
            JobFormBackButton = new Button();
            NextButtonJobForm = new Button();
            FinishButtonJobForm = new Button();
            CancelButtonJobForm = new Button();
            CreateJobPanel = new Panel();
            label2 = new Label();
            label1 = new Label();
            textBox1 = new TextBox();
            label3 = new Label();
            SingleorMultipleRadio = new RadioButton();
            groupBox2 = new GroupBox();
            SingleMailboxRadio = new RadioButton();
            MultipleMailboxRadio = new RadioButton();
            CSVOptionRadio = new RadioButton();
            ImportButton = new Button();
            label4 = new Label();
            TempCSVDownloadLink = new LinkLabel();
            label5 = new Label();
            SelectSourcePanel = new Panel();
            label6 = new Label();
            label7 = new Label();
            groupBox1 = new GroupBox();
            SelectFilepictureBox = new PictureBox();
            label8 = new Label();
            SelectFileButton = new Button();
            SelectSourceAddFileBtn = new Button();
            SelectSourcePSTListGrid = new DataGridView();
            SelectTargetPanel = new Panel();
            label9 = new Label();
            label10 = new Label();
            ExchangeTargetRadio = new RadioButton();
            M365TargetRadio = new RadioButton();
            PSTTargetRadio = new RadioButton();
            ExConnPanel = new Panel();
            label11 = new Label();
            label12 = new Label();
            AutoDiscoverChkbox = new CheckBox();
            AutoDiscoverHelpPicBox = new PictureBox();
            label13 = new Label();
            ExIPTextBox = new TextBox();
            IP_FQDNHelpPicBox = new PictureBox();
            label14 = new Label();
            MailAddTextBox = new TextBox();
            MailHelpPicBox = new PictureBox();
            label16 = new Label();
            PassTextBox = new TextBox();
            ExAdminLoginChkBox = new CheckBox();
            ExValidateButton = new Button();
            ExValidateButtonPicBox = new PictureBox();
            M365ConnPanel = new Panel();
            label15 = new Label();
            label17 = new Label();
            AutoRegisterRadio = new RadioButton();
            label18 = new Label();
            LoginGlblAdminBtn = new Button();
            M365GlobalAdminPicBox = new PictureBox();
            label19 = new Label();
            IndividualLoginM365Btn = new Button();
            M365IndividualLoginPicBox = new PictureBox();
            MannualRegisterM365Radio = new RadioButton();
            AppRegisterMannualSteps = new LinkLabel();
            label20 = new Label();
            M365EmailId = new TextBox();
            label21 = new Label();
            M365ClientId = new TextBox();
            label22 = new Label();
            M365TenantId = new TextBox();
            label23 = new Label();
            M365SecretId = new TextBox();
            label24 = new Label();
            ValidateBtnM365 = new Button();
            M365validatePicBox = new PictureBox();
            TargetMailboxPanel = new Panel();
            label27 = new Label();
            label28 = new Label();
            label29 = new Label();
            MailboxListGrid = new DataGridView();
            label30 = new Label();
            LoadTargetMailbxCSVBtn = new Button();
            CsvExportHelpPicBox = new PictureBox();
            MapMailboxPanel = new Panel();
            label25 = new Label();
            label26 = new Label();
            textBox6 = new TextBox();
            SearchpictureBox1 = new PictureBox();
            OutputPSTGrid = new DataGridView();
            checkBox1 = new CheckBox();
            editMenu = new ContextMenuStrip(components);
            FilterPanel = new Panel();
            label31 = new Label();
            label32 = new Label();
            FilterMigrateAllRadio = new RadioButton();
            MigrateolderthanRadio = new RadioButton();
            dateTimePicker1 = new DateTimePicker();
            MigrateitemsnotolderthanRadio = new RadioButton();
            dateTimePicker2 = new DateTimePicker();
            SpecificfilterRadio = new RadioButton();
            dateTimePicker3 = new DateTimePicker();
            label33 = new Label();
            dateTimePicker4 = new DateTimePicker();
            FolderFilterpanel = new Panel();
            label34 = new Label();
            label35 = new Label();
            label36 = new Label();
            EmailChkbox = new CheckBox();
            ContactChckBox = new CheckBox();
            CalanderChkBox = new CheckBox();
            TasksChkBox = new CheckBox();
            NoteschckBox = new CheckBox();
            JournalchckBox = new CheckBox();
            label37 = new Label();
            JunkChckBox = new CheckBox();
            DeletedChckBox = new CheckBox();
            DraftChckBox = new CheckBox();
            MaxConcurrPanel = new Panel();
            label38 = new Label();
            label39 = new Label();
            label40 = new Label();
            MaxConcurrCmbBox = new ComboBox();
            label41 = new Label();
            SummaryPanel = new Panel();
            label42 = new Label();
            label43 = new Label();
            label44 = new Label();
            label45 = new Label();
            label46 = new Label();
            label47 = new Label();
            label48 = new Label();
            label49 = new Label();
            label50 = new Label();
            label51 = new Label();
            m_jobNameLabel = new Label();
            m_sourceTypeLabel = new Label();
            m_targetLabel = new Label();
            m_totalMbox = new Label();
            m_AutoSplitPSTLabel = new Label();
            m_dateFilterLabel = new Label();
            m_FolderfilterLabel = new Label();
            m_ConcurentmboxLabel = new Label();
            ((System.ComponentModel.ISupportInitialize)SelectSourcePSTListGrid).BeginInit();
            ((System.ComponentModel.ISupportInitialize)MailboxListGrid).BeginInit();
            ((System.ComponentModel.ISupportInitialize)OutputPSTGrid).BeginInit();
            SuspendLayout();

            Font stepFont = new Font("Segoe UI", 9.75F);
            Font headingFont = new Font("Segoe UI Semibold", 12F);
            Font bodyFont = new Font("Segoe UI", 9F);
            // 
            // panel1: the step labels; the step handlers highlight the current one
            // 
            PlaceControl(panel1, "panel1", "", 0, 0, 190, 510);
            panel1.BackColor = SystemColors.Control;
            panel1.Font = stepFont;
            Label[] stepLabels = { CreateJobLabel, SelectSourceLabel, SelectTargetLabel, ConnectTargetLabel, TargetMailboxesLabel,
                MapMailboxesLabel, DateFilterLabel, FolderFilterLabel, MaxConcurrLabel, SummaryLabel };
            string[] stepNames = { "Create job", "Select source", "Select target", "Connect to target", "Target mailboxes",
                "Map mailboxes", "Date filter", "Folder type filter", "Max concurrency", "Summary" };
            string[] stepLabelNames = { "CreateJobLabel", "SelectSourceLabel", "SelectTargetLabel", "ConnectTargetLabel", "TargetMailboxesLabel",
                "MapMailboxesLabel", "DateFilterLabel", "FolderFilterLabel", "MaxConcurrLabel", "SummaryLabel" };
            for (int i = 0; i < stepLabels.Length; i++)
            {
                PlaceControl(stepLabels[i], stepLabelNames[i], stepNames[i], 0, 15 + i * 40, 190, 34);
                stepLabels[i].BackColor = SystemColors.Control;
                stepLabels[i].Cursor = Cursors.Hand;
                stepLabels[i].Padding = new Padding(15, 0, 0, 0);
                stepLabels[i].TextAlign = ContentAlignment.MiddleLeft;
                panel1.Controls.Add(stepLabels[i]);
            }
            // 
            // panel2: Help on the left, Back / Next / Finish / Cancel on the right
            // 
            PlaceControl(panel2, "panel2", "", 0, 510, 880, 50);
            panel2.BackColor = Color.WhiteSmoke;
            panel2.Font = bodyFont;
            PlaceControl(JobFormHelpButton, "JobFormHelpButton", "Help", 12, 10, 80, 30);
            PlaceControl(JobFormBackButton, "JobFormBackButton", "< Back", 512, 10, 84, 30);
            PlaceControl(NextButtonJobForm, "NextButtonJobForm", "Next >", 602, 10, 84, 30);
            PlaceControl(FinishButtonJobForm, "FinishButtonJobForm", "Finish", 692, 10, 84, 30);
            PlaceControl(CancelButtonJobForm, "CancelButtonJobForm", "Cancel", 782, 10, 84, 30);
            foreach (Button button in new[] { JobFormHelpButton, JobFormBackButton, NextButtonJobForm, FinishButtonJobForm, CancelButtonJobForm })
            {
                button.BackColor = Color.FromArgb(37, 78, 151);
                button.FlatAppearance.BorderSize = 0;
                button.FlatStyle = FlatStyle.Flat;
                button.ForeColor = Color.White;
                button.UseVisualStyleBackColor = false;
                panel2.Controls.Add(button);
            }
            // 
            // CreateJobPanel (step 1): job name, then files picked by hand or an already mapped CSV
            // 
            PlaceControl(label2, "label2", "Create migration job", 20, 15, 650, 28);
            PlaceControl(label1, "label1", "Job name", 20, 60, 300, 20);
            PlaceControl(textBox1, "textBox1", "", 20, 82, 400, 23);
            PlaceControl(label3, "label3", "How are the source Outlook data files (OST/PST) added?", 20, 125, 650, 20);
            PlaceControl(SingleorMultipleRadio, "SingleorMultipleRadio", "Select Outlook data files", 20, 150, 400, 24);
            // Single/multiple sit in their own box: the code checks one of them together with
            // SingleorMultipleRadio.
            PlaceControl(groupBox2, "groupBox2", "Mailboxes", 40, 178, 420, 58);
            groupBox2.BackColor = Color.White;
            PlaceControl(SingleMailboxRadio, "SingleMailboxRadio", "Single mailbox", 15, 24, 170, 24);
            PlaceControl(MultipleMailboxRadio, "MultipleMailboxRadio", "Multiple mailboxes", 200, 24, 190, 24);
            groupBox2.Controls.AddRange(new Control[] { SingleMailboxRadio, MultipleMailboxRadio });
            PlaceControl(CSVOptionRadio, "CSVOptionRadio", "Import already mapped CSV", 20, 250, 400, 24);
            PlaceControl(ImportButton, "ImportButton", "Import CSV", 40, 280, 120, 30);
            PlaceControl(label4, "label4", "Create the mapping CSV from the sample template:", 40, 322, 330, 20);
            PlaceControl(TempCSVDownloadLink, "TempCSVDownloadLink", "Download sample CSV", 370, 322, 200, 20);
            PlaceControl(label5, "label5", "With a mapped CSV the source, target mailbox and mapping steps are skipped.", 40, 350, 630, 20);
            AddStepPanel(CreateJobPanel, "CreateJobPanel", label2, headingFont, bodyFont, label1, textBox1, label3, SingleorMultipleRadio,
                groupBox2, CSVOptionRadio, ImportButton, label4, TempCSVDownloadLink, label5);
            // 
            // SelectSourcePanel (step 2): the grid's columns are made by SelectFileButton_Click
            // 
            PlaceControl(label6, "label6", "Select source file", 20, 15, 650, 28);
            PlaceControl(label7, "label7", "Select the Outlook data files (OST/PST) to migrate.", 20, 48, 650, 20);
            PlaceControl(groupBox1, "groupBox1", "Outlook data files", 20, 80, 650, 70);
            PlaceControl(SelectFilepictureBox, "SelectFilepictureBox", "", 15, 31, 20, 20);
            SelectFilepictureBox.Image = Resources.Add;
            SelectFilepictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            PlaceControl(label8, "label8", "Select OST/PST file(s)", 40, 32, 170, 20);
            PlaceControl(SelectFileButton, "SelectFileButton", "Select file", 220, 26, 120, 30);
            PlaceControl(SelectSourceAddFileBtn, "SelectSourceAddFileBtn", "Add more files", 350, 26, 120, 30);
            groupBox1.Controls.AddRange(new Control[] { SelectFilepictureBox, label8, SelectFileButton, SelectSourceAddFileBtn });
            PlaceControl(SelectSourcePSTListGrid, "SelectSourcePSTListGrid", "", 20, 165, 650, 320);
            SelectSourcePSTListGrid.BackgroundColor = Color.White;
            AddStepPanel(SelectSourcePanel, "SelectSourcePanel", label6, headingFont, bodyFont, label7, groupBox1, SelectSourcePSTListGrid);
            // 
            // SelectTargetPanel (step 3)
            // 
            PlaceControl(label9, "label9", "Select target", 20, 15, 650, 28);
            PlaceControl(label10, "label10", "Select where the mailboxes are migrated to.", 20, 48, 650, 20);
            PlaceControl(ExchangeTargetRadio, "ExchangeTargetRadio", "Exchange Server", 40, 95, 300, 26);
            PlaceControl(M365TargetRadio, "M365TargetRadio", "Microsoft 365", 40, 130, 300, 26);
            PlaceControl(PSTTargetRadio, "PSTTargetRadio", "Outlook data file (PST)", 40, 165, 300, 26);
            AddStepPanel(SelectTargetPanel, "SelectTargetPanel", label9, headingFont, bodyFont, label10, ExchangeTargetRadio, M365TargetRadio, PSTTargetRadio);
            // 
            // ExConnPanel (step 4, Exchange)
            // 
            PlaceControl(label11, "label11", "Connect to Exchange Server", 20, 15, 650, 28);
            PlaceControl(label12, "label12", "Enter the credentials of the account used for the migration.", 20, 48, 650, 20);
            PlaceControl(AutoDiscoverChkbox, "AutoDiscoverChkbox", "Use Autodiscover email", 20, 88, 200, 24);
            PlaceControl(AutoDiscoverHelpPicBox, "AutoDiscoverHelpPicBox", "", 225, 91, 18, 18);
            PlaceControl(label13, "label13", "IP address/FQDN", 20, 128, 150, 20);
            PlaceControl(ExIPTextBox, "ExIPTextBox", "", 180, 125, 300, 23);
            PlaceControl(IP_FQDNHelpPicBox, "IP_FQDNHelpPicBox", "", 490, 128, 18, 18);
            PlaceControl(label14, "label14", "Email address", 20, 163, 150, 20);
            PlaceControl(MailAddTextBox, "MailAddTextBox", "", 180, 160, 300, 23);
            PlaceControl(MailHelpPicBox, "MailHelpPicBox", "", 490, 163, 18, 18);
            PlaceControl(label16, "label16", "Password", 20, 198, 150, 20);
            PlaceControl(PassTextBox, "PassTextBox", "", 180, 195, 300, 23);
            PassTextBox.PasswordChar = '*';
            PlaceControl(ExAdminLoginChkBox, "ExAdminLoginChkBox", "Login as administrator", 180, 228, 300, 24);
            PlaceControl(ExValidateButton, "ExValidateButton", "Validate", 180, 262, 100, 30);
            PlaceControl(ExValidateButtonPicBox, "ExValidateButtonPicBox", "", 290, 267, 20, 20);
            AddStepPanel(ExConnPanel, "ExConnPanel", label11, headingFont, bodyFont, label12, AutoDiscoverChkbox, AutoDiscoverHelpPicBox, label13,
                ExIPTextBox, IP_FQDNHelpPicBox, label14, MailAddTextBox, MailHelpPicBox, label16, PassTextBox, ExAdminLoginChkBox,
                ExValidateButton, ExValidateButtonPicBox);
            // 
            // M365ConnPanel (step 4, Microsoft 365): the two registration modes
            // 
            PlaceControl(label15, "label15", "Connect to Microsoft 365", 20, 15, 650, 28);
            PlaceControl(label17, "label17", "Choose how the migration application is registered in Microsoft Entra ID.", 20, 48, 650, 20);
            PlaceControl(AutoRegisterRadio, "AutoRegisterRadio", "Register application automatically", 20, 82, 400, 24);
            PlaceControl(label18, "label18", "All mailboxes (Global Admin)", 40, 117, 270, 20);
            PlaceControl(LoginGlblAdminBtn, "LoginGlblAdminBtn", "Login as Global Admin", 320, 111, 170, 30);
            PlaceControl(M365GlobalAdminPicBox, "M365GlobalAdminPicBox", "", 500, 116, 20, 20);
            PlaceControl(label19, "label19", "Single mailbox (its own user)", 40, 153, 270, 20);
            PlaceControl(IndividualLoginM365Btn, "IndividualLoginM365Btn", "Individual login", 320, 147, 170, 30);
            PlaceControl(M365IndividualLoginPicBox, "M365IndividualLoginPicBox", "", 500, 152, 20, 20);
            PlaceControl(MannualRegisterM365Radio, "MannualRegisterM365Radio", "Register application manually", 20, 192, 260, 24);
            PlaceControl(AppRegisterMannualSteps, "AppRegisterMannualSteps", "Steps to register the application", 290, 196, 260, 20);
            PlaceControl(label20, "label20", "Email address", 40, 228, 170, 20);
            PlaceControl(M365EmailId, "M365EmailId", "", 220, 225, 300, 23);
            PlaceControl(label21, "label21", "Application (client) ID", 40, 261, 170, 20);
            PlaceControl(M365ClientId, "M365ClientId", "", 220, 258, 300, 23);
            PlaceControl(label22, "label22", "Directory (tenant) ID", 40, 294, 170, 20);
            PlaceControl(M365TenantId, "M365TenantId", "", 220, 291, 300, 23);
            PlaceControl(label23, "label23", "Client secret value", 40, 327, 170, 20);
            PlaceControl(M365SecretId, "M365SecretId", "", 220, 324, 300, 23);
            M365SecretId.PasswordChar = '*';
            PlaceControl(label24, "label24", "Fill in all four values, then click 'Validate'.", 40, 358, 480, 20);
            PlaceControl(ValidateBtnM365, "ValidateBtnM365", "Validate", 220, 384, 100, 30);
            PlaceControl(M365validatePicBox, "M365validatePicBox", "", 330, 389, 20, 20);
            AddStepPanel(M365ConnPanel, "M365ConnPanel", label15, headingFont, bodyFont, label17, AutoRegisterRadio, label18, LoginGlblAdminBtn,
                M365GlobalAdminPicBox, label19, IndividualLoginM365Btn, M365IndividualLoginPicBox, MannualRegisterM365Radio,
                AppRegisterMannualSteps, label20, M365EmailId, label21, M365ClientId, label22, M365TenantId, label23, M365SecretId,
                label24, ValidateBtnM365, M365validatePicBox);
            // 
            // TargetMailboxPanel (step 5): LoadMailboxesToGrid binds the grid; its column is generated
            // 
            PlaceControl(label27, "label27", "Target mailboxes", 20, 15, 650, 28);
            PlaceControl(label28, "label28", "Preview the list of mailboxes fetched from the target.", 20, 48, 650, 20);
            PlaceControl(label29, "label29", "These are the mailboxes offered when mapping in the next step.", 20, 70, 650, 20);
            PlaceControl(MailboxListGrid, "MailboxListGrid", "", 20, 100, 650, 300);
            MailboxListGrid.AutoGenerateColumns = true;
            MailboxListGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            MailboxListGrid.BackgroundColor = Color.White;
            PlaceControl(label30, "label30", "", 20, 408, 650, 36);
            PlaceControl(LoadTargetMailbxCSVBtn, "LoadTargetMailbxCSVBtn", "Load mailboxes using CSV", 20, 450, 190, 30);
            PlaceControl(CsvExportHelpPicBox, "CsvExportHelpPicBox", "", 220, 456, 18, 18);
            AddStepPanel(TargetMailboxPanel, "TargetMailboxPanel", label27, headingFont, bodyFont, label28, label29, MailboxListGrid, label30,
                LoadTargetMailbxCSVBtn, CsvExportHelpPicBox);
            // 
            // MapMailboxPanel (step 6): InitializeOutputPSTGrid makes the grid's columns and fills editMenu
            // 
            PlaceControl(label25, "label25", "Map mailboxes", 20, 15, 650, 28);
            PlaceControl(label26, "label26", "", 20, 46, 650, 40);
            PlaceControl(textBox6, "textBox6", "Search for mailbox", 20, 94, 300, 23);
            textBox6.ForeColor = Color.Gray;
            PlaceControl(SearchpictureBox1, "SearchpictureBox1", "", 326, 96, 20, 20);
            SearchpictureBox1.Image = Resources.search;
            PlaceControl(OutputPSTGrid, "OutputPSTGrid", "", 20, 125, 650, 330);
            OutputPSTGrid.BackgroundColor = Color.White;
            PlaceControl(checkBox1, "checkBox1", "Auto split PST", 20, 463, 250, 24);
            editMenu.Name = "editMenu";
            AddStepPanel(MapMailboxPanel, "MapMailboxPanel", label25, headingFont, bodyFont, label26, textBox6, SearchpictureBox1, OutputPSTGrid, checkBox1);
            // 
            // FilterPanel (step 7): the four date choices; dateTimePicker3..4 give a From..To range
            // 
            PlaceControl(label31, "label31", "Date filter", 20, 15, 650, 28);
            PlaceControl(label32, "label32", "Choose which items are migrated by their date.", 20, 48, 650, 20);
            PlaceControl(FilterMigrateAllRadio, "FilterMigrateAllRadio", "Migrate all items", 20, 90, 250, 24);
            PlaceControl(MigrateolderthanRadio, "MigrateolderthanRadio", "Migrate only items older than", 20, 130, 250, 24);
            PlaceControl(dateTimePicker1, "dateTimePicker1", "", 280, 130, 130, 23);
            PlaceControl(MigrateitemsnotolderthanRadio, "MigrateitemsnotolderthanRadio", "Migrate only items not older than", 20, 170, 250, 24);
            PlaceControl(dateTimePicker2, "dateTimePicker2", "", 280, 170, 130, 23);
            PlaceControl(SpecificfilterRadio, "SpecificfilterRadio", "Migrate only items from", 20, 210, 250, 24);
            PlaceControl(dateTimePicker3, "dateTimePicker3", "", 280, 210, 130, 23);
            PlaceControl(label33, "label33", "to", 420, 213, 25, 20);
            PlaceControl(dateTimePicker4, "dateTimePicker4", "", 450, 210, 130, 23);
            foreach (DateTimePicker picker in new[] { dateTimePicker1, dateTimePicker2, dateTimePicker3, dateTimePicker4 })
            {
                picker.Format = DateTimePickerFormat.Short;
            }
            dateTimePicker3.ValueChanged += dateTimePicker3_ValueChanged;
            dateTimePicker4.ValueChanged += dateTimePicker4_ValueChanged;
            AddStepPanel(FilterPanel, "FilterPanel", label31, headingFont, bodyFont, label32, FilterMigrateAllRadio, MigrateolderthanRadio,
                dateTimePicker1, MigrateitemsnotolderthanRadio, dateTimePicker2, SpecificfilterRadio, dateTimePicker3, label33, dateTimePicker4);
            // 
            // FolderFilterpanel (step 8): item types and special folders; ticked ones are migrated
            // 
            PlaceControl(label34, "label34", "Folder type filter", 20, 15, 650, 28);
            PlaceControl(label35, "label35", "Clear the folder types that should not be migrated.", 20, 48, 650, 20);
            PlaceControl(label36, "label36", "Item types", 20, 85, 200, 20);
            PlaceControl(EmailChkbox, "EmailChkbox", "Emails", 40, 110, 150, 24);
            PlaceControl(ContactChckBox, "ContactChckBox", "Contacts", 40, 140, 150, 24);
            PlaceControl(CalanderChkBox, "CalanderChkBox", "Calendars", 40, 170, 150, 24);
            PlaceControl(TasksChkBox, "TasksChkBox", "Tasks", 220, 110, 150, 24);
            PlaceControl(NoteschckBox, "NoteschckBox", "Notes", 220, 140, 150, 24);
            PlaceControl(JournalchckBox, "JournalchckBox", "Journals", 220, 170, 150, 24);
            PlaceControl(label37, "label37", "Folders", 20, 210, 200, 20);
            PlaceControl(JunkChckBox, "JunkChckBox", "Junk email", 40, 235, 150, 24);
            PlaceControl(DeletedChckBox, "DeletedChckBox", "Deleted items", 220, 235, 150, 24);
            PlaceControl(DraftChckBox, "DraftChckBox", "Drafts", 400, 235, 150, 24);
            AddStepPanel(FolderFilterpanel, "FolderFilterpanel", label34, headingFont, bodyFont, label35, label36, EmailChkbox, ContactChckBox,
                CalanderChkBox, TasksChkBox, NoteschckBox, JournalchckBox, label37, JunkChckBox, DeletedChckBox, DraftChckBox);
            // 
            // MaxConcurrPanel (step 9): MaxConcurrLabel_Click fills the items
            // 
            PlaceControl(label38, "label38", "Maximum concurrent mailboxes", 20, 15, 650, 28);
            PlaceControl(label39, "label39", "Set how many mailboxes are migrated at the same time.", 20, 48, 650, 20);
            PlaceControl(label40, "label40", "Concurrent mailboxes", 20, 95, 170, 20);
            PlaceControl(MaxConcurrCmbBox, "MaxConcurrCmbBox", "", 200, 92, 80, 23);
            MaxConcurrCmbBox.DropDownStyle = ComboBoxStyle.DropDownList;
            PlaceControl(label41, "label41", "More mailboxes at once need more memory and network bandwidth.", 20, 130, 650, 20);
            AddStepPanel(MaxConcurrPanel, "MaxConcurrPanel", label38, headingFont, bodyFont, label39, label40, MaxConcurrCmbBox, label41);
            // 
            // SummaryPanel (step 10): SummaryLabel_Click fills the m_* labels
            // 
            PlaceControl(label42, "label42", "Summary", 20, 15, 650, 28);
            PlaceControl(label43, "label43", "Review the job and click 'Finish' to save it.", 20, 48, 650, 20);
            Label[] captions = { label44, label45, label46, label47, label48, label49, label50, label51 };
            string[] captionTexts = { "Job name", "Source type", "Target", "Total mailboxes", "Auto split PST", "Date filter",
                "Folder filter", "Concurrent mailboxes" };
            Label[] values = { m_jobNameLabel, m_sourceTypeLabel, m_targetLabel, m_totalMbox, m_AutoSplitPSTLabel, m_dateFilterLabel,
                m_FolderfilterLabel, m_ConcurentmboxLabel };
            string[] valueNames = { "m_jobNameLabel", "m_sourceTypeLabel", "m_targetLabel", "m_totalMbox", "m_AutoSplitPSTLabel",
                "m_dateFilterLabel", "m_FolderfilterLabel", "m_ConcurentmboxLabel" };
            for (int i = 0; i < captions.Length; i++)
            {
                PlaceControl(captions[i], "label" + (44 + i), captionTexts[i], 20, 90 + i * 32, 170, 20);
                PlaceControl(values[i], valueNames[i], "", 190, 90 + i * 32, 480, 30);
            }
            SummaryPanel.Paint += SummaryPanel_Paint;
            AddStepPanel(SummaryPanel, "SummaryPanel", label42, headingFont, bodyFont, label43);
            SummaryPanel.Controls.AddRange(captions);
            SummaryPanel.Controls.AddRange(values);
            // 
            // helper pictures: help marks and validation state
            // 
            foreach (PictureBox help in new[] { AutoDiscoverHelpPicBox, IP_FQDNHelpPicBox, MailHelpPicBox, CsvExportHelpPicBox })
            {
                help.Image = SystemIcons.Question.ToBitmap();
                help.Cursor = Cursors.Hand;
            }
            foreach (PictureBox state in new[] { ExValidateButtonPicBox, M365GlobalAdminPicBox, M365IndividualLoginPicBox, M365validatePicBox })
            {
                state.Image = Resources.not_validate;
            }
            foreach (PictureBox picture in new[] { AutoDiscoverHelpPicBox, IP_FQDNHelpPicBox, MailHelpPicBox, CsvExportHelpPicBox,
                ExValidateButtonPicBox, M365GlobalAdminPicBox, M365IndividualLoginPicBox, M365validatePicBox, SearchpictureBox1 })
            {
                picture.SizeMode = PictureBoxSizeMode.Zoom;
                picture.TabStop = false;
            }
            // 
            // JobForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(880, 560);
            Controls.AddRange(new Control[] { CreateJobPanel, SelectSourcePanel, SelectTargetPanel, ExConnPanel, M365ConnPanel,
                TargetMailboxPanel, MapMailboxPanel, FilterPanel, FolderFilterpanel, MaxConcurrPanel, SummaryPanel, panel1, panel2 });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "JobForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Create migration job";
            ((System.ComponentModel.ISupportInitialize)SelectSourcePSTListGrid).EndInit();
            ((System.ComponentModel.ISupportInitialize)MailboxListGrid).EndInit();
            ((System.ComponentModel.ISupportInitialize)OutputPSTGrid).EndInit();
            ResumeLayout(false);
            HandleCreated += JobForm_HandleCreated;
        }

        /// <summary>
        /// Form1 reuses one JobForm, so each ShowDialog makes the window again. Under Mono a step
        /// panel that was hidden when the old window went keeps its own window, left outside the
        /// new one, and never shows again; adding it back puts it on the new window. On Windows
        /// the panels have no window yet at this point, so nothing is moved.
        /// </summary>
        private void JobForm_HandleCreated(object sender, System.EventArgs e)
        {
            // Lists every step panel, including both step 4 panels; panel1 and panel2 are not
            // re-added.
            foreach (Panel step in new[] { CreateJobPanel, SelectSourcePanel, SelectTargetPanel, ExConnPanel, M365ConnPanel,
                TargetMailboxPanel, MapMailboxPanel, FilterPanel, FolderFilterpanel, MaxConcurrPanel, SummaryPanel })
            {
                if (step.IsHandleCreated)
                {
                    // Removing and adding moves the panel to the end of Controls, the back of the
                    // z-order. That is harmless because no step panel overlaps panel1 or panel2.
                    Controls.Remove(step);
                    Controls.Add(step);
                }
            }
        }

        /// <summary>Sets the name, text and bounds every control here is given.</summary>
        private static void PlaceControl(Control control, string name, string text, int x, int y, int width, int height)
        {
            control.Name = name;
            control.Text = text;
            // Coordinates are relative to the parent each caller adds the control to afterwards.
            control.Location = new Point(x, y);
            control.Size = new Size(width, height);
        }

        /// <summary>
        /// Puts one wizard step's panel on the shared spot right of the step labels, with its
        /// heading and controls; it starts hidden until its step handler shows it.
        /// </summary>
        private static void AddStepPanel(Panel panel, string name, Label heading, Font headingFont, Font bodyFont, params Control[] controls)
        {
            // The panel starts at x 190, where panel1 ends, and stops at y 510, where panel2
            // begins; 190 + 690 fills the 880-wide client area.
            PlaceControl(panel, name, "", 190, 0, 690, 510);
            panel.BackColor = Color.White;
            panel.Font = bodyFont;
            panel.Visible = false;
            // Only the heading gets its own font; the other controls inherit bodyFont from the
            // panel.
            heading.Font = headingFont;
            heading.ForeColor = Color.FromArgb(0, 32, 90);
            panel.Controls.Add(heading);
            panel.Controls.AddRange(controls);
        }
    }
}
