/*
 * Checks controller discovery over UDP on the loopback interface, with a local socket on port 8001
 * answering as a controller would. The socket receives the finder's query and answers with three
 * windows-1251 replies. The first FindControllers call sends the query, and the second is where
 * the replies are expected to be read into ControllersList. The replies test field splitting, a
 * name containing a space, the version prefix being dropped, a repeated serial being ignored and
 * an empty name.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using DradaRel;

namespace DradaRel.Tests
{
    public class BeckFinderTests
    {
        [Fact]
        public void FindControllers_ParsesReplyAndIgnoresRepeatedSerial()
        {
            // Code page 1251 is not built into .NET Core; without registering the provider
            // GetEncoding(1251) throws.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Encoding enc = Encoding.GetEncoding(1251);
            CBeckFinder finder = new CBeckFinder();
            UdpClient responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8001));
            // Receive throws after five seconds instead of hanging when no query arrives.
            responder.Client.ReceiveTimeout = 5000;
            try
            {
                finder.BroadcastAddress = "127.0.0.1";
                finder.Start();
                finder.FindControllers();

                // Receive fills this with the finder's own endpoint, so the replies go back to its
                // socket.
                IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                byte[] query = responder.Receive(ref from);
                Assert.Equal(new byte[] { 0x30, 0x20, 0x31, 0x20, 0x41 }, query);

                byte[] reply = enc.GetBytes("SN12345 1 10.0.0.7 255.255.255.0 10.0.0.1 Котёл 2\0IPC1V01.23\0\0");
                // Same serial as the first reply but with other values; the first entry must keep
                // its values, so the list stays at two.
                byte[] again = enc.GetBytes("SN12345 0 10.0.0.8 255.0.0.0 10.0.0.2 OTHER\0IPC1V09.99\0");
                byte[] unnamed = enc.GetBytes("SN67890 0 10.0.0.9 255.0.0.0 10.0.0.2 \0IPC1V02.00\0");
                responder.Send(reply, reply.Length, from);
                responder.Send(again, again.Length, from);
                responder.Send(unnamed, unnamed.Length, from);
                finder.FindControllers();

                Assert.Equal(2, finder.ControllersList.Count);
                CBeckInfo info = finder.ControllersList[0];
                Assert.Equal("SN12345", info.Serial);
                Assert.Equal("1", info.DHCP);
                Assert.Equal("10.0.0.7", info.IP);
                Assert.Equal("255.255.255.0", info.Netmask);
                Assert.Equal("10.0.0.1", info.Gateway);
                Assert.Equal("Котёл 2", info.Name);
                // The reply carries IPC1V01.23, and the leading IPC1 is dropped.
                Assert.Equal("V01.23", info.Rtos);
                Assert.Equal("", finder.ControllersList[1].Name);
                Assert.Equal("V02.00", finder.ControllersList[1].Rtos);
            }
            finally
            {
                // Stopping the finder and closing the socket frees port 8001 even when an
                // assertion fails.
                finder.Stop();
                responder.Close();
            }
        }
    }
}
