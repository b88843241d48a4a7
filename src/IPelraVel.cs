/*
 * Declares a dispatch-only COM interface for late-bound clients. It exposes mailbox connection
 * setup, folder checks, saving items from XML files, user CSV export and connection teardown.
 * Callers reach each member through its fixed DispId number, not a vtable slot.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace PelraVel
{
    /// <summary>
    /// The fixed Guid gives COM clients a stable interface identity, so changing it breaks callers
    /// that are already registered.
    /// </summary>
    [ComVisible(true)]
    [Guid("96312EBE-0415-4B5B-B439-EC4539148B79")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IPelraVel
    {
        [DispId(1)] string WriteExchangeUsersToCsv(string csv_path);
        /// <summary>
        /// The trailing parameters default to empty strings, so COM callers may leave them out.
        /// </summary>
        [DispId(2)]
        string createRequiredconn_Mbox(int connectionTo, int conntype, string email, string password, string Ex_Url = "", string DestinationMail = "");
        [DispId(3)]
        bool SendEmlEmail(int Conntype, string emlFilePath, string DestinationMail, string Folderpath, string MessageType);
        [DispId(4)]
        void Ex_SaveContacts(int Conntype, string FolderPath, string XMLFilePath);
        [DispId(5)]
        string Check_createFolder(int ConnType, string Folderpath, string FolderType);
        [DispId(6)]
        string CreateRequired_M365Conn(int Conntype, string Email, string tenantId, string ClientId, string SecretId, string DestinationMail = "");
        [DispId(7)]
        string WriteM365LicensedUserCsv(string InputFilePath, string OutputFilePath);
        [DispId(8)]
        void Ex_SaveAppointment(int Conntype, string FolderPath, string XMLFilePath);
        [DispId(9)]
        void Ex_SaveTasks(int Conntype, string FolderPath, string XMLFilePath);
        [DispId(10)]
        void Ex_SaveNotes(int Conntype, string FolderPath, string XMLFilePath);
        [DispId(11)]
        void Ex_SaveJournal(int Conntype, string FolderPath, string XMLFilePath);
        [DispId(12)]
        void DestroyExConn();
        [DispId(13)]
        void DestroyM365Conn();
        [DispId(14)]
        string createRequiredconn_MboxPublicFldr(int conntype, string email, string password, string Ex_Url = "");
        [DispId(15)]
        void DebuggerName(string str);
        [DispId(16)]
        string CreateRequired_M365ConnPublicFldr(string Email, string tenantId, string ClientId, string SecretId);
        /// <summary>
        /// This takes DispId 17. New members need unused numbers, because reusing one sends
        /// existing callers' calls to a different member.
        /// </summary>
        [DispId(17)]
        string GetLastExportStatus();
    }

}
