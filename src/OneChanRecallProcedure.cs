/*
 * Restores saved settings from a file path or a readable stream laid out as OneChanSaveProcedure
 * writes it. The layout is an Int32 host length and host bytes, then an Int32 application count,
 * then per application a length-prefixed name, an Int32 length and the bytes. TaskBegin refuses
 * when there is no InstrumentController or a self test is running. DoTask stops output if needed,
 * resets all applications, recalls their blocks and turns the saved application back on. On any
 * failure it tries to put the previously loaded application back in its earlier active state, then
 * throws ApplicationException.
 */
using System;
using System.Collections.Generic;
using Agilent.SS.Api;
using System.IO;
using Agilent.Cdf.Api;
using Agilent.SignalSolution.Platform;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SignalSolution.Platform.PlatformCommon;
using Agilent.SS.Api.Configuration;
using Agilent.SS.Application;

namespace Agilent.SS.Host.Compact
{
	public class OneChanRecallProcedure : RecallProcedure
	{
        public HostSaveRecaller RecallHelper { get; private set; }

        public OneChanRecallProcedure(InstrumentController instController) 
            : base(instController)
        {
            RecallHelper = new HostSaveRecaller(instController);
        }
		protected override void TaskBegin(params object[] taskArgs)
		{
			var inst = InstController as InstrumentController;
			if (inst == null)
				throw new ApplicationException(StringResources.Runtime_INSTONTROLLER_NOT_FOUND);
            if (inst.IsSelfTestRunning)
                throw new InvalidOperationException(StringResources.Runtime_RECALL_DURING_SELF_TEST);
		}

		protected override void DoTask(params object[] taskArgs)
		{
			Stream stream = null;
			Boolean openFile = false;
			InstrumentController inst = InstController as InstrumentController;

            // save existing app state
            String appId = inst == null ? String.Empty : inst.LoadedConfiguration.GetWaveformApplication(0);
            Boolean wasActive = false;

            // Lookup order is display name, SCPI name, then id. A hit replaces appId with the
            // canonical id, so the error path passes an id to SetApplicationState.
            ApplicationBase app = AppManager.GetApplicationByName(appId);
            if( app == null )
            	app = AppManager.GetApplicationByScpiName(appId);
            if( app == null )
            	app = AppManager.GetApplication(appId);
            if (app != null)
            {
                wasActive = app.IsActive;
                appId = app.Id;
            }

            try
			{
				// The argument is a file path string or a Stream. Anything else fails the Stream
				// cast and throws.
				String filename = taskArgs[0] as String;
				if (filename == null)
				{
					stream = taskArgs[0] as Stream;
					if (stream == null)
						throw new ArgumentException(StringResources.Runtime_INVALID_RECALL_ARGUMENT);
					if (!stream.CanRead)
						throw new ArgumentException(StringResources.Runtime_INVALID_RECALL_ARGUMENT,
							StringResources.Runtime_STREAM_IS_NOT_READABLE);
				}
				else
				{
					var fi = new FileInfo(filename);
					if (fi.Exists == false)
						throw new FileNotFoundException(String.Format(StringResources.Runtime_FILE_NOT_FOUND, filename));
					openFile = true;
					stream = File.OpenRead(filename);
				}

                // An empty source changes nothing: no stop, no reset and no recall.
                if( stream.Length == 0 ) // just return if stream is empty
                    return;
                
                // A caller's stream is read from its start whatever its current position.
                stream.Seek(0, SeekOrigin.Begin);

				// now do the restore
                // read whole stream
                BinaryReader sr = new BinaryReader(stream);

                // read host stream
                int hostStreamLength = sr.ReadInt32();
                // Rejects a length larger than the bytes left. Example: a 100-byte stream at
                // position 4 with a host length of 200 throws, and the outer catch wraps the
                // exception.
                if (hostStreamLength < 0 || hostStreamLength > stream.Length - stream.Position)
                    throw new ArgumentException(StringResources.Runtime_INVALID_RECALL_ARGUMENT);
                byte[] hostStream = new byte[hostStreamLength];
                if (hostStreamLength > 0)
                    stream.Read(hostStream, 0, hostStreamLength);

                // read app's stream
                int appCount = sr.ReadInt32();
                List<Pair<String, byte[]>> liAppStream = new List<Pair<String, byte[]>>();
                try
                {
                    // A zero or negative count reads no application blocks. EndOfStreamException
                    // ends reading early but keeps the blocks already read.
                    while (appCount > 0)
                    {
                        // read app name
                        String appName = sr.ReadString();
                        int appStreamLength = sr.ReadInt32();
                        if (appStreamLength < 0 || appStreamLength > stream.Length - stream.Position)
                            throw new EndOfStreamException();
                        byte[] appStream = new byte[appStreamLength];
                        stream.Read(appStream, 0, appStreamLength);
                        
                        liAppStream.Add(new Pair<String, byte[]>(appName, appStream));

                        appCount--;
                    }
                }
                catch (EndOfStreamException) //do nothing
                {   
                }

                String loadedApp = String.Empty;
                Boolean doSetState = false;
                // With no host block, loadedApp stays empty and doSetState false, so nothing is
                // turned on later.
                if (hostStreamLength > 0)
                    RecallHelper.Recall(hostStream, out loadedApp, out doSetState);

                // turn off modulation only if current app isn't arb
                var waveformApp = AppManager.GetApplicationByName(loadedApp) as WaveformAppBase;
                // Output is stopped only when the saved application is found by name and is not a
                // data transformer.
                if (waveformApp != null && waveformApp.ApplicationInfo.DataTransformerAppFlag == false)
                {
                    InstController.ProcessProcedure(ProcedureType.Stop);
                }

                // reset all apps to a known state before recalling
                AppManager.ResetApplications();

                // recall apps
                if (liAppStream.Count > 0 || loadedApp != String.Empty && doSetState != false)
                {
                    // && binds tighter than ||, so the block runs when any application block was
                    // read, or when a saved application was recorded as on.
                    if (liAppStream.Count > 0)
                        AppManager.RecallApplications(liAppStream);

                    // turn on play only if current app isn't arb.
                    // need to do this after apps are recalled.
                    if (loadedApp != String.Empty)
                    {
                        if (doSetState)
                        {
                            var loadedWaveformApp = AppManager.GetApplicationByName(loadedApp) as WaveformAppBase;
                            if (loadedWaveformApp != null && loadedWaveformApp.ApplicationInfo.DataTransformerAppFlag == false)
                            {
                                // State is set through the resolved id, not the saved name.
                                inst.SetApplicationState(loadedWaveformApp.Id, doSetState);
                            }
                        }
                    }
                }
			}
			catch(Exception e)
			{
				// make sure original app is still selected and turned on and off
				try
				{
					// When no application was loaded before, nothing is restored. Errors here are
					// swallowed so the original failure is reported.
					if(app!=null)
						inst.SetApplicationState(appId, wasActive);
				}
				catch
				{
					// do nothing
				}
				// Any error, including argument and file errors, leaves as ApplicationException
				// with the inner message appended.
				throw new ApplicationException(StringResources.Runtime_FAIL_TO_RECALL_SETTINGS + "  " + e.Message);
			}
			finally
			{
				// Only a file opened here is closed. A caller's stream stays open.
				if (openFile && stream != null)
					stream.Close();
			}
		}

        private void RecallHostSettings(byte[] hostSettings, out String appId, out Boolean appState)
        {
            appState = false;
            appId = String.Empty;
        }

	}
}
