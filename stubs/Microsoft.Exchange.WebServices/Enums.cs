// Stand-in for the EWS Managed API: the enumerations that PelraVel names.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2010_SP1, Exchange2013_SP1 }

    public enum TraceFlags { All }

    public enum ConnectingIdType { SmtpAddress }

    /// <summary>
    /// Unlike the EWS Managed API's WellKnownFolderName, which also names Inbox, SentItems, Drafts,
    /// DeletedItems and many more folders, this stub's enum has only these seven.
    /// </summary>
    public enum WellKnownFolderName { MsgFolderRoot, ArchiveMsgFolderRoot, PublicFoldersRoot, Contacts, Calendar, Tasks, Journal }

    public enum FolderTraversal { Shallow, Deep }

    public enum BasePropertySet { IdOnly }

    public enum ResolveNameSearchLocation { DirectoryOnly }

    public enum MapiPropertyType { String, Integer, Short, Boolean }

    public enum DefaultExtendedPropertySet { Common, Address, Appointment, Task }

    public enum BodyType { HTML, Text }

    public enum Importance { Low, Normal, High }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum FileAsMapping { SurnameCommaGivenName }

    public enum ItemFlagStatus { Complete }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum SendInvitationsMode { SendToNone }

    public enum DayOfTheWeek { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum ImAddressKey { ImAddress1 }

    public enum PhysicalAddressKey { Home, Business, Other }

    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone,
        HomePhone2, Isdn, MobilePhone, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone,
    }
}
