/*
 * Keeps a process-wide list of regular expression patterns, shared through the singleton Instance,
 * that decide which types are allowed by their full name. IsTypeAllowed returns true on the first
 * pattern that matches anywhere in Type.FullName. It returns false when none match, including when
 * the cache is empty.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralvevex.Netcore.Core.TypeCache
{
    public class TypesCache
    {
        private static readonly Lazy<TypesCache> _Instance = new Lazy<TypesCache>(() => new TypesCache());

        private static readonly ConcurrentBag<string> TYPE_CACHE = new ConcurrentBag<string>();

        private TypesCache() { }

        public static TypesCache Instance
        {
            get
            {
                return _Instance.Value;
            }
        }

        public int CacheType(string typeRegex)
        {
            TYPE_CACHE.Add(typeRegex);
            return 0;
        }

        public bool IsTypeCacheEmpty()
        {
            return TYPE_CACHE.IsEmpty;
        }

        public bool IsTypeAllowed(Type typeToCheck)
        {
            foreach (var typeRegex in TYPE_CACHE)
            {
                // FullName includes the namespace, and a nested type appears as "Outer+Inner", so
                // "Inner$" matches it. A type whose FullName is null, such as a generic type
                // parameter, makes Regex.IsMatch throw ArgumentNullException.
                if (Regex.IsMatch(typeToCheck.FullName, typeRegex))
                {
                    return true;
                }
            }
            return false;
        }

        public string[] GetCachedTypes()
        {
            return TYPE_CACHE.ToArray();
        }

        public void ClearCache()
        {
            // Drains the bag one TryTake at a time until it reports empty.
            while (!TYPE_CACHE.IsEmpty)
            {
                TYPE_CACHE.TryTake(out _);
            }
        }
    }
}
