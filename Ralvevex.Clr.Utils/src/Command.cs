using System;
using System.Linq;

namespace Ralvevex.Clr.Utils
{
    /// <summary>
    /// One protocol message: the target runtime, what to do and its arguments. Payload elements may
    /// be nested commands, which handlers replace with their results.
    /// </summary>
    public class Command
    {
        public RuntimeName RuntimeName { get; }
        public CommandType CommandType { get; }
        public object[] Payload { get; }

        public Command(RuntimeName runtimeName, CommandType commandType) : this(runtimeName, commandType, new object[0])
        {
        }

        public Command(RuntimeName runtimeName, CommandType commandType, object[] payload)
        {
            RuntimeName = runtimeName;
            CommandType = commandType;
            Payload = payload;
        }

        public Command AddArgToPayload(object arg)
        {
            return new Command(RuntimeName, CommandType, Payload.Concat(new[] { arg }).ToArray());
        }

        public Command DropFirstPayloadArg()
        {
            return new Command(RuntimeName, CommandType, Payload.Skip(1).ToArray());
        }

        /// <summary>
        /// The wire has no null, so a null response is a Value command with an empty payload.
        /// </summary>
        public static Command CreateResponse(object response, RuntimeName runtimeName)
        {
            return new Command(runtimeName, CommandType.Value, response == null ? new object[0] : new[] { response });
        }

        public static Command CreateReference(string guid, RuntimeName runtimeName)
        {
            return new Command(runtimeName, CommandType.Reference, new object[] { guid });
        }

        public static Command CreateArrayResponse(Array array, RuntimeName runtimeName)
        {
            return new Command(runtimeName, CommandType.Array, array.Cast<object>().ToArray());
        }

        public override string ToString()
        {
            return "RuntimeName " + RuntimeName + " CommandType " + CommandType + " Payload [" +
                   string.Join(", ", Payload.Select(arg => arg == null ? "null" : arg.ToString())) + "]";
        }
    }
}
