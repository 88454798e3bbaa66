/*
 * Stores each command's payload under a proxy GUID in a dictionary private to the current thread
 * and returns the payload unchanged.
 */
using Ralvevex.Netcore.Core.Handlers.Abstracts;
using Ralvevex.Netcore.Utils;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Ralvevex.Netcore.Core.Handlers
{
    internal class RegisterForUpdateHandler : AbstractHandler
    {
        private const int _requiredParametersCount = 2;
        /// <summary>
        /// Each thread gets its own dictionary, created lazily on first use, so entries stored on
        /// one thread are not seen from another.
        /// </summary>
        internal static ThreadLocal<ConcurrentDictionary<Guid, object>?> _invocationContexts = new ThreadLocal<ConcurrentDictionary<Guid, object>?>();


        private static ConcurrentDictionary<Guid, object> GetOrCreateContextDictionary()
        {
            if (_invocationContexts.Value == null)
            {
                _invocationContexts.Value = new ConcurrentDictionary<Guid, object>();
            }
            return _invocationContexts.Value;
        }

        internal override object Process(Command command)
        {
            Validate(command, _requiredParametersCount, GetType().Name);
            var payload = command.Payload[0];
            // A missing second item maps to Guid.Empty; a present one must be a string that
            // Guid.Parse accepts, otherwise this throws.
            var proxyGuid = command.Payload.Length > 1
                ? Guid.Parse((string)command.Payload[1])
                : Guid.Empty;
            // TryAdd keeps the first payload stored for a GUID, so a repeat GUID leaves the stored
            // value unchanged.
            GetOrCreateContextDictionary().TryAdd(proxyGuid, payload);
            return payload;
        }
    }
}
