/*
 * Tests SigGenDownloader against a FirmwareLink. The first test checks that an abort raised while
 * data is being read stops the download before a payload is set. The second checks that a user
 * file is copied to the payload file only when the user file or the payload file has a newer write
 * time.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Hardware.Component.Compact;
using Agilent.SS.Host.Compact;
using Xunit;

namespace HostMain.Tests
{
    public class DownloaderTests
    {
        /// <summary>
        /// Its GetByte sets AbortRequested on the downloader it was given and returns zeros, so the
        /// abort is raised while the download reads data. The description gives 3 × 8192 samples in
        /// 3 × 32768 bytes, four bytes each.
        /// </summary>
        private class AbortingSource : DataSource
        {
            public AbortingSource(SigGenDownloader downloader)
            {
                Description = new DataSourceDescription("generated", false, 3 * 8192, 3 * 32768);
                Downloader = downloader;
            }

            private SigGenDownloader Downloader { get; set; }

            public override byte[] GetByte(int count)
            {
                Downloader.AbortRequested = true;
                return new byte[count];
            }
        }

        [Fact]
        public void AbortedDownloadSetsNoPayloadAndReportsNoCompletion()
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                // The file system and capability registry are registered before the downloader is
                // made.
                ServiceProvider.AddService(typeof(FileSystemBase), new SigGenFileSystem());
                ServiceProvider.AddService(typeof(Agilent.SS.Api.Capability.CapabilityRegistry), new Agilent.SS.Api.Capability.CapabilityRegistry());
                SigGenDownloader downloader = new SigGenDownloader(1);
                var progress = new System.Collections.Generic.List<int>();
                downloader.DownloadProgress += (sender, e) => progress.Add(e.Progress);
                downloader.SetDataSource(0, new AbortingSource(downloader));
                downloader.Arm();
                // An aborted download never reports 100 percent and never sets a payload.
                Assert.DoesNotContain(100, progress);
                Assert.DoesNotContain(link.Firmware.HostCalls, c => c.Contains("HwSetPayload"));
            }
        }

        [Fact]
        public void UserFileIsCopiedToThePayloadAgainOnlyAfterEitherFileChanged()
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                SigGenFileSystem fileSystem = new SigGenFileSystem();
                ServiceProvider.AddService(typeof(FileSystemBase), fileSystem);
                string userFile = Path.Combine(link.Root, "user.wfm");
                File.WriteAllBytes(userFile, new byte[4000]);
                SigGenDownloader downloader = new SigGenDownloader(1);
                downloader.SetDataSource(0, new StreamDataSource(fileSystem.GetDescriptor("user.wfm"), null));
                Func<int> copies = () => link.Firmware.HostCalls.Count(c => c.Contains("FileSystemCopy src=\"user.wfm\" dest=\"WFM1:AUTOGEN_WAVEFORM\""));
                Func<int> payloads = () => link.Firmware.HostCalls.Count(c => c.Contains("HwSetPayload name=\"WFM1:AUTOGEN_WAVEFORM\""));

                downloader.Arm();
                downloader.Arm();
                // Arming twice with nothing changed copies once but still sets the payload each
                // time.
                Assert.Equal(1, copies());
                Assert.Equal(2, payloads());

                // A newer user file triggers a copy.
                File.SetLastWriteTimeUtc(userFile, DateTime.UtcNow.AddMinutes(1));
                downloader.Arm();
                Assert.Equal(2, copies());

                // A newer payload file also triggers a copy, so the user file is restored over it.
                File.SetLastWriteTimeUtc(Path.Combine(link.Root, "WFM1", "AUTOGEN_WAVEFORM"), DateTime.UtcNow.AddMinutes(2));
                downloader.Arm();
                Assert.Equal(3, copies());
                Assert.Equal(4, payloads());
                // The payload file ends up the size of the 4000-byte user file.
                Assert.Equal(4000, new FileInfo(Path.Combine(link.Root, "WFM1", "AUTOGEN_WAVEFORM")).Length);
            }
        }
    }
}
