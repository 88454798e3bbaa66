/*
 * Exception that carries only a message and adds no members of its own.
 */
using System;

namespace Ralvevex.Netcore.Core.SetupRunners.Exceptions;

public class CreateInstanceException : Exception
{
    public CreateInstanceException(string message) : base(message)
    {
    }
}
