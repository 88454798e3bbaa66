/*
 * Opens a new WebSocket for each message and sends the message as one final binary frame. It
 * collects reply fragments until the end of the message, then closes the socket normally. Every
 * asynchronous step is waited on, so the call blocks its thread.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;

namespace Ralvevex.Netcore.Core.WebSocketClient
{
    public static class WebSocketClient
    {
        /// <summary>
        /// Sends one binary message to the peer and returns its whole binary reply.
        /// </summary>
        public static byte[] SendMessage(Uri uri, byte[] message)
        {
            using var socket = new ClientWebSocket();
            socket.ConnectAsync(uri, CancellationToken.None).GetAwaiter().GetResult();
            socket.SendAsync(message, WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();

            using var reply = new MemoryStream();
            var buffer = new byte[8192];
            WebSocketReceiveResult result;
            // Each read takes at most 8192 bytes, so a reply of 20000 bytes arrives in three
            // reads: 8192, 8192 and 3616.
            do
            {
                result = socket.ReceiveAsync(buffer, CancellationToken.None).GetAwaiter().GetResult();
                reply.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);

            socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).GetAwaiter().GetResult();
            return reply.ToArray();
        }
    }
}
