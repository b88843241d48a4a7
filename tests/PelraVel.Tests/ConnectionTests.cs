using Xunit;

namespace PelraVel.Tests
{
    public class ConnectionTests
    {
        readonly IPelraVel host = new StellarAppObject();

        public ConnectionTests() => Server.Reset();

        [Fact]
        public void AutodiscoverConnectsToPrimaryMailbox()
        {
            Assert.Equal("Connection created sucessfully", host.createRequiredconn_Mbox(1, 1, Server.Alice, "secret", "", Server.Bob));
        }
    }
}
