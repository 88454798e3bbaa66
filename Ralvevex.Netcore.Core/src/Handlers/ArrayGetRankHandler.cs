/*
 * Returns the number of dimensions of the array in the first payload item; any other item fails
 * the cast with InvalidCastException.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

public class ArrayGetRankHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;

    internal override object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var array = (Array)command.Payload[0];
        return array.Rank;
    }
}
