/*
 * Keeps a process-wide list of regular expression patterns that decide which namespaces are
 * allowed. Patterns are stored in a static concurrent bag reached through the singleton Instance,
 * so all callers share them. IsTypeAllowed accepts a type when any pattern matches its namespace.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralvevex.Netcore.Core.NamespaceCache
{
    public class NamespacesCache
    {
        private static readonly Lazy<NamespacesCache> _Instance = new Lazy<NamespacesCache>(() => new NamespacesCache());

        /// <summary>
        /// ConcurrentBag keeps duplicates and no order: caching a pattern twice stores it twice,
        /// and GetCachedNamespaces may return the entries in any order.
        /// </summary>
        private static readonly ConcurrentBag<string> NAMESPACES_CACHE = new ConcurrentBag<string>();

        private NamespacesCache() { }

        public static NamespacesCache Instance
        {
            get
            {
                return _Instance.Value;
            }
        }

        public int CacheNamespace(string namespaceRegex)
        {
            NAMESPACES_CACHE.Add(namespaceRegex);
            return 0;
        }

        public bool IsNamespaceCacheEmpty()
        {
            return NAMESPACES_CACHE.IsEmpty;
        }

        /// <summary>
        /// Type.Namespace is null for types outside any namespace; such a type is matched as an
        /// empty namespace.
        /// </summary>
        public bool IsTypeAllowed(Type typeToCheck)
        {
            foreach (var namespaceRegex in NAMESPACES_CACHE)
            {
                // Regex.IsMatch is unanchored, so the pattern "System" matches both "System.IO"
                // and "MySystem". Only a pattern wrapped in ^ and $ requires an exact match.
                if (Regex.IsMatch(typeToCheck.Namespace ?? string.Empty, namespaceRegex))
                {
                    return true;
                }
            }
            return false;
        }

        public string[] GetCachedNamespaces()
        {
            return NAMESPACES_CACHE.ToArray();
        }

        public void ClearCache()
        {
            // TryTake removes one item per pass, so the loop repeats until the bag reports empty.
            while (!NAMESPACES_CACHE.IsEmpty)
            {
                NAMESPACES_CACHE.TryTake(out _);
            }
        }
    }
}
