/*
 * Checks RpcFileStream and SigGenFileSystem against a FirmwareLink whose Root directory holds the
 * firmware's files. It covers how .NET file modes become firmware open modes, when opening fails
 * with IOException, how application paths are mapped, and how file descriptors are filled.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.SS.Api;
using Agilent.SS.Host.Compact;
using Xunit;

namespace HostMain.Tests
{
    public class FileSystemTests
    {
        [Fact]
        public void StreamOpensTheFirmwareFileInTheMatchingMode()
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                File.WriteAllText(Path.Combine(link.Root, "f.txt"), "abc");
                // CreateNew on an existing file throws and leaves its content alone.
                Assert.Throws<IOException>(() => new RpcFileStream("f.txt", FileMode.CreateNew, FileAccess.Write));
                Assert.Equal("abc", File.ReadAllText(Path.Combine(link.Root, "f.txt")));
                // Each FileMode and FileAccess pair is matched to a firmware mode string. For
                // example, Create with Read gives "w+", since creating needs writing.
                var cases = new[]
                {
                    Tuple.Create(FileMode.Create, FileAccess.Read, "w+"),
                    Tuple.Create(FileMode.Create, FileAccess.Write, "w"),
                    Tuple.Create(FileMode.Open, FileAccess.Read, "r"),
                    Tuple.Create(FileMode.OpenOrCreate, FileAccess.ReadWrite, "r+"),
                    Tuple.Create(FileMode.Append, FileAccess.ReadWrite, "a+"),
                    Tuple.Create(FileMode.Append, FileAccess.Write, "a"),
                };
                foreach (var c in cases)
                {
                    using (RpcFileStream stream = new RpcFileStream("f.txt", c.Item1, c.Item2))
                    {
                        // The first case gets handle 1, so the failed CreateNew used no handle.
                        // The i-th case then gets handle i + 1, and disposed handles are not
                        // reused.
                        Assert.EndsWith("FileOpen name=\"f.txt\" mode=\"" + c.Item3 + "\" -> handle=" + (Array.IndexOf(cases, c) + 1),
                            link.Firmware.HostCalls.Last());
                        // CanRead and CanWrite follow the FileAccess asked for, not the mode
                        // string: Create with Read opens "w+" but reports CanWrite false.
                        Assert.Equal(c.Item2 != FileAccess.Write, stream.CanRead);
                        Assert.Equal(c.Item2 != FileAccess.Read, stream.CanWrite);
                    }
                }
                using (RpcFileStream stream = new RpcFileStream("new.txt", FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    Assert.True(stream.CanWrite);
                }
                // OpenOrCreate on a missing file creates it.
                Assert.True(File.Exists(Path.Combine(link.Root, "new.txt")));
            }
        }

        [Fact]
        public void StreamThatGetsNoFirmwareHandleThrows()
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                // Truncate throws without sending any FileOpen to the firmware, and opening a
                // missing file throws too.
                Assert.Throws<IOException>(() => new RpcFileStream("f.txt", FileMode.Truncate, FileAccess.Write));
                Assert.Throws<IOException>(() => new RpcFileStream("missing", FileMode.Open, FileAccess.Read));
                Assert.DoesNotContain(link.Firmware.HostCalls, c => c.Contains("FileOpen name=\"f.txt\""));
            }
            // Once the link is disposed, opening throws.
            Assert.Throws<IOException>(() => new RpcFileStream("f.txt", FileMode.Open, FileAccess.Read));
        }

        [Fact]
        public void AppPathsMapToTheFirmwareAndDescriptorsCountFourByteSamples()
        {
            using (FirmwareLink link = new FirmwareLink())
            {
                Directory.CreateDirectory(Path.Combine(link.Root, "VOL", "APPS", "x"));
                File.WriteAllBytes(Path.Combine(link.Root, "VOL", "APPS", "x", "w.bin"), new byte[4096]);
                FileSystemBase fileSystem = new SigGenFileSystem();

                // Backslashes and any letter case of the SSDAPPS prefix map to /VOL/APPS.
                Assert.True(fileSystem.Exists(@"\SSDAPPS\x\w.bin"));
                SigGenDataSourceDescription descriptor = (SigGenDataSourceDescription)fileSystem.GetDescriptor("/ssdapps/x/w.bin");
                Assert.Equal("/VOL/APPS/x/w.bin", descriptor.Id);
                Assert.True(descriptor.IsUserFile);
                // 4096 bytes at four bytes per sample gives 1024 samples.
                Assert.Equal(1024, descriptor.NumberOfSamples);
                Assert.Equal(4096, descriptor.SizeInBytes);
                // The modified time is the file's UTC write time in ticks.
                Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(link.Root, "VOL", "APPS", "x", "w.bin")).Ticks, descriptor.LastModifiedTime);

                Assert.False(fileSystem.Exists("/SSDAPPS/x/none.bin"));
                Assert.Null(fileSystem.GetDescriptor("none.bin"));
                // Each Exists and GetDescriptor asks FileSystemGetAttribs once with the mapped
                // name; "none.bin" has no prefix and passes unchanged.
                Assert.Equal(new[] { "/VOL/APPS/x/w.bin", "/VOL/APPS/x/w.bin", "/VOL/APPS/x/none.bin", "none.bin" },
                    link.Firmware.HostCalls.Where(c => c.Contains("FileSystemGetAttribs")).Select(c => c.Split('"')[1]));
            }
        }
    }
}
