namespace Agilent.SS.Host.Compact.Rpc
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Implements shared memory communication between two threads on a Windows CE device
    /// using kernel events for synchronization
    /// </summary>
    class SharedMemoryRpcTransport : IRpcTransport, IDisposable
    {
        /// <summary>
        /// Base name for the event used to signal that a transmit buffer is available
        /// </summary>
        private const string FREE_EVENT_NAME = "RPCTRANSPORT_FREE_";

        /// <summary>
        /// Base name for the event used to signal that a buffer is available from server
        /// </summary>
        private const string SERVER_DATA_EVENT_NAME = "RPCTRANSPORT_SERVER_";

        /// <summary>
        /// Base name for the event used to signal that a buffer is available from client
        /// </summary>
        private const string CLIENT_DATA_EVENT_NAME = "RPCTRANSPORT_CLIENT_";
        
        /// <summary>
        /// Base name for the event used to keep track of whether server or client is still alive
        /// </summary>
        private const string KEEPALIVE_EVENT_NAME = "RPCTRANSPORT_KEEPALIVE_";

        /// <summary>
        /// Base name for the shared memory file map
        /// </summary>
        private const string FILE_MAP_NAME = "RPCTRANSPORT_FILE_";

        /// <summary>
        /// Milliseconds to wait between checks of abort status during I/O
        /// </summary>
        private const int IO_POLL_ABORT_WAIT_MS = 500;

        /// <summary>
        /// Space reserved at the top of the transmit buffer for control information
        /// </summary>
        private const int TRANSMIT_HEADER_BYTES = 64;
        
        /// <summary>
        /// Maximum bytes to write to the transmit buffer
        /// </summary>
        private const int MAX_BYTES_TRANSMIT = 32768;
        
        /// <summary>
        /// Shared memory size 
        /// </summary>
        private const int SHARED_MEM_SIZE = TRANSMIT_HEADER_BYTES + MAX_BYTES_TRANSMIT;

        // Member data
        private static int s_NextUnusedId = 32768;
        private WinCeEventHandle m_freeEvent;
        private WinCeEventHandle m_serverDataAvailEvent;
        private WinCeEventHandle m_clientDataAvailEvent;
        private WinCeEventHandle m_keepAliveEvent;
        private WinCeSharedMemory m_sharedMemory;
        private int m_id;
        private bool m_isServer;
        private bool m_isValid;
        private bool m_isDisposed;
        private bool m_abort;
        private bool m_controlBuffer;

        /// <summary>
        /// Constructs a new instance of the shared memory transport object
        /// </summary>
        /// <param name="id">Connection identifier to use. If 0, the next unused identifier is used</param>
        public SharedMemoryRpcTransport(int id)
        {
            // Automatically chosen ids start at 32768 and the counter is not thread safe, so
            // transports built on several threads at once may get the same id.
            if (id == 0)
            {
                // Choose the next unused identifier
                id = s_NextUnusedId;
                s_NextUnusedId++;
            }

            m_id = id;
            // Only names are stored here; the kernel objects are created or opened later by
            // ServerAccept or ClientOpen.
            m_freeEvent = new WinCeEventHandle(FREE_EVENT_NAME + m_id);
            m_serverDataAvailEvent = new WinCeEventHandle(SERVER_DATA_EVENT_NAME + m_id);
            m_clientDataAvailEvent = new WinCeEventHandle(CLIENT_DATA_EVENT_NAME + m_id);
            m_keepAliveEvent = new WinCeEventHandle(KEEPALIVE_EVENT_NAME + m_id);
            m_sharedMemory = new WinCeSharedMemory(FILE_MAP_NAME + m_id, SHARED_MEM_SIZE);
        }

        /// <summary>
        /// Cleanup when object is destroyed. This calls the Dispose method.
        /// <see cref="Dispose"/>
        /// </summary>
        ~SharedMemoryRpcTransport()
        {
            this.Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// Implements IDisposable interface.
        /// <see cref="IDisposable.Dispose"/>
        /// </summary>
        public void Dispose()
        {
            // The standard Dispose pattern has been implemented.
            // See the "Framework Deign Guidlines" section "Defining Finalize and Dispose to 
            // clean Up Unmanaged Resources" for more details.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets called to do the actual Dispose process.
        /// </summary>
        /// <param name="disposeManaged">This indicates that should dispose managed objects.</param>
        protected void Dispose(bool disposeManaged)
        {

            // Handles are closed only when called from Dispose, never from the finalizer; each
            // wrapper has its own finalizer for that case.
            if (!m_isDisposed)
            {
                // Dispose of *managed* objects, this function maybe called by the destructor.
                // So we need to be able ignore if it is called twice.
                if (disposeManaged)
                {
                    // Set before closing so that any loop still waiting in Read, Write or
                    // ServerAccept leaves after its current poll instead of using a closed object.
                    m_abort = true;

                    // Only one of the two closes acts, depending on which side opened the
                    // transport.
                    this.ClientClose();
                    this.ServerClose();
                }

                m_isDisposed = true;
            }
        }
        #endregion

        #region IRpcTransport Members

        /// <summary>
        /// Actions performed by client to open its end of the connection
        /// </summary>
        /// <returns>True if the connection was opened, false if not</returns>
        /// <see cref="IRpcTransport.ClientOpen"/>
        public bool ClientOpen()
        {
            bool b = false;

            // The client opens the server's events by name and does not open the keep-alive event,
            // so the server must have run ServerAccept first.
            if (!m_isValid)
            {
                m_isValid = m_freeEvent.Open();
                m_isValid = m_isValid && m_serverDataAvailEvent.Open();
                m_isValid = m_isValid && m_clientDataAvailEvent.Open();
                m_isValid = m_isValid && m_sharedMemory.Attach();
            }
            
            if (m_isValid)
            {
                m_isServer = false;
                // Wakes the server waiting in ServerAccept; after connecting, that event is reused
                // for client-to-server data.
                m_serverDataAvailEvent.Set(); // notify the server of our connection attempt
								b = true;
            }
						
            return b;
        }

        /// <summary>
        /// Actions performed by client to close its end of the connection
        /// </summary>
        /// <returns>True if the connection was closed, false if not</returns>
        /// <see cref="IRpcTransport.ClientClose"/>
        public bool ClientClose()
        {
            bool b = false;
						
            if (!m_isServer)
            {
                this.DeallocateConnectionObjects();
                b = true; // the client sent the reset event, we don't need to wait for server
            }

            return (b);
        }

        /// <summary>
        /// Actions performed by server to open its end of the connection
        /// </summary>
        /// <returns>True if the connection was opened, false if not</returns>
        /// <see cref="IRpcTransport.ServerAccept"/>
        public bool ServerAccept()
        {
            bool b = false;

            // Each Create fails with ERROR_ALREADY_EXISTS when another process already owns the
            // name, so only one server per id can succeed.
            if (!m_isValid)
            {
                m_isValid = m_sharedMemory.Create();
                m_isValid = m_isValid && m_keepAliveEvent.Create(false /* manual reset */, false /* default state */);
                m_isValid = m_isValid && m_serverDataAvailEvent.Create(false, false);
                m_isValid = m_isValid && m_clientDataAvailEvent.Create(false, false);
                m_isValid = m_isValid && m_freeEvent.Create(false, false);
            }
            
            if (m_isValid)
            {
                m_isServer = true;
                bool connected = false;
                // Polls every IO_POLL_ABORT_WAIT_MS so that Abort can end the wait; with no client
                // and no abort it never returns.
                while (!connected) // loop until connection or abort
                {
                    if (m_serverDataAvailEvent.WaitTimeout(IO_POLL_ABORT_WAIT_MS))
                    {
                        // Releases the buffer for the first Write.
                        m_freeEvent.Set(); // notify the client we are all set up now
                        connected = true;
                        b = true;
                    }
                    else if (m_abort)
                    {
                        connected = true;
                        b = false;
                    }
                }
            }

            return b; 
        }

        /// <summary>
        /// Actions performed by server to close its end of the connection.
        /// The server actions only count when the client is not still sending data.
        /// </summary>
        /// <returns>True if the connection was closed, false if not</returns>
        /// <see cref="IRpcTransport.ServerClose"/>
        public bool ServerClose()
        {
            bool b = false;

            if (m_isServer)
            {
                this.DeallocateConnectionObjects();
                b = true; // the client sent the reset event, we don't need to wait for server
            }

            return b;
        }

        /// <summary>
        /// Close and delete connection objects
        /// </summary>
        private void DeallocateConnectionObjects()
        {
            // Objects are disposed and set to null, so the transport cannot be opened again
            // afterwards.
            if (m_freeEvent != null)
            {
                m_freeEvent.Dispose();
                m_freeEvent = null;
            }

            if (m_serverDataAvailEvent != null)
            {
                m_serverDataAvailEvent.Dispose();
                m_serverDataAvailEvent = null;
            }

            if (m_clientDataAvailEvent != null)
            {
                m_clientDataAvailEvent.Dispose();
                m_clientDataAvailEvent = null;
            }

            if (m_keepAliveEvent != null)
            {
                m_keepAliveEvent.Dispose();
                m_keepAliveEvent = null;
            }

            if (m_sharedMemory != null)
            {
                m_sharedMemory.Dispose();
                m_sharedMemory = null;
            }

            m_isValid = false;
        }

        /// <summary>
        /// Returns the optimal transmit buffer size for this IRpcTransport implementation
        /// </summary>
        /// <returns>Number of bytes in an optimized data buffer</returns>
        /// <see cref="IRpcTransport.GetOptimalBufferSize"/>
        public int GetOptimalBufferSize()
        {
            return MAX_BYTES_TRANSMIT;
        }

        /// <summary>
        /// Returns the integer identifier for the current connection
        /// </summary>
        /// <returns>The client/server connection identifier</returns>
        /// <see cref="IRpcTransport.GetConnectionId"/>
        public int GetConnectionId()
        {
            return m_id;
        }

        /// <summary>
        /// Send bytes through the connection
        /// </summary>
        /// <param name="buf">A buffer of bytes to write out</param>
        /// <param name="bufCount">Number of bytes in the buffer</param>
        /// <param name="bytesWritten">How many bytes done were written out</param>
        /// <returns>True if bytes successfully written</returns>
        /// <see cref="IRpcTransport.Write(byte[], int, out int)"/>
        public bool Write(byte[] buf, int bufCount, out int bytesWritten)
        {
            bool b = false;
            bytesWritten = 0;
            
            if (m_isValid)
            {
                bool dataWritten = false;
                while (!dataWritten) // loop until timeout, write, or abort
                {
                    // Once this side holds the buffer, later writes skip the wait until Flush
                    // releases it, so one message can be built from several writes.
                    if (m_controlBuffer || m_freeEvent.WaitTimeout(IO_POLL_ABORT_WAIT_MS))
                    {
                        // Client has exclusive lock on the buffer control information,
                        // OR buffer is free to write.
                        m_controlBuffer = true;
                        
                        IntPtr sharedMemory = m_sharedMemory.BaseAddress;
                        // Header value is the end of data already written, so consecutive writes
                        // append rather than overwrite.
                        int writtenOffset = Marshal.ReadInt32(sharedMemory);

                        // An out-of-range header ends the call with false without writing
                        // anything, and the buffer stays held.
                        if (writtenOffset < 0 || writtenOffset > MAX_BYTES_TRANSMIT)
                        {
                            // Buffer control information is out of range; nothing can be written
                            dataWritten = true;
                            continue;
                        }
                        
                        // if the length of the message that caller is trying to 
                        // send is > MAX_BYTES_TRANSMIT then only write upto MAX_BYTES_TRANSMIT 
                        // and the caller is responsible for sending rest of the 
                        // message to core

                        int numToWrite = 0;
                        // Writes are cut short at the buffer end; with 32000 bytes already
                        // written, a 1000-byte write stores only 768 bytes and reports
                        // bytesWritten as 768.
                        if (bufCount > MAX_BYTES_TRANSMIT - writtenOffset)
                        {
                            numToWrite = MAX_BYTES_TRANSMIT - writtenOffset;
                        }
                        else
                        {
                            numToWrite = bufCount;
                        }

                        // Address arithmetic through ToInt32 assumes 32-bit pointers.
                        IntPtr destinationAddress = new IntPtr(sharedMemory.ToInt32() + TRANSMIT_HEADER_BYTES + writtenOffset);
                        Marshal.Copy(buf, 0, destinationAddress, numToWrite);
                        Marshal.WriteInt32(sharedMemory, writtenOffset + numToWrite);
                        b = true;
                        dataWritten = true;
                        bytesWritten += numToWrite;
                    }
                    else if (m_abort)
                    {
                        dataWritten = true;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Send bytes through the connection
        /// </summary>
        /// <param name="buf">Buffer of bytes written through this method</param>
        /// <param name="bufOffset">First byte index to write from buf</param>
        /// <param name="bufCount">Total number of bytes requested to write</param>
        /// <param name="bytesWritten">How many bytes actually got written out</param>
        /// <returns>True if bytes successfully written</returns>
        /// <see cref="IRpcTransport.Write(Array, int, int, out int)"/>
        public bool Write(Array buf, int bufOffset, int bufCount, out int bytesWritten)
        {
            // Copies the requested range into a fresh byte array so the byte overload can write
            // from index zero.
            byte[] bufToWrite = new byte[bufCount];
            Buffer.BlockCopy(buf, bufOffset, bufToWrite, 0, bufCount);

            return this.Write(bufToWrite, bufCount, out bytesWritten);
        }

        /// <summary>
        /// Read bytes from the connection
        /// </summary>
        /// <param name="buf">Buffer of bytes read through this method</param>
        /// <param name="bufOffset">First byte index to write into buf</param>
        /// <param name="numToRead">Total number of bytes requested to read</param>
        /// <param name="bytesRead">How many bytes actually got read</param>
        /// <returns>True if any bytes were successfully read</returns>
        /// <see cref="IRpcTransport.Read(byte[], int, int, out int)"/>
        public bool Read(byte[] buf, int bufOffset, int numToRead, out int bytesRead)
        {
            bool b = false;
            bytesRead = 0;
            
            if (m_isValid)
            {
                // Each side waits on the event the other side sets in Flush.
                WinCeEventHandle readEvent = (m_isServer) ? m_serverDataAvailEvent : m_clientDataAvailEvent;
                
                bool readData = false;
                while (!readData) // loop until timeout, read, or abort
                {
                    if (readEvent.WaitTimeout(IO_POLL_ABORT_WAIT_MS))
                    {
                        IntPtr sharedMemory = m_sharedMemory.BaseAddress;

                        // A header value from the peer is clamped to 0..MAX_BYTES_TRANSMIT before
                        // copying.
                        int bytesWritten = Marshal.ReadInt32(sharedMemory);
                        if (bytesWritten < 0)
                        {
                            bytesWritten = 0;
                        }
                        else if (bytesWritten > MAX_BYTES_TRANSMIT)
                        {
                            bytesWritten = MAX_BYTES_TRANSMIT;
                        }
                        // Data beyond numToRead is discarded, since the header is cleared and the
                        // buffer freed after one read.
                        int bytesToRead = (bytesWritten > numToRead) ? numToRead : bytesWritten;
                        IntPtr sourceAddress = new IntPtr(sharedMemory.ToInt32() + TRANSMIT_HEADER_BYTES);
                        Marshal.Copy(sourceAddress, buf, bufOffset, bytesToRead);
                        bytesRead = bytesToRead;
                        // Clearing the header before signalling free lets the next writer start
                        // again at offset zero.
                        Marshal.WriteInt32(sharedMemory, 0);
                        m_freeEvent.Set();
                        b = true;
                        readData = true;
                    }
                    else if (m_abort)
                    {
                        readData = true;
                    }
                }
            }
            
            return b;
        }

        /// <summary>
        /// Read bytes from the connection
        /// </summary>
        /// <param name="buf">Buffer of bytes read through this method</param>
        /// <param name="bufOffset">First byte index to write into buf</param>
        /// <param name="numToRead">Total number of bytes requested to read</param>
        /// <param name="bytesRead">How many bytes actually got read</param>
        /// <returns>True if any bytes were successfully read</returns>
        /// <see cref="IRpcTransport.Read(Array, int, int, out int)"/>
        public bool Read(Array buf, int bufOffset, int numToRead, out int bytesRead)
        {
            bool b = false;
            
            // Returns false when zero bytes were read, even though the inner read succeeded.
            byte[] bytesRead8Bit = new byte[numToRead];
            if (this.Read(bytesRead8Bit, 0, numToRead, out bytesRead))
            {
                System.Buffer.BlockCopy(bytesRead8Bit, 0, buf, bufOffset, bytesRead);
                b = (bytesRead > 0);
            }

            return b;
        }

        /// <summary>
        /// Write the last data written to the connection, regardless of the transmit buffer size
        /// </summary>
        /// <returns>True if the data was flushed</returns>
        /// <see cref="IRpcTransport.Flush"/>
        public bool Flush()
        {
            bool b = false;
            if (m_isValid)
            {
                // Releases exclusive use of the buffer; the next Write waits for the free event
                // again.
                m_controlBuffer = false;
                // Signal receiver that the data is ready to be read from shared buffer.
                WinCeEventHandle signalEvent = ((m_isServer) ? m_clientDataAvailEvent : m_serverDataAvailEvent);
                signalEvent.Set();
                b = true;
            }

            return (b);
        }

        /// <summary>
        /// Interrupt a blocking call to Read or Write
        /// </summary>
        /// <returns>True if the next Read or Write call will immediately return</returns>
        /// <see cref="IRpcTransport.Abort"/>
        public bool Abort()
        {
            // Only a flag; a blocked call notices it after its current poll timeout of up to
            // IO_POLL_ABORT_WAIT_MS, and it cannot be cleared.
            m_abort = true;
            return true;
        }
        
        #endregion
    }

    /// <summary>
    /// Manages .Net Compact Framework usage of event handle win32 API calls
    /// </summary>
    class WinCeEventHandle : IDisposable
    {
				#region Member data

				private static readonly IntPtr HANDLE_INVALID = IntPtr.Zero;
        private IntPtr m_event = WinCeEventHandle.HANDLE_INVALID;
        private bool m_disposed;
        private string m_name;

        #endregion

        #region Win32 constants

        private const int EVENT_ALL_ACCESS = 0x001F0003;
        private const int SYNCHRONIZE = 0x00100000;
        private const int EVENT_RESET = 2;
        private const int EVENT_SET = 3;
        private const int INFINITE = -1;
        private const int WAIT_OBJECT_0 = 0;

        #endregion

        #region Win32 API Calls

        /// <summary>
        /// Win32 call to create an event object
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateEvent(IntPtr attribs, bool manualReset, bool initialState, string name);

        /// <summary>
        /// Win32 call to open an existing event object
        /// </summary>
        [DllImport("coredll.dll")]
        static extern IntPtr OpenEvent(int access, bool inherit, string name);
        
        /// <summary>
        /// Win32 call to close any windows handle
        /// </summary>
        [DllImport( "coredll.dll", SetLastError = true )]
        static extern bool CloseHandle(IntPtr handle);
        
        /// <summary>
        /// Win32 call to do various event operations
        /// </summary>
        [DllImport("coredll.dll")]
        static extern bool EventModify(IntPtr handle, int operation);
        
        /// <summary>
        /// Win32 call to wait for an event to be signaled
        /// </summary>
        [DllImport( "coredll.dll", SetLastError = true )]
        static extern int WaitForSingleObject(IntPtr handle, int msecs);

        #endregion

        /// <summary>
        /// Constructs a new instance of the event handle class, referring to
        /// an event by name
        /// </summary>
        /// <param name="name">Event name to manage</param>
        public WinCeEventHandle(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Object destructor
        /// </summary>
       ~WinCeEventHandle()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Create an event object for signaling between threads
        /// </summary>
        /// <param name="manualReset">True to create a manual-reset, false to create auto-reset</param>
        /// <param name="initialState">Signal state</param>
        /// <returns>True if the event was created</returns>
        public bool Create(bool manualReset, bool initialState)
        {
            bool b = false;

            // Only proceed if we don't already have a valid handle
            if (m_event == WinCeEventHandle.HANDLE_INVALID)
            {
                // SetLastError on the import lets GetLastWin32Error report whether the named event
                // already existed.
                m_event = CreateEvent(WinCeEventHandle.HANDLE_INVALID, manualReset, initialState, m_name);
                
                // Check to see if things worked alright
                if ((int)m_event != WinCeEventHandle.HANDLE_INVALID.ToInt32())
                {
                    int errorCode = Marshal.GetLastWin32Error();
                    // An existing event counts as failure because the server must own new objects;
                    // the handle is closed and the wrapper is left without one.
                    if ( errorCode != 0x000000B7 ) // ERROR_ALREADY_EXISTS
                    {
                        b = true;
                    }
                    else
                    {
                        // Special case: Open() was required instead of Create()
                        CloseHandle(m_event);
                        m_event = WinCeEventHandle.HANDLE_INVALID;
                    }
                }
            }

            return b;
        }

        /// <summary>
        /// Opens an existing event object for signaling between threads
        /// </summary>
        /// <returns>True if the event was opened</returns>
        public bool Open()
        {
            bool b = false;

            // Only proceed if we don't already have a valid handle
            if (m_event == WinCeEventHandle.HANDLE_INVALID)
            {
                // Synchronize rights are required for CE
                m_event = OpenEvent(EVENT_ALL_ACCESS | SYNCHRONIZE /* CE-specific */,
                                    false, m_name);

                // Check to see if things worked alright
                if ((int)m_event != WinCeEventHandle.HANDLE_INVALID.ToInt32())
                {
                    b = true;
                }
            }

            return b;
        }

        /// <summary>
        /// Set the event to a signaled state. Any threads waiting for the event will
        /// be allowed to proceed.
        /// </summary>
        public void Set()
        {
            if (m_event != WinCeEventHandle.HANDLE_INVALID)
            {
                // On Windows CE, SetEvent is done through EventModify with EVENT_SET.
                SetEvent(m_event);
            }
        }

        /// <summary>
        /// Wait for the event to be set for a specified amount of time or until the event handle is closed
        /// </summary>
        /// <param name="msecs">Maximum number of milliseconds to wait if nonblocking</param>
        /// <returns>True if the event is signaled, False if a timeout occurred</returns>
        public bool WaitTimeout(int msecs)
        {
            // A negative timeout is treated as zero, so the INFINITE wait is reachable only
            // through WaitForever.
            msecs = (msecs < 0) ? 0 : msecs;
            return this.WaitForSingle(msecs);
        }

        /// <summary>
        /// Wait for the event to be set indefinitely until the event handle is closed
        /// </summary>
        public bool WaitForever()
        {
            return this.WaitForSingle(INFINITE);
        }

        /// <summary>
        /// Waits for the event to be set or until the event handle is closed
        /// </summary>
        ///<param name="msecs">Maximum number of milliseconds to wait if nonblocking</param>
        /// <returns>True if the event has been signaled</returns>
        private bool WaitForSingle(int msecs)
        {
            bool b = false;
            if (m_event != WinCeEventHandle.HANDLE_INVALID)
            {
                int retVal = WaitForSingleObject(m_event, msecs);
                // Only WAIT_OBJECT_0 counts as signalled; a timeout or a failure both return
                // false.
                b = (retVal == WAIT_OBJECT_0);
            }

            return b;
        }

        /// <summary>
        /// Set the event handle as signaled
        /// </summary>
        /// <param name="handle">Win32 handle to an event</param>
        /// <returns>True on success</returns>
        private bool SetEvent(IntPtr handle)
        { 
            return EventModify(handle, EVENT_SET);
        }

        /// <summary>
        /// Set the event handle as non-signaled
        /// </summary>
        /// <param name="handle">Win32 handle to an event</param>
        /// <returns>True on success</returns>
        private bool ResetEvent(IntPtr handle)
        {
            return EventModify(handle, EVENT_RESET);
        }

        #region IDisposable

        /// <summary>
        /// Cleanup and delete any event handles
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup and delete any event handles
        /// </summary>
        /// <param name="disposeManaged"></param>
        private void Dispose(bool disposeManaged)
        {
            // The handle is closed only once, whether reached from Dispose or from the finalizer.
            if (!m_disposed && m_event != WinCeEventHandle.HANDLE_INVALID)
            {
                CloseHandle(m_event);
                m_event = WinCeEventHandle.HANDLE_INVALID;
            }
            m_disposed = true;
        }
        #endregion
    }

    /// <summary>
    /// Manages .Net Compact Framework usage of Windows CE shared memory Win32 API calls
    /// </summary>
    class WinCeSharedMemory : IDisposable
    {
        private static readonly IntPtr HANDLE_INVALID = IntPtr.Zero;
        private IntPtr m_sharedMemHandle = WinCeSharedMemory.HANDLE_INVALID;
        private IntPtr m_sharedMemPtr = IntPtr.Zero;
        private bool m_disposed;
        private string m_name;
        private int m_memSize;

        #region Win32 constants

        private const int PAGE_READWRITE = 0x04;
        private const int FILE_MAP_WRITE = 0x0002;
        private const int ERROR_ALREADY_EXISTS = 183;

        #endregion

        #region Win32 API Calls

        [DllImport("coredll.dll", SetLastError = true)]
        static extern IntPtr CreateFileMapping(
            IntPtr fileHandle, IntPtr attribs,
            int protection,
            int sizeHigh, int sizeLow,
            string name);

        [DllImport("coredll.dll")]
        static extern IntPtr MapViewOfFile(
            IntPtr mapObjHandle,
            int access, int offsetHigh, int offsetLow,
            int numBytesToMap );

        [DllImport("coredll.dll")]
        static extern bool UnmapViewOfFile(IntPtr baseAddress);

        [DllImport("coredll.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        #endregion

        /// <summary>
        /// Constructs a new instance of the shared memory class, referring to
        /// shared memory by name
        /// </summary>
        /// <param name="name">Name of the shared memory object</param>
        /// <param name="memSize">Size of the shared memory object in bytes</param>
        public WinCeSharedMemory(string name, int memSize)
        {
            m_name = name;
            m_memSize = memSize;
        }

        /// <summary>
        /// Object destructor
        /// </summary>
        ~WinCeSharedMemory()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Pointer to shared memory after a Create or Attach call has succeeded
        /// </summary>
        public IntPtr BaseAddress
        {
            get { return m_sharedMemPtr; }
        }

        /// <summary>
        /// Create a named memory object as server or host process
        /// </summary>
        /// <returns>True if the server connection was created</returns>
        public bool Create()
        {
            return this.SetupSharedMemory(true /* create */);
        }

        /// <summary>
        /// Attach to a named memory object as client or peer process
        /// </summary>
        /// <returns>True if the client connection was attached</returns>
        public bool Attach()
        {
            return this.SetupSharedMemory(false);
        }

        /// <summary>
        /// Create or attach named shared memory. Once created, the shared memory
        /// BaseAddress can be used for communications.
        /// </summary>
        /// <param name="create">Server creates the mapped view, client opens it</param>
        /// <returns>True if successful in creating or attaching</returns>
        private bool SetupSharedMemory(bool create)
        {
            bool b = false;
            
            if (m_sharedMemHandle == WinCeSharedMemory.HANDLE_INVALID)
            {
                // Create a system-paged file mapping for shared memory
                IntPtr sharedMemFd = new IntPtr(-1);
                m_sharedMemHandle = CreateFileMapping(
                    sharedMemFd, IntPtr.Zero,
                    PAGE_READWRITE, 0, m_memSize,
                    m_name );

                if (m_sharedMemHandle != WinCeSharedMemory.HANDLE_INVALID)
                {
                    int errNo = Marshal.GetLastWin32Error();
                    bool alreadyExists = (errNo == ERROR_ALREADY_EXISTS);

                    // Determine if both create or both attach were requested
                    if (alreadyExists != create)
                    {
                        // Mapping size 0 maps the whole object.
                        m_sharedMemPtr = MapViewOfFile(
                            m_sharedMemHandle, FILE_MAP_WRITE,
                            0, 0, 0);

                        if (m_sharedMemPtr != WinCeSharedMemory.HANDLE_INVALID)
                        {
                            b = true;
                        }
                    }
                    else
                    {
                        CloseHandle(m_sharedMemHandle);
                        m_sharedMemHandle = WinCeSharedMemory.HANDLE_INVALID;
                    }
                }
            }

            return b;
        }


        #region IDisposable

        /// <summary>
        /// Implements Dispose pattern for this object
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implements Dispose pattern for this object
        /// </summary>
        /// <param name="disposeManaged"></param>
        private void Dispose(bool disposeManaged)
        {
            // The view is unmapped before its mapping handle is closed.
            if (!m_disposed && m_sharedMemHandle != WinCeSharedMemory.HANDLE_INVALID)
            {
                UnmapViewOfFile(m_sharedMemPtr);
                m_sharedMemPtr = WinCeSharedMemory.HANDLE_INVALID;

               CloseHandle(m_sharedMemHandle);
                m_sharedMemHandle = WinCeSharedMemory.HANDLE_INVALID;
            }
            m_disposed = true;
        }
        #endregion

    }
}
