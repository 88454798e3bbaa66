/*
 * Resolves a reference string from the payload to the object held for it in the shared
 * ReferencesCacheStore.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ralvevex.Netcore.Core.ReferenceCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    [ExcludeFromCodeCoverage]
    /// <summary>
    /// This class is used to resolve instance from the given reference.
    /// </summary>
    internal class ResolveInstanceHandler : AbstractHandler
    {
        private int requiredParametersCount = 1;

        internal override dynamic Process(Command command)
        {
            try
            {
                if (command.Payload.Length < requiredParametersCount)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }
                // The first item must be a string; any other type makes this cast throw
                // InvalidCastException.
                string parameterValueReference = (string) command.Payload[0];
                return ReferencesCacheStore.Instance.ResolveReference(parameterValueReference);
            }
            catch
            {
                throw;
            }
        }
    }
}
