using QuavaVex.Properties;
using System.Drawing;
using System.Windows.Forms;

namespace QuavaVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Builds the window layout; suspended layouts resume only after all controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            panel1 = new Panel();
            pictureBox1 = new PictureBox();
            LoginButton = new Button();
            BuyNowButton = new Button();
            HelpButton = new Button();
            JobButton = new Button();
            splitContainerForm = new SplitContainer();
            dataGridViewJob = new DataGridView();
            splitContainerBottom = new SplitContainer();
            dataGridView1 = new DataGridView();
            pictureBox3 = new PictureBox();
            label1 = new Label();
            splitContainerLast = new SplitContainer();
            pictureBox4 = new PictureBox();
            dataGridView2 = new DataGridView();
            DatagridView2label = new Label();
            propertyGrid1 = new PropertyGrid();
            JobSummaryLabel = new Label();
            panel2 = new Panel();
            buttonRegister = new Button();
            StopButton = new Button();
            SubLoginButton = new Button();
            SubBuyNowButton = new Button();
            AboutButton = new Button();
            SupportButton = new Button();
            KnowledgeBaseButton = new Button();
            SubHelpButton = new Button();
            PauseButton = new Button();
            StartButton = new Button();
            DeleteButton = new Button();
            EditButton = new Button();
            NewButton = new Button();
            verticalLine = new Panel();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)splitContainerForm).BeginInit();
            splitContainerForm.Panel1.SuspendLayout();
            splitContainerForm.Panel2.SuspendLayout();
            splitContainerForm.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dataGridViewJob).BeginInit();
            ((System.ComponentModel.ISupportInitialize)splitContainerBottom).BeginInit();
            splitContainerBottom.Panel1.SuspendLayout();
            splitContainerBottom.Panel2.SuspendLayout();
            splitContainerBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox3).BeginInit();
            ((System.ComponentModel.ISupportInitialize)splitContainerLast).BeginInit();
            splitContainerLast.Panel1.SuspendLayout();
            splitContainerLast.Panel2.SuspendLayout();
            splitContainerLast.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox4).BeginInit();
            ((System.ComponentModel.ISupportInitialize)dataGridView2).BeginInit();
            panel2.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BackColor = Color.FromArgb(0, 32, 90);
            panel1.Controls.Add(pictureBox1);
            panel1.Controls.Add(LoginButton);
            panel1.Controls.Add(BuyNowButton);
            panel1.Controls.Add(HelpButton);
            panel1.Controls.Add(JobButton);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new Size(1016, 43);
            panel1.TabIndex = 1;
            // 
            // pictureBox1
            // 
            pictureBox1.Anchor = AnchorStyles.Right;
            pictureBox1.Image = (Image)Resources.cylarellogo;
            pictureBox1.Location = new Point(914, 6);
            pictureBox1.Name = "pictureBox1";
            pictureBox1.Size = new Size(98, 32);
            pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBox1.TabIndex = 2;
            pictureBox1.TabStop = false;
            // 
            // LoginButton
            // 
            LoginButton.BackColor = Color.FromArgb(0, 32, 90);
            LoginButton.FlatAppearance.BorderSize = 0;
            LoginButton.FlatStyle = FlatStyle.Flat;
            LoginButton.Font = new Font("Segoe UI Semibold", 10F);
            LoginButton.ForeColor = Color.White;
            LoginButton.Location = new Point(373, -2);
            LoginButton.Name = "LoginButton";
            LoginButton.Size = new Size(125, 49);
            LoginButton.TabIndex = 0;
            LoginButton.Text = "My Account";
            LoginButton.UseVisualStyleBackColor = true;
            // 
            // BuyNowButton
            // 
            BuyNowButton.BackColor = Color.FromArgb(0, 32, 90);
            BuyNowButton.FlatAppearance.BorderSize = 0;
            BuyNowButton.FlatStyle = FlatStyle.Flat;
            BuyNowButton.Font = new Font("Segoe UI Semibold", 10F);
            BuyNowButton.ForeColor = Color.White;
            BuyNowButton.Location = new Point(248, -2);
            BuyNowButton.Name = "BuyNowButton";
            BuyNowButton.Size = new Size(125, 49);
            BuyNowButton.TabIndex = 0;
            BuyNowButton.Text = "Buy Now";
            BuyNowButton.UseVisualStyleBackColor = true;
            // 
            // HelpButton
            // 
            HelpButton.BackColor = Color.FromArgb(0, 32, 90);
            HelpButton.FlatAppearance.BorderSize = 0;
            HelpButton.FlatStyle = FlatStyle.Flat;
            HelpButton.Font = new Font("Segoe UI Semibold", 10F);
            HelpButton.ForeColor = Color.White;
            HelpButton.Location = new Point(123, -2);
            HelpButton.Name = "HelpButton";
            HelpButton.Size = new Size(125, 49);
            HelpButton.TabIndex = 0;
            HelpButton.Text = "Help";
            HelpButton.UseVisualStyleBackColor = true;
            // 
            // JobButton
            // 
            JobButton.BackColor = Color.FromArgb(0, 32, 90);
            JobButton.FlatAppearance.BorderSize = 0;
            JobButton.FlatStyle = FlatStyle.Flat;
            JobButton.Font = new Font("Segoe UI Semibold", 10F);
            JobButton.ForeColor = Color.White;
            JobButton.Location = new Point(-2, -2);
            JobButton.Name = "JobButton";
            JobButton.Size = new Size(125, 49);
            JobButton.TabIndex = 0;
            JobButton.Text = "JOB";
            JobButton.UseVisualStyleBackColor = true;
            // 
            // splitContainerForm
            // 
            splitContainerForm.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splitContainerForm.CausesValidation = false;
            splitContainerForm.ForeColor = Color.White;
            splitContainerForm.Location = new Point(1, 82);
            splitContainerForm.Name = "splitContainerForm";
            // 
            // splitContainerForm.Panel1
            // 
            splitContainerForm.Panel1.AccessibleRole = AccessibleRole.None;
            splitContainerForm.Panel1.Controls.Add(dataGridViewJob);
            splitContainerForm.Panel1.Margin = new Padding(2, 2, 2, 2);
            // 
            // splitContainerForm.Panel2
            // 
            splitContainerForm.Panel2.Controls.Add(splitContainerBottom);
            splitContainerForm.Panel2.Padding = new Padding(4, 4, 4, 4);
            splitContainerForm.Size = new Size(1013, 476);
            splitContainerForm.SplitterDistance = 133;
            splitContainerForm.SplitterWidth = 3;
            splitContainerForm.TabIndex = 1;
            // 
            // dataGridViewJob
            // 
            dataGridViewJob.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridViewJob.BackgroundColor = SystemColors.Window;
            dataGridViewJob.BorderStyle = BorderStyle.None;
            dataGridViewJob.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
            dataGridViewJob.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewJob.GridColor = Color.White;
            dataGridViewJob.Location = new Point(3, 5);
            dataGridViewJob.Name = "dataGridViewJob";
            dataGridViewJob.RowHeadersWidth = 56;
            dataGridViewJob.RowTemplate.DefaultCellStyle.Font = new Font("Segoe UI", 10F);
            dataGridViewJob.RowTemplate.DefaultCellStyle.ForeColor = Color.FromArgb(64, 64, 64);
            dataGridViewJob.RowTemplate.DefaultCellStyle.SelectionBackColor = Color.FromArgb(219, 226, 234);
            dataGridViewJob.RowTemplate.DefaultCellStyle.SelectionForeColor = Color.FromArgb(64, 64, 64);
            dataGridViewJob.Size = new Size(129, 471);
            dataGridViewJob.TabIndex = 3;
            // 
            // splitContainerBottom
            // 
            splitContainerBottom.Dock = DockStyle.Fill;
            splitContainerBottom.Location = new Point(4, 4);
            splitContainerBottom.Margin = new Padding(0);
            splitContainerBottom.Name = "splitContainerBottom";
            splitContainerBottom.Orientation = Orientation.Horizontal;
            // 
            // splitContainerBottom.Panel1
            // 
            splitContainerBottom.Panel1.BackColor = SystemColors.ControlLight;
            splitContainerBottom.Panel1.Controls.Add(dataGridView1);
            splitContainerBottom.Panel1.Controls.Add(pictureBox3);
            splitContainerBottom.Panel1.Controls.Add(label1);
            splitContainerBottom.Panel1.ForeColor = SystemColors.WindowFrame;
            // 
            // splitContainerBottom.Panel2
            // 
            splitContainerBottom.Panel2.Controls.Add(splitContainerLast);
            splitContainerBottom.Size = new Size(869, 468);
            splitContainerBottom.SplitterDistance = 271;
            splitContainerBottom.SplitterWidth = 3;
            splitContainerBottom.TabIndex = 4;
            // 
            // dataGridView1
            // 
            dataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.BorderStyle = BorderStyle.None;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Location = new Point(1, 29);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.Size = new Size(866, 240);
            dataGridView1.TabIndex = 4;
            // 
            // pictureBox3
            // 
            pictureBox3.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox3.Image = (Image)Resources.save_n;
            pictureBox3.Location = new Point(829, 3);
            pictureBox3.Name = "pictureBox3";
            pictureBox3.Size = new Size(22, 22);
            pictureBox3.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBox3.TabIndex = 4;
            pictureBox3.TabStop = false;
            pictureBox3.MouseClick += PictureBox3_MouseClick;
            pictureBox3.MouseEnter += PictureBox3_MouseEnter;
            pictureBox3.MouseLeave += PictureBox3_MouseLeave;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            label1.ForeColor = Color.Black;
            label1.Location = new Point(2, 3);
            label1.Name = "label1";
            label1.Size = new Size(142, 17);
            label1.TabIndex = 1;
            label1.Text = "Job migration process";
            // 
            // splitContainerLast
            // 
            splitContainerLast.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            splitContainerLast.Location = new Point(0, 0);
            splitContainerLast.Margin = new Padding(0);
            splitContainerLast.Name = "splitContainerLast";
            // 
            // splitContainerLast.Panel1
            // 
            splitContainerLast.Panel1.BackColor = SystemColors.ControlLight;
            splitContainerLast.Panel1.Controls.Add(pictureBox4);
            splitContainerLast.Panel1.Controls.Add(dataGridView2);
            splitContainerLast.Panel1.Controls.Add(DatagridView2label);
            splitContainerLast.Panel1.ForeColor = Color.WhiteSmoke;
            // 
            // splitContainerLast.Panel2
            // 
            splitContainerLast.Panel2.BackColor = SystemColors.ControlLight;
            splitContainerLast.Panel2.Controls.Add(propertyGrid1);
            splitContainerLast.Panel2.Controls.Add(JobSummaryLabel);
            splitContainerLast.Size = new Size(868, 208);
            splitContainerLast.SplitterDistance = 554;
            splitContainerLast.SplitterWidth = 3;
            splitContainerLast.TabIndex = 0;
            // 
            // pictureBox4
            // 
            pictureBox4.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pictureBox4.Image = (Image)Resources.save_n;
            pictureBox4.Location = new Point(512, 3);
            pictureBox4.Name = "pictureBox4";
            pictureBox4.Size = new Size(22, 23);
            pictureBox4.TabIndex = 6;
            pictureBox4.TabStop = false;
            // 
            // dataGridView2
            // 
            dataGridView2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView2.BackgroundColor = Color.White;
            dataGridView2.BorderStyle = BorderStyle.None;
            dataGridView2.CellBorderStyle = DataGridViewCellBorderStyle.None;
            dataGridView2.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView2.GridColor = SystemColors.InactiveCaption;
            dataGridView2.Location = new Point(1, 27);
            dataGridView2.Name = "dataGridView2";
            dataGridView2.Size = new Size(551, 164);
            dataGridView2.TabIndex = 4;
            // 
            // DatagridView2label
            // 
            DatagridView2label.AutoSize = true;
            DatagridView2label.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            DatagridView2label.ForeColor = Color.Black;
            DatagridView2label.Location = new Point(4, 4);
            DatagridView2label.Name = "DatagridView2label";
            DatagridView2label.Size = new Size(113, 17);
            DatagridView2label.TabIndex = 0;
            DatagridView2label.Text = "Mailbox progress";
            // 
            // propertyGrid1
            // 
            propertyGrid1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            propertyGrid1.CategoryForeColor = SystemColors.ControlDarkDark;
            propertyGrid1.CommandsForeColor = SystemColors.ControlDarkDark;
            propertyGrid1.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            propertyGrid1.HelpVisible = false;
            propertyGrid1.ImeMode = ImeMode.NoControl;
            propertyGrid1.Location = new Point(0, 28);
            propertyGrid1.Name = "propertyGrid1";
            propertyGrid1.PropertySort = PropertySort.Categorized;
            propertyGrid1.Size = new Size(321, 178);
            propertyGrid1.TabIndex = 1;
            propertyGrid1.ToolbarVisible = false;
            // 
            // JobSummaryLabel
            // 
            JobSummaryLabel.AutoSize = true;
            JobSummaryLabel.Font = new Font("Segoe UI Semibold", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            JobSummaryLabel.ForeColor = Color.Black;
            JobSummaryLabel.Location = new Point(3, 3);
            JobSummaryLabel.Name = "JobSummaryLabel";
            JobSummaryLabel.Size = new Size(91, 17);
            JobSummaryLabel.TabIndex = 5;
            JobSummaryLabel.Text = "Job summary";
            // 
            // panel2
            // 
            panel2.BackColor = Color.FromArgb(37, 78, 151);
            panel2.Controls.Add(buttonRegister);
            panel2.Controls.Add(StopButton);
            panel2.Controls.Add(SubLoginButton);
            panel2.Controls.Add(SubBuyNowButton);
            panel2.Controls.Add(AboutButton);
            panel2.Controls.Add(SupportButton);
            panel2.Controls.Add(KnowledgeBaseButton);
            panel2.Controls.Add(SubHelpButton);
            panel2.Controls.Add(PauseButton);
            panel2.Controls.Add(StartButton);
            panel2.Controls.Add(DeleteButton);
            panel2.Controls.Add(EditButton);
            panel2.Controls.Add(NewButton);
            panel2.Controls.Add(verticalLine);
            panel2.Dock = DockStyle.Top;
            panel2.Location = new Point(0, 43);
            panel2.Name = "panel2";
            panel2.Size = new Size(1016, 34);
            panel2.TabIndex = 2;
            // 
            // buttonRegister
            // 
            buttonRegister.FlatAppearance.BorderColor = Color.FromArgb(37, 78, 151);
            buttonRegister.FlatStyle = FlatStyle.Flat;
            buttonRegister.Font = new Font("Segoe UI Semibold", 9F);
            buttonRegister.ForeColor = Color.White;
            buttonRegister.Location = new Point(64, -1);
            buttonRegister.Name = "buttonRegister";
            buttonRegister.Size = new Size(97, 36);
            buttonRegister.TabIndex = 3;
            buttonRegister.Text = "Register";
            buttonRegister.UseVisualStyleBackColor = true;
            buttonRegister.MouseHover += buttonRegister_MouseHover;
            // 
            // StopButton
            // 
            StopButton.FlatAppearance.BorderColor = Color.FromArgb(37, 78, 151);
            StopButton.FlatStyle = FlatStyle.Flat;
            StopButton.Font = new Font("Segoe UI Semibold", 9F);
            StopButton.ForeColor = Color.White;
            StopButton.Location = new Point(235, -1);
            StopButton.Name = "StopButton";
            StopButton.Size = new Size(80, 36);
            StopButton.TabIndex = 2;
            StopButton.Text = "Stop";
            StopButton.UseVisualStyleBackColor = true;
            StopButton.MouseHover += StopButton_MouseHover;
            // 
            // SubLoginButton
            // 
            SubLoginButton.BackColor = Color.FromArgb(37, 78, 151);
            SubLoginButton.FlatAppearance.BorderColor = Color.FromArgb(37, 78, 151);
            SubLoginButton.FlatAppearance.BorderSize = 0;
            SubLoginButton.FlatStyle = FlatStyle.Flat;
            SubLoginButton.Font = new Font("Segoe UI Semibold", 9F);
            SubLoginButton.ForeColor = Color.White;
            SubLoginButton.Location = new Point(-1, -1);
            SubLoginButton.Name = "SubLoginButton";
            SubLoginButton.Size = new Size(61, 36);
            SubLoginButton.TabIndex = 0;
            SubLoginButton.Text = "Login";
            SubLoginButton.UseVisualStyleBackColor = true;
            SubLoginButton.MouseHover += SubLoginButton_MouseHover;
            // 
            // SubBuyNowButton
            // 
            SubBuyNowButton.BackColor = Color.FromArgb(37, 78, 151);
            SubBuyNowButton.FlatAppearance.BorderSize = 0;
            SubBuyNowButton.FlatStyle = FlatStyle.Flat;
            SubBuyNowButton.Font = new Font("Segoe UI Semibold", 9F);
            SubBuyNowButton.ForeColor = Color.White;
            SubBuyNowButton.Location = new Point(-1, -1);
            SubBuyNowButton.Name = "SubBuyNowButton";
            SubBuyNowButton.Size = new Size(71, 36);
            SubBuyNowButton.TabIndex = 0;
            SubBuyNowButton.Text = "Buy Now";
            SubBuyNowButton.UseVisualStyleBackColor = false;
            SubBuyNowButton.MouseHover += SubBuyNowButton_MouseHover;
            // 
            // AboutButton
            // 
            AboutButton.BackColor = Color.FromArgb(37, 78, 151);
            AboutButton.FlatAppearance.BorderColor = Color.FromArgb(37, 78, 151);
            AboutButton.FlatStyle = FlatStyle.Flat;
            AboutButton.Font = new Font("Segoe UI Semibold", 9F);
            AboutButton.ForeColor = Color.White;
            AboutButton.Location = new Point(243, -1);
            AboutButton.Name = "AboutButton";
            AboutButton.Size = new Size(72, 36);
            AboutButton.TabIndex = 0;
            AboutButton.Text = "About";
            AboutButton.UseVisualStyleBackColor = false;
            AboutButton.MouseHover += AboutButton_MouseHover;
            // 
            // SupportButton
            // 
            SupportButton.BackColor = Color.FromArgb(37, 78, 151);
            SupportButton.FlatAppearance.BorderSize = 0;
            SupportButton.FlatStyle = FlatStyle.Flat;
            SupportButton.Font = new Font("Segoe UI Semibold", 9F);
            SupportButton.ForeColor = Color.White;
            SupportButton.Location = new Point(177, -1);
            SupportButton.Name = "SupportButton";
            SupportButton.Size = new Size(68, 36);
            SupportButton.TabIndex = 0;
            SupportButton.Text = "Support";
            SupportButton.UseVisualStyleBackColor = false;
            SupportButton.MouseHover += SupportButton_MouseHover;
            // 
            // KnowledgeBaseButton
            // 
            KnowledgeBaseButton.BackColor = Color.FromArgb(37, 78, 151);
            KnowledgeBaseButton.FlatAppearance.BorderSize = 0;
            KnowledgeBaseButton.FlatStyle = FlatStyle.Flat;
            KnowledgeBaseButton.Font = new Font("Segoe UI Semibold", 9F);
            KnowledgeBaseButton.ForeColor = Color.White;
            KnowledgeBaseButton.Location = new Point(60, -1);
            KnowledgeBaseButton.Name = "KnowledgeBaseButton";
            KnowledgeBaseButton.Size = new Size(122, 36);
            KnowledgeBaseButton.TabIndex = 0;
            KnowledgeBaseButton.Text = "Knowledgebase";
            KnowledgeBaseButton.UseVisualStyleBackColor = false;
            KnowledgeBaseButton.MouseHover += KnowledgeBaseButton_MouseHover;
            // 
            // SubHelpButton
            // 
            SubHelpButton.BackColor = Color.FromArgb(37, 78, 151);
            SubHelpButton.FlatAppearance.BorderSize = 0;
            SubHelpButton.FlatStyle = FlatStyle.Flat;
            SubHelpButton.Font = new Font("Segoe UI Semibold", 9F);
            SubHelpButton.ForeColor = Color.White;
            SubHelpButton.Location = new Point(-1, -1);
            SubHelpButton.Name = "SubHelpButton";
            SubHelpButton.Size = new Size(56, 36);
            SubHelpButton.TabIndex = 0;
            SubHelpButton.Text = "Help";
            SubHelpButton.UseVisualStyleBackColor = false;
            SubHelpButton.MouseHover += SubHelpButton_MouseHover;
            // 
            // PauseButton
            // 
            PauseButton.BackColor = Color.FromArgb(37, 78, 151);
            PauseButton.FlatAppearance.BorderSize = 0;
            PauseButton.FlatStyle = FlatStyle.Flat;
            PauseButton.Font = new Font("Segoe UI Semibold", 9F);
            PauseButton.ForeColor = Color.White;
            PauseButton.Location = new Point(313, -1);
            PauseButton.Name = "PauseButton";
            PauseButton.Size = new Size(80, 36);
            PauseButton.TabIndex = 0;
            PauseButton.Text = "Pause";
            PauseButton.UseVisualStyleBackColor = false;
            PauseButton.MouseHover += PauseButton_MouseHover;
            // 
            // StartButton
            // 
            StartButton.BackColor = Color.FromArgb(37, 78, 151);
            StartButton.FlatAppearance.BorderColor = Color.FromArgb(37, 78, 151);
            StartButton.FlatAppearance.BorderSize = 0;
            StartButton.FlatStyle = FlatStyle.Flat;
            StartButton.Font = new Font("Segoe UI Semibold", 9F);
            StartButton.ForeColor = Color.White;
            StartButton.Location = new Point(237, -1);
            StartButton.Name = "StartButton";
            StartButton.Size = new Size(78, 36);
            StartButton.TabIndex = 0;
            StartButton.Text = "Start";
            StartButton.UseVisualStyleBackColor = false;
            StartButton.MouseHover += StartButton_MouseHover;
            // 
            // DeleteButton
            // 
            DeleteButton.BackColor = Color.FromArgb(37, 78, 151);
            DeleteButton.FlatAppearance.BorderSize = 0;
            DeleteButton.FlatStyle = FlatStyle.Flat;
            DeleteButton.Font = new Font("Segoe UI Semibold", 9F);
            DeleteButton.ForeColor = Color.White;
            DeleteButton.Location = new Point(156, -1);
            DeleteButton.Name = "DeleteButton";
            DeleteButton.Size = new Size(78, 36);
            DeleteButton.TabIndex = 0;
            DeleteButton.Text = "Delete";
            DeleteButton.UseVisualStyleBackColor = false;
            DeleteButton.MouseHover += DeleteButton_MouseHover;
            // 
            // EditButton
            // 
            EditButton.BackColor = Color.FromArgb(37, 78, 151);
            EditButton.FlatAppearance.BorderSize = 0;
            EditButton.FlatStyle = FlatStyle.Flat;
            EditButton.Font = new Font("Segoe UI Semibold", 9F);
            EditButton.ForeColor = Color.White;
            EditButton.Location = new Point(78, -1);
            EditButton.Name = "EditButton";
            EditButton.Size = new Size(80, 36);
            EditButton.TabIndex = 0;
            EditButton.Text = "Edit";
            EditButton.UseVisualStyleBackColor = false;
            EditButton.MouseHover += EditButton_MouseHover;
            // 
            // NewButton
            // 
            NewButton.BackColor = Color.FromArgb(37, 78, 151);
            NewButton.FlatAppearance.BorderColor = Color.FromArgb(37, 78, 151);
            NewButton.FlatStyle = FlatStyle.Flat;
            NewButton.Font = new Font("Segoe UI Semibold", 9F);
            NewButton.ForeColor = Color.White;
            NewButton.Location = new Point(-1, -1);
            NewButton.Name = "NewButton";
            NewButton.Size = new Size(80, 36);
            NewButton.TabIndex = 0;
            NewButton.Text = "New";
            NewButton.UseVisualStyleBackColor = true;
            NewButton.MouseHover += NewButton_MouseHover;
            // 
            // verticalLine
            // 
            verticalLine.BackColor = Color.White;
            verticalLine.Font = new Font("Segoe UI Semibold", 9F);
            verticalLine.Location = new Point(234, 2);
            verticalLine.Name = "verticalLine";
            verticalLine.Size = new Size(1, 28);
            verticalLine.TabIndex = 1;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.WhiteSmoke;
            ClientSize = new Size(1016, 567);
            Controls.Add(splitContainerForm);
            Controls.Add(panel2);
            Controls.Add(panel1);
            ForeColor = SystemColors.WindowFrame;
            Name = "Form1";
            SizeGripStyle = SizeGripStyle.Hide;
            Text = "Cylarel Migrator for Outlook";
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            splitContainerForm.Panel1.ResumeLayout(false);
            splitContainerForm.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainerForm).EndInit();
            splitContainerForm.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dataGridViewJob).EndInit();
            splitContainerBottom.Panel1.ResumeLayout(false);
            splitContainerBottom.Panel1.PerformLayout();
            splitContainerBottom.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainerBottom).EndInit();
            splitContainerBottom.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
            ((System.ComponentModel.ISupportInitialize)pictureBox3).EndInit();
            splitContainerLast.Panel1.ResumeLayout(false);
            splitContainerLast.Panel1.PerformLayout();
            splitContainerLast.Panel2.ResumeLayout(false);
            splitContainerLast.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)splitContainerLast).EndInit();
            splitContainerLast.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pictureBox4).EndInit();
            ((System.ComponentModel.ISupportInitialize)dataGridView2).EndInit();
            panel2.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
