/*
 * Exposes the native transmitter's operations as static calls, each forwarding to
 * TransmitterWrapper. Activation passes empty proxy settings, and sending passes the array's own
 * length.
 */
using System.Diagnostics.CodeAnalysis;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    public class Transmitter
    {
        public static int Activate(string licenseKey)
        {
            return TransmitterWrapper.Activate(licenseKey,"","","");
        }

        public static byte[] SendCommand(byte[] messageByteArray)
        {
            return TransmitterWrapper.SendCommand(messageByteArray, messageByteArray.Length);
        }

        public static int RegisterOptimizedRoute(string libraryName)
        {
            return TransmitterWrapper.RegisterOptimizedRoute(libraryName);
        }

        public static int SetConfigSource(string path)
        {
            return TransmitterWrapper.SetConfigSource(path);
        }
    }
}
