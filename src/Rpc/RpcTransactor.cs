/*
 * Provides a typed, buffered byte stream over an IRpcTransport that both clients and servers build
 * on. It uses one buffer of the transport's preferred size for both directions. internalPut fills
 * the buffer and writes it out when it would overflow; internalGet serves reads from the buffer
 * and refills it from the transport. flushOutput and clearInput empty it between a request and its
 * reply. Each parameter goes on the wire as a 2-byte type tag, then a 4-byte byte count for
 * arrays, then the raw bytes. The typed get and put overloads encode and check that layout.
 */
using System;
using System.Text;


namespace Agilent.SS.Host.Compact.Rpc
{
    internal class RpcTransactor : IDisposable
    {
        /// <summary>
        /// Each parameter is preceded by one of these 2-byte tags, so the receiver can check that
        /// the sender used the same type.
        /// </summary>
        private const short PARAM_BYTE = 4097;
        private const short PARAM_BOOL = 4098;
        private const short PARAM_INT32 = 4099;
        private const short PARAM_FLOAT = 4100;
        private const short PARAM_DOUBLE = 4101;
        private const short PARAM_INT64 = 4102;
        /// <summary>
        /// This flag is ORed into the tag when more than one element is sent. For example, an int
        /// array tag is 4099 | 16384 = 20483, while a single int keeps 4099.
        /// </summary>
        private const short PARAM_ARRAY = 16384;
        private const int RPC_PUT_OUTPUT_COUNT_MAX = 3;
        /// <summary>
        /// These constants mark the start of each call header and each response header. The
        /// receivers compare the first 4 bytes against them.
        /// </summary>
        protected const int RPC_CALL_COOKIE = 484315700;
        protected const int RPC_RESPONSE_COOKIE = 484315701;

        private IRpcTransport m_transport;
        private byte[] m_commBuffer;
        /// <summary>
        /// When writing, this is the number of bytes queued for output. When reading, it is the
        /// number of bytes received into the buffer, and m_commBufferIndex is the next unread one.
        /// </summary>
        private int m_commBufferCount;
        private int m_commBufferIndex;
        private int m_commBufferMax;
        private bool m_isDisposed;
        private int m_revision; 


        protected RpcTransactor(int revision, IRpcTransport transport)
        {
            m_transport = transport;
            // The buffer size comes from the transport. It bounds both how much output is queued
            // before a write and how much is requested per read.
            m_commBufferMax = m_transport.GetOptimalBufferSize();
            m_commBuffer = new byte[m_commBufferMax];
            m_commBufferCount = 0;
            m_commBufferIndex = 0;
            m_revision = revision; 
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public int getRevision()
        {
            return m_revision; 
        }

        /// <summary>
        /// The transport is disposed only through the public Dispose. m_isDisposed makes later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool fromDisposeFunc)
        {
            if (!m_isDisposed)
            {
                if (fromDisposeFunc)
                {
                    m_transport.Dispose();
                }
                m_isDisposed = true;
            }
        }

        /*
         *-------------------- start of get and put functions --------
         */
        /* receive bytes into array */
        protected bool get(int[] val, int count)
        { 
            return this.getParam(PARAM_INT32, 4, val, count); 
        }
        protected bool get(bool[] val, int count)
        {
            return this.getParam(PARAM_BOOL, 1, val, count);
        }
        protected bool get(byte[] val, int count)
        {
            return this.getParam(PARAM_BYTE, 1, val, count);
        }
        protected bool get(float[] val, int count)
        {
            return this.getParam(PARAM_FLOAT, 4, val, count);
        }
        protected bool get(double[] val, int count)
        {
            return this.getParam(PARAM_DOUBLE, 8, val, count);
        }
        protected bool get(long[] val, int count)
        {
            return this.getParam(PARAM_INT64, 8, val, count);
        }
        /// <summary>
        /// count is in elements; count2 is in bytes. A count of 0 or 1 reads only the tag, and then
        /// the data for count 1. A negative count reads nothing and returns false.
        /// </summary>
        private bool getParam(short paramType, int dataSize, Array valArr, int count)
        {
            bool ret = false;
            if (count >= 0)
            {
                if (count > 1)
                {
                    paramType |= PARAM_ARRAY;
                }

                short[] check = new short[1];
                /* get parameter type */
                if (this.internalGet(check, 2) && paramType == check[0])
                {
                    int count2 = count * dataSize;
                    if ((paramType & PARAM_ARRAY) != 0)
                    {
                        /* check data count */
                        int[] receiveCount = new int[1];
                        if (this.internalGet(receiveCount, 4) && receiveCount[0] < count2)
                        {
                            // If the sender's byte count is smaller than expected, only that many
                            // bytes are read. For example, get(int[], 3) expects 12 bytes; if the
                            // sender announces 8, the third element keeps its old value.
                            count2 = receiveCount[0];
                        }
                    }

                    if (count2 > 0)
                    {
                        ret = this.internalGet(valArr, count2);
                    }
                    else
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /* send bytes from array */
        protected bool put(int[] val, int count)
        { 
            return this.putParam(PARAM_INT32, 4, val, count); 
        }
        protected bool put(bool[] val, int count)
        {
            return this.putParam(PARAM_BOOL, 1, val, count);
        }
        protected bool put(byte[] val, int count)
        {
            return this.putParam(PARAM_BYTE, 1, val, count);
        }
        protected bool put(float[] val, int count)
        {
            return this.putParam(PARAM_FLOAT, 4, val, count);
        }
        protected bool put(double[] val, int count)
        {
            return this.putParam(PARAM_DOUBLE, 8, val, count);
        }
        protected bool put(long[] val, int count)
        {
            return this.putParam(PARAM_INT64, 8, val, count);
        }
        /// <summary>
        /// The header is built in a 3-short array: the tag in bytes 0 to 1 and, for arrays, the
        /// byte count in bytes 2 to 5. Only those 2 or 6 bytes are queued before the data.
        /// </summary>
        private bool putParam(short paramType, int dataSize, Array valArr, int count)
        {
            bool ret = false;
            if (count >= 0)
            {
                short[] temp = new short[RPC_PUT_OUTPUT_COUNT_MAX];

                /* put parameter type */
                int putBufferIndex = 2;
                int dataByteCount = dataSize * count;
                if (count > 1)
                {
                    paramType |= PARAM_ARRAY;
                    /* put data byte count */
                    putBufferIndex += 4;
                    byte[] dataByteCountBytes = BitConverter.GetBytes(dataByteCount);
                    // Buffer.BlockCopy offsets are in bytes, so offset 2 lands just after the tag,
                    // even though temp is a short array. BitConverter uses the machine's byte
                    // order.
                    Buffer.BlockCopy(dataByteCountBytes, 0, temp, 2, 4);
                }

                temp[0] = paramType;
                this.internalPut(temp, putBufferIndex);    /* put data only if internal buffer overflow */

                if (count > 0)
                {
                    // For example, put(double[], 5) queues tag 20485, byte count 40, and then 40
                    // data bytes.
                    ret = this.internalPut(valArr, dataByteCount);
                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }

        /*
         *-------------------- start of internalPut and internalGet  --------
         */
        /* put bytes in an internal buffer; send the buffer if it becomes full*/
        protected bool internalPut(Array buf, int bufCount)
        {
            bool ret = false;
            // The test is strict, so this branch never fills the buffer completely.
            if (bufCount + m_commBufferCount < m_commBufferMax)
            {
                Buffer.BlockCopy(buf, 0, m_commBuffer, m_commBufferCount, bufCount);
                m_commBufferCount += bufCount;
                ret = true;
            }
            else
            {
                // Example with a 1024-byte buffer holding 1000 bytes and a 100-byte put: the 1000
                // bytes are written, then the first 24 bytes of buf, then a flush. The other 76
                // bytes are copied to the front of the emptied buffer.
                int firstPutCount = m_commBufferMax - m_commBufferCount;
                /* flush comm buffer and send part of buf */
                int sentByteCount;
                ret = m_transport.Write(m_commBuffer, m_commBufferCount, out sentByteCount);
                m_commBufferCount = 0;
                ret = ret && m_transport.Write(buf, 0, firstPutCount, out sentByteCount);
                ret = ret && m_transport.Flush();        /* send the remainder */
                int remainCount = bufCount - firstPutCount;
                // Whole buffer-sized chunks go straight from buf to the transport. The remainder
                // is reduced by the count actually sent, and at most one buffer's worth is left to
                // queue.
                while (ret && remainCount > m_commBufferMax)
                {
                    ret = m_transport.Write(buf, bufCount - remainCount, m_commBufferMax, out sentByteCount);
                    ret = ret && m_transport.Flush();
                    remainCount -= sentByteCount;
                }
                if (ret && remainCount > 0)
                {
                    Buffer.BlockCopy(buf, bufCount - remainCount, m_commBuffer, 0, remainCount);
                    m_commBufferCount = remainCount;
                }
            }
            return ret;
        }

        /* get bytes from an internal buffer; read more bytes when the buffered ones run out */
        protected bool internalGet(Array buf, int bufCount)
        {
            bool ret = false;
            // Unread bytes are m_commBufferCount minus m_commBufferIndex, and bufCount is in
            // bytes, not elements.
            if (m_commBufferCount - m_commBufferIndex >= bufCount)
            {
                Buffer.BlockCopy(m_commBuffer, m_commBufferIndex, buf, 0, bufCount);
                m_commBufferIndex += bufCount;
                ret = true;
            }
            else
            {
                /* get entire buffer contents (if any) */
                int firstGetCount = m_commBufferCount - m_commBufferIndex;
                Buffer.BlockCopy(m_commBuffer, m_commBufferIndex, buf, 0, firstGetCount);
                int currGetCount = firstGetCount;
                m_commBufferIndex += firstGetCount;
                ret = true;
                // Requests larger than the buffer are read straight into the caller's array, a
                // buffer's worth at a time, so they skip the internal buffer.
                while (ret && bufCount - currGetCount > m_commBufferMax)
                {
                    int actuallyReadCount;
                    ret = m_transport.Read(buf, currGetCount, m_commBufferMax, out actuallyReadCount);
                    currGetCount += actuallyReadCount;
                }
                // Example: 6 bytes unread and 12 wanted. The 6 are copied, and a read of, say, 50
                // bytes refills the buffer. The next 6 are copied and the index is set to 6, which
                // leaves 44 bytes for the next get.
                while (ret && currGetCount < bufCount)
                {
                    /* read another record into the "empty" buffer; a failed read leaves it empty */
                    ret = this.m_transport.Read (m_commBuffer, 0, m_commBufferMax, out m_commBufferCount);
                    /* copy part or all from there */
                    int reqByteCount = bufCount - currGetCount > m_commBufferCount ? m_commBufferCount : bufCount - currGetCount;
                    Buffer.BlockCopy(m_commBuffer, 0, buf, currGetCount, reqByteCount);
                    /* adjust markers */
                    m_commBufferIndex = reqByteCount;
                    currGetCount += reqByteCount;
                }
            }
            return ret;
        }
        /* put contents of output buffer and clear buffer */
        protected bool flushOutput()
        {
            bool ret = false;
            if (m_transport != null)
            {
                // With a null transport the result is false. With nothing queued it is true and
                // nothing is written. Otherwise the count is reset even when the write fails.
                if (m_commBufferCount > 0)
                {
                    int sentByteCount;
                    ret = this.m_transport.Write(m_commBuffer, m_commBufferCount, out sentByteCount);
                    ret = ret && this.m_transport.Flush();
                    m_commBufferCount = 0;
                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }
        /* empty input buffer */
        protected bool clearInput()
        {
            bool ret = false;
            if (m_transport != null)
            {
                // Resetting both markers also discards any output that has not been flushed, so
                // callers flush before clearing.
                this.m_commBufferCount = 0;
                this.m_commBufferIndex = 0;
                ret = true;
            }
            return ret;
        }

        /*
         *-------------------- utility functions --------
         */
        protected IRpcTransport getTransport ()
        {
	        return m_transport;
        }
        public virtual void stop(bool abort)
        {
            // Abort is only reached when abort is true; a plain stop changes nothing at this
            // level.
            if (abort)
            {
                this.m_transport.Abort();
            }
        }
    }
}
