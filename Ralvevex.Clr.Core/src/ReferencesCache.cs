/*
 * Keeps objects reachable under string keys so they can be looked up later. CacheReference stores
 * an object under a new random Guid string, ResolveReference returns the object for that key, and
 * DeleteReference removes it.
 */
using System;
using System.Collections.Generic;

namespace Ralvevex.Clr.Core {
    public class ReferencesCache {

        /// <summary>
        /// Static, so every instance shares it, not only the one from GetInstance.
        /// </summary>
        private static Dictionary<string, object> REFERENCES_CACHE = new Dictionary<string, object>();
        
        private static ReferencesCache _Instance;

        public static ReferencesCache GetInstance() {
            if (_Instance == null) {
                _Instance = new ReferencesCache();
            }

            return _Instance;
        }

        public string CacheReference(object reference) {
            Guid guid = System.Guid.NewGuid();
            string str = guid.ToString();

            REFERENCES_CACHE.Add(str, reference);
            return str;
        }

        public object ResolveReference(string guidString) {
            // An unknown key throws KeyNotFoundException.
            return REFERENCES_CACHE[guidString];
        }

        public bool DeleteReference(string guidString) {
            return REFERENCES_CACHE.Remove(guidString);
        }
    }
}
