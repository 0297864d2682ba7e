using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Agilent.SignalSolution.Platform.Common;
using Api = Agilent.SS.Api;
using Agilent.SS.Host.Compact;
using Agilent.SS.Host.Compact.RpcServices;

namespace Agilent.SS.Hardware.Component.Compact
{
    /// <summary>
    /// Writes waveform data to the per-channel payload file on the host, and skips the copy for
    /// user files whose source and destination are both unchanged.
    /// </summary>
    public class SigGenDownloader : MemoryComponentBase
    {
        /// <summary>
        /// This internal class is to cache the last download data file, meta information for each
        /// ARB channel. The purpose to avoid re-downloading the same file which is a CPU intensive
        /// operation, and improve the performance of the test suites.
        /// </summary>
        private class ChannelPayload
        {
            public string dataFile;
            public long dataFileLastModifiedTime;
            public long channelPayloadLastModifiedTime;

            /// <summary>
            /// Class construction
            /// </summary>
            public ChannelPayload()
            {
                this.dataFile = System.String.Empty;
                // -1 marks "nothing cached", so the first comparison against a real timestamp
                // never matches.
                this.dataFileLastModifiedTime = -1;
                this.channelPayloadLastModifiedTime = -1;
            }
        }
        /// <summary>
        /// This member is used to cache the last download file for each ARB channel.
        /// </summary>
        private List<ChannelPayload> m_channelPayload;


        public SigGenDownloader(int numOfChannels)
            : base(numOfChannels)
        {
            //Initialize the ARB channel payload list, to clear the channel payload data.
            m_channelPayload = new List<ChannelPayload>();
            for (int channel = 0; channel < ChannelCount; channel++)
            {
                m_channelPayload.Add(new ChannelPayload());

            }
        }

        /// <summary>
        /// Arms all channels that were downloaded.  At this point it doesn't
        /// do anything since arming happens in the DownloadToChannel call.
        /// </summary>
        protected override void ArmAllChannels()
        {
            // The loop body is empty, so arming does nothing here.
            for (int index = 0; index < ChannelCount; ++index)
            {
            }
        }


        /// <summary>
        /// Downloads data to a channel.
        /// </summary>
        /// <param name="channelIndex">Channel index.</param>
        /// <param name="dataSource">Data source.</param>
        protected override void DownloadToChannel(int channelIndex, Api.DataSource dataSource)
        {
            // Cannot download if it is simulated or null data.
            if (dataSource is Api.StreamDataSource)
            {
                Api.StreamDataSource streamDataSource = dataSource as Api.StreamDataSource;
                // User files are copied on the host side by name, while other streams are pushed
                // through byte by byte.
                if (streamDataSource.Description.IsUserFile)
                {
                    DownloadUserFileData(channelIndex, streamDataSource);
                }
                else
                {
                    DownloadData(channelIndex, dataSource);
                }
            }
            else if (dataSource != null)
            {
                DownloadData(channelIndex, dataSource);
            }
        }

        /// <summary>
        /// Sets the user file name to the payload.
        /// </summary>
        /// <param name="channelIndex">Channel index.</param>
        /// <param name="dataSource">Data source.</param>
        private void DownloadUserFileData(int channelIndex, Api.StreamDataSource dataSource)
        {
            SigGenFileSystem fileSystem = ServiceProvider.GetService<Api.FileSystemBase>() as SigGenFileSystem;
            FirmwareHostRpcClient rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();
            var dataSourceDesc = dataSource.Description as SigGenDataSourceDescription;
            // A channel index out of range, or any missing service, makes the call a silent no-op.
            if (fileSystem != null && rpc != null && dataSourceDesc != null && channelIndex >= 0 && channelIndex < m_channelPayload.Count)
            {
                //Check if the current downloaded data file message identical to the last download data 
                //file meta information(include:filename, modified timestamp, etc).
                bool bDataFileChanged = true;
                string payloadDestination = fileSystem.GetPayloadDestination(channelIndex);

                if (dataSourceDesc.Id == m_channelPayload[channelIndex].dataFile)
                {

                    // A source that disappeared after the first download counts as changed.
                    var lastDataDesc = fileSystem.GetDescriptor(dataSourceDesc.Id) as SigGenDataSourceDescription;
                    if (lastDataDesc != null && lastDataDesc.LastModifiedTime == m_channelPayload[channelIndex].dataFileLastModifiedTime)
                    {
                        // The destination file's timestamp is checked as well, because a non-user
                        // download overwrites the same file.
                        var lastWaveformDesc = fileSystem.GetDescriptor(payloadDestination) as SigGenDataSourceDescription;
                        if (lastWaveformDesc != null && lastWaveformDesc.LastModifiedTime == m_channelPayload[channelIndex].channelPayloadLastModifiedTime)
                        {
                            bDataFileChanged = false;
                        }
                    }
                }

                byte[] name = System.Text.Encoding.UTF8.GetBytes(payloadDestination);
                bool success = false;
                // Download the data file if the current download data file is different with the last download meta information.
                if (bDataFileChanged)
                {
                    byte[] dataSrc = System.Text.Encoding.UTF8.GetBytes(dataSourceDesc.Id);
                    // The copy runs entirely on the host, so no sample bytes cross RPC.
                    rpc.FileSystemCopy(dataSrc, dataSrc.Length, name, name.Length, out success);
                    if (success)
                    {
                        // update local data cache with new
                        var newDataFileDesc = fileSystem.GetDescriptor(dataSourceDesc.Id) as SigGenDataSourceDescription;
                        var newChanPayloadDesc = fileSystem.GetDescriptor(payloadDestination) as SigGenDataSourceDescription;

                        // The file name is cached even when the descriptors come back null, so the
                        // next check compares against -1 and copies again.
                        m_channelPayload[channelIndex].dataFile = dataSourceDesc.Id;
                        if (newDataFileDesc != null)
                        {
                            m_channelPayload[channelIndex].dataFileLastModifiedTime = newDataFileDesc.LastModifiedTime;
                        }
                        if (newChanPayloadDesc != null)
                        {
                            m_channelPayload[channelIndex].channelPayloadLastModifiedTime = newChanPayloadDesc.LastModifiedTime;
                        }
                    }
                }

                // Update the hardware module FPGA channel registers with the new file name when the user payload is changed.
                if (bDataFileChanged && success || !bDataFileChanged)
                {
                    bool payloadUsed = false;
                    rpc.HwSetPayload(name, name.Length, out payloadUsed);
                }
            }
        }

        /// <summary>
        /// Downloads
        /// </summary>
        /// <param name="channelIndex">Channel index.</param>
        /// <param name="dataSource">Data source.</param>
        private void DownloadData(int channelIndex, Api.DataSource dataSource)
        {
            SigGenFileSystem fileSys = ServiceProvider.GetService<Api.FileSystemBase>() as SigGenFileSystem;
            if (fileSys == null)
                return;

            // The max waveform size for the Fx memory.
            // But the Fx memory will determine whether it can hold the entire waveform.

            // The maximum amount of DDR memory we can address with our MIG is 4GB.  However, there appears to be some corruptions
            // in the memory above about 3.2GB.  For this reason we limit the address range to 3.0GB for safety.  This will actually
            // reserve an extra bit of space for system files which will also act as a reserve for any changes in memory requirements
            // for different FPGA configurations.     

            Api.Capability.CapabilityRegistry registry = ServiceProvider.GetService<Api.Capability.CapabilityRegistry>();
            if (registry == null)
                return;

            var caps = registry.GetHostCapability<Api.Capability.MemoryCapability>();
            long maxFxSize = 0x100000000; // 4 GByte
            if (caps != null)
                maxFxSize = caps.MaxSize;

            // The sample count is capped by the memory size over four bytes per sample; with the 4
            // GB default that gives 1,073,741,824 samples.
            long numSamples = Math.Min(maxFxSize / 4, dataSource.Description.NumberOfSamples);
            EndianessEnum endian = dataSource.Description.Endianess;

            string fileName = fileSys.GetPayloadDestination(channelIndex);
            // GetPayloadDestination always returns a fixed name, so this early return never
            // triggers.
            if (fileName == string.Empty)
                return;

            Stream stream = null;
            Api.DownloadProgressEventArgs eventArgs = null;

            try
            {
                stream = fileSys.Open(fileName, FileAccess.Write);
                if (stream == null)
                    return;

                // The byte total is samples times four; 1000 samples give 4000 bytes, sent as one
                // 4000-byte packet.
                long totalCount = numSamples * 4;
                long count = totalCount;

                byte[] packet = new byte[32 * 1024];
                // Download data only when the count is great than 0.
                while (count > 0)
                {
                    if (AbortRequested)
                    {
                        eventArgs = new Api.DownloadProgressEventArgs(true);
                        eventArgs.DownloadItem = dataSource;
                        RaiseDownloadProgressEvent(eventArgs);
                        return;
                    }
                    Trace.WriteLine("Bytes toBeRead = " + count.ToString());
                    // Need to check the endianess to change the packet of byte data.
                    int wordBytes = Convert.ToInt32(Math.Min(packet.Length, count));
                    // The packet is replaced by whatever the source returns, so the amount written
                    // depends on the source, not on wordBytes.
                    packet = dataSource.GetByte(wordBytes);
                    count -= Convert.ToInt64(wordBytes);
                    if (dataSource.Description.Endianess == EndianessEnum.littleEndian)
                    {
                        // Byte order is swapped per 16-bit word for little-endian sources, and the
                        // packet length must be even.
                        SwapBytes(ref packet);
                    }
                    {
                        stream.Write(packet, 0, packet.Length);
                    }

                    // Progress rounds to the nearest percent; 100 is held back until the payload
                    // has been set after the loop.
                    int val = Convert.ToInt32((1.0 - ((double)count / (double)totalCount)) * 100);

                    eventArgs = new Api.DownloadProgressEventArgs();
                    eventArgs.DownloadItem = dataSource;
                    if (val < 100)
                    {
                        eventArgs.Progress = val;
                        RaiseDownloadProgressEvent(eventArgs);
                    }
                }

                // Clear user files' information so subsequent ARM operation doesn't re-download
                // it unless data changes.
                var rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();
                byte[] sigGenRpcPayload = System.Text.Encoding.UTF8.GetBytes(fileName);
                // The user-file cache for this channel is cleared because this download overwrote
                // the shared destination file.
                m_channelPayload[channelIndex].dataFile = String.Empty;
                m_channelPayload[channelIndex].dataFileLastModifiedTime = -1;
                m_channelPayload[channelIndex].channelPayloadLastModifiedTime = -1;

                bool payloadUsed = false;
                // The RPC client is not null-checked, so this line throws when the service is
                // missing.
                rpc.HwSetPayload(sigGenRpcPayload, sigGenRpcPayload.Length, out payloadUsed);

                eventArgs = new Api.DownloadProgressEventArgs();
                eventArgs.DownloadItem = dataSource;
                eventArgs.Progress = 100;
                // An abort returned from the loop above, so 100 percent means a complete payload.
                RaiseDownloadProgressEvent(eventArgs);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Clears a Channel memory.
        /// </summary>
        /// <param name="channelIndex">Channel index.</param>
        protected override void ClearChannel(int channelIndex)
        {
            FirmwareHostRpcClient rpc = ServiceProvider.GetService<FirmwareHostRpcClient>();
            if (rpc != null)
            {
                bool payloadUsed = false;
                byte[] sigGenRpcPayload = new byte[1] { 0 };
                // A length of zero sends an empty name, which detaches the payload; the one-byte
                // array only gives the call a buffer.
                rpc.HwSetPayload(sigGenRpcPayload, 0, out payloadUsed);
            }

        }

        /// <summary>
        /// Ensures that the number of bytes in the data arrays is an even number since
        /// we'll be swapping words and do straight copies.
        /// </summary>
        protected void SwapBytes(ref byte[] data)
        {
            // An odd length throws before any byte is swapped, so a partly swapped packet never
            // reaches the stream.
            if ((data.Length % 2) != 0)
            {
                throw new SignalSolutionMessage(String.Format(SignalSolution.Platform.Common.Properties.WaveformCustomErrors.NumOfSamplesError, data.Length), "");
            }
            byte tmp;
            for (int i = 0; i < data.Length; i += 2)
            {
                // swap bytes...
                tmp = data[i];
                data[i] = data[i + 1];
                data[i + 1] = tmp;
            }
        }
    }
}
