/*
 * Encodes a command to bytes with a new CommandEncoder, passing the connection type taken from the
 * connection data.
 */
using Ralvevex.Clr.Core;
using Ralvevex.Netcore.Utils.ConnectionData;

namespace Ralvevex.Netcore.Core.Protocol
{
    public class CommandSerializer
    {
        public byte[] Serialize(Command command, IConnectionData connectionData)
        {
            return new CommandEncoder().Encode(command, connectionData.connectionType);
        }
    }
}
