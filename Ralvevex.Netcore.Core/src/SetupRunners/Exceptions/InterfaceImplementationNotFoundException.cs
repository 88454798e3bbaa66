/*
 * Plain exception type that passes its message to Exception and adds nothing.
 */
using System;

namespace Ralvevex.Netcore.Core.SetupRunners.Exceptions;

public class InterfaceImplementationNotFoundException : Exception
{
    public InterfaceImplementationNotFoundException(string message) : base(message)
    {
    }
}
