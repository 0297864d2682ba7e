// Stand-in of the instrument firmware (the far side of the RPC link), not the real firmware.
// Tests drive this class; Firmware.exe wraps it with commands typed on stdin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Agilent.SS.Host.Compact.Rpc;

namespace Firmware
{
    /// <summary>
    /// A message the host reported with FirmwareAsynch.ReportMessage.
    /// </summary>
    public class ReportedMessage
    {
        public ReportedMessage(int severity, int number, string text)
        {
            Severity = severity;
            Number = number;
            Text = text;
        }

        public int Severity { get; }
        public int Number { get; }
        public string Text { get; }
    }

    /// <summary>
    /// A service the host's core listed.
    /// </summary>
    public class HostService
    {
        public HostService(string name, int revision, int port)
        {
            Name = name;
            Revision = revision;
            Port = port;
        }

        public string Name { get; }
        public int Revision { get; }
        public int Port { get; }
    }

    /// <summary>
    /// The firmware side of the link: connects to the host's core, opens clients to the host's
    /// services, serves FirmwareHost and FirmwareAsynch, and answers from its own state.
    /// </summary>
    public class FirmwareStandIn : IDisposable
    {
        public const int DefaultCorePort = 5976;
        public const int FirmwareHostRevision = 20190503;
        public const int FirmwareAsynchRevision = 20110331;
        public const string Usage = "usage: scpi TEXT | app ID on|off | summary [full] | save | recall | preset | aux N | compat 0|1"
            + " | dtstate ID N | release | boardinfo HWID PARTNUM SERIAL REV NAME OFREV FLAGS EXTRA | freq HZ | flow on|off"
            + " | feldspar HEX | clearphase | quit";

        private readonly TextWriter m_output;
        private readonly object m_callLock = new object();
        private readonly object m_stateLock = new object();
        private readonly List<string> m_hostCalls = new List<string>();
        private readonly List<ReportedMessage> m_messages = new List<ReportedMessage>();
        private readonly List<KeyValuePair<string, int>> m_licenses = new List<KeyValuePair<string, int>>();
        private readonly List<HostService> m_services = new List<HostService>();
        private readonly StandInFileSystem m_files;
        private int m_licenseIndex;
        private double m_carrierFrequency;
        private string m_payload;
        private MemoryStream m_stateChunks = new MemoryStream();
        private byte[] m_savedState = new byte[0];
        private CoreRpcClient m_core;
        private ScpiRpcClient m_scpi;
        private CommandRpcClient m_command;
        private CommandDirectHwRpcClient m_directHw;
        private StandInRpcServer[] m_servers = new StandInRpcServer[0];
        private Thread[] m_serverThreads = new Thread[0];

        /// <param name="output">Where the services, the host's calls and ConnectClient results are printed.</param>
        public FirmwareStandIn(TextWriter output)
        {
            m_output = output ?? TextWriter.Null;
            m_files = new StandInFileSystem(() => RootFolder);
            HostAddress = Dns.GetHostName();
            CorePort = DefaultCorePort;
            RootFolder = Directory.GetCurrentDirectory();
            Model = "SG0000A";
            SerialNumber = "MY00000001";
        }

        /// <summary>
        /// Host name or IPv4 address; a name is resolved to its first IPv4 address.
        /// </summary>
        public string HostAddress { get; set; }
        public int CorePort { get; set; }
        public string RootFolder { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }

        public bool IsConnected { get; private set; }
        public int FirmwareHostPort { get; private set; }
        public int FirmwareAsynchPort { get; private set; }

        public IList<HostService> Services
        {
            get { lock (m_stateLock) { return m_services.ToArray(); } }
        }

        /// <summary>
        /// The lines printed about the host's calls ("host> ..."), in order.
        /// </summary>
        public IList<string> HostCalls
        {
            get { lock (m_hostCalls) { return m_hostCalls.ToArray(); } }
        }

        public IList<ReportedMessage> Messages
        {
            get { lock (m_stateLock) { return m_messages.ToArray(); } }
        }

        /// <summary>
        /// The state the host last saved with SaveStateData (empty when none).
        /// </summary>
        public byte[] SavedState
        {
            get { lock (m_stateLock) { return (byte[])m_savedState.Clone(); } }
        }

        /// <summary>
        /// The frequency last given with the freq command.
        /// </summary>
        public double CarrierFrequency
        {
            get { lock (m_stateLock) { return m_carrierFrequency; } }
        }

        /// <summary>
        /// The payload file the host last set with HwSetPayload, or null.
        /// </summary>
        public string Payload
        {
            get { lock (m_stateLock) { return m_payload; } }
            internal set { lock (m_stateLock) { m_payload = value; } }
        }

        /// <summary>
        /// Adds a licence that IterateNextLicense hands to the host, and the date
        /// GetLicenseSubscriptionDate answers for it (e.g. 20180315, or 0).
        /// </summary>
        public void AddLicense(string name, int subscriptionDate)
        {
            lock (m_stateLock)
            {
                m_licenses.Add(new KeyValuePair<string, int>(name, subscriptionDate));
            }
        }

        /// <summary>
        /// Waits until a line of HostCalls from startIndex on contains text; false after timeoutMs.
        /// </summary>
        public bool WaitForHostCall(string text, int timeoutMs, int startIndex = 0)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (m_hostCalls)
            {
                for (int i = Math.Max(0, startIndex); ; i++)
                {
                    while (i >= m_hostCalls.Count)
                    {
                        int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                        if (left <= 0 || !Monitor.Wait(m_hostCalls, left))
                        {
                            return false;
                        }
                    }
                    if (m_hostCalls[i].Contains(text))
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Lists the host's services, opens clients to SCPI, Command and CommandDirectHw, starts
        /// FirmwareHost and FirmwareAsynch and has the host connect to them, then calls
        /// ServiceStateChange(true), which returns once the host has booted.
        /// </summary>
        public bool Connect()
        {
            lock (m_callLock)
            {
                string address = ResolveAddress(HostAddress);
                m_core = Open(new CoreRpcClient(new SocketRpcTransport(address, CorePort)));
                int[] count = new int[1];
                if (m_core == null || !m_core.GetServiceCount(count))
                {
                    Print("cannot reach the host's core service at " + address + ":" + CorePort);
                    CloseLinks();
                    return false;
                }
                bool ok = true;
                lock (m_stateLock)
                {
                    m_services.Clear();
                }
                for (int i = 0; i < count[0]; i++)
                {
                    byte[] name = new byte[64];
                    int[] revision = new int[1];
                    int[] port = new int[1];
                    ok &= m_core.GetServiceData(i, name, revision, port);
                    HostService service = new HostService(Encoding.UTF8.GetString(name).TrimEnd('\0'), revision[0], port[0]);
                    lock (m_stateLock)
                    {
                        m_services.Add(service);
                    }
                    Print(string.Format("service {0} rev={1} port={2}", service.Name, service.Revision, service.Port));
                }
                m_scpi = Open(new ScpiRpcClient(new SocketRpcTransport(address, ServicePort("SCPI"))));
                m_command = Open(new CommandRpcClient(new SocketRpcTransport(address, ServicePort("Command"))));
                m_directHw = Open(new CommandDirectHwRpcClient(new SocketRpcTransport(address, ServicePort("CommandDirectHw"))));
                ok &= m_scpi != null && m_command != null && m_directHw != null;

                StartServers();
                int clientRevision;
                ok &= ConnectClient("FirmwareHost", FirmwareHostRevision, FirmwareHostPort, out clientRevision);
                ok &= ConnectClient("FirmwareAsynch", FirmwareAsynchRevision, FirmwareAsynchPort, out clientRevision);
                bool booted = m_core.ServiceStateChange(true);
                Print("ServiceStateChange(true) returned ok=" + booted + (booted ? ": host booted" : ""));
                IsConnected = ok && booted;
                return IsConnected;
            }
        }

        /// <summary>
        /// Starts serving FirmwareHost and FirmwareAsynch on FirmwareHostPort and FirmwareAsynchPort,
        /// at the first IPv4 address of this machine's host name.
        /// </summary>
        public void StartServers()
        {
            SocketRpcTransport hostTransport = new SocketRpcTransport(0);
            SocketRpcTransport asynchTransport = new SocketRpcTransport(0);
            FirmwareHostPort = hostTransport.GetConnectionId();
            FirmwareAsynchPort = asynchTransport.GetConnectionId();
            m_servers = new StandInRpcServer[]
            {
                new FirmwareHostRpcServer(this, m_files, hostTransport),
                new FirmwareAsynchRpcServer(this, asynchTransport),
            };
            m_serverThreads = m_servers.Select(StartServer).ToArray();
        }

        /// <summary>
        /// Asks the host's core to connect its client of service name to port; true only when the
        /// host reports success (it refuses a revision other than its client's own).
        /// </summary>
        public bool ConnectClient(string name, int revision, int port, out int clientRevision)
        {
            lock (m_callLock)
            {
                bool[] success = new bool[1];
                int[] rev = new int[1];
                bool ok = m_core != null && m_core.ConnectClient(Utf8(name), revision, port, success, rev);
                clientRevision = rev[0];
                Print(string.Format("ConnectClient {0} rev={1} port={2} -> ok={3} success={4} clientRev={5}", name, revision, port, ok, success[0], rev[0]));
                return ok && success[0];
            }
        }

        /// <summary>
        /// Runs one typed command and answers the text about what came back, or a usage line.
        /// </summary>
        public string Execute(string line)
        {
            string text = (line ?? "").Trim();
            string[] w = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                return "";
            }
            string rest = text.Substring(w[0].Length).Trim();
            int n;
            int[] k = new int[4];
            bool on;
            double hz;
            byte[] hex;
            lock (m_callLock)
            {
                if (!IsConnected)
                {
                    return "not connected";
                }
                switch (w[0].ToLowerInvariant())
                {
                    case "scpi":
                        return rest.Length > 0 ? Scpi(rest) : "usage: scpi TEXT";
                    case "app":
                        return w.Length >= 3 && OnOff(w[w.Length - 1], out on)
                            ? Returned("SetApplicationState", m_command.SetApplicationState(Utf8(string.Join(" ", w.Skip(1).Take(w.Length - 2))), on))
                            : "usage: app ID on|off";
                    case "summary":
                        return w.Length == 1 || (w.Length == 2 && w[1] == "full") ? Summary(w.Length == 2) : "usage: summary [full]";
                    case "save":
                        return Save();
                    case "recall":
                        return Recall();
                    case "preset":
                        return Returned("PresetState", m_command.PresetState());
                    case "aux":
                        return w.Length == 2 && Int(w[1], out n) ? Returned("SetAuxOperatingMode", m_command.SetAuxOperatingMode(n)) : "usage: aux N";
                    case "compat":
                        return w.Length == 2 && (w[1] == "0" || w[1] == "1")
                            ? Returned("SetCompatibilityMode", m_command.SetCompatibilityMode(w[1] == "1" ? 1 : 0)) : "usage: compat 0|1";
                    case "dtstate":
                        return w.Length == 3 && Int(w[2], out n)
                            ? Returned("SetDataTransformerState", m_command.SetDataTransformerState(Utf8(w[1]), n)) : "usage: dtstate ID N";
                    case "release":
                        return Returned("SystemResourcesRelease", m_command.SystemResourcesRelease());
                    case "boardinfo":
                        return w.Length == 9 && Int(w[1], out k[0]) && Int(w[6], out k[1]) && Int(w[7], out k[2]) && Int(w[8], out k[3])
                            ? Returned("SystemSetRTBoardInfo", m_command.SystemSetRTBoardInfo(k[0], Utf8(w[2]), Utf8(w[3]), Utf8(w[4]), Utf8(w[5]), k[1], k[2], k[3]))
                            : "usage: boardinfo HWID PARTNUM SERIAL REV NAME OFREV FLAGS EXTRA";
                    case "freq":
                        if (w.Length != 2 || !double.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out hz))
                        {
                            return "usage: freq HZ";
                        }
                        lock (m_stateLock)
                        {
                            m_carrierFrequency = hz;
                        }
                        return Returned("SystemCarrierFrequencyChanged", m_command.SystemCarrierFrequencyChanged(hz));
                    case "flow":
                        return w.Length == 2 && OnOff(w[1], out on)
                            ? Returned("SetDataTransformerDataFlowEnable", m_directHw.SetDataTransformerDataFlowEnable(on)) : "usage: flow on|off";
                    case "feldspar":
                        return (hex = ParseHex(rest.Replace(" ", ""))) != null
                            ? Returned("SetDataTransformerFeldsparSetup", m_directHw.SetDataTransformerFeldsparSetup(hex)) : "usage: feldspar HEX";
                    case "clearphase":
                        return Returned("ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation", m_directHw.ClearDataTransformerFeldsparFreqOffsetPhaseAccumulation());
                    case "quit":
                        return Quit();
                }
                return Usage;
            }
        }

        /// <summary>
        /// Quits while the core link is open (a host left alone would wait for the firmware to
        /// connect again).
        /// </summary>
        public void Dispose()
        {
            lock (m_callLock)
            {
                Quit();
            }
        }

        internal void HostCall(string text)
        {
            string line = "host> " + text;
            lock (m_hostCalls)
            {
                m_hostCalls.Add(line);
                Monitor.PulseAll(m_hostCalls);
            }
            Print(line);
        }

        internal void AddMessage(ReportedMessage message)
        {
            lock (m_stateLock)
            {
                m_messages.Add(message);
            }
        }

        internal void ResetLicenseIteration()
        {
            lock (m_stateLock)
            {
                m_licenseIndex = 0;
            }
        }

        /// <summary>
        /// The next licence name, or null at the end.
        /// </summary>
        internal string NextLicense()
        {
            lock (m_stateLock)
            {
                return m_licenseIndex < m_licenses.Count ? m_licenses[m_licenseIndex++].Key : null;
            }
        }

        internal int LicenseSubscriptionDate(string name)
        {
            lock (m_stateLock)
            {
                return m_licenses.Where(l => l.Key == name).Select(l => l.Value).FirstOrDefault();
            }
        }

        /// <summary>
        /// The chunk with dataEnd completes the saved state.
        /// </summary>
        internal void AddSavedStateChunk(byte[] data, bool dataEnd)
        {
            lock (m_stateLock)
            {
                m_stateChunks.Write(data, 0, data.Length);
                if (dataEnd)
                {
                    m_savedState = m_stateChunks.ToArray();
                    m_stateChunks = new MemoryStream();
                }
            }
        }

        /// <summary>
        /// Reads while output is available, until the parser waits for input with nothing left to
        /// read or the status check times out (the host then answers both flags false).
        /// </summary>
        private string Scpi(string command)
        {
            bool[] waiting = new bool[1];
            bool[] available = new bool[1];
            byte[] buf = new byte[4096];
            int[] count = new int[1];
            StringBuilder response = new StringBuilder();
            if (!m_scpi.WriteScpi(Utf8(command + "\n"), count))
            {
                return "WriteScpi failed";
            }
            while (m_scpi.CheckParserStatus(1000, waiting, available) && available[0] && m_scpi.ReadScpi(buf, count))
            {
                response.Append(Encoding.UTF8.GetString(buf, 0, Math.Max(0, Math.Min(count[0], buf.Length))));
            }
            string text = response.ToString().TrimEnd('\r', '\n');
            return text.Length > 0 ? text : "(no response)";
        }

        private string Summary(bool full)
        {
            int[] indices = new int[64];
            byte[] buf = new byte[4096];
            int[] indexCount = new int[1];
            int[] byteCount = new int[1];
            bool ok = m_command.QueryCurrentApplicationSummaryText(full, indices, indexCount, buf, byteCount);
            string[] texts = Encoding.UTF8.GetString(buf, 0, Math.Max(0, Math.Min(byteCount[0], buf.Length))).Split('\0');
            int items = Math.Max(0, Math.Min(indexCount[0], indices.Length));
            StringBuilder result = new StringBuilder(string.Format("QueryCurrentApplicationSummaryText returned ok={0} items={1}", ok, items));
            for (int i = 0; i < items; i++)
            {
                result.Append(Environment.NewLine).Append(indices[i]).Append(": ").Append(i < texts.Length ? texts[i] : "");
            }
            return result.ToString();
        }

        private string Save()
        {
            lock (m_stateLock)
            {
                m_stateChunks = new MemoryStream();
                m_savedState = new byte[0];
            }
            bool ok = m_command.SaveState();
            return string.Format("SaveState returned ok={0}; saved {1} bytes", ok, SavedState.Length);
        }

        /// <summary>
        /// Sends the saved state in 4096-byte chunks, the last with dataEnd (an empty state as one
        /// empty chunk), then ApplyStateData.
        /// </summary>
        private string Recall()
        {
            byte[] state = SavedState;
            bool ok = true;
            int chunks = 0;
            for (int offset = 0; ok && (offset < state.Length || chunks == 0); chunks++)
            {
                byte[] chunk = state.Skip(offset).Take(4096).ToArray();
                offset += chunk.Length;
                ok = m_command.LoadStateData(chunk, offset >= state.Length);
            }
            bool applied = ok && m_command.ApplyStateData();
            return string.Format("LoadStateData sent {0} bytes in {1} chunks ok={2}; ApplyStateData returned ok={3}", state.Length, chunks, ok, applied);
        }

        /// <summary>
        /// Tells the host to stop its clients and services and that the firmware's services are
        /// going, then closes every link, so the host shuts down.
        /// </summary>
        private string Quit()
        {
            bool stopClients = m_core != null && m_core.StopClients();
            bool stopServices = m_core != null && m_core.StopServices();
            bool stateChange = m_core != null && m_core.ServiceStateChange(false);
            CloseLinks();
            return string.Format("StopClients ok={0}; StopServices ok={1}; ServiceStateChange(false) ok={2}; links closed", stopClients, stopServices, stateChange);
        }

        private void CloseLinks()
        {
            IsConnected = false;
            foreach (StandInRpcClient client in new StandInRpcClient[] { m_scpi, m_command, m_directHw, m_core })
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }
            m_scpi = null;
            m_command = null;
            m_directHw = null;
            m_core = null;
            for (int i = 0; i < m_servers.Length; i++)
            {
                // The accept loop sees the abort within half a second; a link the host left open
                // is closed by disposing the server.
                m_servers[i].stop(true);
                if (!m_serverThreads[i].Join(1500))
                {
                    m_servers[i].Dispose();
                }
            }
            m_servers = new StandInRpcServer[0];
            m_serverThreads = new Thread[0];
            m_files.CloseAll();
        }

        private Thread StartServer(StandInRpcServer server)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    server.serviceThread();
                }
                catch (Exception e)
                {
                    Print("service thread ended: " + e.Message);
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        private static T Open<T>(T client) where T : StandInRpcClient
        {
            if (client.Open())
            {
                return client;
            }
            client.Dispose();
            return null;
        }

        private int ServicePort(string name)
        {
            HostService service = Services.FirstOrDefault(s => s.Name == name);
            if (service == null)
            {
                Print("the host lists no " + name + " service");
            }
            return service != null ? service.Port : 0;
        }

        private void Print(string line)
        {
            lock (m_output)
            {
                m_output.WriteLine(line);
                m_output.Flush();
            }
        }

        private static string ResolveAddress(string host)
        {
            IPAddress address;
            if (IPAddress.TryParse(host, out address))
            {
                return host;
            }
            // The lookup the host's SocketRpcTransport makes to choose the address it listens on.
            address = Dns.GetHostEntry(host).AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return address != null ? address.ToString() : host;
        }

        private static string Returned(string call, bool ok)
        {
            return call + " returned ok=" + ok;
        }

        private static byte[] Utf8(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        private static bool Int(string s, out int value)
        {
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        private static bool OnOff(string s, out bool on)
        {
            on = s == "on";
            return s == "on" || s == "off";
        }

        private static byte[] ParseHex(string hex)
        {
            if (hex.Length == 0 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
            {
                return null;
            }
            return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }
    }
}
