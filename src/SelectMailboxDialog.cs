/*
 * A modal dialog that lets the user pick one target mailbox and a mailbox type from a list of
 * address strings. Three labels on the left act as tabs. Primary and Archive bind every mailbox to
 * the grid with that type, and Public Folders binds one fixed row. The chosen tab is kept both in
 * the publicfolders flag and in the back colour of PrimaryMbox, which the search handlers compare
 * to pick the type text. Typing in the search box filters by a case-insensitive substring. The
 * caller reads SelectedMailbox and SelectedMailboxType once ShowDialog returns DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static QuavaVex.JobForm;

namespace QuavaVex
{
    public class SelectMailboxDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set only by the Select button; it stays null when the dialog ends any other way.
        /// </summary>
        public string SelectedMailbox;
        public string SelectedMailboxType;
        /// <summary>
        /// Holds the caller's list by reference; every tab click and every search builds new grid
        /// rows from it. A null list makes the LINQ Select throw in every handler that rebuilds
        /// rows.
        /// </summary>
        public List<string> Mailboxes;
        /// <summary>
        /// True while the Public Folders tab is chosen. LoadMailboxList then ignores its argument,
        /// and the search handlers pass it an empty list.
        /// </summary>
        bool publicfolders;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListBox listBoxMailboxes;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button SlctMboxSelectBtn;
        private System.Windows.Forms.Button SlctMboxCancelBtn;
        private System.Windows.Forms.DataGridView SlctMboxListGrid;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox SearchTextBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label PrimaryMbox;
        private System.Windows.Forms.Label ArchiveMbox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.PictureBox pictureBox1;

        /// <summary>
        /// The buttons and search box are wired here, while the tab labels and Load are wired in
        /// InitializeComponent.
        /// </summary>
        public SelectMailboxDialog(List<string> allMailboxes, string currentSelection)
        {
            this.InitializeComponent();
            this.ShowIcon = false;
            this.CenterToScreen();
            this.Mailboxes = allMailboxes;
            this.ShowInTaskbar = false;
            this.SlctMboxSelectBtn.Click += new System.EventHandler(SlctMboxSelectBtn_Click);
            this.SlctMboxCancelBtn.Click += new System.EventHandler(SlctMboxCancelBtn_Click);
            this.SearchTextBox1.TextChanged += new System.EventHandler(SearchTextBox1_TextChanged);
            this.SearchTextBox1.Enter += new System.EventHandler(SearchTextBox1_Enter);
            this.SearchTextBox1.Leave += new System.EventHandler(SearchTextBox1_Leave);
            // Setting the placeholder raises TextChanged, which binds rows at once. PrimaryMbox is
            // not yet highlighted, so those rows read Archive mailbox until Load switches to the
            // Primary tab.
            SearchTextBox1.Text = "Search for mailbox";
            SearchTextBox1.ForeColor = System.Drawing.Color.Gray;
        }
        private void SearchTextBox1_TextChanged(object sender, EventArgs e)
        {
            // Trim and ToLower make the match ignore case and outer spaces. The placeholder is
            // compared after lowering, so a typed "Search For Mailbox" also counts as an empty
            // search.
            string searchText = SearchTextBox1.Text.Trim().ToLower();

            if ((string.IsNullOrEmpty(searchText)) || (searchText == "search for mailbox"))
            {
                // Show all mailboxes by default when nothing is entered  
                if (publicfolders == false)
                {
                    // The type text follows the highlighted tab: only the exact highlight colour
                    // on PrimaryMbox gives Primary, and any other colour gives Archive.
                    var filteredMailboxes = this.Mailboxes
                    .Select(m => new MailboxMappingRow
                    {
                        TargetMailbox = m,
                        MailboxType = (PrimaryMbox.BackColor == System.Drawing.Color.FromArgb(221, 230, 242)) ? "Primary mailbox" : "Archive mailbox"

                    })
                    .ToList();

                    LoadMailboxList(filteredMailboxes);

                }
                else
                {
                    // LoadMailboxList replaces this empty list with its fixed Public Folders row.
                    LoadMailboxList(new List<MailboxMappingRow>());
                }
            }
            else
            {
                // Filter mailboxes based on search text  
                var filteredMailboxes = this.Mailboxes
                    .Where(m => m.ToLower().Contains(searchText))
                    .Select(m => new MailboxMappingRow
                    {
                        TargetMailbox = m,
                        MailboxType = (PrimaryMbox.BackColor == System.Drawing.Color.FromArgb(221, 230, 242)) ? "Primary mailbox" : "Archive mailbox"
                    })
                    .ToList();

                LoadMailboxList(filteredMailboxes);

            }
        }
        /// <summary>
        /// Rebuilds both columns on every call, and binds them by DataPropertyName because
        /// AutoGenerateColumns is off. The argument is bound directly on the Primary and Archive
        /// tabs; otherwise it is replaced by one Public Folders row.
        /// </summary>
        public void LoadMailboxList(List<MailboxMappingRow> mailboxList)
        {
            // Use the mailboxList parameter to load the mailboxes into SlctMboxListGrid  
            this.SlctMboxListGrid.AutoGenerateColumns = false;
            this.SlctMboxListGrid.AllowUserToAddRows = false;
            this.SlctMboxListGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.SlctMboxListGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.SlctMboxListGrid.RowHeadersVisible = false;
            this.SlctMboxListGrid.RowsDefaultCellStyle.BackColor = System.Drawing.Color.White;
            this.SlctMboxListGrid.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(245, 248, 255);
            this.SlctMboxListGrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightGray;
            this.SlctMboxListGrid.EnableHeadersVisualStyles = false;
            this.SlctMboxListGrid.ColumnHeadersDefaultCellStyle.SelectionBackColor = this.SlctMboxListGrid.ColumnHeadersDefaultCellStyle.BackColor;
            this.SlctMboxListGrid.ColumnHeadersDefaultCellStyle.SelectionForeColor = this.SlctMboxListGrid.ColumnHeadersDefaultCellStyle.ForeColor;
            this.SlctMboxListGrid.ReadOnly = true;
            this.SlctMboxListGrid.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.LightGray;
            this.SlctMboxListGrid.RowsDefaultCellStyle.BackColor = System.Drawing.Color.White;
            this.SlctMboxListGrid.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(245, 248, 255);
            this.SlctMboxListGrid.BackgroundColor = System.Drawing.Color.White;
            // Clearing first stops repeated calls from stacking duplicate columns.
            this.SlctMboxListGrid.Columns.Clear();
            this.SlctMboxListGrid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Target mailbox list", DataPropertyName = "TargetMailbox", Name = "TargetMailbox" });
            this.SlctMboxListGrid.Columns.Add(new DataGridViewTextBoxColumn() { HeaderText = "Type", DataPropertyName = "MailboxType", Name = "MailboxType" });
            if (publicfolders == false)
            {
                // A List raises no change notifications, so each handler binds a new list rather
                // than editing the bound one.
                this.SlctMboxListGrid.DataSource = mailboxList;
            }
            else
            {
                BindingList<MailboxMappingRow> publicFoldersList = new BindingList<MailboxMappingRow>();
                publicFoldersList.Add(new MailboxMappingRow()
                {
                    TargetMailbox = "Public Folders",
                    MailboxType = "Public Folders",
                });
                this.SlctMboxListGrid.DataSource = publicFoldersList;
            }
            // Clears the highlight and the current row too, so Select returns only a row the user
            // clicked.
            this.SlctMboxListGrid.ClearSelection();
            this.SlctMboxListGrid.CurrentCell = null;



        }

        private void SlctMboxSelectBtn_Click(object sender, EventArgs e)
        {
            // With no row clicked, or an empty grid, there is no CurrentRow, so the click does
            // nothing and the dialog stays open.
            if (SlctMboxListGrid.CurrentRow != null)
            {
                // Cells are found by column Name, which LoadMailboxList sets. ?. leaves the field
                // null when a cell holds no value.
                SelectedMailbox = SlctMboxListGrid.CurrentRow.Cells["TargetMailbox"].Value?.ToString();
                SelectedMailboxType = SlctMboxListGrid.CurrentRow.Cells["MailboxType"].Value?.ToString();
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void SlctMboxCancelBtn_Click(object sender, EventArgs e)
        {
            // Leaves both selection fields unset.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Clears the flag before LoadMailboxList so that the list is bound and not the fixed row.
        /// It then moves the highlight colour that later searches read to choose the type.
        /// </summary>
        private void PrimaryMbox_Click_1(object sender, EventArgs e)
        {
            this.publicfolders = false;
            var allprimarymailboxes = this.Mailboxes.Select(m => new MailboxMappingRow
            {
                TargetMailbox = m,
                MailboxType = "Primary mailbox"

            }).ToList();
            LoadMailboxList(allprimarymailboxes);
            PrimaryMbox.BackColor = System.Drawing.Color.FromArgb(221, 230, 242);
            ArchiveMbox.BackColor = System.Drawing.SystemColors.Control;
            label4.BackColor = System.Drawing.SystemColors.Control;
        }

        /// <summary>
        /// Works like the Primary tab but with the Archive type. Once PrimaryMbox loses the
        /// highlight, later searches label their rows Archive mailbox.
        /// </summary>
        private void ArchiveMbox_Click_1(object sender, EventArgs e)
        {
            this.publicfolders = false;
            var allarchivemailboxes = this.Mailboxes.Select(m => new MailboxMappingRow
            {
                TargetMailbox = m,
                MailboxType = "Archive mailbox"

            }).ToList();
            LoadMailboxList(allarchivemailboxes);

            ArchiveMbox.BackColor = System.Drawing.Color.FromArgb(221, 230, 242);
            PrimaryMbox.BackColor = System.Drawing.SystemColors.Control;
            label4.BackColor = System.Drawing.SystemColors.Control;
        }

        private void label4_Click_1(object sender, EventArgs e)
        {
            // The flag is set first, so LoadMailboxList shows only the fixed Public Folders row,
            // whatever list is passed.
            this.publicfolders = true;
            var allarchivemailboxes = this.Mailboxes.Select(m => new MailboxMappingRow
            {
                TargetMailbox = m,
                MailboxType = "Archive mailbox"

            }).ToList();
            LoadMailboxList(allarchivemailboxes);
            label4.BackColor = System.Drawing.Color.FromArgb(221, 230, 242);
            PrimaryMbox.BackColor = System.Drawing.SystemColors.Control;
            ArchiveMbox.BackColor = System.Drawing.SystemColors.Control;
        }

        private void SelectMailboxDialog_Load_1(object sender, EventArgs e)
        {
            // Starts on the Primary tab, which replaces the rows bound when the constructor set
            // the placeholder.
            PrimaryMbox_Click_1(sender, e);
            // The Select button takes the focus first, not the grid: on .NET Framework a grid that
            // takes the focus with no current row makes its first row current, so Select would
            // return a mailbox the user never clicked.
            this.ActiveControl = this.SlctMboxSelectBtn;
        }

        private void SearchTextBox1_Enter(object sender, EventArgs e)
        {

            // Only the placeholder is cleared on focus, so any text the user typed is kept.
            // Clearing it raises TextChanged with empty text, which rebinds the whole list.
            if (SearchTextBox1.Text == "Search for mailbox")
            {
                SearchTextBox1.Text = "";
                SearchTextBox1.ForeColor = System.Drawing.SystemColors.WindowText;
            }
        }

        private void SearchTextBox1_Leave(object sender, EventArgs e)
        {

            // Text of only whitespace counts as empty and gets the gray placeholder back. The grid
            // then shows every mailbox of the current tab, or the fixed row on Public Folders.
            if (string.IsNullOrWhiteSpace(SearchTextBox1.Text))
            {
                SearchTextBox1.Text = "Search for mailbox";
                SearchTextBox1.ForeColor = System.Drawing.Color.Gray;
                if (publicfolders == false)
                {
                    var filteredMailboxes = this.Mailboxes
                    .Select(m => new MailboxMappingRow
                    {
                        TargetMailbox = m,
                        MailboxType = (PrimaryMbox.BackColor == System.Drawing.Color.FromArgb(221, 230, 242)) ? "Primary mailbox" : "Archive mailbox"
                    })
                    .ToList();

                    LoadMailboxList(filteredMailboxes);
                }
                else
                {
                    LoadMailboxList(new List<MailboxMappingRow>());
                }

            }

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SearchTextBox1 = new System.Windows.Forms.TextBox();
            this.SlctMboxListGrid = new System.Windows.Forms.DataGridView();
            this.SlctMboxSelectBtn = new System.Windows.Forms.Button();
            this.SlctMboxCancelBtn = new System.Windows.Forms.Button();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.PrimaryMbox = new System.Windows.Forms.Label();
            this.ArchiveMbox = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.SlctMboxListGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.SearchTextBox1);
            this.panel1.Controls.Add(this.SlctMboxListGrid);
            this.panel1.Location = new System.Drawing.Point(132, 18);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(460, 367);
            this.panel1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::QuavaVex.Properties.Resources.search;
            this.pictureBox1.Location = new System.Drawing.Point(426, 65);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(20, 18);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.label1.Location = new System.Drawing.Point(21, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(425, 36);
            this.label1.TabIndex = 2;
            this.label1.Text = "This Features help you to automatically map the mailboxes of the source and target servers by comparing their email address.";
            // 
            // SearchTextBox1
            // 
            this.SearchTextBox1.Location = new System.Drawing.Point(284, 64);
            this.SearchTextBox1.Name = "SearchTextBox1";
            this.SearchTextBox1.Size = new System.Drawing.Size(163, 20);
            this.SearchTextBox1.TabIndex = 1;
            // 
            // SlctMboxListGrid
            // 
            this.SlctMboxListGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.SlctMboxListGrid.Location = new System.Drawing.Point(21, 92);
            this.SlctMboxListGrid.Name = "SlctMboxListGrid";
            this.SlctMboxListGrid.Size = new System.Drawing.Size(425, 262);
            this.SlctMboxListGrid.TabIndex = 0;
            // 
            // SlctMboxSelectBtn
            // 
            this.SlctMboxSelectBtn.Location = new System.Drawing.Point(435, 394);
            this.SlctMboxSelectBtn.Name = "SlctMboxSelectBtn";
            this.SlctMboxSelectBtn.Size = new System.Drawing.Size(64, 20);
            this.SlctMboxSelectBtn.TabIndex = 1;
            this.SlctMboxSelectBtn.Text = "Select";
            this.SlctMboxSelectBtn.UseVisualStyleBackColor = true;
            // 
            // SlctMboxCancelBtn
            // 
            this.SlctMboxCancelBtn.Location = new System.Drawing.Point(516, 394);
            this.SlctMboxCancelBtn.Name = "SlctMboxCancelBtn";
            this.SlctMboxCancelBtn.Size = new System.Drawing.Size(64, 20);
            this.SlctMboxCancelBtn.TabIndex = 2;
            this.SlctMboxCancelBtn.Text = "Cancel";
            this.SlctMboxCancelBtn.UseVisualStyleBackColor = true;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(37)))), ((int)(((byte)(78)))), ((int)(((byte)(151)))));
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 13);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(601, 5);
            this.panel2.TabIndex = 4;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(32)))), ((int)(((byte)(90)))));
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(601, 13);
            this.panel3.TabIndex = 3;
            // 
            // PrimaryMbox
            // 
            this.PrimaryMbox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.PrimaryMbox.Location = new System.Drawing.Point(0, 40);
            this.PrimaryMbox.Name = "PrimaryMbox";
            this.PrimaryMbox.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.PrimaryMbox.Size = new System.Drawing.Size(130, 36);
            this.PrimaryMbox.TabIndex = 5;
            this.PrimaryMbox.Text = "Primary Mailbox";
            this.PrimaryMbox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.PrimaryMbox.Click += new System.EventHandler(this.PrimaryMbox_Click_1);
            // 
            // ArchiveMbox
            // 
            this.ArchiveMbox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.ArchiveMbox.Location = new System.Drawing.Point(0, 78);
            this.ArchiveMbox.Name = "ArchiveMbox";
            this.ArchiveMbox.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.ArchiveMbox.Size = new System.Drawing.Size(130, 36);
            this.ArchiveMbox.TabIndex = 6;
            this.ArchiveMbox.Text = "Archive Mailbox";
            this.ArchiveMbox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ArchiveMbox.Click += new System.EventHandler(this.ArchiveMbox_Click_1);
            // 
            // label4
            // 
            this.label4.AccessibleDescription = "PubFolders";
            this.label4.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.label4.Location = new System.Drawing.Point(0, 117);
            this.label4.Name = "label4";
            this.label4.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this.label4.Size = new System.Drawing.Size(130, 36);
            this.label4.TabIndex = 7;
            this.label4.Text = "Public Folders";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label4.Click += new System.EventHandler(this.label4_Click_1);
            // 
            // SelectMailboxDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(601, 430);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.ArchiveMbox);
            this.Controls.Add(this.PrimaryMbox);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.SlctMboxCancelBtn);
            this.Controls.Add(this.SlctMboxSelectBtn);
            this.Controls.Add(this.panel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectMailboxDialog";
            this.Text = "SelectMailboxDialog";
            this.Load += new System.EventHandler(this.SelectMailboxDialog_Load_1);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.SlctMboxListGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
