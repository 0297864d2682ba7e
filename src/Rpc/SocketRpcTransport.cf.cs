/*
 * A TCP transport that runs in one of two modes, chosen by the constructor. In server mode it
 * listens on a port and takes a single client through ServerAccept. In client mode ClientOpen
 * connects to a given address. Both modes share m_client and m_clientStream, and Read, Write and
 * Flush work only while that stream is set. Socket failures come back as false or zero counts
 * rather than exceptions. Abort is meant to be called from another thread to end a ServerAccept
 * that is waiting.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Agilent.SS.Host.Compact.Rpc
{
    internal class SocketRpcTransport : IRpcTransport, IDisposable
    {
        /// <summary>
        /// Sets how often ServerAccept polls, so an Abort takes effect within about half a second.
        /// </summary>
        const int IO_POLL_ABORT_WAIT_MS = 500;        // Poll timeout for Aborting calls

        /// <summary>
        /// Null marks server mode; ClientOpen does nothing unless an address was given.
        /// </summary>
        string m_ip;
        /// <summary>
        /// In client mode this is the remote port. In server mode it is the port the listener
        /// actually bound, which GetConnectionId returns.
        /// </summary>
        int m_port;
        /// <summary>
        /// Null means no connection. ServerAccept and ClientOpen only create a connection while
        /// this is null, so ClientClose must run before the next accept or connect.
        /// </summary>
        TcpClient m_client;
        NetworkStream m_clientStream;
        /// <summary>
        /// Present only in server mode, and set to null by ServerClose.
        /// </summary>
        TcpListener m_gateway;
        bool m_isDisposed;
        /// <summary>
        /// Abort sets this flag and nothing shown clears it. Once it is set, every later
        /// ServerAccept returns false at once.
        /// </summary>
        bool m_abort;

        /// <summary>
        /// Listening starts here, so clients can connect and wait in the backlog before
        /// ServerAccept runs. Pending then reports them.
        /// </summary>
        public SocketRpcTransport(int port)
        {
            m_ip = null;
            // The listener binds to the host's first IPv4 address, not to every interface.
            IPAddress ipAddress = GetIPAddress();
            m_gateway = new TcpListener(ipAddress, port);
            m_gateway.Start();

            // The port we hand back to the client is the local port we are bound to, not
            // the initial port number, which if zero is ignored.
            m_port = ((IPEndPoint) m_gateway.LocalEndpoint).Port;
        }

        public SocketRpcTransport(string ip, int port)
        {
            m_ip = ip;
            m_port = port;
        }

        /// <summary>
        /// Passes false, so the finalizer closes no sockets and only marks the object disposed.
        /// </summary>
        ~SocketRpcTransport()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated calls harmless. The client closes before the listener.
        /// </summary>
        protected void Dispose(bool fromDisposeFunc)
        {
            if (!m_isDisposed)
            {
                if (fromDisposeFunc)
                {
                    ClientClose();
                    ServerClose();
                }

                m_isDisposed = true;
            }
        }

        /// <summary>
        /// Returns false in server mode, when a connection already exists, or when Connect throws a
        /// SocketException.
        /// </summary>
        public bool ClientOpen()
        {
            bool retVal = false;

            if (m_ip != null)
            {
                if (m_client == null)
                {
                    try
                    {
                        m_client = new TcpClient();
                        m_client.Connect(m_ip, m_port);
                        m_clientStream = m_client.GetStream();
                        retVal = true;
                    }
                    catch (SocketException) { }
                }
            }

            return retVal;
        }

        /// <summary>
        /// The listener is left running, so a server can accept a new client after this.
        /// </summary>
        public bool ClientClose()
        {
            bool retVal = false;

            if (m_client != null)
            {
                m_client.Close();
                m_client = null;
                m_clientStream = null;
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Blocks and polls until a client connects or Abort is called. Each pass checks Pending
        /// before the abort flag, so a client already waiting is still accepted. For example, if
        /// Abort is set during a sleep and a connection is queued, the next pass accepts it and
        /// returns true.
        /// </summary>
        public bool ServerAccept()
        {
            bool retVal = false;

            // Server
            if (m_gateway != null)
            {
                // Client isn't already open
                if (m_client == null)
                {
                    // Not yet aborted
                    if (!m_abort)
                    {
                        bool pendingClient = false;

                        while (!pendingClient)
                        {
                            if (m_gateway.Pending())
                            {
                                m_client = m_gateway.AcceptTcpClient();
                                m_clientStream = m_client.GetStream();
                                pendingClient = true;
                            }
                            else
                            {
                                if (m_abort)
                                {
                                    pendingClient = true;
                                }
                                else
                                {
                                    // We have to stay in this loop (rather than abort immediately)
                                    // because we may/must accept incoming connect attempts before shutting down
                                    Thread.Sleep(IO_POLL_ABORT_WAIT_MS);
                                }
                            }
                        }

                        // Still null only when the loop ended because of an abort.
                        retVal = m_client == null ? false : true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Walks the DNS entries for the local host name and picks the first IPv4 address. Loopback
        /// is the fallback when there is none, for example when only IPv6 addresses come back.
        /// </summary>
        private IPAddress GetIPAddress()
        {
            IPAddress ipAddress = IPAddress.Parse("127.0.0.1"); // means "localhost"

            // Get host name
            IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress address in ipHostInfo.AddressList)
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipAddress = address;
                    break;
                }
            }

            return ipAddress;
        }

        /// <summary>
        /// Stops accepting new clients but leaves an open client connection as it is.
        /// </summary>
        public bool ServerClose()
        {
            bool retVal = false;

            if (m_gateway != null)
            {
                m_gateway.Stop();
                m_gateway = null;
                retVal = true;
            }

            return retVal;
        }

        public int GetOptimalBufferSize()
        {
            return 1450;
        }

        /// <summary>
        /// In server mode this differs from the constructor argument when that argument was zero.
        /// </summary>
        public int GetConnectionId()
        {
            return m_port;
        }

        /// <summary>
        /// Sends bufCount bytes from index zero in one call. The result is all or nothing:
        /// bytesWritten is either bufCount or zero.
        /// </summary>
        public bool Write(byte[] buf, int bufCount, out int bytesWritten)
        {
            bool retVal = false;

            if (m_clientStream != null)
            {
                try
                {
                    m_clientStream.Write(buf, 0, bufCount);
                    bytesWritten = bufCount;
                    retVal = true;
                }
                catch // Handle when client closes socket out from underneath us
                {
                    bytesWritten = 0;
                    retVal = false;
                }
            }
            else
            {
                bytesWritten = 0;
            }

            return retVal;
        }
 
        /// <summary>
        /// Buffer.BlockCopy counts offset and length in bytes, not elements. For an int[] buffer, a
        /// bufOffset of 4 starts at the second int.
        /// </summary>
        public bool Write(System.Array buf, int bufOffset, int bufCount, out int bytesWritten)
        {
            bool retVal = false;

            if (m_clientStream != null)
            {
                try
                {
                    var convBuf = new byte[bufCount];
                    // Buffer copy is odd, argument order is: source array, index, destination array, index, count
                    Buffer.BlockCopy(buf, bufOffset, convBuf, 0, bufCount);
                    m_clientStream.Write(convBuf, 0, bufCount);
                    bytesWritten = bufCount;
                    retVal = true;
                }
                catch // Handle when client closes socket out from underneath us
                {
                    bytesWritten = 0;
                    retVal = false;
                }
            }
            else
            {
                bytesWritten = 0;
            }

            return retVal;

        }

        /// <summary>
        /// Stream.Read may return fewer bytes than numToRead. A zero result means the peer closed
        /// the connection, and this method then reports false.
        /// </summary>
        public bool Read(byte[] buf, int bufOffset, int numToRead, out int bytesRead)
        {
            bool retVal = false;

            if (m_clientStream != null)
            {
                try
                {
                    bytesRead = m_clientStream.Read(buf, bufOffset, numToRead);
                    retVal = bytesRead > 0 ? true : false;
                }
                catch // Handle when client closes socket out from underneath us
                {
                    bytesRead = 0;
                    retVal = false;
                }
            }
            else
            {
                bytesRead = 0;
            }

            return retVal;
        }

        /// <summary>
        /// Reads into a temporary byte array first, then copies the bytes into buf starting at the
        /// byte offset bufOffset.
        /// </summary>
        public bool Read(Array buf, int bufOffset, int numToRead, out int bytesRead)
        {
            bool retVal = false;

            if (m_clientStream != null)
            {
                try
                {
                    var convBuf = new byte[numToRead];
                    bytesRead = m_clientStream.Read(convBuf, 0, numToRead);
                    // Buffer copy is odd, argument order is: source array, index, destination array, index, count
                    Buffer.BlockCopy(convBuf, 0, buf, bufOffset, bytesRead);
                    retVal = bytesRead > 0 ? true : false;
                }
                catch
                {
                    bytesRead = 0;
                    retVal = false;
                }
            }
            else
            {
                bytesRead = 0;
            }

            return retVal;
        }

        public bool Flush()
        {
            bool retVal = false;

            if (m_clientStream != null)
            {
                try
                {
                    m_clientStream.Flush();
                    retVal = true;
                }
                catch // Flush when client closes socket out from underneath us (writing to pipe?)
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Only sets the flag. Nothing is closed and no Read is interrupted; only ServerAccept
        /// checks it.
        /// </summary>
        public bool Abort()
        {
            m_abort = true;
            return true;
        }

        /// <summary>
        /// Returns an empty string unless this is in server mode with an accepted client.
        /// </summary>
        public string GetClientIPAddress()
        {
            string data = "";

            if ((m_client != null) && (m_gateway != null))
            {
                data = ((IPEndPoint)m_client.Client.RemoteEndPoint).Address.ToString();
            }
            return data;
        }
    }
}
