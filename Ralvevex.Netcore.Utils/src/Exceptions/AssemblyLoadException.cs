/*
 * An Exception subclass whose only constructor takes a message.
 */
using System;

namespace Ralvevex.Netcore.Utils.Exceptions
{
    public class AssemblyLoadException : Exception
    {
        public AssemblyLoadException(string message) : base(message)
        {
        }
    }
}
