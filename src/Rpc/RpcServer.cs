/*
 * Runs the server side of the protocol for one named service, and keeps a process-wide list of
 * every live service with its name, revision and connection id. The constructor adds the service
 * to the list. serviceThread then accepts connections one after another. For each call it reads
 * the cookie and byte-count header and the function code, then hands off to the subclass's
 * dispatch. Dispatch reads the parameters with get and replies through beginResponse, put and
 * endResponse. When the loop ends, the server disposes itself, which removes its entry from the
 * list and disposes the transport.
 */
using System;
using System.Collections.Generic;


namespace Agilent.SS.Host.Compact.Rpc
{
    #region RpcServerData structure

    internal abstract class RpcServer : RpcTransactor
    {
        private struct RpcServerData
        {
            public string name;
            public int revision;
            public int connectId;
            public RpcServerData(string n, int rev, int id)
            {
                this.name = n;
                this.revision = rev;
                this.connectId = id;
            }
        }
        /// <summary>
        /// This list is shared by all server instances on all threads, so every read and write of
        /// it is done under a lock on the list itself.
        /// </summary>
        private static List<RpcServerData> s_serviceData = new List<RpcServerData>();

        #endregion

        private bool m_receiveConnections;

        public RpcServer(string name, int revision, IRpcTransport transport)
            : base(revision, transport)
        {
            lock (s_serviceData)
            {
                RpcServerData data = new RpcServerData (
                    name, 
                    revision,
                    transport.GetConnectionId());
                s_serviceData.Add(data);
            }

            m_receiveConnections = true;
        }

        /// <summary>
        /// Meant to run on its own thread. It blocks in ServerAccept and in the reads until a
        /// connection or data arrives, so clearing m_receiveConnections only takes effect once one
        /// of those calls returns.
        /// </summary>
        public void serviceThread()
        {
            int[] header = new int[2];
            int[] funcCode = new int[1];

            bool callSuccess = true;
            IRpcTransport transport = getTransport();

            while (this.m_receiveConnections && transport != null && transport.ServerAccept())
            {
                callSuccess = true;             /* each connection starts afresh */
                while (callSuccess && m_receiveConnections && this.internalGet(header, 8))
                {
                    if (header[0] != RPC_CALL_COOKIE)
                    {
                        callSuccess = false;            /* bad cookie; close connection */
                        break;
                    }

                    if (this.internalGet(funcCode, 4))
                    {
                        // A false result from dispatch ends the inner loop, which closes this
                        // connection and goes back to waiting for the next one.
                        callSuccess = this.dispatch(funcCode[0]);
                    }
                }
                transport.ClientClose();
            }
            this.Dispose();
        }

        protected abstract bool dispatch (int functionCode);

        /* a disposed server is no longer listed */
        protected override void Dispose(bool fromDisposeFunc)
        {
            lock (s_serviceData)
            {
                // Every entry whose connection id matches this server's transport is removed, so
                // two services registered with the same id would both be unlisted.
                s_serviceData.RemoveAll(data => data.connectId == getTransport().GetConnectionId());
            }
            base.Dispose(fromDisposeFunc);
        }
        
        protected bool beginResponse (int responseByteCount, int responseCode)
        {
            bool ret = false;
            // Input and output share one buffer, so the unread request bytes must be discarded
            // first. Otherwise the reply would be appended after them.
            this.clearInput();
            int[] response = new int[]{RPC_RESPONSE_COOKIE, responseByteCount, responseCode};
            ret = this.internalPut(response, 12);
            return ret;
        }
        protected bool endResponse ()
        {
            bool ret = false;
            ret = this.flushOutput();
            return ret;
        }

        public override void stop(bool abort)
        {
            base.stop(abort);
            // base.stop aborts the transport only when abort is true; without that, the loop ends
            // only after the current blocking read or accept returns.
            this.m_receiveConnections = false;
        }

        public static int GetServiceCount()
        {
            int retVal = 0;
            lock (s_serviceData)
            {
                retVal = s_serviceData.Count;
            }
            return retVal;
        }
        public static bool GetServiceData(int index, out String name,
            out int rev, out int connectId)
        {
            bool success = false;

            lock (s_serviceData)
            {
                // An index outside 0 to Count-1 returns false, with the outputs set to null, -1
                // and -1.
                if (index >= 0 && index < s_serviceData.Count)
                {
                    name = s_serviceData[index].name;
                    rev = s_serviceData[index].revision;
                    connectId = s_serviceData[index].connectId;
                    success = true;
                }
                else
                {
                    name = null;
                    rev = -1;
                    connectId = -1;
                    /* leave success false */
                }
            }

            return success;
        }
    }
}
