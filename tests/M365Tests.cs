using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;
using Aspose.Email.Storage.Pst;
using Newtonsoft.Json.Linq;
using Xunit;

namespace QuavaVex.Tests
{
    /// <summary>The Microsoft 365 target against the sign-in/Graph stand-in, which tests/run starts on the run's
    /// QUAVAVEX_EWS_DATA: the wizard's registrations and step 5, and a manual job's copy.</summary>
    public class M365Tests : IDisposable
    {
        const string Tenant = "5b8c2e4a-1f3d-4e6a-9c7b-2d4f6a8b0c1e", AppId = "0f6e5d4c-3b2a-4918-8776-655443322110",
            Secret = "Qvx8Q~StandInSecret.ForTheManualRegistration01",
            GlobalAdmin = "admin@contoso.onmicrosoft.com", GlobalAdminPass = "StandIn-Admin-Pass1";
        readonly string data = Environment.GetEnvironmentVariable("QUAVAVEX_EWS_DATA");
        readonly string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly List<string> made = new List<string>();
        readonly string admin, target;

        public M365Tests()
        {
            Workspace.Fresh();
            Assert.False(string.IsNullOrEmpty(data), "QUAVAVEX_EWS_DATA (set by tests/run) was cleared by an earlier test.");
            admin = NewMailbox("admin");
            target = NewMailbox("target");
        }

        public void Dispose()
        {
            foreach (string box in made) Directory.Delete(Path.Combine(data, "outlook.office365.com", box), true);
            GlobalApp.mThreadJob = default;
            GlobalApp.mCurrentJob = default;
            GlobalApp.FolderMap.Clear();
            GlobalApp.Auto_SourceAppEmailID = GlobalApp.Auto_SourceappId = GlobalApp.Auto_SourcetenantId = GlobalApp.Auto_SourceclientSecretValue = "";
            GlobalApp.IsSource_AutoAppValidate = false;
        }

        string NewMailbox(string name, bool unique = true)
        {
            string box = unique ? name + "-" + tag + "@contoso.onmicrosoft.com" : name;
            string dir = Path.Combine(data, "outlook.office365.com", box);
            if (!Directory.Exists(dir)) { Directory.CreateDirectory(dir); made.Add(box); }
            return box;
        }

        /// <summary>The wizard with Microsoft 365 and one way of registration chosen.</summary>
        static JobForm Choose(string radio, string click)
        {
            var wizard = new JobForm();
            Ui.Answering(() => wizard.Show());
            Priv.Get<RadioButton>(wizard, "M365TargetRadio").Checked = true;
            Priv.Get<RadioButton>(wizard, radio).Checked = true;
            Priv.Call(wizard, click, null, EventArgs.Empty);
            return wizard;
        }

        /// <summary>Manual registration with the four boxes filled.</summary>
        static JobForm Wizard(string email, string secret)
        {
            var wizard = Choose("MannualRegisterM365Radio", "MannualRegisterM365Radio_Click1");
            Priv.Get<TextBox>(wizard, "M365EmailId").Text = email;
            Priv.Get<TextBox>(wizard, "M365ClientId").Text = AppId;
            Priv.Get<TextBox>(wizard, "M365TenantId").Text = Tenant;
            Priv.Get<TextBox>(wizard, "M365SecretId").Text = secret;
            return wizard;
        }

        /// <summary>Clicks Validate and waits for its outcome; returns the dialogs it showed.</summary>
        static List<string> Validate(JobForm wizard)
        {
            bool answered = false;
            return Ui.Answering(() =>
            {
                Priv.Call(wizard, "ValidateBtnM365_click", null, EventArgs.Empty);
                Assert.True(Ui.WaitFor(() => (answered || Priv.Get<bool>(wizard, "M365Connection_status"))
                    && Application.OpenForms.Cast<Form>().All(f => f.Name != "LoadingDialog")));
            }, f => { answered = true; return DialogResult.OK; });
        }

        static JObject Claims(string jwt)
        {
            string body = jwt.Split('.')[1].Replace('-', '+').Replace('_', '/');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(body.PadRight((body.Length + 3) / 4 * 4, '='))));
        }

        /// <summary>Finish, as after the remaining steps: a named job with one folder type ticked.</summary>
        void Finish(JobForm wizard)
        {
            Priv.Set(wizard, "job_name", "M365Job" + tag);
            Priv.Get<CheckBox>(wizard, "EmailChkbox").Checked = true;
            Ui.Answering(() => Priv.Call(wizard, "FinishButtonJobForm_Click", null, EventArgs.Empty));
        }

        [Fact]
        public void ManualRegistrationValidatesTheAppAndFinishKeepsItsSettingsAndToken()
        {
            using (var wizard = Wizard(admin, Secret))
            {
                Assert.Empty(Validate(wizard));
                Assert.Equal(admin, wizard.connection.Ex_autoService.ImpersonatedUserId.Id);

                // Finish stores the app and the token M365Connection kept.
                Finish(wizard);
                var job = GlobalApp.mCurrentJob;
                Assert.Equal(("Microsoft 365", admin, AppId, Tenant, Secret, "1"),
                    (job.targetType, job.M365Email, job.ClientId, job.TenantId, job.EncryptSecretM365, job.M365MannualRegistration));
                Assert.Equal(wizard.connection.AccessToken, job.GlobalServiceToken);
                Assert.Equal(AppId, (string)Claims(job.GlobalServiceToken)["appid"]);
            }
        }

        /// <summary>Sign-in refuses a wrong secret; EWS refuses an address without a mailbox.</summary>
        [Theory]
        [InlineData("wrong-secret", true)]
        [InlineData(Secret, false)]
        public void ValidateRefusesAWrongSecretOrAnAddressWithoutAMailbox(string secret, bool withMailbox)
        {
            using (var wizard = Wizard(withMailbox ? admin : "nobody-" + tag + "@contoso.onmicrosoft.com", secret))
            {
                var seen = Validate(wizard);

                Assert.Equal(new[] { "MessageBoxForm: Failure " }, seen);   // MessageBox.Show("Connection failed", "Failure")
                Assert.False(Priv.Get<bool>(wizard, "M365Connection_status"));
            }
        }

        [Fact]
        public void Step5ListsEveryMailboxOfTheTenantAcrossGraphPages()
        {
            // More mailboxes than one Graph page (the code asks for 100 a page).
            var boxes = new[] { admin, target }.Concat(Enumerable.Range(0, 100).Select(i => NewMailbox("user" + i.ToString("000")))).ToList();
            using (var wizard = Wizard(admin, Secret))
            {
                Validate(wizard);
                var grid = Priv.Get<DataGridView>(wizard, "MailboxListGrid");
                Priv.Call(wizard, "LoadMailboxesToGrid");
                Assert.True(Ui.WaitFor(() => Priv.Get<Label>(wizard, "label30").Text != ""));

                var listed = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value as string).ToList();
                Assert.Equal(boxes.OrderBy(b => b, StringComparer.Ordinal), listed.Where(boxes.Contains));
            }
        }

        [Fact]
        public void GlobalAdminLoginRegistersAnAppThatThenConnectsAndFinishStoresIt()
        {
            NewMailbox(GlobalAdmin, false);   // the administrator's own mailbox, which the registration reads
            // The stand-in's password grant stands in for the interactive sign-in (M365AutoAppConnection).
            var grant = new FormUrlEncodedContent(new Dictionary<string, string> { ["grant_type"] = "password", ["client_id"] = AppId,
                ["username"] = GlobalAdmin, ["password"] = GlobalAdminPass, ["scope"] = "https://graph.microsoft.com/.default" });
            var reply = new HttpClient().PostAsync("https://login.microsoftonline.com/" + Tenant + "/oauth2/v2.0/token", grant).Result;
            string token = (string)JObject.Parse(reply.Content.ReadAsStringAsync().Result)["access_token"];
            using (var wizard = Choose("AutoRegisterRadio", "AutoRegisterRadio_Click"))
            {
                string failure = null;
                Ui.Answering(() => Priv.Call(wizard, "LoginGlblAdminBtn_Click", null, EventArgs.Empty), f =>
                {
                    var registration = (AutoRegistration)f;
                    var done = registration.RegisterApplicationAsync(token);
                    Ui.WaitFor(() => done.IsCompleted);
                    failure = registration.FailureReason;
                    return done.Result ? DialogResult.OK : DialogResult.Cancel;
                });

                Assert.Equal("", failure);
                Assert.Equal((true, GlobalAdmin, Tenant), (GlobalApp.IsSource_AutoAppValidate, GlobalApp.Auto_SourceAppEmailID, GlobalApp.Auto_SourcetenantId));
                Assert.NotEqual(AppId, GlobalApp.Auto_SourceappId);
                // M365Connection with the new app's id and secret bound the administrator's mailbox.
                Assert.True(Priv.Get<bool>(wizard, "M365Connection_status"));
                Assert.Equal(GlobalAdmin, wizard.connection.Ex_autoService.ImpersonatedUserId.Id);
                Assert.Equal(GlobalApp.Auto_SourceappId, (string)Claims(wizard.connection.AccessToken)["appid"]);

                Finish(wizard);
                Assert.Equal((GlobalApp.Auto_SourceappId, GlobalApp.Auto_SourceclientSecretValue, "1", "1"),
                    (GlobalApp.mCurrentJob.ClientId, GlobalApp.mCurrentJob.EncryptSecretM365,
                     GlobalApp.mCurrentJob.M365MannualRegistration, GlobalApp.mCurrentJob.M365AutoRegistration));
                // Finished again as an edit, where only the registration's values are stored.
                wizard.beditButtonFlag = 1;
                Finish(wizard);
                Assert.Equal(GlobalApp.Auto_SourceappId, GlobalApp.mCurrentJob.ClientId);
            }
        }

        /// <summary>The main window with a manual-registration M365 job and its grid row, as Start hands it to a worker.</summary>
        (Form1 form, JobForm.MailboxMappingRow row, string ost) M365Job()
        {
            string ost = Path.Combine(Workspace.NewFolder("src"), "box.ost");
            File.Copy(Path.Combine(Workspace.Dir, "sample.ost"), ost);
            var form = new Form1();
            Ui.Answering(() => form.Show());
            GlobalApp.mCurrentJob = new GlobalApp.structjob
            {
                job_name = "M365Job", JobGUID = Guid.NewGuid().ToString(), CurrentJobId = 1, targetType = "Microsoft 365",
                M365Email = admin, ClientId = AppId, TenantId = Tenant, M365MannualRegistration = "1",
                DateFilter = 1, EmailFilter = 1, ContactFilter = 1, CalenderFilter = 1, TaskFilter = 1, NotesFilter = 1, JournalFilter = 1, MaxConcourncey = 1
            };
            GlobalApp.mThreadJob = GlobalApp.mCurrentJob;
            var row = new JobForm.MailboxMappingRow { mJob_Name = "M365Job", SourceFilePath = ost, MailboxType = "Primary Mailbox",
                TargetMailbox = target, ExportingTo = "Microsoft 365", mailboxGuid = Guid.NewGuid().ToString() };
            Priv.Get<JobForm>(form, "jobform").mappingList = new System.ComponentModel.BindingList<JobForm.MailboxMappingRow> { row };
            var grid = Priv.Get<DataGridView>(form, "dataGridView1");
            int i = grid.Rows.Add();
            grid.Rows[i].Cells[1].Value = ost;
            grid.Rows[i].Cells[14].Value = "M365Job";
            return (form, row, ost);
        }

        static int Items(string dir, SearchOption depth = SearchOption.TopDirectoryOnly) => !Directory.Exists(dir) ? 0 :
            Directory.GetFiles(dir, "*.json", depth).Count(f => !f.EndsWith("folder.json"));

        [Fact]
        public void AManualJobCopiesTheStoreIntoItsTargetMailboxPastTheLicenceGate()
        {
            var (form, row, ost) = M365Job();
            using (form)
            {
                form.OstToM365MigrationMannual(1, admin, AppId, Tenant, Secret, ost, row, target, "");

                // The row's connection acts for its target; the licence gate then refuses the copy.
                var service = Priv.Get<Connection>(form, "Connection2").Ex_autoService;
                Assert.Equal(target, service.ImpersonatedUserId.Id);
                var grid = Priv.Get<DataGridView>(form, "dataGridView1");
                Assert.Equal("Failed to connect to destination server.", grid.Rows[0].Cells[13].Value);
                string box = Path.Combine(data, "outlook.office365.com", target);
                Assert.Equal(0, Items(box, SearchOption.AllDirectories));

                // Past the gate, as MigrateToExchange_M365 goes on: each folder under the store's root.
                Priv.Get<Dictionary<string, List<FolderInfoData>>>(form, "ostData")[ost] = new List<FolderInfoData>();
                var cloud = new GlobalApp.structCloudData { sourceFilePath = ost, targetMailboxType = "Exchange", targetEmail = target };
                using (var store = PersonalStorage.FromFile(ost, false))
                    foreach (FolderInfo folder in store.RootFolder.GetSubFolders())
                        Priv.Call(form, "ProcessEx_M365Folder", folder, store, target, ost, service, cloud, 1, "");

                var counts = Priv.Get<Dictionary<string, RowMigrationInfo>>(form, "rowStatus")[ost];
                Assert.Equal((11, 11, 0), (counts.TotalItems, counts.MigratedItems, counts.FailedItems));
                Assert.Equal(3, Items(Path.Combine(box, "root", "Inbox")));
                Assert.Equal(11, Items(box, SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void AManualJobWithAWrongSecretFailsItsRowAndCopiesNothing()
        {
            var (form, row, ost) = M365Job();
            using (form)
            {
                form.OstToM365MigrationMannual(1, admin, AppId, Tenant, "wrong-secret", ost, row, target, "");

                Assert.Equal(-2, Priv.Get<DataGridView>(form, "dataGridView1").Rows[0].Cells[5].Value);
                Assert.Equal(0, Items(Path.Combine(data, "outlook.office365.com", target), SearchOption.AllDirectories));
            }
        }
    }
}
