/*
 * An in-memory byte queue that acts as a SCPI stream. Writers enqueue bytes and signal an
 * auto-reset event. Readers wait on that event and then drain up to the requested count. Two
 * events let a host notice when the parser is blocked waiting to read, or when output has
 * appeared; ConnectivityServer wires both to one wait handle used by CheckParserStatus.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.Cdf.Api;
using Agilent.Cdf.Api.UI.Scpi;

namespace Agilent.SS.Host.Compact.Scpi
{
    public class ScpiStreamEx : CommonScpiStream
    {
        /// <summary>
        /// Handlers run on the thread that writes or reads, some of them while the queue lock is
        /// held.
        /// </summary>
        public delegate void ScpiStreamExEvent();
        public event ScpiStreamExEvent OnOutputAvailable;
        public event ScpiStreamExEvent OnReaderPending;

        #region Members

        EventWaitHandle     m_inputAvailable;
        /// <summary>
        /// Also serves as the lock for every access to the queue and the pending flag checks.
        /// </summary>
        Queue<byte>         m_buffer;
        string              m_name;
        ScpiParser          m_parser;
        bool                m_readerIsPending;
        /// <summary>
        /// A value of -1 means reads wait with no limit.
        /// </summary>
        int                 m_responseTimeoutMs;

        #endregion

        public ScpiStreamEx(ScpiParser parser, String name, int bufferSize)
            :
            base(name, parser.Tree.StatusSystem)
        {
            Initialize(parser, name, bufferSize, -1, false, false);
        }

        public ScpiStreamEx(ScpiParser parser, String name, int bufferSize, int responseTimeoutMs)
            :
            base(name, parser.Tree.StatusSystem)
        {
            Initialize(parser, name, bufferSize, responseTimeoutMs, false, false);
        }

        public ScpiStreamEx(ScpiParser parser, String name, int bufferSize,
            int responseTimeoutMs, bool debugRead, bool debugWrite)
            :
            base(name, parser.Tree.StatusSystem)
        {
            Initialize(parser, name, bufferSize, responseTimeoutMs, debugRead, debugWrite);
        }

        private void Initialize(ScpiParser parser, String name, int bufferSize, 
            int responseTimeoutMs, bool debugRead, bool debugWrite)
        {
            m_name = name;
            m_parser = parser;
            // The size is only the initial capacity; the queue grows past it.
            m_buffer = new Queue<byte>(bufferSize);
            m_inputAvailable = new EventWaitHandle(false, EventResetMode.AutoReset);
            m_responseTimeoutMs = responseTimeoutMs;
        }


        // Write to the queue and signal that data is available.
        protected override void WriteToStream(byte[] buffer, int offset, int count, bool sendEnd)
        {
            // Empty writes neither signal nor raise OnOutputAvailable.
            if (count > 0)
            {
                lock (m_buffer)
                {
                    for (int i = 0; i < count; i++)
                    {                        
                        m_buffer.Enqueue(buffer[i + offset]);
                    }
                    SignalInputAvailable();
                }
            }
        }

        /// <summary>
        /// Returns zero when the response timeout passes with nothing queued.
        /// </summary>
        protected override int ReadFromStream(byte[] buffer, int offset, int count)
        {
            int numRead = 0;

            WaitForInput();

            lock (m_buffer)
            {
                // Resets and then re-sets only if bytes remain, so the event matches the queue.
                // For example, with 10 bytes queued and a count of 4, six remain, so the next read
                // does not block.
                m_inputAvailable.Reset();
                for (int i = 0; i < count && m_buffer.Count > 0; i++)
                {
                    buffer[i + offset] = m_buffer.Dequeue();
                    numRead++;
                }

                if (m_buffer.Count > 0)
                {
                    SignalInputAvailable();
                }
            }
            return numRead;
        }

        public override void Flush()
        {
        }

        void WaitForInput()
        {
            // A zero-timeout wait consumes a pending signal without blocking.
            if (!m_inputAvailable.WaitOne(0, false))
            {
                // Set before the event is raised so that IsReaderWaiting already reports true when
                // the handler runs.
                m_readerIsPending = true;
                if (OnReaderPending != null)
                {
                    OnReaderPending();
                }
                // Waits until a later write wakes it, or for the response timeout (-1: none); a
                // timed-out read returns no bytes.
                m_inputAvailable.WaitOne(m_responseTimeoutMs, false);
            }

            m_readerIsPending = false;
        }

        void SignalInputAvailable()
        {
            m_inputAvailable.Set();

            if (OnOutputAvailable != null)
            {
                OnOutputAvailable();
            }
        }

        /// <summary>
        /// True only while a read is blocked and the queue is still empty.
        /// </summary>
        public bool IsReaderWaiting()
        {
            bool outReaderExists = false;
            lock (m_buffer)
            {
                outReaderExists = (m_buffer.Count == 0) && (m_readerIsPending);
            }
            return outReaderExists;
        }

        public bool IsDataAvailable()
        {
            bool outDataExists = false;
            lock (m_buffer)
            {
                outDataExists = m_buffer.Count > 0;
            }
            return outDataExists;
        }
    }
}
