/*
 * An Exception subclass whose only constructor takes a message.
 */
using System;

namespace Ralvevex.Netcore.Utils.Exceptions
{
    public class MethodNotFoundException : Exception
    {
        public MethodNotFoundException(string message) : base(message)
        {
        }
    }
}
