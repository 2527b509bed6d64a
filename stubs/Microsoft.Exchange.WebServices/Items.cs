// Stand-in for the EWS managed API (Microsoft.Exchange.WebServices): items (mail, contact, appointment,
// task), their property types, attachments and extended properties. Saving writes them into the on-disk
// store of Store.cs (see README.md): the properties that were set go to JSON, MIME content to .eml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType { HTML, Text }
    public enum Sensitivity { Normal, Personal, Private, Confidential }
    public enum Importance { Low, Normal, High }
    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF }
    public enum ItemFlagStatus { Flagged, Complete }
    public enum SendInvitationsMode { SendToNone }
    public enum ConflictResolutionMode { AlwaysOverwrite }
    public enum MapiPropertyType { String, Integer, SystemTime }
    public enum DefaultExtendedPropertySet { Common, Address, PublicStrings }
    public enum DayOfTheWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }
    public enum Month { January = 1, February, March, April, May, June, July, August, September, October, November, December }
    public enum PhysicalAddressKey { Business, Home, Other }
    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }
    public enum ImAddressKey { ImAddress1 }
    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomePhone, HomePhone2,
        Isdn, MobilePhone, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }

    public abstract class Item
    {
        internal readonly ExchangeService Service;
        internal readonly Dictionary<string, object> Props = new Dictionary<string, object>();
        internal readonly Dictionary<string, ExtendedProperty> Extended = new Dictionary<string, ExtendedProperty>();

        protected Item(ExchangeService service, string itemClass)
        {
            Service = service ?? throw new ArgumentNullException(nameof(service));
            ItemClass = itemClass;
        }

        internal T Get<T>([CallerMemberName] string name = null) => Props.TryGetValue(name, out var v) && v != null ? (T)v : default(T);
        internal void Set(object value, [CallerMemberName] string name = null) => Props[name] = value;
        internal T Coll<T>([CallerMemberName] string name = null) where T : class, new()
        {
            if (!(Props.TryGetValue(name, out var v) && v != null)) Props[name] = v = new T();
            return (T)v;
        }

        public ItemId Id { get; internal set; }
        public string ItemClass { get => Get<string>(); set => Set(value); }
        public string Subject { get => Get<string>(); set => Set(value); }
        public MessageBody Body { get => Get<MessageBody>(); set => Set(value); }
        public StringList Categories { get => Coll<StringList>(); set => Set(value); }
        public Importance Importance { get => Get<Importance>(); set => Set(value); }
        public Sensitivity Sensitivity { get => Get<Sensitivity>(); set => Set(value); }
        public bool IsReminderSet { get => Get<bool>(); set => Set(value); }
        public AttachmentCollection Attachments { get => Coll<AttachmentCollection>(); }

        /// <summary>The value is converted to the definition's MAPI type now; null removes the property.</summary>
        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            var d = extendedPropertyDefinition ?? throw new ArgumentNullException(nameof(extendedPropertyDefinition));
            if (value == null) { Extended.Remove(d.Key); return; }
            object v = d.MapiType == MapiPropertyType.Integer ? Convert.ToInt32(value, CultureInfo.InvariantCulture)
                : d.MapiType == MapiPropertyType.SystemTime ? (object)Convert.ToDateTime(value, CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            Extended[d.Key] = new ExtendedProperty(d, v);
        }

        /// <summary>Creates the item in the folder. The folder's class must fit the item (a contact needs a contact folder...).</summary>
        public void Save(FolderId parentFolderId)
        {
            if (parentFolderId == null) throw new ArgumentNullException(nameof(parentFolderId));
            Store.SaveItem(this, parentFolderId);
        }

        public void Save(WellKnownFolderName parentFolderName) => Save(new FolderId(parentFolderName));

        public Item Move(FolderId destinationFolderId)
        {
            if (destinationFolderId == null) throw new ArgumentNullException(nameof(destinationFolderId));
            Store.MoveItem(this, destinationFolderId);
            // Returns this same object. The library returns the item built from the server's
            // response to the move, a different object from the one it was called on.
            return this;
        }

        public void Update(ConflictResolutionMode conflictResolutionMode) => Store.UpdateItem(this);
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service, "IPM.Note") { }
        public MimeContent MimeContent { get; set; }
        public Flag Flag { get => Get<Flag>(); set => Set(value); }
        public EmailAddressCollection ToRecipients => Coll<EmailAddressCollection>();
        public EmailAddressCollection CcRecipients => Coll<EmailAddressCollection>();
        public EmailAddressCollection BccRecipients => Coll<EmailAddressCollection>();
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service, "IPM.Contact") { }
        public string GivenName { get => Get<string>(); set => Set(value); }
        public string Surname { get => Get<string>(); set => Set(value); }
        public string DisplayName { get => Get<string>(); set => Set(value); }
        public string Generation { get => Get<string>(); set => Set(value); }
        public string MiddleName { get => Get<string>(); set => Set(value); }
        public string Initials { get => Get<string>(); set => Set(value); }
        public string NickName { get => Get<string>(); set => Set(value); }
        public string SpouseName { get => Get<string>(); set => Set(value); }
        public string AssistantName { get => Get<string>(); set => Set(value); }
        public string BusinessHomePage { get => Get<string>(); set => Set(value); }
        public string JobTitle { get => Get<string>(); set => Set(value); }
        public string Department { get => Get<string>(); set => Set(value); }
        public string OfficeLocation { get => Get<string>(); set => Set(value); }
        public string Profession { get => Get<string>(); set => Set(value); }
        public string Mileage { get => Get<string>(); set => Set(value); }
        public DateTime? Birthday { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? WeddingAnniversary { get => Get<DateTime?>(); set => Set(value); }
        public StringList Children { get => Coll<StringList>(); set => Set(value); }
        public StringList Companies { get => Coll<StringList>(); set => Set(value); }
        public PhysicalAddressDictionary PhysicalAddresses => Coll<PhysicalAddressDictionary>();
        public PhoneNumberDictionary PhoneNumbers => Coll<PhoneNumberDictionary>();
        public EmailAddressDictionary EmailAddresses => Coll<EmailAddressDictionary>();
        public ImAddressDictionary ImAddresses => Coll<ImAddressDictionary>();
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service, "IPM.Appointment") { }
        public string Location { get => Get<string>(); set => Set(value); }
        public DateTime Start { get => Get<DateTime>(); set => Set(value); }
        public DateTime End { get => Get<DateTime>(); set => Set(value); }
        public bool IsAllDayEvent { get => Get<bool>(); set => Set(value); }
        public int ReminderMinutesBeforeStart { get => Get<int>(); set => Set(value); }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get => Get<LegacyFreeBusyStatus>(); set => Set(value); }
        public AttendeeCollection RequiredAttendees => Coll<AttendeeCollection>();
        public AttendeeCollection OptionalAttendees => Coll<AttendeeCollection>();
        public AttendeeCollection Resources => Coll<AttendeeCollection>();
        public Recurrence Recurrence { get => Get<Recurrence>(); set => Set(value); }

        /// <summary>No invitations are sent by the stand-in in any mode.</summary>
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) => Save(destinationFolderId);
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service, "IPM.Task") { }
        public DateTime? StartDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DueDate { get => Get<DateTime?>(); set => Set(value); }
        public string Mileage { get => Get<string>(); set => Set(value); }
        public string BillingInformation { get => Get<string>(); set => Set(value); }
        public StringList Companies { get => Coll<StringList>(); set => Set(value); }
        public int? ActualWork { get => Get<int?>(); set => Set(value); }
        public double PercentComplete { get => Get<double>(); set => Set(value); }
        public Recurrence Recurrence { get => Get<Recurrence>(); set => Set(value); }
    }

    public sealed class MimeContent
    {
        public MimeContent(string characterSet, byte[] content) { CharacterSet = characterSet; Content = content; }
        public string CharacterSet { get; set; }
        public byte[] Content { get; set; }
    }

    public sealed class MessageBody
    {
        public MessageBody(string text) : this(BodyType.HTML, text) { }
        public MessageBody(BodyType bodyType, string text) { BodyType = bodyType; Text = text; }
        public BodyType BodyType { get; set; }
        public string Text { get; set; }
        public static implicit operator MessageBody(string textBody) => new MessageBody(textBody);
        public override string ToString() => Text ?? "";
    }

    public sealed class Flag
    {
        public ItemFlagStatus FlagStatus { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime CompleteDate { get; set; }
    }

    public sealed class StringList : List<string> { }

    public sealed class EmailAddressCollection : List<EmailAddress>
    {
        public EmailAddress Add(string smtpAddress) { var a = new EmailAddress(smtpAddress); base.Add(a); return a; }
    }

    public sealed class Attendee : EmailAddress
    {
        public Attendee(string smtpAddress) : base(smtpAddress) { }
    }

    public sealed class AttendeeCollection : List<Attendee>
    {
        public Attendee Add(string smtpAddress) { var a = new Attendee(smtpAddress); base.Add(a); return a; }
    }

    public sealed class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }
    }

    public sealed class PhysicalAddressDictionary : Dictionary<PhysicalAddressKey, PhysicalAddressEntry> { }
    public sealed class PhoneNumberDictionary : Dictionary<PhoneNumberKey, string> { }
    public sealed class EmailAddressDictionary : Dictionary<EmailAddressKey, EmailAddress> { }
    public sealed class ImAddressDictionary : Dictionary<ImAddressKey, string> { }

    public abstract class Attachment
    {
        public string Name { get; set; }
    }

    public sealed class FileAttachment : Attachment
    {
        public byte[] Content { get; internal set; }
        internal string FileName;   // a file added by path is read when the item is saved
    }

    public sealed class AttachmentCollection : List<Attachment>
    {
        public FileAttachment AddFileAttachment(string name, byte[] content) => Add(new FileAttachment { Name = name, Content = content });
        public FileAttachment AddFileAttachment(string name, string fileName) => Add(new FileAttachment { Name = name, FileName = fileName });
        FileAttachment Add(FileAttachment a) { base.Add(a); return a; }
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            if (tag < 0 || tag > 0xFFFF) throw new ArgumentOutOfRangeException(nameof(tag));
            Tag = tag; MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            PropertySet = propertySet; Id = id; MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The property name must be set.", nameof(name));
            PropertySet = propertySet; Name = name; MapiType = mapiType;
        }

        public int? Tag { get; }
        public int? Id { get; }
        public string Name { get; }
        public DefaultExtendedPropertySet? PropertySet { get; }
        public MapiPropertyType MapiType { get; }

        internal string Key => Tag != null ? "0x" + Tag.Value.ToString("X4") : PropertySet + ":" + (Id != null ? "0x" + Id.Value.ToString("X4") : Name);
    }

    /// <summary>One extended property as the store keeps it.</summary>
    internal sealed class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition d, object value)
        {
            Property = d.Key; Type = d.MapiType.ToString(); Value = value;
        }
        public string Property { get; }
        public string Type { get; }
        public object Value { get; }
    }

    public abstract class Recurrence
    {
        Recurrence(DateTime startDate, int interval) { StartDate = startDate; Interval = interval; }

        public string Pattern => GetType().Name;
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Any interval is kept here, zero and negative ones too; the library's interval patterns
        /// throw ArgumentOutOfRangeException for an interval below 1.
        /// </summary>
        public int Interval { get; set; }
        public DateTime? EndDate { get; set; }

        public sealed class DailyPattern : Recurrence
        {
            public DailyPattern(DateTime startDate, int interval) : base(startDate, interval) { }
        }

        public sealed class WeeklyPattern : Recurrence
        {
            public WeeklyPattern(DateTime startDate, int interval, params DayOfTheWeek[] daysOfTheWeek) : base(startDate, interval) { DaysOfTheWeek = daysOfTheWeek; }
            public DayOfTheWeek[] DaysOfTheWeek { get; }
        }

        public sealed class MonthlyPattern : Recurrence
        {
            public MonthlyPattern(DateTime startDate, int interval, int dayOfMonth) : base(startDate, interval) { DayOfMonth = dayOfMonth; }
            public int DayOfMonth { get; }
        }

        public sealed class YearlyPattern : Recurrence
        {
            /// <summary>
            /// The library's YearlyPattern has no Interval of its own; here it is fixed at 1 by the
            /// shared base constructor.
            /// </summary>
            public YearlyPattern(DateTime startDate, Month month, int dayOfMonth) : base(startDate, 1) { Month = month; DayOfMonth = dayOfMonth; }
            public Month Month { get; }
            public int DayOfMonth { get; }
        }
    }
}
