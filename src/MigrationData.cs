using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace QuavaVex
{
    /// <summary>The running counts of one source file of a job, with the counts of each of its folders.</summary>
    public class RowMigrationInfo
    {
        public string SourceFilePath { get; set; }
        public int TotalItems { get; set; }
        public int MigratedItems { get; set; }
        public int FailedItems { get; set; }
        public int FilteredItems { get; set; }
        public int AlreadyMigrated { get; set; }
        /// <summary>Keyed by the folder path below the store root, e.g. "Inbox\Sub".</summary>
        public Dictionary<string, FolderProgress> FolderItemCounts { get; } = new Dictionary<string, FolderProgress>();
    }

    /// <summary>The counts of one source folder, and the last error met in it.</summary>
    public class FolderProgress
    {
        public int TotalItems { get; set; }
        public int MigratedItems { get; set; }
        public int FailedItems { get; set; }
        public int FilteredItems { get; set; }
        public int AlreadyItems { get; set; }
        public string FailedReason { get; set; } = "";
    }

    /// <summary>A target folder path and the id of the target folder made or found for it.</summary>
    public class FolderInfoData
    {
        public string FolderPath { get; set; }
        public FolderId FolderId { get; set; }
    }

    /// <summary>
    /// Display names of the folders whose own items are neither counted nor migrated: the folders
    /// the migration skips ("Suggested Contacts", "RSS", "LinkedIn Folders") and the store's system
    /// and search folders beside the mailbox tree. Names a user folder may well carry (Views,
    /// Schedule, ...) are left out. Their subfolders are still walked.
    /// </summary>
    public static class SystemFolders
    {
        private static readonly HashSet<string> names = new HashSet<string>(StringComparer.Ordinal)
        {
            "Suggested Contacts", "RSS", "LinkedIn Folders",
            "IPM_SUBTREE", "Finder", "Common Views", "Search Root", "Reminders", "To-Do Search",
            "Tracked Mail Processing", "Deferred Action", "Spooler Queue", "Freebusy Data",
            "Recoverable Items", "Calendar Logging"
        };

        public static bool Contains(string displayName)
        {
            return displayName != null && names.Contains(displayName);
        }
    }
}
