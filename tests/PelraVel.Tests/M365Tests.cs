using System.IO;
using Xunit;

namespace PelraVel.Tests
{
    // These reach the sign-in stand-in (stubs/signin/start.sh) through MSAL.
    public class M365Tests
    {
        const string Tenant = "pelravel-tenant";
        const string ClientId = "importer-app";

        readonly IPelraVel host = new StellarAppObject();

        public M365Tests()
        {
            Server.Reset();
            File.WriteAllLines(Path.Combine(Server.Root, "apps.csv"), new[] { "Tenant,Client Id,Secret", $"{Tenant},{ClientId},app-secret" });
        }

        [Fact]
        public void M365ConnectionWithAppToken()
        {
            Assert.Equal("Connected to M365 Successfully", host.CreateRequired_M365Conn(1, Server.Alice, Tenant, ClientId, "app-secret"));
        }

        [Fact]
        public void M365ConnectionToDestinationImportsThere()
        {
            Assert.Equal("Connected to M365 Successfully", host.CreateRequired_M365Conn(2, Server.Alice, Tenant, ClientId, "app-secret", Server.Bob));
            host.Check_createFolder(1, "Top\\Notes", "IPF.StickyNote");

            host.Ex_SaveNotes(1, "Top\\Notes", Server.Temp("note.xml", "<note><subject1>From the cloud</subject1></note>"));

            Assert.Equal("From the cloud", (string)Assert.Single(Server.Items(Server.Bob, "MsgFolderRoot", "Notes")).Element("Subject"));
        }

        [Fact]
        public void M365ConnectionWithWrongSecretReturnsSignInError()
        {
            Assert.Contains("AADSTS7000215", host.CreateRequired_M365Conn(1, Server.Alice, Tenant, ClientId, "wrong-secret"));
        }

        [Fact]
        public void M365PublicFolderConnectionMakesPublicFolders()
        {
            Assert.Equal("Connected to M365 Public Folder Successfully", host.CreateRequired_M365ConnPublicFldr(Server.Alice, Tenant, ClientId, "app-secret"));

            Assert.Equal("Folder created successfully", host.Check_createFolder(2, "Top\\Shared", "IPF.Note"));
            Assert.True(Directory.Exists(Server.Dir("PublicFoldersRoot", "Shared")));
        }
    }
}
