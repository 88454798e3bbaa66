/*
 * Writes the third payload item into the array, list or dictionary in the first item, at the index
 * or key in the second, and returns 0 on success. Array is matched before IList because arrays
 * also implement IList, and only the array case takes several indices.
 */
using System;
using System.Collections;
using System.Linq;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

public class ArraySetItemHandler : AbstractHandler
{
    private const int _requiredParametersCount = 3;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var item = command.Payload[2];
        var array = command.Payload[0];
        switch (array)
        {
            case Array targetArray:
            {
                int[] indices;
                // Indices must already be boxed ints, because no conversion is done. An int array
                // gives one index per dimension, so {1, 2} sets m[1, 2]. A single value is used as
                // a one-dimensional index.
                if (command.Payload[1] is Array indexArray)
                {
                    indices = indexArray.Cast<int>().ToArray();
                }
                else
                {
                    indices = new[] {(int)command.Payload[1]};
                }

                targetArray.SetValue(item, indices);
                return 0;
            }
            case IList list:
            {
                var position = (int)command.Payload[1];
                list[position] = item;
                return 0;
            }
            case IDictionary dictionary:
            {
                object key = command.Payload[1];
                dictionary[key] = item;
                return 0;
            }
            default:
                throw new ArgumentException($"Cannot set element of {array}");
        }

    }
}
