/*
 * Exposes an in-process Receiver to native callers through static methods that take raw pointers
 * and sizes. CreateInstance must run first, because SendCommand uses the receiver it stores.
 * SendCommand and HeartBeat copy the caller's bytes in, store the reply under the calling thread's
 * managed id and return its length. The caller then provides a buffer of that length to
 * ReadResponse on the same thread, which copies the reply out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    public class ReceiverExternal
    {
        private static int ReceiverID = 0;
        private static List<Receiver> receivers = new List<Receiver>();
        private static ConcurrentDictionary<int, byte[]> responses = new ConcurrentDictionary<int, byte[]>();
        private static Receiver receiver;

        public static int CreateInstance(IntPtr args, int argsSize)
        {
            // The lock guards the list and the id. The returned id is the index into receivers, but
            // commands always go to the most recently created receiver.
            lock (lockObject)
            {
                receiver = new Receiver();
                receivers.Add(receiver);
                ReceiverID = receivers.Count - 1;
                return ReceiverID;
            }
        }
        public static int SendCommand(IntPtr messageByteArray, int messageByteArraySize)
        {
            byte[] message = new byte[messageByteArraySize];
            Marshal.Copy(messageByteArray, message, 0, message.Length);

            // Keying by thread id keeps replies of different threads apart; a thread's next
            // request overwrites its previous reply.
            responses[Thread.CurrentThread.ManagedThreadId] = receiver.SendCommand(message);
            
            return responses[Thread.CurrentThread.ManagedThreadId].Length;
        }

        public static int HeartBeat(IntPtr messageByteArray, int messageByteArraySize)
        {
            byte[] message = new byte[messageByteArraySize];
            Marshal.Copy(messageByteArray, message, 0, message.Length);
            
            // Same reply as Receiver.HeartBeat: index 11, then index 12 minus 2, so the message
            // needs at least 13 bytes.
            responses[Thread.CurrentThread.ManagedThreadId] = new byte[] {message[11], (byte) (message[12] - 2)};
            
            return responses[Thread.CurrentThread.ManagedThreadId].Length;
        }

        public static int ReadResponse(IntPtr responseByteArrayEx, int responseByteArrayExSize)
        {
            // The destination must hold at least the length returned earlier, because the size
            // argument is not checked. A thread with no stored reply gets KeyNotFoundException.
            Marshal.Copy(
                responses[Thread.CurrentThread.ManagedThreadId],
                0,
                responseByteArrayEx,
                responses[Thread.CurrentThread.ManagedThreadId].Length);

            return 0;
        }
        private static readonly object lockObject = new object();

    }
}
