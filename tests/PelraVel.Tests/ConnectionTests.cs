using System.IO;
using Xunit;

namespace PelraVel.Tests
{
    public class ConnectionTests
    {
        readonly IPelraVel host = new StellarAppObject();

        public ConnectionTests() => Server.Reset();

        [Theory]
        [InlineData(1, 1, "MsgFolderRoot")]
        [InlineData(2, 1, "ArchiveMsgFolderRoot")]
        [InlineData(1, 2, "MsgFolderRoot")]
        [InlineData(2, 2, "ArchiveMsgFolderRoot")]
        public void MailboxConnectionBindsSourceRootAndDestination(int connectionTo, int conntype, string sourceRoot)
        {
            Assert.Equal("Connection created sucessfully", host.createRequiredconn_Mbox(connectionTo, conntype, Server.Alice, "secret", "localhost", Server.Bob));
            Assert.True(Directory.Exists(Server.Dir(Server.Alice, sourceRoot)));
            Assert.True(Directory.Exists(Server.Dir(Server.Bob, "MsgFolderRoot")));
        }

        [Theory]
        [InlineData(1, "")]
        [InlineData(2, "localhost")]
        public void MailboxConnectionWithoutDestinationActsOnSource(int conntype, string url)
        {
            Assert.Equal("Connection created sucessfully", host.createRequiredconn_Mbox(1, conntype, Server.Alice, "secret", url));
            host.Check_createFolder(1, "Top\\Mine", "IPF.Note");

            Assert.True(Directory.Exists(Server.Dir(Server.Alice, "MsgFolderRoot", "Mine")));
        }

        [Theory]
        [InlineData(1, "")]
        [InlineData(2, "localhost")]
        public void WrongPasswordReturnsUnauthorized(int conntype, string url)
        {
            Assert.Contains("(401) Unauthorized", host.createRequiredconn_Mbox(1, conntype, Server.Alice, "wrong", url, Server.Bob));
        }

        [Fact]
        public void UnknownExchangeHostIsNotResolved()
        {
            Assert.Contains("could not be resolved", host.createRequiredconn_Mbox(1, 2, Server.Alice, "secret", "nosuchhost.invalid", Server.Bob));
        }

        [Theory]
        [InlineData(1, "")]
        [InlineData(2, "localhost")]
        public void PublicFolderConnection(int conntype, string url)
        {
            Assert.Equal("Connection created sucessfully Public Folder", host.createRequiredconn_MboxPublicFldr(conntype, Server.Alice, "secret", url));
            Assert.True(Directory.Exists(Server.Dir("PublicFoldersRoot")));
        }

        [Fact]
        public void UnknownConnectionTypeIsRefused()
        {
            Assert.Equal("No Connection type responded Could not establish the connection to Exchange", host.createRequiredconn_Mbox(1, 3, Server.Alice, "secret", "", Server.Bob));
        }

        [Theory]
        [InlineData(1, "bob@pelravel.test", "MsgFolderRoot")]
        [InlineData(2, "PublicFoldersRoot", null)]
        [InlineData(3, "bob@pelravel.test", "ArchiveMsgFolderRoot")]
        public void CheckCreateFolderMakesPathOnceUnderItsRoot(int connType, string top, string root)
        {
            Assert.Equal("Connection created sucessfully", host.createRequiredconn_Mbox(1, 1, Server.Alice, "secret", "", Server.Bob));
            string[] folder = root == null ? new[] { top, "Projects", "2024" } : new[] { top, root, "Projects", "2024" };

            Assert.Equal("Folder created successfully", host.Check_createFolder(connType, "Top\\Projects\\2024", "IPF.Contact"));
            Assert.Equal("IPF.Contact", Server.FolderClass(folder));
            Assert.Equal("Folder Already present", host.Check_createFolder(connType, "Top\\Projects\\2024", "IPF.Contact"));
        }

        [Fact]
        public void CheckCreateFolderAfterDestroyExConnMakesNothing()
        {
            Assert.Equal("Connection created sucessfully", host.createRequiredconn_Mbox(1, 1, Server.Alice, "secret", "", Server.Bob));
            host.DestroyExConn();

            Assert.Equal("Folder not created", host.Check_createFolder(1, "Top\\Gone", "IPF.Note"));
            Assert.False(Directory.Exists(Server.Dir(Server.Bob, "MsgFolderRoot", "Gone")));
        }

        [Fact]
        public void ImportAfterDestroyM365ConnSavesNothing()
        {
            Assert.Equal("Connection created sucessfully", host.createRequiredconn_Mbox(1, 1, Server.Alice, "secret", "", Server.Bob));
            host.Check_createFolder(1, "Top\\Notes", "IPF.StickyNote");
            host.DestroyM365Conn();

            host.Ex_SaveNotes(1, "Top\\Notes", Server.Temp("note.xml", "<note><subject1>Kept?</subject1></note>"));

            Assert.Empty(Server.Items(Server.Bob, "MsgFolderRoot", "Notes"));
        }
    }
}
