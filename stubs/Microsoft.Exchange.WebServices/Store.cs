// Stand-in for the Exchange server behind the EWS managed API: it keeps hosts, accounts, mailboxes,
// folders and items on disk and answers each request with the results and errors a server gives.
// Layout, data folder and environment variable: see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Answers each EWS request from a directory tree under DataRoot. The tree has one folder per
    /// host, which holds an accounts file, one folder per mailbox named by its SMTP address, and a
    /// public folder tree. Each request method other than HostForAccount takes the Sync lock and
    /// calls Open. Open maps the Url host to a host folder, checks the credentials and picks the
    /// acting mailbox. For folders and items, FolderDir then turns a FolderId into a directory and
    /// creates a mailbox's default folders on first use. Folders are directories marked by a
    /// folder.json, and items are &lt;guid&gt;.json files with a message's MIME bytes in a matching
    /// .eml.
    /// </summary>
    internal static class Store
    {
        const string EnvVar = "QUAVAVEX_EWS_DATA", AccountsFile = "accounts.txt", FolderFile = "folder.json";
        const string PrimaryDir = "root", ArchiveDir = "archive", PublicDir = "public", OAuthHost = "outlook.office365.com";
        const string Unauthorized = "The request failed. The remote server returned an error: (401) Unauthorized.";
        const string NoMailbox = "The SMTP address has no mailbox associated with it.";
        const string AccessDenied = "Access is denied. Check credentials and try again.";

        static readonly object Sync = new object();
        static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            Formatting = Formatting.Indented, Converters = { new StringEnumConverter() }
        });

        // The folders a new mailbox gets under MsgFolderRoot: display name and folder class.
        static readonly string[][] PrimaryFolders =
        {
            new[] { "Inbox", "IPF.Note" }, new[] { "Sent Items", "IPF.Note" }, new[] { "Deleted Items", "IPF.Note" },
            new[] { "Drafts", "IPF.Note" }, new[] { "Junk Email", "IPF.Note" }, new[] { "Contacts", "IPF.Contact" },
            new[] { "Calendar", "IPF.Appointment" }, new[] { "Tasks", "IPF.Task" }, new[] { "Notes", "IPF.StickyNote" },
            new[] { "Journal", "IPF.Journal" }
        };

        internal static string DataRoot
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable(EnvVar);
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".quavavex-ews");
                return Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
        }

        // ---------------------------------------------------------------- hosts, accounts, sign-in

        static string Child(string parent, string name) => Directory.Exists(parent)
            ? Directory.GetDirectories(parent).FirstOrDefault(d => string.Equals(Path.GetFileName(d), name, StringComparison.OrdinalIgnoreCase))
            : null;

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>A mailbox is a folder of the host named by its SMTP address.</summary>
        static string MailboxDir(string hostDir, string address) => address != null && address.IndexOf('@') > 0 ? Child(hostDir, address) : null;

        /// <summary>Lines "address password" (the password is the rest of the line); blank lines and # comments skipped.</summary>
        static IEnumerable<KeyValuePair<string, string>> Accounts(string hostDir)
        {
            string file = Path.Combine(hostDir, AccountsFile);
            if (!File.Exists(file)) yield break;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                int i = line.IndexOfAny(new[] { ' ', '\t' });
                yield return i < 0 ? new KeyValuePair<string, string>(line, "")
                                   : new KeyValuePair<string, string>(line.Substring(0, i), line.Substring(i + 1).Trim());
            }
        }

        internal static string HostForAccount(string address)
        {
            if (string.IsNullOrEmpty(address) || address.IndexOf('@') < 0 || !Directory.Exists(DataRoot)) return null;
            lock (Sync)
            {
                var hosts = Directory.GetDirectories(DataRoot).Where(h => Accounts(h).Any(a => Same(a.Key, address)))
                    .Select(Path.GetFileName).ToList();
                string domain = address.Substring(address.IndexOf('@') + 1);
                return hosts.FirstOrDefault(h => Same(h, domain)) ?? hosts.FirstOrDefault();
            }
        }

        /// <summary>What one request runs as: the host folder, the signed-in user (null for a token naming
        /// no user) and the mailbox the request acts for (the impersonated one, else the user's).</summary>
        sealed class Request
        {
            public string HostDir, User, Impersonated;
            public string ActingMailbox => Impersonated ?? User;
        }

        static Request Open(ExchangeService service, string operation)
        {
            if (service.Url == null) throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");
            // The library writes the SOAP messages selected by TraceFlags. This stub prints only
            // the operation name and Url to the console and never reads TraceFlags.
            if (service.TraceEnabled) Console.WriteLine("EWS trace: " + operation + " " + service.Url);
            string host = service.Url.Host;
            var r = new Request
            {
                HostDir = Child(DataRoot, host) ?? throw new ServiceRequestException(
                    "The request failed. The remote name could not be resolved: '" + host + "'",
                    new WebException("The remote name could not be resolved: '" + host + "'", WebExceptionStatus.NameResolutionFailure))
            };
            switch (service.Credentials)
            {
                case OAuthCredentials o when !string.IsNullOrEmpty(o.Token) && Same(Path.GetFileName(r.HostDir), OAuthHost):
                    r.User = TokenUser(o.Token);
                    break;
                case WebCredentials w when Accounts(r.HostDir).Any(a => Same(a.Key, w.User) && a.Value == (w.Password ?? "")):
                    r.User = w.User;
                    break;
                default:
                    throw new ServiceRequestException(Unauthorized,
                        new WebException("The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError));
            }
            if (service.ImpersonatedUserId != null)
            {
                string id = service.ImpersonatedUserId.Id;
                if (string.IsNullOrEmpty(id)) throw new ArgumentException("The Id property of ImpersonatedUserId must be set.");
                if (MailboxDir(r.HostDir, id) == null) throw new ServiceResponseException(NoMailbox);
                r.Impersonated = id;
            }
            return r;
        }

        /// <summary>The user a JWT names (upn, preferred_username, unique_name or email claim), else null.
        /// The token is not validated: that is the sign-in service's job.</summary>
        static string TokenUser(string token)
        {
            try
            {
                string p = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
                var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(p.PadRight(p.Length + (4 - p.Length % 4) % 4, '='))));
                return new[] { "upn", "preferred_username", "unique_name", "email" }.Select(c => (string)claims[c]).FirstOrDefault(v => !string.IsNullOrEmpty(v));
            }
            catch (Exception) { return null; }
        }

        // ---------------------------------------------------------------- folders on disk

        static string IdOf(string path) =>
            Convert.ToBase64String(Encoding.UTF8.GetBytes(path.Substring(DataRoot.Length + 1).Replace('\\', '/'))).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// An id here is the folder's or item's path below DataRoot in URL-safe base64 without
        /// padding. Anyone who decodes it can read it, unlike a server's ids, which are opaque.
        /// </summary>
        static string PathOf(string id)
        {
            try
            {
                string b = id.Replace('-', '+').Replace('_', '/');
                string rel = Encoding.UTF8.GetString(Convert.FromBase64String(b.PadRight(b.Length + (4 - b.Length % 4) % 4, '=')));
                if (rel.Split('/').Any(s => s.Length == 0 || s == "." || s == "..")) return null;
                return Path.Combine(DataRoot, rel.Replace('/', Path.DirectorySeparatorChar));
            }
            catch (FormatException) { return null; }
        }

        static JObject ReadMeta(string dir) => JObject.Parse(File.ReadAllText(Path.Combine(dir, FolderFile)));

        static void WriteMeta(string dir, string displayName, string folderClass)
        {
            Directory.CreateDirectory(dir);
            var meta = new JObject { ["Id"] = IdOf(dir), ["DisplayName"] = displayName, ["FolderClass"] = folderClass };
            File.WriteAllText(Path.Combine(dir, FolderFile), meta.ToString());
        }

        static void EnsureFolder(string dir, string displayName, string folderClass)
        {
            if (!File.Exists(Path.Combine(dir, FolderFile))) WriteMeta(dir, displayName, folderClass);
        }

        static IEnumerable<string> Children(string dir) =>
            Directory.GetDirectories(dir).Where(d => File.Exists(Path.Combine(d, FolderFile))).OrderBy(d => d, StringComparer.OrdinalIgnoreCase);

        /// <summary>A mailbox gets its primary and archive roots and the default folders on first use.</summary>
        static void EnsureMailbox(string mailboxDir)
        {
            string root = Path.Combine(mailboxDir, PrimaryDir);
            EnsureFolder(root, "Top of Information Store", "IPF.Note");
            foreach (var f in PrimaryFolders) EnsureFolder(Path.Combine(root, f[0]), f[0], f[1]);
            EnsureFolder(Path.Combine(mailboxDir, ArchiveDir), "Top of Information Store", "IPF.Note");
        }

        static string FolderDir(Request r, FolderId id)
        {
            if (id.UniqueId != null)
            {
                string dir = PathOf(id.UniqueId) ?? throw new ServiceResponseException("Id is malformed.");
                if (!File.Exists(Path.Combine(dir, FolderFile))) throw new ServiceResponseException("The specified object was not found in the store.");
                string[] seg = dir.Substring(DataRoot.Length + 1).Split(Path.DirectorySeparatorChar);
                if (seg.Length < 2 || !Same(seg[0], Path.GetFileName(r.HostDir)) || !(Same(seg[1], PublicDir) || Same(seg[1], r.ActingMailbox)))
                    throw new ServiceResponseException(AccessDenied);
                return dir;
            }
            if (id.FolderName == WellKnownFolderName.PublicFoldersRoot)
            {
                string pub = Path.Combine(r.HostDir, PublicDir);
                EnsureFolder(pub, "Public Folders", "IPF.Note");
                return pub;
            }
            string mailbox = id.Mailbox?.Address ?? r.ActingMailbox
                ?? throw new ServiceResponseException("The access token names no mailbox: impersonate one or name it in the folder id.");
            // Only the acting mailbox and the host's public folders can be reached. A server would
            // honour folder permissions and delegate access to another mailbox, but this stub
            // answers any other mailbox with access denied.
            if (!Same(mailbox, r.ActingMailbox)) throw new ServiceResponseException(AccessDenied);
            string mailboxDir = MailboxDir(r.HostDir, mailbox) ?? throw new ServiceResponseException(NoMailbox);
            EnsureMailbox(mailboxDir);
            switch (id.FolderName)
            {
                case WellKnownFolderName.MsgFolderRoot: return Path.Combine(mailboxDir, PrimaryDir);
                case WellKnownFolderName.ArchiveMsgFolderRoot: return Path.Combine(mailboxDir, ArchiveDir);
                default: return Path.Combine(mailboxDir, PrimaryDir, id.FolderName.ToString());
            }
        }

        static void Fill(Folder folder, string dir)
        {
            var meta = ReadMeta(dir);
            folder.Id = new FolderId(IdOf(dir));
            folder.DisplayName = (string)meta["DisplayName"];
            folder.FolderClass = (string)meta["FolderClass"];
        }

        internal static IEnumerable<string> ResolveName(ExchangeService service, string text)
        {
            lock (Sync)
            {
                var r = Open(service, "ResolveNames");
                return Directory.GetDirectories(r.HostDir).Select(Path.GetFileName)
                    .Where(n => n.IndexOf('@') > 0 && n.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).Take(100).ToList();
            }
        }

        internal static FindFoldersResults FindFolders(ExchangeService service, FolderId parent, SearchFilter filter, int pageSize)
        {
            lock (Sync)
            {
                var r = Open(service, "FindFolder");
                var result = new FindFoldersResults();
                foreach (string dir in Children(FolderDir(r, parent)))
                {
                    var folder = new Folder(service);
                    Fill(folder, dir);
                    if (result.Folders.Count < pageSize && (filter == null || filter.Matches(folder))) result.Folders.Add(folder);
                }
                return result;
            }
        }

        internal static void LoadFolder(ExchangeService service, FolderId id, Folder folder)
        {
            lock (Sync) Fill(folder, FolderDir(Open(service, "GetFolder"), id));
        }

        internal static void CreateFolder(ExchangeService service, FolderId parent, Folder folder)
        {
            lock (Sync)
            {
                string parentDir = FolderDir(Open(service, "CreateFolder"), parent);
                if (string.IsNullOrWhiteSpace(folder.DisplayName)) throw new ServiceResponseException("The folder must have a display name.");
                if (Children(parentDir).Any(d => Same((string)ReadMeta(d)["DisplayName"], folder.DisplayName)))
                    throw new ServiceResponseException("A folder with the specified name already exists.");
                // Directory name: the display name made safe for any file system, numbered if taken.
                var safe = new StringBuilder();
                foreach (char c in folder.DisplayName.Trim()) safe.Append(c < 32 || "<>:\"/\\|?*".IndexOf(c) >= 0 ? '_' : c);
                string stem = safe.ToString().TrimEnd('.', ' ');
                if (stem.Length == 0) stem = "_";
                string dir = Path.Combine(parentDir, stem);
                for (int n = 2; Directory.Exists(dir) || File.Exists(dir); n++) dir = Path.Combine(parentDir, stem + " (" + n + ")");
                WriteMeta(dir, folder.DisplayName, folder.FolderClass);
                Fill(folder, dir);
            }
        }

        // ---------------------------------------------------------------- items on disk

        /// <summary>The server's refusal when an item's class does not fit the folder's class, else null.</summary>
        static string Misfit(Item item, string folderClass)
        {
            bool Is(string cls) => (folderClass ?? "").StartsWith(cls, StringComparison.OrdinalIgnoreCase);
            string ic = item.ItemClass ?? "";
            if (item is Contact && !Is("IPF.Contact")) return "Cannot create a contact in a non-contact folder.";
            if (item is Appointment && !Is("IPF.Appointment")) return "Cannot create a calendar item in a non-calendar folder.";
            if (item is Task && !Is("IPF.Task")) return "Cannot create a task in a non-task Folder.";
            if (item is EmailMessage && ic.StartsWith("IPM.StickyNote", StringComparison.OrdinalIgnoreCase) && !Is("IPF.StickyNote"))
                return "Cannot create a notes in a non-notes folder.";
            if (item is EmailMessage && ic.StartsWith("IPM.Activity", StringComparison.OrdinalIgnoreCase) && !Is("IPF.Journal") && !Is("IPF.Activity"))
                return "Cannot create a journal in a non-journal folder.";
            return null;
        }

        /// <summary>Writes &lt;guid&gt;.json (type, properties that were set, extended properties, attachments)
        /// and, for a message with MIME content, its bytes as &lt;guid&gt;.eml beside it.</summary>
        static void Write(Item item, string jsonPath)
        {
            foreach (var a in item.Attachments.OfType<FileAttachment>().Where(a => a.Content == null && a.FileName != null))
                a.Content = File.ReadAllBytes(a.FileName);
            var o = new JObject { ["Type"] = item.GetType().Name, ["Id"] = item.Id.UniqueId };
            foreach (var p in item.Props.Where(p => p.Value != null && !(p.Value is System.Collections.ICollection c && c.Count == 0)))
                o[p.Key] = JToken.FromObject(p.Value, Json);
            if (item.Extended.Count > 0) o["ExtendedProperties"] = JToken.FromObject(item.Extended.Values, Json);
            string eml = Path.ChangeExtension(jsonPath, ".eml");
            if (item is EmailMessage m && m.MimeContent?.Content != null)
            {
                File.WriteAllBytes(eml, m.MimeContent.Content);
                o["MimeContent"] = Path.GetFileName(eml);
                o["CharacterSet"] = m.MimeContent.CharacterSet;
            }
            File.WriteAllText(jsonPath, o.ToString(Formatting.Indented, new StringEnumConverter()));
        }

        static string ItemPath(Request r, Item item)
        {
            if (item.Id == null) throw new InvalidOperationException("This item has not been saved yet.");
            string path = PathOf(item.Id.UniqueId);
            if (path == null || !File.Exists(path)) throw new ServiceResponseException("The specified object was not found in the store.");
            FolderDir(r, new FolderId(IdOf(Path.GetDirectoryName(path))));   // same access rule as its folder
            return path;
        }

        internal static void SaveItem(Item item, FolderId parent)
        {
            lock (Sync)
            {
                var r = Open(item.Service, "CreateItem");
                if (item.Id != null) throw new InvalidOperationException("This item already exists on the server; use Update to change it.");
                string dir = FolderDir(r, parent);
                string misfit = Misfit(item, (string)ReadMeta(dir)["FolderClass"]);
                if (misfit != null) throw new ServiceResponseException(misfit);
                string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".json");
                item.Id = new ItemId(IdOf(path));
                try { Write(item, path); }
                catch { item.Id = null; File.Delete(path); File.Delete(Path.ChangeExtension(path, ".eml")); throw; }
            }
        }

        internal static void UpdateItem(Item item)
        {
            lock (Sync) Write(item, ItemPath(Open(item.Service, "UpdateItem"), item));
        }

        internal static void MoveItem(Item item, FolderId destination)
        {
            lock (Sync)
            {
                var r = Open(item.Service, "MoveItem");
                string from = ItemPath(r, item);
                string to = Path.Combine(FolderDir(r, destination), Path.GetFileName(from));
                if (to == from) return;
                string eml = Path.ChangeExtension(from, ".eml");
                if (File.Exists(eml)) File.Move(eml, Path.ChangeExtension(to, ".eml"));
                File.Move(from, to);
                item.Id = new ItemId(IdOf(to));
                Write(item, to);   // its Id field follows the move
            }
        }
    }
}
