/*
 * Rejects every command with NotImplementedException naming this handler type, so nothing is done
 * in .NET.
 */
using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

public class ArrayReferenceHandler : AbstractHandler
{
    internal override Object Process(Command command)
    {        
        throw new NotImplementedException($"{GetType().Name} is not implemented in .NET.");
    }
}
