/*
 * Walks one folder tree of a source PST or OST with Aspose.Email, copying each mapped folder's
 * items into an output PST and then recursing into its subfolders. For each folder taken for
 * migration, the job's filter flags decide whether the whole folder is counted as filtered or
 * whether its messages are extracted one by one, date-filtered when they are plain mail, and added
 * to an output folder with the same relative path. Each outcome updates the shared rowStatus
 * counters under rowStatusLock, then the grid and the SQLite folder table. A folder report goes
 * through apiUpsertFolder when a copied folder ends or a folder fails. With auto-split on, the
 * output file is swapped for a new numbered one mid-walk, and the by-ref store and path carry that
 * file on to later items and subfolders.
 */
using Aspose.Email.Exchange;
using Aspose.Email.Mapi;
using Aspose.Email.Outlook;
using Aspose.Email.Storage.Pst;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Win32;
using Newtonsoft.Json;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Management;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using static QuavaVex.Form1;
using static QuavaVex.GlobalApp;

namespace QuavaVex
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Copies one source folder into the output store, then recurses into its subfolders.
        /// Folder-level filters either skip the whole folder, counting every item as filtered, or
        /// copy it item by item. pst, outputPstPath, pstIndex and currentLimit are passed by ref,
        /// so the caller and the subfolders continue in a new output file opened here.
        /// </summary>
        void ProcessFolder(FolderInfo source, FolderInfo dest, ref PersonalStorage pst, PersonalStorage ost, string sourceostpath, ref string outputPstPath, string baseDir, string baseName, ref int pstIndex, ref long currentLimit,GlobalApp.structCloudData tmpThreadVariables)
        {
            // The folder's relative path (its name until that path is read), set once the folder
            // is taken for migration; the catch below counts a failure under it.
            string folderKey = null;
            try
            {
                // Holds the ID returned by targetFolder.AddMessage for the current item. A
                // non-empty value is the only thing that marks an item as migrated in the counting
                // step.
                string addedItemId = null;
                bool copyItems = true;
                // Stays null for folders that are not taken. It is reassigned when auto-split
                // opens a new file, so that later items go into that file's copy of the folder.
                FolderInfo targetFolder = null;
                // The entry ID keys GlobalApp.FolderMap, and the outer catch looks up the same
                // entry again to get the folder's total.
                string folderEntryId = source.EntryIdString;
                FolderInfoDataAspose folderData;
                // Only folders that are listed in FolderMap and are not named Suggested Contacts,
                // RSS or LinkedIn Folders are copied or counted. Any other folder does nothing
                // here, but its subfolders are still walked after the catch.
                if (GlobalApp.FolderMap.TryGetValue(folderEntryId, out folderData) &&
                    source.DisplayName != "Suggested Contacts" &&
                    source.DisplayName != "RSS" &&
                    source.DisplayName != "LinkedIn Folders"
                    )
                {
                    // Deeper separators survive the stripping below. For example, "\Root -
                    // Mailbox\IPM_SUBTREE\Inbox\Projects" becomes "Inbox\Projects", and "\Root -
                    // Mailbox\Inbox" becomes "Inbox".
                    folderKey = source.DisplayName;
                    // Strips the localized root prefixes so the same relative path is produced
                    // whatever the mailbox language was. Replace calls run in order, so a longer
                    // "\\IPM_SUBTREE\\" form must be removed before its shorter root prefix.
                    folderKey = source.RetrieveFullPath().Replace("\\Root - Mailbox\\IPM_SUBTREE\\", "").Replace("\\Root - Mailbox\\", "").Replace("\\Root - Public\\IPM_SUBTREE\\", "").Replace("\\Root - Public\\", "")
                        .Replace("\\Radice - Cassetta postale\\IPM_SUBTREE\\", "").Replace("\\Radice - Cassetta postale\\", "").Replace("\\Radice - Pubblico\\IPM_SUBTREE\\", "").Replace("\\Radice - Pubblico\\", "")
                        .Replace("\\Hoofdmap - Postvak\\IPM_SUBTREE\\", "").Replace("\\Hoofdmap - Postvak\\", "").Replace("\\Hoofdmap - Openbaar\\IPM_SUBTREE\\", "").Replace("\\Hoofdmap - Openbaar\\", "")
                        .Replace("\\Stamm - Postfach\\IPM_SUBTREE\\", "").Replace("\\Stamm - Postfach\\", "").Replace("\\Stamm - Öffentlich\\IPM_SUBTREE\\", "").Replace("\\Stamm - Öffentlich\\", "")
                        .Replace("\\Racine - Boîte aux lettres\\IPM_SUBTREE\\", "").Replace("\\Racine - Boîte aux lettres\\", "").Replace("\\Racine - Public\\IPM_SUBTREE\\", "").Replace("\\Racine - Public\\", "")
                        .Replace("\\Raíz - Buzón\\IPM_SUBTREE\\", "").Replace("\\Raíz - Buzón\\", "").Replace("\\Raíz - Público\\IPM_SUBTREE\\", "").Replace("\\Raíz - Público\\", "")
                        .Replace("\\Raiz - Caixa de Correio\\IPM_SUBTREE\\", "").Replace("\\Raiz - Caixa de Correio\\", "").Replace("\\Raiz - Público\\IPM_SUBTREE\\", "").Replace("\\Raiz - Público\\", "")
                        .Replace("\\Kök - Posta Kutusu\\IPM_SUBTREE\\", "").Replace("\\Kök - Posta Kutusu\\", "").Replace("\\Kök - Ortak\\IPM_SUBTREE\\", "").Replace("\\Kök - Ortak\\", "")
                        .Trim();
                    // The folder table is made before the folder's copy can fail, so the catch
                    // below does not open a missing table file, which SQLite would leave empty.
                    string dbFile = GetDatabasePathForFile(sourceostpath);
                    // Called on the per-source database file before SetFolderTotal and the
                    // UpdateFolder calls below write this folder's row to it.
                    nDatabaseClass.Init(dbFile);

                    // Creates or finds the matching folder in the output store; the same relative
                    // path in folderKey keys the grid, database and API records.
                    targetFolder = EnsureAsposeFolderPath(pst, folderKey, source.ContainerClass);
                    // messages.Count is the total that is stored in the database, the progress
                    // entry and the API report. ContentCount, read next, only decides whether a
                    // filtered folder has anything to count. The item loop enumerates the folder
                    // again through EnumerateMessages rather than using this collection.
                    MessageInfoCollection messages = source.GetContents();
                    int totalItems = source.ContentCount;
                    // Records the folder's total for this job before any item is counted. The
                    // later UpdateFolder calls carry the running counters.
                    nDatabaseClass.SetFolderTotal(dbFile, sourceostpath, folderKey, messages.Count, 0, 0, 0, 0, GlobalApp.mThreadJob.CurrentJobId);
                    lock (rowStatusLock)
                    {
                        // rowStatus is shared between worker threads, so every read or write of
                        // the counters happens under rowStatusLock. A missing source key throws,
                        // and throws again in the outer catch, so it goes on to the caller.
                        var migRowFolder = rowStatus[sourceostpath];//sourceOSTPath
                        // An existing entry for this key keeps its migrated, failed and filtered
                        // counters, and only TotalItems is reset below. Two folders that strip to
                        // the same path therefore add into one entry.
                        if (!migRowFolder.FolderItemCounts.ContainsKey(folderKey))
                        {
                            migRowFolder.FolderItemCounts[folderKey] = new FolderProgress();

                        }
                        // Percentages are computed from the mailbox-wide TotalItems, which this
                        // line does not change; only the folder's own total is replaced.
                        migRowFolder.FolderItemCounts[folderKey].TotalItems = messages.Count; // Reset total count
                        // A new GUID is made for each folder taken. It is stored with the folder's
                        // counters in tmpThreadVariables, which every apiUpsertFolder call for
                        // this folder receives.
                        string folderGuid = Guid.NewGuid().ToString();
                        tmpThreadVariables.sFolderPath = folderKey;
                        tmpThreadVariables.iFolderTotal = messages.Count;
                        // The folder counters start at zero here. They are refreshed from
                        // FolderItemCounts before each report is sent.
                        tmpThreadVariables.iFolderMigrated = 0;
                        tmpThreadVariables.iFolderFilter = 0;
                        tmpThreadVariables.iFolderFailed = 0;
                        tmpThreadVariables.iFolderAlreadyMigrated = 0;
                        tmpThreadVariables.sFolderGuid = folderGuid;
                        
                    }

                    copyItems = true;
                    // A type flag of 0 excludes every folder whose ContainerClass begins with that
                    // class prefix. A folder with an empty ContainerClass fails both this test and
                    // the next one, so it always reaches the item loop.
                    if (((!string.IsNullOrEmpty(source.ContainerClass)) && GlobalApp.mThreadJob.EmailFilter == 0 && source.ContainerClass.StartsWith("IPF.Note")) ||
                                    ((!string.IsNullOrEmpty(source.ContainerClass)) && GlobalApp.mThreadJob.CalenderFilter == 0 && source.ContainerClass.StartsWith("IPF.Appointment")) ||
                                    ((!string.IsNullOrEmpty(source.ContainerClass)) && GlobalApp.mThreadJob.ContactFilter == 0 && source.ContainerClass.StartsWith("IPF.Contact")) ||
                                    ((!string.IsNullOrEmpty(source.ContainerClass)) && GlobalApp.mThreadJob.TaskFilter == 0 && source.ContainerClass.StartsWith("IPF.Task")) ||
                                    ((!string.IsNullOrEmpty(source.ContainerClass)) && GlobalApp.mThreadJob.JournalFilter == 0 && source.ContainerClass.StartsWith("IPF.Journal")) ||
                                    (!string.IsNullOrEmpty(source.ContainerClass) && GlobalApp.mThreadJob.NotesFilter == 0 && source.ContainerClass.StartsWith("IPF.StickyNote")))
                    {
                        // Deleted Items, Drafts and Junk Email override an excluded type when
                        // their own flag is 1, so those folders are still copied. The tests use
                        // StartsWith on the display name, so a name such as "Drafts (1)" matches
                        // too.
                        if (((!string.IsNullOrEmpty(source.ContainerClass)) && (GlobalApp.mThreadJob.DeletedFilter == 1) && (source.DisplayName.StartsWith("Deleted Items"))) ||
                            ((!string.IsNullOrEmpty(source.ContainerClass)) && (GlobalApp.mThreadJob.DraftFilter == 1) && (source.DisplayName.StartsWith("Drafts"))) ||
                            ((!string.IsNullOrEmpty(source.ContainerClass)) && (GlobalApp.mThreadJob.JunkEmailFilter == 1) && (source.DisplayName.StartsWith("Junk Email"))))
                        {
                            copyItems = true;

                        }
                        else
                        {
                            // The whole folder is counted as filtered in one step. An empty folder
                            // leaves copyItems true, so it falls through to the item loop, which
                            // then runs over no items.
                            if (totalItems > 0)
                            {
                                lock (rowStatusLock)
                                {
                                    var migRowFolder = rowStatus[sourceostpath];//sourceOSTPath
                                    var folderReportItem = migRowFolder.FolderItemCounts[folderKey];
                                    migRowFolder.FilteredItems += totalItems;
                                    folderReportItem.FilteredItems += totalItems;

                                    int t = migRowFolder.TotalItems;
                                    int m = migRowFolder.MigratedItems;
                                    int fail = migRowFolder.FailedItems;
                                    int filtered = migRowFolder.FilteredItems;
                                    // Percent covers every finished item, not just migrated ones.
                                    // For example, t=200, m=50, fail=10, filtered=40 gives 100*100/200
                                    // = 50.
                                    int pct = t > 0 ? ((m + fail + filtered) * 100 / t) : 100;
                                    // The grid row shows mailbox-wide totals, while the folder
                                    // table row gets the folder's own counters.
                                    UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, t, m, pct, fail, filtered,0,"",new DateTime(), new DateTime());
                                    nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, folderReportItem.TotalItems, folderReportItem.MigratedItems, folderReportItem.FailedItems, folderReportItem.FilteredItems,0,0,folderReportItem.FailedReason);
                            }
                                copyItems = false;
                            }



                        }





                    }
                    else if (((!string.IsNullOrEmpty(source.ContainerClass)) && (GlobalApp.mThreadJob.DeletedFilter == 0) && (source.DisplayName.StartsWith("Deleted Items"))) ||
                            ((!string.IsNullOrEmpty(source.ContainerClass)) && (GlobalApp.mThreadJob.DraftFilter == 0) && (source.DisplayName.StartsWith("Drafts"))) ||
                            ((!string.IsNullOrEmpty(source.ContainerClass)) && (GlobalApp.mThreadJob.JunkEmailFilter == 0) && (source.DisplayName.StartsWith("Junk Email"))))
                    {
                        // Reached when the folder's type is not excluded but it is a Deleted
                        // Items, Drafts or Junk Email folder whose flag is 0. If it has items, it
                        // is counted as filtered just like a type-excluded folder; if it is empty,
                        // it is still copied.
                        if (totalItems > 0)
                        {
                            lock (rowStatusLock)
                            {
                                var migRowFolder = rowStatus[sourceostpath];//sourceOSTPath
                                var folderReportItem = migRowFolder.FolderItemCounts[folderKey];
                                migRowFolder.FilteredItems += totalItems;
                                folderReportItem.FilteredItems += totalItems;

                                int t = migRowFolder.TotalItems;
                                int m = migRowFolder.MigratedItems;
                                int fail = migRowFolder.FailedItems;
                                int filtered = migRowFolder.FilteredItems;
                                int pct = t > 0 ? ((m + fail + filtered) * 100 / t) : 100;
                                UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, t, m, pct, fail, filtered, 0, "", new DateTime(), new DateTime());
                                nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, folderReportItem.TotalItems, folderReportItem.MigratedItems, folderReportItem.FailedItems, folderReportItem.FilteredItems, 0, GlobalApp.mCurrentJob.CurrentJobId,folderReportItem.FailedReason);
                            }
                            copyItems = false;
                        }

                    }
                    else
                    {
                        copyItems = true;
                    }

                    // Folders counted as filtered skip this block, so they get no apiUpsertFolder
                    // report of their own. Their counts reach only the grid and the database.
                    if (copyItems)
                    {
                        IEnumerable<MessageInfo> enumMessages;

                        try
                        {
                            // Only a failure while starting the enumeration is logged here before
                            // it is rethrown.
                            enumMessages = source.EnumerateMessages();
                        }
                        catch (Exception innerEx)
                        {
                            LogManager.Logs("Exception: " + innerEx.Message);
                            // A folder whose messages cannot be enumerated goes to the catch
                            // below, which counts its items as failed; its subfolders still follow.
                            throw;
                        }

                        // Each item is counted as migrated, filtered or failed. A stop breaks out
                        // of the loop, and the folder report after the loop is still sent with the
                        // counts reached so far.
                        foreach (MessageInfo messageInfo in enumMessages)
                        {
                            // The pause wait comes before the stop check. A stop requested while
                            // paused therefore takes effect only once the event is set again.
                            pauseEvent.Wait(); // Will block here if paused

                            if (GlobalApp.stopThread)
                                break;

                            // Declared outside the try so that the finally can dispose whatever
                            // was extracted, including on the continue paths.
                            MapiMessage msg = null;

                            try
                            {
                                // Cleared for every item, so an ID left over from the previous
                                // message cannot count this one as migrated.
                                addedItemId = null;
                                msg = ost.ExtractMessage(messageInfo);

                                // An item that extracts as null is counted as failed and sends a
                                // folder status to the API on every such item: status 3 with the
                                // reason when FailedReason is non-empty, else status 2, as the
                                // final per-folder report below.
                                if (msg == null)
                                {
                                    lock (rowStatusLock)
                                    {
                                        var migRowFolder = rowStatus[sourceostpath];//sourceOSTPath
                                        var folderReportItem = migRowFolder.FolderItemCounts[folderKey];
                                        folderReportItem.FailedItems++;
                                        migRowFolder.FailedItems++;


                                        int t = migRowFolder.TotalItems;
                                        int m = migRowFolder.MigratedItems;
                                        int pct = t > 0 ? ((m + migRowFolder.FailedItems + migRowFolder.FilteredItems) * 100 / t) : 100;
                                        UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, t, m, pct, migRowFolder.FailedItems, migRowFolder.FilteredItems,0, "", new DateTime(), new DateTime());
                                        nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, folderReportItem.TotalItems, folderReportItem.MigratedItems, folderReportItem.FailedItems, folderReportItem.FilteredItems,0, GlobalApp.mThreadJob.CurrentJobId, folderReportItem.FailedReason);
                                        if (!(string.IsNullOrEmpty(folderReportItem.FailedReason)))
                                        {
                                            tmpThreadVariables.iFolderMigrated = folderReportItem.MigratedItems;
                                            tmpThreadVariables.iFolderFilter = folderReportItem.FilteredItems;
                                            tmpThreadVariables.iFolderFailed = folderReportItem.FailedItems;
                                            tmpThreadVariables.iFolderAlreadyMigrated = folderReportItem.AlreadyItems;
                                            tmpThreadVariables.endDate = DateTime.Now.ToString();
                                            apiUpsertFolder(1, 1, 3, folderReportItem.FailedReason, tmpThreadVariables);
                                        }
                                        else
                                        {
                                            tmpThreadVariables.iFolderMigrated = folderReportItem.MigratedItems;
                                            tmpThreadVariables.iFolderFilter = folderReportItem.FilteredItems;
                                            tmpThreadVariables.iFolderFailed = folderReportItem.FailedItems;
                                            tmpThreadVariables.iFolderAlreadyMigrated = folderReportItem.AlreadyItems;
                                            tmpThreadVariables.endDate = DateTime.Now.ToString();
                                            apiUpsertFolder(1, 1, 2, "", tmpThreadVariables);
                                        }
                                    }
                                    // Skips the counting step and the folder-view refresh further
                                    // down. The finally still runs.
                                    continue;
                                }

                                // The comparison below is an exact, case-sensitive match, so only
                                // plain IPM.Note items are date-filtered. Classes such as
                                // IPM.Note.SMIME, and any other class, go straight to AddMessage.
                                string messageClass = msg.MessageClass;
                                bool filteredOut = false;
                                if (string.Equals(messageClass, "IPM.Note"))
                                {
                                    // DateFilter 1 copies every mail item, whatever its date.
                                    if (GlobalApp.mThreadJob.DateFilter == 1)
                                    {
                                        addedItemId = targetFolder.AddMessage(msg);
                                    }
                                    else if ((GlobalApp.mThreadJob.DateFilter == 2 || GlobalApp.mThreadJob.DateFilter == 3  || GlobalApp.mThreadJob.DateFilter == 4))
                                    {
                                        // With StartDate T, mode 2 keeps messages delivered before
                                        // T and mode 3 keeps those delivered after T, so a message
                                        // delivered exactly at T is filtered by both. Mode 4 keeps
                                        // StartDate and EndDate themselves because both bounds are
                                        // inclusive.
                                        DateTime msgDeliveryTime=msg.DeliveryTime;
                                        // A message with no delivery time (DateTime.MinValue)
                                        // cannot be compared, so modes 2 to 4 copy it rather than
                                        // filter it.
                                        if (msgDeliveryTime != DateTime.MinValue)
                                        {
                                            if (GlobalApp.mThreadJob.DateFilter == 2 && msgDeliveryTime < GlobalApp.mThreadJob.StartDate)
                                            {
                                                addedItemId = targetFolder.AddMessage(msg);
                                            }
                                            else if (GlobalApp.mThreadJob.DateFilter == 3 && msgDeliveryTime > GlobalApp.mThreadJob.StartDate)
                                            {
                                                addedItemId = targetFolder.AddMessage(msg);
                                            }
                                            else if (GlobalApp.mThreadJob.DateFilter == 4 && msgDeliveryTime >= GlobalApp.mThreadJob.StartDate && msgDeliveryTime <= GlobalApp.mThreadJob.EndDate)
                                            {
                                                addedItemId = targetFolder.AddMessage(msg);
                                            }else
                                            {
                                                // Only a date miss sets this flag. It steers the
                                                // count to filtered rather than failed.
                                                filteredOut = true;
                                            }
                                        }
                                        else
                                        {
                                            addedItemId = targetFolder.AddMessage(msg);

                                        }
                                    }
                                }
                                else { addedItemId = targetFolder.AddMessage(msg); }

                                                               

                                // The mailbox and folder counters are updated together under the
                                // lock, so the grid, the details row and the folder row are all
                                // written from one consistent set of numbers.
                                lock (rowStatusLock)
                                {
                                    var migRow = rowStatus[sourceostpath];//sourceOSTPath
                                    var folderReport = migRow.FolderItemCounts[folderKey];
                                    // The outcome is decided in order: a non-empty ID is migrated,
                                    // a date miss is filtered, and anything else, such as an empty
                                    // ID from AddMessage, is failed without setting a
                                    // FailedReason.
                                    if (!string.IsNullOrEmpty(addedItemId))
                                    {
                                        migRow.MigratedItems++;
                                        folderReport.MigratedItems++;
                                    }
                                    else if (filteredOut)
                                    {
                                        migRow.FilteredItems++;
                                        folderReport.FilteredItems++;
                                    }
                                    else
                                    {
                                        migRow.FailedItems++;
                                        folderReport.FailedItems++;
                                    }

                                    int t = migRow.TotalItems;
                                    int m = migRow.MigratedItems;
                                    int fail = migRow.FailedItems;
                                    int filtered = migRow.FilteredItems;
                                    // Integer division truncates. For example, 149 finished items
                                    // out of t=300 shows 49, and t=0 shows 100.
                                    int pct = t > 0 ? ((m + fail + filtered) * 100 / t) : 100;
                                    UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, t, m, pct, fail, filtered, 0, "", new DateTime(), new DateTime());
                                    // Each copied item also writes the mailbox-level details row,
                                    // keyed by job name and source path, with the counts passed as
                                    // strings.
                                    nDatabaseClass.UpdateMigrationDetails(GlobalApp.mThreadJob.job_name, sourceostpath, pct.ToString(), t.ToString(), m.ToString(), filtered.ToString(), fail.ToString(), "0");
                                    nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, folderReport.TotalItems, folderReport.MigratedItems, folderReport.FailedItems, folderReport.FilteredItems, 0,GlobalApp.mThreadJob.CurrentJobId,folderReport.FailedReason);
                                    // Only a job with Auto split PST on switches files. The
                                    // file size is only checked when the mailbox-wide migrated
                                    // count is a multiple of 500, so the output file can grow past
                                    // currentLimit between checks. For example, with a 2 GB limit,
                                    // the switch happens at the first 500th item after the file
                                    // reaches 2 GB.
                                    if (GlobalApp.mThreadJob.AutoSplit == 1 && m % 500 == 0 && new FileInfo(outputPstPath).Length >= currentLimit)
                                    {
                                        // m % 500 is also 0 while m is 0, or while it stays at a
                                        // multiple of 500 through filtered or failed items, so the
                                        // size is checked on each of those items too. The current
                                        // store is disposed before the next is created. For
                                        // example, baseName "mbx" with pstIndex 1 yields mbx_2.pst
                                        // in baseDir.
                                        pst.Dispose();
                                        Thread.Sleep(200);
                                        pstIndex++;
                                        outputPstPath = Path.Combine(baseDir, $"{baseName}_{pstIndex}.pst");
                                        pst = PersonalStorage.Create(outputPstPath, Aspose.Email.Storage.Pst.FileFormatVersion.Unicode);
                                        Thread.Sleep(200);
                                        // Base folders are created before EnsureAsposeFolderPath
                                        // rebuilds this folder's path in the new file. Reassigning
                                        // targetFolder keeps later items out of the disposed
                                        // store.
                                        CreateBaseFolders(pst);
                                        targetFolder = EnsureAsposeFolderPath(pst, folderKey, source.ContainerClass);
                                        Thread.Sleep(200);
                                    }
                                    // The folder counters are copied after every item, but they
                                    // are only sent when the folder ends or when a message
                                    // extracts as null.
                                    tmpThreadVariables.iFolderMigrated = folderReport.MigratedItems;
                                    tmpThreadVariables.iFolderFilter = folderReport.FilteredItems;
                                    tmpThreadVariables.iFolderFailed = folderReport.FailedItems;
                                    tmpThreadVariables.iFolderAlreadyMigrated = folderReport.AlreadyItems;
                                }
                                

                                
                            }
                            catch (Exception ex)
                            {
                                // A throw from extraction, adding or the counting step lands here
                                // and counts the item as failed. The exception message becomes the
                                // folder's FailedReason, which turns the folder's final report
                                // into status 3 with that reason.
                                lock (rowStatusLock)
                                {
                                    var migRow = rowStatus[sourceostpath];//sourceOSTPath
                                    var folderReport = migRow.FolderItemCounts[folderKey];
                                    migRow.FailedItems++; // Increment global counter
                                    int t = migRow.TotalItems;
                                    int m = migRow.MigratedItems;
                                    int fail = migRow.FailedItems;
                                    int filtered = migRow.FilteredItems;
                                    // This path passes the mailbox's AlreadyMigrated count to the
                                    // grid, where the other grid updates pass 0.
                                    int alreadymig = migRow.AlreadyMigrated;
                                    int pct = t > 0 ? ((m + fail + filtered) * 100 / t) : 100;
                                    UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, t, m, pct, fail, filtered, alreadymig, ex.Message, new DateTime(), DateTime.Now);
                                    folderReport.FailedItems++; // Increment folder-specific counter
                                    // Each failure overwrites the reason, so the folder keeps only
                                    // the latest message.
                                    folderReport.FailedReason =  ex.Message;
                                    nDatabaseClass.UpdateFolder(dbFile, sourceostpath, folderKey, folderReport.TotalItems, folderReport.MigratedItems, folderReport.FailedItems, folderReport.FilteredItems, 0,GlobalApp.mThreadJob.CurrentJobId, folderReport.FailedReason);
                                    tmpThreadVariables.iFolderMigrated = folderReport.MigratedItems;
                                    tmpThreadVariables.iFolderFilter = folderReport.FilteredItems;
                                    tmpThreadVariables.iFolderFailed = folderReport.FailedItems;
                                    tmpThreadVariables.iFolderAlreadyMigrated = folderReport.AlreadyItems;
                                }
                                // Skips the folder-view refresh for this item. The finally below
                                // still disposes msg.
                                continue;
                            }
                            finally
                            {
                                // Runs on every path out of the try, including both continue
                                // statements, so each extracted message is disposed here.
                                msg?.Dispose();
                            }

                            // Refreshes the folder grid only while the user is viewing this
                            // source. It re-reads all of that source's folder rows after each item
                            // that reaches this point.
                            if (selectedFolderViewSource == sourceostpath)
                            {
                                string nDbFile = GetDatabasePathForFile(selectedFolderViewSource);
                                var folderDataList = nDatabaseClass.GetFolders(nDbFile, selectedFolderViewSource);
                                UpdateFolderGridFromDb(folderDataList);
                            }
                        }
                        // Sent after the loop ends, whether normally or by a stop. It is status 3
                        // with the stored FailedReason if one is set, otherwise status 2. Unlike
                        // the report for a null message, it also carries the mailbox totals.
                        lock (rowStatusLock)
                        {
                            var migRow = rowStatus[sourceostpath];//sourceOSTPath
                            var folderReport = migRow.FolderItemCounts[folderKey];
                            if (!(string.IsNullOrEmpty(folderReport.FailedReason)))
                            {
                                tmpThreadVariables.iFolderMigrated = folderReport.MigratedItems;
                                tmpThreadVariables.iFolderFilter = folderReport.FilteredItems;
                                tmpThreadVariables.iFolderFailed = folderReport.FailedItems;
                                tmpThreadVariables.iFolderAlreadyMigrated = folderReport.AlreadyItems;
                                tmpThreadVariables.iMailboxMigrated = migRow.MigratedItems;
                                tmpThreadVariables.iMailboxFailed = migRow.FailedItems;
                                tmpThreadVariables.iMailboxAlreadyMigrated = migRow.AlreadyMigrated;
                                tmpThreadVariables.iMailboxFilter = migRow.FilteredItems;
                                tmpThreadVariables.endDate = DateTime.Now.ToString();
                                apiUpsertFolder(1, 1, 3, folderReport.FailedReason, tmpThreadVariables);
                            }
                            else
                            {
                                tmpThreadVariables.iFolderMigrated = folderReport.MigratedItems;
                                tmpThreadVariables.iFolderFilter = folderReport.FilteredItems;
                                tmpThreadVariables.iFolderFailed = folderReport.FailedItems;
                                tmpThreadVariables.iFolderAlreadyMigrated = folderReport.AlreadyItems;
                                tmpThreadVariables.iMailboxMigrated = migRow.MigratedItems;
                                tmpThreadVariables.iMailboxFailed = migRow.FailedItems;
                                tmpThreadVariables.iMailboxAlreadyMigrated = migRow.AlreadyMigrated;
                                tmpThreadVariables.iMailboxFilter = migRow.FilteredItems;
                                tmpThreadVariables.endDate = DateTime.Now.ToString();
                                apiUpsertFolder(1, 1, 2, "", tmpThreadVariables);
                            }
                        }
                    }

                    
                }

            }
            catch (System.Exception Ex)
            {
                // Only the message goes to the console. The accounting below needs folderKey, so a
                // failure before the folder was taken counts nothing.
                Console.WriteLine(Ex.Message);
                // A folder that throws is not skipped unseen: its items not counted yet count as
                // failed with the reason, in the grid, the folder table and the report to the API.
                if (folderKey != null)
                {
                    lock (rowStatusLock)
                    {
                        var migRow = rowStatus[sourceostpath];//sourceOSTPath
                        // The entry can be missing when the failure came before the progress entry
                        // was created. Its total then comes from FolderMap; that lookup succeeds
                        // because folderKey is set only after TryGetValue found the entry.
                        if (!migRow.FolderItemCounts.ContainsKey(folderKey))
                        {
                            migRow.FolderItemCounts[folderKey] = new FolderProgress { TotalItems = GlobalApp.FolderMap[source.EntryIdString].TotalItems };
                        }
                        var folderReport = migRow.FolderItemCounts[folderKey];
                        // For example, TotalItems 120 with 50 migrated, 5 failed and 15 filtered
                        // leaves 50. All 50 become failed, so the folder's counters add up to its
                        // total.
                        int left = folderReport.TotalItems - folderReport.MigratedItems - folderReport.FailedItems - folderReport.FilteredItems;
                        migRow.FailedItems += left;
                        folderReport.FailedItems += left;
                        folderReport.FailedReason = Ex.Message;
                        int t = migRow.TotalItems;
                        int m = migRow.MigratedItems;
                        int fail = migRow.FailedItems;
                        int filtered = migRow.FilteredItems;
                        int pct = t > 0 ? ((m + fail + filtered) * 100 / t) : 100;
                        UpdateGrid(GlobalApp.mThreadJob.job_name, sourceostpath, t, m, pct, fail, filtered, 0, Ex.Message, new DateTime(), DateTime.Now);
                        // The database path is derived again here because dbFile belongs to the
                        // try block's scope.
                        nDatabaseClass.UpdateFolder(GetDatabasePathForFile(sourceostpath), sourceostpath, folderKey, folderReport.TotalItems, folderReport.MigratedItems, folderReport.FailedItems, folderReport.FilteredItems, 0, GlobalApp.mThreadJob.CurrentJobId, folderReport.FailedReason);
                        // A folder that failed before its own report was begun gets one of its own.
                        if (tmpThreadVariables.sFolderPath != folderKey)
                        {
                            tmpThreadVariables.sFolderPath = folderKey;
                            tmpThreadVariables.iFolderTotal = folderReport.TotalItems;
                            tmpThreadVariables.sFolderGuid = Guid.NewGuid().ToString();
                        }
                        tmpThreadVariables.iFolderMigrated = folderReport.MigratedItems;
                        tmpThreadVariables.iFolderFilter = folderReport.FilteredItems;
                        tmpThreadVariables.iFolderFailed = folderReport.FailedItems;
                        tmpThreadVariables.iFolderAlreadyMigrated = folderReport.AlreadyItems;
                        tmpThreadVariables.iMailboxMigrated = migRow.MigratedItems;
                        tmpThreadVariables.iMailboxFailed = migRow.FailedItems;
                        tmpThreadVariables.iMailboxAlreadyMigrated = migRow.AlreadyMigrated;
                        tmpThreadVariables.iMailboxFilter = migRow.FilteredItems;
                        tmpThreadVariables.endDate = DateTime.Now.ToString();
                        // Always status 3, since the reason was just set from the exception.
                        apiUpsertFolder(1, 1, 3, folderReport.FailedReason, tmpThreadVariables);
                    }
                }
            }

            // The recursion comes after the catch, so the subfolders are copied even when this
            // folder failed. It passes pst.RootFolder as dest, and the current output file and
            // its index by ref, so the subfolders continue in the file of the latest switch.
            foreach (FolderInfo subSource in source.GetSubFolders())
            {
                // A stop ends the walk of the remaining sibling folders. Deeper calls check the
                // same flag in their own loops.
                if(GlobalApp.stopThread)
                    break;
                // The subfolder finds its place in the output through its own stripped full path
                // in EnsureAsposeFolderPath. It therefore lands under the matching parent in
                // whichever file is current.
                ProcessFolder(subSource, pst.RootFolder, ref pst, ost, sourceostpath, ref outputPstPath, baseDir, baseName, ref pstIndex, ref currentLimit,tmpThreadVariables);
            }
        }


    }
}
