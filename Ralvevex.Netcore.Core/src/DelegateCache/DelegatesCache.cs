using System;
using Ralvevex.Netcore.Core.ReferenceCaches;

namespace Ralvevex.Netcore.Core.DelegateCache
{
    /// <summary>
    /// Every delegate a handler returns is cached as a reference, so delegates are looked up there.
    /// </summary>
    public static class DelegatesCache
    {
        public static Delegate GetDelegate(string id)
        {
            try
            {
                return ReferencesCacheStore.Instance.ResolveReference(id) as Delegate;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
