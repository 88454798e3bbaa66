/*
 * Validates the command against one required parameter. For Lua it returns the cached object
 * stored under the string key in the payload. For other runtimes it wraps that key in a Reference
 * command instead.
 */
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.ReferenceCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class ResolveInstanceHandler : AbstractHandler
    {
        private const int _requiredParametersCount = 1;

        internal override object Process(Command command)
        {
            Validate(command, _requiredParametersCount, GetType().Name);
            if (command.RuntimeName == RuntimeName.Lua)
            {
                // The cast throws when the key is not a string.
                return ReferencesCacheStore.Instance.ResolveReference((string)command.Payload[0]);
            }

            return new Command(command.RuntimeName, CommandType.Reference, new[] { command.Payload[0] });
        }
    }
}
