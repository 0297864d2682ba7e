// Stand-in of the instrument firmware (the far side of the RPC link), not the real firmware.
// The services the host calls: "FirmwareHost" and "FirmwareAsynch".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Agilent.SS.Host.Compact.Rpc;

namespace Firmware
{
    /// <summary>
    /// Serves functions defined by signature: the inputs are what the host's client method puts,
    /// in order, the outputs what it gets. Types: i int, l long, d double, b bool, s text and
    /// x bytes (each as a byte count, then the bytes), I ints (a count, then the ints).
    /// </summary>
    internal abstract class StandInRpcServer : RpcServer
    {
        private class Function
        {
            public string Name;
            public string[] Inputs;
            public string[] Outputs;
            public Func<object[], object[]> Handler;
        }

        private readonly Dictionary<int, Function> m_functions = new Dictionary<int, Function>();
        private readonly Action<string> m_log;

        protected StandInRpcServer(string name, int revision, IRpcTransport transport, Action<string> log)
            : base(name, revision, transport)
        {
            m_log = log;
        }

        /// <summary>
        /// The handler answers the outputs: ints, longs, doubles and bools go as scalars, a byte
        /// array with its full length, which must be the count the host gets.
        /// </summary>
        protected void Define(int functionCode, string name, string inputs, string outputs = "", Func<object[], object[]> handler = null)
        {
            Func<string, string[]> split = s => s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
            m_functions[functionCode] = new Function { Name = name, Inputs = split(inputs), Outputs = split(outputs), Handler = handler ?? (a => R()) };
        }

        /// <summary>
        /// A failed get or an exception closes the connection without a response.
        /// </summary>
        protected override bool dispatch(int functionCode)
        {
            Function f;
            if (!m_functions.TryGetValue(functionCode, out f))
            {
                return false;
            }
            try
            {
                object[] args = new object[f.Inputs.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    if (!GetValue(f.Inputs[i][0], out args[i]))
                    {
                        return false;
                    }
                }
                object[] results = f.Handler(args);
                m_log(f.Name + Describe(f.Inputs, args) + (results.Length > 0 ? " ->" + Describe(f.Outputs, results) : ""));
                bool ok = beginResponse(0, 0);
                foreach (object o in results)
                {
                    ok = ok && PutValue(o);
                }
                return endResponse() && ok;
            }
            catch (Exception e)
            {
                m_log(f.Name + " failed: " + e.Message);
                return false;
            }
        }

        private bool GetValue(char type, out object value)
        {
            switch (type)
            {
                case 'l': return Scalar(new long[1], v => get(v, 1), out value);
                case 'd': return Scalar(new double[1], v => get(v, 1), out value);
                case 'b': return Scalar(new bool[1], v => get(v, 1), out value);
            }
            int[] n = new int[1];
            bool ok = get(n, 1);
            value = n[0];
            if (type == 'i' || !ok)
            {
                return ok;
            }
            if (n[0] < 0)
            {
                return false;
            }
            if (type == 'I')
            {
                int[] ints = new int[n[0]];
                value = ints;
                return get(ints, ints.Length);
            }
            byte[] bytes = new byte[n[0]];
            ok = get(bytes, bytes.Length);
            value = type == 's' ? (object)Text(bytes) : bytes;
            return ok;
        }

        private static bool Scalar<T>(T[] v, Func<T[], bool> get, out object value)
        {
            bool ok = get(v);
            value = v[0];
            return ok;
        }

        private bool PutValue(object o)
        {
            if (o is int)
            {
                return put(new int[] { (int)o }, 1);
            }
            if (o is long)
            {
                return put(new long[] { (long)o }, 1);
            }
            if (o is double)
            {
                return put(new double[] { (double)o }, 1);
            }
            if (o is bool)
            {
                return put(new bool[] { (bool)o }, 1);
            }
            byte[] b = (byte[])o;
            return put(b, b.Length);
        }

        private static string Describe(string[] names, object[] values)
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                object v = values[i];
                string shown = v is string ? "\"" + v + "\""
                    : v is int[] ? "[" + string.Join(",", (int[])v) + "]"
                    : v is byte[] && names[i][0] == 's' ? "\"" + Text((byte[])v) + "\""
                    : v is byte[] && ((byte[])v).Length > 64 ? "(" + ((byte[])v).Length + " bytes)"
                    : v is byte[] ? BitConverter.ToString((byte[])v).Replace("-", "")
                    : Convert.ToString(v, CultureInfo.InvariantCulture);
                text.Append(' ').Append(names[i].Substring(2)).Append('=').Append(shown);
            }
            return text.ToString();
        }

        protected static object[] R(params object[] outputs)
        {
            return outputs;
        }

        protected static int I(object value)
        {
            return (int)value;
        }

        /// <summary>
        /// UTF-8 text up to the first NUL.
        /// </summary>
        protected static string Text(byte[] b)
        {
            int end = Array.IndexOf<byte>(b, 0);
            return Encoding.UTF8.GetString(b, 0, end < 0 ? b.Length : end);
        }

        /// <summary>
        /// Exactly count bytes holding at most count-1 bytes of text, so it stays NUL-terminated.
        /// </summary>
        protected static byte[] Fill(string text, int count)
        {
            byte[] buf = new byte[Math.Max(0, count)];
            byte[] b = Encoding.UTF8.GetBytes(text ?? "");
            Buffer.BlockCopy(b, 0, buf, 0, Math.Max(0, Math.Min(b.Length, count - 1)));
            return buf;
        }
    }

    /// <summary>
    /// "FirmwareHost" (rev 20190503), function codes 1..67 as in the host's FirmwareHostRpcClient.
    /// </summary>
    internal class FirmwareHostRpcServer : StandInRpcServer
    {
        private readonly Dictionary<string, object[]> m_parameters = new Dictionary<string, object[]>();

        public FirmwareHostRpcServer(FirmwareStandIn fw, StandInFileSystem files, IRpcTransport transport)
            : base("FirmwareHost", FirmwareStandIn.FirmwareHostRevision, transport, fw.HostCall)
        {
            Define(1, "GetModelAndSerialNumber", "i modelBufLen, i serialBufLen", "s model, s serial",
                a => R(Fill(fw.Model, I(a[0])), Fill(fw.SerialNumber, I(a[1]))));
            Define(2, "ResetLicenseIteration", "", "", a => { fw.ResetLicenseIteration(); return R(); });
            Define(3, "IterateNextLicense", "i nameBufLen", "b returningData, s name", a =>
            {
                string name = fw.NextLicense();
                return R(name != null, Fill(name, I(a[0])));
            });
            Define(4, "GetLicenseSubscriptionDate", "s name", "i subscriptionDate", a => R(fw.LicenseSubscriptionDate((string)a[0])));
            Define(5, "SystemResourcesAcquire", "");
            Define(6, "SystemInformRTBoardInfo", "i hwId, s partNum, s serial, s rev, s name, i ofRev, i optionFlags, i extra");
            Define(7, "SystemInformAppHostRevision", "s revision");
            Define(8, "SystemInformStatus", "s text");
            Define(9, "AppPublish", "s name, s id, i type");
            Define(10, "AppAuxMultiplexedModeSupport", "s id, b multiplexed");
            Define(11, "AppSummaryOverallLayout", "s id, I zoneRows");
            Define(12, "AppSummaryZoneLayout", "s id, i zoneIndex, I columnWidths");
            Define(13, "AppIsLoading", "s id");
            Define(14, "AppStateChange", "s id, b state");
            Parameter(15, "AppParameterSetOutputSampleRate", "AppParameterGetOutputSampleRate", "d rateHz");
            Parameter(17, "AppParameterSetOutputRms", "AppParameterGetOutputRms", "d rms");
            Parameter(19, "AppParameterSetAlcState", "AppParameterGetAlcState", "i alcState");
            Parameter(21, "AppParameterSetAwgn", null, "d referenceRms, d ebNoSnrDelta, b isEcNoChannel, s referenceChannel, d integrationBandwidth");
            Define(22, "AppParameterGetAwgn", "i channel, i nameBufLen", "d referenceRms, d ebNoSnrDelta, b isEcNoChannel, s referenceChannel, d integrationBandwidth", a =>
            {
                object[] p = Stored(21, a, 0.0, 0.0, false, "", 0.0);
                p[3] = Fill((string)p[3], I(a[1]));
                return p;
            });
            Parameter(23, "AppParameterSetMarkerRouting", null, "i alcHold, i burstPulse, i altPower, s marker1, s marker2, s marker3, s marker4");
            Define(24, "AppParameterGetMarkerRouting", "i channel, i marker1BufLen, i marker2BufLen, i marker3BufLen, i marker4BufLen",
                "i alcHold, i burstPulse, i altPower, s marker1, s marker2, s marker3, s marker4", a =>
            {
                object[] p = Stored(23, a, 0, 0, 0, "", "", "", "");
                for (int i = 3; i < 7; i++)
                {
                    p[i] = Fill((string)p[i], I(a[i - 2]));
                }
                return p;
            });
            Parameter(25, "AppParameterSetIqOptimizedPath", "AppParameterGetIqOptimizedPath", "i whichPath");
            Parameter(27, "AppParameterSetIqModAtten", "AppParameterGetIqModAtten", "b auto, d attenDb");
            Parameter(29, "AppParameterSetIqOutputSync", null, "i syncMode, i syncMarker, d delayDelta");
            Define(30, "AppParameterGetIqOutputSync", "i channel", "i syncMode, i syncMarker, d delayDelta, i triggerStatus",
                a => Stored(29, a, 0, 0, 0.0).Concat(R(0)).ToArray());
            Parameter(31, "AppParameterSetLegacyAwgn", null, "b state, d snr");
            Define(32, "AppParameterGetLegacyAwgn", "i channel", "b state, d snr, d signalPower, d noiseInChannelPower, d totalNoisePower, d flatNoiseBandwidth",
                a => Stored(31, a, false, 0.0).Concat(R(0.0, 0.0, 0.0, 0.0)).ToArray());
            Parameter(33, "AppParameterSetLegacyTrigger", "AppParameterGetLegacyTrigger", "i source, i continuousMode, i extSource, i extPolarity, d extDelay");
            Parameter(35, "AppParameterSetLegacyOutputPower", "AppParameterGetOutputPower", "d powerDbm");
            Define(37, "AppParameterGetCarrierFrequency", "i channel", "d frequencyHz", a => R(fw.CarrierFrequency));
            Define(38, "AppParameterGetIqOutputVoltage", "i channel, i whichOutput, i numSamples, i periodUs", "d voltage", a => R(0.0));
            Parameter(39, "AppParameterDataTransformerSetMarkerRoutingEnable", "AppParameterDataTransformerGetMarkerRoutingEnable", "b enable");
            string[] plain = { "HwApplyRouting", "HwInitAlignment", "HwCheckBitAlignment", "HwEndAlignment", "HwInitPowerMeasurement", "HwEndPowerMeasurement" };
            for (int i = 0; i < plain.Length; i++)
            {
                Define(41 + i, plain[i], "");
            }
            Define(47, "HwSetPayload", "s name", "b payloadUsed", a =>
            {
                string name = (string)a[0];
                fw.Payload = name.Length > 0 ? name : null;
                return R(name.Length > 0 && files.Exists(name));
            });
            Define(48, "HwArm", "", "b armSuccess", a => R(fw.Payload != null));
            Define(49, "HwPlay", "");
            Define(50, "HwStop", "");
            Define(51, "HwAbort", "");
            Define(52, "HwDataTransformerSetupInformation", "d inputRateHz, d outputRateHz, d rmsTransferFunction, d delaySecs");
            Define(53, "HwDataTransformerFeldsparConfig", "x config");
            Define(54, "SaveStateData", "x data, b dataEnd", "", a => { fw.AddSavedStateChunk((byte[])a[0], (bool)a[1]); return R(); });
            Define(55, "FileSystemMapPath", "s name, i mapPathCount", "s path, i mapPathNumReturned, b useLocal", a =>
            {
                string name = (string)a[0];
                bool local = files.IsLocal(name);
                string path = local ? files.MapLocal(name) : name;
                return R(Fill(path, I(a[1])), Math.Max(0, Math.Min(Encoding.UTF8.GetByteCount(path), I(a[1]) - 1)), local);
            });
            Define(56, "FileSystemGetAttribs", "s name", "l length, l lastModified", a =>
            {
                long length, lastWrite;
                files.GetAttribs((string)a[0], out length, out lastWrite);
                return R(length, lastWrite);
            });
            Define(57, "FileSystemFree", "b checkVolatile", "l bytesFree", a => R(files.Free()));
            Define(58, "FileSystemCopy", "s src, s dest", "b copySuccess", a => R(files.Copy((string)a[0], (string)a[1])));
            Define(59, "FileOpen", "s name, s mode", "i handle", a => R(files.Open((string)a[0], (string)a[1])));
            Define(60, "FileClose", "i handle", "", a => { files.Close(I(a[0])); return R(); });
            Define(61, "FileRead", "i handle, i count", "x data, i numRead", a =>
            {
                byte[] buf = new byte[Math.Max(0, I(a[1]))];
                return R(buf, files.Read(I(a[0]), buf));
            });
            Define(62, "FileWrite", "i handle, x data", "i numWritten", a => R(files.Write(I(a[0]), (byte[])a[1])));
            Define(63, "FileFlush", "i handle", "", a => { files.Flush(I(a[0])); return R(); });
            Define(64, "FileSeek", "i handle, l offset, i anchor", "", a => { files.Seek(I(a[0]), (long)a[1], I(a[2])); return R(); });
            Define(65, "FileTell", "i handle", "l position", a => R(files.Tell(I(a[0]))));
            Define(66, "FileLength", "i handle", "l length", a => R(files.Length(I(a[0]))));
            Define(67, "FileTruncate", "i handle, l length", "", a => { files.Truncate(I(a[0]), (long)a[1]); return R(); });
        }

        /// <summary>
        /// The set (setCode) keeps the values per channel; the get (setCode + 1) answers them, or
        /// 0 and false before any set. A null getName leaves the get to a separate definition.
        /// </summary>
        private void Parameter(int setCode, string setName, string getName, string values)
        {
            Define(setCode, setName, "i channel, " + values, "", a =>
            {
                m_parameters[setCode + "/" + a[0]] = a.Skip(1).ToArray();
                return R();
            });
            if (getName != null)
            {
                object[] defaults = values.Split(',').Select(v => v.Trim()[0]).Select(t => t == 'd' ? 0.0 : t == 'b' ? (object)false : 0).ToArray();
                Define(setCode + 1, getName, "i channel", values, a => Stored(setCode, a, defaults));
            }
        }

        private object[] Stored(int setCode, object[] args, params object[] defaults)
        {
            object[] values;
            return (m_parameters.TryGetValue(setCode + "/" + args[0], out values) ? values : defaults).ToArray();
        }
    }

    /// <summary>
    /// "FirmwareAsynch" (rev 20110331): code 1 ReportMessage.
    /// </summary>
    internal class FirmwareAsynchRpcServer : StandInRpcServer
    {
        public FirmwareAsynchRpcServer(FirmwareStandIn fw, IRpcTransport transport)
            : base("FirmwareAsynch", FirmwareStandIn.FirmwareAsynchRevision, transport, fw.HostCall)
        {
            Define(1, "ReportMessage", "i severity, i number, s text", "", a =>
            {
                fw.AddMessage(new ReportedMessage(I(a[0]), I(a[1]), (string)a[2]));
                return R();
            });
        }
    }
}
