using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using System.Resources;

namespace QuavaVex
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The two checks look up the two process names that this tool can run as. Either match
            // stops startup before any form is created.
            if (IsApplicationAlreadyRunning() == true)
            {
                MessageForm obj_DisplayMessage = new MessageForm(1, "General", "Another instance of this application is already running.");
                obj_DisplayMessage.ShowDialog();
                return;
            }
            if (IsApplicationAlreadyRunning1() == true)
            {
                MessageForm obj_DisplayMessage = new MessageForm(1, "General", "Another instance of this application is already running.");
                obj_DisplayMessage.ShowDialog();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
        private static bool IsApplicationAlreadyRunning()
        {
            // GetProcessesByName takes the name without ".exe". The matches may include this
            // process, which the loop skips, so one match under the other name is a rival.
            Process[] processes = Process.GetProcessesByName("Cylarel Migrator for Outlook");
            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    // Skips the current process so that it never counts as its own rival.
                    if (process.Id != Process.GetCurrentProcess().Id)
                    {
                        // Another instance is running
                        return true;
                    }
                }
            }

            // No other instance is running
            return false;
        }
        /// <summary>
        /// Same test as above for the second process name.
        /// </summary>
        private static bool IsApplicationAlreadyRunning1()
        {
            Process[] processes = Process.GetProcessesByName("smfo");
            if (processes.Length > 0)
            {
                foreach (Process process in processes)
                {
                    if (process.Id != Process.GetCurrentProcess().Id)
                    {
                        // Another instance is running
                        return true;
                    }
                }
            }

            // No other instance is running
            return false;
        }
    }
}
