using System.Linq;
using Ralvevex.Clr.Core;
using Ralvevex.Netcore.Core;

namespace Ralvevex.Tests.Netcore
{
    /// <summary>
    /// The host's path: a command encoded with CommandEncoder goes through Receiver.SendCommand,
    /// and the reply bytes are decoded with CommandDecoder.
    /// </summary>
    public static class Bridge
    {
        public static Command Send(Command command)
        {
            return new CommandDecoder(new Receiver().SendCommand(new CommandEncoder().Encode(command))).Decode();
        }

        public static Command Send(CommandType commandType, params object[] payload)
        {
            return Send(Make(commandType, payload));
        }

        /// <summary>
        /// The value of a Value reply.
        /// </summary>
        public static object Result(CommandType commandType, params object[] payload)
        {
            var reply = Send(commandType, payload);
            Xunit.Assert.True(reply.CommandType == CommandType.Value, reply.ToString());
            return reply.Payload[0];
        }

        public static Command Make(CommandType commandType, params object[] payload)
        {
            return new Command(RuntimeName.Netcore, commandType, payload);
        }

        public static Command TypeOf(string typeName, params object[] typeArguments)
        {
            return Make(CommandType.GetType, new object[] { typeName }.Concat(typeArguments).ToArray());
        }

        public static Command Ref(Command referenceReply)
        {
            return Make(CommandType.Reference, referenceReply.Payload[0]);
        }

        /// <summary>
        /// The text of an Exception reply, rebuilt as the host does.
        /// </summary>
        public static string Error(Command reply)
        {
            Xunit.Assert.Equal(CommandType.Exception, reply.CommandType);
            return ExceptionThrower.throwException(reply).Message;
        }
    }
}
