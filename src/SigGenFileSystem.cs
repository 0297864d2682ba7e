using System;
using System.Text;
using System.IO;

using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SignalSolution.Platform.Common;

namespace Agilent.SS.Host.Compact
{
    /// <summary>
    /// This FileSystem class provides access to the signal generator file system
    /// via RPC calls, and to local files where the host maps a path locally.
    /// </summary>
    /// <see cref="Agilent.SS.Api.FileSystemBase"/>
    public class SigGenFileSystem : Api.FileSystemBase
    {
        private string m_localAppPath = "/SSDAPPS";
        private string m_mappedAppPath = "/VOL/APPS";

        public override string ApplicationPath
        {
            get
            {
                // The IQ Integrator runs from 'USergroup' while
                // the prebuilt app components resides in 'Administrator' with rights privilege for FX DRAM access
                // but the security does not allow 'USergroup' so use a work around by copying the ApplicationHost into the
                // Debug folder and use the associated applications...
                if (CapeTownCommandLineArgs.UseAppDebugPath)
                    return m_localAppPath + "/Debug/ApplicationHost/Applications";
                // Without the debug-path switch, the path comes from the base file system
                // unchanged.
                return base.ApplicationPath;
            }
        }

        /// <summary>
        /// Returns the remote file identifier to upload to the hw module during the ARM 
        /// call.
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <returns></returns>
        public string GetPayloadDestination(int channelIndex)
        {
            // Every channel index maps to the same remote waveform file, so a later download
            // replaces the payload of any earlier channel.
            return "WFM1:AUTOGEN_WAVEFORM";
        }

        /// <summary>
        /// Opens a named data source.
        /// </summary>
        /// <param name="fileName">Name of the data source.</param>
        /// <returns>Data source or null if not found.</returns>
        protected override Api.DataSourceDescription OpenDescriptor(string fileName)
        {
            Api.DataSourceDescription descriptor = null;

            // With no RPC client registered, the descriptor stays null and the source reads as not
            // found.
            RpcServices.FirmwareHostRpcClient rpc = ServiceProvider.GetService<RpcServices.FirmwareHostRpcClient>();
            if (rpc != null)
            {
                // The path is normalised before encoding, so a name under /SSDAPPS is queried at
                // its /VOL/APPS location.
                ConvertLocalPath(ref fileName);
                byte[] name = System.Text.Encoding.UTF8.GetBytes(fileName);
                long byteSize = 0;
                long last_modify_time = 0; 
                // A failed RPC call or a negative size both leave the descriptor null.
                if (rpc.FileSystemGetAttribs(name, name.Length, out byteSize, out last_modify_time))
                {
                    if (byteSize >= 0)
                    {
                        // The byte size is divided by four to give a sample count, since each
                        // sample takes four bytes; 4096 bytes gives 1024 samples.
                        descriptor = new SigGenDataSourceDescription(fileName, true, byteSize / 4, last_modify_time);
                    }
                }
            }
            return descriptor;
        }

        /// <summary>
        /// Opens a named data source in the requested mode and access.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="mode">FileMode.</param>
        /// <param name="access">FileAccess.</param>
        /// <returns></returns>
        protected override Stream OpenFile(string fileName, FileMode mode, FileAccess access)
        {
            ConvertLocalPath(ref fileName);

            Stream stream = null;
            string mappedPathName = "";
            bool openLocal;
            // If the path cannot be mapped, null is returned rather than an exception being
            // thrown.
            if (MapFileName(fileName, out mappedPathName, out openLocal))
            {
                // The host decides where the file lives: a local path opens as a plain FileStream,
                // anything else goes through RPC.
                if (openLocal)
                {
                    stream = new FileStream(mappedPathName, mode, access);
                }
                else
                {
                    stream = new RpcFileStream(mappedPathName, mode, access);
                }
            }
            return stream;

        }

        /// <summary>
        /// The existence test uses the same attribute query as OpenDescriptor, so both agree on
        /// what counts as present.
        /// </summary>
        protected override bool FileExists(string fileName)
        {
            bool fexist = false;
            FirmwareHostRpcClient rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (rpc != null)
            {
                ConvertLocalPath(ref fileName);
                byte[] name = System.Text.Encoding.UTF8.GetBytes(fileName);
                long byteSize = 0;
                long timestamp = 0; 
                if (rpc.FileSystemGetAttribs(name, name.Length, out byteSize, out timestamp))
                {
                    if (byteSize >= 0)
                    {
                        fexist = true;
                    }
                }
            }
            return fexist;
        }

        /// <summary>
        /// Map To Host file system.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="mappedPathName">Mapped path name.</param>
        /// <param name="openLocal">If True, open mapped name locally; Otherwise, open mapped name from host via RPC calls.</param>
        /// <returns>True if success; Otherwise, false.</returns>
        private bool MapFileName(string fileName, out string mappedPathName, out bool openLocal)
        {
            bool bret = false;
            // Callers may already have converted the path; converting twice does no harm because
            // the result no longer starts with /SSDAPPS.
            ConvertLocalPath(ref fileName);
            mappedPathName = "";
            openLocal = false;

            FirmwareHostRpcClient rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (rpc != null)
            {
                byte[] source = System.Text.Encoding.UTF8.GetBytes(fileName);
                // The mapped path may be at most 255 bytes; the buffer length is passed so the
                // host knows the limit.
                byte[] target = new byte[0xff];
                int length = 0;
                rpc.FileSystemMapPath(source, source.Length, target.Length, target, out length, out openLocal);

                // A zero length means the host found no mapping, and the method returns false with
                // an empty path.
                if (length > 0)
                {
                    // The reply is decoded as UTF-8, as the request was sent.
                    mappedPathName = System.Text.Encoding.UTF8.GetString(target, 0, length);
                    bret = true;
                }
            }
            return bret;
        }

        private void ConvertLocalPath(ref string path)
        {
            // Backslashes become forward slashes so the prefix test and the host both see one
            // separator style.
            path = path.Replace("\\", "/");
            // The prefix comparison ignores case, so /ssdapps/x is remapped as well.
            if (string.Compare(path, 0, m_localAppPath, 0, m_localAppPath.Length, true) == 0)
            {
                // Mapped App path to file path in Host.
                // Local path  : /SSDAPPS/...
                // Mapped path : /VOL/APPS/...
                string strpath = path.Substring(m_localAppPath.Length);
                path = m_mappedAppPath + strpath;
            }
        }

        /// <summary>
        /// Sets a payload modifier to downloaded wavforms.
        /// </summary>
        /// <param name="fileName">Payload identifier</param>
        /// <param name="payloadUsed">Is payload is used by hw module.</param>
        /// <returns>True of operation is successful; Otherwise, false.</returns>
        public override bool SetPayload(string fileName, out bool payloadUsed)
        {
            payloadUsed = false;
            RpcServices.FirmwareHostRpcClient rpc = ServiceProvider.GetService<RpcServices.FirmwareHostRpcClient>();
            if (rpc != null)
            {
                byte[] name = System.Text.Encoding.UTF8.GetBytes(fileName);
                // The name goes out unconverted, unlike the paths used by the file operations.
                return rpc.HwSetPayload(name, name.Length, out payloadUsed);
            }
            return false;
        }
    }
}
