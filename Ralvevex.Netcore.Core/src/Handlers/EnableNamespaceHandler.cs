/*
 * Adds namespace entries to the shared namespaces cache from payload items that are strings or
 * string arrays, and returns 0.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.NamespaceCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

internal class EnableNamespaceHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);
        
        var namespacesCache = NamespacesCacheStore.Instance;
        
        foreach (var commandPayload in command.Payload)
        {
            // Item types are compared exactly, so items of any other type are skipped without
            // error, and a null item fails at GetType. Payload ["A", new[] {"B", "C"}] caches A, B
            // and C.
            if (commandPayload.GetType() == typeof(string))
            {
                namespacesCache.CacheNamespace((string)commandPayload);
            }
            if (commandPayload.GetType() == typeof(string[]))
            {
                foreach (var payloadElement in (string[]) commandPayload)
                {
                    namespacesCache.CacheNamespace(payloadElement);
                }
            }
        }
        return 0;
    }
    
}
