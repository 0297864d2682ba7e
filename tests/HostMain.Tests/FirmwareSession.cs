using System;
using System.IO;
using Firmware;
using Xunit;

namespace HostMain.Tests
{
    /// <summary>
    /// HostMain.exe started firmware-hosted, and the firmware stand-in connected to it.
    /// </summary>
    internal sealed class FirmwareSession : IDisposable
    {
        public FirmwareSession(Action<FirmwareStandIn> beforeConnect, params string[] hostArgs)
        {
            Root = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Host = new HostProcess(hostArgs);
            Host.WaitForLine("Waiting for firmware to connect");
            Firmware = new FirmwareStandIn(TextWriter.Null) { RootFolder = Root };
            beforeConnect(Firmware);
            // On failure, the assertion message carries the host's console output so far.
            Assert.True(Firmware.Connect(), Host.Output);
        }

        public HostProcess Host { get; private set; }
        public FirmwareStandIn Firmware { get; private set; }
        public string Root { get; private set; }

        /// <summary>
        /// Runs a typed command and waits for the host call it leads to.
        /// </summary>
        public string Execute(string command, string expectedCall)
        {
            // Host calls recorded before this command are skipped, so only a call that the command
            // causes can satisfy the wait.
            int start = Firmware.HostCalls.Count;
            string result = Firmware.Execute(command);
            Assert.True(Firmware.WaitForHostCall(expectedCall, 10000, start), string.Join("\n", Firmware.HostCalls));
            return result;
        }

        public void Quit()
        {
            Firmware.Execute("quit");
            // Gives the host 15 s to exit on its own; Dispose kills it if it is still running.
            Assert.True(Host.WaitForExit(15000), Host.Output);
        }

        public void Dispose()
        {
            Firmware.Dispose();
            Host.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
