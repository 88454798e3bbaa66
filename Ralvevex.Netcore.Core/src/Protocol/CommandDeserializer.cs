/*
 * Decodes the held byte buffer into a Command through a new CommandDecoder on each call; the
 * constructor keeps the caller's array itself.
 */
using Ralvevex.Clr.Core;

namespace Ralvevex.Netcore.Core.Protocol
{
    public class CommandDeserializer
    {
        private readonly byte[] buffer;

        public CommandDeserializer(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public Command Deserialize()
        {
            return new CommandDecoder(buffer).Decode();
        }
    }
}
