/*
 * Moves mail items into Exchange Web Services folders and reports progress in the form's two
 * grids. GetTotalItemCount walks a PST/OST folder tree, adds up item counts and records each
 * counted folder in a map keyed by entry ID. Check_createFolder resolves a backslash-separated
 * path under a root chosen by conntype: GetFolderIdByPath finds it one segment at a time through
 * FindFolderByName, and CreateFolders/EnsureFolder fill in any segments that are missing.
 * SendEmlEmail takes the target folder from ostData, so folder IDs must already be stored there
 * for the source path before a message is sent. UpdateGrid and UpdateFolderGridFromDb move
 * themselves onto the UI thread and change only the rows that match.
 */
using Aspose.Email.Storage.Pst;
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using System.Net.Security;
using System.Linq;

namespace QuavaVex
{
    public partial class Form1 : Form
    {

        /// <summary>
        /// Gives every EML file a "Received: from" header line. When the marker is missing, the
        /// file is rewritten in place with the marker, the given time and then the original text.
        /// The same path is returned in both cases, so callers can chain the call.
        /// </summary>
        public String ValidateEml(string emlfilepath, DateTime receivedTime)
        {
            string receivedMarker = "Received: from";
            string emlcontent = File.ReadAllText(emlfilepath);

            // Contains is case-sensitive and checks the whole text, body included. A file whose
            // body mentions the marker is therefore left unchanged.
            if (!emlcontent.Contains(receivedMarker))
            {
                // The time is written with DateTime.ToString(), so its format follows the current
                // culture. A trailing space is added after the original content. WriteAllText
                // writes UTF-8 without a BOM, whatever encoding ReadAllText detected.
                string newcontent = receivedMarker + "\n " + receivedTime.ToString() + " \n" + emlcontent + " ";
                File.WriteAllText(emlfilepath, newcontent);
                return emlfilepath;
            }
            else
            {
                return emlfilepath;
            }
        }

        /// <summary>
        /// Swaps every character that the platform forbids in file names for an underscore. For
        /// example, "A/B:C" becomes "A_B_C" on Windows. Empty input comes back empty, and null
        /// input fails on the first Replace.
        /// </summary>
        private string SanitizeFolderName(string name)
        {
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        private void LogMessage(string message)
        {
            string logEntry = string.Format("{0:HH:mm:ss} - {1}", DateTime.Now, message);
        }

        /// <summary>
        /// Adds up ContentCount for this folder and, by recursion, for all its subfolders. Each
        /// counted folder is recorded in folderMap by EntryIdString, and a later folder with the
        /// same ID overwrites the earlier entry. For example, an Inbox with 10 items and one
        /// subfolder with 5 items returns 15.
        /// </summary>
        private int GetTotalItemCount(FolderInfo folder, Dictionary<string, GlobalApp.FolderInfoDataAspose> folderMap)
        {
            int totalCount = 0;
            try
            {
                // Folders with a blank name, or whose trimmed name is in SystemFolders, count as
                // zero and get no map entry. Their subfolders are still walked, because the second
                // try block below runs whatever happens here.
                if (!string.IsNullOrWhiteSpace(folder.DisplayName) && !SystemFolders.Contains(folder.DisplayName.Trim()))
                {
                    // A folder whose name starts with "MS-OLK" (any case) and holds no items
                    // counts as zero and is left out of folderMap. If it does hold items, it is
                    // counted like any other folder.
                    if (folder.DisplayName?.StartsWith("MS-OLK", StringComparison.OrdinalIgnoreCase) == true && folder.ContentCount <= 0)
                    {
                        totalCount = 0;
                    }
                    else
                    {
                        totalCount = folder.ContentCount;

                        var data = new GlobalApp.FolderInfoDataAspose
                        {
                            EntryID = folder.EntryIdString,
                            Name = folder.DisplayName,
                            DisplayName = folder.DisplayName,
                            TotalItems = folder.ContentCount
                        };

                        folderMap[folder.EntryIdString] = data;
                    }

                }
                else
                {
                    totalCount = 0;
                }




            }
            catch (Exception ex)
            {
                // If reading this folder's count fails, totalCount keeps whatever value it had
                // before the failure, usually 0, and its subfolders are still visited.
                Console.WriteLine("Error accessing ContentCount: " + ex.Message);
            }

            try
            {
                // If one subfolder throws, only that subfolder's branch is lost. The loop goes on
                // with its siblings and keeps the sum built so far.
                foreach (FolderInfo subFolder in folder.GetSubFolders())
                {
                    try
                    {
                        totalCount += GetTotalItemCount(subFolder, folderMap);
                    }
                    catch (Exception subEx)
                    {
                        LogMessage("Error processing subfolder '" + subFolder.DisplayName + "': " + subEx.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("Error accessing subfolders: " + ex.Message);
            }

            return totalCount;
        }

        /// <summary>
        /// Writes one job's progress into the single dataGridView1 row whose column 1 holds the
        /// source path and whose column 14 holds the job name. No row is ever added, so a job with
        /// no matching row gets no update. Start and end are left out when they equal
        /// default(DateTime).
        /// </summary>
        private void UpdateGrid(string jobname, string sourceFilePath, int total, int done, int percent, int failed, int filtered, int alreadymigrated, string failedReason = "", DateTime start = new DateTime(), DateTime end = new DateTime())
        {
            // Ensure execution on UI thread
            if (dataGridView1.InvokeRequired)
            {
                // Use an anonymous method to marshal the call to UI thread
                dataGridView1.Invoke(new MethodInvoker(() => UpdateGrid(jobname, sourceFilePath, total, done, percent, failed, filtered, alreadymigrated, failedReason, start, end)));
                // Invoke blocks until the UI thread has run the nested call. The return keeps the
                // body from also running on the worker thread.
                return;
            }


            for (int i = 0; i < dataGridView1.Rows.Count; i++)
            {
                var filePath = dataGridView1.Rows[i].Cells[1].Value?.ToString();
                if (filePath == sourceFilePath)
                {
                    var jname = dataGridView1.Rows[i].Cells[14].Value?.ToString();
                    if (jname == jobname)
                    {
                        // Only mutate existing rows (do not clear/add) to avoid race conditions
                        dataGridView1.Rows[i].Cells[5].Value = percent;
                        dataGridView1.Rows[i].Cells[6].Value = total;
                        dataGridView1.Rows[i].Cells[7].Value = done;
                        dataGridView1.Rows[i].Cells[8].Value = filtered;

                        // The failed count is written only when it is above zero, so a later call
                        // with 0 leaves an earlier failure count and its red colour in place.
                        if (failed > 0)
                        {
                            dataGridView1.Rows[i].Cells[9].Style.ForeColor = Color.Red;
                            dataGridView1.Rows[i].Cells[9].Value = failed;
                        }

                        dataGridView1.Rows[i].Cells[10].Value = alreadymigrated;

                        if (start != default(DateTime))
                        {
                            dataGridView1.Rows[i].Cells[11].Value = start.ToString();
                            dataGridView1.InvalidateCell(11, i);
                        }

                        if (end != default(DateTime))
                        {
                            dataGridView1.Rows[i].Cells[12].Value = end.ToString();
                            dataGridView1.InvalidateCell(12, i);
                        }

                        if (!String.IsNullOrWhiteSpace(failedReason))
                        {
                            dataGridView1.Rows[i].Cells[13].Value = failedReason;
                            dataGridView1.Rows[i].Cells[13].Style.ForeColor = Color.FromArgb(143, 0, 51);
                            dataGridView1.InvalidateCell(13, i);
                        }

                        // "Completed" is set only when percent is exactly 100 and failedReason is
                        // null or empty. A reason made only of whitespace is not written by the
                        // branch above, yet it still blocks "Completed", so column 13 keeps its
                        // old value.
                        if (percent == 100 && (string.IsNullOrEmpty(failedReason)))
                        {
                            dataGridView1.Rows[i].Cells[13].Value = "Completed";
                            dataGridView1.Rows[i].Cells[13].Style.ForeColor = Color.FromArgb(144, 194, 58);
                            dataGridView1.InvalidateCell(13, i);
                        }

                        // Force refresh regardless of thread to ensure UI updates
                        dataGridView1.InvalidateCell(5, i);
                        dataGridView1.InvalidateCell(6, i);
                        dataGridView1.InvalidateCell(7, i);
                        dataGridView1.InvalidateCell(8, i);
                        dataGridView1.InvalidateCell(9, i);
                        dataGridView1.InvalidateCell(10, i);
                        // Only the first matching row is updated; the loop ends here.
                        return;
                    }
                }
            }
        }

        // Updates the folder grid from DB data
        private void UpdateFolderGridFromDb(List<(string FolderPath, int TotalItems, int Done, int Failed, int Filtered, int AlreadyMigrated, string Status)> folderData)
        {
            // Merges folder progress rows into dataGridView2, matching rows by folder path in
            // column 0. Existing rows are rewritten only when a value differs, and unknown paths
            // are added. The last row changed or added is then selected and scrolled into view.
            if (dataGridView2.InvokeRequired)
            {
                dataGridView2.Invoke(new MethodInvoker(() => UpdateFolderGridFromDb(folderData)));
                return;
            }

            dataGridView2.SuspendLayout();

            int newRowIndex = -1;
            // For each folder data item, update existing row or add new
            foreach (var folder in folderData)
            {
                string folderName = folder.FolderPath;
                int totalItems = folder.TotalItems;
                int done = folder.Done;
                int filtered = folder.Filtered;

                // Calculate percentage: (Done + Failed + Filtered + AlreadyMigrated) / TotalItems * 100
                int totalProcessed = done + folder.Failed + filtered + folder.AlreadyMigrated;
                // Integer division rounds down, and a folder with no items shows 100. For example,
                // TotalItems 7 with 3 done, 1 failed, 0 filtered and 1 already migrated gives 500
                // / 7 = 71. The value is not capped, so more processed items than TotalItems gives
                // more than 100.
                int percentage = totalItems > 0 ? (totalProcessed * 100) / totalItems : 100;
                string status = folder.Status;

                bool rowExists = false;
                foreach (DataGridViewRow row in dataGridView2.Rows)
                {
                    // The Equals checks compare boxed cell values with the new ints. Percentage
                    // and status are compared as strings, because column 6 holds the percentage as
                    // text.
                    if (row.Cells[0].Value?.ToString() == folderName)
                    {
                        // Update existing row
                        if (!Equals(row.Cells[1].Value, totalItems)
                        || !Equals(row.Cells[2].Value, done)
                        || !Equals(row.Cells[3].Value, filtered)
                        || !Equals(row.Cells[4].Value, folder.Failed)
                        || !Equals(row.Cells[5].Value, folder.AlreadyMigrated)
                        || !Equals(row.Cells[6].Value?.ToString(), $"{percentage}")
                        || !Equals(row.Cells[7].Value?.ToString(), status))
                        {
                            row.Cells[1].Value = totalItems;
                            row.Cells[2].Value = done;
                            row.Cells[3].Value = filtered;
                            if (folder.Failed > 0)
                            {
                                row.Cells[4].Style.ForeColor = Color.Red;
                                row.Cells[4].Value = folder.Failed;
                            }
                            else
                            {
                                row.Cells[4].Style.ForeColor = Color.Black;
                                row.Cells[4].Value = folder.Failed;
                            }
                            row.Cells[5].Value = folder.AlreadyMigrated;
                            row.Cells[6].Value = $"{percentage}";
                            row.Cells[7].Value = status;

                            // newRowIndex moves only when a row really changed. When nothing
                            // changed across the whole list, the selection and scroll position
                            // stay where they were.
                            newRowIndex = row.Index;
                        }

                        rowExists = true;
                        break;
                    }
                }

                if (!rowExists)
                {
                    // Add new row
                    newRowIndex = dataGridView2.Rows.Add(
                        folderName,
                        totalItems,
                        done,
                        filtered,
                        folder.Failed,
                        folder.AlreadyMigrated,
                        $"{percentage}",
                        status
                    );
                }
            }

            dataGridView2.ResumeLayout();

            // The bounds check covers the case where nothing changed, since newRowIndex then stays
            // at -1.
            if (newRowIndex >= 0 && newRowIndex < dataGridView2.Rows.Count)
            {
                dataGridView2.ClearSelection();
                dataGridView2.Rows[newRowIndex].Selected = true;
                dataGridView2.FirstDisplayedScrollingRowIndex = newRowIndex;
                dataGridView2.CurrentCell = dataGridView2.Rows[newRowIndex].Cells[0];
            }
        }

        /// <summary>
        /// Builds the per-source-file database path in the application folder from the current job
        /// name and the path's hash code as eight uppercase hex digits. For example, job "Job1"
        /// with hash 0x1A2B3C4D gives "Job1_1A2B3C4D.db". GlobalApp.mCurrentJob must be set before
        /// this is called.
        /// </summary>
        private string GetDatabasePathForFile(string sourceFilePath)
        {
            // Create a workspace database for this specific source file
            string pathHash = sourceFilePath.GetHashCode().ToString("X8");
            string databaseFileName = GlobalApp.mCurrentJob.job_name + "_" + pathHash + ".db";
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, databaseFileName);
        }
        /// <summary>
        /// Returns the existing folder ID for the path, or creates the path when the lookup returns
        /// null. A lookup exception is also treated as "not found", so a transient error leads to a
        /// create attempt, and EnsureFolder reuses a folder if it finds one. An exception here is
        /// logged and gives null, as a failed create does.
        /// </summary>
        public FolderId Check_createFolder(String Folderpath, String FolderType, ExchangeService TargetService, String sourceostpath, int conntype)
        {
            FolderId targetfolderid;
            try
            {
                LogManager.Logs("Inside Check and create folder");

                // The rebuilt service replaces only this method's parameter. The caller's
                // reference is not changed.
                if (TargetService == null)
                {
                    LogManager.Logs("Invalid service recreating service");
                    TargetService = RecreateService(sourceostpath);
                }
                else
                {
                    LogManager.Logs("Service valid");
                }

                LogManager.Logs("calling get folderid by path");
                targetfolderid = GetFolderIdByPath(TargetService, Folderpath, sourceostpath, conntype);

                if (targetfolderid == null)
                {
                    LogManager.Logs("target folder id = null now creating folder at the given path");


                    LogManager.Logs("Inside Check_createFolder Folder type : " + FolderType);
                    // The "IPM.Note" default is later mapped by EnsureFolder to the "IPF.Note"
                    // mail folder class.
                    if (String.IsNullOrEmpty(FolderType))
                    {
                        LogManager.Logs("Folder type is Null assigning it as IPM.Note");
                        FolderType = "IPM.Note";
                    }

                    // CreateFolders walks the whole path again from the root. Segments that
                    // already exist are reused and only the missing ones are created, so a partly
                    // existing path is completed rather than duplicated.
                    targetfolderid = CreateFolders(Folderpath, FolderType, TargetService, sourceostpath, conntype);

                    LogManager.Logs("Folder created successfully");
                    return targetfolderid;

                }
                else
                {
                    return targetfolderid;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs("Exception in Check_createFolder: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Resolves a backslash-separated path to a FolderId one level at a time. Segment 0 is
        /// skipped and the walk starts at the root that conntype picks. For example,
        /// "Top\Inbox\Projects" looks up "Inbox" under the root and then "Projects" under Inbox. A
        /// path with no backslash returns the root itself. The first segment that cannot be found
        /// gives null.
        /// </summary>
        public FolderId GetFolderIdByPath(ExchangeService service, string folderPath, string sourceostpath, int conntype)
        {
            try
            {
                if (service == null)
                {
                    LogManager.Logs("Invalid service recreating service");
                    service = RecreateService(sourceostpath);
                }
                else
                {
                    LogManager.Logs("Service valid");
                }
                // Split the folder path by backslash
                string[] folderNames = folderPath.Split('\\');
                FolderId parentFolderId = null;
                // conntype 1 means the mailbox message root, 2 the archive root and 3 the public
                // folders root. Any other value falls back to the mailbox root.
                if (conntype == 1)
                {
                    // Start from the root folder
                    parentFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot);

                }
                else if (conntype == 2)
                {
                    // Start from the archive root folder
                    parentFolderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);

                }
                else if (conntype == 3)
                {
                    // Start from the public folders root
                    parentFolderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                }
                else
                {
                    // Start from the root folder
                    parentFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                }


                // An empty segment, such as one left by a trailing or doubled backslash, is
                // searched for as a folder with an empty display name.
                for (int i = 1; i < folderNames.Length; i++)
                {
                    parentFolderId = FindFolderByName(service, parentFolderId, folderNames[i], sourceostpath);
                    if (parentFolderId == null)
                    {
                        Console.WriteLine($"Folder '{folderNames[i]}' not found.");
                        return null;
                    }
                }

                return parentFolderId;
            }
            catch (Exception ex)
            {
                LogManager.Logs("Exception in GetFolderIdByPath: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Looks among the direct children of parentFolderId (the FolderView traversal defaults to
        /// shallow) for a folder whose display name equals folderName. The view is limited to one
        /// result, so when names repeat, the first folder the server returns wins. Any exception
        /// gives null, so to callers a failure looks the same as "not found".
        /// </summary>
        private FolderId FindFolderByName(ExchangeService service, FolderId parentFolderId, string folderName, string sourceostpath)
        {
            try
            {
                if (service == null)
                {
                    LogManager.Logs("Invalid service recreating service");
                    service = RecreateService(sourceostpath);
                }
                else
                {
                    LogManager.Logs("Service valid");
                }
                FolderView view = new FolderView(1) { PropertySet = new PropertySet(BasePropertySet.IdOnly, FolderSchema.DisplayName) };
                SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folderName);

                FindFoldersResults findFoldersResults = service.FindFolders(parentFolderId, searchFilter, view);

                if (findFoldersResults.Folders.Count > 0)
                {
                    return findFoldersResults.Folders[0].Id;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }





        /// <summary>
        /// Walks the same segments as GetFolderIdByPath from the same conntype root, passing each
        /// one to EnsureFolder, which finds or creates it. The ID of the last segment is returned,
        /// or null as soon as one segment fails. DestinationMail is not used here.
        /// </summary>
        public FolderId CreateFolders(string folderPath, string FolderType, ExchangeService TargetService, string sourceostpath, int conntype, string DestinationMail = "")
        {
            // flag always starts at 0 for every segment, so each EnsureFolder call below gets its
            // own single retry.
            int flag = 0;
            try
            {
                LogManager.Logs("Inside Create folder");
                string[] folderNames = folderPath.Split('\\');

                if (TargetService == null)
                {
                    LogManager.Logs("Invalid Service recreating service");
                    TargetService = RecreateService(sourceostpath);
                }
                else
                {
                    LogManager.Logs("Service valid");
                }
                LogManager.Logs("fetching root folder ID start");
                FolderId parentFolderId = null;
                if (conntype == 1)
                {
                    // Start from the root folder
                    parentFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot);

                }
                else if (conntype == 2)
                {
                    // Start from the archive root folder
                    parentFolderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);

                }
                else if (conntype == 3)
                {
                    // Start from the public folders root
                    parentFolderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                }
                else
                {
                    // Start from the root folder
                    parentFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                }
                LogManager.Logs("fetching root folder ID end , parentid : " + parentFolderId.ToString());

                if (parentFolderId == null)
                {
                    LogManager.Logs("parent folder id = null");
                }
                if (TargetService == null)
                {
                    LogManager.Logs("service ==null");
                }
                if (TargetService != null)
                {
                    LogManager.Logs(TargetService.Url.ToString());
                }


                for (int i = 1; i < folderNames.Length; i++)
                {
                    LogManager.Logs("Checking folder: " + folderNames[i]);
                    parentFolderId = EnsureFolder(parentFolderId, folderNames[i], FolderType, TargetService, flag, sourceostpath);

                    if (parentFolderId == null)
                    {
                        LogManager.Logs("Failed to create or find folder: " + folderNames[i]);
                        return null;
                    }
                }

                return parentFolderId;
            }
            catch (Exception ex)
            {
                LogManager.Logs("Exception in CreateFolders: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Finds a child folder by display name under parentFolderId and creates it when it is
        /// missing. The first matching child's ID is returned, otherwise the new folder's ID. Each
        /// call waits one second before searching, so a four-segment path takes at least four
        /// seconds.
        /// </summary>
        public FolderId EnsureFolder(FolderId parentFolderId, string folderName, string FolderType, ExchangeService TargetService, int flag, string sourceostpath)
        {
            try
            {
                if (TargetService == null)
                {
                    LogManager.Logs("Invalid Service recreating service");
                    TargetService = RecreateService(sourceostpath);
                }
                
                else
                {
                    LogManager.Logs("Service valid");
                }
                // flag is a value parameter. A first call receives 0 and counts it up to 1, which
                // allows one retry from the catch block. The retry passes 1, which becomes 2, so a
                // second failure returns null.
                flag++;
                LogManager.Logs("Inside EnsureFolder, folder name: " + folderName);
                LogManager.Logs("Parent folder ID: " + parentFolderId?.ToString());
                LogManager.Logs("Folder type : " + FolderType);
                System.Threading.Thread.Sleep(1000);
                FolderView view = new FolderView(1);
                LogManager.Logs("Creating search filter start");
                SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folderName);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly, FolderSchema.DisplayName);
                if (TargetService != null)
                {
                    LogManager.Logs(TargetService.Url.ToString());
                    LogManager.Logs("starting find folder results");
                    FindFoldersResults findFoldersResults = TargetService.FindFolders(parentFolderId, searchFilter, view);

                    LogManager.Logs("starting find folder results");
                    LogManager.Logs("FindFolders returned: " + findFoldersResults.Folders.Count.ToString() + " folders");


                    if (findFoldersResults.Folders.Count > 0)
                    {
                        LogManager.Logs("Folder exists, returning ID");
                        return findFoldersResults.Folders[0].Id;
                    }

                    LogManager.Logs("Folder not found, creating folder: " + folderName + " folder type is : " + FolderType);

                    // Item classes (IPM.*) and the source's folder classes (IPF.*) are mapped to
                    // folder classes. Anything not recognised, including an empty value, becomes a
                    // mail folder.
                    if (FolderType == "IPM.Note")
                    {
                        FolderType = "IPF.Note";
                    }
                    else if (FolderType == "IPM.Appointment" || FolderType == "IPF.Appointment")
                    {
                        FolderType = "IPF.Appointment";
                    }
                    else if (FolderType == "IPM.Contact" || FolderType == "IPF.Contact")
                    {
                        FolderType = "IPF.Contact";
                    }
                    else if (FolderType == "IPM.Task" || FolderType == "IPF.Task")
                    {
                        FolderType = "IPF.Task";
                    }
                    else if (FolderType == "IPM.StickyNote" || FolderType == "IPF.StickyNote")
                    {
                        FolderType = "IPF.StickyNote";
                    }
                    else if (FolderType == "IPM.Activity" || FolderType == "IPF.Journal")
                    {
                        FolderType = "IPF.Activity";
                    }
                    else
                    {
                        FolderType = "IPF.Note";
                    }
                    Folder folder = new Folder(TargetService);
                    folder.DisplayName = folderName;
                    folder.FolderClass = FolderType;


                    // Save places the new folder under parentFolderId. Afterwards folder.Id holds
                    // the server-assigned ID, and that ID becomes the parent for the next segment
                    // in CreateFolders.
                    folder.Save(parentFolderId);
                    LogManager.Logs("Folder created, ID: " + folder.Id?.ToString());
                    if (folder.Id == null)
                    {
                        LogManager.Logs("Folder creation failed, ID not set");
                        return null;
                    }
                    return folder.Id;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logs("Exception in EnsureFolder : " + ex.Message);
                // A 401 rebuilds the service and waits 3 seconds, and a busy server waits 15
                // seconds, before the single retry. These checks match message prefixes, so a
                // reworded server message falls into the plain retry with no wait.
                if (ex.Message.StartsWith("The request failed. The remote server returned an error: (401) Unauthorized"))

                {
                    TargetService = RecreateService(sourceostpath);
                    Thread.Sleep(3000);

                }
                else if (ex.Message.StartsWith("The server cannot service this request right now. Try again later."))

                {
                    Thread.Sleep(15000);
                }
                TargetService.TraceEnabled = true;
                TargetService.TraceFlags = TraceFlags.All;
                if (flag == 1)
                {
                    // The retry gets the possibly rebuilt service, and FolderType has already been
                    // mapped to a folder class at this point, so the mapping gives the same result
                    // again.
                    return EnsureFolder(parentFolderId, folderName, FolderType, TargetService, flag, sourceostpath);
                }
                else
                {
                    return null;
                }


            }
        }



        /// <summary>
        /// Saves raw MIME bytes as a message in the folder stored for (ostpath, Folderpath) in
        /// ostData. It returns true only after a successful Save, and false when the folder is
        /// unknown, the bytes are empty or every retry fails. MessageType is matched in lowercase
        /// to choose a meeting item class. Any other value saves the item as "IPM.Note".
        /// </summary>
        public bool SendEmlEmail(byte[] mimeContentBytes, string DestinationMail, string Folderpath, ExchangeService TargetService, string ostpath, string MessageType = "")
        {
            LogManager.Logs("Inside SendEmlEmail");
            if (TargetService == null)
            {
                LogManager.Logs("Not Migrate Item service null");
                TargetService = RecreateService(ostpath);
            }
            LogManager.Logs("Destination mail is : " + DestinationMail);

            EmailMessage message = new EmailMessage(TargetService);
            FolderId targetfolderid = null;

            try
            {
                // Every call waits before working: 100 ms when jobform.Exconn is true, otherwise
                // 200 ms.
                if (jobform.Exconn == true)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    Thread.Sleep(200);
                }
                TargetService.TraceEnabled = true;
                TargetService.TraceFlags = TraceFlags.All;
                LogManager.Logs("Saving mails to primary mailbox Root");

                // Folder IDs come only from ostData and no server lookup is made here. A path with
                // no stored ID leaves targetfolderid null, and the method returns false below.
                // Matching is exact and case-sensitive.
                foreach (var kvp in ostData)
                {
                    if (kvp.Key == ostpath)
                    {
                        foreach (var fdata in kvp.Value)
                        {
                            if (Folderpath.Equals(fdata.FolderPath))
                            {
                                targetfolderid = fdata.FolderId;
                                LogManager.Logs("Target folder id : " + targetfolderid.ToString());
                                break;
                            }

                        }
                    }
                }
                try
                {

                    // The empty-content check comes after the folder lookup, so empty input still
                    // goes through the ostData scan first.
                    if (mimeContentBytes == null || mimeContentBytes.Length == 0)
                    {
                        LogManager.Logs("Invalid or empty EML data.");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Logs("Error reading EML file: " + ex.Message);
                    return false;
                }



                // The bytes are handed over unchanged, with "UTF-8" as the charset label for the
                // MIME content.
                MimeContent mimeContent = new MimeContent("UTF-8", mimeContentBytes);
                LogManager.Logs("File content read in mime content");

                message.MimeContent = mimeContent;
                if (MessageType == "ipm.schedule.meeting.request")
                {
                    message.ItemClass = "IPM.Schedule.Meeting.Request";
                }
                else if (MessageType == "ipm.schedule.meeting.resp.pos")
                {
                    message.ItemClass = "IPM.Schedule.Meeting.Resp.Pos";
                }
                else if (MessageType == "ipm.schedule.meeting.canceled")
                {
                    message.ItemClass = "IPM.Schedule.Meeting.Canceled";
                }
                else if (MessageType == "ipm.schedule.meeting.resp.neg")
                {
                    message.ItemClass = "IPM.Schedule.Meeting.Resp.Neg";
                }
                else if (MessageType == "ipm.schedule.meeting.resp.tent")
                {
                    message.ItemClass = "IPM.Schedule.Meeting.Resp.Tent";
                }
                else
                {
                    message.ItemClass = "IPM.Note";
                }
                LogManager.Logs("Item class : " + message.ItemClass);

                // The extended MAPI property 0x0E07 is set to 1 before every save. The fallback
                // saves in the catch block reuse the same message object, so they keep it too.
                var messageFlag = new ExtendedPropertyDefinition(0x0E07, MapiPropertyType.Integer);
                message.SetExtendedProperty(messageFlag, 1);



                if (targetfolderid != null)
                {
                    LogManager.Logs("saving EMl file to the target folder");
                    if (TargetService == null)
                    {
                        LogManager.Logs("Service null normal");
                    }
                    message.Save(targetfolderid);
                    LogManager.Logs(string.Format("MimeContent Length  : {0}", mimeContentBytes.Length));
                    LogManager.Logs("Now deleting the EML file");
                    LogManager.Logs("Eml File deleted sucessfully");
                    LogManager.Logs("Mail saved returing true");
                    return true;
                }
                else
                {

                    LogManager.Logs("mail not saved");
                    return false;
                }

            }
            catch (Exception ex)
            {

                // message is created before the try block, so this branch handles every exception.
                // For a 401 or a busy server it waits and then falls through to the plain-note
                // retry below. For an unavailable mailbox database it retries once with the
                // original item class and returns from inside that branch.
                if (message != null)
                {
                    // On 401 the service is rebuilt. The message stays bound to the service it was
                    // constructed with, so that service takes the rebuilt one's credentials for the
                    // save further down.
                    if (ex.Message.Contains("(401) Unauthorized"))
                    {
                        System.Threading.Thread.Sleep(5000);

                        TargetService.Credentials = RecreateService(ostpath).Credentials;
                        System.Threading.Thread.Sleep(3000);
                    }
                    else if (ex.Message.Contains("The server cannot service this request right now. Try again later."))
                    {
                        Thread.Sleep(15000);
                    }
                    else if (ex.Message.Contains("The mailbox database is temporarily unavailable"))
                    {
                        LogManager.Logs("Mailbox DB unavailable. Recreating service and retrying...");

                        // Only the credentials are copied from a newly built service into the
                        // existing one, because message stays bound to the service instance it was
                        // created with.
                        TargetService.Credentials = RecreateService(ostpath).Credentials;

                        try
                        {
                            message.Save(targetfolderid); // Retry saving after service recreation
                            LogManager.Logs("Mail saved successfully after recreating service.");
                            return true;
                        }
                        catch (Exception retryEx)
                        {
                            LogManager.Logs("Retry after recreating service failed: " + retryEx.Message);
                            Thread.Sleep(5000);
                            return false;
                        }
                    }
                    TargetService.TraceEnabled = true;
                    TargetService.TraceFlags = TraceFlags.All;

                    // The fallback forces the item class to "IPM.Note", so a meeting request,
                    // response or cancellation that fails to save is kept as a plain message. If
                    // that save also fails, the method waits 10 seconds and returns false.
                    try
                    {
                        LogManager.Logs("Itemclass:  " + message.ItemClass.ToString());
                        message.ItemClass = "IPM.Note";
                        if (TargetService == null)
                        {
                            LogManager.Logs("Service null catch");
                        }
                        message.Save(targetfolderid);
                        LogManager.Logs("Mail saved returing true");
                        LogManager.Logs("Now deleting the EML file");
                        LogManager.Logs("Eml File deleted sucessfully");
                        return true;
                    }
                    catch (Exception calex)
                    {
                        System.Threading.Thread.Sleep(10000);
                        LogManager.Logs("Exception in saving mail using other method : " + calex.Message);
                        return false;
                    }

                }
                else if (message != null)
                {
                    if (message.ItemClass == "IPM.Schedule.Meeting.Request" || message.ItemClass == "IPM.Schedule.Meeting.Resp.Pos" || message.ItemClass == "IPM.Schedule.Meeting.Canceled" || message.ItemClass == "IPM.Schedule.Meeting.Resp.Neg" || message.ItemClass == "IPM.Schedule.Meeting.Resp.Tent")
                    {
                        try
                        {
                            LogManager.Logs("Exception in sending mail using calender type mails now saving it using other method : Exception : " + ex.Message);
                            message.ItemClass = "IPM.Note";
                            message.Save(targetfolderid);
                            LogManager.Logs("Eml File deleted sucessfully");
                            LogManager.Logs("Mail saved returing true");
                            LogManager.Logs("Now deleting the EML file");
                            LogManager.Logs("Eml File deleted sucessfully");
                            return true;
                        }
                        catch (Exception calex)
                        {
                            LogManager.Logs("Exception in saving mail using other method : " + calex.Message);
                            return false;
                        }

                    }
                }
                // Reached only when neither fallback above returned.
                LogManager.Logs("Inside catch block mail not sent returning false " + ex.Message);
                return false;
            }

        }
    }
}
