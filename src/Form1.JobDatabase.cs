/*
 * Loads saved migration jobs from a SQLite job database into the form's grids and into the shared
 * GlobalApp.mCurrentJob, and records which items have been migrated in per-file databases. Every
 * query first checks sqlite_master for its table, and a missing file or table gives an empty, zero
 * or false result instead of an error. RestoreJobs turns a job name into an id with
 * GetJobIdFromJobInfo, rebuilds jobform.mappingList from MigrationDetails, then shows the first
 * mapping's folders from the database that GetDatabasePathForFile picks. GetJobDetailsByJobInfo
 * copies one JobDetails row's target settings and filters into mCurrentJob and tags the mapping
 * rows already loaded, and RecreateService later reads those settings to open a new mailbox
 * connection. UpdateItemDB and CheckFolderItemExists write and query ItemMigrationInfo by folder,
 * job and item id, and apiLicenseConsume sends a license consumption request to a web API and
 * returns its parsed reply.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Models.Security;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using QuavaVex.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Windows.Forms;
using static System.Collections.Specialized.BitVector32;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using static QuavaVex.Form1;
using static QuavaVex.JobForm;

namespace QuavaVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Rebuilds the job's mailbox mappings and the folder grid from the saved databases for the
        /// job named CurrentJob. The method has no try/catch, so a bad row, such as a Priority that
        /// int.Parse can't read, throws to the caller after the list has been cleared and partly
        /// refilled.
        /// </summary>
        public void RestoreJobs(string CurrentJob)
        {
            // Zero means "no job". It stays zero for an empty name, a missing database file, a
            // missing JobDetails table or an unknown name, and in each of those cases only
            // mCurrentJob is updated and the grids are left untouched.
            currentJobId = 0;
            if (!string.IsNullOrEmpty(CurrentJob))
            {
                currentJobId = GetJobIdFromJobInfo(CurrentJob);
            }
            else
            {
                currentJobId = 0;
            }
            // The workers and GetDatabasePathForFile read the picked job from mCurrentJob.
            GlobalApp.mCurrentJob.CurrentJobId = currentJobId;
            GlobalApp.mCurrentJob.job_name = CurrentJob;
            if (currentJobId != 0)
            {
                // The existing BindingList is cleared rather than replaced, so anything already
                // bound to this instance sees the reload; a new list is made only when none exists
                // yet.
                if (jobform.mappingList != null)
                {
                    jobform.mappingList.Clear();
                }
                else
                {
                    jobform.mappingList = new BindingList<MailboxMappingRow>();
                }

                // If the job database file is missing, the list stays empty and the Count check
                // further down skips all grid work.
                if (File.Exists(nDatabaseClass.dbPath))
                {
                    using (var connection = new SQLiteConnection(nDatabaseClass.GetConnectionString(nDatabaseClass.dbPath)))
                    {
                        connection.Open();
                        bool tableexists = false;

                        // ExecuteScalar returns null when sqlite_master has no such row, so
                        // tableexists stays false and the MigrationDetails query never runs
                        // against a table that doesn't exist.
                        string chkquery = "SELECT name FROM sqlite_master WHERE type='table' AND name='MigrationDetails';";
                        using (var cmd = new SQLiteCommand(chkquery, connection))
                        {
                            var result = cmd.ExecuteScalar();
                            if (result != null && result.ToString() == "MigrationDetails")
                            {
                                tableexists = true;
                            }
                        }
                        if (tableexists == true)
                        {
                            string selectQuery = @"SELECT * FROM MigrationDetails 
                            WHERE JobId = @jobId";

                            using (var cmd = new SQLiteCommand(selectQuery, connection))
                            {
                                cmd.Parameters.AddWithValue("@jobId", currentJobId);
                                using (var reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Each MigrationDetails row becomes one mapping row. The
                                        // Target column feeds both TargetMailbox and
                                        // DestinationPath, so the same text serves as a mailbox
                                        // address or as an output path depending on the target
                                        // type. A NULL column comes back as DBNull, whose ToString
                                        // is an empty string, so the status and count fields
                                        // become "" rather than null; for Priority that empty
                                        // string makes int.Parse throw.
                                        jobform.mappingList.Add(new MailboxMappingRow
                                        {
                                            mJob_Name = reader["JobName"]?.ToString(),
                                            Priority = int.Parse(reader["Priority"]?.ToString()),
                                            SourceFilePath = reader["SourceMailbox"]?.ToString(),
                                            TargetMailbox = reader["Target"]?.ToString(),
                                            MailboxType = reader["TargetType"]?.ToString(),
                                            DestinationPath = reader["Target"]?.ToString(),
                                            bMigrationStatus = reader["MigrationStatus"].ToString(),
                                            bMigrationProcess = reader["MigrationProcess"].ToString(),
                                            bmigratedItems = reader["MigratedItem"].ToString(),
                                            bfailedItems = reader["FailedItem"].ToString(),
                                            bfilteredItems = reader["FilteredItem"].ToString(),
                                            balreadyMigrated = reader["AlreadyMigratedItems"].ToString(),
                                            btotalItems = reader["TotalItem"].ToString(),
                                            bStartDate = reader["StartDate"].ToString(),
                                            bEndDate = reader["EndDate"].ToString(),
                                            bMigrationState = reader["MigrationState"].ToString(),
                                            mailboxGuid = reader["mailboxGuid"].ToString(),
                                            MoveToFolder = reader["MoveToFolder"].ToString()
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
                // Only a job with at least one saved mapping gets its grids refreshed; an empty
                // result leaves them as they were.
                if (jobform.mappingList.Count > 0)
                {
                    LoadMappingListToGrid();
                    dataGridView2.ClearSelection();

                    dataGridView2.ForeColor = Color.Black;
                    // The folder grid is emptied before the source path is checked, so the early
                    // returns below leave it blank rather than showing the previous job's folders.
                    dataGridView2.Rows.Clear();

                    // The source path is read from column 1 of the first row of dataGridView1. A
                    // blank or missing value stops the method here, before the progress label or
                    // any folder data is set.
                    var sourcePath = dataGridView1.Rows[0].Cells[1].Value?.ToString();
                    if (string.IsNullOrWhiteSpace(sourcePath))
                    {
                        return;
                    }
                    selectedFolderViewSource = sourcePath;
                    // GetDatabasePathForFile reads the job from mCurrentJob, so the assignments to
                    // CurrentJobId and job_name at the top of this method have to stay ahead of
                    // this call.
                    string dbPath = GetDatabasePathForFile(sourcePath);
                    var mapping = jobform.mappingList[0];
                    string mfinalMessage = "";
                    // The label uses DestinationPath when the first mapping exports to "PST" and
                    // TargetMailbox for anything else. Because the label text is set to "" just
                    // before, the concatenation adds nothing, giving "Mailbox progress:  (source
                    // -> target)". A message longer than maxLength is cut to maxLength characters
                    // plus "...", so with a maxLength of 10 a 40-character message shows as 13
                    // characters.
                    if (mapping.ExportingTo == "PST")
                    {
                        DatagridView2label.Text = "";
                        mfinalMessage = "Mailbox progress: " + DatagridView2label.Text + " (" + sourcePath + " -> " + mapping.DestinationPath + ")";
                        DatagridView2label.Text = mfinalMessage.Length > maxLength ? mfinalMessage.Substring(0, maxLength) + "..." : mfinalMessage;
                    }
                    else
                    {
                        DatagridView2label.Text = "";
                        mfinalMessage = "Mailbox progress: " + DatagridView2label.Text + " (" + sourcePath + " -> " + mapping.TargetMailbox + ")";
                        DatagridView2label.Text = mfinalMessage.Length > maxLength ? mfinalMessage.Substring(0, maxLength) + "..." : mfinalMessage;
                    }
                    if (!File.Exists(dbPath))
                    {
                        return;
                    }

                    // Folder rows come from the per-file database found above, not from the
                    // shared job database. A missing file leaves the folder grid as it was
                    // cleared above.
                    List<(string folderPath, int status, int messages, int migrated, int skipped, int failed, string itemId)> folders = nDatabaseClass.GetFolders(dbPath, sourcePath);
                    UpdateFolderGridFromDb(folders);
                }
            }
        }

        /// <summary>
        /// Returns the jobid of a JobDetails row whose jobinfo equals the given name exactly. It
        /// returns 0 for a missing file, a missing table, no match, or a value that isn't an
        /// integer, so callers can't tell a job stored with id 0 from "not found". With duplicate
        /// names, LIMIT 1 without ORDER BY lets SQLite choose which row comes back.
        /// </summary>
        private int GetJobIdFromJobInfo(string jobInfo)
        {
            if (File.Exists(nDatabaseClass.dbPath))
            {
                using (var connection = new SQLiteConnection(nDatabaseClass.GetConnectionString(nDatabaseClass.dbPath)))
                {
                    connection.Open();
                    bool tableexists = false;

                    string chkquery = "SELECT name FROM sqlite_master WHERE type='table' AND name='JobDetails';";
                    using (var cmd = new SQLiteCommand(chkquery, connection))
                    {
                        var result = cmd.ExecuteScalar();
                        if (result != null && result.ToString() == "JobDetails")
                        {
                            tableexists = true;
                        }
                    }
                    if (tableexists == true)
                    {
                        string selectQuery = @"SELECT jobid FROM JobDetails WHERE jobinfo = @jobinfo LIMIT 1";
                        using (var cmd = new SQLiteCommand(selectQuery, connection))
                        {
                            cmd.Parameters.AddWithValue("@jobinfo", jobInfo);
                            var result = cmd.ExecuteScalar();
                            // TryParse guards the conversion: a stored "12" returns 12, while a
                            // non-numeric value falls through to 0 instead of throwing.
                            if (result != null && int.TryParse(result.ToString(), out int jobId))
                            {
                                return jobId;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                }

                return 0;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Adds one row to dataGridViewJob for each JobDetails row in ascending jobid order,
        /// appending to whatever rows the grid already holds, and returns the same jobs as (id,
        /// name, state) tuples. A missing file or table returns an empty list and adds nothing.
        /// </summary>
        private List<(int jobid, string jobinfo, int state)> LoadAllJobsIntoGrid()
        {
            var allJobs = new List<(int jobid, string jobinfo, int state)>();
            if (File.Exists(nDatabaseClass.dbPath))
            {
                using (var connection = new SQLiteConnection(nDatabaseClass.GetConnectionString(nDatabaseClass.dbPath)))
                {
                    connection.Open();
                    bool tableexists = false;

                    string chkquery = "SELECT name FROM sqlite_master WHERE type='table' AND name='JobDetails';";
                    using (var cmd = new SQLiteCommand(chkquery, connection))
                    {
                        var result = cmd.ExecuteScalar();
                        if (result != null && result.ToString() == "JobDetails")
                        {
                            tableexists = true;
                        }
                    }
                    if (tableexists == true)
                    {
                        string selectQuery = @"SELECT jobid, jobinfo, State FROM JobDetails ORDER BY jobid ASC";

                        using (var cmd = new SQLiteCommand(selectQuery, connection))
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int jobId = Convert.ToInt32(reader["jobid"]);
                                string jobInfo = reader["jobinfo"].ToString();
                                // A NULL state becomes 0 here before the status icon is chosen
                                // below.
                                int state = reader["state"] == DBNull.Value ? 0 : Convert.ToInt32(reader["state"]);
                                // These fields are overwritten for every row, so after the loop
                                // they hold the last job read, which is the highest jobid; with
                                // jobs 3, 7 and 9 currentJobId ends at 9. If no row is read, they
                                // keep their earlier values.
                                currentJobId = jobId;
                                currentjobName = jobInfo;

                                // Count read before Add is the index the new row gets when rows
                                // are appended at the end, so the cells set below belong to the
                                // row just added.
                                int rowIndex = dataGridViewJob.Rows.Count;
                                dataGridViewJob.Rows.Add();
                                dataGridViewJob.Rows[rowIndex].Cells[0].Value = Resources.notstart;
                                dataGridViewJob.Rows[rowIndex].Cells[1].Value = jobInfo;

                                // State 1 means partial and 0 means completed; any other value is
                                // "not started". A NULL is read as 0 and so shows as completed.
                                if (state == 1)
                                {
                                    dataGridViewJob.Rows[rowIndex].Cells[0].Value = Resources.partial;
                                    dataGridViewJob.Rows[rowIndex].Cells[0].ToolTipText = "Partially migrated";
                                }
                                else if (state == 0)
                                {
                                    dataGridViewJob.Rows[rowIndex].Cells[0].Value = Resources.finish;
                                    dataGridViewJob.Rows[rowIndex].Cells[0].ToolTipText = "Completed";
                                }
                                else
                                {
                                    dataGridViewJob.Rows[rowIndex].Cells[0].Value = Resources.notstart;
                                    dataGridViewJob.Rows[rowIndex].Cells[0].ToolTipText = "Not started";
                                }
                                allJobs.Add((jobId, jobInfo, state));
                            }
                        }
                    }
                    // Every row in the grid gets a height of 56 and the selection is cleared,
                    // including rows that were there before this call.
                    if (dataGridViewJob.Rows.Count > 0)
                    {
                        dataGridViewJob.ClearSelection();
                        for (int rows = 0; rows < dataGridViewJob.Rows.Count; rows++)
                        {
                            dataGridViewJob.Rows[rows].Height = 56;
                        }
                    }
                }
            }
            return allJobs;
        }
        /// <summary>
        /// Builds a license consumption request from GlobalApp settings plus referenceKeyHash,
        /// sends it to endpoint, and returns the parsed ApiResponse. Every failure, from building
        /// the URI to a bad reply signature, is caught at the end and returned as Success = false
        /// with the innermost exception message, so callers must check Success rather than catch
        /// exceptions.
        /// </summary>
        public ApiResponse<LicenseConsumptionResponse> apiLicenseConsume(string endpoint, string referenceKeyHash, HttpMethod method = null)
        {
            try
            {
                var request = new LicenseConsumptionRequest
                {
                    ApplicationId = GlobalApp.APPLICATION_ID,
                    ProductCode = GlobalApp.PRODUCT_CODE,
                    GroupKey = GlobalApp._authGroupKey,
                    PrimaryMachineHash = GlobalApp.MachineHash,
                    MachineHashes = new List<string> { "" },
                    ReferenceKey = referenceKeyHash,
                    Timeout = TimeSpan.FromDays(30),
                    InstantConsume = false
                };

                // Create HttpClient instance directly
                HttpClient _httpClient = new System.Net.Http.HttpClient();
                // A null method means POST, which is what the non-GET branches below expect when
                // they attach a JSON body.
                method = method ?? HttpMethod.Post;
                Uri uri;
                // An absolute, non-file URI is used as given; anything else is resolved against
                // GlobalApp.baseURL. With standard Uri rules, a base path of /v1/ plus "license"
                // gives /v1/license, while /v1 without the trailing slash gives /license. The
                // IsFile check sends strings that would parse as file URIs down the relative
                // branch instead.
                if (Uri.TryCreate(endpoint, UriKind.Absolute, out var absoluteUri) && !absoluteUri.IsFile)
                {
                    uri = absoluteUri;
                }
                else
                {
                    uri = new Uri(new Uri(GlobalApp.baseURL), endpoint);
                }
                var requestMessage = new HttpRequestMessage(method, uri);

                // The bearer header is added only when a token is present; without one the request
                // goes out unauthenticated.
                if (GlobalApp._authToken != null)
                {
                    requestMessage.Headers.Add("Authorization", $"Bearer {GlobalApp._authToken}");
                }

                string jsonRequest = null;
                if (request != null)
                {
                    jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                }

                // With encryption on, the JSON is encrypted with AES-GCM under
                // GlobalApp.encryptionKey and wrapped with a fresh GUID, a validity window of five
                // minutes from now in UTC, and a signature computed over the wrapper. GET requests
                // carry the wrapper as a secureToken query parameter; other methods send it as the
                // JSON body.
                if (GlobalApp.useEncryption)
                {
                    var secureRequest = new SecureRequest
                    {
                        EncryptedPayload = AesGcmEncryption.Encrypt(jsonRequest ?? "", GlobalApp.encryptionKey),
                        EncryptionMethod = EncryptionMethods.AES256,
                        UniqueId = Guid.NewGuid().ToString(),
                        ValidUntil = DateTime.UtcNow.AddMinutes(5)
                    };
                    secureRequest.Signature = GenerateSignature(secureRequest, GlobalApp.encryptionKey);

                    // HttpMethod's == operator compares the method names, so any GET instance
                    // matches, not only HttpMethod.Get itself.
                    if (method == HttpMethod.Get)
                    {
                        var uriBuilder = new UriBuilder(uri);
                        var query = System.Web.HttpUtility.ParseQueryString(uriBuilder.Query);
                        query["secureToken"] = Newtonsoft.Json.JsonConvert.SerializeObject(secureRequest);
                        uriBuilder.Query = query.ToString();
                        requestMessage.RequestUri = uriBuilder.Uri;
                    }
                    else
                    {
                        jsonRequest = Newtonsoft.Json.JsonConvert.SerializeObject(secureRequest);
                        requestMessage.Content = new System.Net.Http.StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");
                    }
                }
                else
                {
                    requestMessage.Content = new System.Net.Http.StringContent(jsonRequest, System.Text.Encoding.UTF8, "application/json");
                }

                // The send is awaited by blocking. Errors thrown while waiting are ignored here,
                // but reading task2.Result afterwards raises them as an AggregateException, which
                // the outer catch turns into a failed response; GetBaseException there unwraps it
                // to the root cause, such as a socket error.
                var task2 = _httpClient.SendAsync(requestMessage);

                try
                {
                    while (!task2.IsCompleted)
                    { task2.Wait(); }
                }
                catch (Exception) { }
                var responseContent2 = task2.Result.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                // An encrypted reply is accepted only when its signature verifies and its
                // ValidUntil has not passed; either failure throws a SecurityException that ends
                // up as a Success = false result. Only after both checks is the payload decrypted
                // and parsed as the plain reply.
                if (GlobalApp.useEncryption)
                {
                    var secureResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<SecureResponse>(responseContent2);
                    if (!VerifySignature(secureResponse, GlobalApp.encryptionKey))
                    {
                        throw new System.Security.SecurityException("Invalid signature in response");
                    }
                    if (DateTime.UtcNow > secureResponse.ValidUntil)
                    {
                        throw new System.Security.SecurityException("Response has expired");
                    }
                    responseContent2 = AesGcmEncryption.Decrypt(secureResponse.EncryptedPayload, GlobalApp.encryptionKey);
                }

                JsonSerializer serializer = new JsonSerializer();
                using (JsonTextReader reader = new JsonTextReader(new StringReader(responseContent2)))
                {
                    ApiResponse<LicenseConsumptionResponse> apiResponse = serializer.Deserialize<ApiResponse<LicenseConsumptionResponse>>(reader);
                    if (apiResponse.Message != null) {
                        bool contains = apiResponse.Message.ToLower().Contains("success");
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse<LicenseConsumptionResponse>>(responseContent2);
                    }
                    else
                    {
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse<LicenseConsumptionResponse>>(responseContent2);
                    }
                }
            }
            catch (Exception ex)
            {
                return new ApiResponse<LicenseConsumptionResponse> { Success = false, Message = ex.GetBaseException().Message };
            }
        }

        /// <summary>
        /// Loads the JobDetails row with this name into GlobalApp.mCurrentJob: settings for the
        /// destination type first, then the fields every job has, and finally selects the job's row
        /// in dataGridViewJob. Any exception is logged and swallowed, so fields assigned before the
        /// failure keep their new values while later ones keep those of the previously loaded job.
        /// </summary>
        public void GetJobDetailsByJobInfo(string jobInfo)
        {
            try
            {
                string maxconcurrency = "";
                if (File.Exists(nDatabaseClass.dbPath))
                {
                    using (var connection = new SQLiteConnection(nDatabaseClass.GetConnectionString(nDatabaseClass.dbPath)))
                    {
                        connection.Open();
                        bool tableexists = false;

                        string chkquery = "SELECT name FROM sqlite_master WHERE type='table' AND name='JobDetails';";
                        using (var cmd = new SQLiteCommand(chkquery, connection))
                        {
                            var result = cmd.ExecuteScalar();
                            if (result != null && result.ToString() == "JobDetails")
                            {
                                tableexists = true;
                            }
                        }
                        if (tableexists == true)
                        {
                            string selectQuery = @"SELECT * FROM JobDetails WHERE jobinfo = @jobinfo";
                            using (var cmd = new SQLiteCommand(selectQuery, connection))
                            {
                                cmd.Parameters.AddWithValue("@jobinfo", jobInfo);

                                using (var reader = cmd.ExecuteReader())
                                {
                                    // Only the first matching row is read; with duplicate job
                                    // names, the rest are ignored.
                                    if (reader.Read())
                                    {
                                        string targettype = reader["destination"]?.ToString();
                                        GlobalApp.mCurrentJob.targetType = targettype;
                                        // Three destination strings are recognised. Any other
                                        // value only writes a console message, but the common
                                        // fields after the switch are still read.
                                        switch (targettype)
                                        {
                                            case "PST":
                                                maxconcurrency = reader["MaxConcourncey"]?.ToString();
                                                // int.Parse throws on an empty or non-numeric
                                                // MaxConcourncey. The catch then logs the error and
                                                // skips every common field read after the switch.
                                                GlobalApp.mCurrentJob.MaxConcourncey = int.Parse(maxconcurrency);
                                                break;
                                            case "Exchange Server":

                                                GlobalApp.mCurrentJob.ExEmail = reader["TargetEmail_Ex"]?.ToString();
                                                GlobalApp.mCurrentJob.EncryptPassEX = reader["TargetPass"]?.ToString();
                                                GlobalApp.mCurrentJob.ExIP = reader["TargetIP"]?.ToString();
                                                maxconcurrency = reader["MaxConcourncey"]?.ToString();
                                                GlobalApp.mCurrentJob.MaxConcourncey = int.Parse(maxconcurrency);
                                                GlobalApp.mCurrentJob.ConnType = reader["TargetConnType"].ToString();
                                                // A connection type of "1" turns on the autodiscover
                                                // flag that RecreateService reads; any other value,
                                                // including an empty one, turns it off.
                                                if (GlobalApp.mCurrentJob.ConnType == "1")
                                                {
                                                    jobform.ExAutoDiscoverCheck = true;
                                                }
                                                else
                                                {
                                                    jobform.ExAutoDiscoverCheck = false;
                                                }

                                                // The rows tagged here are whatever mappingList
                                                // holds at this moment, so rows loaded afterwards
                                                // are not tagged, and a null list throws and is
                                                // logged by the catch.
                                                foreach (var row in jobform.mappingList)
                                                {
                                                    row.ExportingTo = "Exchange";
                                                }
                                                break;
                                            case "Microsoft 365":

                                                GlobalApp.mCurrentJob.M365Email = reader["TargetEmail_m365"]?.ToString();
                                                GlobalApp.mCurrentJob.ClientId = reader["TargetClient"]?.ToString();
                                                GlobalApp.mCurrentJob.TenantId = reader["TargetTenant"]?.ToString();
                                                GlobalApp.mCurrentJob.EncryptSecretM365 = reader["TargetSecret"]?.ToString();
                                                GlobalApp.mCurrentJob.M365MannualRegistration = reader["M365MannualRegistration"]?.ToString();
                                                GlobalApp.mCurrentJob.M365AutoRegistration = reader["M365AutoRegistration"]?.ToString();
                                                GlobalApp.mCurrentJob.GlobalServiceToken = reader["GlobalServiceToken"]?.ToString();
                                                GlobalApp.mCurrentJob.IndividualServiceToken = reader["IndividualServiceToken"]?.ToString();
                                                maxconcurrency = reader["MaxConcourncey"]?.ToString();
                                                GlobalApp.mCurrentJob.MaxConcourncey = int.Parse(maxconcurrency);
                                                foreach (var row in jobform.mappingList)
                                                {
                                                    row.ExportingTo = "M365";
                                                }

                                                // Only a value of "1" touches this flag; any other
                                                // value leaves jobform.M365MannualRegistration as it
                                                // was before this call.
                                                if (GlobalApp.mCurrentJob.M365MannualRegistration == "1")
                                                {
                                                    jobform.M365MannualRegistration = true;
                                                }
                                                // A non-empty individual token selects the
                                                // individual-service mode: individual on, global
                                                // admin off, auto-registration on. An empty token
                                                // leaves all three flags unchanged.
                                                if (!string.IsNullOrEmpty(GlobalApp.mCurrentJob.IndividualServiceToken))
                                                {
                                                    jobform.M365IndividualService = true;
                                                    jobform.M365GlobalAdminService = false;
                                                    jobform.M365AutoRegisteration = true;
                                                }
                                                break;

                                            default:
                                                Console.WriteLine("Unsupported destination type.");
                                                break;
                                        }

                                        GlobalApp.mCurrentJob.job_name = reader["jobinfo"]?.ToString();
                                        GlobalApp.mCurrentJob.JobState = reader["State"]?.ToString();
                                        GlobalApp.mCurrentJob.JobGUID = reader["GUID"]?.ToString();
                                        // Each flag column is read as a byte with NULL mapped to
                                        // 0, so a stored 1 gives 1. A value outside 0 to 255 makes
                                        // Convert.ToByte throw, and the catch logs it and stops
                                        // the remaining assignments.
                                        GlobalApp.mCurrentJob.AutoSplit = reader["AutoSplit"] != DBNull.Value ? Convert.ToByte(reader["AutoSplit"]) : (byte)0;
                                        GlobalApp.mCurrentJob.sourceType = reader["source"]?.ToString();
                                        GlobalApp.mCurrentJob.CreateDate = reader["CreateDate"]?.ToString();
                                        GlobalApp.mCurrentJob.InputTypeCSV = reader["InputTypeCSV"] != DBNull.Value ? Convert.ToByte(reader["InputTypeCSV"]) : (byte)0;
                                        GlobalApp.mCurrentJob.DateFilter = reader["DateFilter"] != DBNull.Value ? Convert.ToByte(reader["DateFilter"]) : (byte)0;
                                        // A NULL date becomes default(DateTime), which is
                                        // DateTime.MinValue.
                                        GlobalApp.mCurrentJob.StartDate = reader["StartDate"] != DBNull.Value ? Convert.ToDateTime(reader["StartDate"]) : default(DateTime);
                                        GlobalApp.mCurrentJob.EndDate = reader["EndDate"] != DBNull.Value ? Convert.ToDateTime(reader["EndDate"]) : default(DateTime);
                                        GlobalApp.mCurrentJob.EmailFilter = reader["EmailFilter"] != DBNull.Value ? Convert.ToByte(reader["EmailFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.ContactFilter = reader["ContactFilter"] != DBNull.Value ? Convert.ToByte(reader["ContactFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.CalenderFilter = reader["CalenderFilter"] != DBNull.Value ? Convert.ToByte(reader["CalenderFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.TaskFilter = reader["TaskFilter"] != DBNull.Value ? Convert.ToByte(reader["TaskFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.NotesFilter = reader["NotesFilter"] != DBNull.Value ? Convert.ToByte(reader["NotesFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.JournalFilter = reader["JournalFilter"] != DBNull.Value ? Convert.ToByte(reader["JournalFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.JunkEmailFilter = reader["JunkEmailFilter"] != DBNull.Value ? Convert.ToByte(reader["JunkEmailFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.DeletedFilter = reader["DeletedFilter"] != DBNull.Value ? Convert.ToByte(reader["DeletedFilter"]) : (byte)0;
                                        GlobalApp.mCurrentJob.DraftFilter = reader["DraftFilter"] != DBNull.Value ? Convert.ToByte(reader["DraftFilter"]) : (byte)0;

                                        // Every row whose name cell equals the loaded job name is
                                        // selected; other rows keep whatever selection they
                                        // already had.
                                        if (dataGridViewJob.Rows.Count > 0)
                                        {
                                            for (int rows = 0; rows < dataGridViewJob.Rows.Count; rows++)
                                            {
                                                if (dataGridViewJob.Rows[rows].Cells[1].Value.ToString() == GlobalApp.mCurrentJob.job_name)
                                                {
                                                    dataGridViewJob.Rows[rows].Selected = true;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Console.WriteLine("No matching record found.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logs(e.Message);
            }
        }

        /// <summary>
        /// Opens a new connection for the first mapping whose SourceFilePath equals sourceostpath
        /// and returns it. It returns null when no mapping matches or when any exception is thrown;
        /// the exception is logged first.
        /// </summary>
        public ExchangeService RecreateService(string sourceostpath)
        {
            try
            {
                foreach (var mapping in jobform.mappingList)
                {
                    if (mapping.SourceFilePath == sourceostpath)
                    {
                        ExchangeService newService = null;
                        // Blocks the calling thread for five seconds before every reconnect, but
                        // only once a matching mapping has been found.
                        Thread.Sleep(5000);
                        if (jobform.Exconn == true)
                        {
                            bool ExAutoDiscover = false;
                            if (jobform.ExAutoDiscoverCheck)
                            {
                                ExAutoDiscover = true;
                            }
                            // MailboxType is compared case-insensitively and picks mode 1, 2 or 3
                            // for primary, archive or public folders. A null MailboxType throws
                            // here and ends in the catch, returning null.
                            if (mapping.MailboxType.ToLower() == "primary mailbox")
                            {
                                Connection2.ExConnection(1, ExAutoDiscover, GlobalApp.mCurrentJob.ExEmail, GlobalApp.mCurrentJob.EncryptPassEX, out string error, GlobalApp.mCurrentJob.ExIP, mapping.TargetMailbox);
                            }
                            else if (mapping.MailboxType.ToLower() == "archive mailbox")
                            {
                                Connection2.ExConnection(2, ExAutoDiscover, GlobalApp.mCurrentJob.ExEmail, GlobalApp.mCurrentJob.EncryptPassEX, out string error, GlobalApp.mCurrentJob.ExIP, mapping.TargetMailbox);
                            }
                            else if (mapping.MailboxType.ToLower() == "public folders")
                            {
                                Connection2.ExConnection(3, ExAutoDiscover, GlobalApp.mCurrentJob.ExEmail, GlobalApp.mCurrentJob.EncryptPassEX, out string error, GlobalApp.mCurrentJob.ExIP, mapping.TargetMailbox);
                            }
                            // The Exchange branch returns whatever Connection2.Ex_autoService
                            // holds after the call, and the error text is discarded. An
                            // unrecognised mailbox type skips the call but still returns that
                            // field, while the other branch returns null in the same case.
                            newService = Connection2.Ex_autoService;
                            return newService;
                        }
                        else
                        {
                            if (mapping.MailboxType.ToLower() == "primary mailbox")
                            {
                                newService = Connection2.M365Connection(1, GlobalApp.mCurrentJob.M365Email, GlobalApp.mCurrentJob.ClientId, GlobalApp.mCurrentJob.TenantId, GlobalApp.mCurrentJob.EncryptSecretM365, out string error, mapping.TargetMailbox);
                            }
                            else if (mapping.MailboxType.ToLower() == "archive mailbox")
                            {
                                newService = Connection2.M365Connection(2, GlobalApp.mCurrentJob.M365Email, GlobalApp.mCurrentJob.ClientId, GlobalApp.mCurrentJob.TenantId, GlobalApp.mCurrentJob.EncryptSecretM365, out string error, mapping.TargetMailbox);
                            }
                            else if (mapping.MailboxType.ToLower() == "public folders")
                            {
                                newService = Connection2.M365Connection(3, GlobalApp.mCurrentJob.M365Email, GlobalApp.mCurrentJob.ClientId, GlobalApp.mCurrentJob.TenantId, GlobalApp.mCurrentJob.EncryptSecretM365, out string error, mapping.TargetMailbox);
                            }

                            return newService;
                        }
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                LogManager.Logs("unable to recreate service : " + e.Message + " , Exception source " + e.Source);
                return null;
            }
        }
        /// <summary>
        /// Inserts one (folder path, job id, item id) row into ItemMigrationInfo in the given
        /// per-file database. It does nothing when the file or table is missing and only prints
        /// errors to the console, so callers never see a failure. It doesn't look for an existing
        /// row; CheckFolderItemExists answers that for the same three keys.
        /// </summary>
        public void UpdateItemDB(string DbPath, string FolderPath, int jobId, string itemId)
        {
            try
            {
                if (File.Exists(DbPath))
                {
                    string connectionString = nDatabaseClass.GetConnectionString(DbPath);
                    using (var connection = new SQLiteConnection(connectionString))
                    {
                        connection.Open();
                        bool tableexists = false;

                        string chkquery = "SELECT name FROM sqlite_master WHERE type='table' AND name='ItemMigrationInfo';";
                        using (var cmd = new SQLiteCommand(chkquery, connection))
                        {
                            var result = cmd.ExecuteScalar();
                            if (result != null && result.ToString() == "ItemMigrationInfo")
                            {
                                tableexists = true;
                            }
                        }
                        if (tableexists == true)
                        {
                            // The insert runs on a second connection opened just before
                            // ExecuteNonQuery; the first connection stays open until the outer
                            // using block ends.
                            using (var connection2 = new SQLiteConnection(connectionString))
                            {
                                string insertQuery = "INSERT INTO ItemMigrationInfo (FolderPath, JobId, ItemId) VALUES (@FolderPath, @JobId, @ItemId)";
                                using (var cmd = new SQLiteCommand(insertQuery, connection2))
                                {
                                    cmd.Parameters.AddWithValue("@FolderPath", FolderPath);
                                    cmd.Parameters.AddWithValue("@JobId", jobId);
                                    cmd.Parameters.AddWithValue("@ItemId", itemId);
                                    connection2.Open();
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        Console.WriteLine("Record inserted successfully.");
                    }
                }
                return;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return;
            }
        }
        /// <summary>
        /// Reports whether ItemMigrationInfo has at least one row matching the folder path, item id
        /// and job id together. It returns false for a missing file, a missing table, no match or
        /// any exception, so a database error looks the same as "not recorded yet". An item
        /// recorded twice gives a count of 2 and still returns true.
        /// </summary>
        public bool CheckFolderItemExists(string DbPath, string folderPath, string itemId, int jobId)
        {
            try
            {
                if (File.Exists(DbPath))
                {
                    using (var connection = new SQLiteConnection(nDatabaseClass.GetConnectionString(DbPath)))
                    {
                        connection.Open();
                        bool tableexists = false;

                        string chkquery = "SELECT name FROM sqlite_master WHERE type='table' AND name='ItemMigrationInfo';";
                        using (var cmd = new SQLiteCommand(chkquery, connection))
                        {
                            var result = cmd.ExecuteScalar();
                            if (result != null && result.ToString() == "ItemMigrationInfo")
                            {
                                tableexists = true;
                            }
                        }
                        if (tableexists == true)
                        {
                            string connectionString = nDatabaseClass.GetConnectionString(DbPath);
                            string query = "SELECT COUNT(*) FROM ItemMigrationInfo WHERE FolderPath = @FolderPath AND ItemId = @ItemId AND JobId = @JobId";
                            using (var connection2 = new SQLiteConnection(connectionString))
                            {
                                using (var cmd = new SQLiteCommand(query, connection2))
                                {
                                    cmd.Parameters.AddWithValue("@FolderPath", folderPath);
                                    cmd.Parameters.AddWithValue("@ItemId", itemId);
                                    cmd.Parameters.AddWithValue("@JobId", jobId);
                                    connection2.Open();
                                    // SQLite returns COUNT(*) as a 64-bit integer, so it is
                                    // converted before the comparison.
                                    int count = Convert.ToInt32(cmd.ExecuteScalar());
                                    return count > 0;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }
    }
}
