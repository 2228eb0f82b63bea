/*
 * Runs client against a real loopback TcpListener. Bytes from the peer must come out of
 * ConnMessage as whole lines, once each and in order, and sendMessage must reach the peer. A
 * refused connect must report false.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace rxpod_wpf.Tests
{
    public class ClientTests
    {
        [Fact]
        public void LinesArriveOnceInOrderAndSendsReachThePeer()
        {
            // Port 0 lets the OS pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                client link = new client("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                // ConnMessage may fire on another thread, so lines go into a BlockingCollection
                // that the test waits on with timeouts.
                BlockingCollection<string> lines = new BlockingCollection<string>();
                link.ConnMessage += lines.Add;
                Assert.True(link.connect());
                using (TcpClient peer = listener.AcceptTcpClient())
                {
                    NetworkStream stream = peer.GetStream();
                    byte[] data = Encoding.ASCII.GetBytes("MODE\nADDSCRIPT:12\r\npart");
                    stream.Write(data, 0, data.Length);
                    string line;
                    Assert.True(lines.TryTake(out line, 5000));
                    Assert.Equal("MODE", line);
                    Assert.True(lines.TryTake(out line, 5000));
                    // Lines are split on the newline alone, so the carriage return of the CRLF
                    // line stays in the text.
                    Assert.Equal("ADDSCRIPT:12\r", line);
                    // The trailing "part" has no newline, so it must not be delivered within 200
                    // ms.
                    Assert.False(lines.TryTake(out line, 200));

                    link.sendMessage("MODE:IDLE\n");
                    stream.ReadTimeout = 5000;
                    Assert.Equal("MODE:IDLE", new StreamReader(stream, Encoding.ASCII).ReadLine());
                    link.disconnect();
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ConnectWithNoListenerReturnsFalse()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Binding a listener and then stopping it gives a port that nothing listens on for the
            // moment, so the connect is refused.
            listener.Stop();
            client link = new client("127.0.0.1", port);
            Assert.False(link.connect());
            Assert.False(link.isConnected);
        }
    }
}
