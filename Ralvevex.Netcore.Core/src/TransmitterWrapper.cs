/*
 * Binds exported functions of the native runtime library and wraps them with error handling. The
 * static constructor loads the library and turns six export pointers into delegates, throwing if
 * the library or any export is missing. Activate and SetConfigSource turn negative results into
 * exceptions carrying the native error text. SendCommand works in two steps: it sends the bytes
 * and gets a length, then reads exactly that many bytes back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    internal class TransmitterWrapper
    {
        private static LibraryLoader libraryLoader;
        private static IntPtr libHandle;
        private static readonly string activateFuncName = "Activate";
        private static readonly string sendCommandFuncName = "SendCommand";
        private static readonly string readResponseFuncName = "ReadResponse";
        private static readonly string registerOptRouteFuncName = "RegisterOptimizedRoute";
        private static readonly string getNativeErrorFuncName = "GetNativeError";
        private static readonly string setConfigSourceFuncName = "SetConfigSource";
        private static IntPtr activateFuncHandle = IntPtr.Zero;
        private static IntPtr sendCommandFuncHandle = IntPtr.Zero;
        private static IntPtr readResponseFuncHandle = IntPtr.Zero;
        private static IntPtr registerOptRouteFuncHandle = IntPtr.Zero;
        private static IntPtr getNativeErrorFuncHandle = IntPtr.Zero;
        private static IntPtr setConfigSourceFuncHandle = IntPtr.Zero;
        private static ActivateDelegate activate;
        private static SendCommandDelegate sendCommand;
        private static ReadResponseDelegate readResponse;
        private static RegisterOptRouteDelegate registerOptimizedRoute;
        private static GetNativeErrorDelegate getNativeError;
        private static SetConfigSourceDelegate setConfigSource;

        static TransmitterWrapper()
        {
            // The delegates start null, so on first use of the type this condition holds and the
            // library is loaded. An exception thrown here reaches callers as
            // TypeInitializationException.
            if (activate == null || sendCommand == null || readResponse == null || registerOptimizedRoute == null ||
                getNativeError == null || setConfigSource == null)
            {
                LoadLibraryAndFunctions();
            }
        }

        internal static bool LoadLibraryAndFunctions()
        {
            libraryLoader = new LibraryLoader();
            libHandle = libraryLoader.LoadNetcoreRuntimeNativeLibrary();

            // A zero handle means the loader could not open the native library.
            if (libHandle == IntPtr.Zero)
            {
                throw new DllNotFoundException(
                    "Cannot load Ralvevex native library.\n Reinstall Ralvevex.Netcore.Sdk package or contact support@vendor.example");
            }

            activateFuncHandle = libraryLoader.LoadExportedFunction(libHandle, activateFuncName);
            sendCommandFuncHandle = libraryLoader.LoadExportedFunction(libHandle, sendCommandFuncName);
            readResponseFuncHandle = libraryLoader.LoadExportedFunction(libHandle, readResponseFuncName);
            registerOptRouteFuncHandle = libraryLoader.LoadExportedFunction(libHandle, registerOptRouteFuncName);
            getNativeErrorFuncHandle = libraryLoader.LoadExportedFunction(libHandle, getNativeErrorFuncName);
            setConfigSourceFuncHandle = libraryLoader.LoadExportedFunction(libHandle, setConfigSourceFuncName);

            // All six handles are checked together, so no delegate is built unless every entry
            // point was found.
            if (activateFuncHandle == IntPtr.Zero || sendCommandFuncHandle == IntPtr.Zero ||
                readResponseFuncHandle == IntPtr.Zero ||
                registerOptRouteFuncHandle == IntPtr.Zero || getNativeErrorFuncHandle == IntPtr.Zero ||
                setConfigSourceFuncHandle == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException(
                    "Cannot load entry functions handles from native library.\n Reinstall Ralvevex.Netcore.Sdk package or contact support@vendor.example");
            }

            // Each delegate type must match its native export's signature, or calls through it
            // will marshal arguments wrongly.
            activate = Marshal.GetDelegateForFunctionPointer<ActivateDelegate>(activateFuncHandle);
            sendCommand = Marshal.GetDelegateForFunctionPointer<SendCommandDelegate>(sendCommandFuncHandle);
            readResponse = Marshal.GetDelegateForFunctionPointer<ReadResponseDelegate>(readResponseFuncHandle);
            registerOptimizedRoute =
                Marshal.GetDelegateForFunctionPointer<RegisterOptRouteDelegate>(registerOptRouteFuncHandle);
            getNativeError = Marshal.GetDelegateForFunctionPointer<GetNativeErrorDelegate>(getNativeErrorFuncHandle);
            setConfigSource = Marshal.GetDelegateForFunctionPointer<SetConfigSourceDelegate>(setConfigSourceFuncHandle);

            if (activate == null || sendCommand == null || readResponse == null || registerOptimizedRoute == null ||
                getNativeError == null || setConfigSource == null)
            {
                throw new EntryPointNotFoundException(
                    "Cannot load entry functions from native library.\n Reinstall Ralvevex.Netcore.Sdk package or contact support@vendor.example");
            }

            // Success returns false; every failure path throws instead of returning.
            return false;
        }

        internal static int Activate(string licenseKey, string proxyHost, string proxyUserName,
            string proxyUserPassword)
        {
            int activationResult = activate(licenseKey, proxyHost, proxyUserName, proxyUserPassword);

            // A negative result means failure. The native error text is read as UTF-8 from
            // GetNativeError and put into the exception message.
            if (activationResult < 0)
            {
                IntPtr ptrNativeError = getNativeError();
                string strNativeError = Marshal.PtrToStringUTF8(ptrNativeError);
                throw new Exception("Ralvevex activation result: " + activationResult + ". Native error message: " +
                                    strNativeError);
            }
            return activationResult;
        }

        internal static byte[] SendCommand(byte[] messageByteArray, int messageByteArrayLen)
        {
            // The reply stays on the native side. The returned length tells how large a buffer to
            // allocate before reading it.
            int responseLen = sendCommand(messageByteArray, messageByteArrayLen);

            if (responseLen > 0)
            {
                byte[] responseByteArray = new byte[responseLen];

                // ReadResponse fills the managed buffer in place; its return value is not checked.
                readResponse(responseByteArray, responseLen);

                return responseByteArray;
            }

            // Zero and negative lengths both throw, but only a negative length fetches the native
            // error text.
            if (responseLen == 0)
            {
                string strNativeError = "Response is empty";

                throw new Exception("Ralvevex native error code: " + responseLen + ". " + strNativeError);
            }
            else
            {
                IntPtr ptrNativeError = getNativeError();
                string strNativeError = Marshal.PtrToStringUTF8(ptrNativeError);

                throw new Exception("Ralvevex native error code: " + responseLen + ". " + strNativeError);
            }
        }

        internal static int RegisterOptimizedRoute(string libraryName)
        {
            // A null delegate triggers a fresh load of the library and functions before the call.
            if (registerOptimizedRoute == null)
            {
                LoadLibraryAndFunctions();
            }

            return registerOptimizedRoute(libraryName);
        }

        internal static int SetConfigSource(string path)
        {
            // Negative results throw with the native error text; zero or positive results are
            // returned to the caller.
            int setConfigSourceResult = setConfigSource(path);

            if (setConfigSourceResult < 0)
            {
                IntPtr ptrNativeError = getNativeError();
                string strNativeError = Marshal.PtrToStringUTF8(ptrNativeError);
                throw new Exception("Ralvevex set config source result: " + setConfigSourceResult +
                                    ". Native error message: " + strNativeError);
            }

            return setConfigSourceResult;
        }

        /// <summary>
        /// These delegate types describe the native export signatures, and their parameter order
        /// and types must match the native side.
        /// </summary>
        private delegate int ActivateDelegate(string licenseKey, string proxyHost, string proxyUserName,
            string proxyUserPassword);

        /// <summary>
        /// The result is the reply length, and zero or less signals failure, as SendCommand above
        /// interprets it.
        /// </summary>
        private delegate int SendCommandDelegate(byte[] messageByteArray, int messageByteArrayLen);

        private delegate int ReadResponseDelegate(byte[] responseByteArray, int responseByteArrayLen);

        private delegate int RegisterOptRouteDelegate(string libraryName);

        /// <summary>
        /// Returns a pointer to the native error text, which the callers above read as a UTF-8
        /// string after a failed call.
        /// </summary>
        private delegate IntPtr GetNativeErrorDelegate();

        private delegate int SetConfigSourceDelegate(string path);
    }
}
