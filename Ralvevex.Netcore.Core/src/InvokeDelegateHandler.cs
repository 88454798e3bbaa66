/*
 * Invokes the delegate stored in DelegatesCache under the id string in the first payload item,
 * passing the remaining items as arguments and returning its result.
 */
using System;
using System.Linq;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Core.DelegateCache;
using Ralvevex.Netcore.Utils;


namespace Ralvevex.Netcore.Core;

public class InvokeDelegateHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var delegateGuid = (string)command.Payload[0];
        var delegateToInvoke = DelegatesCache.GetDelegate(delegateGuid);
        if (delegateToInvoke == null)
        {
            throw new ArgumentException("Delegate not found in cache");
        }

        var parameters = command.Payload.Skip(1).ToArray();

        // DynamicInvoke checks the argument count and types at run time. An exception thrown by
        // the delegate arrives wrapped in TargetInvocationException.
        return delegateToInvoke.DynamicInvoke(parameters);
    }
}
