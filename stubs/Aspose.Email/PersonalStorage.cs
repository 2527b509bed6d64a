// STAND-IN for the Aspose.Email library (namespace Aspose.Email.Storage.Pst): the OST/PST store
// that QuavaVex reads (Form1.MailboxMigration OstToPSTMigration, MigrateToExchange_M365; Form1.PstFolderWalk ProcessFolder;
// Form1.ExchangeFolderWalk ProcessEx_M365Folder; Form1.FoldersAndMail GetTotalItemCount) and writes (the PST export). Written
// from those callers only; it does not read or write Outlook's binary OST/PST format.
//
// STORE FORMAT (the stand-in's own; see README.md and the sample store sample.ost beside it).
// A store file is UTF-8 text, one JSON object per line ("JSON Lines"):
//   line 1, header:  {"store":"QuavaVex stand-in PST","version":1,"formatVersion":"Unicode"}
//   folder record:   {"type":"folder","entryId":"..","parentId":"..","displayName":"Inbox",
//                     "containerClass":"IPF.Note"}   (the root folder has no parentId; it is the
//                     first folder record without one)
//   message record:  {"type":"message","entryId":"..","folderId":"..","messageClass":"IPM.Note",
//                     ...the item's fields, described in Mapi.cs (MapiMessage)}
// A parent folder's record comes before its sub-folders' and items' records. Records are only
// ever appended: every AddSubFolder / CreatePredefinedFolder / AddMessage writes its line to disk
// at once, so the file is complete even when a caller never disposes the store (Form1.MailboxMigration does
// not dispose the store it creates). Entry ids are strings, unique in a file and kept as written,
// so they stay the same each time a file is opened. Unknown fields of a record are kept as they
// are when an item is copied to another store.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using Aspose.Email.Mapi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aspose.Email.Storage.Pst
{
    /// <summary>Format version of a new store; the stand-in writes it into the header only.</summary>
    public enum FileFormatVersion { Unicode }

    /// <summary>Mail folders that <see cref="PersonalStorage.CreatePredefinedFolder"/> makes.</summary>
    public enum StandardIpmFolder { Inbox, SentItems, Drafts, JunkEmail, Notes }

    /// <summary>An open store file: read with <see cref="FromFile"/>, made with <see cref="Create"/>.</summary>
    public sealed class PersonalStorage : IDisposable
    {
        internal const string Marker = "QuavaVex stand-in PST";
        readonly string path;
        readonly bool writable;
        readonly object writeLock = new object();
        bool disposed;

        PersonalStorage(string path, bool writable) { this.path = path; this.writable = writable; }

        public FolderInfo RootFolder { get; private set; }

        /// <summary>Opens a store file. A missing file throws FileNotFoundException; a file that is
        /// not a store of this format throws InvalidDataException.</summary>
        public static PersonalStorage FromFile(string path, bool writable)
        {
            var pst = new PersonalStorage(path, writable);
            var folders = new Dictionary<string, FolderInfo>();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                // A store starts with its JSON header; anything else (an Outlook binary file, say) is refused before reading lines.
                if (stream.ReadByte() != '{')
                    throw new InvalidDataException("'" + path + "' is not a personal storage file of a known format.");
                stream.Position = 0;
                JObject header = ReadRecord(reader.ReadLine(), path, 1);
                if (header == null || (string)header["store"] != Marker)
                    throw new InvalidDataException("'" + path + "' is not a personal storage file of a known format.");
                string line;
                for (int n = 2; (line = reader.ReadLine()) != null; n++)
                {
                    JObject rec = ReadRecord(line, path, n);
                    if (rec == null) continue;
                    string id = (string)rec["entryId"];
                    if (string.IsNullOrEmpty(id))
                        throw new InvalidDataException($"'{path}' line {n}: record without entryId.");
                    string type = (string)rec["type"];
                    if (type == "folder")
                    {
                        string parentId = (string)rec["parentId"];
                        FolderInfo parent = null;
                        if (!string.IsNullOrEmpty(parentId) && !folders.TryGetValue(parentId, out parent))
                            throw new InvalidDataException($"'{path}' line {n}: unknown parent folder {parentId}.");
                        var folder = new FolderInfo(pst, parent, rec);
                        folders[id] = folder;
                        if (parent != null) parent.subFolders.Add(folder);
                        else if (pst.RootFolder == null) pst.RootFolder = folder;
                        else throw new InvalidDataException($"'{path}' line {n}: a second root folder.");
                    }
                    else if (type == "message")
                    {
                        if (!folders.TryGetValue((string)rec["folderId"] ?? "", out FolderInfo folder))
                            throw new InvalidDataException($"'{path}' line {n}: message in an unknown folder.");
                        folder.messages.Add(new MessageInfo(rec));
                    }
                    else throw new InvalidDataException($"'{path}' line {n}: unknown record type '{type}'.");
                }
            }
            return pst;
        }

        /// <summary>Makes a new, empty store file (an existing file is replaced) with an unnamed root
        /// folder, and opens it for writing.</summary>
        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            var header = new JObject { ["store"] = Marker, ["version"] = 1, ["formatVersion"] = version.ToString() };
            var root = new JObject { ["type"] = "folder", ["entryId"] = NewEntryId(), ["displayName"] = "", ["containerClass"] = "" };
            File.WriteAllText(path, header.ToString(Formatting.None) + "\n" + root.ToString(Formatting.None) + "\n", new UTF8Encoding(false));
            var pst = new PersonalStorage(path, true);
            pst.RootFolder = new FolderInfo(pst, null, root);
            return pst;
        }

        /// <summary>Adds one of the standard mail folders under the root folder.</summary>
        public FolderInfo CreatePredefinedFolder(string name, StandardIpmFolder folder)
            => RootFolder.AddSubFolder(name, folder == StandardIpmFolder.Notes ? "IPF.StickyNote" : "IPF.Note");

        /// <summary>Reads the full item behind a content-table entry.</summary>
        public MapiMessage ExtractMessage(MessageInfo messageInfo)
        {
            if (messageInfo == null) throw new ArgumentNullException(nameof(messageInfo));
            return new MapiMessage((JObject)messageInfo.record.DeepClone());
        }

        /// <summary>Closes the store; it cannot be written to afterwards.</summary>
        public void Dispose() { disposed = true; }

        internal void Append(JObject record)
        {
            if (disposed) throw new ObjectDisposedException(nameof(PersonalStorage));
            if (!writable) throw new InvalidOperationException("The personal storage '" + path + "' is opened read-only.");
            lock (writeLock)
                using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    byte[] bytes = new UTF8Encoding(false).GetBytes(record.ToString(Formatting.None) + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                }
        }

        internal static string NewEntryId() => Guid.NewGuid().ToString("N").ToUpperInvariant();

        static JObject ReadRecord(string line, string path, int n)
        {
            if (line == null) return null;
            if (line.Trim().Length == 0) return null;
            try
            {
                // Dates stay text, so a copied item keeps them exactly as written.
                using (var jr = new JsonTextReader(new StringReader(line)) { DateParseHandling = DateParseHandling.None })
                    return JObject.Load(jr);
            }
            catch (JsonException ex)
            {
                throw new InvalidDataException($"'{path}' line {n} is not a store record: {ex.Message}", ex);
            }
        }
    }

    /// <summary>A folder of a store.</summary>
    public sealed class FolderInfo
    {
        readonly PersonalStorage store;
        readonly FolderInfo parent;
        readonly JObject record;
        internal readonly List<FolderInfo> subFolders = new List<FolderInfo>();
        internal readonly List<MessageInfo> messages = new List<MessageInfo>();

        internal FolderInfo(PersonalStorage store, FolderInfo parent, JObject record)
        {
            this.store = store; this.parent = parent; this.record = record;
        }

        public string DisplayName => (string)record["displayName"] ?? "";
        /// <summary>IPF.Note, IPF.Appointment, IPF.Contact, IPF.Task, IPF.StickyNote, IPF.Journal, or "".</summary>
        public string ContainerClass => (string)record["containerClass"] ?? "";
        public string EntryIdString => (string)record["entryId"];
        /// <summary>Number of items directly in this folder.</summary>
        public int ContentCount => messages.Count;

        public IList<FolderInfo> GetSubFolders() => subFolders.ToList();
        public MessageInfoCollection GetContents() => new MessageInfoCollection(messages.ToList());
        public IEnumerable<MessageInfo> EnumerateMessages() => messages.ToList();

        /// <summary>The display names from the root down to this folder, each after a backslash:
        /// "\Root - Mailbox\IPM_SUBTREE\Inbox". An unnamed root adds nothing ("\Inbox").</summary>
        public string RetrieveFullPath()
        {
            string name = DisplayName.Length > 0 ? "\\" + DisplayName : "";
            return parent == null ? name : parent.RetrieveFullPath() + name;
        }

        /// <summary>Adds a sub-folder and writes it to the file. A sub-folder of the same name
        /// (ignoring case) already there makes it throw.</summary>
        public FolderInfo AddSubFolder(string name, string containerClass)
        {
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("A folder needs a name.", nameof(name));
            if (subFolders.Any(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("A folder named '" + name + "' already exists in '" + DisplayName + "'.");
            var rec = new JObject
            {
                ["type"] = "folder", ["entryId"] = PersonalStorage.NewEntryId(), ["parentId"] = EntryIdString,
                ["displayName"] = name, ["containerClass"] = containerClass ?? ""
            };
            store.Append(rec);
            var folder = new FolderInfo(store, this, rec);
            subFolders.Add(folder);
            return folder;
        }

        /// <summary>Copies the item into this folder, writes it to the file and returns its new entry id.</summary>
        public string AddMessage(MapiMessage message)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            var rec = (JObject)message.Record.DeepClone();
            rec.Remove("type"); rec.Remove("entryId"); rec.Remove("folderId");
            rec.AddFirst(new JProperty("folderId", EntryIdString));
            rec.AddFirst(new JProperty("entryId", PersonalStorage.NewEntryId()));
            rec.AddFirst(new JProperty("type", "message"));
            store.Append(rec);
            messages.Add(new MessageInfo(rec));
            return (string)rec["entryId"];
        }
    }

    /// <summary>An entry of a folder's content table; <see cref="PersonalStorage.ExtractMessage"/> reads the item.</summary>
    public sealed class MessageInfo
    {
        internal readonly JObject record;
        internal MessageInfo(JObject record) { this.record = record; }
        public string EntryIdString => (string)record["entryId"];
    }

    /// <summary>A folder's content table.</summary>
    public sealed class MessageInfoCollection : ReadOnlyCollection<MessageInfo>
    {
        internal MessageInfoCollection(IList<MessageInfo> items) : base(items) { }
    }
}
