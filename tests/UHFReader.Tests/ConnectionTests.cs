/*
 * Checks rules of the connection itself. A reply carries the fd, CAN id and command of the call
 * that caused it. A call naming an id that was not opened, or made after closeNetPort, returns -1.
 * openNetPort returns -1 for a non-numeric address or for port 0 or 65536.
 */
using System.Text;
using Xunit;

namespace UHFReader.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void VersionComesBackThroughTheCallbackUntilTheConnectionCloses()
        {
            int fd = Sdk.Open(7, 9);
            Assert.Equal(0, r101l_api.getReaderVersion(fd, 9));
            Reply reply = Assert.Single(Sdk.Of(fd));
            Assert.Equal((fd, 9, (byte)1, 0), (reply.Fd, reply.CanId, reply.Cmd, reply.Err));
            Assert.StartsWith("R101L", Encoding.ASCII.GetString(reply.Data));

            Assert.Equal(-1, r101l_api.getReaderVersion(fd, 8));
            r101l_api.closeNetPort(fd);
            Assert.Equal(-1, r101l_api.getReaderVersion(fd, 9));
            // Still exactly one reply: the two refused calls added none.
            Assert.Single(Sdk.Of(fd));
        }

        [Theory]
        [InlineData("reader.local", 4001)]
        [InlineData("127.0.0.1", 0)]
        [InlineData("127.0.0.1", 65536)]
        public void OpenNetPortRefusesABadAddressOrPort(string ip, int port)
        {
            Assert.Equal(-1, r101l_api.openNetPort(ip, port, new[] { 1 }, 1));
        }
    }
}
