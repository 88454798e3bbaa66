/*
 * Reads one element from the array, list or dictionary in the first payload item, using the later
 * items as the index or key. Arrays are tested before IList because arrays also implement IList,
 * and only the array path handles several dimensions.
 */
using System;
using System.Collections;
using System.Linq;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

public class ArrayGetItemHandler : AbstractHandler
{
    private const int _requiredParametersCount = 2;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var payload = command.Payload;
        object firstParam = payload[0];
        object secondParam = payload[1];

        if (firstParam is Array array)
        {
            int[] indices;

            // Indices come from a single array item or from every payload item after the target,
            // each passed through Convert.ToInt32. For payload [int[,] m, 1, 2] the indices are
            // {1, 2}, so m[1, 2] is returned.
            if (secondParam is Array indexArray)
            {
                indices = indexArray.Cast<object>().Select(Convert.ToInt32).ToArray();
            }
            else
            {
                indices = command.Payload.Skip(1).Select(Convert.ToInt32).ToArray();
            }

            return array.GetValue(indices);
        }

        if (firstParam is IList list)
        {
            return list[Convert.ToInt32(secondParam)];
        }

        if (firstParam is IDictionary dictionary)
        {
            return dictionary[secondParam];
        }

        throw new ArgumentException($"Cannot get element from {firstParam.GetType().FullName}.");
    }
}
