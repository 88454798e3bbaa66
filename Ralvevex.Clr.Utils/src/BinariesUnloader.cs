/*
 * Extracts one runtime's files for the current OS and process architecture from Binaries.zip in
 * the working directory, writing each one to the same relative path on disk. The public method
 * builds a path prefix from the two private platform probes, filters the archive entries by that
 * prefix and writes each missing file. It returns false once extraction finishes and true when a
 * FileNotFoundException is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;

namespace Ralvevex.Clr.Utils
{
    public class BinariesUnloader
    {
        public static bool extractFromBinariesZip(String runtimeName)
        {
            try
            {
                var binariesRuntimePath = getBinariesSpecificPath(runtimeName);
                using (ZipArchive archive = ZipFile.OpenRead("Binaries.zip"))
                {
                    // Keeps entries whose path contains the prefix anywhere; for example,
                    // runtimeName "net6" on 64-bit Linux gives "Binaries/net6/Linux/X64/", and
                    // entries with an empty Name are directories, so they are skipped.
                    IEnumerable<ZipArchiveEntry> compatibleEntries = archive.Entries.Where(currEntry => currEntry.FullName.Contains(binariesRuntimePath))
                        .Where(currEntry=>!string.IsNullOrEmpty(currEntry.Name));
                    foreach (ZipArchiveEntry entry in compatibleEntries)
                    {
                        // Files already on disk are left as they are, so repeated calls extract
                        // only what is missing.
                        if (!File.Exists(entry.FullName))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(entry.FullName));
                            entry.ExtractToFile(entry.FullName, true);
                        }
                    }
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                return true;
            }
        }

        private static string getBinariesSpecificPath(string runtimeName) => 
            "Binaries/" + runtimeName + "/"+GetOsName()+"/"+  GetEnvBitness() + "/";

        private static string GetEnvBitness()
        {
            if (RuntimeInformation.ProcessArchitecture == Architecture.X64)
            {
                return "X64";
            }
            if (RuntimeInformation.ProcessArchitecture == Architecture.X86)
            {
                return "X86";
            }

            // Any other architecture gives an empty segment, so the prefix then contains "//".
            return "";
        }

        private static string GetOsName()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                   return "Linux";   
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return "Windows";   
            }
            
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return "MacOs";   
            }

            return "";

        }
    }
}
