using System.Collections.Generic;

namespace CybeTia.Utility.Cache
{
    /// <summary>
    /// An unbounded dictionary wrapper. Entries are never removed.
    /// </summary>
    public class Cache<TKey, TValue>
    {
        private Dictionary<TKey, TValue> _cache;

        /// <summary>
        /// 使用缓存（ 第二次是从缓存取值 ）
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public TValue this[TKey key]
        {
            // A missing key returns default(TValue) instead of throwing. A stored default value
            // cannot be told apart from a missing one.
            // Both lock the dictionary, so threads that share the cache may read and fill it.
            get
            {
                TValue value;
                lock (_cache)
                {
                    _cache.TryGetValue(key, out value);
                }
                return value;
            }
            set
            {
                lock (_cache)
                {
                    // Setting an existing key overwrites it, so set never throws on a duplicate key.
                    if (_cache.ContainsKey(key))
                    {
                        _cache[key] = value;
                    }
                    else
                    {
                        _cache.Add(key, value);
                    }
                }
            }
        }
        public Cache()
        {
            _cache = new Dictionary<TKey, TValue>();
        }
    }
}
