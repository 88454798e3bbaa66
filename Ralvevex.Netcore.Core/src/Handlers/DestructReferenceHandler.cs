/*
 * Removes an entry from the shared references cache by the id string in the first payload item.
 * Returns true if the entry was present and false otherwise.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.ReferenceCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

internal class DestructReferenceHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var referenceGuid = (string)command.Payload[0];
        return ReferencesCacheStore.Instance.DeleteReference(referenceGuid);
    }
}
