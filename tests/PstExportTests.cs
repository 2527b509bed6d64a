using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using Xunit;

namespace QuavaVex.Tests
{
    /// <summary>
    /// The PST export of an Outlook store (Form1.MailboxMigration OstToPSTMigration, Form1.PstFolderWalk ProcessFolder, Form1.FoldersAndMail
    /// GetTotalItemCount) on the stand-in's sample store.
    /// </summary>
    public class PstExportTests : IDisposable
    {
        readonly GlobalApp.structjob savedThread = GlobalApp.mThreadJob, savedCurrent = GlobalApp.mCurrentJob;
        static string Sample => Path.Combine(Workspace.Dir, "sample.ost");

        public PstExportTests()
        {
            Workspace.Fresh();
            // A job as the wizard saves it with every item type, every folder and all dates.
            GlobalApp.mThreadJob = GlobalApp.mCurrentJob = new GlobalApp.structjob
            {
                job_name = "PstJob", DateFilter = 1, EmailFilter = 1, ContactFilter = 1, CalenderFilter = 1, TaskFilter = 1,
                NotesFilter = 1, JournalFilter = 1, JunkEmailFilter = 1, DeletedFilter = 1, DraftFilter = 1
            };
        }

        public void Dispose()
        {
            GlobalApp.mThreadJob = savedThread;
            GlobalApp.mCurrentJob = savedCurrent;
            GlobalApp.FolderMap.Clear();
        }

        [Fact]
        public void TotalItemCountMapsEachMailboxFolderWithItsCountAndLeavesOutSystemFolders()
        {
            using (var form = new Form1())
            using (var ost = PersonalStorage.FromFile(Sample, false))
            {
                Assert.Equal(11, Priv.Call(form, "GetTotalItemCount", ost.RootFolder, GlobalApp.FolderMap));
                var counts = GlobalApp.FolderMap.Values.ToDictionary(v => v.DisplayName, v => v.TotalItems);
                var expected = new Dictionary<string, int>
                {
                    ["Inbox"] = 3, ["Projects"] = 1, ["Sent Items"] = 1, ["Calendar"] = 1, ["Contacts"] = 2,
                    ["Tasks"] = 1, ["Notes"] = 1, ["Journal"] = 1, ["Deleted Items"] = 0, ["Outbox"] = 0
                };
                Assert.All(expected, e => Assert.Equal(e.Value, counts[e.Key]));
                Assert.All(new[] { "IPM_SUBTREE", "Finder", "Common Views", "Deferred Action" }, n => Assert.False(counts.ContainsKey(n), n));
            }
        }

        [Fact]
        public void PstExportWritesAStoreThatReadsBackWithTheSameItemsAndCounts()
        {
            using (var form = new Form1())
            {
                string dest = Path.Combine(Workspace.NewFolder("pst"), "out.pst");
                var row = Export(form, Sample, dest);

                Assert.Equal((11, 11, 0, 0), (row.TotalItems, row.MigratedItems, row.FilteredItems, row.FailedItems));
                Assert.Equal(3, row.FolderItemCounts["Inbox"].MigratedItems);
                Assert.Equal(1, row.FolderItemCounts["Inbox\\Projects"].MigratedItems);

                var back = ReadBack(dest);
                Assert.Equal(new[] { "Quarterly report", "Lunch on Friday?", "Grüße aus München" }, Subjects(back, "Inbox"));
                Assert.Equal(new[] { "Project Falcon kickoff" }, Subjects(back, "Inbox\\Projects"));
                Assert.Equal(new[] { "RE: Lunch on Friday?" }, Subjects(back, "Sent Items"));
                Assert.Equal(new[] { "Maria Lopez", "Sam Lee" }, Subjects(back, "Contacts"));
                Assert.Equal(11, back.Values.Sum(v => v.Count));
                Assert.DoesNotContain(back.Keys, k => k.Contains("IPM_SUBTREE") || k.Contains("Root - Mailbox") || k == "Finder");

                var classes = new[] { ("Calendar", "IPM.Appointment"), ("Contacts", "IPM.Contact"), ("Tasks", "IPM.Task"), ("Notes", "IPM.StickyNote"), ("Journal", "IPM.Activity") };
                Assert.All(classes, c => Assert.All(back[c.Item1], m => Assert.Equal(c.Item2, m.MessageClass)));
                var contact = (MapiContact)back["Contacts"][0].ToMapiMessageItem();
                Assert.Equal(("Maria", "Lopez", "Example Corp"), (contact.NameInfo.GivenName, contact.NameInfo.Surname, contact.ProfessionalInfo.CompanyName));
                var meeting = (MapiCalendar)back["Calendar"][0].ToMapiMessageItem();
                Assert.Equal("Room 4.12", meeting.Location);
                Assert.Equal(TimeSpan.FromMinutes(15), meeting.EndDate - meeting.StartDate);
                Assert.IsType<MapiCalendarDailyRecurrencePattern>(meeting.Recurrence.RecurrencePattern);
            }
        }

        [Theory]
        [InlineData(2, "Project Falcon kickoff")]                                                        // before the start
        [InlineData(3, "Quarterly report|Lunch on Friday?|Grüße aus München|RE: Lunch on Friday?")]       // after the start
        [InlineData(4, "Quarterly report|Lunch on Friday?|RE: Lunch on Friday?")]                         // from start to end
        public void DateFilterCopiesOnlyTheMailsOfItsRangeAndCountsTheRestAsFiltered(byte filter, string kept)
        {
            GlobalApp.mThreadJob.DateFilter = filter;
            GlobalApp.mThreadJob.StartDate = new DateTime(2024, 10, 2);
            GlobalApp.mThreadJob.EndDate = new DateTime(2024, 10, 4);
            using (var form = new Form1())
            {
                string dest = Path.Combine(Workspace.NewFolder("date"), "out.pst");
                var row = Export(form, Sample, dest);

                var back = ReadBack(dest);
                var mails = new[] { "Inbox", "Inbox\\Projects", "Sent Items" }.SelectMany(f => Subjects(back, f));
                Assert.Equal(kept.Split('|'), mails);
                int filtered = 5 - kept.Split('|').Length;
                Assert.Equal((11, 11 - filtered, filtered, 0), (row.TotalItems, row.MigratedItems, row.FilteredItems, row.FailedItems));
                // Only mail is dated: the appointment, contacts, task, note and journal entry are all copied.
                Assert.Equal(6, back.Where(f => !f.Key.StartsWith("Inbox") && f.Key != "Sent Items").Sum(f => f.Value.Count));
            }
        }

        [Fact]
        public void ExcludedItemTypesAreLeftOutAndCountedAsFiltered()
        {
            GlobalApp.mThreadJob.EmailFilter = 0;
            GlobalApp.mThreadJob.ContactFilter = 0;
            using (var form = new Form1())
            {
                string dest = Path.Combine(Workspace.NewFolder("types"), "out.pst");
                var row = Export(form, Sample, dest);

                Assert.Equal((11, 4, 7, 0), (row.TotalItems, row.MigratedItems, row.FilteredItems, row.FailedItems));
                Assert.Equal(3, row.FolderItemCounts["Inbox"].FilteredItems);
                var back = ReadBack(dest);
                Assert.All(new[] { "Inbox", "Inbox\\Projects", "Sent Items", "Contacts" }, f => Assert.Empty(back[f]));
                Assert.All(new[] { "Calendar", "Tasks", "Notes", "Journal" }, f => Assert.Single(back[f]));
            }
        }

        [Fact]
        public void SuggestedContactsAreNeitherCountedNorCopied()
        {
            string dir = Workspace.NewFolder("suggested"), src = Path.Combine(dir, "src.ost"), dest = Path.Combine(dir, "out.pst");
            using (var sample = PersonalStorage.FromFile(Sample, false))
            using (var store = PersonalStorage.Create(src, FileFormatVersion.Unicode))
            {
                var contacts = sample.RootFolder.GetSubFolders()[0].GetSubFolders().First(f => f.DisplayName == "Contacts");
                var contact = sample.ExtractMessage(contacts.GetContents()[0]);
                store.RootFolder.AddSubFolder("Contacts", "IPF.Contact").AddMessage(contact);
                store.RootFolder.AddSubFolder("Suggested Contacts", "IPF.Contact").AddMessage(contact);
            }
            using (var form = new Form1())
            {
                var row = Export(form, src, dest);

                Assert.Equal((1, 1, 0), (row.TotalItems, row.MigratedItems, row.FilteredItems));
                var back = ReadBack(dest);
                Assert.Single(back["Contacts"]);
                Assert.False(back.ContainsKey("Suggested Contacts"));
            }
        }

        [Fact]
        public void AutoSplitContinuesInNumberedFilesWithEveryItemOnceAndOnlyWhenTheJobAsksForIt()
        {
            Workspace.Fresh();
            // A store in the stand-in's format whose sub-folder Inbox\Big passes the 500th mail,
            // with a folder after it: "Folder/n" is the subject of each mail.
            string dir = Workspace.NewFolder("split"), src = Path.Combine(dir, "big.ost");
            var lines = new List<string> { "{\"store\":\"QuavaVex stand-in PST\",\"version\":1,\"formatVersion\":\"Unicode\"}" };
            var expected = new List<string>();
            void Folder(string id, string parent, string name, int mails)
            {
                lines.Add(new Newtonsoft.Json.Linq.JObject { ["type"] = "folder", ["entryId"] = id, ["parentId"] = parent, ["displayName"] = name, ["containerClass"] = name == "" ? "" : "IPF.Note" }.ToString(Newtonsoft.Json.Formatting.None));
                for (int i = 0; i < mails; i++)
                {
                    expected.Add(name + "/" + i);
                    lines.Add(new Newtonsoft.Json.Linq.JObject { ["type"] = "message", ["entryId"] = id + i, ["folderId"] = id, ["subject"] = name + "/" + i }.ToString(Newtonsoft.Json.Formatting.None));
                }
            }
            Folder("root", null, "", 0);
            Folder("inbox", "root", "Inbox", 2);
            Folder("big", "inbox", "Big", 600);
            Folder("sent", "root", "Sent Items", 3);
            File.WriteAllLines(src, lines);

            List<string> Written(string name) => Directory.GetFiles(dir, name + "*.pst").Select(Path.GetFileName).OrderBy(f => f).ToList();
            List<string> Items(string name) => Written(name).SelectMany(f =>
            {
                var store = ReadBack(Path.Combine(dir, f));
                return store.Keys.SelectMany(k => Subjects(store, k));
            }).OrderBy(x => x).ToList();

            // Jobs made in one run of the wizard, "Auto split PST" ticked and then left unticked;
            // Start hands the job to the workers.
            using (var form = Jobs.Open())
            {
                WizardTests.MakePstJob(form, "Split", src, dir, autoSplit: true);
                GlobalApp.mThreadJob = GlobalApp.mCurrentJob;
                // A second source of the same window numbers its files from 1 again.
                foreach (var name in new[] { "first", "second" })
                {
                    var row = Export(form, src, Path.Combine(dir, name + ".pst"), 4096);
                    Assert.Equal((605, 605, 0), (row.TotalItems, row.MigratedItems, row.FailedItems));
                    Assert.Equal(new[] { name + ".pst", name + "_1.pst" }, Written(name));
                    Assert.Equal(expected.OrderBy(x => x), Items(name));
                }

                WizardTests.MakePstJob(form, "Whole", src, dir);
                GlobalApp.mThreadJob = GlobalApp.mCurrentJob;
                Export(form, src, Path.Combine(dir, "whole.pst"), 4096);
                Assert.Equal(new[] { "whole.pst" }, Written("whole"));
                Assert.Equal(expected.OrderBy(x => x), Items("whole"));
            }

            // After a restart the first job is picked on opening; a new job left unticked is stored without.
            using (var form = Jobs.Open())
            {
                Assert.Equal(1, GlobalApp.mCurrentJob.AutoSplit);
                WizardTests.MakePstJob(form, "After", src, dir);
            }
            Assert.Equal(new[] { "1", "0", "0" }, new[] { "Split", "Whole", "After" }.SelectMany(j => Jobs.Rows("SELECT AutoSplit FROM JobDetails WHERE jobinfo = @j", j)));
        }

        [Fact]
        public void AFolderThatFailsCountsItsItemsAsFailedAndItsSubfoldersStillFollow()
        {
            using (var form = new Form1())
            {
                // A folder stands where the file of the job's folder table goes, so each folder fails.
                string table = (string)Priv.Call(form, "GetDatabasePathForFile", Sample);
                Directory.CreateDirectory(table);
                try
                {
                    var row = Export(form, Sample, Path.Combine(Workspace.NewFolder("failing"), "out.pst"));

                    Assert.Equal((11, 0, 11), (row.TotalItems, row.MigratedItems, row.FailedItems));
                    Assert.Equal((3, 1), (row.FolderItemCounts["Inbox"].FailedItems, row.FolderItemCounts["Inbox\\Projects"].FailedItems));
                    Assert.NotEmpty(row.FolderItemCounts["Inbox"].FailedReason);
                }
                finally { Directory.Delete(table); }

                // A table file left empty, as opening it before it was made leaves it, is made again.
                File.WriteAllBytes(table, new byte[0]);
                Export(form, Sample, Path.Combine(Workspace.NewFolder("emptytable"), "out.pst"));
                Assert.Contains("Inbox\\Projects", Priv.Get<DatabaseClass>(form, "nDatabaseClass").GetFolders(table, Sample).Select(r => r.FolderPath));
            }
        }

        [Fact]
        public void MissingSourceFileIsReportedAndNothingIsWritten()
        {
            string dir = Workspace.NewFolder("missing");
            var mapping = new JobForm.MailboxMappingRow { SourceFilePath = Path.Combine(dir, "gone.ost"), DestinationPath = Path.Combine(dir, "out.pst"), MailboxType = "PST" };
            using (var form = new Form1())
            {
                // Mono's message box draws its text itself; the text is its msgbox_text field.
                var texts = new List<string>();
                Ui.Answering(() => form.OstToPSTMigration(mapping), f => { texts.Add(Priv.Get<string>(f, "msgbox_text")); return DialogResult.OK; });

                Assert.Equal(new[] { "Error: OST file not found." }, texts);
                Assert.Empty(Directory.GetFiles(dir));
            }
        }

        [Fact]
        public void RefusedLicenceLeavesTheDestinationUnwritten()
        {
            string dest = Path.Combine(Workspace.NewFolder("licence"), "out.pst");
            var mapping = new JobForm.MailboxMappingRow { SourceFilePath = Sample, DestinationPath = dest, MailboxType = "PST", mailboxGuid = Guid.NewGuid().ToString() };
            using (var form = new Form1())
            {
                var rows = Priv.Get<Dictionary<string, RowMigrationInfo>>(form, "rowStatus");
                rows[Sample] = new RowMigrationInfo { SourceFilePath = Sample };
                Ui.Answering(() => form.OstToPSTMigration(mapping), f => DialogResult.OK);

                Assert.False(File.Exists(dest));
                Assert.Equal((11, 0), (rows[Sample].TotalItems, rows[Sample].MigratedItems));
            }
        }

        /// <summary>
        /// OstToPSTMigration's steps past its licence gate: the row entry the worker thread makes, the
        /// item count, the cloud data, the new store with its base folders, then ProcessFolder for each
        /// folder under the source root, with the store, its path, the file counter and size limit
        /// passed on by ref.
        /// </summary>
        internal static RowMigrationInfo Export(Form1 form, string src, string dest, long limit = 48318382080L)
        {
            var rows = Priv.Get<Dictionary<string, RowMigrationInfo>>(form, "rowStatus");
            rows[src] = new RowMigrationInfo { SourceFilePath = src };
            using (var ost = PersonalStorage.FromFile(src, false))
            {
                rows[src].TotalItems = (int)Priv.Call(form, "GetTotalItemCount", ost.RootFolder, GlobalApp.FolderMap);
                var cloud = new GlobalApp.structCloudData { sourceFilePath = src, targetMailboxType = "PST", sJobName = "PstJob", targetEmail = dest };
                var pst = PersonalStorage.Create(dest, FileFormatVersion.Unicode);
                Priv.Call(form, "CreateBaseFolders", pst);
                object counter = 0, size = limit, path = dest;
                foreach (var folder in ost.RootFolder.GetSubFolders())
                {
                    var args = new object[] { folder, pst.RootFolder, pst, ost, src, path, Path.GetDirectoryName(dest), Path.GetFileNameWithoutExtension(dest), counter, size, cloud };
                    Priv.Call(form, "ProcessFolder", args);
                    pst = (PersonalStorage)args[2]; path = args[5]; counter = args[8]; size = args[9];
                }
                pst.Dispose();
            }
            return rows[src];
        }

        /// <summary>The written store as FromFile reads it: each folder's path below the root, with its items.</summary>
        internal static Dictionary<string, List<MapiMessage>> ReadBack(string path)
        {
            var folders = new Dictionary<string, List<MapiMessage>>();
            using (var pst = PersonalStorage.FromFile(path, false))
            {
                void Walk(FolderInfo f)
                {
                    foreach (var sub in f.GetSubFolders())
                    {
                        folders.Add(sub.RetrieveFullPath().TrimStart('\\'), sub.GetContents().Select(pst.ExtractMessage).ToList());
                        Walk(sub);
                    }
                }
                Walk(pst.RootFolder);
            }
            return folders;
        }

        /// <summary>The items' subjects as a reader of the .eml that ToMailMessage writes sees them.</summary>
        internal static IEnumerable<string> Subjects(Dictionary<string, List<MapiMessage>> store, string folder)
            => store[folder].Select(m =>
            {
                var eml = new MemoryStream();
                m.ToMailMessage(new MailConversionOptions()).Save(eml, Aspose.Email.SaveOptions.DefaultEml);
                eml.Position = 0;
                return MimeKit.MimeMessage.Load(eml).Subject;
            }).ToList();
    }
}
