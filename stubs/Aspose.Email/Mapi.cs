// STAND-IN for the Aspose.Email library (namespace Aspose.Email.Mapi): the items of the stand-in
// store (PersonalStorage.cs describes the file) as the copy methods read them: Form1.PstFolderWalk/ExchangeFolderWalk take
// MessageClass and DeliveryTime, Form1.ExchangeFolderWalk converts mail to .eml, Form1.Contacts/CalendarNotesJournals/TasksAndLicensing copy contacts,
// appointments, notes, journal entries and tasks. Written from those callers only.
//
// ITEM FIELDS of a message record (all optional; names as written in the file):
//   messageClass (IPM.Note when absent), subject, body (plain text), bodyHtml, categories [..],
//   sensitivity (None|Personal|Private|CompanyConfidential), importance (0 low, 1 normal, 2 high),
//   flagStatus (MAPI flag status number), deliveryTime, creationTime, lastModificationTime
//   (ISO 8601), senderName, senderEmailAddress, internetMessageId,
//   recipients [{recipientType: MAPI_TO|MAPI_CC|MAPI_BCC, displayName, emailAddress}],
//   attachments [{longFileName, fileName, binaryData (base64)}], conversationIndex (base64);
//   contact (IPM.Contact): mileage and the objects nameInfo, personalInfo, events,
//     physicalAddresses {homeAddress, workAddress, otherAddress}, professionalInfo, telephones,
//     electronicAddresses {email1, email2, email3}, with the member names of the classes below;
//   appointment (IPM.Appointment): location, startDate, endDate, isAllDay, reminderSet,
//     reminderDelta (minutes), busyStatus (Free|Tentative|Busy|OutOfOffice), recurrence;
//   task (IPM.Task): startDate, dueDate, reminderSet, mileage, billing, companies [..],
//     users {owner}, priority (Low|Normal|High), actualEffort (minutes), percentComplete (0-100),
//     recurrence;
//   note (IPM.StickyNote): color (Blue|Green|Pink|Yellow|White), height, width;
//   recurrence: {pattern: Daily|Weekly|Monthly|Yearly, period, dayOfWeek (Weekly), day (Monthly),
//     endDate}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aspose.Email.Mapi
{
    /// <summary>What <see cref="MapiMessage.ToMapiMessageItem"/> returns: a MapiContact,
    /// MapiCalendar, MapiTask, MapiNote or MapiJournal, or the MapiMessage itself for other classes.</summary>
    public interface IMapiMessageItem { }

    /// <summary>Options of <see cref="MapiMessage.ToMailMessage"/>; the stand-in has none.</summary>
    public sealed class MailConversionOptions { }

    /// <summary>An item read from a store with PersonalStorage.ExtractMessage.</summary>
    public sealed class MapiMessage : IMapiMessageItem, IDisposable
    {
        internal readonly JObject Record;
        internal MapiMessage(JObject record) { Record = record; }

        public string MessageClass => (string)Record["messageClass"] ?? "IPM.Note";
        /// <summary>When the item arrived; DateTime.MinValue when the item has no delivery time.</summary>
        public DateTime DeliveryTime => Record["deliveryTime"]?.ToObject<DateTime?>() ?? DateTime.MinValue;

        /// <summary>The item as an RFC 822 message (see MailMessage.Save).</summary>
        public MailMessage ToMailMessage(MailConversionOptions options) => new MailMessage(Record);

        /// <summary>The typed item for contacts, appointments, tasks, sticky notes and journal
        /// entries (message class or a sub-class of it); any other item is returned as it is.</summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            string c = MessageClass;
            bool Is(string cls) => c.Equals(cls, StringComparison.OrdinalIgnoreCase) || c.StartsWith(cls + ".", StringComparison.OrdinalIgnoreCase);
            MapiMessageItemBase item = Is("IPM.Contact") ? new MapiContact() : Is("IPM.Appointment") ? new MapiCalendar()
                : Is("IPM.Task") ? new MapiTask() : Is("IPM.StickyNote") ? new MapiNote() : Is("IPM.Activity") ? (MapiMessageItemBase)new MapiJournal() : null;
            if (item == null) return this;
            item.Load(Record);
            return item;
        }

        public void Dispose() { }
    }

    /// <summary>Fields that every typed item has.</summary>
    public abstract class MapiMessageItemBase : IMapiMessageItem
    {
        public string MessageClass { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyHtml { get; set; }
        public string[] Categories { get; set; } = new string[0];
        public MapiSensitivity Sensitivity { get; set; }
        public List<MapiRecipient> Recipients { get; set; } = new List<MapiRecipient>();
        public List<MapiAttachment> Attachments { get; set; } = new List<MapiAttachment>();
        /// <summary>The MAPI properties the stand-in derives from the item's fields (see MapiPropertyTag).</summary>
        [JsonIgnore] public MapiPropertyCollection Properties { get; } = new MapiPropertyCollection();

        public string GetPropertyString(long tag) => Properties[tag]?.Value as string;
        public DateTime? GetPropertyDateTime(long tag) => Properties[tag]?.Value as DateTime?;

        internal virtual void Load(JObject record)
        {
            JsonSerializer.CreateDefault().Populate(record.CreateReader(), this);
            MessageClass = MessageClass ?? "IPM.Note";
            Properties.Set(MapiPropertyTag.PR_IMPORTANCE, record["importance"]?.ToObject<int?>());
            Properties.Set(MapiPropertyTag.PR_FLAG_STATUS, record["flagStatus"]?.ToObject<int?>());
            Properties.Set(MapiPropertyTag.PR_CREATION_TIME, record["creationTime"]?.ToObject<DateTime?>());
            Properties.Set(MapiPropertyTag.PR_LAST_MODIFICATION_TIME, record["lastModificationTime"]?.ToObject<DateTime?>());
            Properties.Set(MapiPropertyTag.PR_CONVERSATION_INDEX, record["conversationIndex"]?.ToObject<byte[]>());
            Properties.Set(MapiPropertyTag.PR_DISPLAY_TO, DisplayList(MapiRecipientType.MAPI_TO));
            Properties.Set(MapiPropertyTag.PR_DISPLAY_CC, DisplayList(MapiRecipientType.MAPI_CC));
            Properties.Set(MapiPropertyTag.PR_DISPLAY_BCC, DisplayList(MapiRecipientType.MAPI_BCC));
        }

        // PR_DISPLAY_TO/CC/BCC: the recipients' display names (the address where a name is missing), "; "-separated.
        string DisplayList(MapiRecipientType type)
        {
            var names = Recipients.Where(r => r.RecipientType == type).Select(r => string.IsNullOrEmpty(r.DisplayName) ? r.EmailAddress : r.DisplayName).ToList();
            return names.Count == 0 ? null : string.Join("; ", names);
        }
    }

    public enum MapiSensitivity { None, Personal, Private, CompanyConfidential }

    public enum MapiRecipientType { MAPI_TO = 1, MAPI_CC = 2, MAPI_BCC = 3 }

    public sealed class MapiRecipient
    {
        public MapiRecipientType RecipientType { get; set; } = MapiRecipientType.MAPI_TO;
        public string EmailAddress { get; set; }
        [JsonProperty] internal string DisplayName { get; set; }
    }

    public sealed class MapiAttachment
    {
        public string LongFileName { get; set; }
        public string FileName { get; set; }
        public byte[] BinaryData { get; set; }
    }

    /// <summary>Tags (MAPI property id and type) of the properties the stand-in provides.</summary>
    public static class MapiPropertyTag
    {
        public const long PR_IMPORTANCE = 0x00170003;
        public const long PR_CONVERSATION_INDEX = 0x00710102;
        public const long PR_DISPLAY_BCC = 0x0E02001F;
        public const long PR_DISPLAY_CC = 0x0E03001F;
        public const long PR_DISPLAY_TO = 0x0E04001F;
        public const long PR_FLAG_STATUS = 0x10900003;
        public const long PR_CREATION_TIME = 0x30070040;
        public const long PR_LAST_MODIFICATION_TIME = 0x30080040;
    }

    public sealed class MapiPropertyCollection
    {
        readonly Dictionary<long, MapiProperty> props = new Dictionary<long, MapiProperty>();
        /// <summary>The property with this tag, or null when the item does not have it.</summary>
        public MapiProperty this[long tag] => props.TryGetValue(tag, out MapiProperty p) ? p : null;
        public bool ContainsKey(long tag) => props.ContainsKey(tag);
        internal void Set(long tag, object value) { if (value != null) props[tag] = new MapiProperty(value); }
    }

    /// <summary>One property value. Data gives its bytes as MAPI stores them (32-bit integer, UTF-16
    /// string, FILETIME, binary); Convert.ToInt32 and the other Convert methods give its value.</summary>
    public sealed class MapiProperty : IConvertible
    {
        internal readonly object Value;
        internal MapiProperty(object value) { Value = value; }

        public byte[] Data => Value is byte[] b ? b : Value is string s ? Encoding.Unicode.GetBytes(s)
            : Value is DateTime d ? BitConverter.GetBytes(d.ToFileTimeUtc()) : BitConverter.GetBytes(Convert.ToInt32(Value));

        TypeCode IConvertible.GetTypeCode() => Convert.GetTypeCode(Value);
        bool IConvertible.ToBoolean(IFormatProvider p) => Convert.ToBoolean(Value, p);
        byte IConvertible.ToByte(IFormatProvider p) => Convert.ToByte(Value, p);
        char IConvertible.ToChar(IFormatProvider p) => Convert.ToChar(Value, p);
        DateTime IConvertible.ToDateTime(IFormatProvider p) => Convert.ToDateTime(Value, p);
        decimal IConvertible.ToDecimal(IFormatProvider p) => Convert.ToDecimal(Value, p);
        double IConvertible.ToDouble(IFormatProvider p) => Convert.ToDouble(Value, p);
        short IConvertible.ToInt16(IFormatProvider p) => Convert.ToInt16(Value, p);
        int IConvertible.ToInt32(IFormatProvider p) => Convert.ToInt32(Value, p);
        long IConvertible.ToInt64(IFormatProvider p) => Convert.ToInt64(Value, p);
        sbyte IConvertible.ToSByte(IFormatProvider p) => Convert.ToSByte(Value, p);
        float IConvertible.ToSingle(IFormatProvider p) => Convert.ToSingle(Value, p);
        string IConvertible.ToString(IFormatProvider p) => Convert.ToString(Value, p);
        object IConvertible.ToType(Type t, IFormatProvider p) => Convert.ChangeType(Value, t, p);
        ushort IConvertible.ToUInt16(IFormatProvider p) => Convert.ToUInt16(Value, p);
        uint IConvertible.ToUInt32(IFormatProvider p) => Convert.ToUInt32(Value, p);
        ulong IConvertible.ToUInt64(IFormatProvider p) => Convert.ToUInt64(Value, p);
    }

    // ---- contacts (IPM.Contact) ----

    public sealed class MapiContact : MapiMessageItemBase
    {
        public string Mileage { get; set; }
        public MapiContactNamePropertySet NameInfo { get; set; } = new MapiContactNamePropertySet();
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; set; } = new MapiContactPersonalInfoPropertySet();
        public MapiContactEventPropertySet Events { get; set; } = new MapiContactEventPropertySet();
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; set; } = new MapiContactPhysicalAddressPropertySet();
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; set; } = new MapiContactProfessionalPropertySet();
        public MapiContactTelephonePropertySet Telephones { get; set; } = new MapiContactTelephonePropertySet();
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; set; } = new MapiContactElectronicAddressPropertySet();
    }

    public sealed class MapiContactNamePropertySet
    {
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string DisplayName { get; set; }
        public string Generation { get; set; }
        public string MiddleName { get; set; }
        public string Initials { get; set; }
        public string Nickname { get; set; }
    }

    public sealed class MapiContactPersonalInfoPropertySet
    {
        public string SpouseName { get; set; }
        public string[] Children { get; set; }
        public string BusinessHomePage { get; set; }
        public string PersonalHomePage { get; set; }
        public string InstantMessagingAddress { get; set; }
        public string Language { get; set; }
        public string Hobbies { get; set; }
        public string Location { get; set; }
        public string Account { get; set; }
        public string CustomerId { get; set; }
        public string GovernmentIdNumber { get; set; }
        public string OrganizationalIdNumber { get; set; }
        public string ReferredByName { get; set; }
        public string ComputerNetworkName { get; set; }
        public string FtpSite { get; set; }
    }

    /// <summary>Dates of a contact; DateTime.MinValue when not set.</summary>
    public sealed class MapiContactEventPropertySet
    {
        public DateTime Birthday { get; set; }
        public DateTime WeddingAnniversary { get; set; }
    }

    /// <summary>A contact's addresses; an address the contact does not have is null.</summary>
    public sealed class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddress HomeAddress { get; set; }
        public MapiContactPhysicalAddress WorkAddress { get; set; }
        public MapiContactPhysicalAddress OtherAddress { get; set; }
    }

    public sealed class MapiContactPhysicalAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string PostOfficeBox { get; set; }
    }

    public sealed class MapiContactProfessionalPropertySet
    {
        public string CompanyName { get; set; }
        public string Title { get; set; }
        public string DepartmentName { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string Assistant { get; set; }
    }

    public sealed class MapiContactTelephonePropertySet
    {
        public string AssistantTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string IsdnNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TtyTddPhoneNumber { get; set; }
    }

    /// <summary>A contact's e-mail entries; an entry the contact does not have is null.</summary>
    public sealed class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; set; }
        public MapiContactElectronicAddress Email2 { get; set; }
        public MapiContactElectronicAddress Email3 { get; set; }
    }

    public sealed class MapiContactElectronicAddress
    {
        public string EmailAddress { get; set; }
    }

    // ---- appointments (IPM.Appointment) ----

    public enum MapiCalendarFreeBusyStatus { Free = 0, Tentative = 1, Busy = 2, OutOfOffice = 3 }

    public sealed class MapiCalendar : MapiMessageItemBase
    {
        public string Location { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool IsAllDay { get; set; }
        public bool ReminderSet { get; set; }
        /// <summary>Minutes before the start that the reminder fires.</summary>
        public int ReminderDelta { get; set; }
        public MapiCalendarFreeBusyStatus BusyStatus { get; set; }
        /// <summary>Null for a single appointment.</summary>
        [JsonIgnore] public MapiCalendarEventRecurrence Recurrence { get; set; }

        internal override void Load(JObject record)
        {
            base.Load(record);
            var pattern = MapiCalendarRecurrencePattern.From(record["recurrence"]);
            if (pattern != null) Recurrence = new MapiCalendarEventRecurrence { RecurrencePattern = pattern };
        }
    }

    public sealed class MapiCalendarEventRecurrence
    {
        public MapiCalendarRecurrencePattern RecurrencePattern { get; set; }
    }

    /// <summary>A recurrence; an instance of this class itself repeats yearly on the start date.</summary>
    public class MapiCalendarRecurrencePattern
    {
        /// <summary>Last occurrence; DateTime.MinValue when the series has no end.</summary>
        public DateTime EndDate { get; set; }

        internal static MapiCalendarRecurrencePattern From(JToken token)
        {
            if (!(token is JObject o)) return null;
            switch (((string)o["pattern"] ?? "").ToLowerInvariant())
            {
                case "daily": return o.ToObject<MapiCalendarDailyRecurrencePattern>();
                case "weekly": return o.ToObject<MapiCalendarWeeklyRecurrencePattern>();
                case "monthly": return o.ToObject<MapiCalendarMonthlyRecurrencePattern>();
                case "yearly": return o.ToObject<MapiCalendarRecurrencePattern>();
                default: throw new FormatException("Unknown recurrence pattern '" + o["pattern"] + "'.");
            }
        }
    }

    /// <summary>Every Period days.</summary>
    public sealed class MapiCalendarDailyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public uint Period { get; set; } = 1;
    }

    /// <summary>Every Period weeks on DayOfWeek.</summary>
    public sealed class MapiCalendarWeeklyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public uint Period { get; set; } = 1;
        public DayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>Every Period months on day Day.</summary>
    public sealed class MapiCalendarMonthlyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public uint Period { get; set; } = 1;
        public uint Day { get; set; } = 1;
    }

    // ---- tasks (IPM.Task), sticky notes (IPM.StickyNote), journal entries (IPM.Activity) ----

    public enum MapiTaskPriority { Low = -1, Normal = 0, High = 1 }

    public sealed class MapiTaskUsers
    {
        public string Owner { get; set; }
    }

    public sealed class MapiTask : MapiMessageItemBase
    {
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public bool ReminderSet { get; set; }
        public string Mileage { get; set; }
        public string Billing { get; set; }
        public string[] Companies { get; set; }
        public MapiTaskUsers Users { get; set; } = new MapiTaskUsers();
        public MapiTaskPriority Priority { get; set; }
        /// <summary>Minutes worked.</summary>
        public int ActualEffort { get; set; }
        /// <summary>0 to 100.</summary>
        public int PercentComplete { get; set; }
        /// <summary>Null for a task that does not recur.</summary>
        [JsonIgnore] public MapiCalendarRecurrencePattern Recurrence { get; set; }

        internal override void Load(JObject record)
        {
            base.Load(record);
            Recurrence = MapiCalendarRecurrencePattern.From(record["recurrence"]);
        }
    }

    public enum NoteColor { Blue = 0, Green = 1, Pink = 2, Yellow = 3, White = 4 }

    public sealed class MapiNote : MapiMessageItemBase
    {
        public NoteColor Color { get; set; } = NoteColor.Yellow;
        public int Height { get; set; }
        public int Width { get; set; }
    }

    public sealed class MapiJournal : MapiMessageItemBase { }
}
