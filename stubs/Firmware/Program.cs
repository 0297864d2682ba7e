// Stand-in of the instrument firmware (the far side of the RPC link), not the real firmware.
// Firmware.exe: connects to the host, then runs the commands typed on stdin.
using System;
using System.Globalization;

namespace Firmware
{
    internal static class Program
    {
        private const string CommandLineUsage =
            "usage: Firmware.exe [--host NAME|IP] [--port N] [--root FOLDER] [--model MODEL] [--serial SERIAL]";

        private static int Main(string[] args)
        {
            FirmwareStandIn firmware = new FirmwareStandIn(Console.Out);
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                int port = 0;
                if (value == null || (args[i] == "--port" && !int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out port)))
                {
                    Console.WriteLine(CommandLineUsage);
                    return 2;
                }
                switch (args[i])
                {
                    case "--host": firmware.HostAddress = value; break;
                    case "--port": firmware.CorePort = port; break;
                    case "--root": firmware.RootFolder = value; break;
                    case "--model": firmware.Model = value; break;
                    case "--serial": firmware.SerialNumber = value; break;
                    default:
                        Console.WriteLine(CommandLineUsage);
                        return 2;
                }
                i++;
            }

            Console.WriteLine("firmware: connecting to {0}:{1}", firmware.HostAddress, firmware.CorePort);
            if (!firmware.Connect())
            {
                Console.WriteLine("firmware: connect failed");
                firmware.Dispose();
                return 1;
            }
            Console.WriteLine("firmware: connected");

            string line;
            while (firmware.IsConnected && (line = Console.ReadLine()) != null)
            {
                string result = firmware.Execute(line);
                if (result.Length > 0)
                {
                    Console.WriteLine(result);
                }
            }
            if (firmware.IsConnected)
            {
                Console.WriteLine(firmware.Execute("quit"));
            }
            firmware.Dispose();
            return 0;
        }
    }
}
