/*
 * Turns the first payload element, a type-name string, into a Type through
 * TypesConverter.ConvertJTypeToType. Any extra payload elements are ignored.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

internal class ConvertTypeHandler : AbstractHandler
{
    private const int _requiredParametersCount = 1;

    internal override Object Process(Command command)
    {
        Validate(command, _requiredParametersCount, GetType().Name);

        var jTypeName = (String)command.Payload[0];

        return TypesConverter.ConvertJTypeToType(jTypeName);
    }
}
