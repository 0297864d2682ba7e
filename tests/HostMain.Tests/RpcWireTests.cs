using Agilent.SS.Host.Compact.Rpc;
using Xunit;

namespace HostMain.Tests
{
    public class RpcWireTests
    {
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

        [Fact]
        public void ScalarsArraysAndMessagesLargerThanTheBufferCrossTheLink()
        {
            SocketRpcTransport server = new SocketRpcTransport(0);
            SocketRpcTransport client = new SocketRpcTransport(FirmwareLink.LocalAddress, server.GetConnectionId());
            Assert.True(client.ClientOpen());
            Assert.True(server.ServerAccept());
            Transactor writer = new Transactor(client);
            Transactor reader = new Transactor(server);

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
            Assert.True(writer.Flush());

            int[] scalar = new int[1];
            bool[] flag = new bool[1];
            double[] number = new double[1];
            long[] wide = new long[1];
            int[] ints = new int[3];
            byte[] bytes = new byte[large.Length];
            Assert.True(reader.Get(scalar, 1));
            Assert.True(reader.Get(flag, 1));
            Assert.True(reader.Get(number, 1));
            Assert.True(reader.Get(wide, 1));
            Assert.True(reader.Get(ints, 3));
            Assert.True(reader.Get(bytes, bytes.Length));
            Assert.False(reader.Get(wide, 1));
            Assert.Equal(new object[] { -5, true, 2.5, 1L << 40 }, new object[] { scalar[0], flag[0], number[0], wide[0] });
            Assert.Equal(new[] { 1, 2, 3 }, ints);
            Assert.Equal(large, bytes);

            writer.Dispose();
            reader.Dispose();
        }
    }
}
