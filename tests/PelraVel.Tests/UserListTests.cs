using System;
using System.IO;
using Xunit;

namespace PelraVel.Tests
{
    public class UserListTests
    {
        readonly IPelraVel host = new StellarAppObject();

        public UserListTests() => Server.Reset();

        [Fact]
        public void ExchangeUsersAreWrittenToCsv()
        {
            host.createRequiredconn_Mbox(1, 1, Server.Alice, "secret", "", Server.Alice);
            string folder = Path.GetDirectoryName(Server.Temp("users", "")) + Path.DirectorySeparatorChar;

            string csv = host.WriteExchangeUsersToCsv(folder);

            Assert.Equal(folder + "ExchangeUsers.csv", csv);
            Assert.Equal(new[] { "Name,Email Address", "Alice,alice@pelravel.test", "Bob,bob@pelravel.test", "Sam Stone,sam@pelravel.test" }, File.ReadAllLines(csv));
        }

        [Fact]
        public void LicensedM365UsersAreKept()
        {
            string input = Server.Temp("m365.csv", "Display name,User principal name,Object Id,Licenses\n"
                + "Ann,ann@pelravel.test,1,E3\nBen,ben@pelravel.test,2,\nCal,cal@pelravel.test,3,0\nDi,di@pelravel.test,4,E5+Teams\n");
            string output = Server.Temp("licensed.csv", "");

            Assert.Equal(output, host.WriteM365LicensedUserCsv(input, output));
            Assert.Equal(new[] { "Display name,User principal name,Object Id,Licenses", "Ann,ann@pelravel.test,1,E3", "Di,di@pelravel.test,4,E5+Teams" }, File.ReadAllLines(output));
        }

        [Fact]
        public void M365CsvWithoutLicensesColumnGivesNull()
        {
            string input = Server.Temp("m365.csv", "Display name,User principal name\nAnn,ann@pelravel.test\n");

            Assert.Null(host.WriteM365LicensedUserCsv(input, Server.Temp("licensed.csv", "")));
        }

        // The code builds the log's folder by splitting the DLL's path on backslashes; on this
        // machine's paths that leaves the working directory.
        [Fact]
        public void DebuggerWritesToNamedLogOrDefaultLog()
        {
            string named = Path.Combine(Environment.CurrentDirectory, "PelraVelDLL", "run-" + Guid.NewGuid() + ".txt");
            string plain = Path.Combine(Environment.CurrentDirectory, "PelraVel.txt");
            var logger = new StellarAppObject();

            logger.Debugger("before a name " + named);
            host.DebuggerName(Path.GetFileNameWithoutExtension(named));
            ((StellarAppObject)host).Debugger("import started");

            Assert.Contains("before a name " + named, File.ReadAllText(plain));
            Assert.EndsWith("\timport started" + Environment.NewLine, File.ReadAllText(named));
        }

        [Fact]
        public void SaveDataSendEmlEmailReadsTheFile()
        {
            var saveData = new SaveData();

            Assert.True(saveData.SendEmlEmail(Server.Temp("mail.eml", "Subject: Hi\r\n\r\n")));
            Assert.False(saveData.SendEmlEmail(Path.Combine(Server.Root, "missing.eml")));
        }
    }
}
