/*
 * Runs serialized commands in the current process and returns serialized replies. The constructor
 * runs setup once through SetupResolver and creates an interpreter and a serializer. SendCommand
 * has the interpreter deserialize and execute the bytes, then serializes the resulting command
 * with in-memory connection data.
 */
using System.Diagnostics.CodeAnalysis;
using Ralvevex.Netcore.Core.Protocol;
using Ralvevex.Netcore.Core.SetupRunners;
using Ralvevex.Netcore.Utils.ConnectionData;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    public class Receiver
    {
        private IInterpreter interpreter;
        private Ralvevex.Netcore.Core.Protocol.CommandSerializer commandSerializer;
        private IConnectionData connectionData = new InMemoryConnectionData();
        public Receiver()
        {
            if (!SetupResolver.IsCalled)
            {
                SetupResolver.Resolve();
            }
            interpreter = new Interpreter();
            commandSerializer = new Ralvevex.Netcore.Core.Protocol.CommandSerializer();
        }

        public byte[] SendCommand(byte[] messageByteArray)
        {
            var resp = interpreter.Process(messageByteArray);
            return commandSerializer.Serialize(resp, connectionData);
        }

        public byte[] HeartBeat(byte[] messageByteArray)
        {
            // The message must be at least 13 bytes long. The reply is the byte at index 11 and
            // the byte at index 12 minus 2, wrapping below zero, so 0 becomes 254.
            return new byte[] {messageByteArray[11], (byte) (messageByteArray[12] - 2)};
        }
    }
}
