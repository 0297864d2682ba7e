/*
 * Wraps realtime DSP commands as RAPID request and reply exchanges over a connection given to the
 * base client. Every method takes a fresh sequence number from incSeqNo and builds a Request with
 * its own numeric code. It writes its arguments in parameter order and passes the request with
 * TimeoutMs to the base Transaction call, which fills the Response. A few methods then read a
 * status from the reply, while the rest do not read it at all. The order of the write calls is the
 * wire layout, so the sender and the DSP side must agree on it.
 */
using Agilent.SignalSolution.Platform.Common;

namespace Agilent.SS.Diagnostic.Compact
{
    /// <summary>
    ///- RAPID client for the realtime DSP
    /// </summary>
    public class RealtimeDspClient : RAPID_Framework.Client
    {
        /// <summary>
        /// The connection goes to the base client unchanged, and this class keeps no state of its
        /// own.
        /// </summary>
        public RealtimeDspClient(IRapidConnection connection) : base(connection) { }

        /// <summary>
        ///- SHARC control
        /// </summary>
        public bool EnableSharc(bool enable)
        {
            // The same sequence number is used for both the request and the Transaction call, so
            // both must come from one incSeqNo call.
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(151, seq, 4096);
            req.write(enable);
            RAPID_Framework.Response res=null;
            Transaction(req, seq, TimeoutMs, ref res);
            bool retval = false;
            // The reply's first int is read only to move past it, and the status word follows it.
            // For example, a reply of a length then 0 returns true, and a length then 3 returns
            // false.
            int length = res.readint();
            int value = res.readint();
            if (value == 0)
                retval = true;
            else
                retval = false;

            return retval;
        }

        /// <summary>
        /// Sends both rates as doubles, stream rate first, and maps the reply status the way
        /// EnableSharc does: 0 gives true, and anything else gives false.
        /// </summary>
        public bool SendBitRate(double streamBitRate, double usefulBitRate)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(152, seq, 4096);
            req.write(streamBitRate);
            req.write(usefulBitRate);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
            bool retval = false;
            int length = res.readint();
            int value = res.readint();
            if (value == 0)
                retval = true;
            else
                retval = false;

            return retval;
        }

        public bool ResetSharc()
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(150, seq, 4096);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
            // Unlike EnableSharc, this reply carries its result directly as a bool, with no
            // leading int.
            bool retval = res.readbool();
            return retval;
        }

        /// <summary>
        /// Sends one uint under code 100 and returns the bool read from the reply.
        /// </summary>
        public bool SetPhysicalPara(uint para)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(100, seq, 4096);
            req.write(para);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
            bool retval = res.readbool();
            return retval;
        }

        public bool SetPayloadPara(uint para)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(101, seq, 4096);
            req.write(para);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
            bool retval = res.readbool();
            return retval;
        }

        /// <summary>
        /// Sends one bool and returns without reading the reply, so the caller gets no status back.
        /// </summary>
        public void SetMode(bool On)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(100, seq, 4096);

            req.write(On);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }

        /// <summary>
        /// The four ints go out as Mode, I, Q, Marker, and the receiver reads them by position.
        /// </summary>
        public void TestForMitariaVisit(int Mode, int I_amplitude, int Q_amplitude, int Marker)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(101, seq, 4096);

            req.write(Mode);
            req.write(I_amplitude);
            req.write(Q_amplitude);
            req.write(Marker);

            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }

        public void ApplyParameters(bool ApplyEnable)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(105, seq, 4096);

            req.write(ApplyEnable);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }
        /// <summary>
        /// Writes the trigger delay, then the four marker selections from M1 to M4, in that order.
        /// </summary>
        public void ExternalSignalSetting(uint TriggerDelay, uint M1_SEL, uint M2_SEL, uint M3_SEL, uint M4_SEL)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(107, seq, 4096);

            req.write(TriggerDelay);
            req.write(M1_SEL);
            req.write(M2_SEL);
            req.write(M3_SEL);
            req.write(M4_SEL);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }

        /// <summary>
        ///- Write User Bit file. 
        /// </summary>
        public void UserBitFile(uint ID, uint Length, uint[] Data, uint OffsetWord)
        {
            // The layout is ID, Length, the actual word count of Data, each word, then OffsetWord.
            // Length is sent as given and is not checked against Data. For example, 3 words give
            // ID, Length, 3, d0, d1, d2, OffsetWord. A null Data throws at Data.Length before
            // anything is sent.
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(108, seq, 4096);

            req.write(ID);
            req.write(Length);
            int size = Data.Length;
            req.write(size);
            for (int i = 0; i < size; i++)
            {
                req.write(Data[i]);
            }
            req.write(OffsetWord);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }

        public void AUX_IN_control(uint Port_sel, uint Polarity, uint Sample_delay)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(109, seq, 4096);

            req.write(Port_sel);
            req.write(Polarity);
            req.write(Sample_delay);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }

        /// <summary>
        /// The array is both input and output: its length and words are sent, and the reply's words
        /// overwrite it from index 0. The reply count must not exceed data.Length, or the loop
        /// throws IndexOutOfRangeException. A shorter reply leaves the tail as it was; for example,
        /// a 4-word array answered with 2 words keeps its last 2 words.
        /// </summary>
        public void DiagDataRead(ref uint[] data)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(110, seq, 4096);
            int size = data.Length;
            req.write(size);
            for (int i = 0; i < size; i++)
            {
                req.write(data[i]);
            }
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
            size = res.readint();
            for (int i = 0; i < size; i++)
            {
                data[i] = res.readuint();
            }
        }

        /// <summary>
        /// Returns the raw uint read from the reply for the given register ID, with no status
        /// check.
        /// </summary>
        public uint QueryStatus(int RegID)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(111, seq, 4096);

            req.write(RegID);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
            uint retval = res.readuint();
            return retval;
        }

        public void DiagResetFPGA()
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(108, seq, 4096);
            
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }
        
        /// <summary>
        /// The channel number, PRN ID, data word and DAC scale go out as ints, then Doppler and
        /// delay as floats, in that order.
        /// </summary>
        public void DiagSetChannel(int chNo, int prnId, int dataWord, int dacScale, float dopplerHz, float delaySec)
        {
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(109, seq, 4096);
            req.write(chNo);
            req.write(prnId);
            req.write(dataWord);
            req.write(dacScale);
            req.write(dopplerHz);
            req.write(delaySec);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }
        
        /// <summary>
        ///- Send scenario player mode. 
        /// </summary>
        public void SetScenarioPlayerMode(string mode)
        {
            // The mode string is written as one value, and its encoding is left to Request.write.
            int seq = incSeqNo();
            RAPID_Framework.Request req = new RAPID_Framework.Request(102, seq, 4096);

            req.write(mode);
            RAPID_Framework.Response res = null;
            Transaction(req, seq, TimeoutMs, ref res);
        }
    }
}
