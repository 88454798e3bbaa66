/*
 * Returns a JNull built from the Type in the first payload item; an item that is not a Type fails
 * the cast.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

internal class CreateNullHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);
        
        return new JNull((Type)command.Payload[0]);
    }
}
