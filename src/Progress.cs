/*
 * Shows a modal wait window, holding an image and a message, on a thread of its own, so the window
 * keeps painting while the calling thread is busy. WaitWndFun owns that thread. Show starts it,
 * and the thread builds a Progress and runs ShowDialog. Close waits until the form exists, then
 * asks the form's own thread to run CloseLoadingForm. The progress and loadthread fields are
 * shared by the caller and the worker thread. Call Show before Close; a second Close after a
 * completed one does nothing, because both fields are then null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace QuavaVex
{
    /// <summary>
    ///		Wait window shown while a long process is running.
    /// </summary>
    public class Progress : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelMsg;

        private PictureBox pictureBoxWait;




        public Progress()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// The constructor used to create the instance
        /// </summary>
        /// <param name="parent">The parent instance</param>
        public Progress(Form parent)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // The title and message from GlobalApp replace the designer's default text.
            CenterToScreen();
            this.Text = GlobalApp.sLoadingFormTitle;
            labelMsg.Text = GlobalApp.sLoadingFormText;
        }

        /// <summary>
        /// Runs on the form's own thread, posted there by WaitWndFun.Close. Setting DialogResult
        /// ends the modal loop of ShowDialog, so the worker thread returns and ends.
        /// </summary>
        public void CloseLoadingForm()
        {
            try
            {
                DialogResult = DialogResult.OK;
                Close();
            }

            catch (Exception ex)
            {

                // An exception here is only written to the trace; it is not rethrown.
                System.Diagnostics.Trace.TraceInformation("(Enter CloseLoadingForm Function)" + "(crash)" + ex.Message);
            }
        }

        #region Nested Class WaitWndFun
        public class WaitWndFun
        {
            /// <summary>
            /// Set by the worker thread, then read and cleared by Close on the caller's thread.
            /// </summary>
            private Progress progress;
            private Thread loadthread;
            public void Show()
            {
                // Each call starts a new thread, which stays alive while the dialog is open
                // because ShowDialog blocks it.
                loadthread = new Thread(new ThreadStart(LoadingProcessEx));
                loadthread.Start();
            }

            public void Show(Form parent)
            {
                loadthread = new Thread(new ParameterizedThreadStart(LoadingProcessEx));
                // The parent travels as the thread argument and is cast back in
                // LoadingProcessEx(object).
                loadthread.Start(parent);
            }
            public void Close()
            {
                // Waits until the worker thread has created the form (or has ended), however long
                // that takes; a form not yet created could not be closed and would stay open.
                while (loadthread != null && loadthread.IsAlive && (progress == null || !progress.Created))
                    Thread.Sleep(50);
                if (progress != null && !progress.IsDisposed && progress.Created)
                {
                    // BeginInvoke posts the close to the worker thread, which owns the form's
                    // window, and returns without waiting. The fields are cleared at once, so a
                    // later Close finds nothing to do.
                    progress.BeginInvoke(new ThreadStart(progress.CloseLoadingForm));
                    progress = null;
                    loadthread = null;
                }
            }
            private void LoadingProcessEx()
            {
                progress = new Progress();
                // Blocks this worker thread in the dialog's own message loop until
                // CloseLoadingForm sets DialogResult.
                progress.ShowDialog();
            }

            private void LoadingProcessEx(object parent)
            {
                // as yields null for any argument that is not a Form, and the constructor still
                // runs with that null.
                Form f = parent as Form;
                progress = new Progress(f);
                progress.ShowDialog();
            }
        }
        #endregion



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.labelMsg = new System.Windows.Forms.Label();
            this.pictureBoxWait = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWait)).BeginInit();
            this.SuspendLayout();
            // 
            // labelMsg
            // 
            this.labelMsg.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(70)))), ((int)(((byte)(70)))));
            this.labelMsg.Location = new System.Drawing.Point(81, 29);
            this.labelMsg.Name = "labelMsg";
            this.labelMsg.Size = new System.Drawing.Size(226, 37);
            this.labelMsg.TabIndex = 0;
            this.labelMsg.Text = "Wait till current process is complete...";
            // 
            // pictureBoxWait
            // 
            this.pictureBoxWait.Image = global::QuavaVex.Properties.Resources.loading;
            this.pictureBoxWait.Location = new System.Drawing.Point(8, 14);
            this.pictureBoxWait.Name = "pictureBoxWait";
            this.pictureBoxWait.Size = new System.Drawing.Size(64, 64);
            this.pictureBoxWait.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxWait.TabIndex = 6;
            this.pictureBoxWait.TabStop = false;
            // 
            // Progress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(313, 106);
            this.ControlBox = false;
            this.Controls.Add(this.pictureBoxWait);
            this.Controls.Add(this.labelMsg);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "Progress";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connecting server";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxWait)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
