/*
 * Routes a command to a transport and turns the reply back into a command, and runs incoming
 * serialized commands locally. Execute serializes the command together with the connection data
 * and picks one of three transports. It then deserializes the reply bytes into a command. Process
 * goes the other way: it deserializes received bytes and hands the command to the handler for
 * execution. Execute replaces the serializer and response fields on every call, so instances carry
 * state between calls.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ralvevex.Netcore.Core.Protocol;
using Ralvevex.Netcore.Core.WebSocketClient;
using Ralvevex.Netcore.Utils;
using Ralvevex.Netcore.Utils.ConnectionData;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    public class Interpreter : IInterpreter
    {
        private Handler handler { get; }
        private Ralvevex.Netcore.Core.Protocol.CommandSerializer serializer { get; set; }
        private byte[] response = new byte[0];

        public Interpreter()
        {
            handler = new Handler();
        }

        public Command Execute(Command command, IConnectionData connectionData)
        {
            serializer = new Ralvevex.Netcore.Core.Protocol.CommandSerializer();
            
            byte[] commandForRouting = serializer.Serialize(command , connectionData);

            // The WebSocket check comes first, so any command over a WebSocket connection goes
            // through the socket, whatever its runtime name.
            if (connectionData.connectionType == ConnectionType.Websocket)
            {
                response = WebSocketClient.WebSocketClient.SendMessage(new Uri(connectionData.Hostname),commandForRouting);
            }
            else if (command.RuntimeName == RuntimeName.Netcore && connectionData.connectionType == ConnectionType.InMemory)
            {
                // An in-memory Netcore command runs in this process through a fresh Receiver.
                // Every other combination falls through to the native transmitter.
                response = new Receiver().SendCommand(commandForRouting);
            }
            else
            {
                response = Transmitter.SendCommand(commandForRouting);
            }
            
            CommandDeserializer deserializer = new CommandDeserializer(response);
            return deserializer.Deserialize();
        }
        public Command Process(byte[] byteArray)
        {
            var deserializer = new CommandDeserializer(byteArray);
            var command = deserializer.Deserialize();
            return handler.HandleCommand(command);
        }
    }
}
