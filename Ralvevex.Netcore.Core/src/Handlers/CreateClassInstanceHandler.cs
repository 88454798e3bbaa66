/*
 * Creates an instance of the type in the first payload item, passing every later item as a
 * constructor argument.
 */
using System;
using System.Linq;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class CreateClassInstanceHandler : AbstractHandler
    {
        private const int _requiredParametersCount = 1;

        internal override Object Process(Command command)
        {
            Validate(command, _requiredParametersCount, GetType().Name);
            var type = (Type)command.Payload[0];
            var parameters = command.Payload.Skip(1).ToArray();
            // Activator picks the constructor that matches the argument types. With no extra
            // items, the parameterless constructor is used.
            return Activator.CreateInstance(type, parameters);
        }
    }
}
