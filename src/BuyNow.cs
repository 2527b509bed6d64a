/*
 * A two-button prompt whose dialog result tells the caller which way to go: OK for Connect, Cancel
 * for Buy Now. Buy Now first opens the store page in the default browser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuavaVex
{
    /// <summary>
    /// Offers the two ways on when no licence session exists: Connect closes with OK (the caller
    /// then opens Activation), Buy Now opens the store page and closes with Cancel.
    /// </summary>
    public class BuyNow : Form
    {
        private Panel panel1;
        private Panel panel2;
        private PictureBox pictureBoxIcon;
        private Label labelMessage;
        private Button buttonConnect;
        private Button buttonBuyNow;

        /// <param name="iconstyle">1 information, otherwise warning.</param>
        public BuyNow(int iconstyle, string txtHeading, string message)
        {
            InitializeComponent();
            CenterToScreen();
            Text = txtHeading;
            labelMessage.Text = message;
            // Any iconstyle other than 1, including 2 or 3, shows the warning icon.
            pictureBoxIcon.Image = (iconstyle == 1 ? SystemIcons.Information : SystemIcons.Warning).ToBitmap();
        }

        private void buttonBuyNow_Click(object sender, EventArgs e)
        {
            try
            {
                // Starting a URL relies on the shell opening it in the default browser. If that
                // throws, the error is only logged and the dialog still closes with Cancel.
                System.Diagnostics.Process.Start("https://www.vendor.example/store/mail-tools/buy-now.php");
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
            DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            panel1 = new Panel();
            panel2 = new Panel();
            pictureBoxIcon = new PictureBox();
            labelMessage = new Label();
            buttonConnect = new Button();
            buttonBuyNow = new Button();
            ((System.ComponentModel.ISupportInitialize)pictureBoxIcon).BeginInit();
            SuspendLayout();
            // 
            // panel1, panel2: the header bands of the other dialogs
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BackColor = Color.FromArgb(0, 32, 90);
            panel1.Location = new Point(0, -2);
            panel1.Size = new Size(440, 17);
            panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel2.BackColor = Color.FromArgb(37, 78, 151);
            panel2.Location = new Point(0, 15);
            panel2.Size = new Size(440, 6);
            // 
            // pictureBoxIcon
            // 
            pictureBoxIcon.Location = new Point(14, 36);
            pictureBoxIcon.Size = new Size(32, 32);
            pictureBoxIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            // 
            // labelMessage
            // 
            labelMessage.Font = new Font("Segoe UI", 9f);
            labelMessage.ForeColor = Color.FromArgb(75, 75, 75);
            labelMessage.Location = new Point(58, 34);
            labelMessage.Size = new Size(370, 100);
            // 
            // buttonConnect
            // 
            buttonConnect.DialogResult = DialogResult.OK;
            buttonConnect.FlatAppearance.BorderColor = Color.FromArgb(140, 140, 140);
            buttonConnect.FlatStyle = FlatStyle.Flat;
            buttonConnect.Font = new Font("Segoe UI", 8.5f);
            buttonConnect.ForeColor = Color.FromArgb(75, 75, 75);
            buttonConnect.Location = new Point(252, 146);
            buttonConnect.Size = new Size(85, 25);
            buttonConnect.TabIndex = 0;
            buttonConnect.Text = "Connect";
            buttonConnect.UseVisualStyleBackColor = true;
            // 
            // buttonBuyNow
            // 
            buttonBuyNow.FlatAppearance.BorderColor = Color.FromArgb(140, 140, 140);
            buttonBuyNow.FlatStyle = FlatStyle.Flat;
            buttonBuyNow.Font = new Font("Segoe UI", 8.5f);
            buttonBuyNow.ForeColor = Color.FromArgb(75, 75, 75);
            buttonBuyNow.Location = new Point(343, 146);
            buttonBuyNow.Size = new Size(85, 25);
            buttonBuyNow.TabIndex = 1;
            buttonBuyNow.Text = "Buy Now";
            buttonBuyNow.UseVisualStyleBackColor = true;
            buttonBuyNow.Click += new EventHandler(buttonBuyNow_Click);
            // 
            // BuyNow
            // 
            AcceptButton = buttonConnect;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(440, 183);
            Controls.Add(buttonBuyNow);
            Controls.Add(buttonConnect);
            Controls.Add(labelMessage);
            Controls.Add(pictureBoxIcon);
            Controls.Add(panel1);
            Controls.Add(panel2);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BuyNow";
            ShowIcon = false;
            ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)pictureBoxIcon).EndInit();
            ResumeLayout(false);
        }
    }
}
