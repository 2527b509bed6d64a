/*
 * Asks for a user name and password and sends them to LicenseManager.LoginAsync. On success it
 * puts them into GlobalApp's session fields and then into the registry, and closes with OK. The
 * Login button and a wait cursor are switched off and on around the awaited call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Win32;

namespace QuavaVex
{
    /// <summary>
    /// Signs in to the licensing server with a user name and password. A granted sign-in keeps the
    /// user and password, encrypted with GlobalApp.encryptionKey, and autologin=1 under
    /// HKLM\GlobalApp.subkey, where Form1_Load reads them back, and closes with OK. A refusal shows
    /// the server's message and leaves the dialog open.
    /// </summary>
    public class Activation : Form
    {
        private Panel panel1;
        private Panel panel2;
        private Label labelInfo;
        private Label labelUser;
        private Label labelPass;
        private TextBox textUser;
        private TextBox textPass;
        private Button buttonLogin;
        private Button buttonCancel;

        public Activation()
        {
            InitializeComponent();
            CenterToScreen();
            // Prefills the user name from the current session value, so signing in again only
            // needs the password.
            textUser.Text = GlobalApp._authUser;
        }

        private async void buttonLogin_Click(object sender, EventArgs e)
        {
            string user = textUser.Text.Trim();
            string pass = textPass.Text;
            // The user name is trimmed but the password is checked exactly as typed, so only a
            // truly empty password box is refused here.
            if (user == "" || pass == "")
            {
                new MessageForm(2, "Login", "Enter both the user name and the password.").ShowDialog();
                return;
            }

            buttonLogin.Enabled = false;
            UseWaitCursor = true;
            ApiResponse<string> response = await new LicenseManager(new ApiHelper()).LoginAsync(user, pass);
            UseWaitCursor = false;
            buttonLogin.Enabled = true;
            // On refusal the text boxes keep what was typed, so the user can correct one field and
            // press Login again.
            if (!response.Success)
            {
                LogManager.Logs("Error(Activation): " + response.Message);
                new MessageForm(2, "Login failed", response.Message).ShowDialog();
                return;
            }

            // The session fields are set before the registry write, so a failing write below still
            // leaves this run signed in.
            GlobalApp._authUser = user;
            GlobalApp._authPass = pass;
            try
            {
                // CreateSubKey opens the key or creates it when absent. Writing under HKLM
                // typically requires elevated rights, and any exception is caught and logged
                // rather than shown.
                using (RegistryKey store = Registry.LocalMachine.CreateSubKey(GlobalApp.subkey))
                {
                    store.SetValue("user", AesGcmEncryption.Encrypt(user, GlobalApp.encryptionKey));
                    store.SetValue("pass", AesGcmEncryption.Encrypt(pass, GlobalApp.encryptionKey));
                    store.SetValue("autologin", 1);
                }
            }
            catch (Exception ex)
            {
                // The session is signed in all the same; only the next start's auto-login is lost.
                LogManager.Logs("Error(Activation registry): " + ex.Message);
            }
            // Setting DialogResult on a modal form closes it and hands OK back to the caller's
            // ShowDialog.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            panel1 = new Panel();
            panel2 = new Panel();
            labelInfo = new Label();
            labelUser = new Label();
            labelPass = new Label();
            textUser = new TextBox();
            textPass = new TextBox();
            buttonLogin = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // panel1, panel2: the header bands of the other dialogs
            // 
            panel1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel1.BackColor = Color.FromArgb(0, 32, 90);
            panel1.Location = new Point(0, -2);
            panel1.Size = new Size(380, 17);
            panel2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            panel2.BackColor = Color.FromArgb(37, 78, 151);
            panel2.Location = new Point(0, 15);
            panel2.Size = new Size(380, 6);
            // 
            // labelInfo
            // 
            labelInfo.Font = new Font("Segoe UI", 9f);
            labelInfo.ForeColor = Color.FromArgb(75, 75, 75);
            labelInfo.Location = new Point(12, 31);
            labelInfo.Size = new Size(356, 34);
            labelInfo.Text = "Sign in to the licensing server with the account your licenses were bought with.";
            // 
            // labelUser, textUser
            // 
            labelUser.Font = new Font("Segoe UI", 9f);
            labelUser.ForeColor = Color.FromArgb(75, 75, 75);
            labelUser.Location = new Point(12, 78);
            labelUser.Size = new Size(80, 20);
            labelUser.Text = "User name";
            textUser.Font = new Font("Segoe UI", 9f);
            textUser.Location = new Point(98, 75);
            textUser.Size = new Size(270, 23);
            textUser.TabIndex = 0;
            // 
            // labelPass, textPass
            // 
            labelPass.Font = new Font("Segoe UI", 9f);
            labelPass.ForeColor = Color.FromArgb(75, 75, 75);
            labelPass.Location = new Point(12, 112);
            labelPass.Size = new Size(80, 20);
            labelPass.Text = "Password";
            textPass.Font = new Font("Segoe UI", 9f);
            textPass.Location = new Point(98, 109);
            textPass.Size = new Size(270, 23);
            textPass.TabIndex = 1;
            textPass.UseSystemPasswordChar = true;
            // 
            // buttonLogin
            // 
            buttonLogin.FlatAppearance.BorderColor = Color.FromArgb(140, 140, 140);
            buttonLogin.FlatStyle = FlatStyle.Flat;
            buttonLogin.Font = new Font("Segoe UI", 8.5f);
            buttonLogin.ForeColor = Color.FromArgb(75, 75, 75);
            buttonLogin.Location = new Point(192, 150);
            buttonLogin.Size = new Size(85, 25);
            buttonLogin.TabIndex = 2;
            buttonLogin.Text = "Login";
            buttonLogin.UseVisualStyleBackColor = true;
            buttonLogin.Click += new EventHandler(buttonLogin_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.FlatAppearance.BorderColor = Color.FromArgb(140, 140, 140);
            buttonCancel.FlatStyle = FlatStyle.Flat;
            buttonCancel.Font = new Font("Segoe UI", 8.5f);
            buttonCancel.ForeColor = Color.FromArgb(75, 75, 75);
            buttonCancel.Location = new Point(283, 150);
            buttonCancel.Size = new Size(85, 25);
            buttonCancel.TabIndex = 3;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // Activation
            // 
            AcceptButton = buttonLogin;
            CancelButton = buttonCancel;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(380, 187);
            Controls.Add(buttonCancel);
            Controls.Add(buttonLogin);
            Controls.Add(textPass);
            Controls.Add(labelPass);
            Controls.Add(textUser);
            Controls.Add(labelUser);
            Controls.Add(labelInfo);
            Controls.Add(panel1);
            Controls.Add(panel2);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Activation";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Login";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
