/*
 * Adds each string, and each element of each string array, in the payload to the shared types
 * cache as a type pattern, skips other item types and returns 0.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.TypeCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

internal class EnableTypeHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var typesCache = TypesCacheStore.Instance;
        
        foreach (var commandPayload in command.Payload)
        {
            if (commandPayload.GetType() == typeof(string))
            {
                // Patterns are stored as given, and TypesCache.IsTypeAllowed later treats each one
                // as a regular expression over a type's full name.
                typesCache.CacheType((string)commandPayload);
            }
            if (commandPayload.GetType() == typeof(string[]))
            {
                foreach (var payloadElement in (string[]) commandPayload)
                {
                    typesCache.CacheType(payloadElement);
                }
            }
        }
        return 0;
    }
}
