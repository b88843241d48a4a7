// Stand-in for the EWS Managed API: items. A saved item is one XML file in its folder's directory,
// holding its item class and every property the caller set; its attachments are copied beside it,
// and a message's MIME content is kept there as an .eml file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class Item
    {
        readonly ExchangeService service;
        readonly string defaultItemClass;
        readonly string folderClass;
        readonly string wrongFolderMessage;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly List<KeyValuePair<ExtendedPropertyDefinition, object>> extendedProperties = new List<KeyValuePair<ExtendedPropertyDefinition, object>>();
        string savedIn;
        string key;

        // An item whose folderClass is given can be saved only into a folder of that class.
        protected Item(ExchangeService service, string defaultItemClass, string folderClass = null, string wrongFolderMessage = null)
        {
            this.service = service;
            this.defaultItemClass = defaultItemClass;
            this.folderClass = folderClass;
            this.wrongFolderMessage = wrongFolderMessage;
        }

        public string ItemClass { get => Get<string>(); set => Set(value); }
        public string Subject { get => Get<string>(); set => Set(value); }
        public MessageBody Body { get => Get<MessageBody>(); set => Set(value); }
        public Importance Importance { get => Get<Importance>(); set => Set(value); }
        public Sensitivity Sensitivity { get => Get<Sensitivity>(); set => Set(value); }
        public bool IsReminderSet { get => Get<bool>(); set => Set(value); }
        public int ReminderMinutesBeforeStart { get => Get<int>(); set => Set(value); }
        public DateTime ReminderDueBy { get => Get<DateTime>(); set => Set(value); }
        public StringList Categories => Own<StringList>();
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        /// <summary>
        /// In this stub each call adds an entry, so setting one definition twice saves two
        /// ExtendedProperty elements, while the EWS Managed API replaces the earlier value of the
        /// same definition.
        /// </summary>
        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            extendedProperties.Add(new KeyValuePair<ExtendedPropertyDefinition, object>(extendedPropertyDefinition, value));
        }

        public void Save(FolderId parentFolderId)
        {
            string dir = service.FolderPath(parentFolderId);
            string targetClass = Folder.Read(service, dir).FolderClass;
            if (folderClass != null && targetClass != folderClass && !targetClass.StartsWith(folderClass + "."))
            {
                throw new ServiceResponseException(wrongFolderMessage);
            }
            if (!values.ContainsKey(nameof(ItemClass)))
            {
                ItemClass = defaultItemClass;
            }
            var xml = new XElement("Item", new XAttribute("Type", GetType().Name));
            foreach (KeyValuePair<string, object> value in values)
            {
                xml.Add(ToXml(value.Key, value.Value));
            }
            foreach (KeyValuePair<ExtendedPropertyDefinition, object> property in extendedProperties)
            {
                xml.Add(property.Key.ToXml(property.Value));
            }
            key = Guid.NewGuid().ToString("N");
            WriteContent(Path.Combine(dir, key));
            foreach (string file in Attachments.Files)
            {
                string name = key + "_" + Path.GetFileName(file);
                File.Copy(file, Path.Combine(dir, name));
                xml.Add(new XElement("Attachment", name));
            }
            xml.Save(Path.Combine(dir, key + ".xml"));
            savedIn = dir;
        }

        public Item Move(FolderId destinationFolderId)
        {
            string dir = service.FolderPath(destinationFolderId);
            if (savedIn == null)
            {
                throw new InvalidOperationException("This operation isn't supported on items that have not been saved.");
            }
            foreach (string file in Directory.GetFiles(savedIn, key + "*"))
            {
                File.Move(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            savedIn = dir;
            return this;
        }

        protected virtual void WriteContent(string pathWithoutExtension) { }

        /// <summary>
        /// Here a property that was never assigned throws InvalidOperationException, while the EWS
        /// Managed API throws ServiceObjectPropertyException with this message.
        /// </summary>
        protected T Get<T>([CallerMemberName] string name = null)
        {
            return values.TryGetValue(name, out object value) ? (T)value
                : throw new InvalidOperationException("You must load or assign this property before you can read its value.");
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            values[name] = value;
        }

        protected T Own<T>([CallerMemberName] string name = null) where T : new()
        {
            if (!values.TryGetValue(name, out object value))
            {
                values[name] = value = new T();
            }
            return (T)value;
        }

        static XElement ToXml(string name, object value)
        {
            var element = new XElement(name);
            if (value is DateTime time)
            {
                element.Value = time.ToString("s");
            }
            else if (value is IConvertible)
            {
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else if (value is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    element.Add(ToXml(entry.Key.ToString(), entry.Value));
                }
            }
            else if (value is IEnumerable list)
            {
                foreach (object entry in list)
                {
                    element.Add(ToXml("Value", entry));
                }
            }
            else if (value != null)
            {
                foreach (PropertyInfo property in value.GetType().GetProperties())
                {
                    element.Add(ToXml(property.Name, property.GetValue(value)));
                }
            }
            return element;
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service, "IPM.Note") { }

        public MimeContent MimeContent { get; set; }
        public EmailAddress From { get => Get<EmailAddress>(); set => Set(value); }
        public bool IsRead { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Recipients are plain strings in this stub, whereas the EWS Managed API's ToRecipients,
        /// CcRecipients and BccRecipients are EmailAddressCollection objects.
        /// </summary>
        public StringList ToRecipients => Own<StringList>();
        public StringList CcRecipients => Own<StringList>();
        public StringList BccRecipients => Own<StringList>();

        protected override void WriteContent(string pathWithoutExtension)
        {
            if (MimeContent != null)
            {
                File.WriteAllBytes(pathWithoutExtension + ".eml", MimeContent.Content);
            }
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service, "IPM.Contact", "IPF.Contact", "Cannot create a contact in a non-contact folder.") { }

        public string GivenName { get => Get<string>(); set => Set(value); }
        public string MiddleName { get => Get<string>(); set => Set(value); }
        public string Surname { get => Get<string>(); set => Set(value); }
        public string Initials { get => Get<string>(); set => Set(value); }
        public string Generation { get => Get<string>(); set => Set(value); }
        public string NickName { get => Get<string>(); set => Set(value); }
        public string FileAs { get => Get<string>(); set => Set(value); }
        public FileAsMapping FileAsMapping { get => Get<FileAsMapping>(); set => Set(value); }
        public string CompanyName { get => Get<string>(); set => Set(value); }
        public string JobTitle { get => Get<string>(); set => Set(value); }
        public string Department { get => Get<string>(); set => Set(value); }
        public string OfficeLocation { get => Get<string>(); set => Set(value); }
        public string Profession { get => Get<string>(); set => Set(value); }
        public string Manager { get => Get<string>(); set => Set(value); }
        public string AssistantName { get => Get<string>(); set => Set(value); }
        public string SpouseName { get => Get<string>(); set => Set(value); }
        public string BusinessHomePage { get => Get<string>(); set => Set(value); }
        public string Mileage { get => Get<string>(); set => Set(value); }
        public DateTime? Birthday { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? WeddingAnniversary { get => Get<DateTime?>(); set => Set(value); }
        public Flag Flag { get => Get<Flag>(); set => Set(value); }
        public StringList Children => Own<StringList>();
        public Dictionary<PhoneNumberKey, string> PhoneNumbers => Own<Dictionary<PhoneNumberKey, string>>();
        public Dictionary<EmailAddressKey, EmailAddress> EmailAddresses => Own<Dictionary<EmailAddressKey, EmailAddress>>();
        public Dictionary<ImAddressKey, string> ImAddresses => Own<Dictionary<ImAddressKey, string>>();
        public Dictionary<PhysicalAddressKey, PhysicalAddressEntry> PhysicalAddresses => Own<Dictionary<PhysicalAddressKey, PhysicalAddressEntry>>();
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service, "IPM.Appointment", "IPF.Appointment", "Cannot create a calendar item in a non-calendar folder.") { }

        public DateTime Start { get => Get<DateTime>(); set => Set(value); }
        public DateTime End { get => Get<DateTime>(); set => Set(value); }
        public string Location { get => Get<string>(); set => Set(value); }
        public bool IsAllDayEvent { get => Get<bool>(); set => Set(value); }
        public bool IsResponseRequested { get => Get<bool>(); set => Set(value); }
        public string MeetingWorkspaceUrl { get => Get<string>(); set => Set(value); }
        public Recurrence Recurrence { get => Get<Recurrence>(); set => Set(value); }
        /// <summary>
        /// Attendees and resources are plain strings here, whereas the EWS Managed API uses
        /// AttendeeCollection for RequiredAttendees, OptionalAttendees and Resources.
        /// </summary>
        public StringList RequiredAttendees => Own<StringList>();
        public StringList OptionalAttendees => Own<StringList>();
        public StringList Resources => Own<StringList>();

        // Nothing is sent from here, so every mode saves alike.
        public void Save(FolderId destinationFolderId, SendInvitationsMode sendInvitationsMode) => Save(destinationFolderId);
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service, "IPM.Task", "IPF.Task", "Cannot create a task in a non-task Folder.") { }

        public DateTime? StartDate { get => Get<DateTime?>(); set => Set(value); }
        public DateTime? DueDate { get => Get<DateTime?>(); set => Set(value); }
        public TaskStatus Status { get => Get<TaskStatus>(); set => Set(value); }
        public string BillingInformation { get => Get<string>(); set => Set(value); }
        public string Mileage { get => Get<string>(); set => Set(value); }
        public int? TotalWork { get => Get<int?>(); set => Set(value); }
        public StringList Companies => Own<StringList>();
    }

    public class StringList : List<string>
    {
    }

    public class AttachmentCollection
    {
        internal readonly List<string> Files = new List<string>();

        /// <summary>
        /// This stub returns nothing and only records the path, and Save copies the file later,
        /// while the EWS Managed API's AddFileAttachment returns the new FileAttachment.
        /// </summary>
        public void AddFileAttachment(string fileName) => Files.Add(fileName);
    }

    public class MessageBody
    {
        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; }
        public string Text { get; }

        public static implicit operator MessageBody(string textBody) => new MessageBody(BodyType.Text, textBody);
    }

    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; }
        public byte[] Content { get; }
    }

    public class PhysicalAddressEntry
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string PostalCode { get; set; }
        public string CountryOrRegion { get; set; }
    }

    public class Flag
    {
        public ItemFlagStatus FlagStatus { get; set; }
        public DateTime CompleteDate { get; set; }
    }

    public abstract class Recurrence
    {
        protected Recurrence(DateTime startDate)
        {
            StartDate = startDate;
        }

        public DateTime StartDate { get; set; }
        public int? NumberOfOccurrences { get; set; }

        public sealed class WeeklyPattern : Recurrence
        {
            public WeeklyPattern(DateTime startDate, int interval, params DayOfTheWeek[] daysOfTheWeek) : base(startDate)
            {
                Interval = interval;
                DaysOfTheWeek = daysOfTheWeek;
            }

            public int Interval { get; }
            public DayOfTheWeek[] DaysOfTheWeek { get; }
        }
    }

    public class ExtendedPropertyDefinition
    {
        readonly DefaultExtendedPropertySet? propertySet;
        readonly int? tag;
        readonly int? id;
        readonly string name;
        readonly MapiPropertyType mapiType;

        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            this.tag = tag;
            this.mapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, int id, MapiPropertyType mapiType)
        {
            this.propertySet = propertySet;
            this.id = id;
            this.mapiType = mapiType;
        }

        public ExtendedPropertyDefinition(DefaultExtendedPropertySet propertySet, string name, MapiPropertyType mapiType)
        {
            this.propertySet = propertySet;
            this.name = name;
            this.mapiType = mapiType;
        }

        // The value is kept as its MAPI type; one that does not convert fails the save.
        internal XElement ToXml(object value)
        {
            Type type = mapiType == MapiPropertyType.Integer ? typeof(int)
                : mapiType == MapiPropertyType.Short ? typeof(short)
                : mapiType == MapiPropertyType.Boolean ? typeof(bool) : typeof(string);
            return new XElement("ExtendedProperty",
                propertySet == null ? null : new XAttribute("PropertySet", propertySet),
                tag == null ? null : new XAttribute("Tag", "0x" + tag.Value.ToString("X4")),
                id == null ? null : new XAttribute("Id", "0x" + id.Value.ToString("X4")),
                name == null ? null : new XAttribute("Name", name),
                new XAttribute("Type", mapiType),
                Convert.ToString(Convert.ChangeType(value, type, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
        }
    }
}
