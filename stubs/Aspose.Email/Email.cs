// STAND-IN for the Aspose.Email library (namespace Aspose.Email): the licence call of
// Form1.JobStartAndSummary CheckAsposeLicense, and the .eml writing of Form1.ExchangeFolderWalk (MapiMessage.ToMailMessage, then
// MailMessage.Save(stream, SaveOptions.DefaultEml)). Written from those callers only; the
// RFC 822 / MIME text is produced by MimeKit.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using MimeKit.Utils;
using Newtonsoft.Json.Linq;

namespace Aspose.Email
{
    /// <summary>The library's licence. The stand-in grants none: there is no licence it could check.</summary>
    public sealed class License
    {
        /// <summary>Fails with ArgumentNullException for a null stream (no embedded licence file,
        /// as Form1.JobStartAndSummary CheckAsposeLicense expects) and refuses every licence it is given.</summary>
        public void SetLicense(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream), "No licence stream was given.");
            throw new InvalidOperationException("The licence is not valid: the Aspose.Email stand-in accepts no licence.");
        }
    }

    /// <summary>Output formats of MailMessage.Save; the stand-in writes .eml only.</summary>
    public sealed class SaveOptions
    {
        SaveOptions() { }
        public static SaveOptions DefaultEml { get; } = new SaveOptions();
    }

    /// <summary>A store item converted to an Internet message (see Mapi.cs for the item's fields).</summary>
    public sealed class MailMessage
    {
        readonly JObject record;

        internal MailMessage(JObject record)
        {
            this.record = record;
            Date = (record["deliveryTime"] ?? record["creationTime"])?.ToObject<DateTime?>() ?? DateTime.MinValue;
        }

        /// <summary>The Date header; DateTime.MinValue writes the time of saving. A time of unspecified kind is local.</summary>
        public DateTime Date { get; set; }
        public Encoding BodyEncoding { get; set; } = Encoding.UTF8;
        public Encoding SubjectEncoding { get; set; } = Encoding.UTF8;

        /// <summary>Writes the message as RFC 822 text: From, To, Cc, Bcc, Subject, Date,
        /// Message-ID, the plain and/or HTML body and the attachments (MIME).</summary>
        public void Save(Stream stream, SaveOptions options)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (options == null) throw new ArgumentNullException(nameof(options));
            var message = new MimeMessage();
            string senderAddress = (string)record["senderEmailAddress"];
            if (!string.IsNullOrEmpty(senderAddress)) message.From.Add(new MailboxAddress((string)record["senderName"], senderAddress));
            foreach (JToken r in (record["recipients"] as JArray ?? new JArray()).Where(r => !string.IsNullOrEmpty((string)r["emailAddress"])))
            {
                var address = new MailboxAddress((string)r["displayName"], (string)r["emailAddress"]);
                string type = (string)r["recipientType"] ?? "MAPI_TO";
                (type == "MAPI_CC" ? message.Cc : type == "MAPI_BCC" ? message.Bcc : message.To).Add(address);
            }
            message.Headers.Replace(HeaderId.Subject, SubjectEncoding ?? Encoding.UTF8, (string)record["subject"] ?? "");
            message.Date = Date == DateTime.MinValue ? DateTimeOffset.Now
                : new DateTimeOffset(Date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(Date, DateTimeKind.Local) : Date);
            message.MessageId = (string)record["internetMessageId"] ?? MimeUtils.GenerateMessageId();

            Encoding bodyEncoding = BodyEncoding ?? Encoding.UTF8;
            string text = (string)record["body"], html = (string)record["bodyHtml"];
            MimeEntity body;
            if (text != null && html != null)
                body = new MultipartAlternative { TextPart("plain", text, bodyEncoding), TextPart("html", html, bodyEncoding) };
            else
                body = html != null ? TextPart("html", html, bodyEncoding) : TextPart("plain", text ?? "", bodyEncoding);

            var attachments = (record["attachments"] as JArray ?? new JArray()).ToList();
            if (attachments.Count == 0) message.Body = body;
            else
            {
                var mixed = new Multipart("mixed") { body };
                foreach (JToken a in attachments)
                {
                    string name = (string)a["longFileName"] ?? (string)a["fileName"] ?? "attachment.bin";
                    mixed.Add(new MimePart(MimeTypes.GetMimeType(name))
                    {
                        Content = new MimeContent(new MemoryStream(a["binaryData"]?.ToObject<byte[]>() ?? new byte[0])),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = name
                    });
                }
                message.Body = mixed;
            }
            message.Prepare(EncodingConstraint.SevenBit); // non-ASCII parts get quoted-printable or base64
            message.WriteTo(stream);
        }

        static TextPart TextPart(string subtype, string content, Encoding encoding)
        {
            var part = new TextPart(subtype);
            part.SetText(encoding, content);
            return part;
        }
    }
}

namespace Aspose.Email.Exchange
{
    // Marker only: src/Form1.PstFolderWalk.cs has `using Aspose.Email.Exchange;` but uses nothing from it, and a
    // namespace exists only while some type is in it. Internal, so it adds no name to src.
    internal static class NamespaceMarker { }
}

namespace Aspose.Email.Outlook
{
    // Marker only, as above (src/Form1.PstFolderWalk.cs `using Aspose.Email.Outlook;`).
    internal static class NamespaceMarker { }
}
