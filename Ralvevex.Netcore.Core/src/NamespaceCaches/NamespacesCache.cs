/*
 * Keeps regex patterns in a concurrent bag owned by each instance and allows a type when any
 * pattern matches within its namespace; a null namespace is tested as empty.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Ralvevex.Netcore.Core.NamespaceCaches;

public sealed class NamespacesCache
{
    private readonly ConcurrentBag<string> _namespacesCache = new ConcurrentBag<string>();

    public int CacheNamespace(string namespaceRegex)
    {
        _namespacesCache.Add(namespaceRegex);
        return 0;
    }

    public bool IsNamespaceCacheEmpty()
    {
        return _namespacesCache.IsEmpty;
    }

    public bool IsTypeAllowed(Type typeToCheck)
    {
        foreach (var namespaceRegex in _namespacesCache)
        {
            // Each check builds a new Regex for every pattern. A match that runs past one second
            // throws RegexMatchTimeoutException, and an invalid pattern throws here.
            var regex = new Regex(namespaceRegex, RegexOptions.None, TimeSpan.FromSeconds(1));
            if (regex.IsMatch(typeToCheck.Namespace ?? string.Empty))
            {
                return true;
            }
        }

        return false;
    }

    public string[] GetCachedNamespaces()
    {
        return _namespacesCache.ToArray();
    }

    public void ClearCache()
    {
        while (!_namespacesCache.IsEmpty)
        {
            _namespacesCache.TryTake(out _);
        }
    }
}
