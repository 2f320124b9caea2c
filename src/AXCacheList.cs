using System;
using System.Collections.Generic;

namespace PeldeVia
{
    /// <summary>
    /// 一定時間だけ値を保持するキャッシュ
    /// </summary>
    public class AXCacheList<TKey, TValue>
    {
        private class CacheItem
        {
            public TValue Value { get; set; }
            public DateTime LoadTime { get; set; }
            public bool IsOwn { get; set; }
        }

        private Dictionary<TKey, CacheItem> items = new Dictionary<TKey, CacheItem>();

        /// <summary>
        /// 値を保持する秒数
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// The value kept for the key, or a new one from load when there is none or it is older
        /// than Interval. A value of the user's own account (ownUser) does not expire; a null
        /// result is not kept.
        /// </summary>
        public TValue Get(TKey key, Func<TValue> load, bool ownUser)
        {
            lock (this.items)
            {
                CacheItem item;
                if (this.items.TryGetValue(key, out item)
                    && (item.IsOwn || (DateTime.Now - item.LoadTime).TotalSeconds < this.Interval))
                {
                    return item.Value;
                }
            }

            TValue value = load();
            if (value != null)
            {
                lock (this.items)
                {
                    this.items[key] = new CacheItem() { Value = value, LoadTime = DateTime.Now, IsOwn = ownUser };
                }
            }
            return value;
        }
    }
}
