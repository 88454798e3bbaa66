/*
 * Checks extraction from a Binaries.zip in the working directory. With no archive present, the
 * call is expected to return true. With an archive holding entries for two OS folders, it is
 * expected to return false, write the entry for the running OS and bitness, and skip the other
 * one.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Ralvevex.Clr.Utils;
using Xunit;

namespace Ralvevex.Tests.Clr
{
    /// <summary>
    /// The test changes the process-wide current directory, so it runs serially with the rest of
    /// that collection.
    /// </summary>
    [Collection(Serial.Name)]
    public class BinariesUnloaderTests
    {
        [Fact]
        public void OnlyEntriesForThisPlatformAreExtracted()
        {
            var os = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "MacOs" : "Linux";
            // Only 32-bit x86 counts as X86; every other architecture, ARM included, is mapped to
            // the X64 folder.
            var bitness = RuntimeInformation.ProcessArchitecture == Architecture.X86 ? "X86" : "X64";
            var matching = $"Binaries/Sample/{os}/{bitness}/native.bin";
            // The other entry uses a different OS folder: Windows when running on Linux, otherwise
            // Linux.
            var other = $"Binaries/Sample/{(os == "Linux" ? "Windows" : "Linux")}/{bitness}/native.bin";
            var directory = Directory.CreateTempSubdirectory().FullName;
            var previous = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(directory);
                Assert.True(BinariesUnloader.extractFromBinariesZip("Sample"));

                using (var archive = ZipFile.Open("Binaries.zip", ZipArchiveMode.Create))
                {
                    foreach (var entry in new[] { matching, other })
                    {
                        using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
                        // Each entry's content is its own path, so the text read back shows which
                        // entry was extracted.
                        writer.Write(entry);
                    }
                }

                Assert.False(BinariesUnloader.extractFromBinariesZip("Sample"));
                Assert.Equal(matching, File.ReadAllText(matching));
                Assert.False(File.Exists(other));
            }
            finally
            {
                // The previous directory is restored before the temporary tree is deleted, so
                // later tests see the original working directory.
                Directory.SetCurrentDirectory(previous);
                Directory.Delete(directory, true);
            }
        }
    }
}
