/*
 * Copies one folder of an Aspose PersonalStorage file into an Exchange target reached through an
 * EWS ExchangeService, then repeats for each subfolder by recursion. For each folder it derives a
 * locale-neutral key and resets that folder's counts in the per-file database and in the shared
 * rowStatus table. It then decides from the job's filter flags whether the whole folder is
 * skipped, and makes sure the target folder exists. Each item is checked against the database,
 * converted by message class and sent by a Copy or SendEml helper, with its outcome counted under
 * rowStatusLock. The job's stopThread flag and pauseEvent gate every item.
 */
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Azure.Identity;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuavaVex;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using static QuavaVex.GlobalApp;
using Folder = Microsoft.Exchange.WebServices.Data.Folder;
using HostingEnvironment = System.Web.Hosting.HostingEnvironment;
using MailMessage = Aspose.Email.MailMessage;
using SaveOptions = Aspose.Email.SaveOptions;

namespace QuavaVex
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Handles source and then calls itself for each subfolder with the same arguments, so one
        /// call on a root walks the whole tree. TargetService may be replaced during the walk, by a
        /// null check or by the token refresh, and the local replacement is what gets passed down
        /// to the subfolders. A real MoveToFolder name nests the whole tree under that name in the
        /// target mailbox. tmpThreadVariables collects the folder and mailbox counts that
        /// apiUpsertFolder reports at the end of each migrated folder.
        /// </summary>
        private void ProcessEx_M365Folder(FolderInfo source, PersonalStorage ost, string target, string sourceostpath, ExchangeService TargetService, structCloudData tmpThreadVariables, int connTo, string MoveToFolder = "")
        {
            LogManager.Logs("Inside ProcessEx_M365Folder");
            // A null service is rebuilt from sourceostpath before any folder work. The same check
            // repeats before the target folder lookup and before each item, because the token
            // refresh below can also swap the service or leave it null.
            if (TargetService != null)
            {
                LogManager.Logs("Service valid");
            }
            else
            {
                LogManager.Logs("Invalid service recreating service");
                TargetService = RecreateService(sourceostpath);
            }
            int Migrated = 1;
            string finaltargetPath = "";
            int itemsTried = 0;
            bool needMigration = true;
            if (Migrated != 0)
            {
                try
                {
                    // Items are processed only for folders whose entry ID is present in
                    // GlobalApp.FolderMap. Any other folder, and the three named folders below, is
                    // still walked for subfolders, because the subfolder loop sits outside this
                    // block.
                    var folderEntryId = source.EntryIdString;
                    if (GlobalApp.FolderMap.TryGetValue(folderEntryId, out var folderData))
                    {
                        // The comparison is exact and case-sensitive, so only folders whose
                        // display names match these strings exactly are passed over.
                        if (source.DisplayName != "Suggested Contacts" && source.DisplayName != "RSS" && source.DisplayName != "LinkedIn Folders")
                        {
                            string folderClass = source.ContainerClass;
                            // folderContents.Count sets the totals and drives the item loop.
                            // ContentCount, kept in itemCount, only decides how much a filtered
                            // folder adds to the filtered counts.
                            MessageInfoCollection folderContents = source.GetContents();
                            int itemCount = source.ContentCount;
                            string path = source.RetrieveFullPath();
                            // Strips the mailbox or public root in several languages so the key
                            // does not depend on the source's locale. For example "\\Root -
                            // Mailbox\\IPM_SUBTREE\\Inbox\\Old" becomes "Inbox\\Old". Each
                            // IPM_SUBTREE form is removed before its bare root; if the bare root
                            // matched first it would leave "IPM_SUBTREE\\Inbox\\Old". Replace
                            // matches anywhere in the path, not only at its start, and Trim then
                            // drops outer whitespace. folderKey is the key used in rowStatus and
                            // in the folder records.
                            string folderKey = path.Replace("\\Root - Mailbox\\IPM_SUBTREE\\", "").Replace("\\Root - Mailbox\\", "").Replace("\\Root - Public\\IPM_SUBTREE\\", "").Replace("\\Root - Public\\", "").Replace("\\Radice - Cassetta postale\\IPM_SUBTREE\\", "").Replace("\\Radice - Cassetta postale\\", "").Replace("\\Radice - Pubblico\\IPM_SUBTREE\\", "").Replace("\\Radice - Pubblico\\", "").Replace("\\Hoofdmap - Postvak\\IPM_SUBTREE\\", "").Replace("\\Hoofdmap - Postvak\\", "").Replace("\\Hoofdmap - Openbaar\\IPM_SUBTREE\\", "").Replace("\\Hoofdmap - Openbaar\\", "").Replace("\\Stamm - Postfach\\IPM_SUBTREE\\", "").Replace("\\Stamm - Postfach\\", "").Replace("\\Stamm - Öffentlich\\IPM_SUBTREE\\", "").Replace("\\Stamm - Öffentlich\\", "").Replace("\\Racine - Boîte aux lettres\\IPM_SUBTREE\\", "").Replace("\\Racine - Boîte aux lettres\\", "").Replace("\\Racine - Public\\IPM_SUBTREE\\", "").Replace("\\Racine - Public\\", "").Replace("\\Raíz - Buzón\\IPM_SUBTREE\\", "").Replace("\\Raíz - Buzón\\", "").Replace("\\Raíz - Público\\IPM_SUBTREE\\", "").Replace("\\Raíz - Público\\", "").Replace("\\Raiz - Caixa de Correio\\IPM_SUBTREE\\", "").Replace("\\Raiz - Caixa de Correio\\", "").Replace("\\Raiz - Público\\IPM_SUBTREE\\", "").Replace("\\Raiz - Público\\", "").Replace("\\Kök - Posta Kutusu\\IPM_SUBTREE\\", "").Replace("\\Kök - Posta Kutusu\\", "").Replace("\\Kök - Ortak\\IPM_SUBTREE\\", "").Replace("\\Kök - Ortak\\", "").Trim();
                            // Each source file has its own database. Init runs on every folder
                            // visit, and then the folder's total is written with zero for the
                            // migrated, failed, filtered and already counts under the current job
                            // ID. EnsureFolderItemsTableExists prepares the per-item table that
                            // CheckFolderItemExists reads and UpdateItemDB writes later in this
                            // method.
                            string dbFile = GetDatabasePathForFile(sourceostpath);
                            nDatabaseClass.Init(dbFile);

                            nDatabaseClass.SetFolderTotal(dbFile, sourceostpath, folderKey, folderContents.Count, 0, 0, 0, 0, GlobalApp.mThreadJob.CurrentJobId);
                            EnsureFolderItemsTableExists(dbFile);

                            // In this method, rowStatus is only read and changed under
                            // rowStatusLock. The indexer is used without a key check, so the row
                            // for sourceostpath is expected to exist already. A folder key seen on
                            // an earlier visit keeps its FolderProgress, including its migrated,
                            // failed and FailedReason values; only TotalItems is overwritten here.
                            lock (rowStatusLock)
                            {
                                var rowInfo = rowStatus[sourceostpath];
                                if (!rowInfo.FolderItemCounts.ContainsKey(folderKey))
                                {
                                    rowInfo.FolderItemCounts[folderKey] = new FolderProgress();
                                }
                                rowInfo.FolderItemCounts[folderKey].TotalItems = folderContents.Count;
                                // Each visit to a folder gets a fresh GUID and zeroed folder
                                // counts in tmpThreadVariables, so revisiting the same folder is
                                // reported under a new identifier.
                                var guid = Guid.NewGuid();

                                tmpThreadVariables.sFolderPath = folderKey;
                                tmpThreadVariables.iFolderTotal = folderContents.Count;
                                tmpThreadVariables.iFolderMigrated = 0;
                                tmpThreadVariables.iFolderFilter = 0;
                                tmpThreadVariables.iFolderFailed = 0;
                                tmpThreadVariables.iFolderAlreadyMigrated = 0;
                                tmpThreadVariables.sFolderGuid = guid.ToString();
                            }

                            needMigration = true;

                            // Because && binds tighter than ||, this condition is five separate
                            // tests. Each one asks whether the container class starts with an IPF
                            // prefix and that item type's filter flag is 0. A 0 flag sends the
                            // folder toward being skipped; for example, an IPF.Contact folder with
                            // ContactFilter 0 enters this branch. A null or empty ContainerClass
                            // fails every clause and falls through to the next test.
                            if (!string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.EmailFilter == 0 && source.ContainerClass.StartsWith("IPF.Note") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.CalenderFilter == 0 && source.ContainerClass.StartsWith("IPF.Appointment") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.ContactFilter == 0 && source.ContainerClass.StartsWith("IPF.Contact") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.TaskFilter == 0 && source.ContainerClass.StartsWith("IPF.Task") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.NotesFilter == 0 && source.ContainerClass.StartsWith("IPF.StickyNote"))
                            {
                                // Inside an excluded type, Deleted Items, Drafts and Junk Email
                                // are still migrated when their own flag is 1. The name test uses
                                // StartsWith, so "Drafts (2)" also matches. The names are matched
                                // only in these English spellings.
                                if (!string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.DeletedFilter == 1 && source.DisplayName.StartsWith("Deleted Items") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.DraftFilter == 1 && source.DisplayName.StartsWith("Drafts") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.JunkEmailFilter == 1 && source.DisplayName.StartsWith("Junk Email"))
                                {
                                    needMigration = true;
                                }
                                else
                                {
                                    // The whole folder is counted as filtered at once. itemCount
                                    // is added to both the mailbox row and the folder's progress,
                                    // and needMigration becomes false so no item is opened. With
                                    // itemCount 0 nothing is added and needMigration stays true,
                                    // so the item loop still runs over folderContents.
                                    if (itemCount > 0)
                                    {
                                        lock (rowStatusLock)
                                        {
                                            var rowInfo = rowStatus[sourceostpath];
                                            FolderProgress fp = rowInfo.FolderItemCounts[folderKey];
                                            rowInfo.FilteredItems = rowInfo.FilteredItems + itemCount;
                                            fp.FilteredItems = fp.FilteredItems + itemCount;
                                            int total = rowInfo.TotalItems;
                                            int migrated = rowInfo.MigratedItems;
                                            int failed = rowInfo.FailedItems;
                                            int filtered = rowInfo.FilteredItems;
                                            int already = rowInfo.AlreadyMigrated;
                                            // Progress counts every settled item, not only
                                            // migrated ones, and integer division truncates. For
                                            // example, total 200 with 50 migrated, 5 failed, 40
                                            // filtered and 5 already gives (100 × 100) / 200 = 50.
                                            // A row total of 0 is shown as 100, so there is no
                                            // division by zero.
                                            int percent = total > 0 ? ((migrated + failed + filtered + already) * 100) / total : 100;
                                            UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, total, migrated, percent, failed, filtered, already, "", default, default);
                                            // This UpdateFolder call passes 0 for both the already
                                            // count and the job ID. The per-item updates further
                                            // down pass fp.AlreadyItems and CurrentJobId instead.
                                            nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, fp.TotalItems, fp.MigratedItems, fp.FailedItems, fp.FilteredItems, 0, 0, fp.FailedReason);
                                        }
                                        needMigration = false;
                                    }
                                }
                            }
                            else if (!string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.DeletedFilter == 0 && source.DisplayName.StartsWith("Deleted Items") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.DraftFilter == 0 && source.DisplayName.StartsWith("Drafts") || !string.IsNullOrEmpty(source.ContainerClass) && mThreadJob.JunkEmailFilter == 0 && source.DisplayName.StartsWith("Junk Email"))
                            {
                                if (itemCount > 0)
                                {
                                    lock (rowStatusLock)
                                    {
                                        var rowInfo = rowStatus[sourceostpath];
                                        FolderProgress fp = rowInfo.FolderItemCounts[folderKey];
                                        rowInfo.FilteredItems = rowInfo.FilteredItems + itemCount;
                                        fp.FilteredItems = fp.FilteredItems + itemCount;
                                        int total = rowInfo.TotalItems;
                                        int migrated = rowInfo.MigratedItems;
                                        int failed = rowInfo.FailedItems;
                                        int filtered = rowInfo.FilteredItems;
                                        int already = rowInfo.AlreadyMigrated;
                                        int percent = total > 0 ? ((migrated + failed + filtered + already) * 100) / total : 100;
                                        UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, total, migrated, percent, failed, filtered, already, "", default, default);

                                        nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, fp.TotalItems, fp.MigratedItems, fp.FailedItems, fp.FilteredItems, 0, 0, fp.FailedReason);
                                    }
                                    needMigration = false;
                                }
                            }
                            else
                            {
                                // A folder caught by neither test is migrated item by item.
                                needMigration = true;
                            }
                            if (TargetService != null)
                            {
                                LogManager.Logs("Service valid");
                            }
                            else
                            {
                                LogManager.Logs("Invalid service recreating service");
                                TargetService = RecreateService(sourceostpath);
                            }

                            // "Click to specify" is the placeholder for no choice and gets the
                            // same mapping as an empty MoveToFolder. For example, "\\Root -
                            // Mailbox\\IPM_SUBTREE\\Inbox" becomes "Mailbox\\Inbox", and with
                            // MoveToFolder "Old" it becomes "Mailbox\\Old\\Inbox". The root is
                            // matched by its place before IPM_SUBTREE, so a localized root such as
                            // "\\Radice - Cassetta postale\\IPM_SUBTREE\\" is rewritten the same way.
                            if (!string.IsNullOrEmpty(MoveToFolder))
                            {
                                if (MoveToFolder == "Click to specify")
                                {
                                    finaltargetPath = Regex.Replace(path, @"^\\[^\\]+\\IPM_SUBTREE\\", "Mailbox\\");
                                }
                                else
                                {
                                    // A path that has no IPM_SUBTREE level directly under its root
                                    // does not match the pattern and is used whole. For example,
                                    // "\\Root - Mailbox\\Calendar" with MoveToFolder "Old" gives
                                    // "Mailbox\\Old\\Root - Mailbox\\Calendar". In the other two
                                    // branches the same path stays "\\Root - Mailbox\\Calendar".
                                    var pathUnderRoot = Regex.Replace(path, @"^\\[^\\]+\\IPM_SUBTREE\\", "\\");
                                    finaltargetPath = "Mailbox\\" + MoveToFolder + pathUnderRoot;
                                }
                            }
                            else
                            {
                                finaltargetPath = Regex.Replace(path, @"^\\[^\\]+\\IPM_SUBTREE\\", "Mailbox\\");
                            }
                            // finaltargetPath, not folderKey, keys the target folder and the
                            // per-item records. Storing the same source folder under a different
                            // MoveToFolder is therefore tracked as a separate set of items.
                            LogManager.Logs("Final folder path : " + finaltargetPath);
                            FolderId folderID = null;
                            // finaltargetPath can be empty only when the source path is empty and
                            // no real MoveToFolder was given. In that case the folder gets no
                            // target and none of its items are read.
                            if (!string.IsNullOrEmpty(finaltargetPath))
                            {
                                if (TargetService != null)
                                {
                                    LogManager.Logs("Service valid");
                                }
                                else
                                {
                                    LogManager.Logs("Invalid service recreating service");
                                    TargetService = RecreateService(sourceostpath);
                                }
                                LogManager.Logs("Final folder path is != null checking folder in destination");
                                // The target folder is resolved from finaltargetPath and the
                                // source's container class on connection connTo. The returned
                                // FolderId is logged and recorded in ostData for this source file.
                                // The sends below address the folder by finaltargetPath, not by
                                // this ID.
                                folderID = Check_createFolder(finaltargetPath, folderClass, TargetService, sourceostpath, connTo);//pass connto value

                                LogManager.Logs("Folder id : " + folderID);
                                FolderInfoData folderObj = new FolderInfoData
                                {
                                    FolderPath = finaltargetPath,
                                    FolderId = folderID
                                };
                                // One FolderInfoData entry is appended to this source file's list
                                // on every visit. A folder that is processed twice therefore
                                // appears twice.
                                ostData[sourceostpath].Add(folderObj);
                                // When the folder was counted as filtered above, no item is opened
                                // and no end-of-folder status is sent; only its subfolders are
                                // walked.
                                if (needMigration == true)
                                {
                                    foreach (MessageInfo messageInfo in folderContents)
                                    {
                                        // Every item first waits on pauseEvent, so a paused job
                                        // holds here between items. The stop flag is checked after
                                        // the wait.
                                        pauseEvent.Wait();
                                        // On stop, the folder's current counts are written with
                                        // SetFolderTotal and the break leaves the item loop;
                                        // leaving the lock block also releases the lock. The
                                        // end-of-folder status below is still sent, and the
                                        // subfolder loop then sees stopThread and ends.
                                        if (GlobalApp.stopThread)
                                        {
                                            lock (rowStatusLock)
                                            {
                                                var rowInfo = rowStatus[sourceostpath];
                                                FolderProgress folderProgress = rowInfo.FolderItemCounts[folderKey];

                                                int total = rowInfo.TotalItems;
                                                int failed = rowInfo.FailedItems;
                                                int filtered = rowInfo.FilteredItems;
                                                int migrated = rowInfo.MigratedItems;
                                                int already = rowInfo.AlreadyMigrated;
                                                nDatabaseClass.SetFolderTotal(dbFile, sourceostpath, folderKey, folderProgress.TotalItems, folderProgress.MigratedItems, folderProgress.FailedItems, folderProgress.FilteredItems, folderProgress.AlreadyItems, GlobalApp.mThreadJob.CurrentJobId);
                                                break;
                                            }
                                        }
                                        // A token refresh is considered only after at least six
                                        // items of this folder call were attempted and 55 minutes
                                        // have passed since the shared field now. itemsTried is
                                        // local and counts only items that reached the send step.
                                        // A folder with fewer than six attempted items never
                                        // triggers a refresh, however much time has passed. Once
                                        // the threshold is met, the time test runs before every
                                        // item.
                                        if (itemsTried >= 6)
                                        {
                                            DateTime time = DateTime.Now;
                                            if (time >= now.AddMinutes(55))
                                            {
                                                // now moves forward before reconnecting, so the next
                                                // refresh waits another 55 minutes even if this
                                                // reconnect fails.
                                                now = time;
                                                // With manual registration, the first mapping row
                                                // whose SourceFilePath equals sourceostpath supplies
                                                // the connection mode. MailboxType is compared in
                                                // lower case: 1 for primary mailbox, 2 for archive
                                                // mailbox, 3 for public folders. A five-second sleep
                                                // comes before the reconnect. A type matching none
                                                // of the three leaves mservice null, so
                                                // TargetService becomes null until the check before
                                                // the next item's dispatch rebuilds it.
                                                if (GlobalApp.mThreadJob.M365MannualRegistration == "1")
                                                {
                                                    flag = 1;
                                                    LogManager.Logs("Regenerating service as token expired");
                                                    foreach (var row in jobform.mappingList)
                                                    {
                                                        if (row.SourceFilePath == sourceostpath)
                                                        {
                                                            ExchangeService mservice = null;
                                                            System.Threading.Thread.Sleep(5 * 1000);
                                                            if (row.MailboxType.ToLower() == "primary mailbox")
                                                            {
                                                                mservice = Connection2.M365Connection(1, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, out _, row.TargetMailbox);

                                                            }
                                                            else if (row.MailboxType.ToLower() == "archive mailbox")
                                                            {
                                                                mservice = Connection2.M365Connection(2, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, out _, row.TargetMailbox);

                                                            }
                                                            else if (row.MailboxType.ToLower() == "public folders")
                                                            {
                                                                mservice = Connection2.M365Connection(3, GlobalApp.mThreadJob.M365Email, GlobalApp.mThreadJob.ClientId, GlobalApp.mThreadJob.TenantId, GlobalApp.mThreadJob.EncryptSecretM365, out _, row.TargetMailbox);

                                                            }
                                                            TargetService = mservice;
                                                            break;
                                                        }
                                                    }

                                                }
                                                else if (GlobalApp.mThreadJob.M365AutoRegistration == "1")
                                                {
                                                    // With auto registration and a per-mailbox service,
                                                    // the service is regenerated for the target mailbox
                                                    // named by target.
                                                    if (jobform.M365IndividualService)
                                                    {
                                                        TargetService = null;
                                                        TargetService = jobform.connection.ServiceRegenration(target);
                                                    }
                                                    else
                                                    {
                                                        var mservice = jobform.M365GlobalAdminService;
                                                    }
                                                }
                                            }
                                        }

                                        try
                                        {
                                            bool copystatus = false;
                                            // ExtractMessage reads the full item. The using block
                                            // disposes it once the item is handled, including when
                                            // continue or an exception leaves early. counter is
                                            // incremented for every extracted item, whether or not
                                            // it was migrated before.
                                            using (MapiMessage msg = ost.ExtractMessage(messageInfo))
                                            {
                                                counter++;
                                                // The per-item record is looked up by target path,
                                                // entry ID and job ID. A hit counts the item as
                                                // already migrated without converting or sending it.
                                                if (!CheckFolderItemExists(dbFile, finaltargetPath, messageInfo.EntryIdString, mThreadJob.CurrentJobId))
                                                {
                                                    // The temp folder under the system temp path is
                                                    // checked and created for every new item. The EML
                                                    // bytes below are built in memory rather than
                                                    // written there.
                                                    string tempFolder = Path.Combine(Path.GetTempPath(), "ExportedEML");
                                                    LogManager.Logs("TempFolder path : " + tempFolder);
                                                    // Create folder if it doesn't exist
                                                    if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);
                                                    bool flagfilter = false;
                                                    string itemtype = msg.MessageClass;
                                                    LogManager.Logs("Item type : " + itemtype);
                                                    if (msg == null)
                                                    {
                                                        LogManager.Logs("Msg is null hence moving to another message");
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        // This is the one service check that every message
                                                        // class passes before dispatch. The Note branch
                                                        // checks again right before each send.
                                                        if (TargetService == null)
                                                        {
                                                            LogManager.Logs("Not Migrate Item service null");
                                                            TargetService = RecreateService(sourceostpath);
                                                        }
                                                    }
                                                    // Dispatch compares MessageClass exactly. Only
                                                    // "IPM.Note" itself takes the date-filtered path.
                                                    // IPM.Note.SMIME and other IPM.Note.* classes fall
                                                    // to the later branches, which send without any date
                                                    // test.
                                                    if (itemtype == "IPM.Note")
                                                    {
                                                        LogManager.Logs("Item Type is IPM.Note");

                                                        if (msg != null)
                                                        {
                                                            MailMessage mailMessage = msg.ToMailMessage(new MailConversionOptions());
                                                            // A null conversion result leads to continue. That
                                                            // skips itemsTried, every counter and the per-item
                                                            // record, so the item appears in none of the totals
                                                            // and is not marked as done.
                                                            if (mailMessage == null)
                                                            {
                                                                LogManager.Logs("mail data is null hence moving to next item.");
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                LogManager.Logs("This is a standard email message.");
                                                                LogManager.Logs("Saving eml file on the following path : " + tempFolder);
                                                                byte[] mailData;

                                                                DateTime deliveryTime = msg.DeliveryTime;

                                                                // DateFilter 1 sends every email. 2 sends emails
                                                                // delivered before StartDate, 3 sends those after
                                                                // it, and 4 sends those from StartDate to EndDate
                                                                // inclusive; an email outside the chosen range is
                                                                // marked filtered. With StartDate S, an email
                                                                // delivered exactly at S is filtered under 2 and 3
                                                                // but sent under 4. Any other DateFilter value sends
                                                                // nothing and leaves copystatus and flagfilter
                                                                // false, so the email is counted as failed below.
                                                                if (GlobalApp.mThreadJob.DateFilter == 1)
                                                                {
                                                                    // if date column is evabled
                                                                    using (MemoryStream stream = new MemoryStream())
                                                                    {
                                                                        // Before the EML is saved, its Date header is set
                                                                        // from DeliveryTime and its subject and body are set
                                                                        // to UTF-8. Every EML branch in this method repeats
                                                                        // the same four steps.
                                                                        mailMessage.Date = deliveryTime;
                                                                        mailMessage.BodyEncoding = Encoding.UTF8;
                                                                        mailMessage.SubjectEncoding = Encoding.UTF8;
                                                                        mailMessage.Save(stream, SaveOptions.DefaultEml); // Save EML directly into memory
                                                                        mailData = stream.ToArray();
                                                                    }
                                                                    // The service is rebuilt just before the send if
                                                                    // needed. If it is still null, the send is skipped
                                                                    // and copystatus stays false, so the item is counted
                                                                    // as failed.
                                                                    if (TargetService == null)
                                                                    {
                                                                        LogManager.Logs("Not Migrate Item service null");
                                                                        TargetService = RecreateService(sourceostpath);
                                                                    }
                                                                    if (TargetService != null)
                                                                    {
                                                                        // The bool result of SendEmlEmail becomes
                                                                        // copystatus, which alone decides between migrated
                                                                        // and failed for this item.
                                                                        copystatus = SendEmlEmail(mailData, target, finaltargetPath, TargetService, sourceostpath);
                                                                    }
                                                                    else if (TargetService == null)
                                                                    {
                                                                        LogManager.Logs("Not Migrate Item service null");
                                                                    }
                                                                    if (copystatus)
                                                                    {
                                                                        LogManager.Logs("Item Migrated");
                                                                    }
                                                                    else
                                                                    {
                                                                        LogManager.Logs("Item Migration failed");
                                                                    }
                                                                }
                                                                else if (GlobalApp.mThreadJob.DateFilter == 2 || GlobalApp.mThreadJob.DateFilter == 3 || GlobalApp.mThreadJob.DateFilter == 4)
                                                                {
                                                                    // A DeliveryTime equal to DateTime.MinValue bypasses
                                                                    // the date test, and the email is sent under filters
                                                                    // 2, 3 and 4 alike.
                                                                    if (deliveryTime != DateTime.MinValue)
                                                                    {
                                                                        if (GlobalApp.mThreadJob.DateFilter == 2 && deliveryTime < GlobalApp.mThreadJob.StartDate)
                                                                        {
                                                                            using (MemoryStream stream = new MemoryStream())
                                                                            {
                                                                                mailMessage.Date = deliveryTime;
                                                                                mailMessage.BodyEncoding = Encoding.UTF8;
                                                                                mailMessage.SubjectEncoding = Encoding.UTF8;
                                                                                mailMessage.Save(stream, SaveOptions.DefaultEml); // Save EML directly into memory
                                                                                mailData = stream.ToArray();
                                                                            }
                                                                            if (TargetService == null)
                                                                            {
                                                                                LogManager.Logs("Not Migrate Item service null");
                                                                                TargetService = RecreateService(sourceostpath);
                                                                            }
                                                                            if (TargetService != null)
                                                                            {
                                                                                copystatus = SendEmlEmail(mailData, target, finaltargetPath, TargetService, sourceostpath);

                                                                            }
                                                                            else if (TargetService == null)
                                                                            {
                                                                                LogManager.Logs("Not Migrate Item service null");
                                                                            }
                                                                            if (copystatus)
                                                                            {
                                                                                LogManager.Logs("Item Migrated");
                                                                            }
                                                                            else
                                                                            {
                                                                                LogManager.Logs("Item Migration failed");
                                                                            }
                                                                        }
                                                                        else if (GlobalApp.mThreadJob.DateFilter == 3 && deliveryTime > GlobalApp.mThreadJob.StartDate)
                                                                        {
                                                                            using (MemoryStream stream = new MemoryStream())
                                                                            {
                                                                                mailMessage.Date = deliveryTime;
                                                                                mailMessage.BodyEncoding = Encoding.UTF8;
                                                                                mailMessage.SubjectEncoding = Encoding.UTF8;
                                                                                mailMessage.Save(stream, SaveOptions.DefaultEml); // Save EML directly into memory
                                                                                mailData = stream.ToArray();
                                                                            }
                                                                            if (TargetService == null)
                                                                            {
                                                                                LogManager.Logs("Not Migrate Item service null");
                                                                                TargetService = RecreateService(sourceostpath);
                                                                            }
                                                                            if (TargetService != null)
                                                                            {
                                                                                copystatus = SendEmlEmail(mailData, target, finaltargetPath, TargetService, sourceostpath);

                                                                            }
                                                                            else if (TargetService == null)
                                                                            {
                                                                                LogManager.Logs("Not Migrate Item service null");
                                                                            }
                                                                            if (copystatus)
                                                                            {
                                                                                LogManager.Logs("Item Migrated");
                                                                            }
                                                                            else
                                                                            {
                                                                                LogManager.Logs("Item Migration failed");
                                                                            }
                                                                        }
                                                                        else if (GlobalApp.mThreadJob.DateFilter == 4 && deliveryTime >= GlobalApp.mThreadJob.StartDate && deliveryTime <= GlobalApp.mThreadJob.EndDate)
                                                                        {
                                                                            using (MemoryStream stream = new MemoryStream())
                                                                            {
                                                                                mailMessage.Date = deliveryTime;
                                                                                mailMessage.BodyEncoding = Encoding.UTF8;
                                                                                mailMessage.SubjectEncoding = Encoding.UTF8;
                                                                                mailMessage.Save(stream, SaveOptions.DefaultEml); // Save EML directly into memory
                                                                                mailData = stream.ToArray();
                                                                            }
                                                                            if (TargetService == null)
                                                                            {
                                                                                LogManager.Logs("Not Migrate Item service null");
                                                                                TargetService = RecreateService(sourceostpath);
                                                                            }
                                                                            if (TargetService != null)
                                                                            {
                                                                                copystatus = SendEmlEmail(mailData, target, finaltargetPath, TargetService, sourceostpath);
                                                                            }
                                                                            else if (TargetService == null)
                                                                            {
                                                                                LogManager.Logs("Not Migrate Item service null");
                                                                            }
                                                                            if (copystatus)
                                                                            {
                                                                                LogManager.Logs("Item Migrated");
                                                                            }
                                                                            else
                                                                            {
                                                                                LogManager.Logs("Item Migration failed");
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            flagfilter = true;/// date filter is true and chosen date does not match
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        using (MemoryStream stream = new MemoryStream())
                                                                        {
                                                                            mailMessage.Date = deliveryTime;
                                                                            mailMessage.BodyEncoding = Encoding.UTF8;
                                                                            mailMessage.SubjectEncoding = Encoding.UTF8;
                                                                            mailMessage.Save(stream, SaveOptions.DefaultEml); // Save EML directly into memory
                                                                            mailData = stream.ToArray();
                                                                        }
                                                                        if (TargetService == null)
                                                                        {
                                                                            LogManager.Logs("Not Migrate Item service null");
                                                                            TargetService = RecreateService(sourceostpath);
                                                                        }
                                                                        if (TargetService != null)
                                                                        {
                                                                            copystatus = SendEmlEmail(mailData, target, finaltargetPath, TargetService, sourceostpath);

                                                                        }
                                                                        else if (TargetService == null)
                                                                        {
                                                                            LogManager.Logs("Not Migrate Item service null");
                                                                        }
                                                                        if (copystatus)
                                                                        {
                                                                            LogManager.Logs("Item Migrated");
                                                                        }
                                                                        else
                                                                        {
                                                                            LogManager.Logs("Item Migration failed");
                                                                        }
                                                                    }
                                                                }


                                                            }
                                                        }
                                                    }
                                                    else if (itemtype == "IPM.Contact")
                                                    {
                                                        LogManager.Logs("item type : IPM.Contact");
                                                        // The item is converted to its typed MAPI form and
                                                        // cast. A cast to the wrong type throws, and the
                                                        // catch below counts that as a failure. A null
                                                        // contact leads to continue and is left out of every
                                                        // count.
                                                        MapiContact contact = (MapiContact)msg.ToMapiMessageItem();
                                                        if (contact == null)
                                                        {
                                                            LogManager.Logs("contact data is null hence moving to next item.");
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // Copy the contact to Exchange Online
                                                            copystatus = CopyContact(contact, TargetService, finaltargetPath, sourceostpath);
                                                            LogManager.Logs("This is a contact item.");
                                                            if (copystatus)
                                                            {
                                                                LogManager.Logs("Item Migrated");
                                                            }
                                                            else
                                                            {
                                                                LogManager.Logs("Item Migration failed");
                                                            }
                                                        }

                                                    }
                                                    else if (itemtype == "IPM.Appointment")
                                                    {
                                                        LogManager.Logs("item type : IPM.Appointment");
                                                        // Appointments have no null check, so the result
                                                        // goes straight to CopyCalendar. No date filter
                                                        // applies to contacts, appointments, tasks, notes or
                                                        // journals.
                                                        MapiCalendar appointment = (MapiCalendar)msg.ToMapiMessageItem();
                                                        copystatus = CopyCalendar(appointment, TargetService, finaltargetPath, sourceostpath);
                                                        Console.WriteLine("This is a calendar item.");

                                                        if (copystatus)
                                                        {
                                                            LogManager.Logs("Item Migrated");
                                                        }
                                                        else
                                                        {
                                                            LogManager.Logs("Item Migration failed");
                                                        }
                                                    }
                                                    else if (itemtype == "IPM.Task")
                                                    {
                                                        LogManager.Logs("item type : IPM.Task");
                                                        // As with the other typed items, the helper's bool
                                                        // result becomes copystatus and decides the count.
                                                        MapiTask task = (MapiTask)msg.ToMapiMessageItem();
                                                        // Copy the task to Exchange Online
                                                        copystatus = CopyTasks(task, TargetService, finaltargetPath, sourceostpath);
                                                        if (copystatus)
                                                        {
                                                            LogManager.Logs("Item Migrated");
                                                        }
                                                        else
                                                        {
                                                            LogManager.Logs("Item Migration failed");
                                                        }
                                                    }

                                                    else if (itemtype == "IPM.StickyNote")
                                                    {
                                                        LogManager.Logs("item type : IPM.StickyNote");

                                                        MapiNote note = (MapiNote)msg.ToMapiMessageItem();
                                                        copystatus = CopyStickyNote(note, TargetService, finaltargetPath, sourceostpath);
                                                        if (copystatus)
                                                        {
                                                            LogManager.Logs("Item Migrated");
                                                        }
                                                        else
                                                        {
                                                            LogManager.Logs("Item Migration failed");
                                                        }

                                                    }
                                                    else if (itemtype == "IPM.Activity")
                                                    {
                                                        LogManager.Logs("item type : IPM.Activity");

                                                        // Journal items set copystatus but log no outcome.
                                                        // The counts below still reflect the result.
                                                        MapiJournal journal = (MapiJournal)msg.ToMapiMessageItem();
                                                        // Copy the journal to Exchange Online
                                                        copystatus = CopyJournal(journal, TargetService, finaltargetPath, sourceostpath);
                                                    }
                                                    else if (itemtype == "IPM.Schedule.Meeting.Request" ||
                                                             itemtype == "IPM.Schedule.Meeting.Resp.Pos" ||
                                                             itemtype == "IPM.Schedule.Meeting.Resp.Neg" ||
                                                             itemtype == "IPM.Schedule.Meeting.Resp.Tent" ||
                                                             itemtype == "IPM.Schedule.Meeting.Canceled" ||
                                                             itemtype == "IPM.Note.SMIME" ||
                                                             itemtype == "IPM.Note.SMIME.MultipartSigned" ||
                                                             itemtype == "IPM.Note.Classified" ||
                                                             itemtype == "IPM.Note.Rules.OofTemplate.Microsoft" ||
                                                             itemtype == "IPM.Outlook.Recall")
                                                    {
                                                        // These meeting, signed, classified, template and
                                                        // recall classes are sent as EML, with the
                                                        // lowercased class passed to SendEmlEmail as an
                                                        // extra argument. A second copy of the item is
                                                        // extracted into msg1 and disposed when this branch
                                                        // ends. If msg1 or its conversion is null, continue
                                                        // leaves the item out of every count.
                                                        LogManager.Logs("item type : " + itemtype);
                                                        using MapiMessage msg1 = ost.ExtractMessage(messageInfo);
                                                        if (msg1 == null)
                                                        {
                                                            continue;
                                                        }
                                                        MailMessage mailMessage = msg1.ToMailMessage(new MailConversionOptions());
                                                        if (mailMessage == null)
                                                        {
                                                            continue;
                                                        }
                                                        Console.WriteLine("This is a standard email message.");
                                                        byte[] mailData;
                                                        DateTime deliveryTime = msg1.DeliveryTime;
                                                        using (MemoryStream stream = new MemoryStream())
                                                        {
                                                            mailMessage.Date = deliveryTime;
                                                            mailMessage.BodyEncoding = Encoding.UTF8;
                                                            mailMessage.SubjectEncoding = Encoding.UTF8;
                                                            mailMessage.Save(stream, SaveOptions.DefaultEml); // Save EML directly into memory
                                                            mailData = stream.ToArray();
                                                        }
                                                        // TargetService is not checked again here, beyond
                                                        // the check made before dispatch.
                                                        copystatus = SendEmlEmail(mailData, target, finaltargetPath, TargetService, sourceostpath, itemtype.ToLower());
                                                        if (copystatus)
                                                        {
                                                            LogManager.Logs("Item Migrated");
                                                        }
                                                        else
                                                        {
                                                            LogManager.Logs("Item Migration failed");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Any other class, for example IPM.Post or a custom
                                                        // IPM.Note.* class, is sent as plain EML with no
                                                        // date test and no extra class argument.
                                                        LogManager.Logs("No item type hence in else condition");
                                                        using MapiMessage msg1 = ost.ExtractMessage(messageInfo);
                                                        if (msg1 == null)
                                                        {
                                                            continue;
                                                        }
                                                        MailMessage mailMessage = msg1.ToMailMessage(new MailConversionOptions());

                                                        if (mailMessage == null)
                                                        {
                                                            continue;
                                                        }
                                                        Console.WriteLine("This is a standard email message.");
                                                        byte[] mailData;
                                                        DateTime deliveryTime = msg1.DeliveryTime;
                                                        using (MemoryStream stream = new MemoryStream())
                                                        {
                                                            mailMessage.Date = deliveryTime;
                                                            mailMessage.BodyEncoding = Encoding.UTF8;
                                                            mailMessage.SubjectEncoding = Encoding.UTF8;
                                                            mailMessage.Save(stream, SaveOptions.DefaultEml); // Save EML directly into memory
                                                            mailData = stream.ToArray();
                                                        }
                                                        copystatus = SendEmlEmail(mailData, target, finaltargetPath, TargetService, sourceostpath);
                                                        if (copystatus)
                                                        {
                                                            LogManager.Logs("Item Migrated");
                                                        }
                                                        else
                                                        {
                                                            LogManager.Logs("Item Migration failed");
                                                        }
                                                    }
                                                    // Only items that reach this point advance
                                                    // itemsTried. Each one lands in exactly one bucket:
                                                    // migrated when copystatus is true, filtered when
                                                    // only flagfilter is true, and failed otherwise.
                                                    itemsTried++;
                                                    lock (rowStatusLock)
                                                    {
                                                        var rowInfo = rowStatus[sourceostpath];
                                                        FolderProgress fp = rowInfo.FolderItemCounts[folderKey];
                                                        if (copystatus)
                                                        {
                                                            rowInfo.MigratedItems++;
                                                            fp.MigratedItems++;
                                                        }
                                                        else if (flagfilter)
                                                        {
                                                            rowInfo.FilteredItems++;
                                                            fp.FilteredItems++;
                                                        }
                                                        else
                                                        {
                                                            rowInfo.FailedItems++;
                                                            fp.FailedItems++;
                                                        }
                                                        int total = rowInfo.TotalItems;
                                                        int migrated = rowInfo.MigratedItems;
                                                        int failed = rowInfo.FailedItems;
                                                        int filtered = rowInfo.FilteredItems;
                                                        int already = rowInfo.AlreadyMigrated;

                                                        int percent = total > 0 ? ((migrated + failed + filtered + already) * 100) / total : 100;
                                                        // The grid, the job's summary row and the folder
                                                        // record are all refreshed after every item.
                                                        // UpdateMigrationDetails takes the totals as
                                                        // strings.
                                                        UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, total, migrated, percent, failed, filtered, already, "");
                                                        nDatabaseClass.UpdateMigrationDetails(GlobalApp.mThreadJob.job_name, sourceostpath, percent.ToString(), total.ToString(), migrated.ToString(), filtered.ToString(), failed.ToString(), already.ToString());
                                                        nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, fp.TotalItems, fp.MigratedItems, fp.FailedItems, fp.FilteredItems, fp.AlreadyItems, GlobalApp.mThreadJob.CurrentJobId, fp.FailedReason);

                                                        // Track all processed items (migrated, filtered) for incremental copy
                                                        // Failed items are NOT tracked so they can be retried on next run
                                                        bool shouldTrackItem = copystatus || flagfilter;
                                                        if (shouldTrackItem)
                                                        {
                                                            // The record uses the same target path, job ID and
                                                            // entry ID as the lookup made before extraction,
                                                            // though in a different argument order. That lookup
                                                            // skips the item on a later pass.
                                                            UpdateItemDB(dbFile, finaltargetPath, GlobalApp.mThreadJob.CurrentJobId, messageInfo.EntryIdString);
                                                        }
                                                        // tmpThreadVariables mirrors the folder counts after
                                                        // each item, so the end-of-folder report carries the
                                                        // latest values.
                                                        tmpThreadVariables.iFolderMigrated = fp.MigratedItems;
                                                        tmpThreadVariables.iFolderFilter = fp.FilteredItems;
                                                        tmpThreadVariables.iFolderFailed = fp.FailedItems;
                                                        tmpThreadVariables.iFolderAlreadyMigrated = fp.AlreadyItems;

                                                    }
                                                }
                                                else
                                                {
                                                    // Items already recorded are counted as already
                                                    // migrated in both the folder and the mailbox row.
                                                    // They do not advance itemsTried and are not
                                                    // recorded again.
                                                    lock (rowStatusLock)
                                                    {
                                                        var rowInfo = rowStatus[sourceostpath];
                                                        FolderProgress fp = rowInfo.FolderItemCounts[folderKey];
                                                        fp.AlreadyItems++;
                                                        rowInfo.AlreadyMigrated = rowInfo.AlreadyMigrated + 1;
                                                        int total = rowInfo.TotalItems;
                                                        int migrated = rowInfo.MigratedItems;
                                                        int failed = rowInfo.FailedItems;
                                                        int filtered = rowInfo.FilteredItems;
                                                        int already = rowInfo.AlreadyMigrated;

                                                        int percent = total > 0 ? ((migrated + failed + filtered + already) * 100) / total : 100;
                                                        UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, total, migrated, percent, failed, filtered, already, "");

                                                        nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, fp.TotalItems, fp.MigratedItems, fp.FailedItems, fp.FilteredItems, fp.AlreadyItems, GlobalApp.mThreadJob.CurrentJobId, fp.FailedReason);
                                                        tmpThreadVariables.iFolderMigrated = fp.MigratedItems;
                                                        tmpThreadVariables.iFolderFilter = fp.FilteredItems;
                                                        tmpThreadVariables.iFolderFailed = fp.FailedItems;
                                                        tmpThreadVariables.iFolderAlreadyMigrated = fp.AlreadyItems;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any exception from extraction, conversion, casting
                                            // or sending counts the item as failed. The exception
                                            // message is stored as FailedReason, replacing any
                                            // earlier one. The item is not recorded by
                                            // UpdateItemDB and itemsTried is not advanced, so a
                                            // run of such failures never triggers the token
                                            // refresh. The grid and job summary row are not
                                            // refreshed here; only the folder record is.
                                            lock (rowStatusLock)
                                            {
                                                var rowInfo = rowStatus[sourceostpath];
                                                FolderProgress fp = rowInfo.FolderItemCounts[folderKey];
                                                rowInfo.FailedItems = rowInfo.FailedItems + 1;

                                                fp.FailedItems++;
                                                fp.FailedReason = ex.Message;
                                                LogManager.Logs("Catch block of fetching message from outlook data file : " + sourceostpath);
                                                LogManager.Logs($"Counts description : Migrated items : {fp.MigratedItems}, Failed Items : {fp.FailedItems} ");
                                                nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, fp.TotalItems, fp.MigratedItems, fp.FailedItems, fp.FilteredItems, fp.AlreadyItems, GlobalApp.mThreadJob.CurrentJobId, fp.FailedReason);
                                                tmpThreadVariables.iFolderMigrated = fp.MigratedItems;
                                                tmpThreadVariables.iFolderFilter = fp.FilteredItems;
                                                tmpThreadVariables.iFolderFailed = fp.FailedItems;
                                                tmpThreadVariables.iFolderAlreadyMigrated = fp.AlreadyItems;
                                            }
                                        }
                                        // Refresh folder view if it's the selected folder.
                                        if (selectedFolderViewSource == sourceostpath)
                                        {
                                            string currentDbPath = GetDatabasePathForFile(selectedFolderViewSource);
                                            var folders = nDatabaseClass.GetFolders(currentDbPath, selectedFolderViewSource);
                                            UpdateFolderGridFromDb(folders);
                                        }
                                    }
                                    // After the loop ends, normally or by stop, mailbox counts and
                                    // an end time are copied into tmpThreadVariables. The folder
                                    // is then reported with status 3 and its FailedReason when one
                                    // is recorded, and otherwise with status 2. Because
                                    // FolderProgress is kept between visits to the same key, a
                                    // FailedReason left by an earlier visit also leads to status
                                    // 3.
                                    lock (rowStatusLock)
                                    {
                                        var rowInfo = rowStatus[sourceostpath];
                                        FolderProgress fp = rowInfo.FolderItemCounts[folderKey];
                                        if (!string.IsNullOrEmpty(fp.FailedReason))
                                        {
                                            tmpThreadVariables.iFolderMigrated = fp.MigratedItems;
                                            tmpThreadVariables.iFolderFilter = fp.FilteredItems;
                                            tmpThreadVariables.iFolderFailed = fp.FailedItems;
                                            tmpThreadVariables.iFolderAlreadyMigrated = fp.AlreadyItems;
                                            tmpThreadVariables.iMailboxMigrated = rowInfo.MigratedItems;
                                            tmpThreadVariables.iMailboxFailed = rowInfo.FailedItems;
                                            tmpThreadVariables.iMailboxAlreadyMigrated = rowInfo.AlreadyMigrated;
                                            tmpThreadVariables.iMailboxFilter = rowInfo.FilteredItems;
                                            tmpThreadVariables.endDate = DateTime.Now.ToString();

                                            apiUpsertFolder(1, 1, 3, fp.FailedReason, tmpThreadVariables);
                                        }
                                        else
                                        {
                                            tmpThreadVariables.iFolderMigrated = fp.MigratedItems;
                                            tmpThreadVariables.iFolderFilter = fp.FilteredItems;
                                            tmpThreadVariables.iFolderFailed = fp.FailedItems;
                                            tmpThreadVariables.iFolderAlreadyMigrated = fp.AlreadyItems;
                                            tmpThreadVariables.iMailboxMigrated = rowInfo.MigratedItems;
                                            tmpThreadVariables.iMailboxFailed = rowInfo.FailedItems;
                                            tmpThreadVariables.iMailboxAlreadyMigrated = rowInfo.AlreadyMigrated;
                                            tmpThreadVariables.iMailboxFilter = rowInfo.FilteredItems;
                                            tmpThreadVariables.endDate = DateTime.Now.ToString();

                                            apiUpsertFolder(1, 1, 2, "", tmpThreadVariables);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Subfolders are walked even when this folder was excluded, filtered or
                    // missing from FolderMap, and they receive the possibly refreshed
                    // TargetService. The stop flag is checked before each subfolder. Each child
                    // call has its own try, so a failure inside one subfolder does not stop its
                    // siblings.
                    foreach (FolderInfo subFolder in source.GetSubFolders())
                    {
                        if (GlobalApp.stopThread)
                        {
                            break;
                        }
                        ProcessEx_M365Folder(subFolder, ost, target, sourceostpath, TargetService, tmpThreadVariables, connTo, MoveToFolder);
                    }
                }
                catch (Exception e)
                {
                    // An exception outside the item loop's own catch, such as one from reading
                    // folder contents, setting up the database or resolving the target folder,
                    // ends this folder's work. It also skips all of the folder's subfolders,
                    // leaving only this log line.
                    LogManager.Logs("Error processing folder : " + e.Message);
                }
            }
        }
    }
}
