using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Host.Compact.Rpc;
using Agilent.SS.Host.Compact.RpcServices;
using Firmware;

namespace HostMain.Tests
{
    /// <summary>
    /// The firmware stand-in serving FirmwareHost in this process, with the host's client of it
    /// registered as the program registers it.
    /// </summary>
    internal sealed class FirmwareLink : IDisposable
    {
        public FirmwareLink()
        {
            // A fresh folder named by a GUID keeps each link's files apart from other tests.
            Root = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Firmware = new FirmwareStandIn(TextWriter.Null) { RootFolder = Root };
            // The servers start before either transport opens, so both ports are already listening
            // when ClientOpen connects.
            Firmware.StartServers();
            SocketRpcTransport transport = new SocketRpcTransport(LocalAddress, Firmware.FirmwareHostPort);
            transport.ClientOpen();
            Client = new FirmwareHostRpcClient(transport);
            ServiceProvider.AddService(typeof(FirmwareHostRpcClient), Client);
            transport = new SocketRpcTransport(LocalAddress, Firmware.FirmwareAsynchPort);
            transport.ClientOpen();
            AsynchClient = new FirmwareAsynchRpcClient(transport);
            ServiceProvider.AddService(typeof(FirmwareAsynchRpcClient), AsynchClient);
        }

        public static string LocalAddress
        {
            get
            {
                // Returns the first IPv4 address of this machine's name. First throws
                // InvalidOperationException if there is none.
                return Dns.GetHostEntry(Dns.GetHostName()).AddressList
                    .First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();
            }
        }

        public FirmwareStandIn Firmware { get; private set; }
        public FirmwareHostRpcClient Client { get; private set; }
        public FirmwareAsynchRpcClient AsynchClient { get; private set; }
        public string Root { get; private set; }

        public void Dispose()
        {
            // Registering null clears the global entries, so later tests cannot pick up clients
            // that are disposed just below.
            ServiceProvider.AddService(typeof(FirmwareHostRpcClient), null);
            ServiceProvider.AddService(typeof(FirmwareAsynchRpcClient), null);
            Client.Dispose();
            AsynchClient.Dispose();
            Firmware.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
