/*
 * Maps fresh GUID strings to objects so they can be referred to by id, resolved later and removed,
 * from several threads at once.
 */
using System;
using System.Collections.Concurrent;

namespace Ralvevex.Netcore.Core.ReferenceCaches;

public sealed class ReferencesCache
{
    private readonly ConcurrentDictionary<string, object> _referencesCache = new();

    public string CacheReference(object reference)
    {
        // Each call makes a new id, so caching the same object twice gives two separate entries.
        var guid = Guid.NewGuid();
        var guidString = guid.ToString();
        _referencesCache[guidString] = reference;
        return guidString;
    }

    public object ResolveReference(string guidString)
    {
        _referencesCache.TryGetValue(guidString, out var referencedObject);
        // A missing id and an entry stored as null both throw ArgumentException.
        if (referencedObject == null)
        {
            throw new ArgumentException("Reference not found");
        }

        return referencedObject;
    }

    public Boolean DeleteReference(string guidString)
    {
        return _referencesCache.TryRemove(guidString, out _);
    }
}
