// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices) and the Exchange server behind it.
// The server is the folder named by EWS_STANDIN_ROOT: users.csv holds the mailboxes and their
// passwords, apps.csv the app registrations, each folder is a directory and each item an XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        static readonly Dictionary<WellKnownFolderName, string> DefaultFolderClasses = new Dictionary<WellKnownFolderName, string>
        {
            [WellKnownFolderName.Contacts] = "IPF.Contact",
            [WellKnownFolderName.Calendar] = "IPF.Appointment",
            [WellKnownFolderName.Tasks] = "IPF.Task",
            [WellKnownFolderName.Journal] = "IPF.Journal",
        };

        public ExchangeService() { }

        /// <summary>
        /// In this stub requestedServerVersion is ignored and nothing records it, whereas the EWS
        /// Managed API keeps it as the service's RequestedServerVersion and sends it with each
        /// request.
        /// </summary>
        public ExchangeService(ExchangeVersion requestedServerVersion) { }

        public ExchangeCredentials Credentials { get; set; }
        public Uri Url { get; set; }
        public ImpersonatedUserId ImpersonatedUserId { get; set; }
        public bool TraceEnabled { get; set; }
        /// <summary>
        /// Setting TraceEnabled or TraceFlags changes nothing in this stub, while the EWS Managed
        /// API then writes the traced requests and responses to its trace listener.
        /// </summary>
        public TraceFlags TraceFlags { get; set; }

        /// <summary>
        /// validateRedirectionUrlCallback is never called here, unlike the EWS Managed API, which
        /// asks it to approve each redirection URL that autodiscover meets; here Url depends only
        /// on whether users.csv lists the address.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, Func<string, bool> validateRedirectionUrlCallback)
        {
            Url = Autodiscover.EwsUrlLookup.Find(emailAddress);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view) => FindFolders(parentFolderId, null, view);

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            SearchOption depth = view.Traversal == FolderTraversal.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            List<Folder> found = Directory.GetDirectories(FolderPath(parentFolderId), "*", depth)
                .Select(dir => Folder.Read(this, dir))
                .Where(folder => searchFilter == null || searchFilter.Matches(folder))
                .ToList();
            return new FindFoldersResults { TotalCount = found.Count, Folders = found.Take(view.PageSize).ToList() };
        }

        /// <summary>
        /// searchScope and returnContactDetails are ignored in this stub, and it returns a plain
        /// List, while the EWS Managed API's ResolveName returns a NameResolutionCollection.
        /// </summary>
        public List<NameResolution> ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            Authenticate();
            // An "SMTP:" prefix, as the server reads it, matches the rest against addresses only.
            bool smtp = nameToResolve.StartsWith("SMTP:", StringComparison.OrdinalIgnoreCase);
            string prefix = smtp ? nameToResolve.Substring(5) : nameToResolve;
            return Server.Rows("users.csv")
                .Where(row => (!smtp && row[0].StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) || row[1].StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .Take(100)
                .Select(row => new NameResolution { Mailbox = new EmailAddress(row[1]) { Name = row[0] } })
                .ToList();
        }

        // Every call that would reach the server starts here: the host must be this machine, and
        // the credentials must be known to it.
        internal void Authenticate()
        {
            if (Url == null)
            {
                throw new InvalidOperationException("The Url property on the ExchangeService object must be set.");
            }
            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(Url.Host);
            }
            catch (SocketException)
            {
                addresses = new IPAddress[0];
            }
            if (addresses.Length == 0 || !addresses.All(IPAddress.IsLoopback))
            {
                throw new ServiceRequestException($"The request failed. The remote name could not be resolved: '{Url.Host}'");
            }
            if (Credentials == null || !Credentials.IsValid())
            {
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            }
        }

        // The directory of the folder that folderId names, after the server's checks.
        internal string FolderPath(FolderId folderId)
        {
            Authenticate();
            if (folderId == null)
            {
                throw new ArgumentNullException(nameof(folderId));
            }
            if (folderId.UniqueId != null)
            {
                string path = Path.Combine(Server.Root, folderId.UniqueId);
                return Directory.Exists(path) ? path : throw new ServiceResponseException("The specified object was not found in the store.");
            }
            string mailbox = Server.Mailbox(folderId.Mailbox?.Address ?? ImpersonatedUserId?.Id ?? Credentials.Owner);
            switch (folderId.FolderName)
            {
                case WellKnownFolderName.PublicFoldersRoot:
                    return Server.MakeFolder(Path.Combine(Server.Root, "PublicFoldersRoot"), null);
                case WellKnownFolderName.MsgFolderRoot:
                case WellKnownFolderName.ArchiveMsgFolderRoot:
                    return Server.MakeFolder(Path.Combine(Server.Root, mailbox, folderId.FolderName.ToString()), null);
                default:
                    return Server.MakeFolder(Path.Combine(Server.Root, mailbox, "MsgFolderRoot", folderId.FolderName.ToString()), DefaultFolderClasses[folderId.FolderName]);
            }
        }
    }

    internal static class Server
    {
        internal static string Root => Path.GetFullPath(Environment.GetEnvironmentVariable("EWS_STANDIN_ROOT")
            ?? throw new InvalidOperationException("EWS_STANDIN_ROOT names no server folder.")).TrimEnd(Path.DirectorySeparatorChar);

        // The rows of users.csv (Name,Email Address,Password) or apps.csv (Tenant,Client Id,Secret).
        internal static List<string[]> Rows(string file)
        {
            string path = Path.Combine(Root, file);
            return File.Exists(path) ? File.ReadAllLines(path).Skip(1).Select(line => line.Split(',')).Where(row => row.Length >= 3).ToList() : new List<string[]>();
        }

        // The mailbox's own spelling of the address, which names its directory; null when it has none.
        internal static string FindMailbox(string address)
        {
            return Rows("users.csv").Select(row => row[1]).FirstOrDefault(known => string.Equals(known, address, StringComparison.OrdinalIgnoreCase));
        }

        internal static string Mailbox(string address)
        {
            return FindMailbox(address) ?? throw new ServiceResponseException("The SMTP address has no mailbox associated with it.");
        }

        internal static string MakeFolder(string dir, string folderClass)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, ".FolderClass"), folderClass ?? "");
            }
            return dir;
        }
    }

    public abstract class ExchangeCredentials
    {
        internal virtual string Owner => null;

        internal abstract bool IsValid();

        public static implicit operator ExchangeCredentials(NetworkCredential credentials) => new WebCredentials(credentials.UserName, credentials.Password);
    }

    public class WebCredentials : ExchangeCredentials
    {
        readonly string username;
        readonly string password;

        public WebCredentials(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        internal override string Owner => username;

        internal override bool IsValid() => Server.Rows("users.csv").Any(row => string.Equals(row[1], username, StringComparison.OrdinalIgnoreCase) && row[2] == password);
    }

    // An app-only token from the sign-in stand-in: a JWT signed (HS256) with the app's secret.
    public class OAuthCredentials : ExchangeCredentials
    {
        readonly string token;

        public OAuthCredentials(string token)
        {
            this.token = token;
        }

        [DataContract]
        class Claims
        {
            [DataMember] public string aud, tid, appid;
            [DataMember] public long exp;
        }

        internal override bool IsValid()
        {
            try
            {
                string[] parts = token.Split('.');
                Claims claims;
                using (var payload = new MemoryStream(FromBase64Url(parts[1])))
                {
                    claims = (Claims)new DataContractJsonSerializer(typeof(Claims)).ReadObject(payload);
                }
                string[] app = Server.Rows("apps.csv").First(row => row[0] == claims.tid && row[1] == claims.appid);
                using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(app[2])))
                {
                    return hmac.ComputeHash(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1])).SequenceEqual(FromBase64Url(parts[2]))
                        && claims.aud == "https://outlook.office365.com"
                        && claims.exp > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        static byte[] FromBase64Url(string text)
        {
            string base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }

    public class ImpersonatedUserId
    {
        /// <summary>
        /// In this stub idType is dropped and only Id is exposed, whereas the EWS Managed API's
        /// ImpersonatedUserId keeps it as its IdType property.
        /// </summary>
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; }

        public static implicit operator Mailbox(string smtpAddress) => new Mailbox(smtpAddress);
    }

    public class EmailAddress
    {
        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class NameResolution
    {
        public EmailAddress Mailbox { get; internal set; }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message) { }
    }
}
