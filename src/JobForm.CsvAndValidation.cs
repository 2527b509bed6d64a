/*
 * Resets the job form, turns CSV mapping files into a BindingList of MailboxMappingRow stored in
 * mappingList, and checks job names, date ranges, email addresses and Outlook data file paths.
 * ParsePSTCsv and ParseLive_M365csv work in two passes: the first checks rows and collects
 * messages in GlobalApp.mappedCSVList for the CSVMappedError dialog, and the second builds rows
 * only if invalidCsv was not set. ParseCsv instead maps columns by header name and shows a single
 * error message on any failure. IsUniqueJobName reads past job names through the open and close
 * helpers, which it must call as a pair.
 */
using QuavaVex.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using static QuavaVex.GlobalApp;

namespace QuavaVex
{
    public partial class JobForm : Form
    {
        private void SummaryPanel_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Returns the form to a blank job so a new one can be set up. ExchangeTargetRadio is
        /// checked and later unchecked together with M365TargetRadio, so both target radios end up
        /// cleared. Users, selectedFiles and allUsers are cleared without a null check, so they
        /// must already exist. mappingList may be null.
        /// </summary>
        public void EmptyJobData()
        {
            job_name = null;
            ExEmail = null;
            M365Email = null;
            ExIP = null;
            ClientId = null;
            TenantId = null;
            SecretValue = null;
            ExPassword = null;
            ExchangeTargetRadio.Checked = true;
            ExConnection_status = false;
            M365Connection_status = false;

            Users.Clear();
            if (mappingList != null)
                mappingList.Clear();
            selectedFiles.Clear();


            checkBox1.Checked = false;

            m_jobNameLabel.Text = "";
            m_sourceTypeLabel.Text = "";
            ExchangeTargetRadio.Checked = false;
            M365TargetRadio.Checked = false;
            m_totalMbox.Text = "";
            m_AutoSplitPSTLabel.Text = "";
            m_dateFilterLabel.Text = "";
            m_FolderfilterLabel.Text = "";
            m_FolderfilterLabel.Text = "";
            m_ConcurentmboxLabel.Text = "";

            textBox1.Text = null;

            ExIPTextBox.Text = null;
            PassTextBox.Text = null;
            MailAddTextBox.Text = null;

            M365EmailId.Text = null;
            M365ClientId.Text = null;
            M365TenantId.Text = null;
            M365SecretId.Text = null;
            // The concurrency choices are removed, not just deselected, so they must be filled in
            // again before the next job uses this combo box.
            MaxConcurrCmbBox.Items.Clear();


            allUsers.Clear();

            // Every validation indicator goes back to the not-validated image, so earlier
            // connection checks no longer show as passed.
            ExValidateButtonPicBox.Image = Resources.not_validate;
            M365validatePicBox.Image = Resources.not_validate;
            M365GlobalAdminPicBox.Image = Resources.not_validate;
            M365IndividualLoginPicBox.Image = Resources.not_validate;

            MultipleMailboxRadio.Checked = true;
            AutoRegisterRadio.Checked = false;
            M365AutoRegisteration = false;
            M365MannualRegistration = false;


        }

        /// <summary>
        /// Reads a CSV whose first line names the columns and maps each later row by header name.
        /// Source, Target and TargetType are required and PSTName is optional. A missing required
        /// column, a repeated header or an empty file throws, and the catch shows "Invalid CSV
        /// Format" and clears textBox1. In that case mappingList keeps its old value.
        /// </summary>
        public void ParseCsv(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                var list = new BindingList<MailboxMappingRow>();

                // Read header
                var headers = lines[0].Split(',')
                                      .Select(h => h.Trim()).ToArray();

                for (int i = 1; i < lines.Length; i++)
                {
                    var parts = lines[i].Split(',')
                                        .Select(p => p.Trim()).ToArray();
                    // Rows whose field count differs from the header count are skipped without any
                    // message.
                    if (parts.Length == headers.Length)
                    {
                        var dict = headers.Zip(parts, (h, v) => new { h, v })
                                          .ToDictionary(x => x.h, x => x.v);

                        string source = dict["Source"];
                        string target = dict["Target"];
                        string targetType = dict["TargetType"];
                        string pstName = dict.ContainsKey("PSTName") ? dict["PSTName"] : "N/A";

                        // Determine destination path
                        bool isEmail = Regex.IsMatch(target, @"[^@]+@[^@]+\.[^@]+", RegexOptions.IgnoreCase);
                        bool isPSTPath = target.EndsWith(".pst", StringComparison.OrdinalIgnoreCase);

                        var row = new MailboxMappingRow
                        {
                            SourceFilePath = source,
                            TargetMailbox = target,
                            MailboxType = targetType,

                            // If email (Exchange / Office365): destination is blank
                            DestinationPath = isEmail ? "" : (isPSTPath ? target : ""),

                            // PST name is blank for email targets; otherwise N/A when not specified
                            OutputPSTName = isEmail
                                ? ""
                                : (string.IsNullOrWhiteSpace(pstName) || pstName.Equals("N/A", StringComparison.OrdinalIgnoreCase)
                                    ? "N/A"
                                    : pstName)
                        };

                        list.Add(row);
                    }
                }

                mappingList = list;
            }
            catch (Exception)
            {
                MessageForm msgFormInvalidCSV = new MessageForm(2, "Error", "Invalid CSV Format");
                msgFormInvalidCSV.ShowDialog();
                textBox1.Clear();
            }
        }

        /// <summary>
        /// Reads a PST-output CSV with columns source file, target folder and custom name. The
        /// first line is skipped as a header. Exceptions are only logged, and mappingList then
        /// keeps its old value.
        /// </summary>
        public void ParsePSTCsv(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                var list = new BindingList<MailboxMappingRow>();
                // Cleared first so the error dialog lists only rows from this file.
                GlobalApp.mappedCSVList.Clear();

                for (int i = 1; i < lines.Length; i++)
                {
                    var parts = lines[i].Split(',');
                    structMappedCSV structMappedCSVs = new structMappedCSV();
                
                        // Each check below sets invalidCsv and adds its own message, joined with
                        // "; ", so one row can report more than one problem.
                        if (parts.Length >= 3)
                        {
                            if (this.IsValidOstPst(parts[0]) == false)
                            {
                                structMappedCSVs.mapError = "Source: Invalid Outlook data file path or extension";
                                invalidCsv = 1;
                            }
                            if (string.IsNullOrEmpty(parts[1]))
                            {
                                if (structMappedCSVs.mapError == string.Empty)
                                {
                                    structMappedCSVs.mapError = "Target: Invalid Outlook data file path or extension";
                                }
                                else
                                {
                                    structMappedCSVs.mapError = structMappedCSVs.mapError + "; " + "Target: Invalid Outlook data file path or extension";
                                }
                                invalidCsv = 1;
                            }
                            if (string.IsNullOrEmpty(parts[2]))
                            {
                                if (structMappedCSVs.mapError == string.Empty)
                                {
                                    structMappedCSVs.mapError = "Custom name cannot be empty";
                                }
                                else
                                {
                                    structMappedCSVs.mapError = structMappedCSVs.mapError + "; " + "Custom name cannot be empty";
                                }
                                invalidCsv = 1;
                            }

                            structMappedCSVs.sourceFilePath = parts[0];
                            structMappedCSVs.targetMailboxEmail = parts[1];
                            structMappedCSVs.targetMailboxType = "Outlook data file";
                            GlobalApp.mappedCSVList.Add(structMappedCSVs);
                        }
                        else
                        {
                            structMappedCSVs.mapError = structMappedCSVs.mapError + "Error: Not enough columns in row";
                            invalidCsv = 1;
                        }
                }

                //Opening the CSVMappedError form for showing error messages while file path and target mailbox validation
                CSVMappedError csverror = new CSVMappedError();
                // The dialog is shown whether or not any error was found, and it reads
                // GlobalApp.mappedCSVList.
                csverror.ShowDialog();

                // When any row failed, nothing is built and mappingList is left as it was. The
                // second pass can therefore read parts[2] without a bounds check.
                if (invalidCsv == 1)
                {
                    return;
                }

                //Loading the PST CSV Mapping form with the parsed csv file
                for (int i = 1; i < lines.Length; i++)
                {
                    var parts = lines[i].Split(',');

                    //Auto renaming for default pst, if target mailbox value has no user defined name
                    string pstFileName = "";
                    // The placeholder text means no custom name was given, so the name comes from
                    // the source file. For example, "C:\data\box.ost" gives "box.pst".
                    if (parts[2] == "Click to specify")
                    {
                        pstFileName = Path.GetFileNameWithoutExtension(parts[0]) + ".pst";
                    }
                    else
                    {
                        // ".pst" is added unless the custom name already ends with it, so
                        // "mail" and "mail.pst" both become "mail.pst".
                        pstFileName = parts[2].EndsWith(".pst", StringComparison.OrdinalIgnoreCase) ? parts[2] : parts[2] + ".pst";
                    }

                    // DestinationPath joins the folder and file name with a backslash, so "D:\out"
                    // and "box.pst" give "D:\out\box.pst". Priority is the line index, so the
                    // first data row gets priority 1. The counters start at "0" and the process
                    // marker starts at "-1".
                    var row = new MailboxMappingRow
                    {
                        Priority = i,
                        SourceFilePath = parts[0],
                        DestinationPath = parts[1] + "\\" + pstFileName,
                        MailboxType = "PST",
                        btotalItems = "0",
                        balreadyMigrated = "0",
                        bfilteredItems = "0",
                        bfailedItems = "0",
                        bMigrationProcess = "-1",
                        bmigratedItems = "0",
                        bEndDate = null,
                        bStartDate = null,
                        bMigrationState = "0" //will be changed after migration
                    };

                    list.Add(row);
                }

                mappingList = list;
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// Reads a CSV that maps Outlook data files to Microsoft 365 mailboxes, with columns
        /// source, target email, target type and folder name. The first line is treated as a
        /// header. There is no try/catch here, so a read failure or an empty file throws to the
        /// caller.
        /// </summary>
        public void ParseLive_M365csv(string path)
        {
            string[] lines = File.ReadAllLines(path);
            var list = new BindingList<MailboxMappingRow>();

            // Reset here so a failure from an earlier import does not block this one.
            invalidCsv = 0;

            //Fetch all the error messages from the live office 365 csv import and load to the error list form
            GlobalApp.mappedCSVList.Clear();

            var headers = lines[0].Split(',');

            for (int i = 1; i < lines.Length; i++)
            {
                var parts = lines[i].Split(',');
                structMappedCSV structMappedCSVs = new structMappedCSV();


               // Every data row, including one with too few columns, adds one entry to
               // GlobalApp.mappedCSVList. The dialog can therefore show a message for each row.
               if (parts.Length >= 4) 
                 {
                        if (this.IsValidOstPst(parts[0]) == false)
                        {
                            structMappedCSVs.mapError = "Source: Invalid Outlook data file path or extension";
                            invalidCsv = 1;
                        }
                        if (this.IsValidEmail(parts[1]) == false)
                        {
                            if (structMappedCSVs.mapError == string.Empty)
                            {
                                structMappedCSVs.mapError = "Target: Invalid email address";
                            }
                            else
                            {
                                structMappedCSVs.mapError = structMappedCSVs.mapError + "; " + "Target: Invalid email address";
                            }
                            invalidCsv = 1;
                        }
                        // The target type is compared without regard to case, so "Primary Mailbox"
                        // and "primary mailbox" both pass. Only the three listed types are
                        // accepted.
                        if (parts[2].ToLower() != "primary mailbox" && parts[2].ToLower() != "archive mailbox" && parts[2].ToLower() != "public folders")
                        {
                            if (structMappedCSVs.mapError == string.Empty)
                            {
                                structMappedCSVs.mapError = "Invalid target type";
                            }
                            else
                            {
                                structMappedCSVs.mapError = structMappedCSVs.mapError + "; " + "Invalid target type";
                            }
                            invalidCsv = 1;
                        }
                        if (string.IsNullOrEmpty(parts[3]))
                        {
                            if (structMappedCSVs.mapError == string.Empty)
                            {
                                structMappedCSVs.mapError = "Custom folder name cannot be empty";
                            }
                            else
                            {
                                structMappedCSVs.mapError = structMappedCSVs.mapError + "; " + "Custom folder name cannot be empty";
                            }
                            invalidCsv = 1;
                        }

                        structMappedCSVs.sourceFilePath = parts[0];
                        structMappedCSVs.targetMailboxEmail = parts[1];
                        structMappedCSVs.targetMailboxType = parts[2];
                    
                }
                else
                {
                    structMappedCSVs.mapError = structMappedCSVs.mapError + "Error: Not enough columns in row";
                    invalidCsv = 1;
                }
                GlobalApp.mappedCSVList.Add(structMappedCSVs);
            }

            CSVMappedError csverror = new CSVMappedError();
            csverror.ShowDialog();

            // If any row failed, mappingList stays unchanged. This lets the second pass index up
            // to parts[3] safely.
            if (invalidCsv == 1)
            {
                return;
            }

            for (int i = 1; i < lines.Length; i++)
            {
                var parts = lines[i].Split(',');

                // The type and folder name are copied exactly as written in the CSV, including
                // case, because only the check above lowercased them.
                var row = new MailboxMappingRow
                {
                    Priority = i,
                    SourceFilePath = parts[0],
                    TargetMailbox = parts[1],
                    MailboxType = parts[2],
                    MoveToFolder = parts[3],
                    btotalItems = "0",
                    balreadyMigrated = "0",
                    bfilteredItems = "0",
                    bfailedItems = "0",
                    bMigrationProcess = "-1",
                    bmigratedItems = "0",
                    bEndDate = null,
                    bStartDate = null,
                    bMigrationState = "0" //will be changed after migration
                };

                list.Add(row);
            }

            mappingList = list;
        }

        /// <summary>
        /// Returns false only when a stored jobinfo value exactly matches the name, with a
        /// case-sensitive ordinal comparison. A failed connection or any exception is treated as
        /// unique, so a database problem does not stop job creation.
        /// </summary>
        private bool IsUniqueJobName(string strJobname)
        {
            SQLiteConnection mSQLitejobsCylarel = null;
            try
            {
                List<string> stJobInfo = new List<string>();
                mSQLitejobsCylarel = CreateSQLiteConnJobform(mSQLitejobsCylarel);
                // CreateSQLiteConnJobform returns its connection even when Open fails. An open
                // failure therefore shows up as an exception from ExecuteReader, which the catch
                // below handles.
                if (mSQLitejobsCylarel == null) { return true; }
                using SQLiteCommand Sql_cmdsel = mSQLitejobsCylarel.CreateCommand();
                Sql_cmdsel.CommandText = "select jobinfo from JobDetails";
                using (SQLiteDataReader Sql_rdrjobdetailsinfo = Sql_cmdsel.ExecuteReader())
                {
                    while (Sql_rdrjobdetailsinfo.Read())
                    {

                        stJobInfo.Add(Sql_rdrjobdetailsinfo[0].ToString());
                    }
                }

                //--------------close database connection
                CloseSQLiteConnJobform(mSQLitejobsCylarel);

                bool bNamefound = false;
                for (int i = 0; i < stJobInfo.Count(); i++)
                {
                    if (stJobInfo[i] == strJobname)
                    {
                        bNamefound = true;
                        break;
                    }
                }
                if (bNamefound)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                LogManager.Logs("Error:select * from jobinfo - " + ex.Message);
                CloseSQLiteConnJobform(mSQLitejobsCylarel);
                return true;
            }
        }

        /// <summary>
        /// Opens JobInfo.db in the application startup folder. The argument is ignored and
        /// replaced, so callers must use the return value. When Open fails, the error is logged and
        /// the unopened connection is returned rather than null.
        /// </summary>
        public SQLiteConnection CreateSQLiteConnJobform(SQLiteConnection mSQLitejobsCylarel)
        {
            string connDatabasePath = Path.Combine(Application.StartupPath, "JobInfo.db");

            mSQLitejobsCylarel = new SQLiteConnection(@"Data Source= " + connDatabasePath + "; Version = 3; New = True; Compress = True; Cache = Shared; ");
            try
            {
                mSQLitejobsCylarel.Open();
                return mSQLitejobsCylarel;
            }
            catch (Exception ex)
            {
                LogManager.Logs("Error: CreateSQLiteConnJobform - " + ex.Message);
                return mSQLitejobsCylarel;
            }
        }

        /// <summary>
        /// Closes the connection only if it is non-null and has a non-empty DataSource. It returns
        /// true when Close was called, and false otherwise or on an exception.
        /// </summary>
        public bool CloseSQLiteConnJobform(SQLiteConnection mSQLitejobsCylarel)
        {
            try
            {
                if (mSQLitejobsCylarel != null && mSQLitejobsCylarel.DataSource.Length > 0)
                {
                    mSQLitejobsCylarel.Close();
                    return true;
                }
                else { return false; }
            }
            catch (Exception ex)
            {
                LogManager.Logs("Error: CloseSQLiteConnJobform - " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// If From becomes later than To, the user is warned and From is set equal to To. Setting
        /// the value raises this event again, but the two values are then equal, so the warning
        /// does not repeat.
        /// </summary>
        private void dateTimePicker3_ValueChanged(object sender, EventArgs e)
        {
            if (dateTimePicker3.Value > dateTimePicker4.Value)
            {
                MessageForm msg = new MessageForm(2, "Date filter", "'From' Date cannot be greater than 'To' Date.");
                msg.ShowDialog();
                dateTimePicker3.Value = dateTimePicker4.Value;
            }
        }

        /// <summary>
        /// This handler moves From back rather than undoing the new To. For example, with From on
        /// day 10 and To changed to day 5, From becomes day 5.
        /// </summary>
        private void dateTimePicker4_ValueChanged(object sender, EventArgs e)
        {
            if (dateTimePicker3.Value > dateTimePicker4.Value)
            {
                MessageForm msg = new MessageForm(2, "Date filter", "'From' Date cannot be greater than 'To' Date.");
                msg.ShowDialog();
                dateTimePicker3.Value = dateTimePicker4.Value;
            }
        }

        public bool IsValidEmail(string email)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(email))
                    return false;

                var regexPattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
                return Regex.IsMatch(email, regexPattern, RegexOptions.IgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Looks only at the file name part of the path. A path ending in a separator has no file
        /// name and fails.
        /// </summary>
        public bool IsValidOstPst(string path)
        {
            string fileName = Path.GetFileName(path);

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                // The name must end with the extension, so "box.pst.bak" does not pass. Case is
                // ignored.
                if (fileName.ToLower().EndsWith(".ost") || fileName.ToLower().EndsWith(".pst"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Releases the designer components when disposing is true, then lets the base Form release
        /// the window and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

    }
}
