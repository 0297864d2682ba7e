/*
 * Keeps a pending and a loaded one-channel configuration and switches the instrument between them.
 * TaskBegin resolves the requested application, checks its license and records it in the pending
 * configuration, together with the wanted on/off state and an alias mnemonic. DoTask reloads only
 * when the application changed, nothing is loaded, or shared resources are not held. It then arms
 * and plays, with an optional power measurement first, or it stops. LoadConfiguration hands the
 * pending configuration to the hardware, promotes it to loaded and starts a fresh pending one. The
 * order stop, deactivate, load, arm, play is what DoTask relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Cdf.Api;
using Agilent.SignalSolution.Platform;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Api.Parameters;
using Agilent.SS.Api.UI;
using Agilent.SS.Application;
using Agilent.SS.Api.Configuration;

namespace Agilent.SS.Host.Compact
{
	public class OneChanGenConfigProcedure : ConfigurationProcedure
	{
		static private Object synchRoot = new Object();

		internal OneChanGenConfigProcedure(HardwareControllerBase hwController, InstrumentController instController) : base(hwController, instController)
		{
            PendingConfiguration = ConfigurationBuilder.CreateConfiguration(SystemConfigType.OneChanBbGen, "One Channel Baseband Generator", 1, 1);
            LoadedConfiguration = ConfigurationBuilder.CreateConfiguration(SystemConfigType.OneChanBbGen, "One Channel Baseband Generator", 1, 1);
		}

		// Reset is used when Procedures.Reset
		internal void Reset()
		{
			// Load application off for preset.
			LoadedConfiguration.SetWaveformApplication(0, String.Empty, BBGType.ARB);
		}

		/// <summary>
		/// taskArgs layout: [0] the application id, SCPI name or display name, [1] a boxed Boolean
		/// for on/off, and an optional [2] alias SCPI mnemonic. Too few elements or a non-Boolean
		/// state surfaces as ArgumentException.
		/// </summary>
		protected override void TaskBegin(params object[] taskArgs)
		{
			String appId = String.Empty;
			Boolean state = false;
			String mnemonic = String.Empty;
			try
			{
				appId = taskArgs[0] as String;
				state = (Boolean)taskArgs[1];
				if (taskArgs.Length > 2)
				{
					mnemonic = taskArgs[2] as String;
				}
			}
			catch
			{
				throw new ArgumentException(StringResources.Runtime_INVALID_CONFIG_ARGUMENTS);
			}

			// Lookup order is id, then SCPI name, then display name. The first match wins.
			WaveformAppBase app = AppManager.GetApplication(appId) as WaveformAppBase;
			if (app == null)
				app = AppManager.GetApplicationByScpiName(appId) as WaveformAppBase;
			if (app == null)
				app = AppManager.GetApplicationByName(appId) as WaveformAppBase;

			if (app == null)
				throw MessageCreator.CreateError(ScpiStatusNumber.SettingsConflict, String.Format(StringResources.Runtime_INVALID_APP_ID, appId));

			// An unlicensed application is rejected before the pending configuration is touched.
			if (!LicenseHelper.IsApplicationLicensed(app))
				throw MessageCreator.CreateError(ScpiStatusNumber.SettingsConflict, String.Format(StringResources.Runtime_APP_NOT_LICENSED, appId));

			// The display name is stored. LoadedApplication and PendingApplication map it back to
			// an id through GetApplicationByName.
			BBGType playbackType = app.IsArb ? BBGType.ARB : BBGType.Playback;
			PendingConfiguration.SetWaveformApplication(0, app.ApplicationInfo.DisplayName, playbackType);

			PendingAppState = state;
			// A null or empty mnemonic both become String.Empty, which DoTask reads as "no alias".
			AppAliasScpiMnemonic = mnemonic != null && mnemonic != String.Empty ? mnemonic : String.Empty;
		}

		protected override void DoTask(params object[] taskArgs)
		{
			// Result starts OK and is set to Error only in the catch blocks below, before the
			// exception is rethrown.
			Result = ProcedureResultEnum.OK;

			Boolean loadConfigOnOff = false;
			InstrumentController instController = InstController as InstrumentController;
			// The comparison ignores case. Example: loaded "Foo" and pending "foo" with shared
			// resources acquired skip the reload, so only the on/off handling below runs.
			if (String.Compare(LoadedApplication, PendingApplication, true) != 0 || LoadedApplication == String.Empty || !instController.SharedResourcesAcquired)
			{
				// this will set the device power to off
				InstController.ProcessProcedure(ProcedureType.Stop);

				// Deactivate old app
				if (LoadedApplication != String.Empty)
				{
					AppManager.DeactivateApplication(LoadedApplication, true);
				}
				loadConfigOnOff = true;
			}

			// The controller is told before LoadConfiguration runs, so this happens ahead of
			// activation on a reload.
			if (PendingAppState)
			{
				instController.InformAppIsTurningOn(PendingApplication);
			}

			if (loadConfigOnOff)
			{
				LoadConfiguration();
			}

			// PendingAppState true means arm then play. False means stop and clear any alias.
			if (PendingAppState)
			{

				if (AppAliasScpiMnemonic != String.Empty)
				{
					// First throws when no application id matches LoadedApplication ignoring case.
					// A match that is not a WaveformAppBase is skipped.
					WaveformAppBase sameApp = AppManager.Applications.First(app => app != null && String.Compare(LoadedApplication, app.Id, true) == 0) as WaveformAppBase;
					if (sameApp != null)
						sameApp.SetActiveScpiMnemonic(AppAliasScpiMnemonic);
				}

				// Two-stage arm: the first arm runs the applications without firmware or a
				// parameter send so power can be measured. The second arm brings up firmware and
				// sends parameters.
				if (AppManager.IsPowerMeasurementRequired)
				{
					ProcedureResultEnum powerMeasurementResult = ProcedureResultEnum.OK;
					double timeoutlimit = 3;
					try
					{
						AppManager.PrepareForProcedure(ProcedureType.PowerMeasurement);

						// Arms applications and applies their setup, but leaves firmware unarmed
						// and sends no parameters.
						InstController.ProcessProcedure(ProcedureType.Arm, new ArmEventArgs(true, false, true, false));
						AppManager.ProcessProcedure(ProcedureType.PowerMeasurement);

						// blocks existing playback threads
						instController.BeginPowerMeasurement();

						bool done = false;
						DateTime start = DateTime.Now;
						// Snapshot of the waveform applications active at this point. Only these
						// are waited on.
						List<ApplicationBase> waitingList = new List<ApplicationBase>(AppManager.Applications.Where(
							app => app is WaveformAppBase && app.IsActive));
						List<String> doneList = new List<String>();
						// Busy-polls without sleeping. The timeout is checked only while some
						// application is still waiting. Example: with two apps, one finishes at 1
						// s and is dropped. If the other has not finished once more than 3 s have
						// elapsed, TimeoutException is thrown, the result becomes Error and the
						// exception is rethrown.
						do
						{
							foreach (WaveformAppBase waveformApp in waitingList)
							{
								if (waveformApp.IsPowerMeterMeasFinished())
								{
									waveformApp.UpdateOutputRMS();
									doneList.Add(waveformApp.Id);
								}
							}
							// Finished ids accumulate in doneList. Removing by id keeps finished
							// applications from being read or updated twice.
							waitingList.RemoveAll(app => doneList.Contains(app.Id));

							done = waitingList.Count == 0;
							if (!done)
							{
								TimeSpan diff = DateTime.Now.Subtract(start);
								if (diff.TotalSeconds > timeoutlimit)
								{
									throw new TimeoutException(StringResources.Runtime_POWER_MEASUREMENT_TIMEOUT);
								}
							}
						} while (!done);
					}
					catch
					{
						powerMeasurementResult = ProcedureResultEnum.Error;
						throw;
					}
					finally
					{
						// These steps run on success and on failure, so playback threads blocked
						// above are always restored.
						InstController.ProcessProcedure(ProcedureType.Stop);
						AppManager.ParentProcedureEnded(ProcedureType.PowerMeasurement, powerMeasurementResult);

						// Restore playbacks
						instController.EndPowerMeasurement();
					}

					try
					{
						// Arms firmware and sends parameters, but does not reapply the application
						// setup the first arm already applied.
						InstController.ProcessProcedure(ProcedureType.Arm, new ArmEventArgs(true, true, false, true));
					}
					catch
					{
						Result = ProcedureResultEnum.Error;
						throw;
					}
					finally
					{
						// The Play end notification is sent with the final Result even when arming
						// throws.
						AppManager.ParentProcedureEnded(ProcedureType.Play, Result);
					}
				}
				else
				{
					try
					{
						// With no arguments, the arm procedure treats every ArmEventArgs flag as
						// true.
						InstController.ProcessProcedure(ProcedureType.Arm);
					}
					catch
					{
						Result = ProcedureResultEnum.Error;
						throw;
					}
					finally
					{
						AppManager.ParentProcedureEnded(ProcedureType.Play, Result);
					}
				}

				// Tell app manager and controller about configuration loaded, also turn made pending to none.
				InstController.ProcessProcedure(ProcedureType.Play);
			}
			else
			{
				try
				{
					// The off path reports the Stop result to the application manager whether or
					// not the stop throws.
					InstController.ProcessProcedure(ProcedureType.Stop);
				}
				catch
				{
					Result = ProcedureResultEnum.Error;
					throw;
				}
				finally
				{
					AppManager.ParentProcedureEnded(ProcedureType.Stop, Result);
				}

				// The id match here is case-sensitive. Clearing the mnemonic drops any alias set
				// while the application was on.
				WaveformAppBase pendingApp = AppManager.Applications.First(app =>app != null && app.Id==LoadedApplication) as WaveformAppBase;
				if (pendingApp != null)
					pendingApp.SetActiveScpiMnemonic(String.Empty);
			}

			// Duplicating LoadedConfiguration.button in case user changed it
			// after the load.  This can happen in arm when lb driver needs to 
			// resume.  This seems the best place to do it since this function is
			// always called when a channel is created but we don't have that
			// bbg status in parameters yet.
			// Cannot use the return value from InstController.ProcessProcedure(ProcedureType.Play)
			// because task could not be created and button state would not be determined.  Use 
			// IsPlaying for safety so button is copied whether or not the task was created.
			LoadedConfiguration.BbgConfigurations[0].State = InstController.IsPlaying;
		}

		protected override void TaskEnd()
		{
		}

		/// <summary>
		/// Maps slot 0's display name in the loaded configuration to an application id. It returns
		/// empty when there is no configuration, no slots, a null name or an unknown name.
		/// </summary>
		public String LoadedApplication
		{
			get
			{
				if (LoadedConfiguration == null)
					return String.Empty;
				if (LoadedConfiguration.BbgConfigurations.Length == 0)
					return String.Empty;
				String appName = LoadedConfiguration.BbgConfigurations[0].ApplicationName;
				if (appName == null)
					return String.Empty;
				ApplicationBase app = AppManager.GetApplicationByName(appName);
				return app == null ? String.Empty : app.Id;
			}
		}
		/// <summary>
		/// Same mapping as LoadedApplication, applied to the pending configuration.
		/// </summary>
		public String PendingApplication
		{
			get
			{
				if (PendingConfiguration == null)
					return String.Empty;
				if (PendingConfiguration.BbgConfigurations.Length == 0)
					return String.Empty;
				String appName = PendingConfiguration.BbgConfigurations[0].ApplicationName;
				if (appName == null)
					return String.Empty;
				ApplicationBase app = AppManager.GetApplicationByName(appName);
				return app == null ? String.Empty : app.Id;
			}
		}

		public Boolean PendingAppState { get; private set; }
		public String AppAliasScpiMnemonic { get; private set; }

		/// <summary>
		/// Replaced wholesale by LoadConfiguration. The old pending object becomes the loaded one.
		/// </summary>
		public ConfigurationSettings LoadedConfiguration { get; private set; }
		public ConfigurationSettings PendingConfiguration { get; private set; }
		/// <summary>
		/// Each application with no resources in the pending configuration is deactivated if
		/// active. Each one with resources gets them as requested resources and its mapping added.
		/// Shared resources are acquired before the hardware is configured, and activation waits
		/// until after the configuration has been promoted.
		/// </summary>
		private void LoadConfiguration()
		{
			PendingConfiguration.ClearResourceMappings();

			IList<ILogicalResource> liLogicalResources = new List<ILogicalResource>();

			IList<String> activeApps = new List<String>();
			IList<String> inactiveApps = new List<String>();
			foreach (ApplicationBase app in AppManager.Applications)
			{
				IList<ILogicalResource> liResources = PendingConfiguration.GetResources(app.ApplicationInfo.DisplayName);
				if (liResources == null || liResources.Count == 0)
				{
					if (app.IsActive)
					{
						inactiveApps.Add(app.Id);
						AppManager.DeactivateApplication(app.Id, true);
					}
				}
				else
				{
					liLogicalResources.Clear();
					foreach (ILogicalResource li in liResources)
					{
						liLogicalResources.Add(li);
					}
					app.PendingRequestedResources = liLogicalResources;
					PendingConfiguration.AddResourceMappings(app.PendingResourceMapping);
					activeApps.Add(app.Id);
				}
			}

			{
				var instController = InstController as InstrumentController;
				if (instController != null)
				{
					instController.AcquireSharedResources();
				}

				HardwareController.ProcessProcedure(ProcedureType.Configure, PendingConfiguration);
				LoadedConfiguration = PendingConfiguration;
				// A fresh pending configuration means the next TaskBegin starts from an empty slot
				// rather than editing the loaded one.
				PendingConfiguration = ConfigurationBuilder.CreateConfiguration(SystemConfigType.OneChanBbGen, "One Channel Baseband Generator", 1, 1);
				// Only applications given resources above are activated. Activation comes after
				// the hardware has been configured.
				foreach (String appId in activeApps)
				{
					AppManager.ActivateApplication(appId, true);
				}
			}
		}
	}
}
