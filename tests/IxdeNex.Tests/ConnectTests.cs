using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using PlcSimulator;

namespace IxdeNex.Tests
{
    public class ConnectTests
    {
        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void IpAddressThatDoesNotParse_Throws(string kind)
        {
            // "plc-01" is a host name, not an IP literal. Every kind must reject it in its
            // constructor with IpAddressError.
            CommunicationException ex = Assert.Throws<CommunicationException>(() => Communicators.Create(kind, "plc-01", 102));
            Assert.Equal(CommunicationErrorType.IpAddressError, ex.ErrorType);
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void Dispose_WithoutConnect_DoesNotThrow(string kind)
        {
            // Dispose must not throw when no connection was ever opened.
            Communicators.Create(kind, "127.0.0.1", 102).Dispose();
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void Connect_NothingListening_ReturnsFalse(string kind)
        {
            // The OS picks a free port, and the listener is stopped at once, so nothing listens
            // there and Connect is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using BaseCommunicator communicator = Communicators.Create(kind, "127.0.0.1", port);
            Assert.False(communicator.Connect());
        }

        [Theory]
        [MemberData(nameof(Communicators.All), MemberType = typeof(Communicators))]
        public void Connect_ToPlcSimulator_IsConnected_ConnectAgainClosesThePrevious_DisconnectStays(string kind)
        {
            using PlcServer server = new PlcServer(0);
            using BaseCommunicator communicator = Communicators.Create(kind, "127.0.0.1", server.Port);
            Assert.True(communicator.Connect());
            Thread.Sleep(300);
            Assert.True(communicator.IsConnected);
            Assert.True(communicator.Connect());
            Thread.Sleep(300);
            // Only the client end of a connection has the server port as its remote port. Exactly
            // one such established connection means the second Connect closed the first socket.
            Assert.Single(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == server.Port && c.State == TcpState.Established);
            communicator.Disconnect();
            Thread.Sleep(300);
            Assert.False(communicator.IsConnected);
        }
    }
}
