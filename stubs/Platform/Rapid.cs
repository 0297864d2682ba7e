// Stand-in of the vendor's RAPID request/response library (RAPID_Framework) and its connection
// interface: a request is a command, a sequence number and its payload; the answer starts with the
// same sequence number.
using System;
using System.IO;
using System.Text;
using Agilent.SignalSolution.Platform.Common;

namespace Agilent.SignalSolution.Platform.Common
{
    public interface IRapidConnection
    {
        void Send(byte[] data, int length, int timeoutMs);
        void Receive(ref byte[] data, int length, int timeoutMs);
    }
}

namespace RAPID_Framework
{
    public class Request
    {
        private readonly MemoryStream m_payload = new MemoryStream();
        private readonly BinaryWriter m_writer;

        public Request(int command, int sequenceNumber, int maxSize)
        {
            Command = command;
            SequenceNumber = sequenceNumber;
            MaxSize = maxSize;
            m_writer = new BinaryWriter(m_payload, Encoding.ASCII);
        }

        public int Command { get; private set; }
        public int SequenceNumber { get; private set; }
        public int MaxSize { get; private set; }

        public void write(bool value) { m_writer.Write(value); }
        public void write(int value) { m_writer.Write(value); }
        public void write(uint value) { m_writer.Write(value); }
        public void write(float value) { m_writer.Write(value); }
        public void write(double value) { m_writer.Write(value); }
        public void write(string value) { m_writer.Write(value); }

        public byte[] ToArray()
        {
            MemoryStream packet = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(packet);
            writer.Write(Command);
            writer.Write(SequenceNumber);
            writer.Write((int)m_payload.Length);
            writer.Write(m_payload.ToArray());
            return packet.ToArray();
        }
    }

    public class Response
    {
        private readonly BinaryReader m_reader;

        public Response(byte[] data)
        {
            m_reader = new BinaryReader(new MemoryStream(data));
            SequenceNumber = m_reader.ReadInt32();
        }

        public int SequenceNumber { get; private set; }

        public int readint() { return m_reader.ReadInt32(); }
        public uint readuint() { return m_reader.ReadUInt32(); }
        public bool readbool() { return m_reader.ReadBoolean(); }
    }

    /// <summary>
    /// Sends requests over a connection and reads each answer back.
    /// </summary>
    public class Client
    {
        private readonly IRapidConnection m_connection;
        private int m_sequenceNumber;

        public Client(IRapidConnection connection)
        {
            m_connection = connection;
            TimeoutMs = 1000;
        }

        public int TimeoutMs { get; set; }

        protected int incSeqNo()
        {
            return ++m_sequenceNumber;
        }

        protected void Transaction(Request request, int sequenceNumber, int timeoutMs, ref Response response)
        {
            byte[] packet = request.ToArray();
            m_connection.Send(packet, packet.Length, timeoutMs);
            byte[] answer = null;
            m_connection.Receive(ref answer, request.MaxSize, timeoutMs);
            response = new Response(answer);
            if (response.SequenceNumber != sequenceNumber)
                throw new InvalidOperationException(string.Format("RAPID answer {0} does not match request {1}.", response.SequenceNumber, sequenceNumber));
        }
    }
}
