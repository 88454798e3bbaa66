using System;
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core.Handlers;

/*
 * Method to get value from exception is not implemented.
 */
public class ExceptionHandler : AbstractHandler
{
    /// <summary>
    /// Every call throws NotImplementedException naming the concrete handler type.
    /// </summary>
    internal override Object Process(Command command)
    {        
        throw new NotImplementedException($"{GetType().Name} is not implemented in .NET.");
    }
}
