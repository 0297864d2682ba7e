/*
 * Exposes diagnostic hooks under the :DIAGnostic:APPLication:HOST SCPI branch. The constructor
 * wires a settings object, its setting provider and an interceptor that hands out a proxy of those
 * settings. It creates the SCPI reflector only when an application SCPI engine exists. Startup
 * must run after construction: it builds the SCPI tree from the proxy, then starts the provider.
 * When the tree changes, AddScpiCommands registers a TEST command that runs numbered file-system
 * and RPC exercises printing to the console, and a BLOCk query that returns a fixed 4096-byte
 * pattern.
 */
using System;
using System.IO;
using System.Text;

using Agilent.Cdf.Api.ApplicationFramework;
using Agilent.SS.Api;
using Agilent.SS.Api.Parameters;
using Agilent.SS.Framework;
using Agilent.SS.Framework.Scpi;
using Agilent.SS.Host.Compact;
using Agilent.SS.Host.Compact.RpcServices;
using Agilent.SignalSolution.Platform.Common;

namespace Agilent.SS.Host.Compact.Diagnostic
{
	public class InternalTestController
	{
        /// <summary>
        /// Null when no application SCPI engine existed at construction. Startup checks for null,
        /// and AddScpiCommands is reached only through this reflector's event.
        /// </summary>
        protected ScpiReflector m_scpiRef;
        private AppInterceptor m_interceptor;
        private InternalTestSettings m_settings;
        private InternalTestSettingProvider m_settingProvider;

		/// <summary>
        /// Gets a proxy to this instance with our decorator overriden method calls.
        /// </summary>
        /// <value>The proxy.</value>
        [ScpiNodeName("")]
        public InternalTestSettings Proxy
        {
            get
            {
                // Each read asks the interceptor for a proxy over the same settings object. The as
                // cast yields null if the proxy is not an InternalTestSettings.
                return m_interceptor.GetProxy(m_settings) as InternalTestSettings;
            }
        }

        public InternalTestController()
        {
            m_settingProvider = new InternalTestSettingProvider();

            m_settings = new InternalTestSettings();

            // Dynamic proxy for SCPI tree     <- DIAGnostic:APP:HOST
            m_interceptor = new AppInterceptor();
            // Proxy goes through this interceptor, so it is fully set up here before Startup asks
            // for one.
            m_interceptor.SettingsProvider = m_settingProvider;
            m_interceptor.RootTarget = m_settings;

            if (InstrumentApplicationBase.ApplicationScpiEngine != null)    //is InstrumentApplicationBase is not used, scpi parser will never be ready
            {
                m_scpiRef = new ScpiReflector();
                m_scpiRef.ScpiBuilder = new ScpiBuilder();
                m_scpiRef.BaseNodeName = ":DIAGnostic:APPLication:HOST";
                // Commands are registered from the ScpiTreeChanging handler, not directly in this
                // constructor.
                m_scpiRef.ScpiTreeChanging += m_scpiRef_ScpiTreeChanging;
            }
        }

        /// <summary>
        /// Builds the SCPI tree, if a SCPI engine is available, and starts the setting provider.
        /// </summary>
        public void Startup()
        {
            #region m_scpiRef

            if (m_scpiRef != null)
            {
                // Any exception while building the tree is swallowed, so the provider below still
                // starts even if SCPI registration fails.
                try
                {
                    m_scpiRef.BuildScpiTree(Proxy, "Internal Test Settings");
                }
                catch
                {
                }
            }

            #endregion

            m_settingProvider.Startup();
        }

        private void m_scpiRef_ScpiTreeChanging(object sender, EventArgs e)
        {
            AddScpiCommands();
        }

        /// <summary>
        /// Virtual so that a derived class can register more commands. It uses m_scpiRef without a
        /// null check, which holds because only that reflector's event calls it.
        /// </summary>
        protected virtual void AddScpiCommands()
        {
            // Control FSM file playback (vxi11-tcpip127.0.0.1)
            //          TEST 100 <---> fs_Open("test.txt")
            // Test 101 <---> fs_Open("/USER/BBG1/WAVEFORM/test.txt")
            m_scpiRef.SetScpiCommand<int, int, int, int>(@":DIAGnostic:APPLication:HOST:TEST", (id, par1, par2, par3) => InternalTest(id, par1, par2, par3));

            //          BLOCk? returns a fake 4K data block
            m_scpiRef.SetScpiQuery<byte[]>(@":DIAGnostic:APPLication:HOST:BLOCk", () => GetFakeDataBlock());
        }

        //------------------------------------------------------------
        // Test scpi
        //------------------------------------------------------------
        private void InternalTest(int id, int par1, int par2, int par3)
        {
            // Looked up once per command. If no FileSystemBase is registered, the file cases throw
            // a NullReferenceException, which the catch below prints.
            FileSystemBase fs = ServiceProvider.GetService<FileSystemBase>();

            try
            {
                // Unknown IDs fall to default and do nothing. par1 to par3 mean different things
                // in each case and are ignored where a case does not use them.
                switch (id)
                {
                    default:
                        break;

                    case 100:               // read from “test.txt”
                        string fname = "test.txt";
                        Stream fsStr = fs.Open(fname, FileAccess.Read);
                        if (fsStr != null)
                        {
                            int totalRead = 0;
                            byte[] buf = new byte[100];
                            // Reads 100-byte chunks until Read returns 0 and echoes each chunk as
                            // ASCII. A chunk may be shorter than the buffer, so only totalRead
                            // bytes are decoded.
                            while ((totalRead = fsStr.Read(buf, 0, buf.Length)) > 0)
                            {
                                string txt = System.Text.Encoding.ASCII.GetString(buf, 0, totalRead);
                                Console.Write(txt);
                            }
                            fsStr.Close();
                        }
                        else
                        {
                            Console.WriteLine("Error in test #{0}: Could not open file.", id);
                        }
                        break;

                    case 101:              // read from “/USER/BBG1/WAVEFORM/test.txt”
                        string fname1 = "/USER/BBG1/WAVEFORM/test.txt";
                        Stream fsStr1 = fs.Open(fname1, FileAccess.Read);
                        if (fsStr1 != null)
                        {
                            int totalRead = 0;
                            byte[] buf = new byte[100];
                            while ((totalRead = fsStr1.Read(buf, 0, buf.Length)) > 0)
                            {
                                string txt = System.Text.Encoding.ASCII.GetString(buf, 0, totalRead);
                                Console.Write(txt);
                            }
                            fsStr1.Close();
                        }
                        else
                        {
                            Console.WriteLine("Error in test #{0}: Could not open file.", id);
                        }
                        break;

                    case 102:	// TEST 102, <input_location>, <transfer_size>, <loop_count>
                        // <input_location> is 0->Generate in Memory, 1->Physical Drive
                        // <transfer_size> is the size (in bytes) of each write
                        // <loop_count> is number of writes to make.
                        string fname2 = (par1 == 0) ? "test.dat" : "/USER/BBG1/WAVEFORM/test.dat";
                        // A par1 of 0 picks the in-memory file name and any other value picks the
                        // drive path. Tests 103 and 104 use the same rule.
                        Stream fs2 = fs.Open(fname2, FileAccess.Write);
                        if (fs2 != null)
                        {
                            try
                            {
                                int totalWrite = 0;
                                // A negative par2 makes the allocation throw, and the outer catch
                                // reports it. A par2 of 0 writes nothing but still times the loop.
                                byte[] buf = new byte[par2];
                                for (int i = 0; i < par2; i++)
                                {
                                    // Fills the buffer with A to Z repeating, because totalWrite
                                    // wraps modulo 26. For par2 = 28 the buffer is ABC...XYZAB.
                                    buf[i] = (byte)('A' + totalWrite);
                                    totalWrite = (totalWrite + 1) % 26;
                                }

                                DateTime t1 = DateTime.Now;
                                for (int i = 0; i < par3; i++)
                                    fs2.Write(buf, 0, buf.Length);
                                DateTime t2 = DateTime.Now;

                                TimeSpan ts = t2 - t1;
                                // par2 * par3 is int arithmetic and is divided by 1024 as an
                                // integer before the double division. Sub-KB totals round down,
                                // and products over int.MaxValue wrap. For example, 4096 bytes
                                // times 256 writes is 1024 KB, and over 0.5 s that prints 2048
                                // KB/sec. A zero elapsed time prints Infinity, or NaN when the
                                // total is 0.
                                Console.WriteLine("Write time = " + ts.TotalMilliseconds + " ms (" + (par2 * par3 / 1024 / ts.TotalSeconds) + " KB/sec)");
                            }
                            finally
                            {
                                // Closes the stream even when a write throws, and the exception
                                // still reaches the outer catch.
                                fs2.Close();
                            }
                        }
                        else
                        {
                            Console.WriteLine("Error in test #{0}: Could not open file.", id);
                        }
                        break;

                    case 103:	// TEST 103, <input_location>, <transfer_size>
                        // <input_location> is 0->Generate in Memory, 1->Physical Drive
                        // <transfer_size> is the size (in bytes) of each FS.Read() call for the file the test reads

                        string fname3 = (par1 == 0) ? "test.dat" : "/USER/BBG1/WAVEFORM/test.dat";
                        Stream fs3 = fs.Open(fname3, FileAccess.Read);
                        if (fs3 != null)
                        {
                            int totalRead = 0;
                            byte[] buf = new byte[par2];

                            int run = 0;
                            DateTime t1 = DateTime.Now;
                            // Reads to end of file in par2-byte chunks and only counts bytes. With
                            // par2 of 0 the first Read returns 0, so nothing is counted.
                            while ((totalRead = fs3.Read(buf, 0, buf.Length)) > 0)
                            {
                                run += totalRead;
                            }
                            DateTime t2 = DateTime.Now;

                            TimeSpan ts = t2 - t1;
                            // run / 1024 is integer division, so a 1500-byte file reports 1 KB.
                            // The same zero-time rule as test 102 applies.
                            Console.WriteLine("Read time = " + ts.TotalMilliseconds + " ms (" + (run / 1024 / ts.TotalSeconds) + " KB /sec)");

                            fs3.Close();
                        }
                        else
                        {
                            Console.WriteLine("Error in test #{0}: Could not open file.", id);
                        }
                        break;

                    case 104:	// test 104 <file_id> - opens a file and seeks for a while rather than reading
                        string fname4 = (par1 == 0) ? "test.dat" : "/USER/BBG1/WAVEFORM/test.dat";
                        Stream fs4 = fs.Open(fname4, FileAccess.Read);
                        if (fs4 != null)
                        {
                            int totalRead = 0;
                            // The seek sequence below logs the position after each step. For a
                            // 5000-byte file: the read leaves 1024, the forward seek gives 2048,
                            // the seek to the beginning gives 0, to the end 5000, back from the
                            // end 4990, and the final read returns 10 bytes, ending at 5000.
                            byte[] buf = new byte[1024];

                            Console.WriteLine("File length is {0}", fs4.Length);

                            totalRead = fs4.Read(buf, 0, buf.Length);

                            Console.WriteLine("Read {0} bytes, new position is {1}", totalRead, fs4.Position);

                            fs4.Seek(buf.Length, SeekOrigin.Current);

                            Console.WriteLine("Seeked forward {0} bytes, new position is {1}", buf.Length, fs4.Position);

                            fs4.Seek(0, SeekOrigin.Begin);

                            Console.WriteLine("Seeked to beginning, new position is {0}", fs4.Position);

                            fs4.Seek(0, SeekOrigin.End);

                            Console.WriteLine("Seeked to end, new position is {0}", fs4.Position);

                            fs4.Seek(-10, SeekOrigin.End);

                            Console.WriteLine("Seeked back from end, new position is {0}", fs4.Position);

                            totalRead = fs4.Read(buf, 0, buf.Length);

                            Console.WriteLine("Attempted to read {0} bytes, actually got {1} bytes, new position is {2}", buf.Length, totalRead, fs4.Position);

                            fs4.Close();
                        }
                        else
                        {
                            Console.WriteLine("Error in test #{0}: Could not open file.", id);
                        }
                        break;

                    case 105:   // test 105 - emulate the startup of the application that uses TCP/IP VXI11 Transport to go find
                        // MarkerRouting parameters.
                        ParameterTransferBase paramTransfer = ServiceProvider.GetService<ParameterTransferBase>();
                        // Queries three named marker-routing fields for index 1 of a fixed indexer
                        // path into a MarkerRoutingParameters object passed by ref. A missing
                        // ParameterTransferBase throws, and the catch reports it.
                        string indexerPath = "LTE:TDD[:BBG]";  // hard-code for now
                        object parameterBlob = new MarkerRoutingParameters();
                        paramTransfer.QueryParameters(indexerPath, 1, ref parameterBlob, new string[] { "AlcHoldIndex", "BurstPulseIndex", "AlternatePowerIndex" });
                        break;

                    case 106:  // test 106 - obviously return some info from file system.
                        // Calls FileSystemFree with true for the volatile figure and false for the
                        // non-volatile one, matching the printed labels. Without an RPC client
                        // this case does nothing.
                        FirmwareHostRpcClient hostRpcClient = ServiceProvider.GetService<FirmwareHostRpcClient>();
                        if (hostRpcClient != null)
                        {
                            long freeSpace;
                            hostRpcClient.FileSystemFree(true, out freeSpace);
                            Console.WriteLine("Bytes free in volatile file system: {0}", freeSpace);
                            long freeSpaceNv;
                            hostRpcClient.FileSystemFree(false, out freeSpaceNv);
                            Console.WriteLine("Bytes free in non-volatile file system: {0}", freeSpaceNv);
                        }
                        break;

                    case 107:  // test 107 - simulate what it takes to send system information about App Host release ID to the 
                        // firmware host.
                        {
                            // The braces give this case its own scope, so test 108 can declare
                            // rpcClient again.
                            FirmwareHostRpcClient rpcClient = ServiceProvider.GetService<FirmwareHostRpcClient>();
                            if (rpcClient != null)
                            {
                                byte[] revCode = Encoding.ASCII.GetBytes("A.01.23");
                                // Sends a fixed revision string as ASCII bytes along with its byte
                                // count.
                                rpcClient.SystemInformAppHostRevision(revCode, revCode.Length);
                            }
                        }
                        break;

                    case 108:  // test 108 - simulate what it takes to send RTBoard ID info to the firmware host.
                        {
                            FirmwareHostRpcClient rpcClient = ServiceProvider.GetService<FirmwareHostRpcClient>();
                            if (rpcClient != null)
                            {
                                var serialStr = Encoding.ASCII.GetBytes("N5180-12345");
                                var modelStr = Encoding.ASCII.GetBytes("0123456789");
                                var revStr = Encoding.ASCII.GetBytes("A0100");
                                var dspModelStr = Encoding.ASCII.GetBytes("HERMES");
                                // Each fixed string is sent as ASCII bytes followed by its length,
                                // and the leading 1 and trailing 1, 0, 0 are passed as literal
                                // values.
                                rpcClient.SystemInformRTBoardInfo(1, serialStr, serialStr.Length, modelStr, modelStr.Length, revStr, revStr.Length, dspModelStr, dspModelStr.Length, 1, 0, 0);

                            }
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Every exception from any case ends here and is printed with the test ID, so
                // errors go only to the console and not to the SCPI caller.
                Console.WriteLine("Error in test #{0}: {1}", id, e.Message);
            }
        }

        private byte[] GetFakeDataBlock()
        {
            byte[] result = new byte[4096];
            for (int i = 0; i < result.Length; i++)
            {
                // Cycles A to Z by index. Byte 26 is A again, and the last byte, 4095, is 4095 %
                // 26 = 13, which is N.
                result[i] = (byte)('A' + i % 26);
            }
            return result;
        }
	}
}
