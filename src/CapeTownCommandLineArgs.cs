/*
 * Parses process switches into static properties that HwResourceManager and HardwareAccess read.
 * ProcessArgs first resets every property to its default, so each call starts fresh. Switches
 * match case-insensitively, unrecognised tokens are ignored, and a later switch overrides an
 * earlier one.
 */
using System;
using System.Linq;

namespace Agilent.SS.Host.Compact
{
    static internal class CapeTownCommandLineArgs
    {
        public static bool UseAppDebugPath { get; private set; }
        public static bool IsSimulationMode { get; private set; }
        public static bool UseRealPciE { get; private set; }
        public static int BBCards { get; private set; }
        public static bool LogHardwareDetection { get; private set; }
        public static bool DoTimeSkewAlignment { get; private set; }
        public static eHostMode HostMode { get; private set; }
        public static int TelnetPort { get; private set; }

        public static void ProcessArgs(string[] args)
        {
            UseAppDebugPath = false;
            IsSimulationMode = false;
            UseRealPciE = false;
            // -1 marks that /bb was not given, since a given value is always clamped into 0..6.
            BBCards = -1;
            LogHardwareDetection = false;
            DoTimeSkewAlignment = false;
            HostMode = eHostMode.Armada;
            // Default port; only a positive number following /standalone replaces it.
            TelnetPort = 5024;

            for (int i = 0; i < args.Length; i++)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/simulation") == 0)
                {
                    IsSimulationMode = true;
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/realPciE") == 0)
                {
                    UseRealPciE = true;
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/bb") == 0)
                {
                    // Consumes the next token as the count and advances i past it, so the value is
                    // not examined as a switch. For example, "/bb 9" gives 6 and "/bb -2" gives 0.
                    BBCards = Math.Min(Math.Max(int.Parse(args[++i]), 0), 6);
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/LogHwFound") == 0)
                {
                    LogHardwareDetection = true;
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/noTimeSkew") == 0)
                {
                    // /noTimeSkew and /doTimeSkew are opposites, and whichever comes last wins.
                    DoTimeSkewAlignment = false;
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/doTimeSkew") == 0)
                {
                    DoTimeSkewAlignment = true;
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/standalone") == 0)
                {
                    HostMode = eHostMode.StandAlone;
                    // Standalone mode always implies simulation, even without /simulation.
                    IsSimulationMode = true;
                    // An optional port may follow if the next token does not start with "/". i is
                    // not advanced, so "6000" in "/standalone 6000" is examined again next
                    // iteration and ignored as unrecognised.
                    if (i + 1 < args.Length && args[i + 1].StartsWith("/", StringComparison.Ordinal) == false)
                    {
                        int port = -1;
                        try
                        {
                            port = int.Parse(args[i + 1]);
                        }
                        catch (FormatException)
                        {
                        }

                        // An unparsable or non-positive value keeps the current port, so
                        // "/standalone abc" leaves 5024.
                        if (port > 0)
                        {
                            TelnetPort = port;
                        }
                    }
                }
                else if (StringComparer.InvariantCultureIgnoreCase.Compare(args[i], "/debugapps") == 0)
                {
                    UseAppDebugPath = true;
                }
            }
        }
    }
}
