/*
 * Runs HostMain.exe under mono as a child process, collects its console output, and talks SCPI to
 * it over TCP. HostProcess adds each standard output line, on the reader thread, to a list guarded
 * by that list's own lock. WaitForLine waits on the same lock and is woken by every new line.
 * ScpiSession sends Latin-1 lines and reads one reply at a time; it reads a definite-length block
 * by its declared size, so a new line inside the block does not end the reply. FreePortPair finds
 * a free port whose successor is also free.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HostMain.Tests
{
    /// <summary>
    /// HostMain.exe started the way a user starts it, with its console lines collected.
    /// </summary>
    internal sealed class HostProcess : IDisposable
    {
        private readonly Process m_process;
        private readonly List<string> m_lines = new List<string>();

        public HostProcess(params string[] args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono",
                "\"" + Path.Combine(RepositoryRoot, "src", "bin", "Debug", "net48", "HostMain.exe") + "\" " + string.Join(" ", args));
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            // MONO_IOMAP=all lets Mono resolve file paths despite differences in case or in
            // backslash separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_process = Process.Start(info);
            // The handler is attached before BeginOutputReadLine, so no line is lost.
            m_process.OutputDataReceived += (sender, e) =>
            {
                lock (m_lines)
                {
                    // A null Data marks the end of the output. The handler still pulses so that
                    // waiters recheck their deadlines.
                    if (e.Data != null)
                        m_lines.Add(e.Data);
                    Monitor.PulseAll(m_lines);
                }
            };
            m_process.BeginOutputReadLine();
        }

        public static string RepositoryRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                // Walks up from the test binaries' folder until it reaches the folder that holds
                // src/HostMain.csproj.
                while (!File.Exists(Path.Combine(dir, "src", "HostMain.csproj")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }

        public string Output
        {
            get { lock (m_lines) return string.Join("\n", m_lines); }
        }

        /// <summary>
        /// The first console line that contains the text, waiting for it to come.
        /// </summary>
        public string WaitForLine(string text, int timeoutMs = 30000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (m_lines)
            {
                while (true)
                {
                    // Every line collected so far is searched, so a line printed before the call
                    // still counts and the oldest match wins.
                    string line = m_lines.FirstOrDefault(l => l.Contains(text));
                    if (line != null)
                        return line;
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        throw new TimeoutException("No line with '" + text + "' in:\n" + string.Join("\n", m_lines));
                    // Monitor.Wait releases the lock while it waits. It returns when the output
                    // handler pulses or when the remaining time runs out.
                    Monitor.Wait(m_lines, left);
                }
            }
        }

        public void Send(string line)
        {
            m_process.StandardInput.WriteLine(line);
            m_process.StandardInput.Flush();
        }

        public bool WaitForExit(int timeoutMs)
        {
            return m_process.WaitForExit(timeoutMs);
        }

        public void Dispose()
        {
            // A host that already exited is left alone; a host still running is killed.
            if (!m_process.HasExited)
                m_process.Kill();
            m_process.Dispose();
        }

        /// <summary>
        /// A free port whose next port is free as well.
        /// </summary>
        public static int FreePortPair()
        {
            while (true)
            {
                // Port 0 lets the system pick a free port. The next port is probed by binding it
                // too; a SocketException means it is taken, and the search starts over. Both
                // listeners are stopped before the port is returned.
                TcpListener listener = new TcpListener(IPAddress.Any, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                try
                {
                    TcpListener next = new TcpListener(IPAddress.Any, port + 1);
                    next.Start();
                    next.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }
    }

    /// <summary>
    /// A SCPI session on a TCP port of the host.
    /// </summary>
    internal sealed class ScpiSession : IDisposable
    {
        /// <summary>
        /// Code page 28591 is ISO-8859-1, which maps one byte to one char, so block bytes come
        /// through unchanged.
        /// </summary>
        private static readonly Encoding s_latin1 = Encoding.GetEncoding(28591);
        private readonly TcpClient m_client;
        private readonly Stream m_stream;

        public ScpiSession(int port)
        {
            m_client = new TcpClient("localhost", port);
            // Reads throw after 10 s without data instead of blocking the test forever.
            m_client.ReceiveTimeout = 10000;
            m_stream = m_client.GetStream();
        }

        public void Send(string line)
        {
            byte[] bytes = s_latin1.GetBytes(line + "\n");
            m_stream.Write(bytes, 0, bytes.Length);
        }

        public string Query(string line)
        {
            Send(line);
            return ReadResponse();
        }

        /// <summary>
        /// One response without its new line; a definite-length block is read whole.
        /// </summary>
        public string ReadResponse()
        {
            StringBuilder text = new StringBuilder();
            int c = m_stream.ReadByte();
            // Example: "#44096" gives 4 digits and a length of "4096", then exactly 4096 bytes are
            // read. The text is rebuilt with its header in front.
            if (c == '#')
            {
                int digits = m_stream.ReadByte() - '0';
                string length = s_latin1.GetString(Read(digits));
                text.Append('#').Append(digits).Append(length).Append(s_latin1.GetString(Read(int.Parse(length))));
                c = m_stream.ReadByte();
            }
            // Stops at the new line or at the end of the stream (-1); a trailing carriage return
            // is trimmed below.
            for (; c != '\n' && c >= 0; c = m_stream.ReadByte())
                text.Append((char)c);
            return text.ToString().TrimEnd('\r');
        }

        private byte[] Read(int count)
        {
            byte[] data = new byte[count];
            // Stream.Read may return fewer bytes than requested, so this loops until count bytes
            // are in.
            for (int read = 0; read < count; )
                read += m_stream.Read(data, read, count - read);
            return data;
        }

        public void Dispose()
        {
            m_client.Close();
        }
    }
}
