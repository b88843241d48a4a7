/*
 * Connects a COM client to Exchange Web Services, either on-premises through Autodiscover or a
 * manual host, or to Microsoft 365 with an app-only OAuth token, and imports items into mailbox,
 * public-folder or archive folders. Each connect method leaves its checked ExchangeService in the
 * static Ex_autoService, which every folder, CSV and import method uses, so a connect must succeed
 * first. An import walks a backslash-separated folder path under the root its Conntype picks,
 * reads one XML or EML file into a fields struct, maps it onto an EWS item, saves it, deletes the
 * source files and clears the struct. Errors are mostly logged through Debugger.
 */
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Exchange.WebServices.Autodiscover;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using Microsoft.Identity.Client;
using System.Linq;
using RtfPipe;
using System.Threading;

namespace PelraVel
{
    /// <summary>
    /// The COM attributes fix the class id and the ProgId that COM clients use to create this
    /// class. With ClassInterfaceType.None no class interface is generated, so COM callers reach
    /// members only through IPelraVel. Because Ex_autoService, the connection messages, the export
    /// status and the task fields are static, every instance in the process shares them: connecting
    /// through one instance changes the target of imports made through any other.
    /// </summary>
    [ComVisible(true)]
    [Guid("13C1AC2D-2794-44BA-969E-8D5F1E4946CF")]
    [ProgId("PelraVel.Class1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class StellarAppObject : IPelraVel
    {
        /// <summary>
        /// Only Ex_Auto_MakeConnection writes this field, and it writes Success at the start of
        /// every attempt. Callers learn about failure from the null service and the message strings
        /// instead, because no method here assigns Failed.
        /// </summary>
        public ErrorType enumobj;
        /// <summary>
        /// The single service every folder, CSV and import method talks to. createRequiredconn_Mbox
        /// and createRequiredconn_MboxPublicFldr assign it even when their helper returns null, so
        /// a failed on-premises attempt drops the earlier connection. The M365 methods assign it
        /// only after every check passes, so a failed M365 attempt keeps the previous service.
        /// DestroyExConn and DestroyM365Conn set it back to null.
        /// </summary>
        public static ExchangeService Ex_autoService = null;
        public ExchangeService Ex_autoServiceNew = null;
        /// <summary>
        /// Walk cursor for CreateFolders. It starts at the chosen root and is replaced by each
        /// EnsureFolder result, so after a call it holds the deepest folder reached, or null when a
        /// step failed. Being an instance field, it keeps that value until the next CreateFolders
        /// call overwrites it.
        /// </summary>
        public FolderId parentFolderId = null;
        /// <summary>
        /// Message from the last failed on-premises connection attempt, whether Autodiscover,
        /// manual or the 2010 retry. A successful connection does not reset it. Besides
        /// createRequiredconn_Mbox, the two CreateRequired M365 wrappers also return it from their
        /// catch blocks.
        /// </summary>
        public static string Connection_ExcepMsg = null;
        /// <summary>
        /// Both M365 connect methods set this to null as their first step and fill it from the
        /// exception when they fail. CreateRequired_M365Conn and CreateRequired_M365ConnPublicFldr
        /// treat any non-null value as failure and return it as the result text.
        /// </summary>
        public static string Connection_ExcepMsgM365 = null;
        /// <summary>
        /// Set by both public-folder connect helpers when their bind fails.
        /// createRequiredconn_MboxPublicFldr returns it when the helper hands back null.
        /// </summary>
        public static string Connection_ExcepMsgExPublicFldr = null;
        /// <summary>
        /// Set together with pasword only by the Autodiscover branches of the two
        /// createRequiredconn methods. The manual and M365 paths leave both fields unchanged, so
        /// they can still hold the values of an earlier Autodiscover connection.
        /// </summary>
        public string emailaddress;
        public string pasword;
        /// <summary>
        /// Cleared by DestroyM365Conn. The M365 connect methods keep their token only inside the
        /// service's OAuthCredentials and never write this field.
        /// </summary>
        public static string AccessToken1 = null;

        public List<Dictionary<string, string>> UserListM365 = null;
        /// <summary>
        /// Set through DebuggerName and read on every Debugger call, so changing it redirects all
        /// later log lines from this instance. Other instances keep their own value.
        /// </summary>
        public string LoggerName;
        private int flag;
        /// <summary>
        /// Outcome of the most recent Ex_SaveContacts call: "success", "401" or "error". Only the
        /// contact import writes it, so after an appointment, task, note or journal import
        /// GetLastExportStatus still reports the last contact result.
        /// </summary>
        public static string _lastExportStatus = "success";

        /// <summary>
        /// Scratch record for one contact. ReadContactXMLFile fills it from the XML,
        /// Ex_SaveContacts copies it onto a Contact, and FreeContactStructure empties it on both
        /// the success and the failure path, so between imports every field it reads is null again.
        /// </summary>
        public ContactFields nContact_Fields = default(ContactFields);
        /// <summary>
        /// Paths of the files to attach to the current contact. ReadContactXMLFile clears and
        /// refills the list on each call, and Ex_SaveContacts deletes these files from disk after a
        /// successful save.
        /// </summary>
        public List<string> ContactAttachmentPath = new List<string>();

        /// <summary>
        /// Scratch record for one appointment, filled by ReadAppointmentXMLFile and emptied by
        /// FreeAppointmentStructure at the end of each Ex_SaveAppointment call.
        /// </summary>
        public AppointmentFields appointmentFields = default(AppointmentFields);
        /// <summary>
        /// Attachment file paths for the current appointment. The list is cleared at the start of
        /// each read, and the files are deleted after a successful save.
        /// </summary>
        public List<string> AppointmentAttachmentPath = new List<string>();

        /// <summary>
        /// Scratch record for one note. Notes carry no attachment list, so ReadNotesXMLFile fills
        /// only this struct.
        /// </summary>
        public NotesFields notesfields = default(NotesFields);

        /// <summary>
        /// Scratch record for one journal item, filled by ReadJournalXMLFile and emptied by
        /// FreeJournalStructure.
        /// </summary>
        public JournalFields journalfields = default(JournalFields);
        /// <summary>
        /// Attachment file paths for the current journal item. The list is cleared on each read,
        /// and the files are deleted after a successful save.
        /// </summary>
        public List<string> JournalAttachmentPath = new List<string>();

        /// <summary>
        /// Unlike the other field sets, the task record and its attachment list are static, so
        /// every instance in the process reads and writes the same task record and the same list.
        /// </summary>
        public static TasksFields tasksFields = default(TasksFields);
        public static List<string> TaskAttachmentPath = new List<string>();

        /// <summary>
        /// Two-state result code. Its only use is the enumobj field, which the Autodiscover
        /// connection resets to Success.
        /// </summary>
        public enum ErrorType
        {
            Success = 0,
            Failed = 1,
        }

        /// <summary>
        /// Autodiscover hands each redirect target to this callback before following it. A string
        /// that does not parse as an absolute URI, such as a bare relative file name, is refused.
        /// Of the strings that do parse, only those whose scheme is https are accepted, so an http
        /// redirect returns false and that redirect is not followed.
        /// </summary>
        protected bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            Uri uri;
            if (!Uri.TryCreate(redirectionUrl, UriKind.Absolute, out uri))
            {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttps;
        }

        //Exchange Auto discover connection
        [ComVisible(true)]
        public ExchangeService Ex_Auto_MakeConnection(int connectionTo, string email, string password, string DestinationMail = "")
        {
            // Builds an Exchange2013_SP1 service with WebCredentials and proves it works by
            // binding the source mailbox root, plus the destination root when DestinationMail is
            // given. It returns that service, or null with Connection_ExcepMsg set. connectionTo
            // selects the root: 1 picks the mailbox root, 2 the archive root, and any other value
            // the mailbox root; 3 matters only for the destination.
            Debugger("Inside Ex_Auto_MakeConnection");
            enumobj = ErrorType.Success;
            ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
            service.Credentials = new WebCredentials(email, password); //credentials
            // Turns on EWS tracing for every trace category on this service. This has no effect on
            // the result.
            service.TraceEnabled = true;
            service.TraceFlags = TraceFlags.All;
            Debugger("service created");
            try
            {
                ///Autodiscover is a protocol that is used by a client—such as Microsoft Outlook—to retrieve information that is required to make a connection to the Exchange server.
                //Therefore, we need to call this method or the Exchange information is null and the service calls cannot be made.
                Debugger($"Autodiscover the url");
                // The lookup starts from the address's domain, and any redirect passes through
                // RedirectionUrlValidationCallback. A failed discovery throws, which lands in the
                // catch below, so the service is never returned without a URL.
                service.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
                // From here on every request carries an impersonation header for the source
                // address, so the folder ids below resolve in that mailbox.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, email);
                Mailbox sourceMailbox = new Mailbox(email);
                FolderId rootFolderId = null;
                // Example: connectionTo 2 binds the archive root of email. connectionTo 3 with a
                // DestinationMail still binds the source's normal mailbox root here, because only
                // the destination branch below checks for 3.
                if (connectionTo == 1)
                {
                    Debugger("Connecting to Primary folders.");
                    rootFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot, email);
                }
                else if (connectionTo == 2)
                {
                    Debugger("Connecting to Archive folders.");
                    rootFolderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, sourceMailbox);
                }
                else
                {
                    Debugger("No connecting to point hence connecting to primary mailbox only.");
                    rootFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot, sourceMailbox);
                }

                // Bind is the first call that authenticates against the server. A wrong password,
                // a missing mailbox or a missing archive throws here and reaches the catch, so a
                // returned service has already reached its root folder.
                Folder root = Folder.Bind(service, rootFolderId);
                root.Load();

                // With a destination, impersonation switches to that address and its root is bound
                // as a second check. The service keeps impersonating the destination after it is
                // returned, so later imports that use a folder id without a mailbox land in the
                // destination mailbox, not the source.
                if (!string.IsNullOrEmpty(DestinationMail))
                {
                    Debugger("Destination mail available hence impersonating it with the destination user.");
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                    Mailbox destinationMailbox = new Mailbox(DestinationMail);

                    FolderId destinationFolderId = null;
                    // Example: connectionTo 3 with a DestinationMail binds the destination's
                    // archive root. Any other value binds the destination's normal mailbox root.
                    if (connectionTo == 3)
                    {
                        Debugger("Connection To is 3 connecting to Archive mailbox root.");
                        destinationFolderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, destinationMailbox);
                    }
                    else
                    {
                        Debugger("Connection To is none connecting to Msg mailbox root.");
                        destinationFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot, destinationMailbox);
                    }

                    Folder root2 = Folder.Bind(service, destinationFolderId);
                    root2.Load();
                }


                return service;

            }
            catch (Exception e)
            {
                // Any failure in discovery, binding or impersonation ends here. The message is
                // kept for createRequiredconn_Mbox to return, and the null result tells the caller
                // that no service exists.
                Debugger("Autodiscover failed");
                Debugger("This is error message from autodiscover: " + e.Message);
                Connection_ExcepMsg = e.Message;
                return null;
            }
        }




        //Exchange Manual connection

        protected ExchangeService Ex_Mannual_MakeConnection(int connectionTo, string email, string password, string Ex_url = "", string DestinationMail = "")
        {
            // Builds a service for a known host without Autodiscover. It binds the same roots as
            // Ex_Auto_MakeConnection with the same connectionTo rules, and returns the service or
            // null. When the failure text points at the TLS handshake, it retries once through
            // Ex_Mannual_MakeConnection2010 and returns that method's result unchanged.
            Debugger("Inside Ex_Mannual_MakeConnection");
            // The parameterless constructor keeps the library's default server version. The 2010
            // retry is the only manual path that names a version.
            ExchangeService service = new ExchangeService();
            try
            {
                Debugger("Setting security Protoccol");
                // ServicePointManager settings are process-wide. This line also forces TLS 1.2 for
                // every later HTTP request in the process, including M365 connections, until
                // another method changes it.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Setting the callback to null removes any process-wide certificate callback, so
                // the framework's default certificate checks apply to this and every later
                // connection.
                ServicePointManager.ServerCertificateValidationCallback = null;
                Debugger("Setting security Protoccol ServerCertificateValidationCallback = null;");
                service.Credentials = new NetworkCredential(email, password); //credentials
                // Ex_url must be a bare host name or IP address with no scheme or path. The code
                // adds the https scheme in front and the EWS endpoint path behind, so a value that
                // already contains a scheme gives a malformed URI and throws into the catch.
                service.Url = new Uri("https://" + Ex_url + "/EWS/Exchange.asmx");
                Debugger("IP - " + Ex_url);
                // The impersonation header is set before any folder call, so the root ids below
                // resolve in the mailbox named by email.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, email);
                Mailbox mailbox = new Mailbox(email);

                FolderId folderid = null;
                if (connectionTo == 1)
                {
                    Debugger("Connecting to Primary folders.");
                    folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, mailbox);
                }
                else if (connectionTo == 2)
                {
                    Debugger("Connecting to Archive folders.");
                    folderid = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, mailbox);
                }
                else
                {
                    Debugger("No connecting to point hence connecting to primary mailbox only.");
                    folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, mailbox);
                }
                // This bind is the real connection test. An authentication, TLS or missing-mailbox
                // error throws here into the catch below.
                Folder root = Folder.Bind(service, folderid);
                root.Load();
                //impersonation
                if (!string.IsNullOrEmpty(DestinationMail))
                {
                    // The service stays bound to DestinationMail after this block, so later
                    // imports that use root-relative folder ids write into the destination
                    // mailbox.
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                    Mailbox Destmailbox = new Mailbox(DestinationMail);
                    FolderId folderid2 = null;
                    if (connectionTo == 3)
                    {
                        Debugger("Connection To is 3 connecting to Archive mailbox root.");
                        folderid2 = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, Destmailbox);
                    }
                    else
                    {
                        Debugger("Connection To is none connecting to Msg mailbox root.");
                        folderid2 = new FolderId(WellKnownFolderName.MsgFolderRoot, Destmailbox);
                    }
                    Folder root2 = Folder.Bind(service, folderid2);
                    root2.Load();
                }
                return service;
            }
            catch (Exception e)
            {
                // e.ToString() includes inner exceptions and stack text, so TLS failures reported
                // by a nested web exception still match the three phrases below, which are
                // compared case-insensitively.
                Debugger($"Error while making Mannual connection : {e.Message}");

                //check if the exception is due to TLS or SSL issue
                string em = e.ToString();
                if (
                     em.IndexOf("Could not create SSL/TLS secure channel", StringComparison.OrdinalIgnoreCase) >= 0
                     || em.IndexOf("SecureChannelFailure", StringComparison.OrdinalIgnoreCase) >= 0
                     || em.IndexOf("The request was aborted", StringComparison.OrdinalIgnoreCase) >= 0
                   )
                {
                    // The retry changes the process-wide protocol set and builds a service pinned
                    // to Exchange2010_SP1. If it also fails, it records its own message in
                    // Connection_ExcepMsg and returns null, so no further fallback happens.
                    return Ex_Mannual_MakeConnection2010(connectionTo, email, password, Ex_url, DestinationMail);
                }

                // Only failures that do not look like TLS failures end here, with the first
                // attempt's message kept for the caller.
                Connection_ExcepMsg = e.Message;
                return null;
            }
        }

        /// <summary>
        /// TLS fallback for Ex_Mannual_MakeConnection. It takes the same parameters, folder choices
        /// and impersonation steps, but pins the service version to Exchange2010_SP1 and allows TLS
        /// 1.0, 1.1 and 1.2.
        /// </summary>
        protected ExchangeService Ex_Mannual_MakeConnection2010(int connectionTo, string email, string password, string Ex_url = "", string DestinationMail = "")
        {
            Debugger("Inside Ex_Mannual_MakeConnection");
            ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2010_SP1);
            try
            {
                Debugger("Setting security Protoccol");
                // This protocol set is process-wide and stays in force after the method returns.
                // Every later connection in the process, including M365 ones, starts from it
                // unless that connection sets the protocol again.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = null;
                Debugger("Setting security Protoccol ServerCertificateValidationCallback = null;");
                service.Credentials = new NetworkCredential(email, password); //credentials
                service.Url = new Uri("https://" + Ex_url + "/EWS/Exchange.asmx");
                Debugger("IP - " + Ex_url);
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, email);
                Mailbox mailbox = new Mailbox(email);

                FolderId folderid = null;
                if (connectionTo == 1)
                {
                    Debugger("Connecting to Primary folders.");
                    folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, mailbox);
                }
                else if (connectionTo == 2)
                {
                    Debugger("Connecting to Archive folders.");
                    folderid = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, mailbox);
                }
                else
                {
                    Debugger("No connecting to point hence connecting to primary mailbox only.");
                    folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, mailbox);
                }
                Folder root = Folder.Bind(service, folderid);
                root.Load();
                //impersonation
                if (!string.IsNullOrEmpty(DestinationMail))
                {
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                    Mailbox Destmailbox = new Mailbox(DestinationMail);
                    FolderId folderid2 = null;
                    if (connectionTo == 3)
                    {
                        Debugger("Connection To is 3 connecting to Archive mailbox root.");
                        folderid2 = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot, Destmailbox);
                    }
                    else
                    {
                        Debugger("Connection To is none connecting to Msg mailbox root.");
                        folderid2 = new FolderId(WellKnownFolderName.MsgFolderRoot, Destmailbox);
                    }
                    Folder root2 = Folder.Bind(service, folderid2);
                    root2.Load();
                }
                return service;
            }
            catch (Exception e)
            {
                // This is the last manual attempt: any failure here is reported to
                // createRequiredconn_Mbox through Connection_ExcepMsg and a null return.
                Debugger($"Error while making Mannual connection (2010): {e.Message}");
                Connection_ExcepMsg = e.Message;
                return null;
            }
        }





        //creating connection
        [ComVisible(true)]
        public string createRequiredconn_Mbox(int connectionTo, int conntype, string email, string password, string Ex_Url = "", string DestinationMail = "")
        {
            // conntype 1 connects through Autodiscover and 2 through the manual host. Both store
            // the resulting service, even a null one, in Ex_autoService. The caller tells success
            // from failure only by comparing the returned text with the fixed success sentence;
            // any other text is an error message.
            try
            {
                // typeof forces Azure.Core to be resolved. The log then records which file and
                // version the process actually loaded, which helps diagnose assembly binding
                // problems with the identity libraries.
                Assembly asm = typeof(Azure.Core.TokenCredential).Assembly;
                Debugger($"Loaded Azure.Core from: {asm.Location}");
                Debugger($"Azure.Core Version: {asm.GetName().Version}");

                if (conntype == 1)
                { //auto discover

                    // Only the Autodiscover branch records the credentials in the instance fields;
                    // the manual branch below leaves them unchanged.
                    emailaddress = email;
                    pasword = password;
                    Debugger("Connection Type - Autodiscover Connection");
                    // DestinationMail is passed through, so with a destination the shared service
                    // ends up impersonating that address.
                    Ex_autoService = Ex_Auto_MakeConnection(connectionTo, email, password, DestinationMail);
                    if (Ex_autoService == null)
                    {
                        Debugger("Connection failed could not establish connection using Autodiscover");
                        return Connection_ExcepMsg;
                    }
                    else
                    {
                        Debugger("Connection created sucessfully");
                        return "Connection created sucessfully";
                    }
                }
                else if (conntype == 2)
                {  //manual connection
                    Debugger("Connection Type - Mannual Connection");
                    // Ex_Url is forwarded as the bare host for the manual endpoint. A TLS failure
                    // may be retried inside the helper before this returns.
                    Ex_autoService = Ex_Mannual_MakeConnection(connectionTo, email, password, Ex_Url, DestinationMail);
                    if (Ex_autoService == null)
                    {
                        Debugger("Connection failed could not establish connection mannualy");
                        return Connection_ExcepMsg;
                    }
                    else
                    {
                        Debugger("Connection created sucessfully");
                        return "Connection created sucessfully";
                    }
                }

            }
            catch (Exception e)
            {
                // Exceptions from the helpers are already caught inside them, so this mainly
                // receives exceptions raised by this method's own steps, such as the Azure.Core
                // lookup.
                return e.Message;
            }
            // Reached only when conntype is neither 1 nor 2. Ex_autoService is left as it was.
            return "No Connection type responded Could not establish the connection to Exchange";
        }


        //Exchange Manual connection Public Folder
        protected ExchangeService Ex_Mannual_MakeConnectionPublicFldr(string email, string password, string Ex_url = "")
        {
            // Manual public-folder connection. It binds the public folders root with no mailbox,
            // so there is no archive choice and no destination. Failures are stored in
            // Connection_ExcepMsgExPublicFldr, and unlike the mailbox path there is no TLS retry.
            ExchangeService service = new ExchangeService();
            try
            {
                // Same process-wide effects as in Ex_Mannual_MakeConnection: TLS 1.2 only and the
                // default certificate checks.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = null;
                service.Credentials = new NetworkCredential(email, password); //credentials
                service.Url = new Uri("https://" + Ex_url + "/EWS/Exchange.asmx");
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, email);
                Mailbox mailbox = new Mailbox(email);

                // A public folders root id carries no mailbox. The bind below succeeds only when
                // the server can reach the public folder hierarchy for the impersonated user.
                FolderId folderid = new FolderId(WellKnownFolderName.PublicFoldersRoot);

                Folder root = Folder.Bind(service, folderid);
                root.Load();

                return service;
            }
            catch (Exception e)
            {
                Debugger($"Error while making Mannual connection : {e.Message}");
                Connection_ExcepMsgExPublicFldr = e.Message;
                return null;
            }
        }

        public ExchangeService Ex_Auto_MakeConnectionPublicFldr(string email, string password, string DestinationMail = "")
        {
            // Autodiscover variant of the public-folder connection. It discovers the URL from
            // email, impersonates it and proves the service by binding the public folders root,
            // returning the service or null with Connection_ExcepMsgExPublicFldr set.
            Debugger("Inside Ex_Auto_MakeConnectionPublicFldr");
            ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
            service.Credentials = new WebCredentials(email, password); //credentials
            service.TraceEnabled = true;
            service.TraceFlags = TraceFlags.All;
            Debugger("service created");
            try
            {
                ///Autodiscover is a protocol that is used by a client—such as Microsoft Outlook—to retrieve information that is required to make a connection to the Exchange server.
                //Therefore, we need to call this method or the Exchange information is null and the service calls cannot be made.
                Debugger($"Autodiscover the url");
                // Redirects are filtered by RedirectionUrlValidationCallback exactly as in the
                // mailbox Autodiscover connection.
                service.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, email);
                Mailbox sourceMailbox = new Mailbox(email);
                FolderId rootFolderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);

                Folder root2 = Folder.Bind(service, rootFolderId);
                root2.Load();
                return service;

            }
            catch (Exception e)
            {
                Debugger("Autodiscover failed");
                Debugger("This is error message from autodiscover: " + e.Message);
                // The failure goes to the public-folder message field, not Connection_ExcepMsg, so
                // createRequiredconn_MboxPublicFldr returns this text.
                Connection_ExcepMsgExPublicFldr = e.Message;
                return null;
            }
        }

        //creating connection Public Folder
        [ComVisible(true)]
        public string createRequiredconn_MboxPublicFldr(int conntype, string email, string password, string Ex_Url = "")
        {
            // Public-folder counterpart of createRequiredconn_Mbox. conntype 1 uses Autodiscover,
            // 2 the manual host, and any other value falls through to the final message. Success
            // is signalled only by the exact text "Connection created sucessfully Public Folder".
            try
            {
                if (conntype == 1)
                { //auto discover
                    emailaddress = email;
                    pasword = password;
                    Debugger("Connection Type - Autodiscover Connection in Public Folder");
                    // The result replaces the shared Ex_autoService even when it is null, so a
                    // failed attempt also drops any earlier connection.
                    Ex_autoService = Ex_Auto_MakeConnectionPublicFldr(email, password);
                    if (Ex_autoService == null)
                    {
                        Debugger("Connection failed could not establish connection using Autodiscover");
                        return Connection_ExcepMsgExPublicFldr;
                    }
                    else
                    {
                        Debugger("Connection created sucessfully to Public Folder");
                        return "Connection created sucessfully Public Folder";
                    }
                }
                else if (conntype == 2)
                {  //manual connection
                    Debugger("Connection Type - Mannual Connection Public Folder");
                    Ex_autoService = Ex_Mannual_MakeConnectionPublicFldr(email, password, Ex_Url);
                    if (Ex_autoService == null)
                    {
                        Debugger("Connection failed could not establish connection mannualy");
                        return Connection_ExcepMsgExPublicFldr;
                    }
                    else
                    {
                        Debugger("Connection created sucessfully Public Folder");
                        return "Connection created sucessfully Public Folder";
                    }
                }

            }
            catch (Exception e)
            {
                // Only exceptions thrown outside the helpers reach this catch, since both helpers
                // trap their own errors.
                return e.Message;
            }
            return "No Connection type responded Could not establish the connection to Exchange";
        }


        //checking whether the connection is created and checking whether the root folder is loaded in the service instance
        //M365
        [ComVisible(true)]
        public string CreateRequired_M365Conn(int Conntype, string Email, string tenantId, string ClientId, string SecretId, string DestinationMail = "")
        {
            // Runs the app-only M365 connection and reports its outcome through
            // Connection_ExcepMsgM365, which M365_MakeConn resets first. When the token comes back
            // empty, M365_MakeConn returns early with the message still null, so this wrapper
            // reports success while Ex_autoService keeps its previous value.
            try
            {
                Debugger("Inside CreateRequired_M365Conn");
                M365_MakeConn(Conntype, Email, tenantId, ClientId, SecretId, DestinationMail);
                if (Connection_ExcepMsgM365 != null)
                {
                    return Connection_ExcepMsgM365;
                }
                else
                {
                    return "Connected to M365 Successfully";

                }

            }
            catch (Exception e)
            {
                // M365_MakeConn traps its own errors, so this catch runs only for failures outside
                // it. It returns Connection_ExcepMsg, the field the on-premises paths fill, which
                // may be null or hold an earlier on-premises message.
                Debugger("Error while connecting to M365 :  " + e.Message);
                return Connection_ExcepMsg;
            }
        }
        //M365_Pub
        [ComVisible(true)]
        public string CreateRequired_M365ConnPublicFldr(string Email, string tenantId, string ClientId, string SecretId)
        {
            // Same pattern for the public-folder M365 connection: a null message after the call
            // means success, and an empty token also counts as success without changing
            // Ex_autoService.
            try
            {
                Debugger("Inside CreateRequired_M365ConnPublicFldr");
                M365_MakeConnPublicFldr(Email, tenantId, ClientId, SecretId);
                if (Connection_ExcepMsgM365 != null)
                {
                    return Connection_ExcepMsgM365;
                }
                else
                {
                    return "Connected to M365 Public Folder Successfully";

                }

            }
            catch (Exception e)
            {
                Debugger("Error while connecting to M365 Public Folder  :  " + e.Message);
                return Connection_ExcepMsg;
            }
        }

        [ComVisible(true)]
        public string GetLastExportStatus()
        {
            // Returns the static status from the most recent Ex_SaveContacts call, shared across
            // instances.
            return _lastExportStatus;
        }

        //make M365 Connection Public
        public void M365_MakeConnPublicFldr(string Email, string tenantId, string ClientId, string SecretId)
        {
            // Gets an app-only token with the client-credentials flow and attaches it to an EWS
            // service for the Microsoft 365 endpoint. It then impersonates Email, lists the public
            // folders under the root and binds that root. Only after all of that succeeds does the
            // service become Ex_autoService; any failure leaves the previous service in place and
            // records the message.
            ExchangeService service = new ExchangeService();
            // Resetting first means a message left by an earlier failure cannot make this attempt
            // look failed.
            Connection_ExcepMsgM365 = null;
            try
            {
                // Process-wide protocol setting, shared with every other connection in the
                // process.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                Debugger("Inside M365_MakeConnPublicFldr ");
                string authority = "https://login.microsoftonline.com/";
                string callbackuri = "http://localhost";
                Debugger("App connection start");

                // Builds a confidential client for the tenant's authority from the client id and
                // secret. No user sign-in takes place, so the token represents the application
                // itself.
                IConfidentialClientApplication cApp = ConfidentialClientApplicationBuilder.Create(ClientId)
                                                 .WithClientSecret(SecretId)
                                                    .WithAuthority(new Uri(authority + tenantId))
                                                      .WithRedirectUri(callbackuri)
                                                                .Build();
                Debugger("App connection end");
                // The single .default scope asks for the application permissions already granted
                // to this app on the Exchange Online resource. The client-credentials flow cannot
                // request individual delegated scopes.
                string[] scopes = new string[] { "https://outlook.office365.com/.default" };
                // Blocking on .Result wraps any MSAL failure in an AggregateException. Its Message
                // is a generic summary, so Connection_ExcepMsgM365 then holds that summary, and
                // the MSAL error text sits in the inner exception.
                var result = cApp.AcquireTokenForClient(scopes).ExecuteAsync().Result;

                // An empty token returns without setting any message. The wrapper therefore
                // reports success while Ex_autoService stays unchanged.
                if (!string.IsNullOrEmpty(result.AccessToken))
                {
                    Debugger("AccessToken not Null creating service");
                    service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                    service.Credentials = new OAuthCredentials(result.AccessToken);
                }
                else
                {
                    return;
                }


                // App-only tokens carry no user, so the target mailbox is named through the
                // impersonation header. FindFolders and Bind below act as Email.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Email);


                // int.MaxValue asks for all child folders in one page, and the property set limits
                // each entry to its id and display name. The loop below only writes the names to
                // the log.
                FolderView folderview = new FolderView(int.MaxValue);

                folderview.PropertySet = new PropertySet(BasePropertySet.IdOnly, FolderSchema.DisplayName);

                // This is the first authenticated call. An invalid token, missing permissions or
                // an unknown mailbox throws here and lands in the catch.
                FindFoldersResults findfoldersresults = service.FindFolders(WellKnownFolderName.PublicFoldersRoot, folderview);

                for (int i = 0; i < findfoldersresults.TotalCount; i++)
                {
                    Debugger("Folder Name : " + findfoldersresults.Folders[i].DisplayName);
                }

                Mailbox mailbox = new Mailbox(Email);
                // Binding the root of Email's public folders is the final check before the service
                // is published.
                FolderId folderid = new FolderId(WellKnownFolderName.PublicFoldersRoot, mailbox);
                Folder root = Folder.Bind(service, folderid);
                root.Load();
                Debugger("Root folder Name : " + root.DisplayName);


                Debugger("Service Validated");
                //assingning it to Ex_autoService instance
                Debugger("Assiging service to global service");
                // The shared service is replaced only here, after every check has passed.
                Ex_autoService = service;
            }
            catch (Exception e)
            {
                // The previous Ex_autoService is left untouched on this path, and the message is
                // what the CreateRequired wrapper returns.
                Debugger("Error while connecting to M365 in M365_MakeConnPublicFldr func :  " + e.Message);
                Connection_ExcepMsgM365 = e.Message;
            }
        }

        //make M365 connection actual
        [ComVisible(true)]
        public void M365_MakeConn(int connType, string Email, string tenantId, string ClientId, string SecretId, string DestinationMail = "")
        {
            // Same token flow as M365_MakeConnPublicFldr, but it checks Email's mailbox root.
            // connType 2 with a DestinationMail then also binds the destination root and leaves
            // the service impersonating the destination. Any other connType skips that step. The
            // service is published to Ex_autoService only after every check passes.
            ExchangeService service = new ExchangeService();
            Connection_ExcepMsgM365 = null;
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                Debugger("Inside M365_MakeConn ");
                string authority = "https://login.microsoftonline.com/";
                string callbackuri = "http://localhost";
                Debugger("App connection start");

                IConfidentialClientApplication cApp = ConfidentialClientApplicationBuilder.Create(ClientId)
                                                 .WithClientSecret(SecretId)
                                                    .WithAuthority(new Uri(authority + tenantId))
                                                      .WithRedirectUri(callbackuri)
                                                                .Build();
                Debugger("App connection end");
                string[] scopes = new string[] { "https://outlook.office365.com/.default" };
                // Blocks on the token request; failures arrive wrapped in an AggregateException,
                // as in the public-folder variant.
                var result = cApp.AcquireTokenForClient(scopes).ExecuteAsync().Result;

                if (!string.IsNullOrEmpty(result.AccessToken))
                {
                    Debugger("AccessToken not Null creating service");
                    service.Url = new Uri("https://outlook.office365.com/EWS/Exchange.asmx");
                    service.Credentials = new OAuthCredentials(result.AccessToken);
                }
                else
                {
                    // An empty token leaves Connection_ExcepMsgM365 null, so
                    // CreateRequired_M365Conn reports success without a new service.
                    return;
                }


                // Every call below runs as Email until the destination branch switches the
                // impersonated mailbox.
                service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, Email);


                FolderView folderview = new FolderView(int.MaxValue);

                folderview.PropertySet = new PropertySet(BasePropertySet.IdOnly, FolderSchema.DisplayName);

                // Lists the folders under Email's mailbox root only for the log. It is also the
                // first authenticated call, so token or permission problems surface here.
                FindFoldersResults findfoldersresults = service.FindFolders(WellKnownFolderName.MsgFolderRoot, folderview);

                for (int i = 0; i < findfoldersresults.TotalCount; i++)
                {
                    Debugger("Folder Name : " + findfoldersresults.Folders[i].DisplayName);
                }

                Mailbox mailbox = new Mailbox(Email);
                FolderId folderid = new FolderId(WellKnownFolderName.MsgFolderRoot, mailbox);
                Folder root = Folder.Bind(service, folderid);
                root.Load();
                Debugger("Root folder Name : " + root.DisplayName);


                Debugger("Service Validated");

                // Example: connType 2 with a DestinationMail binds the destination's root and
                // keeps impersonating it, so later imports land in the destination mailbox.
                // connType 1, or an empty DestinationMail, leaves the service on Email.
                if (connType == 2 && !string.IsNullOrEmpty(DestinationMail))
                {
                    Debugger("Destination mail not = to NULL");
                    Debugger("Destination Mail  = " + DestinationMail);
                    Debugger("impersonating destination mail");
                    service.ImpersonatedUserId = new ImpersonatedUserId(ConnectingIdType.SmtpAddress, DestinationMail);
                    Mailbox Destmailbox = new Mailbox(DestinationMail);
                    FolderId folderid2 = new FolderId(WellKnownFolderName.MsgFolderRoot, Destmailbox);
                    Debugger("Destination folder id ");
                    Folder root2 = Folder.Bind(service, folderid2);
                    Debugger("Loading root folder");
                    root2.Load();
                }


                //assingning it to Ex_autoService instance
                Debugger("Assiging service to global service");
                // Reached only after all binds succeed, so Ex_autoService never holds an
                // unverified M365 service from this method.
                Ex_autoService = service;
            }
            catch (Exception e)
            {
                // The caller reads this message; the shared service stays as it was before the
                // call.
                Debugger("Error while connecting to M365 in M365_MakeConn func :  " + e.Message);
                Connection_ExcepMsgM365 = e.Message;
            }
        }




        //Check folder if the folder is missing it creates it.
        [ComVisible(true)]
        public string Check_createFolder(int ConnType, string Folderpath, string FolderType)
        {
            // Returns "Folder Already present" when the path resolves, and otherwise tries to
            // create it. ConnType picks the root: 1 the mailbox, 2 public folders, 3 the archive.
            // Both helpers trap their exceptions and return null, so a failed lookup is treated
            // like a missing folder and leads to a create attempt, and a failed create reports
            // "Folder not created".
            try
            {
                // The lookup uses the shared service and ignores the first path segment, exactly
                // as CreateFolders does, so both walk the same folders.
                if (GetFolderIdByPath(ConnType, Ex_autoService, Folderpath) == null)
                {
                    Debugger("target folder id = null now creating folder at the given path");
                    Debugger("Inside Check_createFolder Folder type : " + FolderType);
                    // FolderType becomes the FolderClass of any folder created along the path.
                    // Folders that already exist are reused whatever their class.
                    if (CreateFolders(ConnType, Folderpath, FolderType) == null)
                    {
                        Debugger("Folder not created");
                        return "Folder not created";
                    }
                    Debugger("Folder created successfully");
                    return "Folder created successfully";
                }
                return "Folder Already present";
            }
            catch (Exception e)
            {
                // Exceptions from the helpers never get here because they return null; this catch
                // returns the text of any other failure.
                return e.Message;
            }
        }

        /// <summary>
        /// Finds a folder by display name anywhere below the mailbox root, or creates it directly
        /// under the root. A deep search can match a folder at any depth, and the first match is
        /// reused whatever its class or position. Only when nothing matches is a new folder of
        /// class FolderType saved under the root.
        /// </summary>
        public FolderId CreateCustomFolder(ExchangeService service, string customFolderName, string FolderType)
        {
            // A FolderId without a mailbox resolves in whichever mailbox the service currently
            // acts as, so this follows the service's impersonation.
            FolderId rootposition = WellKnownFolderName.MsgFolderRoot;
            FolderView folderview = new FolderView(100);
            // Deep traversal searches the whole tree below the root, not only its direct children
            // as EnsureFolder does.
            folderview.Traversal = FolderTraversal.Deep;
            SearchFilter filter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, customFolderName);
            FindFoldersResults result = service.FindFolders(rootposition, filter, folderview);
            if (result.Folders.Count > 0)
            {
                return result.Folders[0].Id;

            }
            Folder CustomFolder = new Folder(service);
            CustomFolder.DisplayName = customFolderName;
            CustomFolder.FolderClass = FolderType;
            // Save creates the folder on the server and fills in CustomFolder.Id, which the method
            // returns.
            CustomFolder.Save(rootposition);
            return CustomFolder.Id;
        }



        [ComVisible(true)]

        public string WriteExchangeUsersToCsv(string Csv_path)
        {
            // Resolves every directory entry with an SMTP address and writes one line per entry to
            // ExchangeUsers.csv under Csv_path. It returns the file path, or null when no users
            // were found. The resolve step traps its own errors, so with no connection the list
            // stays empty and the result is null.
            Debugger("Inside WriteUsersToCsv function");

            // Fetch all users
            List<EmailAddress> allUsers = new List<EmailAddress>();
            try
            {
                // "SMTP:" with no address matches every directory entry that has an SMTP address,
                // up to the server's resolve limit.
                string input = "SMTP:";

                // Resolve names and collect users
                foreach (NameResolution resolution in Ex_autoService.ResolveName(input, ResolveNameSearchLocation.DirectoryOnly, true))
                {
                    // Resolutions without a mailbox or with an empty address are skipped, so every
                    // line written has an address.
                    if (resolution.Mailbox != null && !string.IsNullOrEmpty(resolution.Mailbox.Address))
                    {
                        allUsers.Add(resolution.Mailbox);
                    }
                }

            }
            catch (Exception e)
            {
                // With Ex_autoService null or a failing resolve, the error is only logged. The
                // user count below is then zero and the method returns null.
                Debugger(" exception while fetching the users are : " + e.Message);
            }
            int len = allUsers.Count;
            Debugger("Total users present in the exchange is = " + len.ToString());
            // Csv_path is concatenated as is, so it must end with a backslash. For example,
            // "D:\\out\\" gives "D:\\out\\ExchangeUsers.csv", while "D:\\out" gives
            // "D:\\outExchangeUsers.csv" in the parent folder.
            string csvFile = Csv_path + "ExchangeUsers.csv";
            try
            {

                // An empty result returns null without creating or overwriting the file.
                if (len != 0)
                {
                    // Opening with StreamWriter(path) overwrites any existing file of the same
                    // name.
                    using (StreamWriter writer = new StreamWriter(csvFile))
                    {
                        writer.WriteLine("Name,Email Address"); // Write header

                        foreach (var user in allUsers)
                        {
                            // Name and address are written as they are, without quoting, after the
                            // two-column header.
                            writer.WriteLine($"{user.Name},{user.Address}");
                        }
                    }

                    Debugger("Users have been successfully written to the CSV file.");
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                // A write failure is only logged; the path is still returned below even though the
                // file may be incomplete or absent.
                Debugger("Exception while writing to the CSV file: " + e.Message);
            }
            return csvFile;
        }

        [ComVisible(true)]
        public string WriteM365LicensedUserCsv(string InputFilePath, string OutputFilePath)
        {
            // Reads an exported user CSV, keeps the rows that carry licenses, and writes them to
            // OutputFilePath. The result is the output path, or null when any stage fails. Each
            // helper traps its own errors and returns null, and the next stage then fails on that
            // null and returns null too, so a failure anywhere ends as a null result.
            try
            {
                List<Dictionary<string, string>> users = ReadCsvFile(InputFilePath);
                // When ReadCsvFile returned null, the Where call inside GetLicensedUsers throws on
                // the null list and that helper also returns null.
                List<Dictionary<string, string>> licensedUsers = GetLicensedUsers(users);
                // With a null list, the writer has already created the output file and written its
                // header before the loop fails, so a header-only file is left behind and null is
                // returned.
                string status = WriteLicensedUsersToCsv(licensedUsers, OutputFilePath);

                Console.WriteLine("\nLicensed users have been saved to 'licensed_users.csv'");
                // Both branches return status unchanged, so the result is either the output path
                // or null.
                if (status != null)
                {
                    return status;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An unexpected error occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Parses a comma-separated file whose first line names the columns. Each later line
        /// becomes a dictionary from column name to value, but only when it splits into exactly as
        /// many values as there are headers. Example: with four headers, a line "A,B,C" is skipped,
        /// and so is a line whose display name holds a comma, because it splits into five parts.
        /// </summary>
        private List<Dictionary<string, string>> ReadCsvFile(string csvFilePath)
        {
            try
            {
                List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();

                // ReadAllLines loads the whole file at once. A missing file throws into the catch
                // and makes the method return null.
                var lines = File.ReadAllLines(csvFilePath);
                var headers = lines[0].Split(',');

                for (int i = 1; i < lines.Length; i++)
                {
                    var values = lines[i].Split(',');
                    if (values.Length == headers.Length)
                    {
                        var record = new Dictionary<string, string>();
                        for (int j = 0; j < headers.Length; j++)
                        {
                            // A header name that appears twice maps to one key, so the later
                            // column's value overwrites the earlier one in the record.
                            record[headers[j]] = values[j];
                        }
                        data.Add(record);
                    }
                }

                return data;
            }
            catch (Exception e)
            {
                // Every failure, missing file and empty file included, becomes a null result and a
                // console message.
                Console.WriteLine("An unexpected error occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Keeps rows whose Licenses value is neither empty nor "0". A row without a Licenses
        /// column throws KeyNotFoundException, and the whole method returns null rather than
        /// skipping that row.
        /// </summary>
        private List<Dictionary<string, string>> GetLicensedUsers(List<Dictionary<string, string>> users)
        {
            try
            {
                // Example: a Licenses value of "2" is kept, while "0" and "" are dropped. Anything
                // other than exactly "0" counts as licensed.
                return users.Where(user => !string.IsNullOrEmpty(user["Licenses"]) && user["Licenses"] != "0").ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine("An unexpected error occurred: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the four fixed columns for each record and returns the path. Every record needs
        /// all four keys with exactly these names; a missing key throws, leaving a partial file
        /// behind and returning null.
        /// </summary>
        private string WriteLicensedUsersToCsv(List<Dictionary<string, string>> licensedUsers, string outputFilePath)
        {
            try
            {
                // The using block disposes the writer after the return value is computed, which
                // flushes the buffered lines to disk before the path reaches the caller.
                using (StreamWriter writer = new StreamWriter(outputFilePath))
                {
                    // Write header
                    writer.WriteLine("Display name,User principal name,Object Id,Licenses");

                    // Write data
                    foreach (var user in licensedUsers)
                    {
                        // Values are written as they are, without quoting, so they must not
                        // contain commas if the file is read back by ReadCsvFile.
                        writer.WriteLine($"{user["Display name"]},{user["User principal name"]},{user["Object Id"]},{user["Licenses"]}");
                    }
                    return outputFilePath;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("An unexpected error occurred: " + e.Message);
                return null;
            }
        }

        //Logger
        [ComVisible(true)]
        public void DebuggerName(string str)
        {
            // Only affects later Debugger calls on this instance. A null name switches logging
            // back to the shared PelraVel.txt.
            LoggerName = str;
        }

        /// <summary>
        /// Each call opens, appends and closes the log next to the DLL. With a logger name set, it
        /// writes to PelraVelDLL\\&lt;name&gt;.txt, otherwise to PelraVel.txt. Logging errors are
        /// swallowed, so logging never breaks an import.
        /// </summary>
        [ComVisible(true)]
        public void Debugger(string str)
        {
            try
            {
                DateTime localDate = DateTime.Now;
                // Local time as day-month-year with a 24-hour clock and milliseconds, wrapped in
                // brackets and followed by a tab before the message.
                String outputTime = localDate.ToString("dd-MM-yyyy HH:mm:ss.fff");
                string inp = "[" + outputTime + "]" + "\t" + str;

                //getting executing path
                string exepath = Assembly.GetExecutingAssembly().Location;
                string[] path = exepath.Split('\\');
                string pathToAppend = "";
                // Joins every segment but the last, re-adding each backslash, so a location like
                // "X:\dir\name.dll" yields "X:\dir\". When Location is empty, the split yields one
                // empty part, the loop never runs, and the log file name is resolved against the
                // current directory.
                for (int i = 0; i < path.Length - 1; i++)
                {
                    pathToAppend += path[i];
                    pathToAppend += "\\";
                }

                if (LoggerName != null)
                {
                    if (!Directory.Exists($"{pathToAppend}PelraVelDLL"))
                    {
                        // Directory.CreateDirectory is only called when the folder is missing, so
                        // the first call per directory creates it and later calls reuse it.
                        Directory.CreateDirectory($"{pathToAppend}PelraVelDLL");
                    }
                    pathToAppend = $"{pathToAppend}PelraVelDLL\\" + LoggerName + ".txt";
                }
                else
                {
                    pathToAppend += "PelraVel.txt";
                }

                // Each call opens the file in append mode and closes it at once. No handle stays
                // open between calls, and lines from several instances interleave in call order.
                using (StreamWriter sw = new StreamWriter(pathToAppend, true))
                {
                    sw.WriteLine(inp);
                }
            }
            catch (Exception e)
            {
                // Any logging failure, such as a locked file or a denied path, is dropped silently
                // so that the caller's work continues.
                return;
            }
        }

        [ComVisible(true)]
        public void DestroyExConn()
        {
            // Only drops the shared reference, which affects every instance. A later import then
            // starts with a null service until a connect method runs again.
            try
            {
                Ex_autoService = null;
            }
            catch (Exception e)
            {
                Debugger("Error in Destroying exchange Connection : " + e.Message);
            }
        }

        [ComVisible(true)]
        public void DestroyM365Conn()
        {
            // Clears both the shared service and AccessToken1. The token held inside the old
            // service's credentials goes away with the service.
            try
            {
                Ex_autoService = null;
                AccessToken1 = null;
            }
            catch (Exception e)
            {
                Debugger("Error in Destroying M365 Connection : " + e.Message);
            }
        }



        public FolderId CreateFolders(int conntype, string folderPath, string FolderType, string DestinationMail = "")
        {
            // Creates every missing folder along a backslash path under the root picked by
            // conntype: 1 the mailbox root, 2 public folders, 3 the archive. Any other value
            // returns null. The first segment names the root and is never looked up, so
            // "Top\\Projects\\Old" ensures "Projects" under the root and then "Old" under it.
            // DestinationMail plays no part in the walk.
            Debugger("Inside Create folders");
            Debugger("folder type : " + FolderType);
            try
            {
                // Split keeps empty parts, so a doubled or trailing backslash passes an empty name
                // to EnsureFolder for that step.
                string[] folders = folderPath.Split('\\');

                if (conntype == 1)
                {
                    Debugger("fetching root folder ID start");
                    // A FolderId without a mailbox resolves in the mailbox the shared service acts
                    // as, including an impersonated destination.
                    parentFolderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger("fetching root folder ID end , parentid : " + parentFolderId);
                    if (parentFolderId == null)
                    {
                        Debugger("parent folder id = null");
                    }
                    // A null service is only logged here. EnsureFolder then returns null for the
                    // first segment, so CreateFolders returns null, except for a single-segment
                    // path, where the loop never runs and the root id comes back without any
                    // server call.
                    if (Ex_autoService == null)
                    {
                        Debugger("service ==null");
                    }
                    if (Ex_autoService != null)
                    { Debugger(Ex_autoService.Url.ToString()); }

                    // The loop starts at index 1 because index 0 is the root's own name in the
                    // exported path.
                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Checking folder: " + folders[i]);

                        // Each step either reuses the first child with that display name or
                        // creates it with class FolderType, and the resulting id becomes the
                        // parent for the next segment.
                        parentFolderId = EnsureFolder(parentFolderId, folders[i], FolderType);
                        if (parentFolderId == null)
                        {
                            Debugger("Failed to create or find folder: " + folders[i]);
                            return null;
                        }
                    }

                    // Returns the deepest folder's id; parentFolderId keeps the same value until
                    // the next call.
                    return parentFolderId;
                }
                else if (conntype == 2)
                {
                    Debugger("fetching root folder ID start");
                    // The public-folders branch follows the same walk from the public folders
                    // root, so new folders are created in the public hierarchy with class
                    // FolderType.
                    parentFolderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger("fetching root folder ID end , parentid : " + parentFolderId);
                    if (parentFolderId == null)
                    {
                        Debugger("parent folder id = null");
                    }
                    if (Ex_autoService == null)
                    {
                        Debugger("service ==null");
                    }
                    if (Ex_autoService != null)
                    { Debugger(Ex_autoService.Url.ToString()); }

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Checking folder: " + folders[i]);

                        parentFolderId = EnsureFolder(parentFolderId, folders[i], FolderType);
                        if (parentFolderId == null)
                        {
                            Debugger("Failed to create or find folder: " + folders[i]);
                            return null;
                        }
                    }

                    return parentFolderId;
                }
                else if (conntype == 3)
                {
                    Debugger("fetching root folder ID start");
                    // The archive branch follows the same walk from the archive root, which must
                    // exist for the connected mailbox or the first FindFolders call fails and the
                    // method returns null.
                    parentFolderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger("fetching root folder ID end , parentid : " + parentFolderId);
                    if (parentFolderId == null)
                    {
                        Debugger("parent folder id = null");
                    }
                    if (Ex_autoService == null)
                    {
                        Debugger("service ==null");
                    }
                    if (Ex_autoService != null)
                    { Debugger(Ex_autoService.Url.ToString()); }

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Checking folder: " + folders[i]);

                        parentFolderId = EnsureFolder(parentFolderId, folders[i], FolderType);
                        if (parentFolderId == null)
                        {
                            Debugger("Failed to create or find folder: " + folders[i]);
                            return null;
                        }
                    }

                    return parentFolderId;
                }

                else
                {
                    // Any conntype other than 1, 2 or 3 returns null without contacting the
                    // server.
                    return null;
                }

            }
            catch (Exception e)
            {
                // Errors thrown outside EnsureFolder, such as a null folderPath, end here as null.
                Debugger("Exception in CreateFolders: " + e.Message);
                return null;
            }
        }

        public FolderId EnsureFolder(FolderId parentFolderId, string folderName, string FolderType)
        {

            try
            {
                // Returns the id of the first direct child of parentFolderId whose display name
                // equals folderName, creating that child with class FolderType when none exists.
                // It returns null when the service is null, when the save leaves no id, or on any
                // exception, and CreateFolders stops at the first null.
                Debugger("Inside EnsureFolder, folder name: " + folderName);
                Debugger("Parent folder ID: " + parentFolderId);
                Debugger("Folder type : " + FolderType);
                // A page size of 1 is enough because only the first match is used. Without a
                // traversal setting the search covers direct children only.
                FolderView folderView = new FolderView(1);
                Debugger("Creating search filter start");
                SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folderName);
                Debugger("Creating search filter end");
                // Without a service nothing is searched or created, and the method falls through
                // to return null.
                if (Ex_autoService != null)
                {
                    Debugger(Ex_autoService.Url.ToString());
                    Debugger("starting find folder results");
                    FindFoldersResults results = Ex_autoService.FindFolders(parentFolderId, searchFilter, folderView);
                    Debugger("starting find folder results");
                    Debugger("FindFolders returned: " + results.Folders.Count + " folders");

                    ExtendedPropertyDefinition folderClassProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, "FolderClass", MapiPropertyType.String);

                    // An existing folder is reused as is; its class is not compared with
                    // FolderType.
                    if (results.Folders.Count > 0)
                    {
                        Debugger("Folder exists, returning ID");
                        return results.Folders[0].Id;
                    }
                    else
                    {
                        Debugger("Folder not found, creating folder: " + folderName + " folder type is : " + FolderType);

                        Folder newFolder = new Folder(Ex_autoService)
                        {
                            DisplayName = folderName,
                            FolderClass = FolderType
                        };
                        // Save sends the create request under parentFolderId, and on success the
                        // server's new id is filled into newFolder.Id.
                        newFolder.Save(parentFolderId);

                        Debugger("Folder created, ID: " + newFolder.Id);

                        if (newFolder.Id == null)
                        {
                            Debugger("Folder creation failed, ID not set");
                            return null;
                        }
                        return newFolder.Id;
                    }
                }
                // Only reached when Ex_autoService is null.
                return null;
            }
            catch (Exception e)
            {
                Debugger("Exception in EnsureFolder: " + e.Message);
                // Server errors, such as missing permission to create folders, are logged and
                // reported as null, so CreateFolders stops at this segment.
                return null;
            }
        }
        public FolderId GetFolderIdByPath(int conntype, ExchangeService service, string folderPath)
        {
            // Read-only counterpart of CreateFolders. It walks the same backslash path from the
            // root that conntype picks, skipping the first segment, and returns the deepest id, or
            // null as soon as a segment is not found, on a conntype other than 1, 2 or 3, or on an
            // exception. It uses the service passed in rather than reading Ex_autoService
            // directly.
            try
            {
                if (conntype == 1)
                {
                    Debugger("Inside GetFolderIdByPath function");
                    // Example: "Top\\Inbox\\Sub" looks up "Inbox" under the mailbox root and then
                    // "Sub" under it; "Top" itself is never looked up.
                    string[] folders = folderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger("current folder ID : " + folderId);
                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name : " + folders[i]);
                        folderId = FindFolderByName(service, folderId, folders[i]);

                        // A missing segment ends the walk at once, so no later segment is searched
                        // under a null parent.
                        if (folderId == null)
                        {
                            Console.WriteLine("Folder '" + folders[i] + "' not found.");
                            return null;
                        }
                    }
                    return folderId;
                }
                else if (conntype == 2)
                {
                    Debugger("Inside GetFolderIdByPath function");
                    string[] folders = folderPath.Split('\\');
                    // Same walk starting from the public folders root.
                    FolderId folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger("current folder ID : " + folderId);
                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name : " + folders[i]);
                        folderId = FindFolderByName(service, folderId, folders[i]);

                        if (folderId == null)
                        {
                            Console.WriteLine("Folder '" + folders[i] + "' not found.");
                            return null;
                        }
                    }
                    return folderId;
                }
                else if (conntype == 3)
                {
                    Debugger("Inside GetFolderIdByPath function");
                    string[] folders = folderPath.Split('\\');
                    // Same walk starting from the archive root.
                    FolderId folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger("current folder ID : " + folderId);
                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name : " + folders[i]);
                        folderId = FindFolderByName(service, folderId, folders[i]);

                        if (folderId == null)
                        {
                            Console.WriteLine("Folder '" + folders[i] + "' not found.");
                            return null;
                        }
                    }
                    return folderId;
                }
                else
                {
                    // Unknown conntype values return null; Check_createFolder then treats the
                    // folder as missing and tries to create it, which fails the same way.
                    return null;
                }

            }
            catch (Exception e)
            {
                Debugger("Exception in GetFolderIdByPath: " + e.Message);
                return null;
            }

        }
        private FolderId FindFolderByName(ExchangeService service, FolderId parentFolderId, string folderName)
        {
            try
            {
                // Returns the id of the first direct child of parentFolderId with exactly this
                // display name, or null when there is none or the call fails.
                FolderView folderView = new FolderView(1);
                SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folderName);
                Debugger("search filter created for the folder : " + folderName + " " + searchFilter.ToString());
                Debugger("findfolder results calling start");
                // With duplicate names among siblings, whichever folder the server lists first is
                // returned.
                FindFoldersResults results = service.FindFolders(parentFolderId, searchFilter, folderView);
                Debugger("findfolder results calling end");
                if (results.Folders.Count > 0)
                {
                    Debugger("Find folder results > 0");
                    return results.Folders[0].Id;
                }
                else
                {
                    // A null result here tells GetFolderIdByPath to stop the walk.
                    return null;
                }
            }
            catch (Exception e)
            {
                Debugger("Exception in FindFolderByName: " + e.Message);
                return null;
            }

        }

        [ComVisible(true)]
        public bool SendEmlEmail(int Conntype, string emlFilePath, string DestinationMail, string Folderpath, string MessageType)
        {
            // Stores a raw EML file as an item in the folder found at Folderpath, using Conntype
            // to pick the root; the item is saved, not sent. It returns true after a save and then
            // deletes the EML. On a missing folder it returns false and keeps the file. On any
            // exception it deletes the file and returns false, after one retry as IPM.Note for
            // meeting classes.
            Debugger("Inside SendEmlEmail");
            Debugger("Destination mail is : " + DestinationMail);
            // The item is bound to the shared service at creation, so Ex_autoService must already
            // be connected when this runs.
            EmailMessage email = new EmailMessage(Ex_autoService);
            FolderId targetFolder = null;
            try
            {
                // Clears read-only and other attributes up front. If the EML path does not exist
                // this throws, the catch's own SetAttributes call throws again, and that exception
                // leaves the method instead of a false result.
                File.SetAttributes(emlFilePath, FileAttributes.Normal);
                if (Conntype == 1)
                {
                    Debugger("Saving mails to primary mailbox Root");
                    // As in the other imports, index 0 is the root's own name and is skipped, so
                    // "Top\\Inbox" targets "Inbox" under the mailbox root.
                    string[] folders = Folderpath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger("Current folder ID: " + folderId);

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        // Each step searches only the direct children of the current folder and
                        // takes the first with a matching display name.
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            // A missing segment ends the walk, so nothing is saved and the EML
                            // file is kept.
                            folderId = null;
                            break;
                        }
                    }

                    // targetFolder stays null when any segment was missing, and the save below is
                    // then skipped.
                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 2)
                {
                    // The public-folder branch walks the same way from the public folders root.
                    Debugger("Saving mails to public folders Root");
                    string[] folders = Folderpath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger("Current folder ID: " + folderId);

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                            break;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 3)
                {
                    // The archive branch walks the same way from the archive root.
                    Debugger("Saving mails to Archive folders Root");
                    string[] folders = Folderpath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger("Current folder ID: " + folderId);

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                            break;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                // The EML is read even when no folder was found, so a read failure still gets
                // logged in that case.
                Debugger("Eml File name : " + emlFilePath);
                byte[] mimeContentBytes = null;
                try
                {
                    mimeContentBytes = File.ReadAllBytes(emlFilePath);
                }
                catch (Exception e)
                {
                    // A read failure is only logged: mimeContentBytes stays null, the MimeContent
                    // below wraps null, and the outcome is left to the save call.
                    Debugger("Exception in reading eml data : " + e.Message);
                }

                // The bytes are the EML file unchanged; the UTF-8 label is the character set
                // passed to the library with them, and no re-encoding happens here.
                MimeContent mimeContent = new MimeContent("UTF-8", mimeContentBytes);
                Debugger("File content read in mime content");
                ///Note-MimeContent is only supported from Exchange 2010

                email.MimeContent = mimeContent;

                //Changing type of mail according to the message class to change the mail type if the mail is of appointment
                if (MessageType == "ipm.schedule.meeting.request")
                {
                    // MessageType is compared case-sensitively against lower-case text, so
                    // "ipm.schedule.meeting.request" selects the meeting class while
                    // "IPM.Schedule.Meeting.Request" falls through to IPM.Note.
                    email.ItemClass = "IPM.Schedule.Meeting.Request";
                }
                else if (MessageType == "ipm.schedule.meeting.resp.pos")
                {
                    email.ItemClass = "IPM.Schedule.Meeting.Resp.Pos";
                }
                else if (MessageType == "ipm.schedule.meeting.canceled")
                {
                    email.ItemClass = "IPM.Schedule.Meeting.Canceled";
                }
                else if (MessageType == "ipm.schedule.meeting.resp.neg")
                {
                    email.ItemClass = "IPM.Schedule.Meeting.Resp.Neg";
                }
                else if (MessageType == "ipm.schedule.meeting.resp.tent")
                {
                    email.ItemClass = "IPM.Schedule.Meeting.Resp.Tent";
                }
                else
                {
                    // Every other value, including null or an empty string, stores the item as an
                    // ordinary message.
                    email.ItemClass = "IPM.Note";  // Ensure it is a message
                }
                Debugger("Item class : " + email.ItemClass);
                // The code names tag 3591 PidTagMessageFlags and sets it to 1 as an integer
                // extended property before the first save. The fallback save in the catch block
                // reuses the same item, so the property is sent there too.
                ExtendedPropertyDefinition PidTagMessageFlags = new ExtendedPropertyDefinition(3591, MapiPropertyType.Integer);
                email.SetExtendedProperty(PidTagMessageFlags, 1);



                // Only a resolved folder leads to a save; a null target returns false below and
                // leaves the EML on disk for another try.
                if (targetFolder != null)
                {
                    email.Save(targetFolder);
                    Debugger("Eml File path : " + emlFilePath);
                    //you need to change the attribited everytime else the file will not get removed
                    File.SetAttributes(emlFilePath, FileAttributes.Normal);
                    Debugger("Now deleting the EML file");
                    // The EML is deleted only after Save has returned without throwing, so a file
                    // that disappears here has been stored in the target folder.
                    File.Delete(emlFilePath);
                    Debugger("Eml File deleted sucessfully");
                    Debugger("Mail saved returing true");
                    return true;
                }
                else
                {
                    // Path not found or Conntype outside 1 to 3: nothing is saved and the source
                    // file is kept.
                    Debugger("mail not saved");
                    return false;
                }

            }
            catch (Exception e)
            {
                // Only the five meeting classes get a second attempt, re-saved as IPM.Note into
                // the same targetFolder. Every other item class goes straight to the failure path
                // below, which deletes the EML.
                if (email.ItemClass == "IPM.Schedule.Meeting.Request" || email.ItemClass == "IPM.Schedule.Meeting.Resp.Pos" || email.ItemClass == "IPM.Schedule.Meeting.Canceled" || email.ItemClass == "IPM.Schedule.Meeting.Resp.Neg" || email.ItemClass == "IPM.Schedule.Meeting.Resp.Tent")
                {
                    try
                    {
                        Debugger("Exception in sending mail using calender type mails now saving it using other method");
                        // The same item is saved again with only its class changed, so the MIME
                        // content and the message-flags property from the first attempt are kept.
                        email.ItemClass = "IPM.Note";

                        email.Save(targetFolder);

                        Debugger("Eml File deleted sucessfully");
                        Debugger("Mail saved returing true");
                        File.SetAttributes(emlFilePath, FileAttributes.Normal);
                        Debugger("Now deleting the EML file");
                        File.Delete(emlFilePath);
                        Debugger("Eml File deleted sucessfully");
                        return true;
                    }
                    catch (Exception ema)
                    {
                        // When the retry also fails, the EML is still deleted and the result is
                        // false, so that item is not kept anywhere.
                        Debugger("Exception in saving mail using other method : " + ema.Message);
                        File.SetAttributes(emlFilePath, FileAttributes.Normal);
                        Debugger("Now deleting the EML file");
                        File.Delete(emlFilePath);
                        Debugger("Eml File deleted sucessfully");
                        return false;
                    }

                }

                // Every non-meeting failure deletes the source EML before returning false, so the
                // caller cannot retry from the same file.
                Debugger("Inside catch block mail not sent returning false " + e.Message);
                File.SetAttributes(emlFilePath, FileAttributes.Normal);
                Debugger("Now deleting the EML file");
                File.Delete(emlFilePath);
                Debugger("Eml File deleted sucessfully");
                return false;
            }
        }
        //CONTACTS FUNCTIONS
        public void ReadContactXMLFile(string path)
        {
            // Fills nContact_Fields and ContactAttachmentPath from one contact XML file. Each
            // value is the inner text of the first element with that name anywhere in the
            // document. Fields whose element is absent keep their current value, which is why
            // FreeContactStructure must clear them between contacts. Any error is logged, the
            // file's attributes are reset, and the exception is rethrown to Ex_SaveContacts.
            try
            {
                // The list is emptied before anything else, so a failed read never leaves
                // attachments from the previous contact behind.
                ContactAttachmentPath.Clear();
                XmlDocument xmlFile = new XmlDocument();
                // The stream is never read. It holds the file open for reading with the default
                // read sharing while XmlDocument.Load opens the same path again on its own.
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    xmlFile.Load(path);
                    // XPath names are case-sensitive and "//" searches the whole document, so each
                    // element is found at any depth, and only its first occurrence counts.
                    XmlNode firstName = xmlFile.SelectSingleNode("//first_name");
                    XmlNode middleName = xmlFile.SelectSingleNode("//middle_name");
                    XmlNode surname = xmlFile.SelectSingleNode("//surname");
                    XmlNode generation = xmlFile.SelectSingleNode("//generation");
                    XmlNode displayNamePrefix = xmlFile.SelectSingleNode("//display_name_prefix");
                    XmlNode initials = xmlFile.SelectSingleNode("//initials");
                    XmlNode companyName = xmlFile.SelectSingleNode("//company_name");
                    XmlNode jobTitle = xmlFile.SelectSingleNode("//job_title");
                    XmlNode businessPhone = xmlFile.SelectSingleNode("//business_phone");
                    XmlNode homePhone = xmlFile.SelectSingleNode("//home_phone");
                    XmlNode carPhone = xmlFile.SelectSingleNode("//car_phone");
                    XmlNode assistantPhone = xmlFile.SelectSingleNode("//assistant_phone");
                    XmlNode businessFax = xmlFile.SelectSingleNode("//business_fax");
                    XmlNode businessPhone2 = xmlFile.SelectSingleNode("//business_phone2");
                    XmlNode callbackPhone = xmlFile.SelectSingleNode("//callback_phone");
                    XmlNode companyMainPhone = xmlFile.SelectSingleNode("//company_main_phone");
                    XmlNode homeFax = xmlFile.SelectSingleNode("//home_fax");
                    XmlNode homePhone2 = xmlFile.SelectSingleNode("//home_phone2");
                    XmlNode isdnPhone = xmlFile.SelectSingleNode("//isdn_phone");
                    XmlNode mobilePhone = xmlFile.SelectSingleNode("//mobile_phone");
                    XmlNode mobilePhone2 = xmlFile.SelectSingleNode("//mobile_phone2");
                    XmlNode otherPhone = xmlFile.SelectSingleNode("//other_phone");
                    XmlNode pagerPhone = xmlFile.SelectSingleNode("//pager_phone");
                    XmlNode primaryPhone = xmlFile.SelectSingleNode("//primary_phone");
                    XmlNode radioPhone = xmlFile.SelectSingleNode("//radio_phone");
                    XmlNode telex = xmlFile.SelectSingleNode("//telex");
                    XmlNode ttytddPhone = xmlFile.SelectSingleNode("//ttytdd_phone");
                    XmlNode address1 = xmlFile.SelectSingleNode("//address1");
                    XmlNode address1Transport = xmlFile.SelectSingleNode("//address1_transport");
                    XmlNode address1Desc = xmlFile.SelectSingleNode("//address1_desc");
                    XmlNode address2 = xmlFile.SelectSingleNode("//address2");
                    XmlNode address2Transport = xmlFile.SelectSingleNode("//address2_transport");
                    XmlNode address2Desc = xmlFile.SelectSingleNode("//address2_desc");
                    XmlNode address3 = xmlFile.SelectSingleNode("//address3");
                    XmlNode address3Transport = xmlFile.SelectSingleNode("//address3_transport");
                    XmlNode address3Desc = xmlFile.SelectSingleNode("//address3_desc");
                    // The instant-messaging address comes from an upper-case IM element. A
                    // lower-case im element would not match.
                    XmlNode imAddress = xmlFile.SelectSingleNode("//IM");
                    XmlNode homeStreet = xmlFile.SelectSingleNode("//home_street");
                    XmlNode homeState = xmlFile.SelectSingleNode("//home_state");
                    XmlNode homePostalCode = xmlFile.SelectSingleNode("//home_postal_code");
                    XmlNode homeCountry = xmlFile.SelectSingleNode("//home_country");
                    XmlNode homeCity = xmlFile.SelectSingleNode("//home_city");
                    XmlNode homePoBox = xmlFile.SelectSingleNode("//home_po_box");
                    XmlNode businessStreet = xmlFile.SelectSingleNode("//business_street");
                    XmlNode businessState = xmlFile.SelectSingleNode("//business_state");
                    XmlNode businessPostalCode = xmlFile.SelectSingleNode("//business_postal_code");
                    XmlNode businessCountry = xmlFile.SelectSingleNode("//business_country");
                    XmlNode businessCity = xmlFile.SelectSingleNode("//business_city");
                    XmlNode businessPoBox = xmlFile.SelectSingleNode("//business_po_box");
                    XmlNode businessHomepage = xmlFile.SelectSingleNode("//business_homepage");
                    XmlNode otherStreet = xmlFile.SelectSingleNode("//other_street");
                    XmlNode otherState = xmlFile.SelectSingleNode("//other_state");
                    XmlNode otherPostalCode = xmlFile.SelectSingleNode("//other_postal_code");
                    XmlNode otherCountry = xmlFile.SelectSingleNode("//other_country");
                    XmlNode otherCity = xmlFile.SelectSingleNode("//other_city");
                    XmlNode otherPoBox = xmlFile.SelectSingleNode("//other_po_box");
                    XmlNode department = xmlFile.SelectSingleNode("//department");
                    XmlNode officeLoc = xmlFile.SelectSingleNode("//office_loc");
                    XmlNode sensitivity = xmlFile.SelectSingleNode("//sensitivity");
                    XmlNode birthday = xmlFile.SelectSingleNode("//birthday");
                    XmlNode assistantName = xmlFile.SelectSingleNode("//assistant_name");
                    XmlNode spouseName = xmlFile.SelectSingleNode("//spouse_name");
                    XmlNode weddingAnniversary = xmlFile.SelectSingleNode("//wedding_anniversary");
                    XmlNode nickname = xmlFile.SelectSingleNode("//nickname");
                    // The gender value comes from an element literally named wGender;
                    // Ex_SaveContacts later parses it as a number.
                    XmlNode gender = xmlFile.SelectSingleNode("//wGender");
                    XmlNode children = xmlFile.SelectSingleNode("//childrens");
                    XmlNode profession = xmlFile.SelectSingleNode("//profession");
                    XmlNode language = xmlFile.SelectSingleNode("//language");
                    XmlNode mileage = xmlFile.SelectSingleNode("//mileage");
                    XmlNode managerName = xmlFile.SelectSingleNode("//manager_name");
                    XmlNode personalHomepage = xmlFile.SelectSingleNode("//personal_homepage");
                    XmlNode accountName = xmlFile.SelectSingleNode("//account_name");
                    XmlNode customerId = xmlFile.SelectSingleNode("//customer_id");
                    XmlNode govId = xmlFile.SelectSingleNode("//gov_id");
                    XmlNode orgId = xmlFile.SelectSingleNode("//org_id");
                    XmlNode referredBy = xmlFile.SelectSingleNode("//referredby");
                    XmlNode hobbies = xmlFile.SelectSingleNode("//hobbies");
                    XmlNode location = xmlFile.SelectSingleNode("//location");
                    XmlNode computerName = xmlFile.SelectSingleNode("//computer_name");
                    XmlNode ftpSite = xmlFile.SelectSingleNode("//ftp_site");
                    // Three body variants can be present at once. Ex_SaveContacts applies plain,
                    // then HTML, then RTF, so the RTF text wins when several exist.
                    XmlNode rtfBody = xmlFile.SelectSingleNode("//rtfbody");

                    XmlNode plainBody = xmlFile.SelectSingleNode("//plainbody");
                    XmlNode htmlBody = xmlFile.SelectSingleNode("//htmlbody");
                    XmlNode fileAs = xmlFile.SelectSingleNode("//fileas");
                    // Every AttachmentPath element contributes one entry, in document order, and
                    // duplicate paths are kept as separate entries.
                    XmlNodeList attachmentNodes = xmlFile.SelectNodes("//AttachmentPath");
                    if (attachmentNodes != null)
                    {
                        Debugger("Contact attachmentNodes !=null");
                        foreach (XmlNode attachmentNode in attachmentNodes)
                        {
                            Debugger("Adding each file path node to list " + attachmentNode.InnerText);
                            // InnerText is stored as is; the path is not checked here, so a
                            // missing file only fails when the contact is built or saved.
                            ContactAttachmentPath.Add(attachmentNode.InnerText);
                        }
                        Debugger("Adding to the list End");
                    }
                    if (firstName != null)
                    { nContact_Fields.first_name = firstName.InnerText; }
                    if (middleName != null)
                    { nContact_Fields.middle_name = middleName.InnerText; }
                    if (surname != null)
                    { nContact_Fields.surname = surname.InnerText; }
                    if (generation != null)
                    { nContact_Fields.generation = generation.InnerText; }
                    if (displayNamePrefix != null)
                    { nContact_Fields.display_name_prefix = displayNamePrefix.InnerText; }
                    if (initials != null)
                    { nContact_Fields.initials = initials.InnerText; }
                    if (companyName != null)
                    { nContact_Fields.company_name = companyName.InnerText; }
                    if (jobTitle != null)
                    { nContact_Fields.job_title = jobTitle.InnerText; }
                    if (businessPhone != null)
                    { nContact_Fields.business_phone = businessPhone.InnerText; }
                    if (homePhone != null)
                    { nContact_Fields.home_phone = homePhone.InnerText; }
                    if (carPhone != null)
                    { nContact_Fields.car_phone = carPhone.InnerText; }
                    if (assistantPhone != null)
                    { nContact_Fields.assistant_phone = assistantPhone.InnerText; }
                    if (businessFax != null)
                    { nContact_Fields.business_fax = businessFax.InnerText; }
                    if (businessPhone2 != null)
                    { nContact_Fields.business_phone2 = businessPhone2.InnerText; }
                    if (callbackPhone != null)
                    { nContact_Fields.callback_phone = callbackPhone.InnerText; }
                    if (companyMainPhone != null)
                    { nContact_Fields.company_main_phone = companyMainPhone.InnerText; }
                    if (homeFax != null)
                    { nContact_Fields.home_fax = homeFax.InnerText; }
                    if (homePhone2 != null)
                    { nContact_Fields.home_phone2 = homePhone2.InnerText; }
                    if (isdnPhone != null)
                    { nContact_Fields.isdn_phone = isdnPhone.InnerText; }
                    if (mobilePhone != null)
                    { nContact_Fields.mobile_phone = mobilePhone.InnerText; }
                    if (mobilePhone2 != null)
                    { nContact_Fields.mobile_phone2 = mobilePhone2.InnerText; }
                    if (otherPhone != null)
                    { nContact_Fields.other_phone = otherPhone.InnerText; }
                    if (pagerPhone != null)
                    { nContact_Fields.pager_phone = pagerPhone.InnerText; }
                    if (primaryPhone != null)
                    { nContact_Fields.primary_phone = primaryPhone.InnerText; }
                    if (radioPhone != null)
                    { nContact_Fields.radio_phone = radioPhone.InnerText; }
                    if (telex != null)
                    { nContact_Fields.telex = telex.InnerText; }
                    if (ttytddPhone != null)
                    { nContact_Fields.ttytdd_phone = ttytddPhone.InnerText; }
                    // address1 to address3 and their _transport values are stored, but
                    // Ex_SaveContacts maps only the _desc values, turning them into the contact's
                    // three email addresses.
                    if (address1 != null)
                    { nContact_Fields.address1 = address1.InnerText; }
                    if (address1Desc != null)
                    { nContact_Fields.address1_desc = address1Desc.InnerText; }
                    if (address1Transport != null)
                    { nContact_Fields.address1_transport = address1Transport.InnerText; }
                    if (address2 != null)
                    { nContact_Fields.address2 = address2.InnerText; }
                    if (address2Desc != null)
                    { nContact_Fields.address2_desc = address2Desc.InnerText; }
                    if (address2Transport != null)
                    { nContact_Fields.address2_transport = address2Transport.InnerText; }
                    if (address3 != null)
                    { nContact_Fields.address3 = address3.InnerText; }
                    if (address3Desc != null)
                    { nContact_Fields.address3_desc = address3Desc.InnerText; }
                    if (address3Transport != null)
                    { nContact_Fields.address3_transport = address3Transport.InnerText; }
                    if (imAddress != null)
                    { nContact_Fields.IM = imAddress.InnerText; }
                    if (homeStreet != null)
                    { nContact_Fields.home_street = homeStreet.InnerText; }
                    if (homeState != null)
                    { nContact_Fields.home_state = homeState.InnerText; }
                    if (homePostalCode != null)
                    { nContact_Fields.home_postal_code = homePostalCode.InnerText; }
                    if (homeCountry != null)
                    { nContact_Fields.home_country = homeCountry.InnerText; }
                    if (homeCity != null)
                    { nContact_Fields.home_city = homeCity.InnerText; }
                    if (homePoBox != null)
                    { nContact_Fields.home_po_box = homePoBox.InnerText; }
                    if (businessStreet != null)
                    { nContact_Fields.business_street = businessStreet.InnerText; }
                    if (businessState != null)
                    { nContact_Fields.business_state = businessState.InnerText; }
                    if (businessPostalCode != null)
                    { nContact_Fields.business_postal_code = businessPostalCode.InnerText; }
                    if (businessCountry != null)
                    { nContact_Fields.business_country = businessCountry.InnerText; }
                    if (businessCity != null)
                    { nContact_Fields.business_city = businessCity.InnerText; }
                    if (businessPoBox != null)
                    { nContact_Fields.business_po_box = businessPoBox.InnerText; }
                    if (businessHomepage != null)
                    { nContact_Fields.business_homepage = businessHomepage.InnerText; }
                    if (otherStreet != null)
                    { nContact_Fields.other_street = otherStreet.InnerText; }
                    if (otherState != null)
                    { nContact_Fields.other_state = otherState.InnerText; }
                    if (otherPostalCode != null)
                    { nContact_Fields.other_postal_code = otherPostalCode.InnerText; }
                    if (otherCountry != null)
                    { nContact_Fields.other_country = otherCountry.InnerText; }
                    if (otherCity != null)
                    { nContact_Fields.other_city = otherCity.InnerText; }
                    if (otherPoBox != null)
                    { nContact_Fields.other_po_box = otherPoBox.InnerText; }
                    if (department != null)
                    { nContact_Fields.department = department.InnerText; }
                    if (officeLoc != null)
                    { nContact_Fields.office_loc = officeLoc.InnerText; }
                    if (sensitivity != null)
                    { nContact_Fields.sensitivity = sensitivity.InnerText; }
                    if (birthday != null)
                    { nContact_Fields.birthday = birthday.InnerText; }
                    if (assistantName != null)
                    { nContact_Fields.assistant_name = assistantName.InnerText; }
                    if (spouseName != null)
                    { nContact_Fields.spouse_name = spouseName.InnerText; }
                    if (weddingAnniversary != null)
                    { nContact_Fields.wedding_anniversary = weddingAnniversary.InnerText; }
                    if (nickname != null)
                    { nContact_Fields.nickname = nickname.InnerText; }
                    if (gender != null)
                    { nContact_Fields.wGender = gender.InnerText; }
                    if (children != null)
                    { nContact_Fields.childrens = children.InnerText; }
                    if (profession != null)
                    { nContact_Fields.profession = profession.InnerText; }
                    if (language != null)
                    { nContact_Fields.language = language.InnerText; }
                    if (mileage != null)
                    { nContact_Fields.mileage = mileage.InnerText; }
                    if (managerName != null)
                    { nContact_Fields.manager_name = managerName.InnerText; }
                    if (personalHomepage != null)
                    { nContact_Fields.personal_homepage = personalHomepage.InnerText; }
                    if (accountName != null)
                    { nContact_Fields.account_name = accountName.InnerText; }
                    if (customerId != null)
                    { nContact_Fields.customer_id = customerId.InnerText; }
                    if (govId != null)
                    { nContact_Fields.gov_id = govId.InnerText; }
                    if (orgId != null)
                    { nContact_Fields.org_id = orgId.InnerText; }
                    if (referredBy != null)
                    { nContact_Fields.referredby = referredBy.InnerText; }
                    if (hobbies != null)
                    { nContact_Fields.hobbies = hobbies.InnerText; }
                    if (location != null)
                    { nContact_Fields.location = location.InnerText; }
                    if (computerName != null)
                    { nContact_Fields.computer_name = computerName.InnerText; }
                    if (ftpSite != null)
                    { nContact_Fields.ftp_site = ftpSite.InnerText; }
                    if (fileAs != null)
                    { nContact_Fields.fileas = fileAs.InnerText; }

                    if (rtfBody != null)
                    { nContact_Fields.rtfBody = rtfBody.InnerText; }
                    if (htmlBody != null)
                    { nContact_Fields.HTMLBody = htmlBody.InnerText; }
                    if (plainBody != null)
                    { nContact_Fields.plainbody = plainBody.InnerText; }

                    // Clearing attributes here lets Ex_SaveContacts delete the XML after a
                    // successful save even when the export marked it read-only.
                    File.SetAttributes(path, FileAttributes.Normal);
                    fileStream.Dispose();
                }
            }
            catch (Exception e)
            {
                // A missing file fails already at the FileStream constructor. The SetAttributes
                // call below then throws FileNotFoundException itself, and that exception, not the
                // original one, reaches Ex_SaveContacts.
                Debugger("Exception: This is the Error message from ReadXmlContacts : " + e.Message);
                File.SetAttributes(path, FileAttributes.Normal);
                // Rethrowing sends the failure to Ex_SaveContacts, whose catch sets the export
                // status and clears the struct.
                throw;
            }
        }

        /// <summary>
        /// Conntype 1 imports under the mailbox root, 2 under public folders, 3 under the archive.
        /// Any other value, or a path that is not found, leaves the target null: nothing is saved,
        /// the XML and attachments are kept, and the status is error.
        /// </summary>
        [ComVisible(true)]
        public void Ex_SaveContacts(int Conntype, string FolderPath, string XMLFilePath)
        {
            // Resolves the target folder, reads the contact XML, maps every present field onto a
            // new Contact, saves it, then deletes the XML and attachment files and clears the
            // struct. Failures never escape: the catch sets _lastExportStatus and, for the
            // non-contact-folder error only, saves into the default Contacts folder and moves the
            // item to the target.
            Debugger("Inside Ex_SaveContacts");
            Debugger("Setting Target folder");
            // The status is reset before any work, so a clean run leaves "success" and only the
            // catch block changes it.
            _lastExportStatus = "success";

            FolderId targetFolder = null;
            // The contact is created before the try so that the catch block can reuse the same
            // item for its fallback save.
            Contact contact = new Contact(Ex_autoService);
            try
            {

                if (Conntype == 1)
                {
                    Debugger("Saving mails to primary mailbox Root");
                    // Index 0 of the split is the root's own name and is skipped. For example,
                    // "Top\\Contacts\\Team" targets "Team" under "Contacts" under the mailbox
                    // root.
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    // Each step searches direct children only and takes the first folder with a
                    // matching display name.
                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    // When the final segment was not found, targetFolder stays null, and the save
                    // step later throws the not-found exception.
                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 2)
                {
                    Debugger("Saving mails to public folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger("Current folder ID: " + folderId);

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 3)
                {
                    Debugger("Saving mails to Archive folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger("Current folder ID: " + folderId);

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                Debugger("Now fetching data from XML file and writing it into structure");
                // The XML is read after the folder lookup. Its exceptions are rethrown, so an
                // unreadable file sets the status to error without saving anything.
                ReadContactXMLFile(XMLFilePath);

                Debugger("Creating contact instance");
                Debugger("Now fetching data from structure and assiging it to contact");
                // Only non-null fields are copied, so elements absent from the XML leave the
                // contact's own defaults in place.
                if (nContact_Fields.first_name != null) { contact.GivenName = nContact_Fields.first_name; }
                if (nContact_Fields.middle_name != null) { contact.MiddleName = nContact_Fields.middle_name; }
                if (nContact_Fields.surname != null) { contact.Surname = nContact_Fields.surname; }
                // Sets the default file-as order to surname, comma, given name. A fileas value
                // from the XML, applied further down, replaces the result of this mapping.
                contact.FileAsMapping = FileAsMapping.SurnameCommaGivenName;
                if (nContact_Fields.initials != null) { contact.Initials = nContact_Fields.initials; }
                // Set contact-specific properties
                contact.ItemClass = "IPM.Contact";
                // These properties can only be written after ReadContactXMLFile has filled the
                // struct, which is why the read comes first.
                if (nContact_Fields.company_name != null) { contact.CompanyName = nContact_Fields.company_name; }
                if (nContact_Fields.job_title != null) { contact.JobTitle = nContact_Fields.job_title; }
                // Each phone type has its own key in the PhoneNumbers dictionary, so every number
                // present in the XML gets its own slot. mobile_phone2 is read from the XML but not
                // mapped.
                if (nContact_Fields.business_phone != null) { contact.PhoneNumbers[PhoneNumberKey.BusinessPhone] = nContact_Fields.business_phone; }
                if (nContact_Fields.home_phone != null) { contact.PhoneNumbers[PhoneNumberKey.HomePhone] = nContact_Fields.home_phone; }
                if (nContact_Fields.car_phone != null) { contact.PhoneNumbers[PhoneNumberKey.CarPhone] = nContact_Fields.car_phone; }
                if (nContact_Fields.assistant_phone != null) { contact.PhoneNumbers[PhoneNumberKey.AssistantPhone] = nContact_Fields.assistant_phone; }
                if (nContact_Fields.business_fax != null) { contact.PhoneNumbers[PhoneNumberKey.BusinessFax] = nContact_Fields.business_fax; }
                if (nContact_Fields.business_phone2 != null) { contact.PhoneNumbers[PhoneNumberKey.BusinessPhone2] = nContact_Fields.business_phone2; }
                if (nContact_Fields.callback_phone != null) { contact.PhoneNumbers[PhoneNumberKey.Callback] = nContact_Fields.callback_phone; }
                if (nContact_Fields.company_main_phone != null) { contact.PhoneNumbers[PhoneNumberKey.CompanyMainPhone] = nContact_Fields.company_main_phone; }
                if (nContact_Fields.home_fax != null) { contact.PhoneNumbers[PhoneNumberKey.HomeFax] = nContact_Fields.home_fax; }
                if (nContact_Fields.home_phone2 != null) { contact.PhoneNumbers[PhoneNumberKey.HomePhone2] = nContact_Fields.home_phone2; }
                if (nContact_Fields.isdn_phone != null) { contact.PhoneNumbers[PhoneNumberKey.Isdn] = nContact_Fields.isdn_phone; }
                if (nContact_Fields.mobile_phone != null) { contact.PhoneNumbers[PhoneNumberKey.MobilePhone] = nContact_Fields.mobile_phone; }
                if (nContact_Fields.other_phone != null) { contact.PhoneNumbers[PhoneNumberKey.OtherTelephone] = nContact_Fields.other_phone; }
                if (nContact_Fields.pager_phone != null) { contact.PhoneNumbers[PhoneNumberKey.Pager] = nContact_Fields.pager_phone; }
                if (nContact_Fields.primary_phone != null) { contact.PhoneNumbers[PhoneNumberKey.PrimaryPhone] = nContact_Fields.primary_phone; }
                if (nContact_Fields.radio_phone != null) { contact.PhoneNumbers[PhoneNumberKey.RadioPhone] = nContact_Fields.radio_phone; }
                if (nContact_Fields.telex != null) { contact.PhoneNumbers[PhoneNumberKey.Telex] = nContact_Fields.telex; }
                if (nContact_Fields.ttytdd_phone != null) { contact.PhoneNumbers[PhoneNumberKey.TtyTddPhone] = nContact_Fields.ttytdd_phone; }
                // The _desc values become the three email entries. Example: an address2_desc of
                // "a@b" sets EmailAddress2 to that text, with no display name.
                if (nContact_Fields.address1_desc != null) { contact.EmailAddresses[EmailAddressKey.EmailAddress1] = new EmailAddress(nContact_Fields.address1_desc); }
                if (nContact_Fields.address2_desc != null) { contact.EmailAddresses[EmailAddressKey.EmailAddress2] = new EmailAddress(nContact_Fields.address2_desc); }
                if (nContact_Fields.address3_desc != null) { contact.EmailAddresses[EmailAddressKey.EmailAddress3] = new EmailAddress(nContact_Fields.address3_desc); }
                // Only the first IM slot is used; the whole text becomes a single IM address.
                if (nContact_Fields.IM != null) { contact.ImAddresses[ImAddressKey.ImAddress1] = nContact_Fields.IM; }
                // The home entry is assigned even when all its parts are null, so every imported
                // contact carries home, business and other address entries, possibly empty.
                PhysicalAddressEntry homeAddress = new PhysicalAddressEntry();
                if (nContact_Fields.home_street != null) { homeAddress.Street = nContact_Fields.home_street; }
                if (nContact_Fields.home_city != null) { homeAddress.City = nContact_Fields.home_city; }
                if (nContact_Fields.home_state != null) { homeAddress.State = nContact_Fields.home_state; }
                if (nContact_Fields.home_postal_code != null) { homeAddress.PostalCode = nContact_Fields.home_postal_code; }
                if (nContact_Fields.home_country != null) { homeAddress.CountryOrRegion = nContact_Fields.home_country; }
                // Home PO box is not part of this entry; it is written further down as its own
                // extended property.
                contact.PhysicalAddresses[PhysicalAddressKey.Home] = homeAddress;

                PhysicalAddressEntry businessAddress = new PhysicalAddressEntry();
                if (nContact_Fields.business_street != null) { businessAddress.Street = nContact_Fields.business_street; }
                if (nContact_Fields.business_city != null) { businessAddress.City = nContact_Fields.business_city; }
                if (nContact_Fields.business_state != null) { businessAddress.State = nContact_Fields.business_state; }
                if (nContact_Fields.business_postal_code != null) { businessAddress.PostalCode = nContact_Fields.business_postal_code; }
                if (nContact_Fields.business_country != null) { businessAddress.CountryOrRegion = nContact_Fields.business_country; }
                contact.PhysicalAddresses[PhysicalAddressKey.Business] = businessAddress;

                PhysicalAddressEntry otherAddress = new PhysicalAddressEntry();
                if (nContact_Fields.other_street != null) { otherAddress.Street = nContact_Fields.other_street; }
                if (nContact_Fields.other_city != null) { otherAddress.City = nContact_Fields.other_city; }
                if (nContact_Fields.other_country != null) { otherAddress.CountryOrRegion = nContact_Fields.other_country; }
                if (nContact_Fields.other_state != null) { otherAddress.State = nContact_Fields.other_state; }
                if (nContact_Fields.other_postal_code != null) { otherAddress.PostalCode = nContact_Fields.other_postal_code; }
                contact.PhysicalAddresses[PhysicalAddressKey.Other] = otherAddress;
                // Every imported contact gets a Complete flag stamped with the import time,
                // whatever the XML contained.
                contact.Flag = new Flag
                {
                    FlagStatus = ItemFlagStatus.Complete,
                    CompleteDate = DateTime.Now // Sets the completion date
                };
                if (nContact_Fields.business_homepage != null) { contact.BusinessHomePage = nContact_Fields.business_homepage; }
                if (nContact_Fields.department != null) { contact.Department = nContact_Fields.department; }
                if (nContact_Fields.office_loc != null) { contact.OfficeLocation = nContact_Fields.office_loc; }
                // The value is parsed case-insensitively and numeric text parses by value, so
                // "private" and "Private" both work. Text that is neither a known name nor a
                // number is ignored, and the server's default sensitivity stays in effect.
                if (nContact_Fields.sensitivity != null && Enum.TryParse(nContact_Fields.sensitivity, true, out Sensitivity sensitivity)) { contact.Sensitivity = sensitivity; }

                // The exact pattern expects an abbreviated weekday, a two-digit day, an
                // abbreviated month, a four-digit year and a 24-hour time, in invariant culture.
                // Anything else is tried with the current culture's parser before it is logged as
                // invalid.
                if (nContact_Fields.birthday != null && !string.IsNullOrEmpty(nContact_Fields.birthday))
                {
                    try
                    {
                        if (DateTime.TryParseExact(nContact_Fields.birthday, "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthdayDate) ||
                        DateTime.TryParse(nContact_Fields.birthday, out birthdayDate))
                        {
                            // Only the date part is kept. A parsed value with a time of 14:30:00
                            // is stored as midnight of that same day.
                            contact.Birthday = new DateTime(birthdayDate.Year, birthdayDate.Month, birthdayDate.Day);
                        }
                        else
                        {
                            Debugger("Invalid birthday format: " + nContact_Fields.birthday);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger("Error parsing birthday: " + ex.Message);
                    }
                }
                if (nContact_Fields.assistant_name != null) { contact.AssistantName = nContact_Fields.assistant_name; }
                if (nContact_Fields.spouse_name != null) { contact.SpouseName = nContact_Fields.spouse_name; }
                // Same two-step parse for the anniversary, also reduced to its date part.
                if (nContact_Fields.wedding_anniversary != null && !string.IsNullOrEmpty(nContact_Fields.wedding_anniversary))
                {
                    try
                    {
                        if (DateTime.TryParseExact(nContact_Fields.wedding_anniversary, "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime anniversaryDate) ||
                        DateTime.TryParse(nContact_Fields.wedding_anniversary, out anniversaryDate))
                        {
                            contact.WeddingAnniversary = new DateTime(anniversaryDate.Year, anniversaryDate.Month, anniversaryDate.Day);
                        }
                        else
                        {
                            Debugger("Invalid anniversary format: " + nContact_Fields.wedding_anniversary);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debugger("Error parsing anniversary: " + ex.Message);
                    }
                }
                if (nContact_Fields.generation != null) { contact.Generation = nContact_Fields.generation; }
                if (nContact_Fields.nickname != null) { contact.NickName = nContact_Fields.nickname; }
                // These properties are written by numeric tag, named only by the local variables.
                // Each value is sent as the string read from the XML.
                if (nContact_Fields.display_name_prefix != null) { ExtendedPropertyDefinition displayNamePrefix = new ExtendedPropertyDefinition(0x3A45, MapiPropertyType.String); contact.SetExtendedProperty(displayNamePrefix, nContact_Fields.display_name_prefix); }
                // short.Parse throws on any text that is not a whole number in range, for example
                // "male" or "70000". The whole contact then fails in the catch with status "error"
                // and is not saved.
                if (nContact_Fields.wGender != null) { short gender = short.Parse(nContact_Fields.wGender); ExtendedPropertyDefinition genderProperty = new ExtendedPropertyDefinition(0x3A4D, MapiPropertyType.Short); contact.SetExtendedProperty(genderProperty, gender); }
                // The childrens text is added as one entry, whatever separators it contains.
                if (nContact_Fields.childrens != null) { contact.Children.Add(nContact_Fields.childrens); }
                if (nContact_Fields.profession != null) { contact.Profession = nContact_Fields.profession; }
                // The language text is sent unchanged as a string property; nothing checks it
                // here.
                if (nContact_Fields.language != null) { ExtendedPropertyDefinition languageProperty = new ExtendedPropertyDefinition(0x3A0C, MapiPropertyType.String); contact.SetExtendedProperty(languageProperty, nContact_Fields.language); }
                if (nContact_Fields.mileage != null) { contact.Mileage = nContact_Fields.mileage; }
                if (nContact_Fields.manager_name != null) { contact.Manager = nContact_Fields.manager_name; }
                if (nContact_Fields.personal_homepage != null) { ExtendedPropertyDefinition homepageProperty = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String); contact.SetExtendedProperty(homepageProperty, nContact_Fields.personal_homepage); }
                if (nContact_Fields.account_name != null) { ExtendedPropertyDefinition accountNameProperty = new ExtendedPropertyDefinition(0x3A00, MapiPropertyType.String); contact.SetExtendedProperty(accountNameProperty, nContact_Fields.account_name); }
                if (nContact_Fields.customer_id != null) { ExtendedPropertyDefinition customerIdProperty = new ExtendedPropertyDefinition(0x3A4A, MapiPropertyType.String); contact.SetExtendedProperty(customerIdProperty, nContact_Fields.customer_id); }
                contact.ReminderDueBy = DateTime.Now.AddHours(1);  // Example: reminder set to 1 hour from now
                // Every contact gets the same fixed reminder lead of 45 minutes, independent of
                // the XML.
                contact.ReminderMinutesBeforeStart = 45;
                // The business PO box uses a named property in the Address property set, while the
                // home and other PO boxes below use plain numeric tags.
                if (nContact_Fields.business_po_box != null) { ExtendedPropertyDefinition businessPoBox = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Address, 0x804A, MapiPropertyType.String); contact.SetExtendedProperty(businessPoBox, nContact_Fields.business_po_box); }
                if (nContact_Fields.home_po_box != null) { ExtendedPropertyDefinition homePoBox = new ExtendedPropertyDefinition(0x3A5E, MapiPropertyType.String); contact.SetExtendedProperty(homePoBox, nContact_Fields.home_po_box); }
                if (nContact_Fields.other_po_box != null) { ExtendedPropertyDefinition otherPoBox = new ExtendedPropertyDefinition(0x3A64, MapiPropertyType.String); contact.SetExtendedProperty(otherPoBox, nContact_Fields.other_po_box); }
                if (nContact_Fields.gov_id != null) { ExtendedPropertyDefinition govIdProperty = new ExtendedPropertyDefinition(0x3A07, MapiPropertyType.String); contact.SetExtendedProperty(govIdProperty, nContact_Fields.gov_id); }
                if (nContact_Fields.org_id != null) { ExtendedPropertyDefinition orgIdProperty = new ExtendedPropertyDefinition(0x3A10, MapiPropertyType.String); contact.SetExtendedProperty(orgIdProperty, nContact_Fields.org_id); }
                if (nContact_Fields.referredby != null) { ExtendedPropertyDefinition refBY = new ExtendedPropertyDefinition(0x3A47, MapiPropertyType.String); contact.SetExtendedProperty(refBY, nContact_Fields.referredby); }
                if (nContact_Fields.hobbies != null) { ExtendedPropertyDefinition hobbies = new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String); contact.SetExtendedProperty(hobbies, nContact_Fields.hobbies); }
                if (nContact_Fields.location != null) { ExtendedPropertyDefinition location = new ExtendedPropertyDefinition(0x3A0D, MapiPropertyType.String); contact.SetExtendedProperty(location, nContact_Fields.location); }
                if (nContact_Fields.computer_name != null) { ExtendedPropertyDefinition cname = new ExtendedPropertyDefinition(0x3A49, MapiPropertyType.String); contact.SetExtendedProperty(cname, nContact_Fields.computer_name); }
                if (nContact_Fields.ftp_site != null) { ExtendedPropertyDefinition ftp = new ExtendedPropertyDefinition(0x3A4C, MapiPropertyType.String); contact.SetExtendedProperty(ftp, nContact_Fields.ftp_site); }
                // An explicit fileas value overrides the SurnameCommaGivenName mapping set
                // earlier.
                if (nContact_Fields.fileas != null) { contact.FileAs = nContact_Fields.fileas; }
                // Bodies are applied in a fixed order and the last one set wins. With both
                // plainbody and rtfbody present, the contact ends up with the HTML converted from
                // the RTF.
                if (nContact_Fields.plainbody != null)
                {
                    contact.Body = nContact_Fields.plainbody;
                }
                if (nContact_Fields.HTMLBody != null)
                {
                    contact.Body = new MessageBody(BodyType.HTML, nContact_Fields.HTMLBody);
                }
                if (nContact_Fields.rtfBody != null)
                {
                    // RtfPipe turns the RTF into HTML. If the conversion throws, the whole contact
                    // fails and the status becomes "error", since this conversion has no local
                    // catch.
                    string ConvertedRtfToHtml = RtfPipe.Rtf.ToHtml(nContact_Fields.rtfBody);
                    contact.Body = new MessageBody(BodyType.HTML, ConvertedRtfToHtml);
                }

                // Each listed path is attached as a file attachment. The files are sent with the
                // contact on save and deleted from disk only after that save succeeds.
                if (ContactAttachmentPath != null)
                {
                    Debugger("ContactAttachmentPath != null");
                    foreach (string attachmentPath in ContactAttachmentPath)
                    {
                        Debugger("Adding each attachment to contact instance " + attachmentPath);
                        contact.Attachments.AddFileAttachment(attachmentPath);
                    }
                }
                Debugger("Fetched all the data from contact structure");
                // A null target throws below, which the catch records as status "error" without
                // trying the Contacts-folder fallback.
                if (targetFolder != null)
                {

                    Debugger("Target folder id not null now saving contact");
                    contact.Save(targetFolder);
                }
                else
                {
                    // The message text does not match the fallback check, so a missing folder
                    // never triggers the save-and-move path.
                    throw new Exception("Folder '" + FolderPath + "' not found.");
                }
                // Source files are removed only after a successful save. The fallback path in the
                // catch block deletes neither the XML nor the attachments, even when it succeeds.
                if (File.Exists(XMLFilePath))
                {
                    Debugger("XMl file exists, Removing XML File ");
                    File.Delete(XMLFilePath);
                    Debugger("XML file removed Successfully");
                }
                // Attachment files are deleted one by one; a path that is already gone is skipped.
                foreach (string AttachmentPath in ContactAttachmentPath)
                {
                    if (File.Exists(AttachmentPath))
                    {
                        Debugger("Attachments Present, Removing Attachment file");
                        File.Delete(AttachmentPath);
                        Debugger("Attachments Removed successfully ");
                    }
                }

                Debugger("Freeing contact structure");
                // Clearing here, and again in the catch, keeps values from this contact out of the
                // next import.
                FreeContactStructure();
            }
            catch (Exception e)
            {
                // The status is set before the fallback is tried, and a fallback that succeeds
                // sets it back to success. A 401 is detected by the text "401" in the exception
                // message.
                if (e.Message.Contains("401"))
                {
                    _lastExportStatus = "401";
                }
                else
                {
                    _lastExportStatus = "error";
                }
                // Only this exact server message triggers the fallback. Any other wording,
                // capitalization included, is just logged with the status already set above.
                if (e.Message == "Cannot create a contact in a non-contact folder.")
                {
                    try
                    {
                        Debugger("Exception : Cannot create a contact in a non-contact folder. \n creating it in using other method");


                        // The first save goes to the mailbox's default Contacts folder, which
                        // accepts contact items.
                        contact.Save(WellKnownFolderName.Contacts);
                        // Blocks the calling thread for one second between the save and the move.
                        Thread.Sleep(1000);

                        // The move places the saved contact in targetFolder. If it throws, the
                        // contact stays in the default Contacts folder and the status reports the
                        // failure.
                        contact.Move(targetFolder);
                        _lastExportStatus = "success";
                    }
                    catch (Exception o)
                    {
                        // A failed fallback records "401" or "error" from this second exception,
                        // replacing the status set from the first one.
                        Debugger("Exception : While creating using other method  : " + o.Message);
                        if (o.Message.Contains("401"))
                        {
                            _lastExportStatus = "401";
                        }
                        else
                        {
                            _lastExportStatus = "error";
                        }
                    }
                }
                else
                {
                    // Every other failure, including a missing folder or a bad gender value, is
                    // only logged here, and the status set above stands.
                    Debugger("Exception : An error occurred: " + e.Message);
                }
                // Runs on every failure path, so the next contact starts from an empty struct.
                FreeContactStructure();
            }
        }

        /// <summary>
        /// Only the fields the import reads are cleared.
        /// </summary>
        public void FreeContactStructure()
        {
            try
            {
                // Must run after each import because ReadContactXMLFile writes only the fields
                // whose element exists, so anything not cleared here would leak into the next
                // contact.
                nContact_Fields.first_name = null;
                nContact_Fields.middle_name = null;
                nContact_Fields.surname = null;
                nContact_Fields.generation = null;
                nContact_Fields.display_name_prefix = null;
                nContact_Fields.initials = null;
                nContact_Fields.company_name = null;
                nContact_Fields.job_title = null;
                nContact_Fields.business_phone = null;
                nContact_Fields.home_phone = null;
                nContact_Fields.car_phone = null;
                nContact_Fields.assistant_phone = null;
                nContact_Fields.business_fax = null;
                nContact_Fields.business_phone2 = null;
                nContact_Fields.callback_phone = null;
                nContact_Fields.company_main_phone = null;
                nContact_Fields.home_fax = null;
                nContact_Fields.home_phone2 = null;
                nContact_Fields.isdn_phone = null;
                nContact_Fields.mobile_phone = null;
                nContact_Fields.mobile_phone2 = null;
                nContact_Fields.other_phone = null;
                nContact_Fields.pager_phone = null;
                nContact_Fields.primary_phone = null;
                nContact_Fields.radio_phone = null;
                nContact_Fields.telex = null;
                nContact_Fields.ttytdd_phone = null;
                nContact_Fields.address1 = null;
                nContact_Fields.address1_desc = null;
                nContact_Fields.address1_transport = null;
                nContact_Fields.address2 = null;
                nContact_Fields.address2_desc = null;
                nContact_Fields.address2_transport = null;
                nContact_Fields.address3 = null;
                nContact_Fields.address3_desc = null;
                nContact_Fields.address3_transport = null;
                nContact_Fields.IM = null;
                nContact_Fields.home_street = null;
                nContact_Fields.home_state = null;
                nContact_Fields.home_postal_code = null;
                nContact_Fields.home_country = null;
                nContact_Fields.home_city = null;
                nContact_Fields.home_po_box = null;
                nContact_Fields.business_street = null;
                nContact_Fields.business_state = null;
                nContact_Fields.business_postal_code = null;
                nContact_Fields.business_country = null;
                nContact_Fields.business_city = null;
                nContact_Fields.business_po_box = null;
                nContact_Fields.business_homepage = null;
                nContact_Fields.other_street = null;
                nContact_Fields.other_state = null;
                nContact_Fields.other_postal_code = null;
                nContact_Fields.other_country = null;
                nContact_Fields.other_city = null;
                nContact_Fields.other_po_box = null;
                nContact_Fields.department = null;
                nContact_Fields.office_loc = null;
                nContact_Fields.sensitivity = null;
                nContact_Fields.birthday = null;
                nContact_Fields.assistant_name = null;
                nContact_Fields.spouse_name = null;
                nContact_Fields.wedding_anniversary = null;
                nContact_Fields.nickname = null;
                nContact_Fields.wGender = null;
                nContact_Fields.childrens = null;
                nContact_Fields.profession = null;
                nContact_Fields.language = null;
                nContact_Fields.mileage = null;
                nContact_Fields.manager_name = null;
                nContact_Fields.personal_homepage = null;
                nContact_Fields.account_name = null;
                nContact_Fields.customer_id = null;
                nContact_Fields.gov_id = null;
                nContact_Fields.org_id = null;
                nContact_Fields.referredby = null;
                nContact_Fields.hobbies = null;
                nContact_Fields.location = null;
                nContact_Fields.computer_name = null;
                nContact_Fields.ftp_site = null;
                nContact_Fields.fileas = null;
                nContact_Fields.rtfBody = null;
                nContact_Fields.HTMLBody = null;
                nContact_Fields.plainbody = null;

            }
            catch (Exception e)
            {
                // Assigning null to string fields cannot throw, so this catch does not run.
                Console.WriteLine("This is the Error message  : " + e.Message);
            }
        }


        /// <summary>
        /// Value-type record with one string per contact element. nContact_Fields is a class field,
        /// so member assignments such as nContact_Fields.surname = ... change it in place; copying
        /// it into a local variable first would change only the copy.
        /// </summary>
        public struct ContactFields
        {
            public string Abstract;
            public string access_method;
            public string account_name;
            public string address1;
            public string address1_desc;
            public string address1_transport;
            public string address2;
            public string address2_desc;
            public string address2_transport;
            public string address3;
            public string address3_desc;
            public string address3_transport;
            public string assistant_name;
            public string assistant_phone;
            public string billing_information;
            public string birthday;
            public string business_address;
            public string business_city;
            public string business_country;
            public string business_fax;
            public string business_homepage;
            public string business_phone;
            public string business_phone2;
            public string business_po_box;
            public string business_postal_code;
            public string business_state;
            public string business_street;
            public string callback_phone;
            public string car_phone;
            public string company_main_phone;
            public string company_name;
            public string contactcompany;
            public string directoryserver;
            public string directoryserversize;
            public string i8057;
            public string displayas1;
            public string displayas2;
            public string displayas3;
            public string email1;
            public string email2;
            public string email3;
            public string webpageaddress;
            public string doccompanyName;
            public string computer_name;
            public string conv_index;
            public string conv_topic;
            public string noaging;
            public string bHasPicture;
            public string sensitivity;
            public string customer_id;
            public string callback;
            public string childrens;
            public string childrensize;
            public string def_postal_address;
            public string department;
            public string display_name_prefix;
            public string first_name;
            public string fileas;
            public string remindertopic;
            public string free_busy_address;
            public string ftp_site;
            public string fullname;
            public string gov_id;
            public string hobbies;
            public string home_address;
            public string home_city;
            public string home_country;
            public string home_fax;
            public string home_phone;
            public string home_phone2;
            public string home_po_box;
            public string home_postal_code;
            public string home_state;
            public string home_street;
            public string IM;
            public string initials;
            public string isdn_phone;
            public string job_title;
            public string keyword;
            public string language;
            public string location;
            public string mail_permission;
            public string manager_name;
            public string middle_name;
            public string mileage;
            public string mobile_phone;
            public string mobile_phone2;
            public string nickname;
            public string office_loc;
            public string org_id;
            public string other_address;
            public string other_city;
            public string other_country;
            public string other_phone;
            public string other_po_box;
            public string other_postal_code;
            public string other_state;
            public string other_street;
            public string pager_phone;
            public string personal_homepage;
            public string referredby;
            public string primary_fax;
            public string primary_phone;
            public string profession;
            public string radio_phone;
            public string rich_text;
            public string spouse_name;
            public string suffix;
            public string surname;
            public string telex;
            public string transmittable_display_name;
            public string ttytdd_phone;
            public string userfield1;
            public string userfield2;
            public string userfield3;
            public string userfield4;
            public string yomicomp;
            public string yomifirst;
            public string yomilast;
            public string wedding_anniversary;
            public string email1_original_entryid;
            public string email1_original_entryid_size;
            public string email2_original_entryid;
            public string email2_original_entryid_size;
            public string email3_original_entryid;
            public string email3_original_entryid_size;
            public string keywords;
            public string nKeyCount;
            public string distribution_listname;
            public string distributionlist_members;
            public string nDistributionList_MemCount;
            public string nDstrlstLen;
            public string distributionList_OneOffMembers;
            public string nDistributionList_OneOffMemCount;
            public string nDstrlstOneOfMemLen;
            public string wGender;
            public string nFileUnderId;
            public string nContactCharSet;
            public string nPostalAddrId;
            public string generation;
            public string last_modifier_name;
            public string ValidFlag_StringProof;
            public string work_country;
            public string nPostalAddressId;
            public string nCurrentVersion;
            public string chCurrentVersionName;
            /// <summary>
            /// Raw RTF text from the XML, converted to HTML by RtfPipe only when the contact is
            /// built.
            /// </summary>
            public string rtfBody;
            public string plainbody;
            public string HTMLBody;
        };

        /// <summary>
        /// Fills appointmentFields and AppointmentAttachmentPath from one appointment XML, each
        /// value taken from the first element with that name. Unlike the contact, task, note and
        /// journal readers it does not rethrow. A parse error is logged and Ex_SaveAppointment
        /// continues with whatever the struct holds. A missing file, however, makes the
        /// SetAttributes call in the catch throw, and that exception reaches the caller.
        /// </summary>
        public void ReadAppointmentXMLFile(string path)
        {
            try
            {
                // Cleared first, so attachments from the previous appointment are never carried
                // over.
                AppointmentAttachmentPath.Clear();
                XmlDocument xmlFile = new XmlDocument();
                // The whole document is parsed before the stream below is opened. That stream is
                // never read; opening it only checks that the file can be opened for reading.
                xmlFile.Load(path);
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // The subject is read from subject1, not from an element named subject.
                    XmlNode subject = xmlFile.SelectSingleNode("//subject1");
                    XmlNode start = xmlFile.SelectSingleNode("//start");
                    XmlNode end = xmlFile.SelectSingleNode("//end");
                    XmlNode importance = xmlFile.SelectSingleNode("//importance");
                    XmlNode location = xmlFile.SelectSingleNode("//location");
                    XmlNode category = xmlFile.SelectSingleNode("//category");
                    XmlNode reminderset = xmlFile.SelectSingleNode("//reminderset");
                    XmlNode sensitivity = xmlFile.SelectSingleNode("//sensitivity");
                    XmlNode reqattendees = xmlFile.SelectSingleNode("//requiredattendees");
                    XmlNode optattendees = xmlFile.SelectSingleNode("//optionalattendees");
                    XmlNode resources = xmlFile.SelectSingleNode("//resources");
                    XmlNode conversation = xmlFile.SelectSingleNode("//conversation");
                    XmlNode doNotAutoArchive = xmlFile.SelectSingleNode("//donotautoarchive");
                    XmlNode allDayEvent = xmlFile.SelectSingleNode("//alldayevent");
                    XmlNode itemclass = xmlFile.SelectSingleNode("//itemclass");
                    XmlNode recurrence = xmlFile.SelectSingleNode("//recurrence");
                    XmlNode recurrence_range_start = xmlFile.SelectSingleNode("//recurrencerangestart");
                    XmlNode reminderplaysound = xmlFile.SelectSingleNode("//reminderplaysound");
                    XmlNode recurrence_range_end = xmlFile.SelectSingleNode("//recurrencerangeend");
                    XmlNode recurring = xmlFile.SelectSingleNode("//recurring");
                    XmlNode responserequested = xmlFile.SelectSingleNode("//responserequested");
                    XmlNode remindersoundfile = xmlFile.SelectSingleNode("//remindersoundfile");
                    XmlNode reminderoverridedefault = xmlFile.SelectSingleNode("//reminderoverridedefault");
                    XmlNode reminder_delta = xmlFile.SelectSingleNode("//reminder_delta");
                    XmlNode recipentsflags = xmlFile.SelectSingleNode("//recipentsflags");
                    XmlNode label = xmlFile.SelectSingleNode("//label");
                    XmlNode meetingworkspaceurl = xmlFile.SelectSingleNode("//meetingworkspaceURL");
                    XmlNode allattendees = xmlFile.SelectSingleNode("//allattendees");
                    XmlNode iconindex = xmlFile.SelectSingleNode("//icon_index");
                    XmlNode attendees = xmlFile.SelectSingleNode("//attendees");

                    XmlNode rtfBody = xmlFile.SelectSingleNode("//rtfbody");
                    XmlNode plainBody = xmlFile.SelectSingleNode("//plainbody");
                    XmlNode htmlBody = xmlFile.SelectSingleNode("//htmlbody");

                    // strSmtpAddress, when present and non-empty, is later added as one more
                    // required attendee.
                    XmlNode strSmtpAddress = xmlFile.SelectSingleNode("//strSmtpAddress");

                    if (subject != null)
                    {
                        appointmentFields.Subject1 = subject.InnerText;
                    }
                    else
                    {
                        // A missing subject becomes the literal text "unknown", so
                        // Ex_SaveAppointment always has a subject to set.
                        appointmentFields.Subject1 = "unknown";
                    }
                    if (strSmtpAddress != null)
                        appointmentFields.RecipientSmtp = strSmtpAddress.InnerText;
                    if (rtfBody != null)
                        appointmentFields.rtfBody = rtfBody.InnerText;
                    if (htmlBody != null)
                        appointmentFields.HTMLBody = htmlBody.InnerText;
                    if (plainBody != null)
                        appointmentFields.plainbody = plainBody.InnerText;
                    if (start != null)
                        appointmentFields.Start = start.InnerText;
                    if (end != null)
                        appointmentFields.End = end.InnerText;
                    if (importance != null)
                        appointmentFields.Importance = importance.InnerText;
                    if (location != null)
                        appointmentFields.Location = location.InnerText;
                    if (category != null)
                        appointmentFields.Category = category.InnerText;
                    if (reminderset != null)
                        appointmentFields.reminderset = reminderset.InnerText;
                    if (sensitivity != null)
                        appointmentFields.Sensitivity = sensitivity.InnerText;
                    if (reqattendees != null)
                        appointmentFields.RequiredAttendees = reqattendees.InnerText;
                    if (optattendees != null)
                        appointmentFields.OptionalAttendees = optattendees.InnerText;
                    if (resources != null)
                        appointmentFields.Resources = resources.InnerText;
                    if (conversation != null)
                        appointmentFields.Conversation = conversation.InnerText;
                    if (doNotAutoArchive != null)
                        appointmentFields.DoNotAutoArchive = doNotAutoArchive.InnerText;
                    if (allDayEvent != null)
                        appointmentFields.AllDayEvent = allDayEvent.InnerText;
                    if (itemclass != null)
                        appointmentFields.ItemClass = itemclass.InnerText;
                    if (recurrence != null)
                        appointmentFields.Recurrence = recurrence.InnerText;
                    if (recurrence_range_start != null)
                        appointmentFields.RecurrenceRangeStart = recurrence_range_start.InnerText;
                    if (reminderplaysound != null)
                        appointmentFields.ReminderPlaySound = reminderplaysound.InnerText;
                    if (recurrence_range_end != null)
                        appointmentFields.RecurrenceRangeEnd = recurrence_range_end.InnerText;
                    if (recurring != null)
                        appointmentFields.Recurring = recurring.InnerText;
                    if (responserequested != null)
                        appointmentFields.ResponseRequested = responserequested.InnerText;
                    if (remindersoundfile != null)
                        appointmentFields.ReminderSoundFile = remindersoundfile.InnerText;
                    if (reminderoverridedefault != null)
                        appointmentFields.ReminderOverrideDefault = reminderoverridedefault.InnerText;
                    if (reminder_delta != null)
                        appointmentFields.reminder_delta = reminder_delta.InnerText;
                    if (recipentsflags != null)
                        appointmentFields.Recipentsflags = recipentsflags.InnerText;
                    if (label != null)
                        appointmentFields.Label = label.InnerText;
                    if (meetingworkspaceurl != null)
                        appointmentFields.MeetingWorkspaceURL = meetingworkspaceurl.InnerText;
                    if (allattendees != null)
                        appointmentFields.AllAttendees = allattendees.InnerText;
                    if (iconindex != null)
                        appointmentFields.icon_index = iconindex.InnerText;
                    if (attendees != null)
                        appointmentFields.Attendees = attendees.InnerText;
                    // Every AttachmentPath element anywhere in the document adds one entry, in
                    // document order.
                    XmlNodeList attachmentNodes = xmlFile.SelectNodes("//AttachmentPath");
                    if (attachmentNodes != null)
                    {
                        foreach (XmlNode attachmentNode in attachmentNodes)
                        {
                            AppointmentAttachmentPath.Add(attachmentNode.InnerText);
                        }
                    }
                    // Clears read-only and other attributes so the XML can be deleted after a
                    // successful save.
                    File.SetAttributes(path, FileAttributes.Normal);
                    fileStream.Dispose();
                }
            }
            catch (Exception e)
            {
                // A malformed file is only logged, and the struct may hold just some fields. A
                // missing file, though, makes the next line throw out of the method.
                Debugger("Exception : Inside ReadAppointmentXML : " + e.Message);
                File.SetAttributes(path, FileAttributes.Normal);
            }

        }

        [ComVisible(true)]
        public void Ex_SaveAppointment(int Conntype, string FolderPath, string XMLFilePath)
        {
            // Resolves the target folder, reads the appointment XML, maps its fields onto a new
            // Appointment, and saves it without sending invitations. It then deletes the XML and
            // attachment files and clears the struct. Failures are logged only; _lastExportStatus
            // is not touched. For the non-calendar-folder error, the appointment is saved to the
            // default Calendar and moved to the target.
            Appointment appointment = new Appointment(Ex_autoService);

            // Declared before the try so the catch block's fallback can move the item into it.
            FolderId targetFolder = null;
            try
            {

                // Same root choice as the other imports: 1 the mailbox root, 2 public folders, 3
                // the archive. Any other value leaves the target null and the save step throws.
                if (Conntype == 1)
                {
                    Debugger("Saving mails to primary mailbox Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger($"Current folder ID: {folderId.ToString()}");

                    FolderView folderView = new FolderView(1);
                    Debugger($"Folder View : {folderView.ToString()}");

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger($"Current folder name: {folders[i]}");
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger($"Search filter created for the folder: {folders[i]}");
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 2)
                {
                    Debugger("Saving mails to public folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger($"Current folder ID: {folderId.ToString()}");

                    FolderView folderView = new FolderView(1);
                    Debugger($"Folder View : {folderView.ToString()}");

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger($"Current folder name: {folders[i]}");
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger($"Search filter created for the folder: {folders[i]}");
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 3)
                {
                    Debugger("Saving mails to Archive folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger($"Current folder ID: {folderId.ToString()}");

                    FolderView folderView = new FolderView(1);
                    Debugger($"Folder View : {folderView.ToString()}");

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger($"Current folder name: {folders[i]}");
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger($"Search filter created for the folder: {folders[i]}");
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }

                // Read errors are swallowed inside the reader, so this call usually returns even
                // for a bad file, and the mapping below works on whatever was filled.
                ReadAppointmentXMLFile(XMLFilePath);
                // Always non-null after a read, because a missing subject element becomes
                // "unknown".
                if (appointmentFields.Subject1 != null)
                {
                    appointment.Subject = appointmentFields.Subject1;
                }
                // Bodies are applied RTF first, then HTML, then plain, and the last one set wins.
                // This is the reverse of the contact import: with both rtfbody and plainbody
                // present, the appointment gets the plain text.
                if (appointmentFields.rtfBody != null)
                {
                    string ConvertedRtfToHtml = RtfPipe.Rtf.ToHtml(appointmentFields.rtfBody);
                    appointment.Body = new MessageBody(BodyType.HTML, ConvertedRtfToHtml);
                }
                if (appointmentFields.HTMLBody != null)
                {
                    appointment.Body = new MessageBody(BodyType.HTML, appointmentFields.HTMLBody); // Ensure appointmentFields.HTMLBody is a string
                }
                if (appointmentFields.plainbody != null)
                {
                    appointment.Body = appointmentFields.plainbody; // Ensure appointmentFields.plainbody is a string
                }

                // A missing start element leaves Start unset, and the recurrence line below then
                // fails when it reads it.
                if (appointmentFields.Start != null)
                {
                    // The text must match the exact pattern in invariant culture: abbreviated
                    // weekday, two-digit day, abbreviated month, four-digit year, 24-hour time.
                    // Anything else throws FormatException, and the catch logs it without saving.
                    DateTime startDateTime = DateTime.ParseExact(appointmentFields.Start, "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    appointment.Start = startDateTime;
                }
                if (appointmentFields.End != null)
                {
                    DateTime endDateTime = DateTime.ParseExact(appointmentFields.End, "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    appointment.End = endDateTime;
                }
                if (appointmentFields.Location != null)
                {
                    appointment.Location = appointmentFields.Location;
                }
                // The whole requiredattendees text is added as a single attendee, with no
                // splitting on separators.
                if (appointmentFields.RequiredAttendees != null)
                {
                    appointment.RequiredAttendees.Add(appointmentFields.RequiredAttendees);
                }
                if (appointmentFields.OptionalAttendees != null)
                {
                    appointment.OptionalAttendees.Add(appointmentFields.OptionalAttendees);
                }
                // Every imported appointment gets a fixed 60-minute reminder lead, whatever the
                // XML said.
                appointment.ReminderMinutesBeforeStart = 60;
                if (appointmentFields.Category != null)
                {
                    appointment.Categories.Add(appointmentFields.Category);
                }
                if (appointmentFields.Importance != null)
                {
                    // Case-insensitive name or numeric value; an unknown name throws and ends the
                    // import in the catch.
                    appointment.Importance = (Importance)Enum.Parse(typeof(Importance), appointmentFields.Importance, true); // Parse the string to enum
                }

                if (appointmentFields.Sensitivity != null)
                {
                    appointment.Sensitivity = (Sensitivity)Enum.Parse(typeof(Sensitivity), appointmentFields.Sensitivity, true); // Parse the string to enum
                }

                if (appointmentFields.Resources != null)
                {
                    appointment.Resources.Add(appointmentFields.Resources);
                }
                // bool.TryParse accepts only "true" or "false" in any case, so text such as "1" or
                // "yes" leaves IsAllDayEvent at its default.
                if (appointmentFields.AllDayEvent != null && bool.TryParse(appointmentFields.AllDayEvent, out bool isAllDayEvent))
                {
                    appointment.IsAllDayEvent = isAllDayEvent;
                }
                if (appointmentFields.reminderset != null && bool.TryParse(appointmentFields.reminderset, out bool isReminderSet))
                {
                    appointment.IsReminderSet = isReminderSet;
                }
                // An itemclass from the XML replaces the appointment's default class before the
                // save.
                if (appointmentFields.ItemClass != null)
                {
                    appointment.ItemClass = appointmentFields.ItemClass;
                }
                // An appointment marked recurring gets a weekly recurrence on its start weekday,
                // limited to 10 occurrences. Without a start value, appointment.Start is read
                // while unset, which throws and lands in the catch block.
                DayOfTheWeek[] dayOfTheWeeks = { (DayOfTheWeek)appointment.Start.DayOfWeek };
                // Only the recurring flag is honoured, and only when it parses as true. The
                // pattern is weekly, every week, on the start's weekday, for 10 occurrences, so an
                // appointment starting on a Wednesday repeats on 10 Wednesdays from that date. The
                // recurrence text and range values in the struct are not used.
                if (appointmentFields.Recurring != null && bool.TryParse(appointmentFields.Recurring, out bool isRecurring) && isRecurring)
                {
                    appointment.Recurrence = new Recurrence.WeeklyPattern(appointment.Start.Date, 1, dayOfTheWeeks);
                    appointment.Recurrence.StartDate = appointment.Start.Date;
                    appointment.Recurrence.NumberOfOccurrences = 10;
                }
                // Parsed the same way as the other booleans; unparsable text leaves the server
                // default.
                if (appointmentFields.ResponseRequested != null && bool.TryParse(appointmentFields.ResponseRequested, out bool isResponseRequested))
                {
                    appointment.IsResponseRequested = isResponseRequested;
                }
                if (appointmentFields.MeetingWorkspaceURL != null)
                {
                    appointment.MeetingWorkspaceUrl = appointmentFields.MeetingWorkspaceURL;
                }
                // These extended properties are written by numeric tag or id, named only by their
                // variables. Each value is passed as the raw string from the XML.
                if (appointmentFields.Label != null)
                {
                    ExtendedPropertyDefinition labelProperty = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 0x8214, MapiPropertyType.Integer);
                    appointment.SetExtendedProperty(labelProperty, appointmentFields.Label);
                }
                if (appointmentFields.Recipentsflags != null)
                {
                    ExtendedPropertyDefinition recipentsflag = new ExtendedPropertyDefinition(0x5FFD, MapiPropertyType.Integer);
                    appointment.SetExtendedProperty(recipentsflag, appointmentFields.Recipentsflags);
                }
                if (appointmentFields.Conversation != null)
                {
                    ExtendedPropertyDefinition conversation = new ExtendedPropertyDefinition(0x0070, MapiPropertyType.String);
                    appointment.SetExtendedProperty(conversation, appointmentFields.Conversation);
                }
                if (appointmentFields.AllAttendees != null)
                {
                    ExtendedPropertyDefinition alladendees = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 0x8238, MapiPropertyType.String);
                    appointment.SetExtendedProperty(alladendees, appointmentFields.AllAttendees);
                }
                if (appointmentFields.Attendees != null)
                {
                    ExtendedPropertyDefinition attendees = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Appointment, 0x823c, MapiPropertyType.String);
                    appointment.SetExtendedProperty(attendees, appointmentFields.Attendees);
                }
                if (appointmentFields.DoNotAutoArchive != null)
                {
                    ExtendedPropertyDefinition DoNotAutoArchive = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x850E, MapiPropertyType.Boolean);
                    appointment.SetExtendedProperty(DoNotAutoArchive, appointmentFields.DoNotAutoArchive);
                }
                if (appointmentFields.icon_index != null)
                {
                    ExtendedPropertyDefinition iconindex = new ExtendedPropertyDefinition(0x1080, MapiPropertyType.Integer);
                    appointment.SetExtendedProperty(iconindex, appointmentFields.icon_index);
                }
                if (appointmentFields.reminder_delta != null)
                {
                    ExtendedPropertyDefinition reminderdelta = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x8501, MapiPropertyType.Integer);
                    appointment.SetExtendedProperty(reminderdelta, appointmentFields.reminder_delta);
                }
                if (appointmentFields.ReminderSoundFile != null)
                {
                    ExtendedPropertyDefinition remindersoundfile = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x851F, MapiPropertyType.String);
                    appointment.SetExtendedProperty(remindersoundfile, appointmentFields.ReminderSoundFile);
                }
                if (appointmentFields.ReminderOverrideDefault != null)
                {
                    ExtendedPropertyDefinition reminderoverridedefault = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x851C, MapiPropertyType.Boolean);
                    appointment.SetExtendedProperty(reminderoverridedefault, appointmentFields.ReminderOverrideDefault);
                }
                // The extra recipient is added only when non-empty, after any requiredattendees
                // text, so the appointment can end up with two required attendees.
                if (!string.IsNullOrEmpty(appointmentFields.RecipientSmtp))
                {
                    appointment.RequiredAttendees.Add(appointmentFields.RecipientSmtp);
                }
                if (appointmentFields.ReminderPlaySound != null)
                {
                    ExtendedPropertyDefinition reminderPlaySound = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x851E, MapiPropertyType.Boolean);
                    appointment.SetExtendedProperty(reminderPlaySound, appointmentFields.ReminderPlaySound);
                }
                // Each listed path becomes a file attachment, uploaded with the save.
                if (AppointmentAttachmentPath != null)
                {
                    foreach (string attachmentPath in AppointmentAttachmentPath)
                    {
                        appointment.Attachments.AddFileAttachment(attachmentPath);
                    }
                }

                if (targetFolder != null)
                {
                    // SendToNone stores the appointment without emailing invitations to its
                    // attendees.
                    appointment.Save(targetFolder, SendInvitationsMode.SendToNone);
                    Debugger("appointment created successfully!");
                }
                else
                {
                    // A missing folder becomes this exception; its text does not match the
                    // fallback check, so it is only logged.
                    throw new Exception("Folder '" + FolderPath + "' not found.");
                }
                // Source files are removed only after a successful save. The fallback path below
                // keeps the XML and attachments on disk.
                if (File.Exists(XMLFilePath))
                {
                    Debugger("XMl file exists, Removing XML File ");
                    File.Delete(XMLFilePath);
                    Debugger("XML file removed Successfully");
                }
                foreach (string AttachmentPath in AppointmentAttachmentPath)
                {
                    if (File.Exists(AttachmentPath))
                    {
                        Debugger("Attachments Present, Removing Attachment file");
                        File.Delete(AttachmentPath);
                        Debugger("Attachments Removed successfully ");
                    }
                }
                FreeAppointmentStructure();
            }
            catch (Exception ex)
            {
                // Only this exact server message triggers the fallback; any other failure is
                // logged and nothing is saved.
                if (ex.Message == "Cannot create a calendar item in a non-calendar folder.")
                {
                    try
                    {
                        Debugger("Exception : Cannot create a calendar item in a non-calendar folder. \n creating it in using other method");
                        // The fallback saves to the mailbox's default Calendar first, because that
                        // folder accepts calendar items.
                        appointment.Save(WellKnownFolderName.Calendar);
                        Thread.Sleep(1000);
                        // After a one-second pause the saved appointment is moved to targetFolder.
                        // If the move fails, the item stays in the default Calendar and the error
                        // is only logged.
                        appointment.Move(targetFolder);
                    }
                    catch (Exception o)
                    {
                        Debugger("Exception : While creating using other method  : " + o.Message);
                    }
                }
                else
                {
                    Debugger("Exception : An error occurred: " + ex.Message);
                }
                // Runs on every failure path, so leftovers from this appointment cannot reach the
                // next one.
                FreeAppointmentStructure();
            }
        }

        public void FreeAppointmentStructure()
        {
            // Must run after each import because ReadAppointmentXMLFile writes only the fields
            // whose element exists; anything left here would appear on the next appointment.
            appointmentFields.Subject1 = null;
            appointmentFields.Body = null;
            appointmentFields.Start = null;
            appointmentFields.End = null;
            appointmentFields.Importance = null;
            appointmentFields.Location = null;
            appointmentFields.Category = null;
            appointmentFields.reminderset = null;
            appointmentFields.Sensitivity = null;
            appointmentFields.AllDayEvent = null;
            appointmentFields.ItemClass = null;
            appointmentFields.AllAttendees = null;
            appointmentFields.Conversation = null;
            appointmentFields.DoNotAutoArchive = null;
            appointmentFields.Attendees = null;
            appointmentFields.Recurrence = null;
            appointmentFields.RecurrenceRangeStart = null;
            appointmentFields.RecurrenceRangeEnd = null;
            appointmentFields.ReminderPlaySound = null;
            appointmentFields.Recurring = null;
            appointmentFields.reminder_delta = null;
            appointmentFields.ReminderOverrideDefault = null;
            appointmentFields.ReminderSoundFile = null;
            appointmentFields.ReminderPlaySound = null;
            appointmentFields.RequiredAttendees = null;
            appointmentFields.OptionalAttendees = null;
            appointmentFields.icon_index = null;
            appointmentFields.Label = null;
            appointmentFields.MeetingWorkspaceURL = null;
            appointmentFields.ResponseRequested = null;
            appointmentFields.Resources = null;
            appointmentFields.Recipentsflags = null;
            appointmentFields.RecipientSmtp = null;
            appointmentFields.rtfBody = null;
            appointmentFields.HTMLBody = null;
            appointmentFields.plainbody = null;
        }

        /// <summary>
        /// Value-type record with one string per appointment element. It is assigned through the
        /// appointmentFields class field, so its members change in place.
        /// </summary>
        public struct AppointmentFields
        {
            public string Subject1;
            public string Body;
            public string Start;
            public string End;
            public string Importance;
            public string Location;
            public string Category;
            public string reminderset;
            public string Sensitivity;
            public string RequiredAttendees;
            public string OptionalAttendees;
            public List<string> Attachment;
            public string Resources;
            public string Conversation;
            public string DoNotAutoArchive;
            public string ItemClass;
            public string Recurrence;
            public string RecurrenceRangeStart;
            public string RecurrenceRangeEnd;
            public string ReminderOverrideDefault;
            public string ReminderPlaySound;
            public string ResponseRequested;
            public string Label;
            public string MeetingWorkspaceURL;
            public string icon_index;
            public string Recurring;
            public string AllDayEvent;
            public string reminder_delta;
            public string ReminderSoundFile;
            public string AllAttendees;
            public string Recipentsflags;
            public string Attendees;
            public string rtfBody;
            public string plainbody;
            public string HTMLBody;
            public string RecipientSmtp;
        };

        /// <summary>
        /// Fills the static tasksFields and TaskAttachmentPath from one task XML, each value taken
        /// from the first element with that name. Fields whose element is absent keep their current
        /// value until FreeTasksStructure clears them. Errors are logged, attributes reset, and the
        /// exception rethrown to Ex_SaveTasks.
        /// </summary>
        public void ReadTasksXMLFile(string path)
        {
            try
            {
                // TaskAttachmentPath is static, so clearing it here also empties the list for any
                // other instance in the process.
                TaskAttachmentPath.Clear();
                XmlDocument xmlFile = new XmlDocument();
                // The document is parsed before the unused read stream is opened, as in the
                // appointment reader.
                xmlFile.Load(path);
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlNode subject = xmlFile.SelectSingleNode("//subject1");
                    XmlNode startdate = xmlFile.SelectSingleNode("//startdate");
                    XmlNode duedate = xmlFile.SelectSingleNode("//duedate");
                    XmlNode importance = xmlFile.SelectSingleNode("//importance");
                    // The task status is read from an element named nTask_Status, not from status.
                    XmlNode status = xmlFile.SelectSingleNode("//nTask_Status");
                    XmlNode category = xmlFile.SelectSingleNode("//category");
                    XmlNode reminder = xmlFile.SelectSingleNode("//reminder");
                    XmlNode sensitivity = xmlFile.SelectSingleNode("//sensitivity");
                    XmlNode billinginfo = xmlFile.SelectSingleNode("//billinginformation");
                    XmlNode company = xmlFile.SelectSingleNode("//company");
                    XmlNode mileage = xmlFile.SelectSingleNode("//mileage");
                    XmlNode conversation = xmlFile.SelectSingleNode("//conversation");
                    XmlNode donotautoarchive = xmlFile.SelectSingleNode("//donotautoarchive");
                    XmlNode contacts = xmlFile.SelectSingleNode("//contacts");
                    XmlNode taskrecipients = xmlFile.SelectSingleNode("//taskrecipients");
                    XmlNode recipientsallowed = xmlFile.SelectSingleNode("//recipientsallowed");
                    XmlNode reminderoverride = xmlFile.SelectSingleNode("//reminderoverride");
                    XmlNode reminderplaysound = xmlFile.SelectSingleNode("//reminderplaysound");
                    XmlNode taskrole = xmlFile.SelectSingleNode("//taskrole");
                    XmlNode totalwork = xmlFile.SelectSingleNode("//totalwork");

                    XmlNode rtfBody = xmlFile.SelectSingleNode("//rtfbody");
                    XmlNode plainBody = xmlFile.SelectSingleNode("//plainbody");
                    XmlNode htmlBody = xmlFile.SelectSingleNode("//htmlbody");

                    // Subject has no default: a task without a subject1 element gets no subject.
                    if (subject != null)
                    {
                        tasksFields.Subject = subject.InnerText;
                    }
                    if (rtfBody != null)
                    {
                        tasksFields.rtfBody = rtfBody.InnerText;
                    }
                    if (htmlBody != null)
                    {
                        tasksFields.HTMLBody = htmlBody.InnerText;
                    }
                    if (plainBody != null)
                    {
                        tasksFields.plainbody = plainBody.InnerText;
                    }
                    if (startdate != null)
                        tasksFields.StartDate = startdate.InnerText;
                    if (duedate != null)
                        tasksFields.DueDate = duedate.InnerText;
                    if (importance != null)
                        tasksFields.Importance = importance.InnerText;
                    if (status != null)
                        tasksFields.Status = status.InnerText;
                    if (category != null)
                        tasksFields.Category = category.InnerText;
                    if (reminder != null)
                        tasksFields.Reminder = reminder.InnerText;
                    if (sensitivity != null)
                        tasksFields.Sensitivity = sensitivity.InnerText;
                    if (billinginfo != null)
                        tasksFields.BillingInformation = billinginfo.InnerText;
                    if (company != null)
                        tasksFields.Company = company.InnerText;
                    if (mileage != null)
                        tasksFields.Mileage = mileage.InnerText;
                    if (conversation != null)
                        tasksFields.Conversation = conversation.InnerText;
                    if (donotautoarchive != null)
                        tasksFields.DoNotAutoArchive = donotautoarchive.InnerText;
                    if (contacts != null)
                        tasksFields.Contacts = contacts.InnerText;
                    if (taskrecipients != null)
                        tasksFields.TaskRecipients = taskrecipients.InnerText;
                    if (recipientsallowed != null)
                        tasksFields.RecipientsAllowed = recipientsallowed.InnerText;
                    if (reminderoverride != null)
                        tasksFields.ReminderOverride = reminderoverride.InnerText;
                    if (reminderplaysound != null)
                        tasksFields.ReminderPlaySound = reminderplaysound.InnerText;
                    if (taskrole != null)
                        tasksFields.TaskRole = taskrole.InnerText;
                    if (totalwork != null)
                        tasksFields.TotalWork = totalwork.InnerText;
                    // Every AttachmentPath element adds one entry, in document order.
                    XmlNodeList attachmentNodes = xmlFile.SelectNodes("//AttachmentPath");
                    if (attachmentNodes != null)
                    {
                        foreach (XmlNode attachmentNode in attachmentNodes)
                        {
                            TaskAttachmentPath.Add(attachmentNode.InnerText);
                        }
                    }
                    File.SetAttributes(path, FileAttributes.Normal);
                    fileStream.Dispose();
                }
            }
            catch (Exception e)
            {
                Debugger("Exception : Inside ReadTasksXML : " + e.Message);
                File.SetAttributes(path, FileAttributes.Normal);
                // Rethrowing lets Ex_SaveTasks log the failure and skip the save; a missing file
                // instead surfaces as the exception from SetAttributes in this catch.
                throw;
            }

        }

        [ComVisible(true)]
        public void Ex_SaveTasks(int Conntype, string FolderPath, string XMLFilePath)
        {
            // Resolves the target folder, reads the task XML, maps its fields onto a new Task,
            // saves it, then deletes the XML and attachment files and clears the static struct.
            // Failures are logged only. For the non-task-folder error, the task is saved into the
            // default Tasks folder and moved to the target.
            FolderId targetFolder = null;
            // Created before the try so the catch block can reuse the same item for its fallback.
            Task task = new Task(Ex_autoService);
            try
            {

                if (Conntype == 1)
                {
                    Debugger("Saving mails to primary mailbox Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 2)
                {
                    Debugger("Saving mails to public folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 3)
                {
                    Debugger("Saving mails to Archive folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }

                // Reading comes after the folder walk; a read failure is rethrown and ends the
                // import in the catch without saving.
                ReadTasksXMLFile(XMLFilePath);
                if (tasksFields.Subject != null)
                {
                    task.Subject = tasksFields.Subject;
                }
                // Bodies are applied RTF, then HTML, then plain, and the last one set wins, as in
                // the appointment import.
                if (tasksFields.rtfBody != null)
                {
                    string ConvertedRtfToHtml = RtfPipe.Rtf.ToHtml(tasksFields.rtfBody);
                    task.Body = new MessageBody(BodyType.HTML, ConvertedRtfToHtml);
                }
                if (tasksFields.HTMLBody != null)
                {
                    task.Body = new MessageBody(BodyType.HTML, tasksFields.HTMLBody);
                }
                if (tasksFields.plainbody != null)
                {
                    task.Body = tasksFields.plainbody;
                }
                if (tasksFields.StartDate != null)
                {
                    // StartDate and DueDate must match the exact invariant pattern (abbreviated
                    // weekday, two-digit day, abbreviated month, four-digit year, 24-hour time),
                    // or ParseExact throws and the task is not saved.
                    task.StartDate = DateTime.ParseExact(tasksFields.StartDate, "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
                if (tasksFields.DueDate != null)
                {
                    task.DueDate = DateTime.ParseExact(tasksFields.DueDate, "ddd, dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
                if (tasksFields.Importance != null)
                {
                    // Case-insensitive name or numeric value; an unknown name throws and ends the
                    // import.
                    task.Importance = (Importance)Enum.Parse(typeof(Importance), tasksFields.Importance, true); // Parse the string to enum
                }
                if (tasksFields.Category != null)
                {
                    // The category text is added as one entry, whatever separators it contains.
                    task.Categories.Add(tasksFields.Category);
                }
                if (tasksFields.BillingInformation != null)
                {
                    task.BillingInformation = tasksFields.BillingInformation;
                }
                if (tasksFields.Company != null)
                {
                    // The company text becomes a single entry in the Companies list.
                    task.Companies.Add(tasksFields.Company);
                }
                if (tasksFields.Status != null)
                {
                    // The status is lower-cased and matched against compact names. Example:
                    // "InProgress" maps to InProgress, while "In Progress" with a space,
                    // "notstarted" or any unknown text all become NotStarted.
                    switch (tasksFields.Status.ToLower())
                    {
                        case "waitingonothers": task.Status = TaskStatus.WaitingOnOthers; break;
                        case "deferred": task.Status = TaskStatus.Deferred; break;
                        case "completed": task.Status = TaskStatus.Completed; break;
                        case "inprogress": task.Status = TaskStatus.InProgress; break;
                        default: task.Status = TaskStatus.NotStarted; break;
                    }
                }
                // Only "true" or "false" in any case are accepted; other text leaves the reminder
                // flag at its default.
                if (tasksFields.Reminder != null && bool.TryParse(tasksFields.Reminder, out bool isReminder))
                {
                    task.IsReminderSet = isReminder;
                }
                // Every imported task gets a fixed 30-minute reminder lead.
                task.ReminderMinutesBeforeStart = 30;
                if (tasksFields.Sensitivity != null)
                {
                    // Sensitivity uses the same case-insensitive Enum.Parse as importance and
                    // throws on unknown names.
                    task.Sensitivity = (Sensitivity)Enum.Parse(typeof(Sensitivity), tasksFields.Sensitivity, true); // Parse the string to enum
                }
                if (tasksFields.Conversation != null)
                {
                    ExtendedPropertyDefinition conversation = new ExtendedPropertyDefinition(0x0070, MapiPropertyType.String);
                    task.SetExtendedProperty(conversation, tasksFields.Conversation);
                }
                if (tasksFields.Mileage != null)
                {
                    task.Mileage = tasksFields.Mileage;
                }
                // TotalWork is applied only when the text is a whole number; otherwise it is
                // skipped silently.
                if (tasksFields.TotalWork != null && int.TryParse(tasksFields.TotalWork, out int totalWork))
                {
                    task.TotalWork = totalWork;
                }
                // These extended properties are written by numeric tag or id, named only by their
                // variables. Boolean-typed ones receive the raw XML string as their value.
                if (tasksFields.DoNotAutoArchive != null)
                {
                    ExtendedPropertyDefinition DoNotAutoArchive = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x850E, MapiPropertyType.Boolean);
                    task.SetExtendedProperty(DoNotAutoArchive, tasksFields.DoNotAutoArchive);
                }
                if (tasksFields.Contacts != null)
                {
                    ExtendedPropertyDefinition contacts = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x8586, MapiPropertyType.String);
                    task.SetExtendedProperty(contacts, tasksFields.Contacts);
                }
                if (tasksFields.TaskRecipients != null)
                {
                    ExtendedPropertyDefinition taskrecipients = new ExtendedPropertyDefinition(0x002B, MapiPropertyType.Boolean);
                    task.SetExtendedProperty(taskrecipients, tasksFields.TaskRecipients);
                }

                if (tasksFields.RecipientsAllowed != null)
                {
                    ExtendedPropertyDefinition recipientsallowed = new ExtendedPropertyDefinition(0x0002, MapiPropertyType.Boolean);
                    task.SetExtendedProperty(recipientsallowed, tasksFields.RecipientsAllowed);
                }

                if (tasksFields.ReminderOverride != null)
                {
                    ExtendedPropertyDefinition reminderoveride = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x851C, MapiPropertyType.Boolean);
                    task.SetExtendedProperty(reminderoveride, tasksFields.ReminderOverride);
                }
                if (tasksFields.ReminderPlaySound != null)
                {
                    ExtendedPropertyDefinition reminderplaysound = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x851E, MapiPropertyType.Boolean);
                    task.SetExtendedProperty(reminderplaysound, tasksFields.ReminderPlaySound);
                }
                if (tasksFields.TaskRole != null)
                {
                    ExtendedPropertyDefinition role = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Task, 0x8127, MapiPropertyType.String);
                    task.SetExtendedProperty(role, tasksFields.TaskRole);
                }
                // Each listed path becomes a file attachment, uploaded with the save.
                if (TaskAttachmentPath != null)
                {
                    foreach (string attachmentPath in TaskAttachmentPath)
                    {
                        task.Attachments.AddFileAttachment(attachmentPath);
                    }
                }
                if (targetFolder != null)
                {
                    // The task is saved into the resolved folder. A folder that does not accept
                    // tasks raises the error the catch below handles.
                    task.Save(targetFolder);
                    Debugger("Tasks saved successfullt in the target folder");
                }
                else
                {
                    // A missing folder becomes this exception. Its text differs from the fallback
                    // check, so it is only logged.
                    throw new Exception("Folder '" + FolderPath + "' not found.");
                }
                // Source files are removed only after a direct save. The fallback path keeps them
                // on disk.
                if (File.Exists(XMLFilePath))
                {
                    Debugger("XMl file exists, Removing XML File ");
                    File.Delete(XMLFilePath);
                    Debugger("XML file removed Successfully");
                }
                foreach (string AttachmentPath in TaskAttachmentPath)
                {
                    if (File.Exists(AttachmentPath))
                    {
                        Debugger("Attachments Present, Removing Attachment file");
                        File.Delete(AttachmentPath);
                        Debugger("Attachments Removed successfully ");
                    }
                }
                FreeTasksStructure();
            }
            catch (Exception e)
            {
                // Only this exact message, with its capital F in "Folder", triggers the fallback;
                // other wording is just logged.
                if (e.Message == "Cannot create a task in a non-task Folder.")
                {
                    try
                    {
                        Debugger("Exception : Cannot create a task in a non-task Folder. \n creating it in using other method");
                        // The fallback saves to the mailbox's default Tasks folder first, which
                        // accepts task items.
                        task.Save(WellKnownFolderName.Tasks);
                        Thread.Sleep(1000);
                        // After a one-second pause the task is moved to targetFolder. If the move
                        // fails, the task stays in the default Tasks folder and the error is only
                        // logged.
                        task.Move(targetFolder);
                    }
                    catch (Exception o)
                    {
                        Debugger("Exception : While creating using other method  : " + o.Message);
                    }
                }
                else
                {
                    Debugger("Exception : An error occurred: " + e.Message);
                }
                // Clears the shared static struct on every failure path, so the next task, from
                // any instance, starts empty.
                FreeTasksStructure();
            }
        }


        public void FreeTasksStructure()
        {
            // Must run after each task because the reader writes only the fields whose element
            // exists. tasksFields is static, so this clears the record for every instance.
            tasksFields.Subject = null;
            tasksFields.Body = null;
            tasksFields.StartDate = null;
            tasksFields.DueDate = null;
            tasksFields.Importance = null;
            tasksFields.Status = null;
            tasksFields.Category = null;
            tasksFields.Reminder = null;
            tasksFields.Sensitivity = null;
            tasksFields.BillingInformation = null;
            tasksFields.Company = null;
            tasksFields.Mileage = null;
            tasksFields.Conversation = null;
            tasksFields.DoNotAutoArchive = null;
            tasksFields.Contacts = null;
            tasksFields.TaskRecipients = null;
            tasksFields.RecipientsAllowed = null;
            tasksFields.ReminderOverride = null;
            tasksFields.ReminderPlaySound = null;
            tasksFields.TaskRole = null;
            tasksFields.TotalWork = null;
            tasksFields.rtfBody = null;
            tasksFields.HTMLBody = null;
            tasksFields.plainbody = null;
        }

        /// <summary>
        /// Value-type record with one string per task element. It is held in a static field, so
        /// member assignments change that single shared copy in place.
        /// </summary>
        public struct TasksFields
        {
            public string Subject;
            public string Body;
            public string StartDate;
            public string DueDate;
            public string Importance;
            public string Status;
            public string Category;
            public string Reminder;
            public string Sensitivity;
            public string BillingInformation;
            public string Company;
            public List<string> Attachment;
            public string Mileage;
            public string Conversation;
            public string DoNotAutoArchive;
            public string Contacts;
            public string TaskRecipients;
            public string RecipientsAllowed;
            public string ReminderOverride;
            public string ReminderPlaySound;
            public string TaskRole;
            public string TotalWork;
            public string rtfBody;
            public string plainbody;
            public string HTMLBody;
        };

        /// <summary>
        /// Fills notesfields from one note XML, with each value taken from the first element of
        /// that name. Notes have no attachment list. Errors are logged, the file's attributes are
        /// reset, and the exception is rethrown to Ex_SaveNotes.
        /// </summary>
        public void ReadNotesXMLFile(string path)
        {
            try
            {

                // The document is parsed before the unused read stream is opened; the stream only
                // confirms the file can be opened for reading.
                XmlDocument xmlFile = new XmlDocument();
                xmlFile.Load(path);
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlNode subject = xmlFile.SelectSingleNode("//subject1");
                    // The body element is located but not stored; only the rtfbody, htmlbody and
                    // plainbody elements feed the note's body.
                    XmlNode _body = xmlFile.SelectSingleNode("//body");
                    XmlNode isread = xmlFile.SelectSingleNode("//isread");
                    XmlNode itemclass = xmlFile.SelectSingleNode("//itemclass");
                    XmlNode donotautoarchive = xmlFile.SelectSingleNode("//donotautoarchive");
                    XmlNode category = xmlFile.SelectSingleNode("//category");
                    XmlNode color = xmlFile.SelectSingleNode("//color");
                    XmlNode rtfBody = xmlFile.SelectSingleNode("//rtfbody");
                    XmlNode plainBody = xmlFile.SelectSingleNode("//plainbody");
                    XmlNode htmlBody = xmlFile.SelectSingleNode("//htmlbody");
                    // A note without a subject1 element gets no subject.
                    if (subject != null)
                    {
                        notesfields.Subject1 = subject.InnerText;
                    }
                    if (rtfBody != null)
                    {
                        notesfields.rtfBody = rtfBody.InnerText;
                    }
                    if (htmlBody != null)
                    {
                        notesfields.HTMLBody = htmlBody.InnerText;
                    }
                    if (plainBody != null)
                    {
                        notesfields.plainbody = plainBody.InnerText;
                    }
                    if (isread != null)
                        notesfields.IsRead = isread.InnerText;
                    if (itemclass != null)
                        notesfields.ItemClass = itemclass.InnerText;
                    if (donotautoarchive != null)
                        notesfields.DoNotAutoArchive = donotautoarchive.InnerText;
                    if (category != null)
                        notesfields.Category = category.InnerText;
                    if (color != null)
                        notesfields.Color = color.InnerText;
                    // Attributes are reset so the XML can be deleted after a successful save.
                    File.SetAttributes(path, FileAttributes.Normal);
                    fileStream.Dispose();
                }
            }
            catch (Exception e)
            {
                Debugger("Exception : Inside ReadNotesXML : " + e.Message);
                File.SetAttributes(path, FileAttributes.Normal);
                // The rethrown error ends Ex_SaveNotes in its catch, which logs it and leaves the
                // XML in place.
                throw;
            }
        }

        [ComVisible(true)]
        public void Ex_SaveNotes(int Conntype, string FolderPath, string XMLFilePath)
        {
            // Resolves the target folder, reads the note XML, and saves the note as an
            // EmailMessage whose class comes from the XML's itemclass, if any. It deletes the XML
            // after a save and clears the struct. There is no fallback folder: every failure is
            // logged, and the XML stays.
            FolderId targetFolder = null;
            // The note is built as an ordinary message item; only an itemclass value from the XML
            // changes its class before the save.
            EmailMessage notes = new EmailMessage(Ex_autoService);

            try
            {

                if (Conntype == 1)
                {
                    Debugger("Saving mails to primary mailbox Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 2)
                {
                    Debugger("Saving mails to public folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 3)
                {
                    Debugger("Saving mails to Archive folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                // Any read failure is rethrown here and ends the import without saving.
                ReadNotesXMLFile(XMLFilePath);
                if (notesfields.Subject1 != null)
                {
                    notes.Subject = notesfields.Subject1;
                }
                // Bodies are applied RTF, then HTML, then plain, and the last one set wins.
                if (notesfields.rtfBody != null)
                {
                    string ConvertedRtfToHtml = RtfPipe.Rtf.ToHtml(notesfields.rtfBody);
                    notes.Body = new MessageBody(BodyType.HTML, ConvertedRtfToHtml);
                }
                if (notesfields.HTMLBody != null)
                {
                    notes.Body = new MessageBody(BodyType.HTML, notesfields.HTMLBody);
                }
                if (notesfields.plainbody != null)
                {
                    notes.Body = notesfields.plainbody;
                }
                if (notesfields.Category != null)
                {
                    notes.Categories.Add(notesfields.Category);
                }
                // Only "true" or "false" in any case are applied; other text leaves the item's
                // read state at its default.
                if (notesfields.IsRead != null && bool.TryParse(notesfields.IsRead, out bool isReadValue))
                {
                    notes.IsRead = isReadValue;
                }

                // The XML's item class replaces the message default, so the server stores the item
                // under that class.
                if (notesfields.ItemClass != null)
                {
                    notes.ItemClass = notesfields.ItemClass;
                }
                // Unlike the appointment and task imports, this value is parsed to a real boolean
                // first, and unparsable text skips the property.
                if (notesfields.DoNotAutoArchive != null && bool.TryParse(notesfields.DoNotAutoArchive, out bool doNotAutoArchive))
                {
                    ExtendedPropertyDefinition DoNotAutoArchive = new ExtendedPropertyDefinition(DefaultExtendedPropertySet.Common, 0x850E, MapiPropertyType.Boolean);
                    notes.SetExtendedProperty(DoNotAutoArchive, doNotAutoArchive);
                }
                // The note is saved only into the resolved folder; a null target throws the
                // not-found exception below.
                if (targetFolder != null)
                {
                    notes.Save(targetFolder);
                    Debugger("Notes saved successfully");
                }
                else
                {
                    // A missing folder only reaches the log via the catch; nothing is retried.
                    throw new Exception("Folder '" + FolderPath + "' not found.");
                }
                // Only the XML is deleted, since notes carry no attachment files.
                if (File.Exists(XMLFilePath))
                {
                    Debugger("XMl file exists, Removing XML File ");
                    File.Delete(XMLFilePath);
                    Debugger("XML file removed Successfully");
                }
                FreeNotesStructure();
            }
            catch (Exception ex)
            {
                // Every failure, folder not found included, is logged and the XML is left on disk.
                Debugger("An error occurred: " + ex.Message);
                FreeNotesStructure();
            }
        }

        /// <summary>
        /// Color is not reset. Subject and the other fields read are.
        /// </summary>
        public void FreeNotesStructure()
        {
            // Must run after each note because the reader writes only the fields whose element
            // exists.
            notesfields.Subject1 = null;
            notesfields.Body = null;
            notesfields.IsRead = null;
            notesfields.ItemClass = null;
            notesfields.DoNotAutoArchive = null;
            notesfields.Category = null;
            notesfields.rtfBody = null;
            notesfields.HTMLBody = null;
            notesfields.plainbody = null;
        }

        /// <summary>
        /// Value-type record with one string per note element, changed in place through the
        /// notesfields class field.
        /// </summary>
        public struct NotesFields
        {
            public string Subject1;
            public string Body;
            public string IsRead;
            public string ItemClass;
            public string DoNotAutoArchive;
            public string Category;
            public string Color;
            public string rtfBody;
            public string plainbody;
            public string HTMLBody;
        };

        /// <summary>
        /// Fills journalfields and JournalAttachmentPath from one journal XML, each value taken
        /// from the first element with that name. Errors are logged, attributes reset, and the
        /// exception rethrown to Ex_SaveJournal.
        /// </summary>
        public void ReadJournalXMLFile(string path)
        {
            try
            {
                JournalAttachmentPath.Clear();
                XmlDocument xmlFile = new XmlDocument();
                xmlFile.Load(path);
                using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // The subject element is located but only subject1 is stored as the journal
                    // subject.
                    XmlNode subject = xmlFile.SelectSingleNode("//subject");
                    XmlNode subject1 = xmlFile.SelectSingleNode("//subject1");
                    XmlNode _body = xmlFile.SelectSingleNode("//body");
                    // The sender comes from the sender_name element and is later turned into the
                    // From address as a plain string.
                    XmlNode from = xmlFile.SelectSingleNode("//sender_name");
                    XmlNode ToRecipients = xmlFile.SelectSingleNode("//to_recipients");
                    XmlNode CcRecipients = xmlFile.SelectSingleNode("//cc_recipients");
                    XmlNode BccRecipients = xmlFile.SelectSingleNode("//bcc_recipients");
                    XmlNode itemclass = xmlFile.SelectSingleNode("//itemclass");
                    XmlNode category = xmlFile.SelectSingleNode("//category");
                    XmlNode rtfBody = xmlFile.SelectSingleNode("//rtfbody");
                    XmlNode plainBody = xmlFile.SelectSingleNode("//plainbody");
                    XmlNode htmlBody = xmlFile.SelectSingleNode("//htmlbody");

                    if (subject1 != null)
                    {
                        journalfields.Subject = subject1.InnerText;
                    }
                    if (rtfBody != null)
                    {
                        journalfields.rtfBody = rtfBody.InnerText;
                    }
                    if (htmlBody != null)
                    {
                        journalfields.HTMLBody = htmlBody.InnerText;
                    }
                    if (plainBody != null)
                    {
                        journalfields.plainbody = plainBody.InnerText;
                    }
                    if (from != null)
                        journalfields.From = from.InnerText;
                    if (ToRecipients != null)
                        journalfields.ToRecipients = ToRecipients.InnerText;
                    if (CcRecipients != null)
                        journalfields.CcRecipients = CcRecipients.InnerText;
                    if (BccRecipients != null)
                        journalfields.BccRecipients = BccRecipients.InnerText;
                    if (itemclass != null)
                        journalfields.ItemClass = itemclass.InnerText;
                    if (category != null)
                        journalfields.Category = category.InnerText;
                    // Every AttachmentPath element adds one entry, in document order.
                    XmlNodeList attachmentNodes = xmlFile.SelectNodes("//AttachmentPath");
                    if (attachmentNodes != null)
                    {
                        foreach (XmlNode attachmentNode in attachmentNodes)
                        {
                            JournalAttachmentPath.Add(attachmentNode.InnerText);
                        }
                    }
                    File.SetAttributes(path, FileAttributes.Normal);
                    fileStream.Dispose();
                }
            }
            catch (Exception e)
            {
                Debugger("Exception : Inside ReadJournalXml : " + e.Message);
                File.SetAttributes(path, FileAttributes.Normal);
                // The rethrown error ends Ex_SaveJournal in its catch without saving.
                throw;
            }
        }

        [ComVisible(true)]
        public void Ex_SaveJournal(int Conntype, string FolderPath, string XMLFilePath)
        {
            // Resolves the target folder, reads the journal XML and saves it as an EmailMessage
            // with sender, recipients, category, class and attachments. It then deletes the XML
            // and attachments and clears the struct. Failures are logged only; a fallback through
            // the default Journal folder runs only for one exact error message.
            FolderId targetFolder = null;
            // Journal items are built as message items; only an itemclass from the XML changes
            // their class.
            EmailMessage journal = new EmailMessage(Ex_autoService);

            try
            {

                if (Conntype == 1)
                {
                    Debugger("Saving mails to primary mailbox Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.MsgFolderRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 2)
                {
                    Debugger("Saving mails to public folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                else if (Conntype == 3)
                {
                    Debugger("Saving mails to Archive folders Root");
                    string[] folders = FolderPath.Split('\\');
                    FolderId folderId = new FolderId(WellKnownFolderName.ArchiveMsgFolderRoot);
                    Debugger("Current folder ID: " + folderId.ToString());

                    FolderView folderView = new FolderView(1);
                    Debugger("Folder View : " + folderView.ToString());

                    for (int i = 1; i < folders.Length; i++)
                    {
                        Debugger("Current folder name: " + folders[i]);
                        SearchFilter searchFilter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, folders[i]);
                        Debugger("Search filter created for the folder: " + folders[i]);
                        Debugger("FindFolders results calling start");
                        FindFoldersResults results = Ex_autoService.FindFolders(folderId, searchFilter, folderView);
                        Debugger("FindFolders results calling end");
                        if (results.Folders.Count > 0)
                        {
                            Debugger("Find folder results > 0");
                            folderId = results.Folders[0].Id;
                        }
                        else
                        {
                            Debugger($"Folder '{folders[i]}' not found.");
                            folderId = null;
                        }
                    }

                    if (folderId != null)
                    {
                        targetFolder = folderId;
                    }
                }
                // Any read failure is rethrown and ends the import without saving.
                ReadJournalXMLFile(XMLFilePath);
                if (journalfields.Subject != null)
                {
                    journal.Subject = journalfields.Subject;
                }
                // The RTF conversion has its own catch here, unlike the other imports, so
                // malformed RTF does not stop the journal item.
                try
                {
                    if (journalfields.rtfBody != null)
                    {
                        string ConvertedRtfToHtml = RtfPipe.Rtf.ToHtml(journalfields.rtfBody);
                        journal.Body = new MessageBody(BodyType.HTML, ConvertedRtfToHtml);
                    }
                }
                catch (Exception e)
                {
                    Debugger("Exception in rtf body : " + e.Message + " body is not in correct format ");
                    // On a failed conversion the raw RTF text is set as the body instead. An HTML
                    // or plain body applied below still replaces it.
                    journal.Body = journalfields.rtfBody;
                }
                if (journalfields.HTMLBody != null)
                {
                    // Bodies end with the same precedence as the other message imports: a plain
                    // body beats HTML, which beats RTF.
                    journal.Body = new MessageBody(BodyType.HTML, journalfields.HTMLBody);
                }
                if (journalfields.plainbody != null)
                {
                    // The plain body is applied last, so it wins whenever present.
                    journal.Body = journalfields.plainbody;
                }
                if (journalfields.From != null)
                {
                    // The sender text is used as an address with no display name. Example: "a@b"
                    // becomes From a@b.
                    journal.From = new EmailAddress(journalfields.From);
                }

                // The XML's item class replaces the message default before the save.
                if (journalfields.ItemClass != null)
                {
                    journal.ItemClass = journalfields.ItemClass;
                }
                if (journalfields.IsRead != null && bool.TryParse(journalfields.IsRead, out bool isRead))
                {
                    // Set the message as read
                    journal.IsRead = isRead;
                }
                // Each recipient field is added as one address, whatever separators the text
                // contains.
                if (journalfields.ToRecipients != null)
                {
                    journal.ToRecipients.Add(journalfields.ToRecipients);
                }
                if (journalfields.CcRecipients != null)
                {
                    journal.CcRecipients.Add(journalfields.CcRecipients);
                }
                if (journalfields.BccRecipients != null)
                {
                    journal.BccRecipients.Add(journalfields.BccRecipients);
                }
                // The category text is added as a single entry.
                if (journalfields.Category != null)
                {
                    journal.Categories.Add(journalfields.Category);
                }
                if (JournalAttachmentPath != null)
                {
                    foreach (string attachmentPath in JournalAttachmentPath)
                    {
                        journal.Attachments.AddFileAttachment(attachmentPath);
                    }
                }
                // The journal item is saved only into the resolved folder; a null target throws
                // the not-found exception below.
                if (targetFolder != null)
                {
                    journal.Save(targetFolder);
                    Debugger("Journal created successfully!");
                }
                else
                {
                    // A missing folder is logged by the catch and the XML and attachments stay on
                    // disk.
                    throw new Exception("Folder '" + FolderPath + "' not found.");
                }
                if (File.Exists(XMLFilePath))
                {
                    Debugger("XMl file exists, Removing XML File ");
                    File.Delete(XMLFilePath);
                    Debugger("XML file removed Successfully");
                }
                foreach (string AttachmentPath in JournalAttachmentPath)
                {
                    if (File.Exists(AttachmentPath))
                    {
                        Debugger("Attachments Present, Removing Attachment file");
                        File.Delete(AttachmentPath);
                        Debugger("Attachments Removed successfully ");
                    }
                }
                FreeJournalStructure();
            }
            catch (Exception ex)
            {
                // The exception text is lower-cased and compared with one exact sentence, so only
                // that message triggers the Journal-folder fallback; every other failure is
                // logged.
                if (ex.Message.ToLower() == "cannot create a contact in a non-journal folder.")
                {
                    try
                    {
                        Debugger("Exception : Cannot create a contact in a non-contact folder. \n creating it in using other method");
                        // The fallback saves to the mailbox's default Journal folder first.
                        journal.Save(WellKnownFolderName.Journal);
                        Thread.Sleep(1000);
                        // After a one-second pause the item is moved to targetFolder. A failed
                        // move leaves it in the Journal folder and is only logged.
                        journal.Move(targetFolder);
                    }
                    catch (Exception o)
                    {
                        // Errors in the fallback are logged only. The XML and attachments are not
                        // deleted on this path.
                        Debugger("Exception : While creating using other method  : " + o.Message);
                    }
                }
                else
                {
                    Debugger("Exception : An error occurred: " + ex.Message);
                }
                // Runs on every failure path so the next journal item starts from an empty struct.
                FreeJournalStructure();
            }
        }

        /// <summary>
        /// IsRead is not cleared here.
        /// </summary>
        public void FreeJournalStructure()
        {
            // Clears the fields the reader fills; must run after each journal item because the
            // reader writes only the elements it finds.
            journalfields.Subject = null;
            journalfields.From = null;
            journalfields.ToRecipients = null;
            journalfields.CcRecipients = null;
            journalfields.BccRecipients = null;
            journalfields.Category = null;
            journalfields.ItemClass = null;
            journalfields.rtfBody = null;
            journalfields.HTMLBody = null;
            journalfields.plainbody = null;
        }

        /// <summary>
        /// Value-type record with one string per journal element, changed in place through the
        /// journalfields class field.
        /// </summary>
        public struct JournalFields
        {
            public string Subject;
            public string From;
            public string ToRecipients;
            public string CcRecipients;
            public string BccRecipients;
            public string IsRead;
            public string ItemClass;
            public string Category;
            public List<string> Attachments;
            public string rtfBody;
            public string plainbody;
            public string HTMLBody;
        };
    }
}
