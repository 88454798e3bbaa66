/*
 * Drives the receiver the way a native host would. Each request is encoded, copied into unmanaged
 * memory and passed to a ReceiverExternal entry point that returns the reply length. The reply is
 * then fetched with ReadResponse and decoded. After the instance is created, three calls run in
 * order: a static method call, a heartbeat and a type lookup that fails.
 */
using System;
using System.Runtime.InteropServices;
using Ralvevex.Clr.Core;
using Ralvevex.Netcore.Core;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Example
{
    /// <summary>
    /// Does the native host's part: it calls ReceiverExternal with encoded commands in unmanaged
    /// memory and decodes the replies.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            RuntimeLogger.PrintRuntimeInfo();
            ReceiverExternal.CreateInstance(IntPtr.Zero, 0);

            // The first payload element is a nested GetType command; it is resolved to the type
            // before Max is looked up and invoked with 3 and 7.
            var max = Call(new Command(RuntimeName.Netcore, CommandType.InvokeStaticMethod, new object[]
            {
                new Command(RuntimeName.Netcore, CommandType.GetType, new object[] { "System.Math" }), "Max", 3, 7
            }));
            Console.WriteLine("System.Math.Max(3, 7) = " + max.Payload[0]);

            var ping = new CommandEncoder().Encode(new Command(RuntimeName.Netcore, CommandType.Value, new object[] { 5 }));
            var pong = WithUnmanaged(ping, ReceiverExternal.HeartBeat);
            Console.WriteLine("HeartBeat: " + BitConverter.ToString(pong));

            var failure = Call(new Command(RuntimeName.Netcore, CommandType.GetType, new object[] { "No.Such.Type" }));
            // The failure reply is turned into an exception object without throwing it, and only
            // the first line of its message is printed.
            var exception = ExceptionThrower.throwException(failure);
            Console.WriteLine("Unknown type: " + exception.GetType().Name + ": " + exception.Message.Split('\n')[0]);
        }

        private static Command Call(Command command)
        {
            return new CommandDecoder(WithUnmanaged(new CommandEncoder().Encode(command), ReceiverExternal.SendCommand)).Decode();
        }

        /// <summary>
        /// Hands the message over in unmanaged memory, then reads a reply of the returned length.
        /// </summary>
        private static byte[] WithUnmanaged(byte[] message, Func<IntPtr, int, int> send)
        {
            var messagePointer = Marshal.AllocHGlobal(message.Length);
            Marshal.Copy(message, 0, messagePointer, message.Length);
            var length = send(messagePointer, message.Length);
            // The request memory is freed as soon as send returns; after that only the reply
            // buffer, sized by the returned length, is read.
            Marshal.FreeHGlobal(messagePointer);

            var responsePointer = Marshal.AllocHGlobal(length);
            ReceiverExternal.ReadResponse(responsePointer, length);
            var response = new byte[length];
            Marshal.Copy(responsePointer, response, 0, length);
            Marshal.FreeHGlobal(responsePointer);
            return response;
        }
    }
}
