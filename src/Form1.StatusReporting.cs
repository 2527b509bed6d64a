/*
 * Records migration job progress in a local SQLite database, exports the status grid as an HTML
 * report, and sends job, mailbox and folder status to a remote reporting API. Each database method
 * opens its own connection from nDatabaseClass.GetConnectionString and finds rows either by job
 * name or by a job id from GetJobIdFromJobInfo. apiUpsertJob posts a job record synchronously and,
 * when GlobalApp.useEncryption is set, wraps both request and reply in an encrypted, signed
 * envelope. apiUpsertFolder builds a nested job, mailbox and folder record from a
 * GlobalApp.structCloudData snapshot and sends it through LicenseManager. Most failures are logged
 * and swallowed, but UpdateMigrationStatusWithJobId lets database errors reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace QuavaVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Creates the ItemMigrationInfo table when it is absent, so it can run before every use
        /// without failing on an existing table. Errors go only to the console, not to LogManager,
        /// and the caller is not told the table may be missing.
        /// </summary>
        public void EnsureFolderItemsTableExists(string DbPath)
        {
            try
            {
                string connectionString = nDatabaseClass.GetConnectionString(DbPath);
                // FolderPath, JobId and ItemId are all required, but nothing makes them unique, so
                // the same item can be recorded more than once for a job.
                string createTableQuery = @"
                            CREATE TABLE IF NOT EXISTS ItemMigrationInfo (
                                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                FolderPath TEXT NOT NULL,
                                JobId INTEGER NOT NULL,
                                ItemId TEXT NOT NULL
                            );
                        ";

                using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
                using (var command = new System.Data.SQLite.SQLiteCommand(createTableQuery, connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery(); // Create the ItemMigrationInfo table if it doesn't exist
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Sets State on every JobDetails row whose jobinfo equals jobname. If the database file is
        /// missing, it prints a message and returns without touching anything. An unknown job name
        /// updates zero rows, which is only printed.
        /// </summary>
        public void UpdateJobStatus(string dbPath, string jobname, string State)
        {
            try
            {
                if (!System.IO.File.Exists(dbPath))
                {
                    Console.WriteLine("Database file not found.");
                    return;
                }
                string connectionString = nDatabaseClass.GetConnectionString(dbPath);
                using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
                {
                    connection.Open();

                    // The values are bound as parameters. Every row with a matching jobinfo is
                    // changed, so duplicate job names all receive the same state.
                    string query = "UPDATE JobDetails SET State = @State WHERE jobinfo = @jobname";
                    using (var command = new System.Data.SQLite.SQLiteCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@State", State);
                        command.Parameters.AddWithValue("@jobname", jobname);
                        int rowsAffected = command.ExecuteNonQuery();
                        Console.WriteLine($"{rowsAffected} row(s) updated.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller cannot tell whether the
                // state was stored.
                LogManager.Logs(ex.Message);
            }
        }

        /// <summary>
        /// The default DateTime (DateTime.MinValue) means "not supplied", and each call writes at
        /// most one column. If StartDate is given, EndDate is ignored even when it is also given,
        /// so setting both takes two calls. If neither is given, nothing is written.
        /// </summary>
        public void UpdateMigrationStatus(string dbPath, string jobname, DateTime StartDate = new DateTime(), DateTime EndDate = new DateTime())
        {
            try
            {
                if (!System.IO.File.Exists(dbPath))
                {
                    Console.WriteLine("Database file not found.");
                    return;
                }

                string connectionString = nDatabaseClass.GetConnectionString(dbPath);
                // The job id is looked up before the connection opens and is the only filter.
                // Every MigrationDetails row of the job, one per mailbox, gets the same date.
                int jobId = GetJobIdFromJobInfo(jobname);
                using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
                {
                    connection.Open();

                    // A real start date takes precedence, and the EndDate branch runs only when
                    // StartDate was left at its default.
                    if (StartDate != new DateTime())
                    {
                        string query = "UPDATE MigrationDetails SET StartDate = @StartDate WHERE JobId = @JobId";

                        using (var command = new System.Data.SQLite.SQLiteCommand(query, connection))
                        {
                            command.Parameters.AddWithValue("@StartDate", StartDate);
                            command.Parameters.AddWithValue("@JobId", jobId);
                            int rowsAffected = command.ExecuteNonQuery();
                            Console.WriteLine($"{rowsAffected} row(s) updated.");
                        }
                    }
                    else if (EndDate != new DateTime())
                    {
                        string query = "UPDATE MigrationDetails SET EndDate = @EndDate WHERE JobId = @JobId";

                        using (var command = new System.Data.SQLite.SQLiteCommand(query, connection))
                        {
                            command.Parameters.AddWithValue("@EndDate", EndDate);
                            command.Parameters.AddWithValue("@JobId", jobId);
                            int rowsAffected = command.ExecuteNonQuery();
                            Console.WriteLine($"{rowsAffected} row(s) updated.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs(ex.Message);
            }

        }

        /// <summary>
        /// Sets MigrationState for a single mailbox of a job, matched by job id and exact
        /// SourceMailbox text. Unlike the other update methods it has no try/catch, so SQLite and
        /// lookup errors propagate to the caller.
        /// </summary>
        public void UpdateMigrationStatusWithJobId(string dbPath, string jobname, string sourceMailbox, string newMigrationStatus)
        {
            if (!System.IO.File.Exists(dbPath))
            {
                Console.WriteLine("Database file not found.");
                return;
            }
            string connectionString = nDatabaseClass.GetConnectionString(dbPath);
            int jobId = GetJobIdFromJobInfo(jobname);
            string query = "UPDATE MigrationDetails SET MigrationState = @MigrationState WHERE JobId = @JobId AND SourceMailbox = @SourceMailbox";
            using (var connection = new System.Data.SQLite.SQLiteConnection(connectionString))
            {
                connection.Open();

                using (var command = new System.Data.SQLite.SQLiteCommand(query, connection))
                {
                    command.Parameters.AddWithValue("@MigrationState", newMigrationStatus);
                    command.Parameters.AddWithValue("@JobId", jobId);
                    command.Parameters.AddWithValue("@SourceMailbox", sourceMailbox);
                    int rowsAffected = command.ExecuteNonQuery();
                    // A count of zero means no row matched this job and mailbox pair. Nothing is
                    // inserted in that case.
                    Console.WriteLine($"{rowsAffected} row(s) updated for JobId: {jobId} and source mailbox: {sourceMailbox}.");
                }
            }
        }

        /// <summary>
        /// Exports the grid as an HTML file in the folder the user picks, and optionally opens it.
        /// Only the left button starts the export.
        /// </summary>
        private void PictureBox3_MouseClick(object sender, MouseEventArgs e) //user click on export migration status report button
        {
            if (e.Button == MouseButtons.Left)
            {
                SaveReport saveReport = new SaveReport("Export mailbox migration report");
                if (saveReport.ShowDialog() == DialogResult.OK)
                {
                    string strPath = saveReport.strpath;
                    // A trailing backslash is removed so exactly one separator precedes the file
                    // name. The HH format is the 24-hour clock, so morning and evening names
                    // differ.
                    strPath = strPath.TrimEnd('\\');
                    strPath = strPath + "\\" + "JobMigrationReport_" + DateTime.Now.ToString("MMddyyyy_HHmmss") + ".htm";

                    HTMLReportEngine.Report myHTMLReport = new HTMLReportEngine.Report();
                    // The empty-grid check comes after the folder dialog, so the user picks a
                    // folder and then sees the message. No file is written in that case.
                    if (dataGridView1.RowCount == 0)
                    {
                        MessageForm messageForm = new MessageForm(1, "Save job status", "There is no job in progress to save status log.");
                        messageForm.ShowDialog();
                        return;
                    }
                    // The title uses the job name from GlobalApp.mCurrentJob, not from the grid,
                    // so the two must refer to the same job.
                    myHTMLReport.ReportTitle = "Job migration progress report: " + GlobalApp.mCurrentJob.job_name;




                    // Thirteen fields are added. The order of the Add calls sets the column order
                    // in the report, and every field uses the same light grey colour.
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Source mailbox", "Source mailbox", 65, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Source type", "Source type", 60, Color.FromArgb(240, 240, 240)));

                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Target mailbox", "Target mailbox", 65, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Target type", "Target type", 60, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Migration progress", "Migration progress", 50, Color.FromArgb(240, 240, 240)));

                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Total items", "Total items", 40, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Migrated items", "Migrated items", 40, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Filtered items", "Filtered items", 40, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Failed items", "Failed items", 40, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Already Migrated items", "Already Migrated items", 40, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Start date", "Start date", 50, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("End date", "End date", 50, Color.FromArgb(240, 240, 240)));
                    myHTMLReport.ReportFields.Add(new HTMLReportEngine.Field("Migration status", "Migration status", 200, Color.FromArgb(240, 240, 240)));
                    // The report engine reads the rows directly from dataGridView1 and writes them
                    // to the timestamped path built above.
                    myHTMLReport.SaveReport(this.dataGridView1, strPath);
                    // IsOpen comes from the save dialog. The saved path is passed to Process.Start
                    // only after the file has been written.
                    if (saveReport.IsOpen)
                    {
                        System.Diagnostics.Process.Start(strPath);
                    }
                }
            }
        }

        /// <summary>
        /// Posts one job record to the reporting API and blocks until the reply arrives. It returns
        /// the parsed ApiResponse, or null when any step throws, including bad GUIDs, network
        /// failures, and signature or expiry checks on an encrypted reply.
        /// </summary>
        public ApiResponse<MigratorReportUpsertDto> apiUpsertJob(string endpoint,
            string sJobGuid,
            string sJobName,
            int iState,
            DateTime startDate,
            byte bTargetServerType,
            DateTime? endDate = null)
        {
            try
            {
                // Target type codes 1, 2 and 3 map to PST, Microsoft 365 and Exchange Server. Any
                // other code sends an empty string.
                string strTargetServerType = "";
                if (bTargetServerType == 1)
                {
                    strTargetServerType = "PST";
                }
                else if (bTargetServerType == 2)
                {
                    strTargetServerType = "Microsoft 365";
                }
                else if (bTargetServerType == 3)
                {
                    strTargetServerType = "Exchange Server";
                }
                // States 1 and 2 both map to InProgress, 3 to Failed and 4 to Completed. Values
                // outside 0 to 4 stay Pending; for example, iState 7 is reported as Pending.
                JobStatus JobStatusType = JobStatus.Pending;
                if (iState == 0)
                {
                    JobStatusType = JobStatus.Pending;
                }
                else if (iState == 1)
                {
                    JobStatusType = JobStatus.InProgress;
                }
                else if (iState == 2)
                {
                    JobStatusType = JobStatus.InProgress;
                }
                else if (iState == 3)
                {
                    JobStatusType = JobStatus.Failed;
                }
                else if (iState == 4)
                {
                    JobStatusType = JobStatus.Completed;
                }

                // Guid.Parse throws on a malformed sJobGuid, and the outer catch then returns
                // null. The source type is fixed, and the machine name identifies the sender.
                MigratorReportUpsertDto migratorReportUpsertDto = new MigratorReportUpsertDto
                {
                    Job = new MigratorJobDto
                    {
                        JobUuid = Guid.Parse(sJobGuid),
                        JobName = sJobName,
                        Status = JobStatusType,
                        StartDate = startDate,
                        SourceServerType = "Outlook Data File",
                        TargetServerType = strTargetServerType,
                        Machine = new MachineDto { machineName = Environment.MachineName },
                        EndDate = endDate
                    }
                };

                HttpClient client = new HttpClient();
                // An absolute, non-file URI is used as given. Anything else is resolved against
                // GlobalApp.baseURL using standard URI rules, so a relative endpoint replaces
                // whatever follows the base's last slash, and an endpoint starting with a slash
                // replaces the whole base path.
                var request = new HttpRequestMessage(HttpMethod.Post,
                    Uri.TryCreate(endpoint, UriKind.Absolute, out Uri uri) && !uri.IsFile
                        ? uri
                        : new Uri(new Uri(GlobalApp.baseURL), endpoint));

                // The bearer header is added only when a token has been stored. Otherwise the
                // request is sent without authorization.
                if (GlobalApp._authToken != null)
                {
                    request.Headers.Add("Authorization", $"Bearer {GlobalApp._authToken}");
                }

                string jsonPayload = null;

                if (migratorReportUpsertDto != null)
                {
                    jsonPayload = JsonConvert.SerializeObject(migratorReportUpsertDto);
                }

                // The plain JSON is encrypted with GlobalApp.encryptionKey and sent inside an
                // envelope. The envelope carries a fresh GUID and a validity limit five minutes
                // ahead in UTC.
                if (GlobalApp.useEncryption)
                {
                    var secureRequest = new SecureRequest
                    {
                        EncryptedPayload = AesGcmEncryption.Encrypt(jsonPayload ?? "", GlobalApp.encryptionKey),
                        EncryptionMethod = EncryptionMethods.AES256,
                        UniqueId = Guid.NewGuid().ToString(),
                        ValidUntil = DateTime.UtcNow.AddMinutes(5)
                    };
                    // The signature is computed last because GenerateSignature reads the envelope
                    // fields set just above. Changing any field after this line would make the
                    // signature no longer match them.
                    secureRequest.Signature = GenerateSignature(secureRequest, GlobalApp.encryptionKey);

                    if (request.Method == HttpMethod.Get)
                    {
                        var uriBuilder = new UriBuilder(request.RequestUri);
                        var queryCollection = HttpUtility.ParseQueryString(uriBuilder.Query);
                        queryCollection["secureToken"] = JsonConvert.SerializeObject(secureRequest);
                        uriBuilder.Query = queryCollection.ToString();

                        request.RequestUri = uriBuilder.Uri;
                    }
                    else
                    {
                        // For a body-carrying request, the serialized envelope replaces the plain
                        // JSON as the content.
                        jsonPayload = JsonConvert.SerializeObject(secureRequest);
                        request.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                    }

                }
                else
                {
                    request.Content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                }

                // The send is started and then waited on synchronously. If it faults, Wait throws
                // and the error is logged here. Reading Result on the next line then throws again,
                // so the outer catch logs a second time and returns null.
                var response = client.SendAsync(request);
                try
                {
                    while (!response.IsCompleted)
                    {
                        response.Wait();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logs("Error(apiUpsert): " + ex.Message.ToString());
                }
                // The body is read whatever the HTTP status code is, so error replies are parsed
                // like successful ones.
                string responseString = response.Result.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                if (GlobalApp.useEncryption)
                {
                    // Deserialize the secure response
                    SecureResponse secureResponse = JsonConvert.DeserializeObject<SecureResponse>(responseString);

                    // Verify the signature of the response
                    if (!VerifySignature(secureResponse, GlobalApp.encryptionKey))
                    {
                        // Both security exceptions are caught by the outer catch, logged again as
                        // apiUpsert2, and turned into a null return. Because the signature is
                        // checked first, an altered envelope never reaches expiry checking or
                        // decryption.
                        LogManager.Logs("Error(apiUpsert1): Invalid signature in response");
                        throw new System.Security.SecurityException("Invalid signature in response");
                    }

                    // Check if the response is still valid
                    if (DateTime.UtcNow > secureResponse.ValidUntil)
                    {
                        LogManager.Logs("Error(apiUpsert2): Response has expired");
                        throw new System.Security.SecurityException("Response has expired");
                    }

                    // Decrypt the payload of the response
                    responseString = AesGcmEncryption.Decrypt(secureResponse.EncryptedPayload, GlobalApp.encryptionKey);

                }

                // Try parsing the response string
                JsonSerializer serializer = new JsonSerializer();
                // The reply is parsed once to inspect Message. Success is detected when the
                // lower-cased message contains "success", so "Job Saved Successfully" qualifies.
                // Both branches then return a fresh parse of the same text.
                using (JsonTextReader reader = new JsonTextReader(new StringReader(responseString)))
                {
                    var apiResponse = serializer.Deserialize<ApiResponse<MigratorReportUpsertDto>>(reader);
                    if (apiResponse.Message != null && apiResponse.Message.ToLower().Contains("success"))
                    {
                        return JsonConvert.DeserializeObject<ApiResponse<MigratorReportUpsertDto>>(responseString);
                    }
                    else
                    {
                        // Each validation error is logged as property and message. If Errors is
                        // null here, the resulting exception is caught and null is returned.
                        for (int i = 0; i < apiResponse.Errors.Count; i++)
                        {
                            ErrorMessageDto error = apiResponse.Errors[i];
                            LogManager.Logs("Error(apiUpsert1): " + error.PropertyName + "-" + error.ErrorMessage);
                        }

                        return JsonConvert.DeserializeObject<ApiResponse<MigratorReportUpsertDto>>(responseString);
                    }

                }


            }
            catch (Exception ex)
            {
                LogManager.Logs("Error(apiUpsert2): " + ex.Message.ToString());
                return null;
            }

        }

        /// <summary>
        /// Sends a job, mailbox and optional folder progress update through
        /// LicenseManager.UpsertMigrationReportAsync. Its status codes differ from apiUpsertJob: 1
        /// means InProgress, 2 Completed, 3 Failed and 4 Pending, while other values leave Status
        /// at its default. Exceptions are logged, not thrown, so the returned Task completes
        /// normally.
        /// </summary>
        public async Task apiUpsertFolder(int statusJob, int statusMailbox, int statusFolder, string errorFolder, GlobalApp.structCloudData cloudData)
        {
            // The manager is created before the try block. Because the method is async, any
            // exception from its constructor ends up in the returned Task instead of being logged.
            LicenseManager licenseManager = new LicenseManager(new ApiHelper());
            try
            {
                MigratorReportUpsertDto request = new MigratorReportUpsertDto();
                request.Job = new MigratorJobDto();
                request.Job.JobUuid = Guid.Parse(cloudData.sJobGuid);
                if (statusJob == 1)
                {
                    request.Job.Status = JobStatus.InProgress;
                }
                else if (statusJob == 2)
                {
                    request.Job.Status = JobStatus.Completed;
                }
                else if (statusJob == 3)
                {
                    request.Job.Status = JobStatus.Failed;
                }
                else if (statusJob == 4)
                {
                    request.Job.Status = JobStatus.Pending;
                }
                if (!string.IsNullOrEmpty(GlobalApp.mCurrentJob.StartDate.ToString()))
                {
                    request.Job.StartDate = GlobalApp.mCurrentJob.StartDate;
                }

                MailboxMigrationDto mailbox = new MailboxMigrationDto();
                mailbox.MailboxUuid = Guid.Parse(cloudData.sMailboxMigrationGuid);
                // The mailbox's job id comes from GlobalApp.mCurrentJob, not from
                // cloudData.sJobGuid used for the job above. The two must name the same job.
                mailbox.JobUuid = Guid.Parse(GlobalApp.mCurrentJob.JobGUID);
                mailbox.SourceMailbox = cloudData.sourceFilePath;
                mailbox.TargetMailbox = cloudData.targetEmail;
                mailbox.SourceType = "Outlook data file";
                mailbox.TargetType = cloudData.targetMailboxType;
                mailbox.TotalItems = cloudData.iMailboxTotal;
                // Items already migrated count as migrated. For example, 120 migrated plus 30
                // already migrated reports 150 against the mailbox total.
                mailbox.MigratedItems = cloudData.iMailboxMigrated + cloudData.iMailboxAlreadyMigrated;
                mailbox.FilteredItems = cloudData.iMailboxFilter;
                mailbox.FailedItems = cloudData.iMailboxFailed;
                // An error text is sent only when the mailbox failed (code 3). Otherwise an empty
                // string is sent.
                if (statusMailbox == 3)
                {
                    mailbox.FailedError = cloudData.sStatus;
                }
                else
                {
                    mailbox.FailedError = "";
                }
                // Dates are stored as strings and parsed with the current culture. Text that does
                // not parse throws, and the whole update is skipped and logged as cloudUpdate2.
                if (!string.IsNullOrEmpty(cloudData.startDate))
                {
                    mailbox.StartDate = DateTime.Parse(cloudData.startDate);
                }
                if (!string.IsNullOrEmpty(cloudData.endDate))
                {
                    mailbox.EndDate = DateTime.Parse(cloudData.endDate);
                }
                if (statusMailbox == 1)
                {
                    mailbox.Status = MailboxStatus.InProgress;
                }
                else if (statusMailbox == 2)
                {
                    mailbox.Status = MailboxStatus.Completed;
                }
                else if (statusMailbox == 3)
                {
                    mailbox.Status = MailboxStatus.Failed;
                }
                else if (statusMailbox == 4)
                {
                    mailbox.Status = MailboxStatus.Pending;
                }

                // A folder entry is attached only when a folder GUID exists and statusFolder is
                // non-zero. Passing 0 therefore sends a mailbox-level update with no folder list.
                if (!string.IsNullOrEmpty(cloudData.sFolderGuid) && statusFolder != 0)
                {
                    mailbox.Folders = new List<FolderMigrationDto>();
                    FolderMigrationDto folder = new FolderMigrationDto();
                    folder.FolderUuid = Guid.Parse(cloudData.sFolderGuid);
                    folder.MailboxUuid = Guid.Parse(cloudData.sMailboxMigrationGuid);
                    folder.FolderPath = cloudData.sFolderPath;
                    folder.TotalItems = cloudData.iFolderTotal;
                    // As for the mailbox, the folder's migrated count includes items already
                    // migrated before this run.
                    folder.MigratedItemsCount = cloudData.iFolderMigrated + cloudData.iFolderAlreadyMigrated;
                    folder.FilteredItemsCount = cloudData.iFolderFilter;
                    folder.FailedItemsCount = cloudData.iFolderFailed;
                    folder.FailedError = errorFolder;
                    if (statusFolder == 1)
                    {
                        folder.Status = MailboxStatus.InProgress;
                    }
                    else if (statusFolder == 2)
                    {
                        folder.Status = MailboxStatus.Completed;
                    }
                    else if (statusFolder == 3)
                    {
                        folder.Status = MailboxStatus.Failed;
                    }
                    else if (statusFolder == 4)
                    {
                        folder.Status = MailboxStatus.Pending;
                    }

                    mailbox.Folders.Add(folder);
                }

                request.Mailboxes.Add(mailbox);

                var response = await licenseManager.UpsertMigrationReportAsync(request);

                // Failed responses are logged unless the message starts with the validation-errors
                // text. Those responses are dropped without a log entry.
                if (!response.Success)
                {
                    if (!response.Message.StartsWith("One or more validation errors occurred"))
                    {
                        LogManager.Logs("Error(cloudUpdate1): " + response.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs("Error(cloudUpdate2): " + ex.Message);
            }
        }

        /// <summary>
        /// The designer container, and the components it holds, is disposed only on an explicit
        /// Dispose call. The base class then releases the form's own resources.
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
