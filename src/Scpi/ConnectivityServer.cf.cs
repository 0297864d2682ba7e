using System;
using System.Net;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.ApplicationFramework.Wp;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.Cdf.Api.UI.Scpi.IO;
using System.Threading;

namespace Agilent.SS.Host.Compact.Scpi
{
    /// <summary>
    /// ConnectivityServer provides three ways to communicate to the applicaton:
    ///    TelnetServer: TCP/IP communicaiton such as using telnet application
    ///    SocketServer : TCP/IP cmmunication
    ///    GenericServer: communicate via standard input/out streams.
    /// </summary>
    internal class ConnectivityServer
    {
        /// <summary>
        /// CDF starts the telnet, socket and LAN servers together; Generic wires in-memory streams
        /// for RPC; Network serves one request on a loopback socket.
        /// </summary>
        public enum ServerType { CDF, Generic, Network };

        private ServerType m_serverType;
        private EventWaitHandle m_streamEvents;
        private ScpiStream m_scpiStream;
        private ScpiStreamEx m_inputStream;
        private ScpiStreamEx m_outputStream;

        /// <summary>
        /// Lazily created without locking, so the first access must come from one thread or two
        /// instances can be built.
        /// </summary>
        private static ConnectivityServer s_instance = null;
        public static ConnectivityServer Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ConnectivityServer();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// GenericScpiServer returns a Generic Scpi Server instance
        /// </summary>
        public GenericScpiServer GenericServer { get; set; }

        /// <summary>
        /// TelnetServer returns a Telnet488Server instance
        /// </summary>
        public Telnet488Server TelnetServer { get; set; }

        /// <summary>
        /// SocketServer returns a Socket488Server instance
        /// </summary>
        public Socket488Server SocketServer { get; set; }

        /// <summary>
        /// LanServer returns a Lan488Server instance
        /// </summary>
        public IDisposable LanServer { get; set; }

        /// <summary>
        /// Start the running of various connectivity servers
        /// <param name="scpiParser">the scpiparser used for connectivity</param>
        /// </summary>
        public void StartServers(ScpiParser scpiParser, ServerType serverType)
        {
            m_serverType = serverType;

            // Any other value starts nothing, and StopAllServers has no case for Network.
            switch (m_serverType)
            {
                case ServerType.Network:
                    CreateNetworkServer(scpiParser);
                    break;

                case ServerType.Generic:
                    GenericServer = CreateGenericServer(scpiParser);
                    break;
                case ServerType.CDF:
                    TelnetServer = CreateTelnetServer(scpiParser);
                    SocketServer = CreateSocketServer(scpiParser);
                    LanServer = CreateLanServer(scpiParser);
                    Console.WriteLine("I/O Servers running, ready to parse.");
                    Console.WriteLine();
                    Console.WriteLine("To get started,");
                    Console.WriteLine("    1) connect to one of the running IO ports (ie. telnet localhost 5024)");
                    Console.WriteLine("    2) and send the command SYST:HELP:HEAD? to display the list of available commands");
                    break;
            }
        }

        /// <summary>
        /// CreateNetworkServer lauchs a "network" server.  This server creates
        /// a socket and lisents for a connection from another application.  Once connection is made,
        /// it sends a string to the scpiparser and receives response back.
        /// </summary>
        public void CreateNetworkServer(ScpiParser parser)
        {
            // Listens on loopback only, so only processes on the same device can connect.
            IPAddress serverAddress = IPAddress.Parse("127.0.0.1");

            System.Net.Sockets.TcpListener serverSocket = new System.Net.Sockets.TcpListener(serverAddress, 5000);
            Console.WriteLine("Listening...");
            serverSocket.Start();

            // Blocks until one client connects; only one command is read and answered before the
            // listener is stopped.
            System.Net.Sockets.TcpClient client = serverSocket.AcceptTcpClient();
            System.Net.Sockets.NetworkStream stream = client.GetStream();

            byte[] readBuffer = new byte[client.ReceiveBufferSize];
            // One Read may return part of a command; whatever arrived in this call is parsed as
            // the whole command.
            int bytesRead = stream.Read(readBuffer, 0, client.ReceiveBufferSize);
            string commandRead = System.Text.Encoding.ASCII.GetString(readBuffer, 0, bytesRead);
            Console.WriteLine("Received : " + commandRead);

            GenericScpiServer genericServer = new GenericScpiServer(parser);

            SessionId sessionId = genericServer.CreateConnection();
            string responseString = genericServer.Parse(sessionId, commandRead);
            Console.WriteLine("Sending back : " + responseString);
            byte[] writeBuffer = System.Text.Encoding.ASCII.GetBytes(responseString);
            stream.Write(writeBuffer, 0, writeBuffer.Length);

            client.Close();
            serverSocket.Stop();

            Console.WriteLine("Press any key to terminate network (socket) server...");
            // Blocks the caller until a line is entered on the console.
            Console.ReadLine();
        }

        /// <summary>
        /// Converts string into byte arrays.
        /// </summary>
        /// <param name="scpiCommand"></param>
        /// <returns></returns>
        private static byte[] Get8BitBytes(string scpiCommand)
        {
            // Each char is truncated to its low 8 bits, so characters above 255 lose their high
            // byte.
            byte[] buffer = new byte[scpiCommand.Length];

            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = (byte)scpiCommand[i];
            }
            return buffer;
        }

        /// <summary>
        /// When a stream is created, keep the reference to it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnStreamCreated(object sender, StreamLifetimeEventArgs e)
        {
            try
            {
                m_scpiStream = e.Stream;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        internal void StreamWrite(byte[] buf, int offset, int bufCount)
        {
            m_inputStream.Write(buf, offset, bufCount);
        }

        internal int StreamRead(byte[] outBuf, int offset, int numToRead)
        {
            return m_outputStream.Read(outBuf, offset, numToRead);
        }

        /// <summary>
        /// Polls both streams until the parser waits for input or output is ready, or timeOutMs
        /// passes without a signal; false means the timeout was hit.
        /// </summary>
        internal bool CheckParserStatus(int timeOutMs, out bool outWaitingForInput, out bool outDataAvailable)
        {
            bool isSuccessful = true;
            int delayMs = 0;

            outWaitingForInput = false;
            outDataAvailable = false;

            bool done = false;
            while (!done)
            {
                outWaitingForInput = m_inputStream.IsReaderWaiting();
                outDataAvailable = m_outputStream.IsDataAvailable();

                // Either condition ends the wait; outDataAvailable is only checked when the parser
                // is not waiting.
                done = (outWaitingForInput ? true : outDataAvailable);

                if (!done)
                {
                    if (delayMs < timeOutMs)
                    {
                        // Waits in slices of at most 100 ms so the streams are checked again
                        // often, e.g. timeOutMs 250 waits 100, 100, then 50.
                        int increment = (100 < (timeOutMs - delayMs)) ? 100 : (timeOutMs - delayMs);
                        bool signaled = m_streamEvents.WaitOne(increment, false);
                        // Only unsignaled waits count toward the timeout, so steady stream events
                        // can keep this loop going past timeOutMs.
                        if (!signaled)
                        {
                            delayMs += increment;
                        }
                    }
                    else
                    {
                        isSuccessful = false;
                        done = true;
                    }
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// A "generic" server is where we create an input and output stream and give it to the CDF 
        /// Generic scpi server "GenericScpiServer".  
        /// Once this is done, we can call   genericServer.StartConnection(inputStream, outputStream);
        /// to initiate the parser and start parsing.
        /// </summary>
        /// <param name="parser"></param>
        public GenericScpiServer CreateGenericServer(ScpiParser parser)
        {
            System.Console.WriteLine("   Creating input stream: buffer size={0}", 1000);

            // Input carries commands toward the parser; the RPC side writes into it through
            // StreamWrite.
            m_inputStream = new ScpiStreamEx(parser, "IN",
                1000);
            System.Console.WriteLine("   Creating output stream: buffer size={0}, response timeout={1} ms",
                5000,
                1000);
            // Output carries parser responses; the RPC side reads them back through StreamRead.
            m_outputStream = new ScpiStreamEx(parser, "OUT",
                5000,
                1000);

            // Both events set the same auto-reset handle that CheckParserStatus waits on, so they
            // must be hooked before parsing starts.
            m_inputStream.OnReaderPending += new ScpiStreamEx.ScpiStreamExEvent(InformScpiStreamEvent);
            m_outputStream.OnOutputAvailable += new ScpiStreamEx.ScpiStreamExEvent(InformScpiStreamEvent);

            System.Console.WriteLine("   Creating Generic SCPI server");
            GenericScpiServer server = new GenericScpiServer(parser);

            System.Console.WriteLine("   Start parsing with Generic SCPI server");
            server.StartConnection(m_inputStream, m_outputStream);

            return server;
        }

        /// <summary>
        /// Create a telnet ScpiIoServer instance.  Allowing instruments to get
        /// connected via socket, such as using a "telnet" command
        /// e.g., telnet localhost <port>
        /// </summary>
        /// <returns>A Telnet488Server instance</returns>
        public Telnet488Server CreateTelnetServer(ScpiParser parser)
        {
            string telnetLoginMsg = "Welcome to the SCPI instrument '" + Dns.GetHostName() + "'!";
            // The socket server uses the next port up, so both ports must be free.
            int telnetPort = CapeTownCommandLineArgs.TelnetPort;
            // Passed to the telnet server as its send size; the socket server passes a larger
            // value.
            int numOfTotalBytesToSend = 1024;
            bool isForceFlush = false;
            Telnet488Server server = new Telnet488Server(parser, telnetLoginMsg, telnetPort,
                numOfTotalBytesToSend, isForceFlush);

            Console.WriteLine("Telnet server started.  Port = {0}", telnetPort);

            return server;
        }

        /// <summary>
        /// Create a Socket ScpiIoServer instance.   Allowing instruments to get
        /// connected via a "socket" such as using a simple TCP comm program.
        /// </summary>
        /// <returns>A Socket488Server instance</returns>
        public Socket488Server CreateSocketServer(ScpiParser parser)
        {
            // Always one above the telnet port.
            int socketPort = CapeTownCommandLineArgs.TelnetPort + 1;
            int numOfTotalBytesToSend = 0xCC00;
            bool isForceFlush = false;
            Socket488Server server = new Socket488Server(parser, socketPort, numOfTotalBytesToSend, isForceFlush);
            Console.WriteLine("Socket server started.  Port = {0}", socketPort);

            return server;
        }

        /// <summary>
        /// Create a Lan (VXI-11/SICL-LAN) ScpiIoServer instance and start it.   Allowing instruments to get
        /// connected via the standard VXI-11/SICL-LAN instrument driver
        /// </summary>
        /// <returns>A Sicl488Server instance</returns>
        public IDisposable CreateLanServer(ScpiParser scpiParser)
        {
            string vxiDeviceName = "inst0";
            int vxiDeviceUnit = 8;
            string gpibDeviceName = "gpib0";
            int gpibDeviceUnit = 7;
            short gpibAddr = 19;
            short progNum = 0x1000;
            short coreChan = 0x2000;
            short abortChan = 2;


            try
            {
                Lan488Server server = new Lan488Server(scpiParser, vxiDeviceName, vxiDeviceUnit,
                    gpibDeviceName, gpibDeviceUnit, gpibAddr, progNum, coreChan, abortChan);
                // Started after the server object exists; the returned disposer stops it first and
                // then disposes the server.
                Lan488Server.StartSiclLanServer();
                Console.WriteLine("VXI-11/SICL-LAN server started. Instrument ({0}), unit {1}. GPIB ({2}) unit {3}, address {4}. ",
                    vxiDeviceName, vxiDeviceUnit, gpibDeviceName, gpibDeviceUnit, gpibAddr);

                return new Disposer(() =>
                {
                    Lan488Server.StopSiclLanServer();
                    server.Dispose();
                });

            }
            catch (ArgumentOutOfRangeException ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine();
            }
            return null;
        }

        /// <summary>
        /// Stops the servers created:
        ///     GenericServer
        ///     TelnetServer
        ///     SocketServer
        ///     LanServer
        /// </summary>
        public void StopAllServers()
        {
            // Null-tolerant, so servers that failed to start or were never created can be skipped.
            Action<IDisposable> terminateServer = (IDisposable server) =>
            {
                if (server != null) server.Dispose();
            };

            switch (m_serverType)
            {

                case ServerType.Generic:
                    if ((m_inputStream != null))
                    {
                        // Send the termination message to the parser and stop it.
                        m_inputStream.TerminateParsing();

                        // Send an end on the newline to flush/terminate the input stream
                        m_inputStream.WriteNewLineEnd();
                    }
                    terminateServer(GenericServer);
                    break;
                case ServerType.CDF:
                    terminateServer(TelnetServer);
                    terminateServer(SocketServer);
                    // Disposing runs StopSiclLanServer and then disposes the Lan488Server.
                    terminateServer(LanServer);       // Dispose of "Lan488Server".
                    break;
            }
        }

        void InformScpiStreamEvent()
        {
            m_streamEvents.Set();
        }

        // Prevent instantiation from external
        private ConnectivityServer()
        {
            // Auto-reset, so each Set wakes at most one CheckParserStatus wait.
            m_streamEvents = new EventWaitHandle(false, EventResetMode.AutoReset);
        }
    }
}
