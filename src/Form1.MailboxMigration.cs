/*
 * Copies the contents of an Outlook OST file either into a new PST file or into an Exchange or
 * Microsoft 365 mailbox through EWS. The Exchange entry points each choose a way to connect:
 * credentials, a stored access token, a per-user interactive sign-in, or manual app credentials.
 * Each of them hands the resulting ExchangeService to MigrateToExchange_M365, while
 * OstToPSTMigration writes to a local PST instead. Both copy paths count items first, then consume
 * a license keyed by a SHA-256 of the mapping, then walk the top-level source folders. Finally
 * they reconcile the per-row counters in rowStatus under rowStatusLock and report to the grid, the
 * local database and apiUpsertFolder. GlobalApp.stopThread is checked between top-level folders,
 * and a finished row can have its grid cell set to "Don't migrate" and its mapping state set to
 * "1".
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using static System.Windows.Forms.VisualStyles.VisualStyleElement;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

using Aspose.Email.Storage.Pst;

using Azure.Core;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Graph;
using Microsoft.Graph.Users.Item.Messages.Item.Move;
using Microsoft.Graph.Users.Item.Messages;
using Microsoft.Graph.Users.Item.Messages.Item.Attachments.CreateUploadSession;


using Azure.Identity;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Paddings;
using Microsoft.Exchange.WebServices.Data;
using System.Runtime.Remoting.Messaging;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Crypto.Fpe;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System.Data;
using System.Web.UI.WebControls;
using System.Web;
using System.Data.Common;
namespace QuavaVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Signs a user in through MSAL and returns an EWS service bound to that user's access
        /// token, or null when any step throws. The loading dialog stays open for the whole sign-in
        /// and is closed on both the success and the failure path. The MSAL calls are blocked on
        /// with GetAwaiter().GetResult(), so the calling thread is held until the user finishes or
        /// cancels in the browser.
        /// </summary>
        public ExchangeService NewAutoIndiservice()
        {
            LoadingDialog dialog = new LoadingDialog();
            try
            {
                string clientId = "YOUR_CLIENT_ID";

                // The organizations authority accepts work or school accounts only, not personal
                // accounts.
                string authority = "https://login.microsoftonline.com/organizations";

                // EWS.AccessAsUser.All is a delegated scope, so the token acts as the signed-in
                // user against EWS; the app registration for the client ID must grant it.
                string[] scope = new string[] { "https://outlook.office365.com/EWS.AccessAsUser.All" };

                dialog.Show();
                // Passing true to WithAuthority makes MSAL validate the authority. The redirect
                // URI must be registered for the same client ID, or the interactive sign-in throws
                // and the catch returns null.
                IPublicClientApplication application = PublicClientApplicationBuilder
                    .Create(clientId)
                    .WithAuthority(authority, true)
                    .WithRedirectUri("http://localhost:5000/signin-oidc")
                    .Build();

                AuthenticationResult authResult = null;

                // Accounts come from this application instance's token cache; when one is found, a
                // silent request is tried first so the user is not prompted.
                var accounts = application.GetAccountsAsync().GetAwaiter().GetResult();
                try
                {
                    if (accounts.Any())
                    {
                        authResult = application.AcquireTokenSilent(scope, accounts.First()).ExecuteAsync().GetAwaiter().GetResult();
                    }
                }
                catch (MsalUiRequiredException)
                {

                }

                // authResult is still null when no cached account was found or when the silent
                // call threw MsalUiRequiredException, which is swallowed above; in both cases the
                // user is prompted. SelectAccount shows the account picker, and turning off the
                // embedded web view sends sign-in to the system browser.
                if (authResult == null)
                {
                    authResult = application.AcquireTokenInteractive(scope).WithPrompt(Prompt.SelectAccount).WithUseEmbeddedWebView(false).ExecuteAsync().GetAwaiter().GetResult();
                }

                // The service targets the Exchange Online EWS endpoint with the 2013 SP1 schema
                // and authenticates with the access token as an OAuth credential; no user name or
                // password is set.
                ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                service.Credentials = new OAuthCredentials(authResult.AccessToken);

                dialog.Close();
                return service;
            }
            catch (Exception ex)
            {
                // A failed or cancelled sign-in closes the dialog too.
                dialog.Close();
                // Any failure ends here, including a user cancelling the browser sign-in. The null
                // return is passed on by OstToEx_M365Migration, and MigrateToExchange_M365 then
                // reports the row as unable to connect.
                LogManager.Logs("Exception: " + ex.Message);

                return null;
            }
        }
        /// <summary>
        /// Chooses how to reach the destination mailbox for one OST row, then runs
        /// MigrateToExchange_M365. With jobform.Exconn it connects by credentials through
        /// Connection2; with M365 auto registration it uses either a per-user service or one built
        /// from the stored access token. When neither flag combination holds, the method returns
        /// without touching the grid.
        /// </summary>
        public void OstToEx_M365Migration(int connectionTo, bool conntype, string email, string password, string OSTPath, JobForm.MailboxMappingRow mapping, string Ex_Url = "", string DestinationMail = "", string MoveToFolder = "") 
        {
            LogManager.Logs("Inside OstToEx_M365Migration , destination mail :  " + DestinationMail);
            if (jobform.Exconn)
            {
                string errorMessage;
                // On a failed credential connection the row gets -2 as its percent along with
                // Connection2's error text, and no migration is tried.
                if (!(Connection2.ExConnection(connectionTo, conntype, email, password, out errorMessage, Ex_Url, DestinationMail)))
                {
                    LogManager.Logs("Connection failed to Exchange! + " + errorMessage);
                    UpdateGrid(GlobalApp.mThreadJob.job_name, OSTPath, 0, 0, -2, 0, 0, 0, errorMessage);
                    return;
                }
                LogManager.Logs("Connected successfully to Exchange :) now calling Migration");
                // The service is read from Connection2.Ex_autoService after ExConnection succeeds,
                // so these two calls must stay in this order.
                ExchangeService _service = Connection2.Ex_autoService;
                MigrateToExchange_M365(_service, OSTPath, DestinationMail, mapping, MoveToFolder);
            }
            else if (jobform.M365Conn && jobform.M365AutoRegisteration)
            {
                // now is a form field shared with other code; it is stamped here before either
                // M365 route begins.
                now = DateTime.Now;

                // In the per-user route the job form's service is reused when present, so the user
                // is only prompted when none exists yet; NewAutoIndiservice may still return null.
                if (jobform.M365IndividualService)
                {
                    ExchangeService _serv = null;
                    if (jobform._service != null)
                    {
                        _serv = jobform._service;
                    }
                    else
                    {
                        _serv = NewAutoIndiservice();
                    }
                    // This route migrates into the connection's mail id rather than
                    // DestinationMail. It returns early so that the token-based route below does
                    // not run as well.
                    string targetM = jobform.connection.mailid.ToString();
                    MigrateToExchange_M365(_serv, OSTPath, targetM, mapping, MoveToFolder);
                    return;
                }

                // The token-based route builds a service for DestinationMail from the job's stored
                // access token; a null service ends the row with -2 and "Failed".
                ExchangeService _service = Connection2.M365_MakeConn(jobform.connection.AccessToken, DestinationMail);

                if (_service == null) { UpdateGrid(GlobalApp.mThreadJob.job_name, OSTPath, 0, 0, -2, 0, 0, 0, "Failed"); return; }
                MigrateToExchange_M365(_service, OSTPath, DestinationMail, mapping, MoveToFolder);

            }
        }

        /// <summary>
        /// Runs only when the current job's manual-registration value is the string "1"; any other
        /// value makes the call do nothing. The app ID, tenant ID and secret go to
        /// Connection2.M365Connection, and a null service ends the row with -2 and the returned
        /// error text. Grid updates here use GlobalApp.mCurrentJob.job_name, while the other entry
        /// points use mThreadJob.
        /// </summary>
        public void OstToM365MigrationMannual(int ConnectionTo, string email, string AppId, string TenantId, string SecretId, string OSTPath, JobForm.MailboxMappingRow mapping, string DestinationMail = "", string MoveToFolder = "")
        {
            if (GlobalApp.mCurrentJob.M365MannualRegistration == "1")
            {
                string errorMessage;
                ExchangeService _service = Connection2.M365Connection(ConnectionTo, email, AppId, TenantId, SecretId, out errorMessage, DestinationMail);
                now = DateTime.Now;

                if (_service == null)
                { UpdateGrid(GlobalApp.mCurrentJob.job_name, OSTPath, 0, 0, -2, 0, 0, 0, errorMessage); return; }
                MigrateToExchange_M365(_service, OSTPath, DestinationMail, mapping, MoveToFolder);
                
            }
        }
        /// <summary>
        /// Copies one OST mapping into a new PST at mapping.DestinationPath after picking a free
        /// file name. The steps are: validate paths, count items, consume a license, create the PST
        /// with standard folders, copy each top-level source folder through ProcessFolder, then
        /// reconcile counters and report. Any exception is caught at the end, including one from a
        /// missing rowStatus entry, and is shown on the grid with -2 and its message.
        /// </summary>
        public void OstToPSTMigration(JobForm.MailboxMappingRow mapping )
        {
            string destinationFile = mapping.DestinationPath;
            string sourceFilePath = mapping.SourceFilePath;
            try
            {
                // A missing source file is reported only through a message box; neither the grid
                // nor the cloud status is updated.
                if (string.IsNullOrWhiteSpace(sourceFilePath) || !File.Exists(sourceFilePath))
                {
                    MessageBox.Show("Error: OST file not found.");
                    return;
                }

                // An empty or whitespace destination returns with no message and no status update.
                if (string.IsNullOrWhiteSpace(destinationFile))
                    return;

                // 🔑 initialize cloud data
                var cloudData = new GlobalApp.structCloudData();
                // cloudData collects what apiUpsertFolder sends for this row. targetEmail holds
                // the requested PST path, because it is set before the collision loop renames
                // anything.
                cloudData.sourceFilePath = sourceFilePath;
                cloudData.targetMailboxType = "PST";
                cloudData.iJobid = GlobalApp.mThreadJob.CurrentJobId;
                cloudData.sJobGuid = GlobalApp.mThreadJob.JobGUID;
                cloudData.sJobName = GlobalApp.mThreadJob.job_name;
                cloudData.sMailboxMigrationGuid = mapping.mailboxGuid;
                cloudData.startDate = DateTime.Now.ToString();
                cloudData.targetEmail = mapping.DestinationPath;

                // 🔑 PST existence handling
                string directory = Path.GetDirectoryName(destinationFile);
                string filenameWithoutExt = Path.GetFileNameWithoutExtension(destinationFile);
                string ext = Path.GetExtension(destinationFile);
                string currentPath = destinationFile;
                int counter = 0;

                // Each existing file bumps the counter and retries with the counter appended
                // before the extension. Example: with report.pst and report1.pst present, the loop
                // tries report1.pst and then report2.pst, stops with counter 2, and
                // destinationFile becomes report2.pst.
                while (File.Exists(currentPath))
                {
                    counter++;
                    string newFileName = $"{filenameWithoutExt}{counter}{ext}";
                    currentPath = System.IO.Path.Combine(directory, newFileName);
                    destinationFile = currentPath;
                }

                // The source store stays open for the whole copy, since ProcessFolder receives it
                // together with each folder.
                using (var sourceOst = PersonalStorage.FromFile(sourceFilePath, false))
                {
                    // A source with no root folder finishes the row with zeros and an empty
                    // reason, and no license is consumed.
                    if (sourceOst.RootFolder == null)
                    {
                        UpdateGrid(GlobalApp.mThreadJob.job_name, sourceFilePath, 0, 0, 0, 0, 0, 0, "");
                        cloudData.endDate = DateTime.Now.ToString();
                        apiUpsertFolder(1, 3, 0, "", cloudData);

                        return;
                    }

                    // Items are counted through GlobalApp.FolderMap before any license is used. A
                    // zero total marks the row at 100 percent and exits inside the lock.
                    int totalItems = GetTotalItemCount(sourceOst.RootFolder, GlobalApp.FolderMap);
                    cloudData.iMailboxTotal = totalItems;
                    // rowStatus is shared across rows, so it is only read and written under
                    // rowStatusLock. This path does not create the entry and needs one to exist
                    // already for sourceFilePath.
                    lock (rowStatusLock)
                    {
                        rowStatus[sourceFilePath].TotalItems = totalItems;

                        if (totalItems == 0)
                        {
                            cloudData.endDate = DateTime.Now.ToString();

                            UpdateGrid(
                                jobname: GlobalApp.mThreadJob.job_name,
                                sourceFilePath: sourceFilePath,
                                total: 0,
                                done: 0,
                                percent: 100,
                                failed: 0,
                                filtered: 0,
                                alreadymigrated: 0,
                                failedReason: ""
                            );
                            apiUpsertFolder(1, 3, 0, "", cloudData);

                            return;
                        }
                    }
                    //License Consumption
                    bool pstLicenseValid = true;
                    string _machineCode = "";
                    // The license key is a SHA-256 over the source path, the requested destination
                    // path, a fixed label, the mailbox type and the mailbox GUID, written as 64
                    // uppercase hex digits. Repeating the same mapping gives the same key, and the
                    // renamed file name from the collision loop plays no part in it.
                    String licenseRawData = mapping.SourceFilePath + mapping.DestinationPath + "Outlook data file" + mapping.MailboxType + mapping.mailboxGuid;
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(licenseRawData);
                        byte[] hash = sha256.ComputeHash(bytes);
                        _machineCode = BitConverter.ToString(hash).Replace("-", "");
                    }
                    // If consumption is refused, the row is closed out in cloudData and nothing is
                    // copied. On success, GlobalApp._authLicense and _authGroupKey are cleared,
                    // then LicenseAvailable is called with a GET for this product code.
                    bool cond = apiLicenseConsume("/api/LicenseConsumption/consume", _machineCode).Success;
                    if (!cond)
                    {
                        cloudData.endDate = DateTime.Now.ToString();
                        apiUpsertFolder(1, 3, 0, "", cloudData);
                        pstLicenseValid = false;
                    }
                    else
                    {
                        GlobalApp._authLicense = 0;
                        GlobalApp._authGroupKey = "";

                        LicenseAvailable(
                            $"/api/LicenseConsumption/available?productCode=" + GlobalApp.PRODUCT_CODE,
                            HttpMethod.Get
                        );

                        pstLicenseValid = true;
                    }
                    if (pstLicenseValid)
                    {
                        string destDirectory = Path.GetDirectoryName(destinationFile);
                        string destFilenameWithoutExt = Path.GetFileNameWithoutExtension(destinationFile);
                        // The value is passed by ref into ProcessFolder together with counter, the
                        // store and its path, so the callee can read and change them; the literal
                        // equals 45 × 1024³ bytes.
                        long pstSizeLimit = 48318382080L; // 45 GB
                        string finalPstPath = Path.Combine(destDirectory, destFilenameWithoutExt + ".pst");

                        // The store is created at destinationFile, which already holds the
                        // collision-free name, in Unicode format. Its standard folders are added
                        // before any source folder is copied.
                        var destinationPst = PersonalStorage.Create(destinationFile, FileFormatVersion.Unicode);
                        CreateBaseFolders(destinationPst);

                        foreach (var folder in sourceOst.RootFolder.GetSubFolders())
                        {
                            // The stop flag is only checked between top-level folders; a folder
                            // already being copied runs until ProcessFolder returns.
                            if (GlobalApp.stopThread) break;
                            // counter and the size value go in by ref, so any files ProcessFolder
                            // creates continue numbering from where the collision loop stopped,
                            // not from zero; the store and path go in by ref, so the next folder
                            // continues in the file ProcessFolder switched to.
                            ProcessFolder(folder, destinationPst.RootFolder, ref destinationPst, sourceOst, sourceFilePath, ref destinationFile, destDirectory, destFilenameWithoutExt, ref counter, ref pstSizeLimit, cloudData);
                        }
                        // The store the last folder was written to is closed, so its file is complete
                        // and free once the row ends.
                        destinationPst.Dispose();

                        lock (rowStatusLock)
                        {
                            // A finished walk and a user stop are reported differently. Only a
                            // finished walk reconciles the counters, sends the cloud status and
                            // marks the row as done.
                            if (!GlobalApp.stopThread)
                            {
                                rowStatus[sourceFilePath].TotalItems = totalItems;
                                var info = rowStatus[sourceFilePath];

                                int Total = info.TotalItems;
                                int Migrated = info.MigratedItems;
                                int Failed = info.FailedItems;
                                int Filtered = info.FilteredItems;
                                int Already = info.AlreadyMigrated;

                                // The percent uses integer division and leaves already-migrated
                                // items out. Example: a total of 200 with 150 migrated, 10 failed
                                // and 20 filtered gives 180 * 100 / 200 = 90, and a zero total
                                // gives 100.
                                int percentage = Total > 0 ? (Migrated + Failed + Filtered) * 100 / Total : 100;
                                if (info.FailedItems > 0)
                                {
                                    // Any failed item flags the whole run as partially complete,
                                    // yet the row is still marked done below.
                                    GlobalApp.bPartialComplete = true;
                                }
                                {
                                    // When the counters do not add up to the total, MigratedItems
                                    // is raised by the difference, so migrated, failed and filtered
                                    // items sum to the total.
                                    if (totalItems != info.MigratedItems + info.FailedItems + info.FilteredItems)
                                    {
                                        // Example: a total of 200 with 150 migrated, 10 failed and
                                        // 20 filtered leaves 20 items unaccounted for, so
                                        // MigratedItems becomes 170 and the grid shows 170 done.
                                        info.MigratedItems += totalItems - (info.MigratedItems + info.FailedItems + info.FilteredItems);
                                        cloudData.endDate = DateTime.Now.ToString();
                                        UpdateGrid(
                                            jobname: GlobalApp.mThreadJob.job_name,
                                            sourceFilePath: sourceFilePath,
                                            total: totalItems,
                                            done: info.MigratedItems,
                                            percent: percentage,
                                            failed: info.FailedItems,
                                            filtered: info.FilteredItems,
                                            alreadymigrated: 0,
                                            failedReason: ""
                                          , end: DateTime.Now
                                        );

                                        // Both branches write the job's end time to the database
                                        // with a default start time, and both send the cloud
                                        // record with 2 as the second argument.
                                        UpdateMigrationStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, default(DateTime), DateTime.Now);
                                        apiUpsertFolder(1, 2, 0, "", cloudData);
                                    }
                                    else
                                    {
                                        cloudData.endDate = DateTime.Now.ToString();
                                        UpdateGrid(
                                            jobname: GlobalApp.mThreadJob.job_name,
                                            sourceFilePath: sourceFilePath,
                                            total: totalItems,
                                            done: info.MigratedItems,
                                            percent: 100,
                                            failed: info.FailedItems,
                                            filtered: info.FilteredItems,
                                            alreadymigrated: 0,
                                            failedReason: ""
                                          , end: DateTime.Now
                                        );
                                        UpdateMigrationStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, default(DateTime), DateTime.Now);

                                        apiUpsertFolder(1, 2, 0, "", cloudData);

                                    }
                                    // The grid is matched on column 1 as the source path. Column 0
                                    // is set to "Don't migrate" and the database copy of the state
                                    // is also set to "1". The worker thread hands this to the
                                    // grid's own thread.
                                    dataGridView1.Invoke((MethodInvoker)(() =>
                                    {
                                        for (int i = 0; i < dataGridView1.Rows.Count; i++)
                                        {
                                            if ((dataGridView1.Rows[i].Cells[1].Value as string) == sourceFilePath)
                                            {
                                                dataGridView1.Rows[i].Cells[0].Value = "Don't migrate";
                                                RefreshRow(dataGridView1, i);
                                                UpdateMigrationStatusWithJobId(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, sourceFilePath, "1");
                                                break;
                                            }
                                        }
                                    }));
                                    // The in-memory mapping for this source also gets state "1",
                                    // so the job form's list matches the grid and the database;
                                    // only the first match is changed.
                                    foreach (var m in jobform.mappingList)
                                    {
                                        if (m.SourceFilePath == sourceFilePath)
                                        {
                                            m.bMigrationState = "1";
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // On a stop, counters are reported as they stand, with the abort
                                // reason. No cloud status is sent and the row is not marked done.
                                var info = rowStatus[sourceFilePath];
                                int Total = info.TotalItems;
                                int Migrated = info.MigratedItems;
                                int Failed = info.FailedItems;
                                int Filtered = info.FilteredItems;

                                int percentage = Total > 0 ? (Migrated + Failed + Filtered) * 100 / Total : 100;

                                UpdateGrid(
                                    jobname: GlobalApp.mThreadJob.job_name,
                                    sourceFilePath: sourceFilePath,
                                    total: totalItems,
                                    done: info.MigratedItems,
                                    percent: percentage,
                                    failed: info.FailedItems,
                                    filtered: info.FilteredItems,
                                    alreadymigrated: 0,
                                    failedReason: "Process aborted by user!"
                                  , end: DateTime.Now
                                );
                                UpdateMigrationStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, default(DateTime), DateTime.Now);
                            }
                        }
                    }
                    else
                    {
                        // A refused license leaves the row's grid state untouched and records the
                        // failure only in cloudData, the log and apiUpsertFolder.
                        cloudData.endDate = DateTime.Now.ToString();
                        cloudData.sStatus = "Error: License not available.";
                        cloudData.bFailed = 1;
                        LogManager.Logs("Migrationfailed - " + cloudData.sourceFilePath + cloudData.targetEmail + cloudData.bTargetServerType);
                        apiUpsertFolder(1, 3, 0, "", cloudData);

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from file access, the PST library or a missing rowStatus entry land
                // here. The message goes to the console and to the grid with -2.
                Console.WriteLine("Exception : " + ex.Message);
                UpdateGrid(GlobalApp.mThreadJob.job_name, sourceFilePath, 0, 0, -2, 0, 0, 0, ex.Message);
            }
        }
        /// <summary>
        /// Adds nine folders to a new PST. Inbox, Sent Items, Drafts, Junk Email and Notes are
        /// created as predefined standard folders. Calendar, Contacts, Journal and Tasks are added
        /// as plain subfolders of the root, each given its container class.
        /// </summary>
        private void CreateBaseFolders(PersonalStorage pst)
        {
            var root = pst.RootFolder;

            pst.CreatePredefinedFolder("Inbox", StandardIpmFolder.Inbox);
            pst.CreatePredefinedFolder("Sent Items", StandardIpmFolder.SentItems);
            pst.CreatePredefinedFolder("Drafts", StandardIpmFolder.Drafts);
            pst.CreatePredefinedFolder("Junk Email", StandardIpmFolder.JunkEmail);
            root.AddSubFolder("Calendar", "IPF.Appointment");
            root.AddSubFolder("Contacts", "IPF.Contact");
            root.AddSubFolder("Journal", "IPF.Journal");
            pst.CreatePredefinedFolder("Notes", StandardIpmFolder.Notes);
            root.AddSubFolder("Tasks", "IPF.Task");
        }
        /// <summary>
        /// Copies one OST into an Exchange or Microsoft 365 mailbox through the given EWS service.
        /// The order is: count items, check the service, consume a license, map the mailbox type,
        /// walk the top-level folders through ProcessEx_M365Folder, then reconcile. Every return is
        /// false, so callers learn the outcome only from rowStatus, the grid, the database and
        /// apiUpsertFolder. Exceptions are caught and shown on the grid with -2.
        /// </summary>
        public bool MigrateToExchange_M365(ExchangeService _service, string OstFilePath, string target, JobForm.MailboxMappingRow mapping, string MoveToFolder = "")
        {
            try
            {
                var cloudData = new GlobalApp.structCloudData();
                cloudData.sourceFilePath = OstFilePath;
                cloudData.targetMailboxType = "Exchange";
                cloudData.iJobid = GlobalApp.mThreadJob.CurrentJobId;
                cloudData.sJobGuid = GlobalApp.mThreadJob.JobGUID;
                cloudData.sJobName = GlobalApp.mThreadJob.job_name;
                cloudData.sMailboxMigrationGuid = mapping.mailboxGuid;
                cloudData.startDate = DateTime.Now.ToString();
                cloudData.targetEmail = target;

                LogManager.Logs("Inside Migrate to Exchange and M365");
                using (PersonalStorage sourceOst = PersonalStorage.FromFile(OstFilePath, false))
                {
                    
                    
                    FolderInfo rootFolder  = sourceOst.RootFolder;
                    // A missing root ends the row at 100 percent with an empty reason, and no
                    // license is used.
                    if (rootFolder == null)
                    {
                        LogManager.Logs("Outlook file root folder null");
                        Console.WriteLine("Root folder is null.");
                        UpdateGrid(GlobalApp.mThreadJob.job_name, OstFilePath, 0, 0, 100, 0, 0, 0,"");
                        cloudData.endDate = DateTime.Now.ToString();
                        apiUpsertFolder(1, 3, 0, "", cloudData);
                        return false;
                    }
                    lock (rowStatusLock)
                    {
                        // nTotalCount is a form field shared across calls, so it is set and read
                        // under rowStatusLock. Unlike the PST path, a missing rowStatus entry is
                        // created here.
                        if (rootFolder != null) { nTotalCount = GetTotalItemCount(rootFolder, GlobalApp.FolderMap); }
                        LogManager.Logs("Total Number of mail count in File : " + nTotalCount.ToString());
                        if (!rowStatus.ContainsKey(OstFilePath))
                        {
                            rowStatus[OstFilePath] = new RowMigrationInfo { SourceFilePath = OstFilePath };
                        }
                        rowStatus[OstFilePath].TotalItems = nTotalCount;
                        cloudData.iMailboxTotal = nTotalCount;
                        if (nTotalCount == 0)
                        {
                            cloudData.endDate = DateTime.Now.ToString();
                            UpdateGrid(GlobalApp.mThreadJob.job_name, OstFilePath, 0, 0, 100, 0, 0, 0, "");
                            apiUpsertFolder(1, 3, 0, "", cloudData);
                            return false;
                        }

                        // Before the license check, the grid shows the total with nothing done
                        // yet.
                        UpdateGrid(GlobalApp.mThreadJob.job_name, OstFilePath, nTotalCount, 0, 0, 0, 0, 0,"");

                    }
                    // A null service, such as one from a cancelled interactive sign-in, is caught
                    // only after counting. The row then ends with -2 and a connection error.
                    if (_service != null)
                    {
                        bool pstLicenseValid = true;
                        string _machineCode = "";
                        // Here the second part of the key is OstFilePath rather than a
                        // destination, so the target mailbox does not affect the key. The same
                        // source, type and GUID always give the same 64-digit hex code.
                        String licenseRawData = mapping.SourceFilePath + OstFilePath + "Outlook data file" + mapping.MailboxType + mapping.mailboxGuid;
                        using (SHA256 sha256 = SHA256.Create())
                        {
                            byte[] bytes = Encoding.UTF8.GetBytes(licenseRawData);
                            byte[] hash = sha256.ComputeHash(bytes);
                            _machineCode = BitConverter.ToString(hash).Replace("-", "");
                        }
                        bool cond = apiLicenseConsume("/api/LicenseConsumption/consume", _machineCode).Success;
                        if (!cond)
                        {
                            cloudData.endDate = DateTime.Now.ToString();
                            apiUpsertFolder(1, 3, 0, "", cloudData);
                            pstLicenseValid = false;
                        }
                        else
                        {
                            GlobalApp._authLicense = 0;
                            GlobalApp._authGroupKey = "";

                            LicenseAvailable(
                                $"/api/LicenseConsumption/available?productCode=" + GlobalApp.PRODUCT_CODE,
                                HttpMethod.Get
                            );

                            pstLicenseValid = true;
                        }
                        if (pstLicenseValid)
                        {
                            // ostData keeps one list per OST path; the list is created once and
                            // reused if the same path runs again.
                            if (!ostData.ContainsKey(OstFilePath))
                            {
                                LogManager.Logs("Initializing ostdata dictionary");
                                ostData[OstFilePath] = new List<FolderInfoData>();
                            }
                            int mailboxType = 0;//1=primary, 2= archieve, 3=public
                            LogManager.Logs("Calling Process Ex and M365 folders");
                            // The comparisons lowercase the mapping text, so case does not matter,
                            // and any unrecognised text falls back to 1. A null MailboxType throws
                            // here and is caught at the end of the method.
                            if (mapping.MailboxType.ToLower() == "primary mailbox")
                            {
                                mailboxType = 1;
                            }
                            else if (mapping.MailboxType.ToLower() == "archive mailbox")
                            {
                                mailboxType = 2;
                            }
                            else if (mapping.MailboxType.ToLower() == "public folders")
                            {
                                mailboxType = 3;

                            }
                            else
                            {
                                mailboxType = 1;
                            }

                            foreach (FolderInfo folder in sourceOst.RootFolder.GetSubFolders())
                            {
                                if (GlobalApp.stopThread) break;
                                // Each top-level folder is handed over with the target, the mapped
                                // type and MoveToFolder; the stop flag is checked only between
                                // folders.
                                ProcessEx_M365Folder(folder, sourceOst, target, OstFilePath, _service, cloudData,mailboxType,MoveToFolder);
                            }
                            Console.WriteLine(ostData[OstFilePath]);
                            lock (rowStatusLock)
                            {
                                var info = rowStatus[OstFilePath];
                                LogManager.Logs(String.Format("Total Count : {0}", rowStatus[OstFilePath].TotalItems));
                                LogManager.Logs(String.Format("MigratedItems : {0}", info.MigratedItems));
                                LogManager.Logs(String.Format("FailedItems : {0}", info.FailedItems));
                                cloudData.endDate = DateTime.Now.ToString();
                                UpdateMigrationStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, default(DateTime), DateTime.Now);
                                if (info.FailedItems > 0)
                                {
                                    GlobalApp.bPartialComplete = true;
                                }


                                // The row counts as complete when migrated, failed, filtered and
                                // already-migrated items add up to the total. Example: a total of
                                // 100 with 60, 5, 5 and 30 matches. If only 90 are accounted for,
                                // the job status is set to "1" only when stopped or when items
                                // failed; otherwise it is left as is.
                                if (rowStatus[OstFilePath].TotalItems != info.MigratedItems + info.FailedItems + info.FilteredItems + info.AlreadyMigrated)
                                {
                                    if (GlobalApp.stopThread || info.FailedItems>0)
                                    {
                                        UpdateJobStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, "1");
                                    }
                                    apiUpsertFolder(1, 2, 0, "", cloudData);
                                }
                                else
                                {
                                    // When the counts match, the job status is set to "0". The
                                    // grid row becomes "Don't migrate" only when nothing failed,
                                    // but the mapping state becomes "1" either way.
                                    UpdateJobStatus(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, "0");
                                    if (info.FailedItems <= 0)
                                    {
                                        dataGridView1.Invoke((MethodInvoker)(() =>
                                        {
                                            for (int i = 0; i < dataGridView1.Rows.Count; i++)
                                            {
                                                if ((dataGridView1.Rows[i].Cells[1].Value as string) == OstFilePath)
                                                {
                                                    dataGridView1.Rows[i].Cells[0].Value = "Don't migrate";
                                                    RefreshRow(dataGridView1, i);
                                                    UpdateMigrationStatusWithJobId(nDatabaseClass.dbPath, GlobalApp.mThreadJob.job_name, OstFilePath, "1");
                                                    break;
                                                }
                                            }
                                        }));
                                    }
                                    foreach (var m in jobform.mappingList)
                                    {
                                        if(m.SourceFilePath == OstFilePath)
                                        {
                                            m.bMigrationState = "1";
                                            break;
                                        }
                                    }
                                    apiUpsertFolder(1, 2, 0, "", cloudData);
                                }
                                int Total = info.TotalItems;
                                int Migrated = info.MigratedItems;
                                int Failed = info.FailedItems;
                                int Filtered = info.FilteredItems;
                                int Already = info.AlreadyMigrated;

                                // Unlike the PST path, already-migrated items count toward the
                                // percent. Example: 60 + 5 + 5 + 30 of 100 gives 100.
                                int percentage = Total > 0 ? (Migrated + Failed + Filtered + Already) * 100 / Total : 100;

                                // The final grid update carries a default start time and the
                                // current end time, and the abort text appears only when the stop
                                // flag is set.
                                if (!GlobalApp.stopThread)
                                {
                                    UpdateGrid(GlobalApp.mThreadJob.job_name, info.SourceFilePath, Total, Migrated, percentage, Failed, Filtered,Already, "", default(DateTime), DateTime.Now);
                                }
                                else
                                {
                                    UpdateGrid(GlobalApp.mThreadJob.job_name, info.SourceFilePath, Total, Migrated, percentage, Failed, Filtered,Already, "Process aborted by user", default(DateTime), DateTime.Now);
                                }
                            }

                            return false;
                        }
                        else
                        {
                            // A refused license shows on the grid as a connection failure with -2,
                            // while cloudData records the license error.
                            UpdateGrid(GlobalApp.mThreadJob.job_name, OstFilePath, 0, 0, -2, 0, 0, 0, "Failed to connect to destination server.");
                            cloudData.sStatus = "Error: License not available.";
                            cloudData.bFailed = 1;
                            cloudData.endDate = DateTime.Now.ToString();
                            LogManager.Logs("Migrationfailed - " + cloudData.sourceFilePath + cloudData.targetEmail + cloudData.bTargetServerType);
                            apiUpsertFolder(1, 3, 0, "", cloudData);
                            return false;
                        }
                    }
                    else
                    {
                        UpdateGrid(GlobalApp.mThreadJob.job_name, OstFilePath, 0, 0, -2, 0, 0, 0, "Failed to connect to destination server.");
                        cloudData.sStatus = "Error: Failed to connect to destination server.";
                        cloudData.bFailed = 1;
                        cloudData.endDate = DateTime.Now.ToString();
                        apiUpsertFolder(1, 3, 0, "", cloudData);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateGrid(GlobalApp.mThreadJob.job_name, OstFilePath, 0, 0, -2, 0, 0, 0, ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Finds or builds a backslash-separated folder path under the PST root and returns the
        /// last folder, or null on any failure. Names match existing subfolders case-insensitively,
        /// and the first match wins. Each missing level, intermediate ones included, is created
        /// with folderType. Example: "\Inbox\\Projects\" gives Inbox then Projects; an empty path
        /// returns the root, and a null path throws inside the try and returns null.
        /// </summary>
        FolderInfo EnsureAsposeFolderPath(PersonalStorage pst, string path, string folderType)
        {
            try
            {
                var current = pst.RootFolder;

                // Split by backslash
                string[] names = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);


                foreach (string name in names)
                {
                    FolderInfo sub = null;

                    foreach (FolderInfo f in current.GetSubFolders())
                    {
                        if (f.DisplayName.Equals(name, StringComparison.OrdinalIgnoreCase))
                        {
                            sub = f;
                            break;
                        }
                    }

                    if (sub == null)
                    {
                        try
                        {
                            sub = current.AddSubFolder(name, folderType);
                        }
                        catch (Exception ex)
                        {
                            // A failed creation returns null at once, and any levels already
                            // created on the way stay in the store.
                            Console.WriteLine($"Error creating folder '{name}': {ex.Message}");
                            return null;
                        }
                    }

                    current = sub;
                }
                
                return current;
                
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
