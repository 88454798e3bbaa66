using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Ralvevex.Netcore.Utils
{
    /// <summary>
    /// Loads the native transmitter library that ships beside the managed assemblies.
    /// </summary>
    public class LibraryLoader
    {
        private const string LibraryName = "RalvevexTransmitter";

        /// <returns>The library's handle, or IntPtr.Zero when it is not there.</returns>
        public IntPtr LoadNetcoreRuntimeNativeLibrary()
        {
            NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, GetPlatformFileName()), out var handle);
            return handle;
        }

        /// <returns>The export's address, or IntPtr.Zero when the library has no such export.</returns>
        public IntPtr LoadExportedFunction(IntPtr libraryHandle, string functionName)
        {
            NativeLibrary.TryGetExport(libraryHandle, functionName, out var address);
            return address;
        }

        private static string GetPlatformFileName()
        {
            if (OperatingSystem.IsWindows())
            {
                return LibraryName + ".dll";
            }
            return OperatingSystem.IsMacOS() ? "lib" + LibraryName + ".dylib" : "lib" + LibraryName + ".so";
        }
    }
}
