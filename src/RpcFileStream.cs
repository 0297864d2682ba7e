/*
 * Presents a file on the firmware host as a .NET Stream, forwarding every operation to
 * FirmwareHostRpcClient under one integer handle. The constructor turns FileMode and FileAccess
 * into an fopen-style mode string, opens the file, and throws IOException if no handle comes back.
 * Reads, writes, seeks and length queries then go straight to the remote file, with no local
 * buffering or cached position. Dispose, reached through Close or a using block, releases the
 * handle once.
 */
using System;
using System.IO;

using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.DeviceDrivers;

using Agilent.SS.Host.Compact.RpcServices;


namespace Agilent.SS.Host.Compact
{
    internal class RpcFileStream : Stream
    {
        /// <summary>
        /// Marks "no open handle"; the handle returned by FileOpen is compared with it to detect a
        /// failed open.
        /// </summary>
        const int INVALID_RPC_FH = -1;

        FirmwareHostRpcClient m_rpc;
        /// <summary>
        /// The handle is -1 once the stream is closed, and every member then falls back to a no-op
        /// or a zero result.
        /// </summary>
        int m_fh = INVALID_RPC_FH;

        /// <summary>
        /// Stays Read until an open succeeds and then takes the requested permission; CanRead and
        /// CanWrite both depend on it.
        /// </summary>
        FileAccess m_access = FileAccess.Read;

        public RpcFileStream(string fileName, FileMode createMode, FileAccess permission)
        {
            m_rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (m_rpc != null)
            {
                byte[] name = System.Text.Encoding.UTF8.GetBytes(fileName);
                // CreateNew fails on an existing file, and OpenOrCreate creates a missing one.
                if (createMode == FileMode.CreateNew || createMode == FileMode.OpenOrCreate)
                {
                    long size, lastModified;
                    // A file counts as existing only if the attribute call succeeds and reports a
                    // non-negative size, the same test SigGenFileSystem.FileExists applies.
                    bool exists = m_rpc.FileSystemGetAttribs(name, name.Length, out size, out lastModified) && size >= 0;
                    if (exists && createMode == FileMode.CreateNew)
                        throw new IOException(String.Format("The file {0} already exists.", fileName));
                    // Switching to Create makes the switch pick a w or w+ mode, because r+ opens
                    // only a file that already exists.
                    if (!exists && createMode == FileMode.OpenOrCreate)
                        createMode = FileMode.Create;
                }

                string openMode = "";
                switch (createMode)
                {
                    case FileMode.Create: // or O_CREAT | O_TRUNC fopen( filename, "w+b" )   
                    case FileMode.CreateNew: // or O_CREAT | O_EXCL fopen( filename, "w+b" )              
                        // Create with Write gives "w", and Create with Read or ReadWrite gives
                        // "w+"; both truncate, so even a read-only request empties the file.
                        if (permission == FileAccess.Read || permission == FileAccess.ReadWrite)
                            openMode = "w+";
                        else if (permission == FileAccess.Write)
                            openMode = "w";
                        break;
                    // Open and OpenOrCreate of an existing file map to the same r/r+ modes.
                    case FileMode.Open: // or OPEN_EXISTING O_RDONLY  or fopen( filename, "rb" ) 
                    case FileMode.OpenOrCreate://  OPEN_ALWAYS fopen( filename, "r+b" ) 
                        if (permission == FileAccess.Read)
                            openMode = "r";
                        else if (permission == FileAccess.Write || permission == FileAccess.ReadWrite)
                            openMode = "r+";
                        break;
                    // Append with Write gives "a", and Append with Read or ReadWrite gives "a+";
                    // writes always land at the end of the file.
                    case FileMode.Append: // OR OPEN_ALWAYS | O_APND  fopen( filename, "a+b" ) 
                        if (permission == FileAccess.Read || permission == FileAccess.ReadWrite)
                            openMode = "a+";
                        else if (permission == FileAccess.Write)
                            openMode = "a";
                        break;
                    default:
                        break;
                }
                // For Truncate or other unmapped modes, no open is attempted.
                if (string.Compare(openMode, "") != 0)
                {
                    byte[] mode = System.Text.Encoding.UTF8.GetBytes(openMode);
                    // The handle is written straight into m_fh, and m_access changes only when
                    // that handle is valid.
                    m_rpc.FileOpen(name, name.Length, mode, mode.Length, out m_fh);
                    if (m_fh != INVALID_RPC_FH)
                        m_access = permission;
                }
            }
            // Reached with -1 when the RPC service is missing, when the mode had no mapping, or
            // when FileOpen failed; all three cases surface as this one exception.
            if (m_fh == INVALID_RPC_FH)
                throw new IOException(String.Format("Could not open {0}.", fileName));
        }

        public override bool CanRead
        {
            get
            {
                if (m_fh == INVALID_RPC_FH || (m_access != FileAccess.Read && m_access != FileAccess.ReadWrite))
                    return false;
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                // Seeking is reported as possible for any open handle, whatever its access mode.
                if (m_fh == INVALID_RPC_FH)
                    return false;
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                if (m_fh == INVALID_RPC_FH || (m_access != FileAccess.Write && m_access != FileAccess.ReadWrite))
                    return false;
                return true;
            }
        }

        public override bool CanTimeout
        {
            get
            {
                return false;
            }
        }


        public override long Length
        {
            get
            {
                long len = 0;
                // A closed stream reports length 0; otherwise the value comes from FileLength,
                // whose return value is not checked.
                if (m_fh != INVALID_RPC_FH)
                    m_rpc.FileLength(m_fh, out len);
                return len;
            }
        }

        public override long Position
        {
            get
            {
                long pos = 0;
                if (m_fh != INVALID_RPC_FH)
                    m_rpc.FileTell(m_fh, out pos);
                return pos;
            }
            set
            {
                // The value goes through Seek from Begin, and the position that Seek reads back is
                // discarded.
                if (m_fh != INVALID_RPC_FH)
                    Seek(value, SeekOrigin.Begin); // absolute position
            }

        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int actual = 0;

            if (m_fh != INVALID_RPC_FH)
            {
                // With offset 0 the RPC fills the caller's buffer directly. Otherwise the data
                // lands in a temporary array, and only the bytes actually received are copied; for
                // example, offset 10, count 100 and 60 bytes read fill buffer[10..69].
                if (offset == 0)
                {
                    m_rpc.FileRead(m_fh, count, buffer, out actual);
                }
                else
                {
                    byte[] tempBuffer = new byte[count];
                    m_rpc.FileRead(m_fh, count, tempBuffer, out actual);
                    Buffer.BlockCopy(tempBuffer, 0, buffer, offset, actual);
                }
            }
            // Returns 0 when the stream is closed or nothing was read, which Stream callers take
            // as end of stream.
            return actual;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int actual = 0;
            if (m_fh != INVALID_RPC_FH)
            {
                if (offset == 0)
                {
                    m_rpc.FileWrite(m_fh, count, buffer, out actual);
                }
                else
                {
                    // The RPC takes an array starting at index 0, so count bytes from the offset
                    // are copied out first.
                    byte[] tempBuffer = new byte[count];
                    Buffer.BlockCopy(buffer, offset, tempBuffer, 0, count);
                    m_rpc.FileWrite(m_fh, count, tempBuffer, out actual);
                }
                // Stream.Write returns nothing, so a short write is raised.
                if (actual != count)
                    throw new IOException(String.Format("Wrote {0} of {1} bytes.", actual, count));
            }
        }

        public override void Flush()
        {
            if (m_fh != INVALID_RPC_FH)
                m_rpc.FileFlush(m_fh);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            long pos = 0;
            if (m_fh != INVALID_RPC_FH)
            {
                // The values 0, 1 and 2 follow the C stdio SEEK_SET, SEEK_CUR and SEEK_END
                // numbering; any other origin is sent as 0.
                int seekmode = 0;
                switch (origin)
                {
                    case SeekOrigin.Begin:
                        seekmode = 0;
                        break;
                    case SeekOrigin.Current:
                        seekmode = 1;
                        break;
                    case SeekOrigin.End:
                        seekmode = 2;
                        break;
                }

                // The offset travels as a long, so positions beyond 2 GB are kept.
                long pos2 = offset;
                m_rpc.FileSeek(m_fh, pos2, seekmode);
                // The result is the position the host reports after the seek, not one computed
                // from the offset; for example, Seek(-4, End) on a 100-byte file returns 96.
                m_rpc.FileTell(m_fh, out pos);
            }
            return pos;
        }

        public override void SetLength(long value)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (m_fh != INVALID_RPC_FH)
            {
                m_rpc.FileClose(m_fh);
                // Clearing the handle makes a second Dispose skip FileClose, while base.Dispose
                // still runs each time.
                m_fh = INVALID_RPC_FH;
            }
            base.Dispose(disposing);
        }
    }
}
