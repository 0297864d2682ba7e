/*
 * Tests the RPC layer over a real socket pair, with SocketRpcTransport on both ends and a small
 * RpcTransactor subclass that exposes its protected put, get and flushOutput. The first test
 * writes scalars, an int array and a large byte array, flushes, then reads them back in the same
 * order and types. The second test writes raw bytes by hand. It shows that a value split over
 * several writes is read whole, and that once the peer closes, every get and put fails. The third
 * test feeds FirmwareHostRpcClient hand-built 12-byte responses and checks which one it accepts.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Agilent.SS.Host.Compact.Rpc;
using Agilent.SS.Host.Compact.RpcServices;
using Xunit;

namespace HostMain.Tests
{
    public class RpcWireTests
    {
        /// <summary>
        /// Passes 1 and the transport to RpcTransactor. The overloads only widen access to the
        /// protected methods.
        /// </summary>
        private class Transactor : RpcTransactor
        {
            public Transactor(IRpcTransport transport)
                : base(1, transport)
            {
            }

            public bool Put(int[] value, int count) { return put(value, count); }
            public bool Put(bool[] value, int count) { return put(value, count); }
            public bool Put(double[] value, int count) { return put(value, count); }
            public bool Put(long[] value, int count) { return put(value, count); }
            public bool Put(byte[] value, int count) { return put(value, count); }
            public bool Get(int[] value, int count) { return get(value, count); }
            public bool Get(bool[] value, int count) { return get(value, count); }
            public bool Get(double[] value, int count) { return get(value, count); }
            public bool Get(long[] value, int count) { return get(value, count); }
            public bool Get(byte[] value, int count) { return get(value, count); }
            public bool Flush() { return flushOutput(); }
        }

        private static void Connect(out SocketRpcTransport server, out SocketRpcTransport client)
        {
            // Port 0 lets the system choose. The client connects to whatever GetConnectionId
            // reports for the server, and the accept follows the open on the same thread.
            server = new SocketRpcTransport(0);
            client = new SocketRpcTransport(FirmwareLink.LocalAddress, server.GetConnectionId());
            Assert.True(client.ClientOpen());
            Assert.True(server.ServerAccept());
        }

        [Fact]
        public void ScalarsArraysAndMessagesLargerThanTheBufferCrossTheLink()
        {
            SocketRpcTransport server, client;
            Connect(out server, out client);
            Transactor writer = new Transactor(client);
            Transactor reader = new Transactor(server);

            // The array is 3 * 1450 + 7 = 4357 bytes, which is not a multiple of 1450. Each byte
            // is i * 7 truncated to a byte (i = 40 gives 280, stored as 24), so a shifted or lost
            // chunk shows up in the comparison.
            byte[] large = new byte[3 * 1450 + 7];
            for (int i = 0; i < large.Length; i++)
                large[i] = (byte)(i * 7);
            Assert.True(writer.Put(new[] { -5 }, 1));
            Assert.True(writer.Put(new[] { true }, 1));
            Assert.True(writer.Put(new[] { 2.5 }, 1));
            Assert.True(writer.Put(new[] { 1L << 40 }, 1));
            Assert.True(writer.Put(new[] { 1, 2, 3 }, 3));
            Assert.True(writer.Put(large, large.Length));
            Assert.True(writer.Put(new[] { 9.0 }, 1));
            // Flush runs before any read, so everything written goes out before the reader starts.
            Assert.True(writer.Flush());

            int[] scalar = new int[1];
            bool[] flag = new bool[1];
            double[] number = new double[1];
            long[] wide = new long[1];
            int[] ints = new int[3];
            byte[] bytes = new byte[large.Length];
            // Reads use the same types and counts as the writes, in the same order.
            Assert.True(reader.Get(scalar, 1));
            Assert.True(reader.Get(flag, 1));
            Assert.True(reader.Get(number, 1));
            Assert.True(reader.Get(wide, 1));
            Assert.True(reader.Get(ints, 3));
            Assert.True(reader.Get(bytes, bytes.Length));
            // Everything written has been read, so one more get returns false.
            Assert.False(reader.Get(wide, 1));
            Assert.Equal(new object[] { -5, true, 2.5, 1L << 40 }, new object[] { scalar[0], flag[0], number[0], wide[0] });
            Assert.Equal(new[] { 1, 2, 3 }, ints);
            Assert.Equal(large, bytes);

            writer.Dispose();
            reader.Dispose();
        }

        private static void Send(SocketRpcTransport transport, params byte[][] parts)
        {
            byte[] data = parts.SelectMany(p => p).ToArray();
            int written;
            Assert.True(transport.Write(data, data.Length, out written));
        }

        /// <summary>
        /// The header of a byte array parameter: its type and its byte count.
        /// </summary>
        private static byte[] ByteArrayHeader(int count)
        {
            // Six bytes: the type as a 2-byte short (4097 | 16384 = 20481), then the count as a
            // 4-byte int, both in BitConverter's machine byte order.
            return BitConverter.GetBytes((short)(4097 | 16384)).Concat(BitConverter.GetBytes(count)).ToArray();
        }

        [Fact]
        public void AValueArrivingInPartsIsReadWholeAndABrokenLinkFailsEveryCall()
        {
            SocketRpcTransport server, client;
            Connect(out server, out client);
            Transactor reader = new Transactor(server);

            byte[] data = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            byte[] value = new byte[100];
            // The header and the first 50 bytes go out before the read starts. The other 50 bytes
            // arrive in two parts 300 ms apart while Get waits, and Get must still return all 100
            // in order.
            Send(client, ByteArrayHeader(100), data.Take(50).ToArray());
            Task<bool> get = Task.Run(() => reader.Get(value, 100));
            Thread.Sleep(300);
            Send(client, data.Skip(50).Take(25).ToArray());
            Thread.Sleep(300);
            Send(client, data.Skip(75).ToArray());
            Assert.True(get.Wait(5000) && get.Result);
            Assert.Equal(data, value);

            // The header announces 5000 bytes but only 100 follow before the client closes, so the
            // pending Get cannot complete and must return false within 5 s.
            Send(client, ByteArrayHeader(5000), data);
            client.Dispose();
            Task<bool> large = Task.Run(() => reader.Get(new byte[5000], 5000));
            Assert.True(large.Wait(5000));
            Assert.False(large.Result);
            // After the link breaks, later gets fail too, on every call.
            Assert.False(reader.Get(new int[1], 1));
            Assert.False(reader.Get(new int[1], 1));

            // A 10000-byte put to the closed peer also fails. It runs on a task so the wait stays
            // bounded.
            Task<bool> put = Task.Run(() => reader.Put(new byte[10000], 10000));
            Assert.True(put.Wait(5000));
            Assert.False(put.Result);
            reader.Dispose();
        }

        [Fact]
        public void AResponseWithAnErrorCodeOrAWrongCookieFailsTheCall()
        {
            SocketRpcTransport server, transport;
            Connect(out server, out transport);
            FirmwareHostRpcClient client = new FirmwareHostRpcClient(transport);
            int written;

            // Each response is three ints written as 12 bytes, and each ResetLicenseIteration call
            // consumes the one written just before it. This response has the same first word as
            // the accepted one below but a last word of 1, and the call fails.
            Assert.True(server.Write(new[] { 484315701, 0, 1 }, 0, 12, out written));
            Assert.False(client.ResetLicenseIteration());
            // A different first word together with a last word of 0 also fails.
            Assert.True(server.Write(new[] { 484315700, 0, 0 }, 0, 12, out written));
            Assert.False(client.ResetLicenseIteration());
            // Accepted: a first word of 484315701 and a last word of 1 << 16, which is 65536.
            Assert.True(server.Write(new[] { 484315701, 0, 1 << 16 }, 0, 12, out written));
            Assert.True(client.ResetLicenseIteration());
            client.Dispose();
            server.Dispose();
        }
    }
}
