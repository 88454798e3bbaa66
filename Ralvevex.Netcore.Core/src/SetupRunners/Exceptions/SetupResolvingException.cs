/*
 * Message-only exception that SetupResolver throws when custom setup fails.
 */
using System;

namespace Ralvevex.Netcore.Core.SetupRunners.Exceptions;

public class SetupResolvingException : Exception
{
    public SetupResolvingException(string message) : base(message)
    {
    }
}
