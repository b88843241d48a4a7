using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace PelraVel.Tests
{
    // Each import goes into Bob's mailbox, the destination of Alice's connection.
    public class ImportTests
    {
        const string Rtf = @"{\rtf1\ansi{\fonttbl\f0\fswiss Helvetica;}\f0\pard Met at the fair.\par}";

        readonly IPelraVel host = new StellarAppObject();

        public ImportTests()
        {
            Server.Reset();
            Assert.Equal("Connection created sucessfully", host.createRequiredconn_Mbox(1, 1, Server.Alice, "secret", "", Server.Bob));
        }

        static string[] Folder(string name) => new[] { Server.Bob, "MsgFolderRoot", name };

        static XElement Single(params string[] folder) => Assert.Single(Server.Items(folder));

        void Import(string folderClass, string folder, string xml)
        {
            switch (folderClass)
            {
                case "IPF.Contact": host.Ex_SaveContacts(1, folder, xml); break;
                case "IPF.Appointment": host.Ex_SaveAppointment(1, folder, xml); break;
                case "IPF.Task": host.Ex_SaveTasks(1, folder, xml); break;
                case "IPF.StickyNote": host.Ex_SaveNotes(1, folder, xml); break;
                default: host.Ex_SaveJournal(1, folder, xml); break;
            }
        }

        static void AssertAttachment(XElement item, string folder, string content)
        {
            string name = (string)item.Element("Attachment");
            Assert.Equal(content, File.ReadAllText(Path.Combine(Server.Dir(Folder(folder)), name)));
        }

        [Theory]
        [InlineData("ipm.note", "IPM.Note")]
        [InlineData("ipm.schedule.meeting.request", "IPM.Schedule.Meeting.Request")]
        public void SendEmlEmailSavesMessageWithItsClass(string messageType, string itemClass)
        {
            host.Check_createFolder(1, "Top\\Inbox", "IPF.Note");
            string eml = Server.Temp("mail.eml", "Subject: Hello\r\n\r\nBody\r\n");

            Assert.True(host.SendEmlEmail(1, eml, Server.Bob, "Top\\Inbox", messageType));

            XElement item = Single(Folder("Inbox"));
            Assert.Equal(itemClass, (string)item.Element("ItemClass"));
            Assert.Equal("1", (string)item.Element("ExtendedProperty"));
            Assert.Equal("Subject: Hello\r\n\r\nBody\r\n", File.ReadAllText(Directory.GetFiles(Server.Dir(Folder("Inbox")), "*.eml").Single()));
            Assert.False(File.Exists(eml));
        }

        [Theory]
        [InlineData("Top\\Nowhere")]
        [InlineData("Top\\Nowhere\\Inbox")]
        public void SendEmlEmailToMissingFolderReturnsFalse(string path)
        {
            string eml = Server.Temp("mail.eml", "Subject: Lost\r\n\r\n");

            Assert.False(host.SendEmlEmail(1, eml, Server.Bob, path, "ipm.note"));
            Assert.True(File.Exists(eml));
        }

        [Fact]
        public void ContactIsSavedWithFieldsBodyAndAttachment()
        {
            host.Check_createFolder(1, "Top\\People", "IPF.Contact");
            string attachment = Server.Temp("card.txt", "vcard");
            string xml = Server.Temp("contact.xml", $@"<contact><first_name>Ada</first_name><surname>Lovelace</surname>
                <business_phone>555-0100</business_phone><address1_desc>ada@pelravel.test</address1_desc><home_city>London</home_city>
                <birthday>Sun, 10 Dec 1815 00:00:00</birthday><wGender>1</wGender><rtfbody>{Rtf}</rtfbody><AttachmentPath>{attachment}</AttachmentPath></contact>");

            host.Ex_SaveContacts(1, "Top\\People", xml);

            XElement contact = Single(Folder("People"));
            Assert.Equal("IPM.Contact", (string)contact.Element("ItemClass"));
            Assert.Equal("Ada", (string)contact.Element("GivenName"));
            Assert.Equal("Lovelace", (string)contact.Element("Surname"));
            Assert.Equal("555-0100", (string)contact.Element("PhoneNumbers").Element("BusinessPhone"));
            Assert.Equal("ada@pelravel.test", (string)contact.Element("EmailAddresses").Element("EmailAddress1").Element("Address"));
            Assert.Equal("London", (string)contact.Element("PhysicalAddresses").Element("Home").Element("City"));
            Assert.Equal("1815-12-10T00:00:00", (string)contact.Element("Birthday"));
            Assert.Contains("Met at the fair.", (string)contact.Element("Body").Element("Text"));
            AssertAttachment(contact, "People", "vcard");
            Assert.False(File.Exists(xml) || File.Exists(attachment));
            Assert.Equal("success", host.GetLastExportStatus());
        }

        [Fact]
        public void ContactForNonContactFolderIsMovedThereFromContacts()
        {
            host.Check_createFolder(1, "Top\\Mail", "IPF.Note");

            host.Ex_SaveContacts(1, "Top\\Mail", Server.Temp("contact.xml", "<contact><first_name>Moved</first_name><surname>First</surname></contact>"));
            host.Ex_SaveContacts(1, "Top\\Mail", Server.Temp("contact.xml", "<contact><first_name>Next</first_name></contact>"));

            Assert.Equal("First", (string)Server.Items(Folder("Mail")).Single(c => (string)c.Element("GivenName") == "Moved").Element("Surname"));
            Assert.Null(Server.Items(Folder("Mail")).Single(c => (string)c.Element("GivenName") == "Next").Element("Surname"));
            Assert.Empty(Server.Items(Folder("Contacts")));
        }

        // A folder that is not there, or an XML file that does not parse, saves nothing and keeps the file.
        [Theory]
        [InlineData("IPF.Contact", "Top\\Nowhere", "<i><first_name>Lost</first_name></i>")]
        [InlineData("IPF.Contact", "Top\\Items", "<i><first_name>Broken")]
        [InlineData("IPF.Appointment", "Top\\Nowhere", "<i><start>Tue, 05 Mar 2024 14:30:00</start></i>")]
        [InlineData("IPF.Task", "Top\\Nowhere", "<i><subject1>Lost</subject1></i>")]
        [InlineData("IPF.Task", "Top\\Items", "<i><subject1>Broken")]
        [InlineData("IPF.StickyNote", "Top\\Nowhere", "<i><subject1>Lost</subject1></i>")]
        [InlineData("IPF.StickyNote", "Top\\Items", "<i><subject1>Broken")]
        [InlineData("IPF.Journal", "Top\\Nowhere", "<i><subject1>Lost</subject1></i>")]
        [InlineData("IPF.Journal", "Top\\Items", "<i><subject1>Broken")]
        public void ItemThatIsNotSavedKeepsItsXml(string folderClass, string path, string content)
        {
            host.Check_createFolder(1, "Top\\Items", folderClass);
            string xml = Server.Temp("item.xml", content);

            Import(folderClass, path, xml);

            Assert.Empty(Server.Items(Folder("Items")));
            Assert.True(File.Exists(xml));
            if (folderClass == "IPF.Contact")
            {
                Assert.Equal("error", host.GetLastExportStatus());
            }
        }

        [Theory]
        [InlineData("IPF.Contact")]
        [InlineData("IPF.Appointment")]
        [InlineData("IPF.Task")]
        [InlineData("IPF.StickyNote")]
        [InlineData("IPF.Journal")]
        public void FieldsOfOneItemDoNotCarryOverToTheNext(string folderClass)
        {
            const string start = "<start>Tue, 05 Mar 2024 14:30:00</start>";
            host.Check_createFolder(1, "Top\\One", folderClass);
            host.Check_createFolder(1, "Top\\Two", folderClass);

            Import(folderClass, "Top\\One", Server.Temp("one.xml", $"<i>{start}<plainbody>Private</plainbody><fileas>One</fileas><itemclass>IPM.Activity</itemclass></i>"));
            Import(folderClass, "Top\\Two", Server.Temp("two.xml", $"<i>{start}</i>"));

            XElement second = Single(Folder("Two"));
            Assert.Null(second.Element("Body"));
            Assert.Null(second.Element("FileAs"));
            Assert.NotEqual("IPM.Activity", (string)second.Element("ItemClass"));
        }

        [Fact]
        public void ExportStatusIs401WhenPasswordChangedAfterConnecting()
        {
            host.Check_createFolder(1, "Top\\People", "IPF.Contact");
            Server.WriteUsers("changed");

            host.Ex_SaveContacts(1, "Top\\People", Server.Temp("contact.xml", "<contact><first_name>Late</first_name></contact>"));

            Assert.Equal("401", host.GetLastExportStatus());
            Assert.Empty(Server.Items(Folder("People")));
        }

        [Fact]
        public void AppointmentIsSavedWithFieldsBodyAndAttachment()
        {
            host.Check_createFolder(1, "Top\\Meetings", "IPF.Appointment");
            string attachment = Server.Temp("agenda.txt", "agenda");
            string xml = Server.Temp("appointment.xml", $@"<appointment><subject1>Review</subject1><start>Tue, 05 Mar 2024 14:30:00</start>
                <end>Tue, 05 Mar 2024 15:30:00</end><location>Room 4</location><importance>high</importance><label>3</label>
                <donotautoarchive>true</donotautoarchive><plainbody>Bring notes</plainbody><AttachmentPath>{attachment}</AttachmentPath></appointment>");

            host.Ex_SaveAppointment(1, "Top\\Meetings", xml);

            XElement appointment = Single(Folder("Meetings"));
            Assert.Equal("Review", (string)appointment.Element("Subject"));
            Assert.Equal("2024-03-05T14:30:00", (string)appointment.Element("Start"));
            Assert.Equal("Room 4", (string)appointment.Element("Location"));
            Assert.Equal("High", (string)appointment.Element("Importance"));
            Assert.Null(appointment.Element("Recurrence"));
            Assert.Equal("Bring notes", (string)appointment.Element("Body").Element("Text"));
            AssertAttachment(appointment, "Meetings", "agenda");
            Assert.False(File.Exists(xml) || File.Exists(attachment));
        }

        [Fact]
        public void RecurringAppointmentRepeatsWeeklyOnItsStartDay()
        {
            host.Check_createFolder(1, "Top\\Meetings", "IPF.Appointment");

            host.Ex_SaveAppointment(1, "Top\\Meetings", Server.Temp("appointment.xml", "<a><subject1>Standup</subject1><start>Tue, 05 Mar 2024 09:00:00</start><recurring>true</recurring></a>"));

            XElement recurrence = Single(Folder("Meetings")).Element("Recurrence");
            Assert.Equal("Tuesday", (string)recurrence.Element("DaysOfTheWeek").Element("Value"));
            Assert.Equal("10", (string)recurrence.Element("NumberOfOccurrences"));
        }

        [Theory]
        [InlineData("IPF.Appointment", "Calendar")]
        [InlineData("IPF.Task", "Tasks")]
        public void ItemForFolderOfOtherClassIsMovedThereFromItsDefaultFolder(string folderClass, string defaultFolder)
        {
            host.Check_createFolder(1, "Top\\Mail", "IPF.Note");

            Import(folderClass, "Top\\Mail", Server.Temp("item.xml", "<i><subject1>Moved</subject1><start>Tue, 05 Mar 2024 14:30:00</start></i>"));

            Assert.Equal("Moved", (string)Single(Folder("Mail")).Element("Subject"));
            Assert.Empty(Server.Items(Folder(defaultFolder)));
        }

        [Fact]
        public void AppointmentWithoutStartIsNotSaved()
        {
            host.Check_createFolder(1, "Top\\Meetings", "IPF.Appointment");

            host.Ex_SaveAppointment(1, "Top\\Meetings", Server.Temp("appointment.xml", "<a><subject1>No start</subject1></a>"));

            Assert.Empty(Server.Items(Folder("Meetings")));
        }

        [Fact]
        public void TaskIsSavedWithFieldsBodyAndAttachment()
        {
            host.Check_createFolder(1, "Top\\Todo", "IPF.Task");
            string attachment = Server.Temp("plan.txt", "plan");
            string xml = Server.Temp("task.xml", $@"<task><subject1>Ship</subject1><startdate>Mon, 04 Mar 2024 09:00:00</startdate>
                <duedate>Fri, 08 Mar 2024 17:00:00</duedate><nTask_Status>InProgress</nTask_Status><totalwork>120</totalwork>
                <htmlbody>&lt;b&gt;now&lt;/b&gt;</htmlbody><AttachmentPath>{attachment}</AttachmentPath></task>");

            host.Ex_SaveTasks(1, "Top\\Todo", xml);

            XElement task = Single(Folder("Todo"));
            Assert.Equal("Ship", (string)task.Element("Subject"));
            Assert.Equal("2024-03-08T17:00:00", (string)task.Element("DueDate"));
            Assert.Equal("InProgress", (string)task.Element("Status"));
            Assert.Equal("120", (string)task.Element("TotalWork"));
            Assert.Equal("HTML", (string)task.Element("Body").Element("BodyType"));
            Assert.Equal("<b>now</b>", (string)task.Element("Body").Element("Text"));
            AssertAttachment(task, "Todo", "plan");
            Assert.False(File.Exists(xml) || File.Exists(attachment));
        }

        [Fact]
        public void NoteIsSavedWithItsClassAndBody()
        {
            host.Check_createFolder(1, "Top\\Notes", "IPF.StickyNote");
            string xml = Server.Temp("note.xml", @"<note><subject1>Milk</subject1><itemclass>IPM.StickyNote</itemclass>
                <category>Home</category><donotautoarchive>true</donotautoarchive><plainbody>Two litres</plainbody></note>");

            host.Ex_SaveNotes(1, "Top\\Notes", xml);

            XElement note = Single(Folder("Notes"));
            Assert.Equal("IPM.StickyNote", (string)note.Element("ItemClass"));
            Assert.Equal("Milk", (string)note.Element("Subject"));
            Assert.Equal("Home", (string)note.Element("Categories").Element("Value"));
            Assert.Equal("Two litres", (string)note.Element("Body").Element("Text"));
            Assert.Equal("True", (string)note.Element("ExtendedProperty"));
            Assert.False(File.Exists(xml));
        }

        [Fact]
        public void JournalIsSavedWithSenderRecipientsBodyAndAttachment()
        {
            host.Check_createFolder(1, "Top\\Journal", "IPF.Journal");
            string attachment = Server.Temp("call.txt", "call log");
            string xml = Server.Temp("journal.xml", $@"<journal><subject1>Phone call</subject1><sender_name>carol@pelravel.test</sender_name>
                <to_recipients>dave@pelravel.test</to_recipients><itemclass>IPM.Activity</itemclass><rtfbody>{Rtf}</rtfbody><AttachmentPath>{attachment}</AttachmentPath></journal>");

            host.Ex_SaveJournal(1, "Top\\Journal", xml);

            XElement journal = Single(Folder("Journal"));
            Assert.Equal("Phone call", (string)journal.Element("Subject"));
            Assert.Equal("IPM.Activity", (string)journal.Element("ItemClass"));
            Assert.Equal("carol@pelravel.test", (string)journal.Element("From").Element("Address"));
            Assert.Equal("dave@pelravel.test", (string)journal.Element("ToRecipients").Element("Value"));
            Assert.Contains("Met at the fair.", (string)journal.Element("Body").Element("Text"));
            AssertAttachment(journal, "Journal", "call log");
            Assert.False(File.Exists(xml) || File.Exists(attachment));
        }
    }
}
