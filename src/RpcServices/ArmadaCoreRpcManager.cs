/*
 * Connects the host to the firmware's RPC core, building on the unshown CoreRpcManager base. On
 * start it opens the core service port. It creates the SCPI, Command and CommandDirectHw servers,
 * each on its own thread with its own transport. It builds firmware clients on request when the
 * name and revision match. It passes availability changes and instrument controllers to listeners
 * through static events. A boot-complete signal lets the base wait until the host reports it has
 * finished booting.
 */
using System;
using System.Threading;
using Agilent.Cdf.Api.UI.Scpi;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Host.Common.Command;
using Agilent.SS.Host.Compact.Command;
using Agilent.SS.Host.Compact.Rpc;
using Agilent.SS.Host.Compact.Scpi;
using Agilent.SS.Host.Common.Scpi;

namespace Agilent.SS.Host.Compact.RpcServices
{
    #region ArmadaCoreRpcManager class

    internal class ArmadaCoreRpcManager : CoreRpcManager
    {
        public static event RpcAvailabilityHandler OnRpcAvailableChange
        {
            // A synchronized static accessor locks on the type, so adding or removing handlers
            // from several threads does not lose updates.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                m_onRpcAvailableChange += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                m_onRpcAvailableChange -= value;
            }
        }
        private static event RpcAvailabilityHandler m_onRpcAvailableChange;
        public delegate void RpcAvailabilityHandler(bool isAvailable);

        public static event InstControlAvailableHandler OnInstControlAvailable
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                m_onInstControlAvailable += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                m_onInstControlAvailable -= value;
            }
        }
        private static event InstControlAvailableHandler m_onInstControlAvailable;
        public delegate void InstControlAvailableHandler(InstrumentController ic);

        public ArmadaCoreRpcManager(ConnectivityServer scpiConnectServer)
        {
            m_scpiConnectServer = scpiConnectServer;

            // The event starts unsignaled and resets automatically, so each SignalBootComplete
            // releases exactly one WaitBootCompleted.
            m_bootComplete = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        public override void Start()
        {
            StartService(CORE_RPC_SERVICE_PORT);
        }

        public void RegisterInstrumentController(InstrumentController ic)
        {
            // The event is raised directly on the calling thread, with every handler registered
            // through OnInstControlAvailable.
            m_onInstControlAvailable(ic);
        }

        public void SignalBootComplete()
        {
            m_bootComplete.Set();
        }

        protected override RpcClient CreateClient(String name, int revision, int connectId, out bool outSuccess, out int outClientRev)
        {
		    RpcClient client = null;
		    outSuccess = false;
            outClientRev = 0;

            IRpcTransport transport = CreateClientTransport(connectId);
		    Type type = null;

		    // Names are matched case-sensitively. Any name other than these two leaves client null
		    // and outSuccess false, with outClientRev at 0.
		    if (String.Equals(name, "FirmwareHost", StringComparison.Ordinal))
		    {
                client = new FirmwareHostRpcClient(transport);
			    type = typeof(FirmwareHostRpcClient);
		    }
		    else if (String.Equals(name, "FirmwareAsynch", StringComparison.Ordinal))
		    {
                client = new FirmwareAsynchRpcClient(transport);
			    type = typeof(FirmwareAsynchRpcClient);
		    }

		    if (client != null)
		    {
			    outClientRev = client.getRevision();
			    // The client is kept only if its own revision equals the one asked for and the
			    // transport opens. On a mismatch, outClientRev still reports the client's
			    // revision.
			    if (outClientRev == revision && transport.ClientOpen())
			    {
				    // The client is registered under its concrete type, so consumers look it up by
				    // FirmwareHostRpcClient or FirmwareAsynchRpcClient.
				    ServiceProvider.AddService(type, client);
				    outSuccess = true;
			    }
		    }

            if (!outSuccess)
		    {
			    if (client != null)
			    {
			        // Disposing the rejected client also disposes the transport it was given.
			        client.Dispose();
			    }
			    client = null;
		    }

            return client;
        }

        protected override bool CreateServices()
        {
            bool ret = true;

            // Each server gets its own transport, and its constructor adds it to the RpcServer
            // service list.
            RpcServer serviceScpi = new ScpiRpcServer(new HostScpiRpcDispatch(m_scpiConnectServer),
                CreateServiceTransport(0));
            RegisterService(serviceScpi);
            // serviceThread blocks in accept and read, so each service needs a dedicated thread.
            // The method returns true without waiting for the threads.
            Thread threadScpi = new Thread(new ThreadStart(serviceScpi.serviceThread));
            threadScpi.Start();

            RpcServer serviceCommand = new CommandRpcServer(
                new HostCommandRpcDispatch(), CreateServiceTransport(0));
            RegisterService(serviceCommand);
            Thread threadCommand = new Thread(new ThreadStart(serviceCommand.serviceThread));
            threadCommand.Start();

            RpcServer serviceCommandDirectHw = new CommandDirectHwRpcServer(
                new HostCommandDirectHwRpcDispatch(), CreateServiceTransport(0));
            RegisterService(serviceCommandDirectHw);
            Thread threadCommandDirectHw = new Thread(new ThreadStart(serviceCommandDirectHw.serviceThread));
            threadCommandDirectHw.Start();

            return ret;
        }

        protected override void PublishState(bool rpcAvailable)
        {
            m_onRpcAvailableChange(rpcAvailable);
        }

        protected override void WaitBootCompleted()
        {
            // This blocks the calling thread until SignalBootComplete is called.
            m_bootComplete.WaitOne();
        }

        private const int CORE_RPC_SERVICE_PORT = 5976;
        private ConnectivityServer m_scpiConnectServer;
        private EventWaitHandle m_bootComplete;
    } 
    #endregion
}
