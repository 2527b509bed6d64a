/*
 * The program's modal dialogs plus a wait window. MessageForm builds its buttons from text/result
 * pairs, and its subclasses only choose the size and the buttons. SaveReport and CustomFolderName
 * check the input before returning OK and expose the result through read-only properties.
 * LoadingDialog is a wrapper rather than a Form: it creates and closes a plain wait window. A lock
 * guards the shared window reference and a closed flag, so Show and Close may come from different
 * threads.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace QuavaVex
{
    /// <summary>
    /// A message with an icon (iconstyle 1 information, 2 warning, 3 error) under the heading as
    /// window title, closed with OK. It uses neither Form1 nor the log, so Program can show it
    /// before Application.Run. StartStop, MessageContinue, MesageMedium and LargeMessage are the
    /// same window with other buttons or a larger size.
    /// </summary>
    public class MessageForm : Form
    {
        private Panel panelTop;
        private Panel panelTop2;
        private PictureBox pictureBoxIcon;
        private Panel panelMessage;
        private Label labelMessage;
        private FlowLayoutPanel panelButtons;

        /// <summary>
        /// Gives a 400×170 window whose single OK button is both the accept and the cancel button.
        /// </summary>
        public MessageForm(int iconstyle, string txtHeading, string message)
            : this(iconstyle, txtHeading, message, new Size(400, 170), ("OK", DialogResult.OK))
        {
        }

        /// <summary>
        /// The first button is the default (Enter), the last one answers Escape and the close box
        /// answers Cancel.
        /// </summary>
        protected MessageForm(int iconstyle, string txtHeading, string message, Size clientSize, params (string Text, DialogResult Result)[] buttons)
        {
            InitializeComponent(clientSize);
            Text = txtHeading;
            labelMessage.Text = message;
            pictureBoxIcon.Image = (iconstyle == 3 ? SystemIcons.Error : iconstyle == 2 ? SystemIcons.Warning : SystemIcons.Information).ToBitmap();
            // The flow runs right to left, so the buttons are added last first to read left to right.
            for (int i = buttons.Length - 1; i >= 0; i--)
            {
                Button button = new Button();
                button.FlatAppearance.BorderColor = Color.FromArgb(140, 140, 140);
                button.FlatStyle = FlatStyle.Flat;
                button.ForeColor = Color.FromArgb(75, 75, 75);
                // Names follow the result, so the buttons come out as buttonYes, buttonNo,
                // buttonOK or buttonCancel.
                button.Name = "button" + buttons[i].Result;
                button.Size = new Size(80, 25);
                // TabIndex follows the list order, so Tab moves left to right even though the
                // buttons are added in reverse.
                button.TabIndex = i;
                button.Text = buttons[i].Text;
                button.DialogResult = buttons[i].Result;
                panelButtons.Controls.Add(button);
                // For ("Yes", Yes), ("No", No), Yes takes Enter and No takes Escape; a single
                // button takes both.
                if (i == 0) AcceptButton = button;
                if (i == buttons.Length - 1) CancelButton = button;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // ToBitmap makes a new bitmap for each instance, and a PictureBox does not dispose an
            // Image assigned to it, so the form disposes it here.
            if (disposing && pictureBoxIcon.Image != null)
            {
                pictureBoxIcon.Image.Dispose();
                pictureBoxIcon.Image = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Positions follow clientSize. The message panel runs from y 32 to 48 pixels above the
        /// bottom, and the button strip sits 42 above the bottom. For 400×170 the panel is 328×90.
        /// The label's maximum width leaves room for a vertical scroll bar, so long text wraps
        /// instead of running under it.
        /// </summary>
        private void InitializeComponent(Size clientSize)
        {
            panelTop = new Panel();
            panelTop2 = new Panel();
            pictureBoxIcon = new PictureBox();
            panelMessage = new Panel();
            labelMessage = new Label();
            panelButtons = new FlowLayoutPanel();
            SuspendLayout();
            // 
            // panelTop, panelTop2 (the coloured strips of the program's dialogs)
            // 
            panelTop.BackColor = Color.FromArgb(0, 32, 90);
            panelTop.Dock = DockStyle.Top;
            panelTop.Name = "panelTop";
            panelTop.Size = new Size(clientSize.Width, 13);
            panelTop2.BackColor = Color.FromArgb(37, 78, 151);
            panelTop2.Dock = DockStyle.Top;
            panelTop2.Name = "panelTop2";
            panelTop2.Size = new Size(clientSize.Width, 5);
            // 
            // pictureBoxIcon
            // 
            pictureBoxIcon.Location = new Point(16, 34);
            pictureBoxIcon.Name = "pictureBoxIcon";
            pictureBoxIcon.Size = new Size(32, 32);
            pictureBoxIcon.SizeMode = PictureBoxSizeMode.CenterImage;
            pictureBoxIcon.TabStop = false;
            // 
            // panelMessage, labelMessage (a long text scrolls)
            // 
            panelMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelMessage.AutoScroll = true;
            panelMessage.Location = new Point(60, 32);
            panelMessage.Name = "panelMessage";
            panelMessage.Size = new Size(clientSize.Width - 72, clientSize.Height - 32 - 48);
            labelMessage.AutoSize = true;
            labelMessage.ForeColor = Color.FromArgb(70, 70, 70);
            labelMessage.Location = new Point(0, 4);
            labelMessage.MaximumSize = new Size(panelMessage.Width - SystemInformation.VerticalScrollBarWidth - 4, 0);
            labelMessage.Name = "labelMessage";
            panelMessage.Controls.Add(labelMessage);
            // 
            // panelButtons
            // 
            panelButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panelButtons.FlowDirection = FlowDirection.RightToLeft;
            panelButtons.Location = new Point(8, clientSize.Height - 42);
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(clientSize.Width - 16, 34);
            // 
            // MessageForm
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = clientSize;
            Controls.Add(panelButtons);
            Controls.Add(panelMessage);
            Controls.Add(pictureBoxIcon);
            Controls.Add(panelTop2);
            Controls.Add(panelTop);
            Font = new Font("Segoe UI", 8.5f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = GetType().Name;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }

    /// <summary>A confirmation: Yes answers DialogResult.Yes, No and the close box answer No/Cancel.</summary>
    public class StartStop : MessageForm
    {
        public StartStop(int iconstyle, string txtHeading, string message)
            : base(iconstyle, txtHeading, message, new Size(420, 190), ("Yes", DialogResult.Yes), ("No", DialogResult.No))
        {
        }
    }

    /// <summary>Continue answers DialogResult.OK; Cancel and the close box answer Cancel.</summary>
    public class MessageContinue : MessageForm
    {
        public MessageContinue(int iconstyle, string txtHeading, string message)
            : base(iconstyle, txtHeading, message, new Size(460, 230), ("Continue", DialogResult.OK), ("Cancel", DialogResult.Cancel))
        {
        }
    }

    /// <summary>A MessageForm sized for a paragraph of help text.</summary>
    public class MesageMedium : MessageForm
    {
        public MesageMedium(int iconstyle, string txtHeading, string message)
            : base(iconstyle, txtHeading, message, new Size(460, 220), ("OK", DialogResult.OK))
        {
        }
    }

    /// <summary>A MessageForm sized for the job summary shown when a job ends.</summary>
    public class LargeMessage : MessageForm
    {
        public LargeMessage(int iconstyle, string txtHeading, string message)
            : base(iconstyle, txtHeading, message, new Size(520, 300), ("OK", DialogResult.OK))
        {
        }
    }

    /// <summary>
    /// Asks for an existing folder (typed or browsed) and whether to open the saved file. On OK,
    /// strpath holds the folder and IsOpen the check box.
    /// </summary>
    public class SaveReport : Form
    {
        /// <summary>
        /// Stays empty unless Save passes its check.
        /// </summary>
        public string strpath { get; private set; } = "";
        public bool IsOpen { get; private set; }

        private Label labelFolder;
        private TextBox textBoxPath;
        private Button buttonBrowse;
        private CheckBox checkBoxOpen;
        private Button buttonSave;
        private Button buttonCancel;

        public SaveReport(string title)
        {
            InitializeComponent();
            Text = title;
            // The folder box starts at the user's Documents folder.
            textBoxPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Text;
                // The browser starts at the typed folder only if that folder exists; otherwise it
                // opens at its own default.
                if (Directory.Exists(textBoxPath.Text.Trim()))
                {
                    dialog.SelectedPath = textBoxPath.Text.Trim();
                }
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    textBoxPath.Text = dialog.SelectedPath;
                }
            }
        }

        private void buttonSave_Click(object sender, EventArgs e)
        {
            string path = textBoxPath.Text.Trim();
            // Save has no DialogResult of its own, so the dialog closes only through this handler
            // once the trimmed path names an existing directory.
            if (path.Length == 0 || !Directory.Exists(path))
            {
                using (MessageForm message = new MessageForm(2, "Select folder", "Select an existing folder to save to."))
                {
                    message.ShowDialog(this);
                }
                return;
            }
            strpath = path;
            IsOpen = checkBoxOpen.Checked;
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            labelFolder = new Label();
            textBoxPath = new TextBox();
            buttonBrowse = new Button();
            checkBoxOpen = new CheckBox();
            buttonSave = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelFolder
            // 
            labelFolder.AutoSize = true;
            labelFolder.ForeColor = Color.FromArgb(70, 70, 70);
            labelFolder.Location = new Point(14, 16);
            labelFolder.Name = "labelFolder";
            labelFolder.Text = "Save to folder:";
            // 
            // textBoxPath
            // 
            textBoxPath.Location = new Point(16, 38);
            textBoxPath.Name = "textBoxPath";
            textBoxPath.Size = new Size(330, 22);
            textBoxPath.TabIndex = 0;
            // 
            // buttonBrowse
            // 
            buttonBrowse.Location = new Point(352, 36);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new Size(80, 25);
            buttonBrowse.TabIndex = 1;
            buttonBrowse.Text = "Browse...";
            buttonBrowse.Click += new EventHandler(buttonBrowse_Click);
            // 
            // checkBoxOpen
            // 
            checkBoxOpen.AutoSize = true;
            checkBoxOpen.ForeColor = Color.FromArgb(70, 70, 70);
            checkBoxOpen.Location = new Point(16, 72);
            checkBoxOpen.Name = "checkBoxOpen";
            checkBoxOpen.TabIndex = 2;
            checkBoxOpen.Text = "Open after saving";
            // 
            // buttonSave, buttonCancel
            // 
            buttonSave.Location = new Point(266, 108);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new Size(80, 25);
            buttonSave.TabIndex = 3;
            buttonSave.Text = "Save";
            buttonSave.Click += new EventHandler(buttonSave_Click);
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(352, 108);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(80, 25);
            buttonCancel.TabIndex = 4;
            buttonCancel.Text = "Cancel";
            // 
            // SaveReport
            // 
            AcceptButton = buttonSave;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(448, 146);
            Controls.Add(labelFolder);
            Controls.Add(textBoxPath);
            Controls.Add(buttonBrowse);
            Controls.Add(checkBoxOpen);
            Controls.Add(buttonSave);
            Controls.Add(buttonCancel);
            Font = new Font("Segoe UI", 8.5f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SaveReport";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>
    /// Asks for the name of the target folder that a source file's folders go under. Custom_FldrName
    /// stays empty unless the user confirms a non-empty name with OK.
    /// </summary>
    public class CustomFolderName : Form
    {
        public string Custom_FldrName { get; private set; } = "";

        private Label labelName;
        private TextBox textBoxName;
        private Button buttonOK;
        private Button buttonCancel;

        public CustomFolderName(string fileName)
        {
            InitializeComponent();
            labelName.Text = "Name of the target folder for the items of '" + fileName + "':";
            // The suggested name is the file name without its extension, so "mail.ost" gives
            // "mail"; a null file name gives an empty box.
            textBoxName.Text = Path.GetFileNameWithoutExtension(fileName ?? "");
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            string name = textBoxName.Text.Trim();
            // Names made only of spaces trim to nothing and are refused like empty ones.
            if (name.Length == 0)
            {
                using (MessageForm message = new MessageForm(2, "Custom folder name", "Enter a folder name."))
                {
                    message.ShowDialog(this);
                }
                return;
            }
            Custom_FldrName = name;
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            labelName = new Label();
            textBoxName = new TextBox();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // labelName
            // 
            labelName.AutoEllipsis = true;
            labelName.ForeColor = Color.FromArgb(70, 70, 70);
            labelName.Location = new Point(14, 14);
            labelName.Name = "labelName";
            labelName.Size = new Size(392, 20);
            // 
            // textBoxName
            // 
            textBoxName.Location = new Point(16, 38);
            textBoxName.Name = "textBoxName";
            textBoxName.Size = new Size(388, 22);
            textBoxName.TabIndex = 0;
            // 
            // buttonOK, buttonCancel
            // 
            buttonOK.Location = new Point(238, 76);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(80, 25);
            buttonOK.TabIndex = 1;
            buttonOK.Text = "OK";
            buttonOK.Click += new EventHandler(buttonOK_Click);
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(324, 76);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(80, 25);
            buttonCancel.TabIndex = 2;
            buttonCancel.Text = "Cancel";
            // 
            // CustomFolderName
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonCancel;
            ClientSize = new Size(420, 114);
            Controls.Add(labelName);
            Controls.Add(textBoxName);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            Font = new Font("Segoe UI", 8.5f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "CustomFolderName";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Custom folder name";
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>The product name and version.</summary>
    public class About : Form
    {
        private Label labelProduct;
        private Label labelVersion;
        private Button buttonOK;

        public About()
        {
            InitializeComponent();
            // Falls back to the product name that Windows Forms reads from the assembly when
            // GlobalApp has none.
            string product = string.IsNullOrEmpty(GlobalApp.sProductName) ? Application.ProductName : GlobalApp.sProductName;
            Text = "About " + product;
            labelProduct.Text = product;
            // The version of the executing assembly, shown in its four-part form.
            labelVersion.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void InitializeComponent()
        {
            labelProduct = new Label();
            labelVersion = new Label();
            buttonOK = new Button();
            SuspendLayout();
            // 
            // labelProduct, labelVersion
            // 
            labelProduct.AutoSize = true;
            labelProduct.Font = new Font("Segoe UI Semibold", 12f, FontStyle.Bold);
            labelProduct.ForeColor = Color.FromArgb(0, 32, 90);
            labelProduct.Location = new Point(20, 20);
            labelProduct.Name = "labelProduct";
            labelVersion.AutoSize = true;
            labelVersion.ForeColor = Color.FromArgb(70, 70, 70);
            labelVersion.Location = new Point(22, 54);
            labelVersion.Name = "labelVersion";
            // 
            // buttonOK
            // 
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new Point(226, 90);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(80, 25);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "OK";
            // 
            // About
            // 
            AcceptButton = buttonOK;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonOK;
            ClientSize = new Size(320, 128);
            Controls.Add(labelProduct);
            Controls.Add(labelVersion);
            Controls.Add(buttonOK);
            Font = new Font("Segoe UI", 8.5f);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "About";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
            PerformLayout();
        }
    }

    /// <summary>
    /// A "please wait" window that callers Show while they connect and Close afterwards; Close may
    /// come more than once, from any thread, or before the window has appeared. Shown from the
    /// thread of the owner (or of any open window), it lives on that thread, owned by the owner
    /// given; shown from a worker thread, it gets a thread and message loop of its own.
    /// </summary>
    public class LoadingDialog
    {
        /// <summary>
        /// Guards form and closed, which Show, the Shown handler and Close all read and write from
        /// different threads.
        /// </summary>
        private readonly object gate = new object();
        /// <summary>
        /// Set only when the window can be closed through it: just before Show on a window thread,
        /// or in Shown on the dialog's own thread.
        /// </summary>
        private Form form;
        /// <summary>
        /// Never reset, so each instance shows at most one window, and a Close before Show makes
        /// Show do nothing.
        /// </summary>
        private bool closed;

        public void Show()
        {
            Show(null);
        }

        public void Show(IWin32Window owner)
        {
            lock (gate)
            {
                // A second Show, or a Show after Close, returns here without creating a window.
                if (form != null || closed) return;
            }
            if (OnWindowThread(owner))
            {
                Form f = CreateForm();
                // Centred by hand over the owner's client area. For example, a 300-wide window
                // over an owner 900 wide starts 300 pixels in. Owners that are not Controls keep
                // CenterScreen.
                if (owner is Control c)
                {
                    f.StartPosition = FormStartPosition.Manual;
                    Rectangle r = c.RectangleToScreen(c.ClientRectangle);
                    f.Location = new Point(r.Left + (r.Width - f.Width) / 2, r.Top + (r.Height - f.Height) / 2);
                }
                lock (gate) form = f;
                // Show is modeless, so the caller carries on and must later call Close.
                f.Show(owner);
                return;
            }
            // A thread without a message loop gets a new STA thread running ShowDialog.
            // IsBackground lets the process exit even if the window is never closed.
            Thread thread = new Thread(() =>
            {
                Form f = CreateForm();
                // The window becomes closable from other threads only once it is on screen; a
                // Close that came earlier closes it here.
                f.Shown += (s, e) =>
                {
                    bool early;
                    lock (gate)
                    {
                        early = closed;
                        if (!early) form = f;
                    }
                    if (early) f.Close();
                };
                // ShowDialog blocks this thread until the window closes, and the window is then
                // disposed on the thread that created it.
                f.ShowDialog();
                f.Dispose();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void Close()
        {
            Form f;
            lock (gate)
            {
                // Set even when no window exists yet, so the pending thread's Shown handler closes
                // the window as soon as it appears.
                closed = true;
                f = form;
                form = null;
            }
            // The reference is taken and cleared under the lock, so only the first Close acts on a
            // given window.
            if (f == null || f.IsDisposed) return;
            try
            {
                // From another thread the close is posted to the window's own thread with
                // BeginInvoke, which does not wait for it.
                if (f.InvokeRequired)
                    f.BeginInvoke(new MethodInvoker(f.Close));
                else
                    f.Close();
            }
            catch (InvalidOperationException)
            {
                // The window was already gone.
            }
        }

        /// <summary>Whether this thread runs the owner, or else any open window (so it has a message loop).</summary>
        private static bool OnWindowThread(IWin32Window owner)
        {
            // For a Control owner only that control's thread counts; other owners fall back to any
            // window with a handle on this thread.
            if (owner is Control control) return !control.InvokeRequired;
            try
            {
                foreach (Form open in Application.OpenForms)
                {
                    if (open.IsHandleCreated && !open.InvokeRequired) return true;
                }
            }
            catch (InvalidOperationException)
            {
                // The list changed under a worker thread's enumeration; a window of its own is safe.
            }
            return false;
        }

        private static Form CreateForm()
        {
            Form f = new Form();
            Label label = new Label();
            label.ForeColor = Color.FromArgb(70, 70, 70);
            label.Location = new Point(16, 16);
            label.Name = "labelWait";
            label.Size = new Size(268, 34);
            label.Text = "Please wait while the process completes...";
            f.AutoScaleDimensions = new SizeF(6f, 13f);
            f.AutoScaleMode = AutoScaleMode.Font;
            f.ClientSize = new Size(300, 62);
            // Without a control box the user cannot close the window, so it closes only through
            // Close.
            f.ControlBox = false;
            f.Controls.Add(label);
            f.Font = new Font("Segoe UI", 8.5f);
            f.FormBorderStyle = FormBorderStyle.FixedDialog;
            f.Name = "LoadingDialog";
            f.ShowInTaskbar = false;
            f.StartPosition = FormStartPosition.CenterScreen;
            f.Text = "Please wait";
            return f;
        }
    }
}
