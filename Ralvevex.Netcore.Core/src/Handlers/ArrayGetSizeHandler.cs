/*
 * Reports the size of the array or list in the first payload item, and throws ArgumentException
 * for anything else.
 */
using System;
using System.Collections;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

public class ArrayGetSizeHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;
    internal override object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var firstParameter = command.Payload[0];
        
        // Arrays are tested before IList because arrays also implement it, and only this path can
        // size a single dimension.
        if (firstParameter is Array)
        {
            return GetArrayLength(command);
        }

        if (firstParameter is IList listComponent)
        {
            return listComponent.Count;
        }
        
        throw new ArgumentException($"Cannot get size of {firstParameter}");
    }

    private static int GetArrayLength(Command command)
    {
        // With exactly two items, the second is a zero-based dimension and must be a boxed int.
        // For int[2,3], dimension 1 gives 3, while no dimension gives Length 6, the count over all
        // dimensions.
        if (command.Payload.Length == 2)
        {
            var dimension = (int)command.Payload[1];
            return ((Array)command.Payload[0]).GetLength(dimension);
        }

        return ((Array)command.Payload[0]).Length;

    }
}
