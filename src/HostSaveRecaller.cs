/*
 * Builds and parses a small XML-like host settings block that records which waveform application
 * is loaded in slot 0 and whether the instrument is playing. Save nests Id and Version under a
 * Host node, then an Application node with the application id and play state inside a
 * Configuration node, and returns the text as UTF-8 bytes, or null when there is nothing to
 * record. Recall reverses this. The save and recall procedures use these bytes as the host block
 * of their settings stream.
 */
using System;
using Agilent.Cdf.Api;
using Agilent.SignalSolution.Platform;
using Agilent.SS.Application;
using System.Text;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api.Utilities;
using Agilent.SS.Api;

namespace Agilent.SS.Host.Compact
{
    public class HostSaveRecaller
    {
        private InstrumentController _instController;
        private String _latestVersion = "1.0";

        // Tags for the savefile nodes
        private String _hostTagName = "Host";
        private String _idTagName = "Id";
        private String _versionTagName = "Version";
        
        private String _configTagName = "Configuration";
        private String _appTagName = "Application";
        private String _stateTagName = "State";

        public HostSaveRecaller(InstrumentController instControl)
        {
            _instController = instControl;
        }

        public byte[] Save()
        {
            // With no controller the id is empty. "ARB" and "Playback" are also cleared, so Save
            // returns null for them and the saved stream gets a zero-length host block.
            String appId = _instController == null ? String.Empty : _instController.LoadedConfiguration.GetWaveformApplication(0);
            if (appId == "ARB" || appId == "Playback")
                appId = String.Empty;

            if (appId == String.Empty)
                return null;

            StringBuilder sb = new StringBuilder();
            sb.Append(StringNodeHelper.CreateDeclarationNode());

            sb.Append(StringNodeHelper.CreateNodeTag(_hostTagName));

            sb.Append(StringNodeHelper.CreateNode(_idTagName, _instController.Id));
            sb.Append(StringNodeHelper.CreateNode(_versionTagName, _latestVersion));

            sb.Append(StringNodeHelper.CreateNodeTag(_configTagName));
            sb.Append(StringNodeHelper.CreateNodeTag(_appTagName));

            sb.Append(StringNodeHelper.CreateNode(_idTagName, appId));
            // IsPlaying.ToString() yields "True" or "False", which bool.Parse in Recall accepts.
            sb.Append(StringNodeHelper.CreateNode(_stateTagName, _instController.IsPlaying.ToString()));

            sb.Append(StringNodeHelper.CreateEndNodeTag(_appTagName));
            sb.Append(StringNodeHelper.CreateEndNodeTag(_configTagName));

            sb.Append(StringNodeHelper.CreateEndNodeTag(_hostTagName));

            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        public void Recall(byte[] hostSettings, out String appId, out Boolean appState)
        {
            appId = String.Empty;
            appState = false;

            String xmlDoc = Encoding.UTF8.GetString(hostSettings, 0, hostSettings.Length);

			Int32 newstart = 0;
			// Only the Application node body is kept, and Id and State are searched from offset 0
			// of that body. This way the instrument Id written directly under Host is never taken
			// for the application id.
			String app = StringNodeHelper.ReadNodeValue(_appTagName, xmlDoc, newstart, ref newstart);

            appId = StringNodeHelper.ReadNodeValue(_idTagName, app, 0, ref newstart);
            // A missing or malformed State value leaves appState false instead of failing the
            // recall.
            try
            {
                appState = bool.Parse(StringNodeHelper.ReadNodeValue(_stateTagName, app, 0, ref newstart));
            }
            catch // ignore
            {
            }
        }
    }
}
