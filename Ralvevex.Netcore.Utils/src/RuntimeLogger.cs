/*
 * Builds a multi-line summary of the runtime version, OS version, process architecture and working
 * directory, and prints it to the console, with a static flag making later print calls skip it.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Ralvevex.Netcore.Utils {
    public static class RuntimeLogger {
        /// <summary>
        /// Cleared after the first print and never set back to true here.
        /// </summary>
        private static bool _notLoggedYet = true;

        public static string GetRuntimeInfo() {
            StringBuilder infoBuilder = new StringBuilder();
            infoBuilder.AppendLine(".NET Managed Runtime Info:");
            infoBuilder.AppendLine(".NET Version: " + Environment.Version?.ToString());
            infoBuilder.AppendLine("OS Version: " + Environment.OSVersion?.ToString());
            infoBuilder.AppendLine("Process Architecture: " + RuntimeInformation.ProcessArchitecture.ToString());
            infoBuilder.AppendLine("Current Working Directory: " + Environment.CurrentDirectory);
            return infoBuilder.ToString();
        }

        public static void PrintRuntimeInfo() {
            if (_notLoggedYet) {
                // The text already ends with a line break, so WriteLine leaves a blank line after
                // it.
                Console.WriteLine(GetRuntimeInfo());
                _notLoggedYet = false;
            }
        }
    }
}
