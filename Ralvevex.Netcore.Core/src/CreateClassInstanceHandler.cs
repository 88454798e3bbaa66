/*
 * Constructs an instance of the Type in payload slot 0 and passes every later payload item as a
 * constructor argument. Activator picks the constructor that matches those arguments, and a
 * payload with no extra items uses the parameterless one.
 */
using System;
using System.Linq;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core {
    internal class CreateClassInstanceHandler : AbstractHandler {
        private int requiredParametersCount = 1;

        internal override object Process(Command command) {
            try {
                if (command.Payload.Length < requiredParametersCount) {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                var type = (Type) command.Payload[0];
                var constructorArguments = command.Payload.Skip(1).ToArray();
                return Activator.CreateInstance(type, constructorArguments);
            } catch {
                throw;
            }
        }
    }
}
