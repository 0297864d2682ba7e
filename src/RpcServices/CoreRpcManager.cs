using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using Agilent.SS.Host.Compact.Rpc;

namespace Agilent.SS.Host.Compact.RpcServices
{
    /*
     * Core RPC Layer - Rpc management
     */
    abstract class CoreRpcManager : ICoreRpcDispatch
    {
        /// <summary>
        /// Clients and services are kept in queues so they can all be disposed or stopped together.
        /// </summary>
        private Queue<RpcClient> m_clientList;
        private Queue<RpcServer> m_serviceList;
        private SocketRpcTransport m_sockTransport;
        private bool m_isUsingSockets;
        private CoreRpcServer m_coreServer;
        public CoreRpcManager()
        {
            m_clientList = new Queue<RpcClient>();
            m_serviceList = new Queue<RpcServer>();
            m_isUsingSockets = Environment.OSVersion.Platform != PlatformID.WinCE;
        }

        /*
         * RPC interface to ICoreRpcDispatch
         */

        /// <summary>
        /// Get service class revision
        /// </summary>
        /// <param name="outRevision">Returned revision</param>
        /// <returns>Operation status</returns>
        public bool GetServiceRevision(out int outRevision)
        {
            // Requires StartService to have run; m_coreServer is null before that and after the
            // service thread ends.
            outRevision = m_coreServer.getRevision();
            return true;
        }

        /// <summary>
        /// Get service count
        /// </summary>
        /// <param name="outNumServices">Returned service count</param>
        /// <returns>Operation status</returns>
        public bool GetServiceCount(out int outNumServices)
        {
            outNumServices = RpcServer.GetServiceCount();
            return true;
        }

        /// <summary>
        /// Get service info
        /// </summary>
        /// <param name="index">Service index</param>
        /// <param name="nameBufLen">Length of big enough service name buffer</param>
        /// <param name="nameBuf">Buffer for returned service name</param>
        /// <param name="outRevision">Returned service revision</param>
        /// <param name="outCommId">Returned service communication area id</param>
        /// <returns>Operation status</returns>
        public bool GetServiceData(int index, int nameBufLen, byte[] nameBuf, out int outRevision, out int outCommId)
        {
            bool retval = false;
            outRevision = -1;
            outCommId = -1;
            if (index >= 0 && index < RpcServer.GetServiceCount())
            {
                string name = "";
                if (RpcServer.GetServiceData(index, out name, out outRevision, out outCommId))
                {
                    byte[] b = System.Text.Encoding.UTF8.GetBytes(name);

                    // The name is cut to nameBufLen bytes without a terminator, so the caller must
                    // size the buffer.
                    int len = b.Length < nameBufLen ? b.Length : nameBufLen;
                    Buffer.BlockCopy(b, 0, nameBuf, 0, len);

                    retval = true;
                }
            }

            return retval;
        }

        /// <summary>
        /// Connect to service client
        /// </summary>
        /// <param name="name">Client service name</param>
        /// <param name="nameLen">Length of client service name</param>
        /// <param name="revision">Client requested service revision</param>
        /// <param name="connectId">Client connect id</param>
        /// <param name="outSuccess">Returned status</param>
        /// <param name="outClientRev">Returned actual client revision</param>
        /// <returns>Operation status</returns>
        public bool ConnectClient(
              byte[] name, int nameLen,
              int revision, int connectId,
              out bool outSuccess, out int outClientRev)
        {
            bool retval = true;
            UTF8Encoding encoding = new UTF8Encoding();
            string cname = encoding.GetString(name, 0, nameLen);
            // Only clients that were created and reported success are kept for StopClients.
            // Success itself comes back through outSuccess.
            RpcClient c = CreateClient(cname, revision, connectId, out outSuccess, out outClientRev);
            if (c != null)
            {
                if (outSuccess)
                {
                    m_clientList.Enqueue(c);
                }
            }

            return retval;
        }

        /// <summary>
        /// stop all clients
        /// </summary>
        /// <returns>Operation status</returns>
        public bool StopClients()
        {
            bool retval = true;
            foreach (RpcClient client in m_clientList)
            {
                client.Dispose();
            }

            m_clientList.Clear();
            return retval;
        }

        /// <summary>
        /// stop all services
        /// </summary>
        /// <returns>Operation status</returns>
        public bool StopServices()
        {
            bool retval = true;
            foreach (RpcServer service in m_serviceList)
            {
                service.stop(true);
            }
            m_serviceList.Clear();
            return retval;
        }

        /// <summary>
        /// service thread status change
        /// </summary>
        /// <param name="rpcAvailable">Indicate foillowing service rpc thread state</param>
        /// <returns>Operation status</returns>
        public bool ServiceStateChange(bool rpcAvailable)
        {
            bool retval = true;
            PublishState(rpcAvailable);
            if (rpcAvailable)
            {
                // Waits for boot to finish only after availability has been published.
                WaitBootCompleted();
            }
            else
            {
                m_coreServer.stop(false);
            }

            return retval;
        }

        /*
         * Derived class interface and utilities
         */

        /// <summary>
        /// Start service (and creates services)
        /// </summary>
        /// <param name="connectId">Client connect id</param>
        protected void StartService(int connectId)
        {
            // The core transport is created first so its socket is recorded for
            // CreateClientTransport.
            m_coreServer = new CoreRpcServer(this, CreateListeningTransport(connectId, true));
            CreateServices();

            Thread serviceThread = new Thread(new ThreadStart(coreServiceThread));
            serviceThread.Start();
        }

        public abstract void Start();

        private void coreServiceThread()
        {
            m_coreServer.serviceThread();
            // Once the service thread returns, the core server is cleared and the service is
            // published as unavailable.
            m_coreServer = null;

            PublishState(false);
        }

        private IRpcTransport CreateListeningTransport(int connectId, bool isCore)
        {

            IRpcTransport transport = null;
            if (m_isUsingSockets)
            {
                SocketRpcTransport socketTransport = new SocketRpcTransport(connectId);
                if (isCore)
                {
                    // Only the core listening socket is recorded; service transports are not.
                    m_sockTransport = socketTransport;
                }
                transport = socketTransport;
            }
            else
            {
                transport = new SharedMemoryRpcTransport(connectId);
            }

            return transport;
        }

        /// <summary>
        /// Create a client transport using given connect id, backdoor to server socket transport
        /// </summary>
        /// <param name="connectId">Connect id</param>
        /// <returns>Instance of client transport</returns>
        protected IRpcTransport CreateClientTransport(int connectId)
        {
            IRpcTransport transport = null;
            if (m_isUsingSockets)
            {
                // The client connects back to the address of whoever connected to the core socket,
                // so the core socket must already have a connection.
                transport = new SocketRpcTransport(m_sockTransport.GetClientIPAddress(), connectId);
            }
            else
            {
                transport = new SharedMemoryRpcTransport(connectId);
            }

            return transport;
        }

        /// <summary>
        /// Create (listening) service transport (same as create listening transport except added for semantic clarity).
        /// </summary>
        /// <param name="connectId">Connect id</param>
        /// <returns>Instance of service (listening) transport</returns>
        protected IRpcTransport CreateServiceTransport(int connectId)
        {
            return CreateListeningTransport(connectId, false);
        }

        /// <summary>
        /// Register service rpc server
        /// </summary>
        /// <param name="server">Service rpc server reference</param>
        protected void RegisterService(RpcServer server)
        {
            m_serviceList.Enqueue(server);
        }

        /// <summary>
        /// Create a RPC client
        /// </summary>
        /// <param name="name">Name of service to connect to</param>
        /// <param name="revision">Revision of client</param>
        /// <param name="connectId">Connect port</param>
        /// <param name="outSuccess">Attempt to connect was successful or not</param>
        /// <param name="outClientRev">Actual revision used by client</param>
        /// <returns>Instance of client</returns>
        protected abstract RpcClient CreateClient(string name, int revision, int connectId,
            out bool outSuccess, out int outClientRev);

        /// <summary>
        /// Create services
        /// </summary>
        /// <returns>Operation status</returns>
        protected abstract bool CreateServices();

        protected abstract void PublishState(bool rpcAvailable);

        protected abstract void WaitBootCompleted();
    }
}
