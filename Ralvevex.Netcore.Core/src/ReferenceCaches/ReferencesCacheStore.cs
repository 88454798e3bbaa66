/*
 * Holds one shared ReferencesCache, created lazily and thread-safely on first access to Instance.
 */
using System;

namespace Ralvevex.Netcore.Core.ReferenceCaches;

public static class ReferencesCacheStore
{
    private static readonly Lazy<ReferencesCache> _instance =
        new(() => new ReferencesCache());

    public static ReferencesCache Instance => _instance.Value;
}
