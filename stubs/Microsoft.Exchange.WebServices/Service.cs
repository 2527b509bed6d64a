// Stand-in for the EWS managed API (Microsoft.Exchange.WebServices): the service object, credentials,
// impersonation, autodiscover, name resolution and the errors a server returns. No SOAP is sent: every
// request is answered by the on-disk store in Store.cs (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    /// <summary>
    /// Imitates the client side of the EWS managed API. An ExchangeService keeps the Url, the
    /// credentials, the trace switch and the impersonated user. Each call hands the service to
    /// Store, which reads those settings and answers from disk. AutodiscoverUrl only searches the
    /// stored accounts files for the address.
    /// </summary>
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);
}

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2013_SP1 }

    [Flags]
    public enum TraceFlags : long { All = long.MaxValue }

    public enum ConnectingIdType { SmtpAddress }

    public enum ResolveNameSearchLocation { DirectoryOnly }

    public abstract class ExchangeServiceBase
    {
        public ExchangeCredentials Credentials { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; }
    }

    public sealed class ExchangeService : ExchangeServiceBase
    {
        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1) { }
        public ExchangeService(ExchangeVersion requestedServerVersion) { RequestedServerVersion = requestedServerVersion; }

        public ExchangeVersion RequestedServerVersion { get; }
        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }

        /// <summary>Finds the host whose accounts file holds the address and points Url at its EWS endpoint.
        /// A host named other than the address's domain counts as a redirection, which the callback must allow.</summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            string host = Store.HostForAccount(emailAddress)
                ?? throw new AutodiscoverLocalException("The Autodiscover service couldn't be located for " + emailAddress + ".");
            string domain = emailAddress.Substring(emailAddress.IndexOf('@') + 1);
            string redirect = "https://" + host + "/autodiscover/autodiscover.xml";
            if (!string.Equals(host, domain, StringComparison.OrdinalIgnoreCase)
                && (validateRedirectionUrlCallback == null || !validateRedirectionUrlCallback(redirect)))
                throw new AutodiscoverLocalException("Autodiscover blocked a redirection to " + redirect + ".");
            Url = new Uri("https://" + host + "/EWS/Exchange.asmx");
        }

        /// <summary>The mailboxes of this host whose address contains the text (at most 100, as a server caps it).</summary>
        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            return new NameResolutionCollection(Store.ResolveName(this, nameToResolve ?? "")
                .Select(a => new NameResolution { Mailbox = new EmailAddress(a) }));
        }

        public FindFoldersResults FindFolders(WellKnownFolderName parentFolderName, FolderView view)
            => FindFolders(new FolderId(parentFolderName), null, view);

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            if (parentFolderId == null) throw new ArgumentNullException(nameof(parentFolderId));
            if (view == null) throw new ArgumentNullException(nameof(view));
            return Store.FindFolders(this, parentFolderId, searchFilter, view.PageSize);
        }
    }

    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
            => credentials == null ? null : new WebCredentials(credentials.UserName, credentials.Password);
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password) { User = username; Password = password; }
        internal string User { get; }
        internal string Password { get; }
    }

    /// <summary>A bearer token. The stand-in accepts any non-empty token on outlook.office365.com only.</summary>
    public sealed class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }
        internal string Token { get; }
    }

    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id) { IdType = idType; Id = id; }
        public ConnectingIdType IdType { get; set; }
        public string Id { get; set; }
    }

    public sealed class Mailbox
    {
        public Mailbox(string smtpAddress) { Address = smtpAddress; }
        public string Address { get; set; }
        public static implicit operator Mailbox(string smtpAddress) => new Mailbox(smtpAddress);
        public override string ToString() => Address ?? "";
    }

    public class EmailAddress
    {
        public EmailAddress() { }
        public EmailAddress(string smtpAddress) { Address = smtpAddress; }
        public string Name { get; set; }
        public string Address { get; set; }
        public static implicit operator EmailAddress(string smtpAddress) => new EmailAddress(smtpAddress);
        public override string ToString() => string.IsNullOrEmpty(Name) ? Address ?? "" : Name + " <" + Address + ">";
    }

    public sealed class NameResolution
    {
        public EmailAddress Mailbox { get; internal set; }
    }

    public sealed class NameResolutionCollection : IEnumerable<NameResolution>
    {
        readonly List<NameResolution> items;
        internal NameResolutionCollection(IEnumerable<NameResolution> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public NameResolution this[int index] => items[index];
        public IEnumerator<NameResolution> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    /// <summary>The request did not get an answer (unknown host, HTTP 401).</summary>
    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>The server answered with an error.</summary>
    public class ServiceResponseException : Exception
    {
        /// <summary>
        /// Only a message is kept. The library's exception also carries the server's ErrorCode, so
        /// code here can tell errors apart only by their text.
        /// </summary>
        public ServiceResponseException(string message) : base(message) { }
    }
}
