/*
 * Handles global function calls by throwing NotImplementedException for every command, so callers
 * routed here get that exception instead of a result.
 */
using System;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    internal class InvokeGlobalFunctionHandler : AbstractHandler
    {
        internal override object Process(Command command)
        {
            try
            {
                throw new NotImplementedException("InvokeGlobalFunctionHandler not implemented in .NET.");
            }
            catch
            {
                throw;
            }
        }
    }
}
