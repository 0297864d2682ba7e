// Stand-in of the instrument firmware (the far side of the RPC link), not the real firmware.
// Its file system: firmware file names map to files under a root folder of this machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace Firmware
{
    /// <summary>
    /// "test.txt", "/USER/BBG1/WAVEFORM/test.txt" and "WFM1:AUTOGEN_WAVEFORM" are ROOT/test.txt,
    /// ROOT/USER/BBG1/WAVEFORM/test.txt and ROOT/WFM1/AUTOGEN_WAVEFORM. Handles follow C fopen.
    /// </summary>
    internal class StandInFileSystem
    {
        private readonly Func<string> m_root;
        private readonly Dictionary<int, FileStream> m_files = new Dictionary<int, FileStream>();
        private readonly HashSet<int> m_appending = new HashSet<int>();
        private int m_nextHandle = 1;

        public StandInFileSystem(Func<string> root)
        {
            m_root = root;
        }

        public string LocalPath(string name)
        {
            string relative = name.Replace('\\', '/').TrimStart('/').Replace(':', '/');
            return Path.GetFullPath(Path.Combine(m_root(), relative.Replace('/', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Files under /USER/ are for the host to open itself.
        /// </summary>
        public bool IsLocal(string name)
        {
            return name.Replace('\\', '/').StartsWith("/USER/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The local path, with its folder created so the host can create the file there.
        /// </summary>
        public string MapLocal(string name)
        {
            string path = LocalPath(name);
            Try(() => Directory.CreateDirectory(Path.GetDirectoryName(path)));
            return path;
        }

        public bool Exists(string name)
        {
            return name.Length > 0 && File.Exists(LocalPath(name));
        }

        /// <summary>
        /// Length -1 when the file does not exist; the time is the last write in UTC ticks.
        /// </summary>
        public void GetAttribs(string name, out long length, out long lastWriteTicks)
        {
            FileInfo info = new FileInfo(LocalPath(name));
            length = info.Exists ? info.Length : -1;
            lastWriteTicks = info.Exists ? info.LastWriteTimeUtc.Ticks : 0;
        }

        public long Free()
        {
            long free = 0;
            Try(() => free = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(m_root()))).AvailableFreeSpace);
            return free;
        }

        public bool Copy(string source, string destination)
        {
            return Try(() => File.Copy(LocalPath(source), MapLocal(destination), true));
        }

        /// <summary>
        /// Modes r, r+, w, w+, a, a+ (a 'b' or 't' is ignored); a handle, or -1.
        /// </summary>
        public int Open(string name, string mode)
        {
            mode = mode.Replace("b", "").Replace("t", "");
            int at = Array.IndexOf(new[] { "r", "r+", "w", "w+", "a", "a+" }, mode);
            FileMode[] modes = { FileMode.Open, FileMode.Open, FileMode.Create, FileMode.Create, FileMode.OpenOrCreate, FileMode.OpenOrCreate };
            FileStream stream = null;
            if (at < 0 || !Try(() => stream = new FileStream(at < 2 ? LocalPath(name) : MapLocal(name), modes[at],
                at == 0 ? FileAccess.Read : at == 2 || at == 4 ? FileAccess.Write : FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)))
            {
                return -1;
            }
            int handle = m_nextHandle++;
            m_files[handle] = stream;
            if (at >= 4)
            {
                m_appending.Add(handle);
            }
            return handle;
        }

        public void Close(int handle)
        {
            With(handle, f => f.Dispose());
            m_files.Remove(handle);
            m_appending.Remove(handle);
        }

        public int Read(int handle, byte[] buf)
        {
            int total = 0;
            With(handle, f =>
            {
                int n;
                while (total < buf.Length && (n = f.Read(buf, total, buf.Length - total)) > 0)
                {
                    total += n;
                }
            });
            return total;
        }

        /// <summary>
        /// In an append mode every write goes to the end of the file.
        /// </summary>
        public int Write(int handle, byte[] buf)
        {
            return With(handle, f =>
            {
                if (m_appending.Contains(handle))
                {
                    f.Seek(0, SeekOrigin.End);
                }
                f.Write(buf, 0, buf.Length);
            }) ? buf.Length : 0;
        }

        public void Flush(int handle)
        {
            With(handle, f => f.Flush());
        }

        /// <summary>
        /// anchor: 0 from the start, 1 from the current position, 2 from the end.
        /// </summary>
        public void Seek(int handle, long offset, int anchor)
        {
            With(handle, f => f.Seek(offset, anchor == 2 ? SeekOrigin.End : anchor == 1 ? SeekOrigin.Current : SeekOrigin.Begin));
        }

        public long Tell(int handle)
        {
            long position = -1;
            With(handle, f => position = f.Position);
            return position;
        }

        public long Length(int handle)
        {
            long length = -1;
            With(handle, f => length = f.Length);
            return length;
        }

        public void Truncate(int handle, long length)
        {
            With(handle, f => f.SetLength(length));
        }

        public void CloseAll()
        {
            foreach (FileStream f in m_files.Values)
            {
                f.Dispose();
            }
            m_files.Clear();
            m_appending.Clear();
        }

        /// <summary>
        /// Runs action on an open handle; false for an unknown handle or a failed action.
        /// </summary>
        private bool With(int handle, Action<FileStream> action)
        {
            FileStream f;
            return m_files.TryGetValue(handle, out f) && Try(() => action(f));
        }

        private static bool Try(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
