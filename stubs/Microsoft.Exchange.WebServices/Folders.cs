// Stand-in for the EWS managed API (Microsoft.Exchange.WebServices): folder ids, folders, views and
// search filters. Folders live in the on-disk store of Store.cs (see README.md).
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Only these eight folder names are defined in this stub; the library's WellKnownFolderName
    /// has many more, such as Inbox, SentItems and DeletedItems.
    /// </summary>
    public enum WellKnownFolderName { MsgFolderRoot, ArchiveMsgFolderRoot, PublicFoldersRoot, Contacts, Calendar, Tasks, Notes, Journal }

    public enum BasePropertySet { IdOnly }

    public sealed class FolderId
    {
        public FolderId(string uniqueId) { UniqueId = uniqueId; }
        public FolderId(WellKnownFolderName folderName) { FolderName = folderName; }
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) { FolderName = folderName; Mailbox = mailbox; }

        public string UniqueId { get; }
        public WellKnownFolderName? FolderName { get; }
        public Mailbox Mailbox { get; }

        /// <summary>
        /// Only a string converts implicitly here; the library also converts a WellKnownFolderName
        /// to a FolderId.
        /// </summary>
        public static implicit operator FolderId(string uniqueId) => new FolderId(uniqueId);
        public override string ToString() => UniqueId ?? FolderName + (Mailbox == null ? "" : " (" + Mailbox.Address + ")");
    }

    public sealed class ItemId
    {
        public ItemId(string uniqueId) { UniqueId = uniqueId; }
        public string UniqueId { get; }
        public override string ToString() => UniqueId;
    }

    public class Folder
    {
        readonly ExchangeService service;

        public Folder(ExchangeService service) { this.service = service ?? throw new ArgumentNullException(nameof(service)); }

        public FolderId Id { get; internal set; }
        public string DisplayName { get; set; }
        public string FolderClass { get; set; }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            if (id == null) throw new ArgumentNullException(nameof(id));
            var folder = new Folder(service);
            Store.LoadFolder(service, id, folder);
            return folder;
        }

        public void Load()
        {
            if (Id == null) throw new InvalidOperationException("This folder has not been saved and cannot be loaded.");
            Store.LoadFolder(service, Id, this);
        }

        /// <summary>Creates the folder under the parent; a sibling with the same display name is an error.</summary>
        public void Save(FolderId parentFolderId)
        {
            if (parentFolderId == null) throw new ArgumentNullException(nameof(parentFolderId));
            if (Id != null) throw new InvalidOperationException("This folder already exists on the server.");
            Store.CreateFolder(service, parentFolderId, this);
        }
    }

    public sealed class FindFoldersResults
    {
        public Collection<Folder> Folders { get; } = new Collection<Folder>();
    }

    public sealed class FolderView
    {
        public FolderView(int pageSize)
        {
            if (pageSize < 1) throw new ArgumentOutOfRangeException(nameof(pageSize));
            PageSize = pageSize;
        }
        public int PageSize { get; }
        public PropertySet PropertySet { get; set; }
    }

    public sealed class PropertySet
    {
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            AdditionalProperties = additionalProperties;
        }
        public BasePropertySet BasePropertySet { get; }
        public PropertyDefinitionBase[] AdditionalProperties { get; }
    }

    public abstract class PropertyDefinitionBase { }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name) { Name = name; }
        public string Name { get; }
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(Folder folder);

        /// <summary>Case-insensitive, as the server compares strings.</summary>
        public sealed class IsEqualTo : SearchFilter
        {
            readonly PropertyDefinitionBase property;
            readonly object value;
            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value) { property = propertyDefinition; this.value = value; }

            internal override bool Matches(Folder folder)
            {
                // Only FolderSchema.DisplayName can be filtered on in this stub, and any other
                // property throws; the library sends the filter to the server, which accepts other
                // folder properties too.
                if (property != FolderSchema.DisplayName) throw new ServiceResponseException("The property can not be used with this type of restriction.");
                return string.Equals(folder.DisplayName, Convert.ToString(value), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
