/*
 * Exception subclass with a message-only constructor and no extra state.
 */
using System;

namespace Ralvevex.Netcore.Core.SetupRunners.Exceptions;

public class InterfaceNotFoundException : Exception
{
    public InterfaceNotFoundException(string message) : base(message)
    {
    }
}
