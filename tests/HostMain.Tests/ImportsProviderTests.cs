/*
 * Checks that pending application packages under /SSDAPPS/Update are installed into the debug
 * application folder only when their deployment file list matches what is on disk. WritePackage
 * writes a 10-byte assembly next to a list that gives its size, so any listed size other than 10
 * makes the package mismatch. The test fails at once if /SSDAPPS already exists, and it deletes
 * that whole tree afterwards.
 */
using System.IO;
using Agilent.SignalSolution.Platform.Common;
using Agilent.SS.Api;
using Agilent.SS.Host.Compact;
using Xunit;

namespace HostMain.Tests
{
    public class ImportsProviderTests
    {
        private static void WritePackage(string name, int listedSize, string assembly)
        {
            string dir = Path.Combine("/SSDAPPS/Update", name);
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, assembly), new byte[10]);
            File.WriteAllText(Path.Combine(dir, "DEPLOYMENTFILELIST.TXT"),
                "TotalFileCount=1\nFileName=" + assembly + "\nFileSize=" + listedSize + "\n");
        }

        [Fact]
        public void PendingUpdateIsInstalledOnlyWhenItsFileListMatches()
        {
            // /debugapps switches the application path to the debug folder asserted below.
            CapeTownCommandLineArgs.ProcessArgs(new[] { "/debugapps" });
            SigGenFileSystem fileSystem = new SigGenFileSystem();
            ServiceProvider.AddService(typeof(FileSystemBase), fileSystem);
            Assert.Equal("/SSDAPPS/Debug/ApplicationHost/Applications", fileSystem.ApplicationPath);
            Assert.False(Directory.Exists("/SSDAPPS"));
            try
            {
                Directory.CreateDirectory(fileSystem.ApplicationPath);
                WritePackage("Good", 10, "GOODAPPLICATION.CF");
                WritePackage("Bad", 11, "BADAPPLICATION.CF");
                WritePackage("Mixed", 10, "MixedApplication.CF");

                // Example: Good lists 10 bytes and is installed, its .CF file becoming .DLL and
                // its file list left out. Bad lists 11 bytes against 10 on disk and is dropped.
                // The Update folder is removed in either case.
                ImportsProvider.InitializeImports();

                Assert.True(File.Exists(Path.Combine(fileSystem.ApplicationPath, "Good", "GOODAPPLICATION.DLL")));
                Assert.False(File.Exists(Path.Combine(fileSystem.ApplicationPath, "Good", "DEPLOYMENTFILELIST.TXT")));
                // The mixed-case name shows that the .CF to .DLL rename keeps the rest of the name
                // as written.
                Assert.True(File.Exists(Path.Combine(fileSystem.ApplicationPath, "Mixed", "MixedApplication.DLL")));
                Assert.False(Directory.Exists(Path.Combine(fileSystem.ApplicationPath, "Bad")));
                Assert.False(Directory.Exists("/SSDAPPS/Update"));
            }
            finally
            {
                Directory.Delete("/SSDAPPS", true);
            }
        }
    }
}
