/*
 * Builds an OutTargetWrapper, choosing its constructor by how many payload items arrive, from none
 * to two. Three or more items throw ArgumentException.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.TargetWrapper;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

public class CreateOutHandler : AbstractHandler
{
    private const int _requiredParametersCount = 0;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);
        
        switch (command.Payload.Length)
        {
            case 0:
                return new OutTargetWrapper();
            case 1:
                // A lone item goes to the Type constructor when it is a Type, and to the value
                // constructor otherwise, so a Type can't be passed as a lone value.
                if (command.Payload[0] is Type type)
                {
                    return new OutTargetWrapper(type);
                }

                return new OutTargetWrapper(command.Payload[0]);
            case 2:
                return new OutTargetWrapper(command.Payload[0], (Type)command.Payload[1]);
            default:
                throw new ArgumentException($"{GetType().Name} parameters mismatch");
        }
    }
}
