/*
 * Holds one shared NamespacesCache, created lazily and thread-safely on first access to Instance.
 */
using System;

namespace Ralvevex.Netcore.Core.NamespaceCaches;

public static class NamespacesCacheStore
{
    private static readonly Lazy<NamespacesCache> _instance =
        new(() => new NamespacesCache());

    public static NamespacesCache Instance => _instance.Value;
}
