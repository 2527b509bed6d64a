/*
 * Shows each entry of GlobalApp.mappedCSVList in a five-column grid: source path, a fixed source
 * type, target mailbox, target type, and a status cell. The status cell shows the entry's map
 * error in red, or a green success text. The Load handler fills the grid and counts failed entries
 * into iError, which the OK button reads later. With no errors, OK rewrites "primary" and
 * "archive" target types in the shared list to display labels and closes with OK; otherwise it
 * closes with Retry. Save Report writes the grid to a timestamped HTML file in a folder picked
 * through SaveReport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
namespace QuavaVex
{
    public class CSVMappedError : Form
    {
        /// <summary>
        /// Number of loaded entries whose mapError is non-empty, counted during Load; button4_Click
        /// allows the OK path only when it is zero.
        /// </summary>
        private int iError;
        private IContainer components;
        private Panel panel1;
        private Panel panel2;
        private DataGridView dataGridView1;
        private DataGridViewImageColumn dataGridViewImageColumn1;
        private Button button4;
        private Label label1;
        private Label label2;
        private Button button1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column1;

        public CSVMappedError()
        {
            InitializeComponent();
            Text = "Mapped mailboxes from CSV";
            CenterToScreen();
            dataGridView1.Rows.Clear();
            dataGridView1.EnableHeadersVisualStyles = false;
            dataGridView1.ColumnHeadersDefaultCellStyle.SelectionBackColor = dataGridView1.ColumnHeadersDefaultCellStyle.BackColor;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dataGridView1.ColumnHeadersHeight = 30;
            dataGridView1.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridView1.BorderStyle = BorderStyle.Fixed3D;
            // Index 4 is the Status column, because the columns are added in the order Column2,
            // Column3, Column4, Column5, Column1. Fill lets it take the remaining width. This runs
            // after InitializeComponent, which also set header sizing to AutoSize; the lines above
            // replace that with a fixed height of 30.
            dataGridView1.Columns[4].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        private void CSVMappedError_Load(object sender, EventArgs e)
        {
            // num is the index of the row just added. This holds because the rows were cleared in
            // the constructor and AllowUserToAddRows is false, so no placeholder row sits at the
            // end and Rows.Add appends at index num.
            int num = 0;
            for (int i = 0; i < GlobalApp.mappedCSVList.Count; i++)
            {
                GlobalApp.structMappedCSV structMappedCSV = GlobalApp.mappedCSVList[i];
                dataGridView1.Rows.Add();
                dataGridView1.Rows[num].Cells[0].Value = structMappedCSV.sourceFilePath;
                dataGridView1.Rows[num].Cells[0].Style.ForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[0].Style.SelectionForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[0].Style.SelectionBackColor = Color.FromArgb(219, 226, 234);
                dataGridView1.Rows[num].Cells[1].Value = "Outlook data file";
                dataGridView1.Rows[num].Cells[1].Style.ForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[1].Style.SelectionForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[1].Style.SelectionBackColor = Color.FromArgb(219, 226, 234);
                dataGridView1.Rows[num].Cells[2].Value = structMappedCSV.targetMailboxEmail;
                dataGridView1.Rows[num].Cells[2].Style.ForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[2].Style.SelectionForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[2].Style.SelectionBackColor = Color.FromArgb(219, 226, 234);
                dataGridView1.Rows[num].Cells[3].Value = structMappedCSV.targetMailboxType;
                dataGridView1.Rows[num].Cells[3].Style.ForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[3].Style.SelectionForeColor = Color.FromArgb(75, 75, 75);
                dataGridView1.Rows[num].Cells[3].Style.SelectionBackColor = Color.FromArgb(219, 226, 234);

                // A non-empty mapError marks the entry as failed, and its text replaces the
                // success message in the Status cell.
                if (structMappedCSV.mapError != "")
                {
                    dataGridView1.Rows[num].Cells[4].Value = structMappedCSV.mapError;
                    dataGridView1.Rows[num].Cells[4].Style.ForeColor = Color.Red;
                    dataGridView1.Rows[num].Cells[4].Style.SelectionForeColor = Color.Red;
                    dataGridView1.Rows[num].Cells[4].Style.SelectionBackColor = Color.FromArgb(219, 226, 234);
                }
                else
                {
                    dataGridView1.Rows[num].Cells[4].Value = "Successfully mapped";
                    dataGridView1.Rows[num].Cells[4].Style.ForeColor = Color.DarkGreen;
                    dataGridView1.Rows[num].Cells[4].Style.SelectionForeColor = Color.DarkGreen;
                    dataGridView1.Rows[num].Cells[4].Style.SelectionBackColor = Color.FromArgb(219, 226, 234);
                }
                dataGridView1.InvalidateRow(num);
                num++;
                if (structMappedCSV.mapError != "")
                {
                    iError++;
                }
            }
            // For example, 5 entries with 2 errors give "Total: 5, Mapped: 3, Error: 2".
            label1.Text = "Total: " + num + ", Mapped: " + (num - iError) + ", Error: " + iError;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            var saveReport = new SaveReport("Mapped mailbox report");
            if (saveReport.ShowDialog() == DialogResult.OK)
            {
                string reportPath = saveReport.strpath;
                // A trailing backslash is trimmed so that adding "\\CSVMappedSummary_..." below
                // does not produce a doubled separator.
                reportPath = reportPath.TrimEnd('\\');
                // The timestamp uses a 24-hour clock, so saves at different times of one day get
                // different file names.
                reportPath = reportPath + "\\CSVMappedSummary_" + DateTime.Now.ToString("MMddyyyy_HHmmss") + ".htm";


                // The five fields follow the grid's five columns in the same order.
                var report = new HTMLReportEngine.Report
                {
                    ReportTitle = "Export mapped CSV summary: " + reportPath,
                    ReportFields = {
                  new HTMLReportEngine.Field("Source file", "Source file", 65, Color.FromArgb(240, 240, 240)),
                  new HTMLReportEngine.Field("Source type", "Outlook data file", 60, Color.FromArgb(240, 240, 240)),
                  new HTMLReportEngine.Field("Target mailbox", "Target mailbox", 65, Color.FromArgb(240, 240, 240)),
                  new HTMLReportEngine.Field("Target type", "Target type", 60, Color.FromArgb(240, 240, 240)),
                  new HTMLReportEngine.Field("Status", "Status", 50, Color.FromArgb(240, 240, 240))
               }
                };

                report.SaveReport(this.dataGridView1, reportPath);


                // IsOpen comes from the dialog. Process.Start on the .htm path hands the file to
                // the shell's default handler for that type.
                if (saveReport.IsOpen)
                {
                    System.Diagnostics.Process.Start(reportPath);
                }
            }
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // Proceeding is blocked while any mapping error remains; Retry tells the caller to go
            // back and fix the CSV.
            if (iError == 0)
            {
                for (int i = 0; i < GlobalApp.mappedCSVList.Count; i++)
                {
                    // The local copy is changed and then stored back at index i, which is how the
                    // new type reaches the shared list.
                    GlobalApp.structMappedCSV structMappedCSV = GlobalApp.mappedCSVList[i];
                    // The match ignores case, so "PRIMARY" becomes "Primary mailbox"; any other
                    // value stays as it is. After this rewrite the value no longer lowers to
                    // "archive", so the next check cannot also fire.
                    if (structMappedCSV.targetMailboxType.ToLower() == "primary")
                    {
                        structMappedCSV.targetMailboxType = "Primary mailbox";
                    }
                    if (structMappedCSV.targetMailboxType.ToLower() == "archive")
                    {
                        structMappedCSV.targetMailboxType = "Archive mailbox";
                    }
                    GlobalApp.mappedCSVList[i] = structMappedCSV;
                }
                DialogResult = DialogResult.OK;
            }
            else
            {
                DialogResult = DialogResult.Retry;
            }
        }

        /// <summary>
        /// Frees the designer component container, if one was created, before the base form
        /// disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the panels, grid, labels and buttons, and wires the Click and Load
        /// handlers. The constructor's settings are applied after this method and override the
        /// header sizing set here.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle6 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle7 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle8 = new DataGridViewCellStyle();
            panel1 = new Panel();
            panel2 = new Panel();
            dataGridView1 = new DataGridView();
            Column2 = new DataGridViewTextBoxColumn();
            Column3 = new DataGridViewTextBoxColumn();
            Column4 = new DataGridViewTextBoxColumn();
            Column5 = new DataGridViewTextBoxColumn();
            Column1 = new DataGridViewTextBoxColumn();
            dataGridViewImageColumn1 = new DataGridViewImageColumn();
            button4 = new Button();
            label1 = new Label();
            label2 = new Label();
            button1 = new Button();
            ((ISupportInitialize)dataGridView1).BeginInit();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BackColor = Color.FromArgb(0, 32, 90);
            panel1.Location = new Point(0, -2);
            panel1.Name = "panel1";
            panel1.Size = new Size(763, 17);
            panel1.TabIndex = 13;
            // 
            // panel2
            // 
            panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel2.BackColor = Color.FromArgb(37, 78, 151);
            panel2.Location = new Point(0, 15);
            panel2.Name = "panel2";
            panel2.Size = new Size(763, 6);
            panel2.TabIndex = 14;
            // 
            // dataGridView1
            // 
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.AllowUserToResizeRows = false;
            dataGridView1.BackgroundColor = Color.White;
            dataGridView1.BorderStyle = BorderStyle.Fixed3D;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Segoe UI Semibold", 8.5f, FontStyle.Bold);
            dataGridViewCellStyle1.ForeColor = Color.FromArgb(75, 75, 75);
            dataGridViewCellStyle1.SelectionForeColor = Color.FromArgb(75, 75, 75);
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Columns.AddRange(new DataGridViewColumn[] { Column2, Column3, Column4, Column5, Column1 });
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Window;
            dataGridViewCellStyle2.Font = new Font("Segoe UI", 8.5f);
            dataGridViewCellStyle2.ForeColor = SystemColors.ControlDarkDark;
            dataGridViewCellStyle2.SelectionBackColor = Color.FromArgb(219, 226, 234);
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.ControlDarkDark;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            dataGridView1.DefaultCellStyle = dataGridViewCellStyle2;
            dataGridView1.GridColor = SystemColors.ControlLight;
            dataGridView1.Location = new Point(10, 82);
            dataGridView1.MultiSelect = false;
            dataGridView1.Name = "dataGridView1";
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.RowTemplate.Height = 25;
            dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dataGridView1.Size = new Size(742, 360);
            dataGridView1.TabIndex = 49;
            // 
            // Column2
            // 
            dataGridViewCellStyle3.BackColor = Color.White;
            dataGridViewCellStyle3.SelectionBackColor = Color.White;
            Column2.DefaultCellStyle = dataGridViewCellStyle3;
            Column2.HeaderText = "Source mailbox";
            Column2.MinimumWidth = 100;
            Column2.Name = "Column2";
            Column2.ReadOnly = true;
            Column2.Width = 167;
            // 
            // Column3
            // 
            dataGridViewCellStyle4.BackColor = Color.White;
            dataGridViewCellStyle4.SelectionBackColor = Color.White;
            Column3.DefaultCellStyle = dataGridViewCellStyle4;
            Column3.HeaderText = "Type";
            Column3.MinimumWidth = 50;
            Column3.Name = "Column3";
            Column3.ReadOnly = true;
            Column3.Width = 90;
            // 
            // Column4
            // 
            dataGridViewCellStyle5.BackColor = Color.White;
            dataGridViewCellStyle5.SelectionBackColor = Color.White;
            Column4.DefaultCellStyle = dataGridViewCellStyle5;
            Column4.HeaderText = "Target mailbox";
            Column4.MinimumWidth = 100;
            Column4.Name = "Column4";
            Column4.ReadOnly = true;
            Column4.Width = 167;
            // 
            // Column5
            // 
            dataGridViewCellStyle6.BackColor = Color.White;
            dataGridViewCellStyle6.SelectionBackColor = Color.White;
            Column5.DefaultCellStyle = dataGridViewCellStyle6;
            Column5.HeaderText = "Type";
            Column5.MinimumWidth = 50;
            Column5.Name = "Column5";
            Column5.ReadOnly = true;
            Column5.Width = 90;
            // 
            // Column1
            // 
            dataGridViewCellStyle7.BackColor = Color.White;
            dataGridViewCellStyle7.SelectionBackColor = Color.White;
            Column1.DefaultCellStyle = dataGridViewCellStyle7;
            Column1.HeaderText = "Status";
            Column1.MinimumWidth = 200;
            Column1.Name = "Column1";
            Column1.ReadOnly = true;
            Column1.Width = 220;
            // 
            // dataGridViewImageColumn1
            // 
            dataGridViewCellStyle8.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle8.BackColor = Color.White;
            dataGridViewCellStyle8.SelectionBackColor = Color.White;
            dataGridViewImageColumn1.DefaultCellStyle = dataGridViewCellStyle8;
            dataGridViewImageColumn1.HeaderText = "Edit";
            dataGridViewImageColumn1.MinimumWidth = 60;
            dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
            dataGridViewImageColumn1.ReadOnly = true;
            dataGridViewImageColumn1.Width = 60;
            // 
            // button4
            // 
            button4.FlatAppearance.BorderColor = Color.FromArgb(140, 140, 140);
            button4.FlatStyle = FlatStyle.Flat;
            button4.Font = new Font("Segoe UI", 8.5f);
            button4.ForeColor = Color.FromArgb(75, 75, 75);
            button4.Location = new Point(667, 453);
            button4.Name = "button4";
            button4.Size = new Size(85, 25);
            button4.TabIndex = 50;
            button4.TabStop = false;
            button4.Text = "OK";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new EventHandler(button4_Click);
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 9f);
            label1.ForeColor = Color.FromArgb(75, 75, 75);
            label1.Location = new Point(7, 458);
            label1.Name = "label1";
            label1.Size = new Size(195, 15);
            label1.TabIndex = 51;
            label1.Text = "Total mapped mailboxes from CSV: ";
            // 
            // label2
            // 
            label2.FlatStyle = FlatStyle.Flat;
            label2.Font = new Font("Segoe UI", 9.1f);
            label2.ForeColor = Color.FromArgb(75, 75, 75);
            label2.Location = new Point(9, 31);
            label2.Name = "label2";
            label2.Size = new Size(740, 39);
            label2.TabIndex = 52;
            label2.Text = "Verify the list of source mailboxes with mapped target mailboxes. If there are any errors listed in the status column you must fix them to proceed with the migration.\r\n";
            // 
            // button1
            // 
            button1.FlatAppearance.BorderColor = Color.FromArgb(140, 140, 140);
            button1.FlatStyle = FlatStyle.Flat;
            button1.Font = new Font("Segoe UI", 8.5f);
            button1.ForeColor = Color.FromArgb(75, 75, 75);
            button1.Location = new Point(566, 453);
            button1.Name = "button1";
            button1.Size = new Size(94, 25);
            button1.TabIndex = 53;
            button1.TabStop = false;
            button1.Text = "Save Report";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // CSVMappedError
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(763, 489);
            Controls.Add(button1);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(button4);
            Controls.Add(dataGridView1);
            Controls.Add(panel1);
            Controls.Add(panel2);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CSVMappedError";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "CSVMappedError";
            Load += new EventHandler(CSVMappedError_Load);
            ((ISupportInitialize)dataGridView1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
