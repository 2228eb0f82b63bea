/*
 * Keeps one TCP connection to a fixed numeric address and reads from it on a background thread.
 * Incoming ASCII text is split on newline, and ConnMessage is raised once per complete line.
 * sendMessage writes ASCII text on the same socket. The caller's thread and the reader share
 * isClosing and the socket: disconnect or a failed send sets the flag and closes the socket, which
 * ends the reader loop.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace rxpod_wpf
{
    class client
    {

        private NetworkStream clientStream;
        private IPEndPoint serverEndPoint;
        private TcpClient tcpClient = new TcpClient();
        private ASCIIEncoding encoder = new ASCIIEncoding();
        private bool isClosing = false;
        private Thread clientThread;


        public event ConnMessageEventHandler ConnMessage;

        public client(String address, int port)
        {
            // IPAddress.Parse accepts only a numeric address, not a host name, and throws
            // FormatException for anything else.
            serverEndPoint = new IPEndPoint(IPAddress.Parse(address), port);

        }

        /// <summary>
        /// Returns false instead of throwing when the connect or the stream setup fails.
        /// </summary>
        public bool connect()
        {
            try
            {
                tcpClient.Connect(serverEndPoint);
                clientStream = tcpClient.GetStream();

                if (clientThread != null && clientThread.IsAlive)
                {
                    disconnect();
                }

                // The reader thread receives the TcpClient as its argument and closes it when its
                // loop ends.
                clientThread = new Thread(new ParameterizedThreadStart(receiveMessage));
                clientThread.IsBackground = true;
                clientThread.Start(tcpClient);
            }
            catch
            {
                return false;
            }

            return true;

        }

        public bool isConnected
        {
            get
            {
                return tcpClient.Connected;
            }
        }
        public void disconnect()
        {

            this.isClosing = true;
            try
            {
                this.tcpClient.Close();
            }
            catch { }
        }

        public void sendMessage(String msg)
        {
            try
            {
                // The text is sent exactly as given, with no terminator added. Any failure marks
                // the client closing and closes the socket instead of throwing.
                byte[] localStreamData = encoder.GetBytes(msg);
                this.clientStream.Write(localStreamData, 0, localStreamData.Length);
                this.clientStream.Flush();
            }
            catch
            {
                this.isClosing = true;
                this.tcpClient.Close();
            }
        }

        private void receiveMessage(Object sender)
        {
            TcpClient localTcpClient = (TcpClient)sender;
            NetworkStream localClientStream = localTcpClient.GetStream();
            StringBuilder sbServerTxt = new StringBuilder();

            // With a one-byte buffer each Read returns at most one character, so a line ends
            // exactly at its newline. Bytes above 127 decode as '?'.
            byte[] localServerBuffer = new byte[1];

            // The loop also ends on a read error or when the peer closes the socket. Any partial
            // line left without a newline is then dropped.
            while (!isClosing)
            {
                int noOfBytesRead = 0;
                try
                {
                    //blocks until the server sends data
                    noOfBytesRead = localClientStream.Read(localServerBuffer, 0, 1);

                }
                catch
                {
                    //a socket error has occured
                    break;
                }


                if (noOfBytesRead > 0)
                {
                    String str = encoder.GetString(localServerBuffer, 0, 1);
                    // The newline is not included in the message, but a carriage return before it
                    // is kept. ConnMessage runs on this reader thread, so UI handlers must marshal
                    // to the dispatcher.
                    if (str == "\n")
                    {
                        if (ConnMessage != null)
                        {
                            ConnMessage(sbServerTxt.ToString());
                        }
                        sbServerTxt.Clear();
                    }
                    else
                    {
                        sbServerTxt.Append(str);
                    }
                    continue;
                }
                
                if (noOfBytesRead == 0)
                {
                    //the server has closed the connection
                    break;
                }

            }
            //clean up
            localTcpClient.Close();
        }

    }
}
