/*
 * Adds type names to TypesCacheStore.Instance, the second allow-list GetTypeHandler consults
 * before it returns a type.
 */
using System;
using Ralvevex.Netcore.Core.TypeCaches;
using Ralvevex.Netcore.Utils;

namespace Ralvevex.Netcore.Core
{
    internal class EnableTypeHandler : AbstractHandler
    {
        internal override object Process(Command command)
        {
            try
            {
                if (command.Payload.Length < 1)
                {
                    throw new ArgumentException(GetType().Name + " parameters mismatch");
                }

                var typeCacheInstance = TypesCacheStore.Instance;
                // Items are accepted as a string or a string array, matched by exact runtime type,
                // and anything else is ignored. For example, ["System.Text.StringBuilder", 5]
                // caches one name.
                foreach (var typeName in command.Payload)
                {
                    if (typeName.GetType() == typeof(string))
                    {
                        typeCacheInstance.CacheType((string) typeName);
                    }
                    if(typeName.GetType() == typeof(string[]))
                    {
                        foreach (var singleTypeName in (string[])typeName)
                        {
                            typeCacheInstance.CacheType((singleTypeName));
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
