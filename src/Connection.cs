using Azure.Core;
using Azure.Identity;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Graph;
using Microsoft.Graph.Users;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Cache;
using Microsoft.Kiota.Abstractions;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.IO;
using Task = System.Threading.Tasks.Task;

namespace QuavaVex
{
    public class Connection
    {
        public string emailaddress;
        public string pasword;

        // Token Generation Instance Variables
        public string[] scopes = new string[] {"User.Read",
                        "Mail.Read",
                        "Files.ReadWrite.All",
                        "EWS.AccessAsUser.All",
                        "offline_access"
                        };  // required application scopes (Delegated)
        public string[] Globalscopes = new string[]{"User.Read",
                        "Mail.Read",
                       "Files.ReadWrite.All",
                       "User.ReadWrite",
                        "User.Read",
                       "https://graph.microsoft.com/User.Read.All",
                        "https://graph.microsoft.com/User.ReadWrite.All", 
                        "https://graph.microsoft.com/Directory.Read.All",
                        "offline_access"};  // required application scopes (Global)

        public ExchangeService Ex_autoService;
        public string mailid = "";
        public string AccessToken = "";

        public ExchangeService Regeneratedservice = new ExchangeService();


        // M365 App Registration Details
        public static string clientId = "YOUR_CLIENT_ID"; // Application (client) ID
        public static string tenantId = "common"; // Tenant ID
        public static string redirectUri = "http://localhost:5000/signin-oidc"; // Redirect URI configured in Entra ID
        private static readonly string authority = "https://login.microsoftonline.com/organizations";
        private static readonly string[] ewsScopes = new[] { "https://outlook.office365.com/EWS.AccessAsUser.All" };
        private JobForm _form;
        public Connection(JobForm form)
        {
            _form = form;
        }

        public Connection()
        {
            
        }

        public bool ExConnection(int connectionTo, bool conntype, string email, string password, out string failureReason, string Ex_Url = "", string DestinationMail = "")
        {
            try
            {
                failureReason = string.Empty;
                
                if (conntype == true)
                {
                    emailaddress = email;
                    pasword = password;
                    Ex_autoService = Ex_Auto_MakeConnection(connectionTo, email, password, out failureReason, DestinationMail);
                    if (Ex_autoService != null)
                    {
                        return true;
                    }
                    return false;
                }
                if (conntype == false)

                {
                    Ex_autoService = Ex_Mannual_MakeConnection(connectionTo, email, password, out failureReason, Ex_Url, DestinationMail);
                    if (Ex_autoService != null)
                    {
                        return true;
                    }
                    return false;
                }
                return false; // unexpected conntype
            }
            catch (Exception ex)
            {
                failureReason = "Unexpected error: " + ex.Message;
                return false;
            }
        }
        protected bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            Uri redirectionUri;

            if (!Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri))
            {
                // If the redirectionUrl is not a URL, then do not allow the redirection to proceed.
                return false;
            }

            // If the redirection URL starts with https://, then allow the redirection to proceed.
            return redirectionUri.Scheme == Uri.UriSchemeHttps;
        }

        public ExchangeService Ex_Auto_MakeConnection(int connectionTo, string email, string password, out string failureReason,string DestinationMail="")
        {
            failureReason = string.Empty;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = delegate (object s, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            };
            ExchangeService service2Exchangeservice = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
            service2Exchangeservice.Credentials = new WebCredentials(email, password);
            service2Exchangeservice.TraceEnabled = true;
            service2Exchangeservice.TraceFlags = TraceFlags.All;
            try
            {
                service2Exchangeservice.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
                FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot, email);
                Folder.Bind(service2Exchangeservice, folderId).Load();
                if (!string.IsNullOrEmpty(DestinationMail))
                {
                    if (connectionTo == 2)
                    {                        
                        service2Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                        folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot,DestinationMail);
                    }
                    
                    else if (connectionTo == 1)
                    {                        
                        service2Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                        folderId = new FolderId(WellKnownFolderName.MsgFolderRoot,DestinationMail);
                    }                        
                    else if (connectionTo == 3)
                    {
                        folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    }
                    else
                    {                        
                        service2Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                        folderId = new FolderId(WellKnownFolderName.MsgFolderRoot, DestinationMail);
                    }
                    Folder.Bind(service2Exchangeservice, folderId).Load();
                }
                return service2Exchangeservice;
            }
            catch (Exception ex)
            {
                failureReason = "Auto connection failed: " + ex.Message;
                return null;
            }
        }
        protected ExchangeService Ex_Mannual_MakeConnection(int connectionTo, string email, string password, out string failureReason, string Ex_url ="",string DestinationMail = "")
        {
            failureReason = string.Empty;
            ExchangeService service2_Exchangeservice = new ExchangeService();
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = delegate (object s, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                };
                service2_Exchangeservice.Credentials = new NetworkCredential(email, password);
                service2_Exchangeservice.Url = new Uri("https://" + Ex_url + "/EWS/Exchange.asmx");
                                               
                               
                FolderId folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, email);
                Folder.Bind(service2_Exchangeservice, folderid).Load();
                
                if (!string.IsNullOrEmpty(DestinationMail))
                {
                    if (connectionTo == 2)
                    {                        
                        service2_Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                        folderid = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, DestinationMail);
                    }
                    else if (connectionTo == 1)
                    { 
                        
                        service2_Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                        folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, DestinationMail);
                    }
                    else if (connectionTo == 3)
                    {
                        folderid = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    }
                    else
                    {
                        
                        service2_Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                        folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, DestinationMail);
                    }
                    Folder.Bind(service2_Exchangeservice, folderid).Load();
                }
                return service2_Exchangeservice;
            }
            catch (Exception ex)
            {
                failureReason = "Manual connection failed: " + ex.Message;
                return null;
            }
        }

        //To auto fetch all Exchange users with the url, username and password given earlier
        public List<EmailAddress> AutoFetchExUsers()
        {
            List<EmailAddress> allUsers = new List<EmailAddress>();

            try
            {
                string query = "s";

                // Resolve the names in the organization's directory
                foreach (NameResolution resolution in Ex_autoService.ResolveName(query, ResolveNameSearchLocation.DirectoryOnly, true))
                {
                    // Add each resolved user to the list
                    if (resolution.Mailbox != null && !string.IsNullOrEmpty(resolution.Mailbox.Address))
                    {
                        allUsers.Add(resolution.Mailbox);
                    }
                }

                return allUsers;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        //To auto fetch all M365 users with clientid , tentid and secret id given earlier
        public async Task<List<Microsoft.Graph.Models.EmailAddress>> AutoFetchM365Users(string ClientId, string tenantId, string SecretId)
        {
            // The client credentials flow requires that you request the
            // /.default scope, and pre-configure your permissions on the
            // app registration in Azure. An administrator must grant consent
            // to those permissions beforehand.
            var scopes = new[] { "https://graph.microsoft.com/.default" };

            var clientSecretCredential = new ClientSecretCredential(
                tenantId, ClientId, SecretId);

            var graphClient = new GraphServiceClient(clientSecretCredential, scopes);
            List<Microsoft.Graph.Models.EmailAddress> allUsers = new List<Microsoft.Graph.Models.EmailAddress>();

            LoadingDialog loadingDialog = new LoadingDialog();
            loadingDialog.Show();

            try
            {
                var usersPage = await graphClient.Users.GetAsync(request =>
                {
                    request.QueryParameters.Select = new string[] { "displayName", "mail" };
                    request.QueryParameters.Top = 100; // Optional: limit results per page
                }
                    );
                while (usersPage != null)
                {
                    if (usersPage.Value != null)
                    {
                        foreach (var user in usersPage.Value)
                        {
                            if (!string.IsNullOrEmpty(user.Mail))
                            {
                                allUsers.Add(new Microsoft.Graph.Models.EmailAddress
                                {
                                    Address = user.Mail,
                                    Name = user.DisplayName
                                });
                            }
                        }
                    }
                    // Check for next page
                    if (string.IsNullOrEmpty(usersPage.OdataNextLink)) break;
                    usersPage = await graphClient.Users.WithUrl(usersPage.OdataNextLink).GetAsync();
                }

              
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                if (ex.InnerException != null)
                    Console.WriteLine("Inner exception: " + ex.InnerException.Message);

               loadingDialog.Close();

            }
            loadingDialog.Close();
            return allUsers;
        }
        //To auto fetch all M365 users
        public async Task<List<Microsoft.Graph.Models.EmailAddress>> AutoFetchM365UsersGlobalservice()
        {
            List<Microsoft.Graph.Models.EmailAddress> allUsers = new List<Microsoft.Graph.Models.EmailAddress>();

            LoadingDialog loadingDialog = new LoadingDialog();
            loadingDialog.Show();
            try
            {
                // Create credential with the access token
                var credential = new TokenCredentialFromAccessToken(AccessToken);

                // Create Graph client
                var graphClient = new GraphServiceClient(credential);

                // Fetch users from Microsoft Graph
                var usersPage = await graphClient.Users.GetAsync(request =>
                {
                    request.QueryParameters.Select = new string[] { "displayName", "mail" };
                    request.QueryParameters.Top = 100; // Optional: limit results per page
                });

                while (usersPage != null)
                {
                    if (usersPage.Value != null)
                    {
                        foreach (var user in usersPage.Value)
                        {
                            if (!string.IsNullOrWhiteSpace(user.Mail))
                            {
                                allUsers.Add(new Microsoft.Graph.Models.EmailAddress
                                {
                                    Address = user.Mail,
                                    Name = user.DisplayName
                                });
                            }
                        }
                    }

                    if (string.IsNullOrEmpty(usersPage.OdataNextLink))
                        break;

                    // Continue pagination
                    usersPage = await graphClient.Users.WithUrl(usersPage.OdataNextLink).GetAsync();
                }

               
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                if (ex.InnerException != null)
                    Console.WriteLine("Inner: " + ex.InnerException.Message);
            }
            finally
            {
                loadingDialog.Close();
            }

            return allUsers;
        }

        //To make a M365 connection Manually with earlier details
        public ExchangeService M365Connection(int connectionto, string Email, string ClientId, string tenantId, string SecretId, out string failurereason,string DestinationMail = "")
        {
            ExchangeService service2Exchangeservice = new ExchangeService();
            failurereason=string.Empty;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 50;
                string authority = "https://login.microsoftonline.com/";
                string redirectUri = "http://localhost";
                IConfidentialClientApplication app = ConfidentialClientApplicationBuilder.Create(ClientId).WithClientSecret(SecretId).WithAuthority(new Uri(authority + tenantId)).WithRedirectUri(redirectUri).Build();
                string[] Scopes = { "https://outlook.office365.com/.default" };
                Microsoft.Identity.Client.AuthenticationResult result = app.AcquireTokenForClient(Scopes).ExecuteAsync().Result;
                if (!string.IsNullOrEmpty(result.AccessToken))
                {
                    AccessToken = result.AccessToken;
                    service2Exchangeservice.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                    service2Exchangeservice.Credentials = new OAuthCredentials(result.AccessToken);
                }

                 service2Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Email);

                FolderView folderview = new FolderView(Int32.MaxValue);

                folderview.PropertySet = new PropertySet(BasePropertySet.IdOnly, FolderSchema.DisplayName);
                if (connectionto == 1)
                {
                    service2Exchangeservice.FindFolders(WellKnownFolderName.MsgFolderRoot, folderview);
                }
                else if (connectionto == 2)
                {
                    service2Exchangeservice.FindFolders(WellKnownFolderName.ArchiveMsgFolderRoot, folderview);
                }
                else if (connectionto == 3)
                {
                    service2Exchangeservice.FindFolders(WellKnownFolderName.PublicFoldersRoot, folderview);
                }
                else
                {
                    service2Exchangeservice.FindFolders(WellKnownFolderName.MsgFolderRoot, folderview);
                }
                Mailbox sorceMailBox = new Mailbox(Email);

                FolderId folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, sorceMailBox);
                Folder.Bind(service2Exchangeservice, folderid).Load();
                if (!string.IsNullOrEmpty(DestinationMail))
                {
                    service2Exchangeservice.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                    
                    if (connectionto == 2)
                    {
                        folderid = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, DestinationMail);
                    }
                    else if (connectionto == 1)
                    {
                        folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, DestinationMail);
                    }
                    else if(connectionto == 3)
                    {
                        folderid = new FolderId(WellKnownFolderName.PublicFoldersRoot, DestinationMail);
                    }
                    else
                    {
                        folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, DestinationMail);
                    }

                    Folder.Bind(service2Exchangeservice, folderid).Load();
                }
                Ex_autoService = service2Exchangeservice;

                return service2Exchangeservice;
            }
            catch (Exception ex)
            {
                failurereason = ex.GetBaseException().Message;
                return null;
            }
        }

        //To make a M365 connection without any parameter
        public async Task M365AutoAppConnection()
        {
            ExchangeService Exchangeservice=null;
            mailid = null;
            AccessToken = null;
            AuthenticationResult result;
            IPublicClientApplication app = MsalAppBuilder.GetInstance();

            LoadingDialog loadingDialog = new LoadingDialog();
            loadingDialog.Show();
            var accounts = app.GetAccountsAsync();

            try
            {
                if (_form.M365IndividualService)
                {
                    result = await Task.Run(() => app.AcquireTokenInteractive(scopes).ExecuteAsync());
                }
                else
                {
                    result = await Task.Run(() => app.AcquireTokenInteractive(Globalscopes).ExecuteAsync());
                }

                Console.WriteLine("Access token acquired.");
                AccessToken = result.AccessToken;

                if(_form.M365IndividualService == true)
                {
                    if (result.AccessToken != null)
                    {
                        
                        mailid = result.Account?.Username;
                        

                    }
                }
                

            }
            catch (MsalException ex)
            {
                Console.WriteLine("Error Acquiring Token: " + ex.Message);
                loadingDialog.Close();
                return;
            }
            Exchangeservice = M365_MakeConn(result.AccessToken);
            if (Exchangeservice != null)
            {
                _form._service = Exchangeservice;
            }
            
            loadingDialog.Close();

        }

        public class TokenCredentialFromAccessToken : TokenCredential
        {
            private readonly string _accessToken;

            public TokenCredentialFromAccessToken(string accessToken)
            {
                _accessToken = accessToken;
            }

            public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
            {
                return new AccessToken(_accessToken, DateTimeOffset.Now.AddHours(1));
            }

            public override ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
            {
                return new ValueTask<AccessToken>(new AccessToken(_accessToken, DateTimeOffset.Now.AddHours(1)));
            }
        }
            public async Task GenerateIndividualM365Service()
        {
            try
            {

                LoadingDialog loadingDialog = new LoadingDialog();
                loadingDialog.Show();
                var pca = PublicClientApplicationBuilder
                    .Create(clientId)
                    .WithAuthority(authority)
                    .WithRedirectUri("http://localhost:5000/signin-oidc")
                    .Build();

                AuthenticationResult authResult = null;

                IEnumerable<IAccount> accounts = await pca.GetAccountsAsync();
                try
                {
                    if (accounts.Any())
                    {
                        // If multiple accounts are cached, you may let the user choose.
                        authResult = await pca
                            .AcquireTokenSilent(ewsScopes, accounts.First())
                            .ExecuteAsync();
                    }
                }
                catch (MsalUiRequiredException)
                {
                    // No token cached or expired; do interactive login
                }

                if (authResult == null)
                {
                    authResult = await pca
                        .AcquireTokenInteractive(ewsScopes)
                        .WithPrompt(Prompt.SelectAccount) // or ForceConsent for fresh consent
                        .ExecuteAsync();
                    AccessToken = authResult.AccessToken;
                    if (authResult.AccessToken != null)
                    {

                        mailid = authResult.Account?.Username;

                    }
                }
                

                    // Create EWS service
                    var service = new ExchangeService(ExchangeVersion.Exchange2013_SP1)
                    {
                        Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx")
                    };
                    service.Credentials = new OAuthCredentials(authResult.AccessToken);

                if (service != null)
                {
                    _form._service = service;
                }
                loadingDialog.Close();


            }
            catch (Exception ex)
            {
                LogManager.Logs($"Exception: {ex.Message}");
            }
        }

        
        public async Task SilentTokenGeneration(string target)
        {
            IPublicClientApplication app = MsalAppBuilder.GetInstance();
            IEnumerable<IAccount> accounts = await app.GetAccountsAsync();
            IAccount firstAccount = accounts.FirstOrDefault();
            foreach (var item in accounts)
            {
                if (item.Username == mailid)
                {
                    firstAccount = item;
                    break;
                }
            }
            try
            {
                try
                {
                    if (_form.M365IndividualService)
                    {
                        var result = await app.AcquireTokenSilent(scopes, firstAccount)
                        .ExecuteAsync();

                        string accesstoken = result.AccessToken;


                        if (accesstoken != null)
                        {

                            Regeneratedservice = M365_MakeConn(accesstoken);
                        }
                    }
                    else
                    {
                        var result = await app.AcquireTokenSilent(Globalscopes, accounts.FirstOrDefault())
                                 .ExecuteAsync();

                        string accesstoken = result.AccessToken;


                        if (accesstoken != null)
                        {

                            Regeneratedservice = M365_MakeConn(accesstoken,target);
                        }

                    }    
                        
                }
                catch (MsalException ex)
                {
                    // Acquiring a token interactively will always show the UI
                    await app.AcquireTokenInteractive(scopes)
                    .ExecuteAsync();
                }

            }
            catch (MsalUiRequiredException ex)
            {
                // Acquiring a token interactively will always show the UI
                await app.AcquireTokenInteractive(scopes)
                .ExecuteAsync();
            }
        }

        //To Regenerate a M365 service after sometime because token usually expires by 1 hour
        public ExchangeService ServiceRegenration(string target)
        {
            SilentTokenGeneration(target).GetAwaiter().GetResult();
            ExchangeService exchangeService = Regeneratedservice;
           
            

            if(exchangeService != null)
            {
                return exchangeService;
            }
            return null;
        }

        //To make a M365 connection as we have the access token already
        public ExchangeService M365_MakeConn(string token, string DestinationMail = "")
        {
            ExchangeService service = new ExchangeService();
            try
            {

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                if(!string.IsNullOrEmpty(token))
                {

                    service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                    service.Credentials = new OAuthCredentials(token);

                    if (!string.IsNullOrEmpty(DestinationMail))
                    {
                        service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                        Mailbox destinationMailBox = new Mailbox(DestinationMail);
                        FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot, destinationMailBox);
                        Folder.Bind(service, folderId).Load();
                    }
                    return service;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error while connecting to M365 in M365_MakeConn func :  " + ex.Message);
                return null;
            }
        }

        #region Token Generation Classes
        public static class TokenCacheHelper
        {
            private static readonly string CacheFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuavaVex", "msal_cache.dat");
            private static readonly object FileLock = new object();

            public static void EnableSerialization(ITokenCache tokenCache)
            {
                tokenCache.SetBeforeAccess(BeforeAccessNotification);
                tokenCache.SetAfterAccess(AfterAccessNotification);
            }

            private static void BeforeAccessNotification(TokenCacheNotificationArgs args)
            {
                lock (FileLock)
                {
                    if (System.IO.File.Exists(CacheFilePath))
                    {
                        byte[] data = System.IO.File.ReadAllBytes(CacheFilePath);
                        args.TokenCache.DeserializeMsalV3(data);
                    }
                }
            }

            private static void AfterAccessNotification(TokenCacheNotificationArgs args)
            {
                if (args.HasStateChanged)
                {
                    lock (FileLock)
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(CacheFilePath));
                        System.IO.File.WriteAllBytes(CacheFilePath, args.TokenCache.SerializeMsalV3());
                    }
                }
            }
        }
        public static class MsalAppBuilder
        {
            private static IPublicClientApplication _app;

            public static IPublicClientApplication GetInstance()
            {
                if (_app == null)
                {
                    _app = PublicClientApplicationBuilder
                        .Create(Connection.clientId)
                        .WithAuthority(AzureCloudInstance.AzurePublic, Connection.tenantId)
                        .WithRedirectUri(Connection.redirectUri)
                        .Build();
                    Connection.TokenCacheHelper.EnableSerialization(_app.UserTokenCache);
                }
                return _app;
            }

        }
       
        #endregion
    }
}
