/*
 * Tests of migration to an Exchange target, run against a server whose whole state is a folder
 * tree named by the QUAVAVEX_EWS_DATA environment variable: one directory per host, one per
 * mailbox, and an accounts.txt of address-and-password lines. Each test builds a Form1 with one
 * job and one mapping row through ExchangeJob, connects through Connection, and then either calls
 * the migration entry point or replays its copy steps with CopyPastTheGate. The results are read
 * back from the target mailbox's directories: folder.json holds a folder's metadata, other .json
 * files are items, and mail also leaves .eml files. The environment variable and the static
 * GlobalApp job fields are shared by all tests, so the constructor sets them for each test and
 * Dispose restores or clears them afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuavaVex.Tests
{
    /// <summary>
    /// The Exchange target: the wizard's Validate and mailbox list (through Connection, as the wizard calls it),
    /// and an Exchange row's copy into its target mailbox in the EWS stand-in (through Form1's own methods).
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        /// <summary>
        /// Only Admin gets a line in accounts.txt, so Target has a mailbox that the tests reach by
        /// impersonation only.
        /// </summary>
        const string Host = "mail.quava.test", Admin = "admin@quava.test", Pass = "Passw0rd!", Target = "target@quava.test";
        /// <summary>
        /// A new directory for each test instance, removed with everything under it in Dispose.
        /// </summary>
        readonly string data = Workspace.NewFolder("ews");
        /// <summary>
        /// Read before the constructor overwrites the variable, so Dispose can restore it; if it
        /// was unset this is null, and setting null removes the variable again.
        /// </summary>
        readonly string runData = Environment.GetEnvironmentVariable("QUAVAVEX_EWS_DATA");

        /// <summary>A fresh server: one host whose admin may sign in, with the admin's and the target's mailboxes,
        /// and another host with a mailbox of its own.</summary>
        public ExchangeTests()
        {
            Workspace.Fresh();
            // This is set before any test body runs, so every connection made in a test finds this
            // test's tree.
            Environment.SetEnvironmentVariable("QUAVAVEX_EWS_DATA", data);
            // A mailbox is a directory named by its address under its host; Mailbox() adds the
            // "root" directory below that.
            foreach (var box in new[] { Admin, Target }) Directory.CreateDirectory(Path.Combine(data, Host, box));
            // This holds one "address password" line; the 401 test rewrites it to change the
            // password after sign-in.
            File.WriteAllText(Path.Combine(data, Host, "accounts.txt"), Admin + " " + Pass + "\n");
            // The list test expects exactly Admin and Target, so this mailbox on another host must
            // never show up in Host's list.
            Directory.CreateDirectory(Path.Combine(data, "mail.other.test", "someone@other.test"));
        }

        /// <summary>
        /// xUnit calls this after each test, so the static state set here does not carry over into
        /// the next test.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("QUAVAVEX_EWS_DATA", runData);
            // GlobalApp fields are static; a job left behind would be picked up by the next test's
            // form.
            GlobalApp.mThreadJob = default;
            GlobalApp.mCurrentJob = default;
            // GetTotalItemCount fills FolderMap during CopyPastTheGate, so it is cleared here to
            // keep one test's folders out of the next.
            GlobalApp.FolderMap.Clear();
            Directory.Delete(data, true);
        }

        /// <summary>
        /// Target folders such as "Inbox" or "Inbox\Projects" are directories under this path.
        /// </summary>
        string Mailbox(string address) => Path.Combine(data, Host, address, "root");

        /// <summary>
        /// This lists item files directly in one folder, skipping folder.json metadata; a type
        /// compares the item's "Type" field, and a missing folder gives an empty list so the
        /// assertions report a count instead of throwing.
        /// </summary>
        static string[] Items(string folder, string type = null) => !Directory.Exists(folder) ? new string[0] :
            Directory.GetFiles(folder, "*.json", SearchOption.TopDirectoryOnly).Where(f => !f.EndsWith("folder.json"))
                .Where(f => type == null || (string)JObject.Parse(File.ReadAllText(f))["Type"] == type).ToArray();

        /// <summary>
        /// This counts item .json files in every subdirectory; the sample source "box" copies as 11
        /// of them.
        /// </summary>
        static int AllItems(string dir) => Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).Count(f => !f.EndsWith("folder.json"));

        /// <summary>
        /// With false the host is given; with true it is null, and the server is found from the
        /// admin's address.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ValidateSignsInByServerOrAutodiscoverAndStep5ListsThatHostsMailboxes(bool autodiscover)
        {
            // A new Connection here means the mailbox list comes from the sign-in made in this
            // same test.
            var connection = new Connection();
            // JobForm.StartProcessWithLoaderEx: ExConnection(1, autodiscover, email, password, out _, autodiscover ? null : ip).
            Assert.True(connection.ExConnection(1, autodiscover, Admin, Pass, out string reason, autodiscover ? null : Host), reason);
            // JobForm.LoadMailboxesToGrid (step 5) on the same connection.
            Assert.Equal(new[] { Admin, Target }, connection.AutoFetchExUsers().Select(a => a.Address));
        }

        /// <summary>
        /// The prefix tells which connection path failed; the server's 401 text follows it
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(false, "Manual connection failed: ")]
        [InlineData(true, "Auto connection failed: ")]
        public void ValidateRefusesAWrongPasswordWithTheServers401(bool autodiscover, string prefix)
        {
            var connection = new Connection();
            // "wrong" matches no line of accounts.txt.
            Assert.False(connection.ExConnection(1, autodiscover, Admin, "wrong", out string reason, autodiscover ? null : Host));
            Assert.Equal(prefix + "The request failed. The remote server returned an error: (401) Unauthorized.", reason);
        }

        /// <summary>The main window with one Exchange job and its row in the mapping grid, as Start hands it to the workers.</summary>
        static (Form1 form, JobForm.MailboxMappingRow row) ExchangeJob(string ost, string destination)
        {
            // Ui.Answering wraps Show as the helper requires; the grid and jobform read below
            // exist once this has run.
            var form = new Form1();
            Ui.Answering(() => form.Show());
            // The job as the wizard saves it (a box ticked = filter 1 = migrate that kind; DateFilter 1 = no date limit);
            // Start copies mCurrentJob into mThreadJob field by field.
            GlobalApp.mCurrentJob = new GlobalApp.structjob
            {
                job_name = "ExJob", JobGUID = Guid.NewGuid().ToString(), CurrentJobId = 1, targetType = "Exchange Server",
                ExEmail = Admin, EncryptPassEX = Pass, ExIP = Host, ConnType = "2", DateFilter = 1, EmailFilter = 1,
                ContactFilter = 1, CalenderFilter = 1, TaskFilter = 1, NotesFilter = 1, JournalFilter = 1, MaxConcourncey = 1
            };
            // The tests skip Start, so the worker's job is set here directly.
            GlobalApp.mThreadJob = GlobalApp.mCurrentJob;
            // mailboxGuid is fresh for each job and goes into the cloud data built in
            // CopyPastTheGate.
            var row = new JobForm.MailboxMappingRow
            {
                mJob_Name = "ExJob", SourceFilePath = ost, MailboxType = "Primary Mailbox", TargetMailbox = destination,
                ExportingTo = "Exchange", mailboxGuid = Guid.NewGuid().ToString()
            };
            // The form's private jobform holds the mapping list that the workers read rows from.
            var jobform = Priv.Get<JobForm>(form, "jobform");
            jobform.mappingList = new System.ComponentModel.BindingList<JobForm.MailboxMappingRow> { row };
            jobform.Exconn = true;   // as the worker sets it for an Exchange row
            // The grid row carries the source path in column 1 and the job name in column 14; the
            // tests read the outcome from column 13 and, in one test, column 5.
            var grid = Priv.Get<DataGridView>(form, "dataGridView1");
            int i = grid.Rows.Add();
            grid.Rows[i].Cells[1].Value = ost;
            grid.Rows[i].Cells[14].Value = "ExJob";
            return (form, row);
        }

        /// <summary>
        /// An empty status cell gives null instead of throwing.
        /// </summary>
        static string Status(Form1 form) => Priv.Get<DataGridView>(form, "dataGridView1").Rows[0].Cells[13].Value?.ToString();

        /// <summary>MigrateToExchange_M365 past its licence gate: the row's counts, FolderMap and total, the folder list
        /// and cloud data of this file, then ProcessEx_M365Folder for each folder under the store's root (or only
        /// for the mailbox folder named).</summary>
        static RowMigrationInfo CopyPastTheGate(Form1 form, ExchangeService service, JobForm.MailboxMappingRow row, string only = null)
        {
            string ost = row.SourceFilePath;
            var rows = Priv.Get<Dictionary<string, RowMigrationInfo>>(form, "rowStatus");
            // A new record on each call, so a second call counts from zero: after a full first run
            // the second shows 0 migrated and 11 already migrated.
            rows[ost] = new RowMigrationInfo { SourceFilePath = ost };   // as each worker registers its row
            var cloud = new GlobalApp.structCloudData
            {
                sourceFilePath = ost, targetMailboxType = "Exchange", iJobid = GlobalApp.mThreadJob.CurrentJobId,
                sJobGuid = GlobalApp.mThreadJob.JobGUID, sJobName = GlobalApp.mThreadJob.job_name,
                sMailboxMigrationGuid = row.mailboxGuid, startDate = DateTime.Now.ToString(), targetEmail = row.TargetMailbox
            };
            // The store is opened read-only, since the copy only reads it.
            using (var store = PersonalStorage.FromFile(ost, false))
            {
                // This goes through reflection to a private method; for "box" it sets TotalItems
                // to 11 and fills FolderMap.
                rows[ost].TotalItems = (int)Priv.Call(form, "GetTotalItemCount", store.RootFolder, GlobalApp.FolderMap);
                var ostData = Priv.Get<Dictionary<string, List<FolderInfoData>>>(form, "ostData");
                // The entry is made only once, so a second call on the same path keeps the first
                // call's folder list.
                if (!ostData.ContainsKey(ost)) ostData[ost] = new List<FolderInfoData>();
                // By default each folder directly under the store's root is walked.
                IEnumerable<FolderInfo> folders = store.RootFolder.GetSubFolders();
                if (only != null)
                    folders = folders.First(f => f.DisplayName == "IPM_SUBTREE").GetSubFolders().Where(f => f.DisplayName == only);
                foreach (FolderInfo folder in folders)
                    Priv.Call(form, "ProcessEx_M365Folder", folder, store, row.TargetMailbox, ost, service, cloud, 1, "");
            }
            // This is the same record that ProcessEx_M365Folder updated, as registered above.
            return rows[ost];
        }

        [Fact]
        public void AnExchangeRowsItemsGoIntoItsOwnTargetMailboxFolderByFolder()
        {
            string ost = Jobs.Source("box");
            var (form, row) = ExchangeJob(ost, Target);
            using (form)
            {
                Priv.Set(form, "target", Admin);   // the last row the grid showed: not this row's target
                // The real entry point runs first, to check which mailbox its connection acts for
                // and that nothing is copied before the gate.
                form.OstToEx_M365Migration(1, false, Admin, Pass, ost, row, Host, Target, "");

                // The row's connection acts for its own target; the licence gate then refuses the copy.
                var service = Priv.Get<Connection>(form, "Connection2").Ex_autoService;
                // The service must act for the row's Target, not for the Admin value set into
                // "target" just above.
                Assert.Equal(Target, service.ImpersonatedUserId.Id);
                Assert.Equal("Failed to connect to destination server.", Status(form));
                // The gate refused, so no item file exists anywhere on the server yet.
                Assert.Equal(0, AllItems(data));

                // The copy then runs past the gate with the same service.
                var counts = CopyPastTheGate(form, service, row);

                // Every counted item copies: 11 counted, 11 migrated, none failed.
                Assert.Equal((11, 11, 0), (counts.TotalItems, counts.MigratedItems, counts.FailedItems));
                string box = Mailbox(Target);
                // The per-folder counts add up to the total: 3 in Inbox, 1 in Projects, 1 in Sent
                // Items, 2 contacts, and one each in Calendar, Tasks, Notes and Journal make 11.
                Assert.Equal(3, Directory.GetFiles(Path.Combine(box, "Inbox"), "*.eml").Length);
                Assert.Single(Directory.GetFiles(Path.Combine(box, "Inbox", "Projects"), "*.eml"));
                Assert.Single(Directory.GetFiles(Path.Combine(box, "Sent Items"), "*.eml"));
                Assert.Equal(2, Items(Path.Combine(box, "Contacts"), "Contact").Length);
                Assert.Single(Items(Path.Combine(box, "Calendar"), "Appointment"));
                Assert.Single(Items(Path.Combine(box, "Tasks"), "Task"));
                Assert.Single(Items(Path.Combine(box, "Notes")));
                Assert.Single(Items(Path.Combine(box, "Journal")));
                Assert.Equal(11, AllItems(Path.Combine(data, Host, Target)));
                // The admin only signs in; none of the copied items may land in the admin's own
                // mailbox.
                Assert.Equal(0, AllItems(Path.Combine(data, Host, Admin)));
            }
        }

        [Fact]
        public void ARowWhoseTargetHasNoMailboxFailsWithTheServersError()
        {
            string ost = Jobs.Source("box");
            var (form, row) = ExchangeJob(ost, "ghost@quava.test");
            using (form)
            {
                form.OstToEx_M365Migration(1, false, Admin, Pass, ost, row, Host, "ghost@quava.test", "");

                // The row is not autodiscover, so the status carries the "Manual" prefix before
                // the server's error.
                Assert.Equal("Manual connection failed: The SMTP address has no mailbox associated with it.", Status(form));
                // Column 5 of the row is set to -2 when the connection fails.
                Assert.Equal(-2, Priv.Get<DataGridView>(form, "dataGridView1").Rows[0].Cells[5].Value);
            }
        }

        [Fact]
        public void ASecondRunCountsTheCopiedItemsAsAlreadyMigratedAndCopiesNoneTwice()
        {
            string ost = Jobs.Source("box");
            var (form, row) = ExchangeJob(ost, Target);
            using (form)
            {
                var connection = Priv.Get<Connection>(form, "Connection2");
                // The seventh argument makes the service impersonate Target, as the worker's
                // connection does.
                Assert.True(connection.ExConnection(1, false, Admin, Pass, out string reason, Host, Target), reason);
                CopyPastTheGate(form, connection.Ex_autoService, row);

                var again = CopyPastTheGate(form, connection.Ex_autoService, row);

                // Nothing is migrated twice: all 11 items count as already migrated and none fail.
                Assert.Equal((0, 11, 0), (again.MigratedItems, again.AlreadyMigrated, again.FailedItems));
                // The mailbox still holds the 11 files from the first run.
                Assert.Equal(11, AllItems(Path.Combine(data, Host, Target)));
            }
        }

        /// <summary>A store made in another language copies into the same target folders as an English one.</summary>
        [Theory]
        [InlineData("Radice - Cassetta postale")]
        public void AStoreWithALocalizedRootFillsTheSameTargetFolders(string root)
        {
            string ost = Jobs.Source("box");
            // The root's display name appears in the store text as the quoted string "Root -
            // Mailbox"; replacing it renames only the root.
            File.WriteAllLines(ost, File.ReadAllLines(ost).Select(l => l.Replace("\"Root - Mailbox\"", "\"" + root + "\"")));
            var (form, row) = ExchangeJob(ost, Target);
            using (form)
            {
                var connection = Priv.Get<Connection>(form, "Connection2");
                Assert.True(connection.ExConnection(1, false, Admin, Pass, out string reason, Host, Target), reason);
                var counts = CopyPastTheGate(form, connection.Ex_autoService, row);

                Assert.Equal((11, 11, 0), (counts.TotalItems, counts.MigratedItems, counts.FailedItems));
                // Neither the root's name nor IPM_SUBTREE may become a target folder; the items
                // land in the same Inbox as with an English root.
                Assert.False(Directory.Exists(Path.Combine(Mailbox(Target), root, "IPM_SUBTREE")));
                Assert.Equal(3, Directory.GetFiles(Path.Combine(Mailbox(Target), "Inbox"), "*.eml").Length);
                Assert.Single(Directory.GetFiles(Path.Combine(Mailbox(Target), "Inbox", "Projects"), "*.eml"));
            }
        }

        /// <summary>A subfolder the target lacks is made with its source folder's class, so its items fit it.</summary>
        [Theory]
        [InlineData("Contacts", "IPF.Contact")]
        [InlineData("Calendar", "IPF.Appointment")]
        [InlineData("Tasks", "IPF.Task")]
        [InlineData("Notes", "IPF.StickyNote")]
        [InlineData("Journal", "IPF.Journal")]
        public void ANewSubfolderKeepsItsSourceClassAndReceivesItsItems(string parent, string folderClass)
        {
            // The sample store with a subfolder "Family" of that class under parent, holding a copy of parent's first item.
            string ost = Jobs.Source("box");
            // The header line has no displayName or folderId, so the First searches below pass
            // over it.
            var lines = File.ReadAllLines(ost).Select(l => JObject.Parse(l)).ToList();
            string parentId = (string)lines.First(o => (string)o["displayName"] == parent)["entryId"];
            // The first message record of the parent folder is copied, so the new folder gets an
            // item of the kind that folder holds.
            var item = (JObject)lines.First(o => (string)o["folderId"] == parentId).DeepClone();
            // Entry ids must be unique within the store; both new ids end in FF to keep them apart
            // from the sample's ids.
            item["entryId"] = "M00000000000000000000000000000FF";
            item["folderId"] = "F00000000000000000000000000000FF";
            var folder = new JObject { ["type"] = "folder", ["entryId"] = "F00000000000000000000000000000FF", ["parentId"] = parentId,
                ["displayName"] = "Family", ["containerClass"] = folderClass };
            // The folder record is appended before its item, and its parent appears earlier in the
            // file, which is the order FromFile needs when it reads them.
            File.AppendAllLines(ost, new[] { folder.ToString(Newtonsoft.Json.Formatting.None), item.ToString(Newtonsoft.Json.Formatting.None) });

            var (form, row) = ExchangeJob(ost, Target);
            using (form)
            {
                var connection = Priv.Get<Connection>(form, "Connection2");
                Assert.True(connection.ExConnection(1, false, Admin, Pass, out string reason, Host, Target), reason);
                // Only the parent folder is walked, so Family is reached as its sub-folder.
                CopyPastTheGate(form, connection.Ex_autoService, row, parent);

                string family = Path.Combine(Mailbox(Target), parent, "Family");
                // A journal folder is expected to be made as IPF.Activity; StartsWith also accepts
                // a class with a suffix.
                Assert.StartsWith(folderClass == "IPF.Journal" ? "IPF.Activity" : folderClass,
                    (string)JObject.Parse(File.ReadAllText(Path.Combine(family, "folder.json")))["FolderClass"]);
                Assert.Single(Items(family));
            }
        }

        /// <summary>The sample store with the first item of the named folder changed by edit.</summary>
        static string SourceWith(string folder, Action<JObject> edit)
        {
            string ost = Jobs.Source("box");
            var lines = File.ReadAllLines(ost).Select(l => JObject.Parse(l)).ToList();
            string id = (string)lines.First(o => (string)o["displayName"] == folder)["entryId"];
            // The matching record is edited in place inside the list, so rewriting the list writes
            // the change back to the file.
            edit(lines.First(o => (string)o["folderId"] == id));
            File.WriteAllLines(ost, lines.Select(o => o.ToString(Newtonsoft.Json.Formatting.None)));
            return ost;
        }

        /// <summary>The admin's password changes after the row's service signed in, and the job holds the new one:
        /// each kind's first save gets the server's 401, and its retry saves with the rebuilt service's credentials.</summary>
        [Theory]
        [InlineData("Inbox", 4)]
        [InlineData("Contacts", 2)]
        [InlineData("Calendar", 1)]
        [InlineData("Tasks", 1)]
        [InlineData("Notes", 1)]
        [InlineData("Journal", 1)]
        public void AfterA401TheRetrySavesWithTheRebuiltServicesCredentials(string folder, int items)
        {
            string ost = Jobs.Source("box");
            var (form, row) = ExchangeJob(ost, Target);
            using (form)
            {
                var connection = Priv.Get<Connection>(form, "Connection2");
                Assert.True(connection.ExConnection(1, false, Admin, Pass, out string reason, Host, Target), reason);
                // The service keeps the credentials it signed in with, which no longer match once
                // the password changes below.
                var signedIn = connection.Ex_autoService;
                // The server now accepts only "New" followed by the old password.
                File.WriteAllText(Path.Combine(data, Host, "accounts.txt"), Admin + " New" + Pass + "\n");
                // The job holds the new password, for the retry to build its service from.
                GlobalApp.mCurrentJob.EncryptPassEX = "New" + Pass;

                var counts = CopyPastTheGate(form, signedIn, row, folder);

                // Every item of the folder must be saved by the retry; Inbox gives 4, its 3 items
                // plus 1 in Projects.
                Assert.Equal((items, 0), (counts.MigratedItems, counts.FailedItems));
                Assert.Equal(items, AllItems(Path.Combine(Mailbox(Target), folder)));
            }
        }

        /// <summary>Two attachments of one file name keep their own contents and name.</summary>
        [Theory]
        [InlineData("Contacts")]
        [InlineData("Calendar")]
        [InlineData("Journal")]
        public void TwoAttachmentsOfOneNameKeepTheirOwnContents(string folder)
        {
            // Both attachments are named notes.txt, with the ASCII bytes of "one" and "two" as
            // contents.
            string ost = SourceWith(folder, item => item["attachments"] = JArray.FromObject(new[] { "one", "two" }
                .Select(t => new { longFileName = "notes.txt", binaryData = System.Text.Encoding.ASCII.GetBytes(t) })));
            var (form, row) = ExchangeJob(ost, Target);
            using (form)
            {
                var connection = Priv.Get<Connection>(form, "Connection2");
                Assert.True(connection.ExConnection(1, false, Admin, Pass, out string reason, Host, Target), reason);
                CopyPastTheGate(form, connection.Ex_autoService, row, folder);

                // Only the edited item carries Attachments, so Single finds it among the folder's
                // items.
                var saved = Items(Path.Combine(Mailbox(Target), folder)).Select(f => JObject.Parse(File.ReadAllText(f)))
                    .Single(o => o["Attachments"] != null)["Attachments"];
                // The pairs are sorted before comparing, so the order in which the attachments
                // were saved does not matter.
                Assert.Equal(new[] { "notes.txt:one", "notes.txt:two" },
                    saved.Select(a => a["Name"] + ":" + System.Text.Encoding.ASCII.GetString((byte[])a["Content"])).OrderBy(x => x));
            }
        }

        /// <summary>A journal entry keeps its flag status: none stays unflagged, 1 is complete, 2 is flagged.</summary>
        [Theory]
        [InlineData(null, null)]
        [InlineData(1, "Complete")]
        [InlineData(2, "Flagged")]
        public void AJournalEntryKeepsItsFlagStatus(int? flagStatus, string flag)
        {
            // A null flagStatus leaves the property in the record with a JSON null value.
            string ost = SourceWith("Journal", item => item["flagStatus"] = flagStatus);
            var (form, row) = ExchangeJob(ost, Target);
            using (form)
            {
                var connection = Priv.Get<Connection>(form, "Connection2");
                Assert.True(connection.ExConnection(1, false, Admin, Pass, out string reason, Host, Target), reason);
                CopyPastTheGate(form, connection.Ex_autoService, row, "Journal");

                var saved = JObject.Parse(File.ReadAllText(Items(Path.Combine(Mailbox(Target), "Journal")).Single()));
                // An item saved without a Flag gives null here, which the case with no status
                // expects.
                Assert.Equal(flag, (string)saved["Flag"]?["FlagStatus"]);
            }
        }

        /// <summary>The Received marker put before an EML's headers leaves its first header line a header of its own.</summary>
        [Fact]
        public void AnEmlWithoutAReceivedMarkerKeepsItsFirstHeaderLine()
        {
            // The EML starts right at its From header, with no line above it.
            string eml = Path.Combine(Workspace.NewFolder("eml"), "a.eml");
            File.WriteAllText(eml, "From: sam.lee@example.com\r\nSubject: Hi\r\n\r\nBody");
            using (var form = new Form1())
                form.ValidateEml(eml, new DateTime(2024, 10, 3));

            // The line break before From shows that the text added ahead of the headers ends with
            // its own line break.
            Assert.Contains("\nFrom: sam.lee@example.com\r\n", File.ReadAllText(eml));
        }
    }
}
