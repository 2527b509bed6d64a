/*
 * Takes an administrator's access token from the open job wizard's Connection and uses Microsoft
 * Graph to set up an app in that tenant. It creates a single-tenant application, a client secret
 * and a service principal, then assigns the principal the app roles listed in RequiredRoles. Each
 * role id is looked up by name on its resource's service principal before anything is created, so
 * a missing resource or role fails before any object is made. On success the admin's mail, the app
 * id, the tenant id and the secret text go into GlobalApp and the dialog closes with OK. Any
 * failure shows FailureReason in red and re-enables Sign in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Graph;
using Microsoft.Graph.Applications.Item.AddPassword;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using GraphApplication = Microsoft.Graph.Models.Application;

namespace QuavaVex
{
    /// <summary>
    /// Global-admin registration for a Microsoft 365 target: signs the administrator in through the
    /// job wizard's Connection (M365AutoAppConnection), registers an application with a client secret
    /// in the administrator's tenant through Graph, grants it the application permissions the
    /// migration uses, and leaves its details in GlobalApp.Auto_Source*. OK means those are filled.
    /// </summary>
    public class AutoRegistration : Form
    {
        // Resources whose application roles the registered app gets, with the role used:
        // EWS impersonation (Connection.M365Connection) and listing users (Connection.AutoFetchM365Users).
        private static readonly (string ResourceAppId, string Role)[] RequiredRoles =
        {
            ("00000002-0000-0ff1-ce00-000000000000", "full_access_as_app"),  // Office 365 Exchange Online
            ("00000003-0000-0000-c000-000000000000", "User.Read.All"),       // Microsoft Graph
        };
        /// <summary>
        /// Used both as the application's display name and as the secret's display name, so every
        /// registration made here carries the same name in the tenant.
        /// </summary>
        private const string AppDisplayName = "QuavaVex migration";

        // 1: the connection of the job wizard's Microsoft 365 step (GlobalApp.Auto_Source*).
        private readonly int mode;
        private Label infoLabel;
        private Label statusLabel;
        private Button signInButton;
        private Button cancelButton;

        public AutoRegistration(int mode)
        {
            this.mode = mode;
            InitializeComponent();
            CenterToScreen();
        }

        /// <summary>Why the last sign-in or registration failed; empty after success.</summary>
        public string FailureReason { get; private set; } = string.Empty;

        /// <summary>
        /// Sign in stays disabled while the browser sign-in and the Graph calls are awaited. Only
        /// ShowFailure turns it back on, and after a success the dialog closes instead.
        /// </summary>
        private async void signInButton_Click(object sender, EventArgs e)
        {
            signInButton.Enabled = false;
            statusLabel.ForeColor = Color.FromArgb(70, 70, 70);
            statusLabel.Text = "Signing in...";

            // The wizard that opened this dialog owns the Connection; its AccessToken is read again
            // later by the migration (Form1.OstToEx_M365Migration), so the sign-in goes through
            // that same object.
            JobForm jobForm = System.Windows.Forms.Application.OpenForms.OfType<JobForm>().LastOrDefault();
            string token = null;
            if (jobForm?.connection != null)
            {
                await jobForm.connection.M365AutoAppConnection();
                token = jobForm.connection.AccessToken;
            }

            // One check covers both a cancelled or failed sign-in and a missing wizard or
            // connection.
            if (string.IsNullOrEmpty(token))
            {
                ShowFailure("Sign-in failed or was cancelled.");
                return;
            }

            statusLabel.Text = "Registering the application...";
            if (await RegisterApplicationAsync(token))
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // RegisterApplicationAsync set FailureReason before returning false.
                ShowFailure(FailureReason);
            }
        }

        private void ShowFailure(string reason)
        {
            statusLabel.ForeColor = Color.Red;
            statusLabel.Text = reason;
            signInButton.Enabled = true;
        }

        /// <summary>
        /// With the administrator's Graph token: creates the application, its secret and service
        /// principal, grants the roles in RequiredRoles, and fills GlobalApp.Auto_Source* and
        /// IsSource_AutoAppValidate. Returns false, with FailureReason, when Graph refuses a step.
        /// </summary>
        public async Task<bool> RegisterApplicationAsync(string accessToken)
        {
            // Cleared at the start so that a retried attempt does not carry over the previous
            // attempt's reason.
            FailureReason = string.Empty;
            try
            {
                // The Graph client authenticates with the token already obtained by the wizard's
                // sign-in.
                var graph = new GraphServiceClient(new Connection.TokenCredentialFromAccessToken(accessToken));

                // Mail is the value stored later. When it comes back empty, the check below stops
                // the registration before anything is created.
                User admin = await graph.Me.GetAsync(r => r.QueryParameters.Select = new[] { "mail", "userPrincipalName" });
                OrganizationCollectionResponse organization = await graph.Organization.GetAsync(r => r.QueryParameters.Select = new[] { "id" });
                // The organization list of the signed-in tenant is expected to hold one entry, and
                // its id becomes the stored tenant id.
                string tenantId = organization?.Value?.FirstOrDefault()?.Id;
                if (string.IsNullOrEmpty(admin?.Mail) || string.IsNullOrEmpty(tenantId))
                {
                    FailureReason = "The signed-in account has no mailbox or tenant.";
                    return false;
                }

                // The service principals of the resources give the ids of the roles to request.
                var resources = new Dictionary<string, ServicePrincipal>();
                // Distinct keeps one lookup per resource even if several roles name the same
                // resource. With the two entries shown, two queries run.
                foreach (string resourceAppId in RequiredRoles.Select(r => r.ResourceAppId).Distinct())
                {
                    ServicePrincipalCollectionResponse found = await graph.ServicePrincipals.GetAsync(r =>
                    {
                        // The filter is built from the fixed app ids in RequiredRoles, so the
                        // quoted value is always one of those constants.
                        r.QueryParameters.Filter = "appId eq '" + resourceAppId + "'";
                        r.QueryParameters.Select = new[] { "id", "appId", "appRoles" };
                    });
                    ServicePrincipal resource = found?.Value?.FirstOrDefault();
                    if (resource == null)
                    {
                        FailureReason = "The tenant has no service principal for " + resourceAppId + ".";
                        return false;
                    }
                    resources[resourceAppId] = resource;
                }
                var roles = new List<(ServicePrincipal Resource, Guid RoleId)>();
                foreach (var required in RequiredRoles)
                {
                    // Roles are matched by their Value, such as "User.Read.All", to get the role's
                    // Guid. Both the manifest and the assignment need that Guid.
                    AppRole role = resources[required.ResourceAppId].AppRoles?.FirstOrDefault(a => a.Value == required.Role);
                    if (role?.Id == null)
                    {
                        FailureReason = "The permission " + required.Role + " is not offered by " + required.ResourceAppId + ".";
                        return false;
                    }
                    // Each pair keeps the resource principal for two uses: its AppId for the
                    // manifest and its Id for the assignment.
                    roles.Add((resources[required.ResourceAppId], role.Id.Value));
                }

                // AzureADMyOrg limits the app to this tenant. Roles are grouped by resource app
                // id, so two roles of one resource share one entry. Type "Role" marks them as
                // application permissions rather than delegated ones.
                GraphApplication application = await graph.Applications.PostAsync(new GraphApplication
                {
                    DisplayName = AppDisplayName,
                    SignInAudience = "AzureADMyOrg",
                    RequiredResourceAccess = roles.GroupBy(r => r.Resource.AppId).Select(g => new RequiredResourceAccess
                    {
                        ResourceAppId = g.Key,
                        ResourceAccess = g.Select(r => new ResourceAccess { Id = r.RoleId, Type = "Role" }).ToList()
                    }).ToList()
                });
                // The secret expires one year after creation. Graph returns SecretText only in
                // this response, which is why it is copied into GlobalApp below.
                PasswordCredential secret = await graph.Applications[application.Id].AddPassword.PostAsync(new AddPasswordPostRequestBody
                {
                    PasswordCredential = new PasswordCredential { DisplayName = AppDisplayName, EndDateTime = DateTimeOffset.UtcNow.AddYears(1) }
                });
                // The application needs a service principal in the tenant before app roles can be
                // assigned to it.
                ServicePrincipal principal = await graph.ServicePrincipals.PostAsync(new ServicePrincipal { AppId = application.AppId });

                // Administrator consent: the application roles are granted to the new principal.
                foreach (var (resource, roleId) in roles)
                {
                    // Posting to the resource's appRoleAssignedTo grants each role to the new
                    // principal without an interactive consent prompt. Graph returns ids as
                    // strings, so they are parsed into Guids here.
                    await graph.ServicePrincipals[resource.Id].AppRoleAssignedTo.PostAsync(new AppRoleAssignment
                    {
                        PrincipalId = Guid.Parse(principal.Id),
                        ResourceId = Guid.Parse(resource.Id),
                        AppRoleId = roleId
                    });
                }

                // GlobalApp is written only after every Graph step has succeeded, so a failed run
                // leaves the previous values as they were.
                GlobalApp.Auto_SourceAppEmailID = admin.Mail;
                GlobalApp.Auto_SourceappId = application.AppId;
                GlobalApp.Auto_SourcetenantId = tenantId;
                GlobalApp.Auto_SourceclientSecretValue = secret.SecretText;
                GlobalApp.IsSource_AutoAppValidate = true;
                return true;
            }
            catch (ODataError ex)
            {
                // ODataError carries Graph's own explanation in Error.Message, which is preferred
                // over the exception's generic text.
                FailureReason = "Registration refused: " + (ex.Error?.Message ?? ex.Message);
            }
            catch (Exception ex)
            {
                FailureReason = "Registration failed: " + ex.Message;
            }
            // Reached only from the two catch blocks; success has already returned true.
            return false;
        }

        private void InitializeComponent()
        {
            infoLabel = new Label();
            statusLabel = new Label();
            signInButton = new Button();
            cancelButton = new Button();
            SuspendLayout();

            infoLabel.ForeColor = Color.FromArgb(70, 70, 70);
            infoLabel.Location = new Point(20, 20);
            infoLabel.Size = new Size(420, 70);
            infoLabel.Text = "Sign in with a global administrator account of the Microsoft 365 tenant. An application with a client secret is then registered in the tenant and granted access to the mailboxes (Exchange full_access_as_app) and to the list of users (User.Read.All).";

            statusLabel.ForeColor = Color.FromArgb(70, 70, 70);
            statusLabel.Location = new Point(20, 95);
            statusLabel.Size = new Size(420, 40);

            signInButton.Location = new Point(276, 145);
            signInButton.Size = new Size(80, 24);
            signInButton.Text = "Sign in";
            signInButton.UseVisualStyleBackColor = true;
            signInButton.Click += signInButton_Click;

            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(362, 145);
            cancelButton.Size = new Size(80, 24);
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;

            AcceptButton = signInButton;
            CancelButton = cancelButton;
            BackColor = Color.White;
            ClientSize = new Size(460, 185);
            Controls.Add(infoLabel);
            Controls.Add(statusLabel);
            Controls.Add(signInButton);
            Controls.Add(cancelButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            Text = "Register application in Microsoft 365";
            ResumeLayout(false);
        }
    }
}
