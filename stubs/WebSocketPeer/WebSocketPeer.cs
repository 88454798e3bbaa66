// Stand-in for the remote runtime's WebSocket endpoint (the peer that WsConnectionData points at):
// an HttpListener on 127.0.0.1 and a free port that answers each binary message with this
// project's Receiver.SendCommand.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Ralvevex.Netcore.Core;

namespace Ralvevex.Stubs
{
    public sealed class WebSocketPeer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public Uri Uri { get; }

        public WebSocketPeer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Uri = new Uri($"ws://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(AcceptAsync);
        }

        private async Task AcceptAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(() => ServeAsync(context));
            }
        }

        private static async Task ServeAsync(HttpListenerContext context)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }
            using var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            var buffer = new byte[8192];
            while (socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                    return;
                }
                var reply = new Receiver().SendCommand(message.ToArray());
                await socket.SendAsync(reply, WebSocketMessageType.Binary, true, CancellationToken.None);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
