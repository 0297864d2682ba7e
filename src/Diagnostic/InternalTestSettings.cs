/*
 * Settings type with no members of its own, marked serializable and bound to the
 * :DIAGnostic:APPLication:HOST SCPI node. Construction runs an empty Initialize.
 */
using System;
using System.Reflection;
using Agilent.SS.Framework;

namespace Agilent.SS.Host.Compact.Diagnostic
{
    [Serializable]
    [ScpiNodeName(":DIAGnostic:APPLication:HOST")]
    [Obfuscation(Exclude = true)]
    public class InternalTestSettings : Settings
    {
        public InternalTestSettings()
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
