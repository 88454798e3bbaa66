/*
 * Holds the one shared TypesCache, created lazily on first access to Instance.
 */
using System;

namespace Ralvevex.Netcore.Core.TypeCaches;

public static class TypesCacheStore
{
    private static readonly Lazy<TypesCache> _instance =
        new(() => new TypesCache());

    public static TypesCache Instance => _instance.Value;
}
