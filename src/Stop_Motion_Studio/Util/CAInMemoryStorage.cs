using System;
using System.Collections.Generic;
using System.Linq;

namespace Stop_Motion_Studio.Util
{
    /// <summary>
    /// One stored value with its key and the time it was stored.
    /// </summary>
    public class InMemoryStorageItem<T>
    {
        public string Id { get; }
        public DateTime Created { get; }
        public T Item { get; }

        public InMemoryStorageItem(string id, DateTime created, T item)
        {
            Id = id;
            Created = created;
            Item = item;
        }
    }

    /// <summary>
    /// Items kept in memory by key. An item older than the age asked for counts as missing and is
    /// dropped. When MaxItemCount is above 0, storing beyond it drops the oldest items first.
    /// </summary>
    public class CAInMemoryStorage<T>
    {
        private readonly Dictionary<string, InMemoryStorageItem<T>> mItems = new Dictionary<string, InMemoryStorageItem<T>>();

        public int MaxItemCount { get; set; }

        public InMemoryStorageItem<T> GetItem(string id, TimeSpan maxAge)
        {
            lock (mItems)
            {
                if (!mItems.TryGetValue(id, out InMemoryStorageItem<T> item))
                {
                    return null;
                }
                if (DateTime.Now - item.Created > maxAge)
                {
                    mItems.Remove(id);
                    return null;
                }
                return item;
            }
        }

        public void SetItem(InMemoryStorageItem<T> item)
        {
            lock (mItems)
            {
                mItems[item.Id] = item;
                if (MaxItemCount > 0 && mItems.Count > MaxItemCount)
                {
                    foreach (var old in mItems.Values.OrderBy(i => i.Created).Take(mItems.Count - MaxItemCount).ToList())
                    {
                        mItems.Remove(old.Id);
                    }
                }
            }
        }

        public void Clear()
        {
            lock (mItems)
            {
                mItems.Clear();
            }
        }
    }
}
