/*
 * Builds a one-dimensional array from the payload items, with its element type taken from the
 * first item.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;
/*
 * Method to create multidimensional array (more than one dimension) is not implemented.
 */
public class ArrayHandler : AbstractHandler
{
    private const int _requiredParametersCount = 0;

    internal override Object Process(Command command)
    { 
        Validate(command, _requiredParametersCount, GetType().Name);

        if (command.Payload.Length == 0)
        {
            return Array.Empty<object>();
        }
        
        // Payload [1, 2, 3] of boxed ints gives an int[3], and an item of another type makes the
        // copy throw. An empty payload has no type to copy.
        var array = Array.CreateInstance(command.Payload[0].GetType(), command.Payload.Length);
        command.Payload.CopyTo(array, 0); 
        return array;
    }
}
