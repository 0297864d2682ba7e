/*
 * Writes the host and application settings to a file path or a writable stream in the layout the
 * recall procedure reads. The layout is an Int32 host-block length followed by its bytes (length 0
 * when there is no host block), an Int32 application count, and per application a BinaryWriter
 * length-prefixed name, an Int32 length and the raw bytes. Failures are rethrown as
 * ApplicationException, and only a file opened here is closed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Agilent.SS.Api;
using Agilent.SS.Application;

namespace Agilent.SS.Host.Compact
{
    public class OneChanSaveProcedure : SaveProcedure
    {
        public HostSaveRecaller SaveHelper { get; private set; }

        public OneChanSaveProcedure(InstrumentController instController)
            : base(instController)
        {
            SaveHelper = new HostSaveRecaller(instController);
        }
        
        protected override void DoTask(params object[] taskArgs)
        {
            // save to memory stream first
            MemoryStream memStream = new MemoryStream();
            List<Pair<String, MemoryStream>> liAppStream = new List<Pair<String, MemoryStream>>();

            Stream stream = null;
            Boolean openFile = false;
            try
            {
                // single filename or stream argument
                String filename = taskArgs[0] as String;
                if (filename == null)
                {
                    // stream passed in
                    stream = taskArgs[0] as Stream;
                    if (stream == null)
                        throw new ArgumentException(StringResources.Runtime_INVALID_SAVE_ARGUMENT);
                    if (!stream.CanWrite)
                        throw new ArgumentException(StringResources.Runtime_INVALID_SAVE_ARGUMENT,
                            StringResources.Runtime_STREAM_IS_NOT_WRITABLE);
                }
                else
                {
                    openFile = true;
                    // A new file is created, and an existing one is replaced whole.
                    stream = File.Create(filename);
                }

                var instController = InstController;

                // save host settings
                byte[] hostStream = SaveHelper.Save();

                // write host settings
                // can't just return host stream for backward compatible because UI uses this stream
                BinaryWriter sw = new BinaryWriter(stream);
                // Save returns null when there is no controller or the loaded application is
                // empty, ARB or Playback. Writing 0 makes recall skip host parsing.
                if (hostStream == null)
                {
                    sw.Write(0);
                }
                else
                {
                    // The Int32 length goes through BinaryWriter and the payload straight to the
                    // stream, so the length always precedes its bytes.
                    sw.Write(hostStream.Length);
                    stream.Write(hostStream, 0, hostStream.Length);
                }

                // save application settings
                IEnumerable<Pair<String, byte[]>> liAppSettings = AppManager.SaveApplications();

                // write number of applications
                sw.Write(liAppSettings.Count());

                // Example: two applications give a count of 2, then name, length and bytes for the
                // first, then the same for the second.
                foreach (Pair<String, byte[]> appSettings in liAppSettings)
                {
                    sw.Write(appSettings.First);
                    sw.Write(appSettings.Second.Length);
                    stream.Write(appSettings.Second, 0, appSettings.Second.Length);
                }
                
                // Flushing here matters for a caller's stream, which is left open.
                stream.Flush();
            }
            catch (Exception e)
            {
                throw new ApplicationException(StringResources.Runtime_FAIL_TO_SAVE_SETTINGS + "  " + e.Message);
            }
            finally
            {
                if (openFile && stream != null)
                    stream.Close();
            }
        }
    }
}
