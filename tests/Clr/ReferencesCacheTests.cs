/*
 * Checks the shared reference cache. Each caching of an object gets a new id, even for the same
 * object. An id resolves only until DeleteReference removes it; that call returns true once and
 * false after.
 */
using System.Collections.Generic;
using Ralvevex.Clr.Core;
using Xunit;

namespace Ralvevex.Tests.Clr
{
    public class ReferencesCacheTests
    {
        [Fact]
        public void CachedReferenceResolvesUntilDeleted()
        {
            var cache = ReferencesCache.GetInstance();
            var value = new object();

            var id = cache.CacheReference(value);

            Assert.Same(value, cache.ResolveReference(id));
            Assert.NotEqual(id, cache.CacheReference(value));
            Assert.True(cache.DeleteReference(id));
            Assert.False(cache.DeleteReference(id));
            Assert.Throws<KeyNotFoundException>(() => cache.ResolveReference(id));
        }
    }
}
