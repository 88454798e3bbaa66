/*
 * Keeps a thread-safe bag of regular-expression patterns and answers whether a type's full name
 * matches any of them.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Ralvevex.Netcore.Core.TypeCaches;

public sealed class TypesCache
{
    private readonly ConcurrentBag<string> _typeCache = new ConcurrentBag<string>();

    public int CacheType(string typeRegex)
    {
        _typeCache.Add(typeRegex);
        return 0;
    }

    public Boolean IsTypeCacheEmpty()
    {
        return _typeCache.IsEmpty;
    }

    public Boolean IsTypeAllowed(System.Type typeToCheck)
    {
        // Matching is unanchored and "." matches any character, so "System.Int" allows
        // System.Int32. An empty cache allows nothing. Each check has a one-second timeout that
        // throws when it runs out.
        foreach (var typeRegex in _typeCache)
        {
            var regex = new Regex(typeRegex, RegexOptions.None, TimeSpan.FromSeconds(1));
            // A type without a full name is matched against an empty string.
            if (regex.IsMatch(typeToCheck.FullName ?? string.Empty))
            {
                return true;
            }
        }

        return false;
    }

    public string[] GetCachedTypes()
    {
        return _typeCache.ToArray();
    }

    public void ClearCache()
    {
        while (!_typeCache.IsEmpty)
        {
            _typeCache.TryTake(out _);
        }
    }
}
