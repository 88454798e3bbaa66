/*
 * Adds namespace names to NamespacesCacheStore.Instance, the same store GetTypeHandler checks when
 * it decides whether a resolved type may be returned.
 */
using System;
using Ralvevex.Netcore.Core.NamespaceCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    internal class EnableNamespaceHandler : AbstractHandler
    {
        internal override object Process(Command command)
        {
            try
            {
                if (command.Payload.Length < 1)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                var namespaceCacheInstance = NamespacesCacheStore.Instance;
                // Each item may be one name or a string array of names, matched by exact runtime
                // type, and items of any other type are skipped. For example, ["System",
                // new[]{"System.IO","System.Text"}] caches three names.
                foreach (var namespaceName in command.Payload)
                {
                    if (namespaceName.GetType() == typeof(string))
                    {
                        namespaceCacheInstance.CacheNamespace((string)namespaceName);
                    }
                    if(namespaceName.GetType() == typeof(string[]))
                    {
                        foreach (var singleNamespaceName in (string[])namespaceName)
                        {
                            namespaceCacheInstance.CacheNamespace((singleNamespaceName));
                        }
                    }
                }
                return 0;
            }
            catch
            {
                throw;
            }
        }
    }
}
