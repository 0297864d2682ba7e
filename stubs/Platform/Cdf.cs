// Stand-in of the vendor platform's instrument framework (Agilent.Cdf.Api): a small SCPI parser with an
// error queue, the application SCPI engine, the generic, telnet and socket SCPI servers, and a plain
// stand-in of the VXI-11 server. Only what src/ calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.SignalSolution.Platform.Common;

namespace Agilent.Cdf.Api
{
    public enum ScpiStatusNumber
    {
        DataTypeError = -104,
        ParameterNotAllowed = -108,
        MissingParameter = -109,
        UndefinedHeader = -113,
        ExecutionError = -200,
        SettingsConflict = -221,
    }
}

namespace Agilent.Cdf.Api.ApplicationFramework
{
    public class InstrumentIdentification
    {
        public InstrumentIdentification(string manufacturer, string model, string serialNumber)
        {
            Manufacturer = manufacturer;
            Model = model;
            SerialNumber = serialNumber;
        }

        public string Manufacturer { get; private set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string Revision { get; set; }

        public override string ToString()
        {
            return string.Join(",", Manufacturer, Model, SerialNumber, Revision);
        }
    }

    /// <summary>
    /// The parser an application runs, answering *IDN? from the instrument identification.
    /// </summary>
    public class ApplicationScpiEngine : IDisposable
    {
        public ApplicationScpiEngine(InstrumentIdentification identification)
        {
            Identification = identification;
            ScpiParser = new ScpiParser();
            ScpiParser.AddCommand("*IDN?", args => Identification.ToString());
        }

        public InstrumentIdentification Identification { get; private set; }
        public ScpiParser ScpiParser { get; private set; }

        public void Dispose()
        {
        }
    }

    public abstract class InstrumentApplicationBase
    {
        public static ApplicationScpiEngine ApplicationScpiEngine { get; protected set; }
    }

    public abstract class HeadlessInstrumentApplication : InstrumentApplicationBase
    {
        /// <summary>
        /// Prints the banner and creates the application's SCPI engine.
        /// </summary>
        public static void CommonPreRunSetup(string appName, string url, string about,
            InstrumentIdentification identification, object splash)
        {
            Console.WriteLine("{0} ({1})", appName, url);
            Console.WriteLine(about);
            identification.Revision = appName;
            ApplicationScpiEngine = new ApplicationScpiEngine(identification);
        }
    }
}

namespace Agilent.Cdf.Api.UI.Scpi
{
    /// <summary>
    /// The SCPI error queue.
    /// </summary>
    public class StatusSystem
    {
        private readonly Queue<string> m_errors = new Queue<string>();

        public void PushError(int number, string text)
        {
            lock (m_errors)
            {
                m_errors.Enqueue(string.Format("{0},\"{1}\"", number, text));
            }
        }

        public string PopError()
        {
            lock (m_errors)
            {
                return m_errors.Count > 0 ? m_errors.Dequeue() : "0,\"No error\"";
            }
        }
    }

    public class ScpiTree
    {
        public ScpiTree()
        {
            StatusSystem = new StatusSystem();
        }

        public StatusSystem StatusSystem { get; private set; }
    }

    /// <summary>
    /// Parses program messages: commands separated by ';' or new lines, headers in their short or
    /// long form (the upper-case part of each node, or the whole node), comma-separated arguments.
    /// A handler returns its response text, or null for a command. Failures go to the error queue.
    /// </summary>
    public class ScpiParser
    {
        private static readonly Encoding s_latin1 = Encoding.GetEncoding(28591);
        private readonly List<KeyValuePair<string, Func<string[], string>>> m_commands =
            new List<KeyValuePair<string, Func<string[], string>>>();

        public ScpiParser()
        {
            Tree = new ScpiTree();
            AddCommand(":SYSTem:ERRor?", args => Tree.StatusSystem.PopError());
            AddCommand(":SYSTem:HELP:HEADers?", args => FormatBlock(s_latin1.GetBytes(
                string.Join("\n", m_commands.Select(c => c.Key)) + "\n")));
        }

        public ScpiTree Tree { get; private set; }

        public void AddCommand(string header, Func<string[], string> handler)
        {
            lock (m_commands)
            {
                m_commands.Add(new KeyValuePair<string, Func<string[], string>>(header, handler));
            }
        }

        /// <summary>
        /// Runs every command of the message; returns the responses joined by ';', or null when no
        /// command answered.
        /// </summary>
        public string Parse(string message)
        {
            List<string> responses = new List<string>();
            foreach (string command in message.Split(';', '\n'))
            {
                string text = command.Trim();
                if (text.Length == 0)
                    continue;

                int space = text.IndexOfAny(new[] { ' ', '\t' });
                string header = space < 0 ? text : text.Substring(0, space);
                string argText = space < 0 ? string.Empty : text.Substring(space + 1).Trim();
                Func<string[], string> handler;
                lock (m_commands)
                {
                    handler = m_commands.Where(c => Matches(c.Key, header)).Select(c => c.Value).FirstOrDefault();
                }
                if (handler == null)
                {
                    Tree.StatusSystem.PushError((int)ScpiStatusNumber.UndefinedHeader, "Undefined header");
                    continue;
                }

                string[] args = argText.Length == 0 ? new string[0]
                    : argText.Split(',').Select(a => a.Trim().Trim('"')).ToArray();
                try
                {
                    string response = handler(args);
                    if (response != null)
                        responses.Add(response);
                }
                catch (SignalSolutionMessage e)
                {
                    Tree.StatusSystem.PushError(e.Number, e.Message);
                }
                catch (Exception e)
                {
                    Tree.StatusSystem.PushError((int)ScpiStatusNumber.ExecutionError, "Execution error;" + e.Message);
                }
            }
            return responses.Count == 0 ? null : string.Join(";", responses);
        }

        /// <summary>
        /// IEEE 488.2 definite-length block: '#', the digit count, the byte count, the bytes.
        /// </summary>
        public static string FormatBlock(byte[] data)
        {
            string length = data.Length.ToString();
            return "#" + length.Length + length + s_latin1.GetString(data);
        }

        private static bool Matches(string pattern, string header)
        {
            if (pattern.EndsWith("?") != header.EndsWith("?"))
                return false;
            string[] nodes = pattern.TrimEnd('?').TrimStart(':').Split(':');
            string[] words = header.TrimEnd('?').TrimStart(':').Split(':');
            if (nodes.Length != words.Length)
                return false;
            for (int i = 0; i < nodes.Length; i++)
            {
                string shortForm = new string(nodes[i].TakeWhile(c => !char.IsLower(c)).ToArray());
                if (!string.Equals(words[i], nodes[i], StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(words[i], shortForm, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }

    public abstract class ScpiStream
    {
    }

    public class StreamLifetimeEventArgs : EventArgs
    {
        public ScpiStream Stream { get; set; }
    }

    /// <summary>
    /// A stream between a SCPI server and its parser; derived classes move the bytes.
    /// </summary>
    public abstract class CommonScpiStream : ScpiStream
    {
        protected CommonScpiStream(string name, StatusSystem statusSystem)
        {
        }

        public bool IsTerminated { get; private set; }

        protected abstract void WriteToStream(byte[] buffer, int offset, int count, bool sendEnd);

        protected abstract int ReadFromStream(byte[] buffer, int offset, int count);

        public virtual void Flush()
        {
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            WriteToStream(buffer, offset, count, false);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return ReadFromStream(buffer, offset, count);
        }

        public void TerminateParsing()
        {
            IsTerminated = true;
        }

        public void WriteNewLineEnd()
        {
            WriteToStream(new[] { (byte)'\n' }, 0, 1, true);
        }
    }
}

namespace Agilent.Cdf.Api.UI.Scpi.IO
{
    public class SessionId
    {
    }

    /// <summary>
    /// Parses the lines read from an input stream and writes each response, ended by a new line,
    /// to the output stream.
    /// </summary>
    public class GenericScpiServer : IDisposable
    {
        private static readonly Encoding s_latin1 = Encoding.GetEncoding(28591);
        private readonly ScpiParser m_parser;

        public GenericScpiServer(ScpiParser parser)
        {
            m_parser = parser;
        }

        public SessionId CreateConnection()
        {
            return new SessionId();
        }

        public string Parse(SessionId session, string message)
        {
            return m_parser.Parse(message) ?? string.Empty;
        }

        public void StartConnection(CommonScpiStream input, CommonScpiStream output)
        {
            Thread thread = new Thread(() =>
            {
                byte[] buffer = new byte[1024];
                StringBuilder line = new StringBuilder();
                int count;
                while (!input.IsTerminated && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    line.Append(s_latin1.GetString(buffer, 0, count));
                    string text = line.ToString();
                    int end = text.LastIndexOf('\n');
                    if (end < 0 || input.IsTerminated)
                        continue;
                    line.Remove(0, end + 1);
                    string response = m_parser.Parse(text.Substring(0, end));
                    if (response != null)
                    {
                        byte[] bytes = s_latin1.GetBytes(response + "\n");
                        output.Write(bytes, 0, bytes.Length);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Serves the parser to TCP clients on a port, one line per program message.
    /// </summary>
    public abstract class ScpiIoServer : IDisposable
    {
        private static readonly Encoding s_latin1 = Encoding.GetEncoding(28591);
        private readonly ScpiParser m_parser;
        private readonly string m_greeting;
        private readonly TcpListener m_listener;
        private readonly List<TcpClient> m_clients = new List<TcpClient>();

        protected ScpiIoServer(ScpiParser parser, int port, string greeting)
        {
            m_parser = parser;
            m_greeting = greeting;
            m_listener = new TcpListener(IPAddress.Any, port);
            m_listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_listener.AcceptTcpClient();
                    lock (m_clients)
                    {
                        m_clients.Add(client);
                    }
                    Thread thread = new Thread(() => Serve(client));
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    if (m_greeting != null)
                        Send(stream, m_greeting + "\r\n");
                    StreamReader reader = new StreamReader(stream, s_latin1);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string response = m_parser.Parse(line);
                        if (response != null)
                            Send(stream, response + "\n");
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static void Send(NetworkStream stream, string text)
        {
            byte[] bytes = s_latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            m_listener.Stop();
            lock (m_clients)
            {
                m_clients.ForEach(c => c.Close());
            }
        }
    }

    public class Telnet488Server : ScpiIoServer
    {
        public Telnet488Server(ScpiParser parser, string loginMessage, int port, int bytesToSend, bool forceFlush)
            : base(parser, port, loginMessage)
        {
        }
    }

    public class Socket488Server : ScpiIoServer
    {
        public Socket488Server(ScpiParser parser, int port, int bytesToSend, bool forceFlush)
            : base(parser, port, null)
        {
        }
    }
}

namespace Agilent.Cdf.Api.ApplicationFramework.Wp
{
    /// <summary>
    /// Plain stand-in of the VXI-11/SICL-LAN server: it serves nothing.
    /// </summary>
    public class Lan488Server : IDisposable
    {
        public Lan488Server(ScpiParser parser, string vxiDeviceName, int vxiDeviceUnit, string gpibDeviceName,
            int gpibDeviceUnit, short gpibAddress, short programNumber, short coreChannel, short abortChannel)
        {
        }

        public static void StartSiclLanServer()
        {
        }

        public static void StopSiclLanServer()
        {
            Console.WriteLine("VXI-11/SICL-LAN server stopped.");
        }

        public void Dispose()
        {
        }
    }
}
