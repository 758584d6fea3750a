/*
 * Caches image sources in memory by string id, handing storage and the item limit to a
 * CAInMemoryStorage and stamping each stored image with the current time.
 */
using System;
using Microsoft.UI.Xaml.Media;


namespace Stop_Motion_Studio.Util
{
    internal class CAImageCache
    {
        public int MaxItemCount
        {
            get
            {
                return memStore.MaxItemCount;
            }
            set
            {
                memStore.MaxItemCount = value;
            }
        }

        private readonly CAInMemoryStorage<ImageSource> memStore = new CAInMemoryStorage<ImageSource>();

        /// <summary>
        /// Passed with every lookup to the store; ten days unless changed here.
        /// </summary>
        private TimeSpan CacheDuration = TimeSpan.FromDays(10);

        #region Constructors

        public CAImageCache()
        {
        }
        #endregion Constructors

        public ImageSource GetItem(string id)
        {
            // Null or empty ids never reach the store and read as a miss.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            InMemoryStorageItem<ImageSource> item = memStore.GetItem(id, CacheDuration);

            if (item != null)
            {
                return item.Item;
            }

            return null;
        }

        public void SetItem(string id, ImageSource image)
        {
            // Null ids or images are dropped without notice, so a later GetItem for that id still
            // returns null.
            if (string.IsNullOrEmpty(id) || image == null)
            {
                return;
            }

            // The local-time stamp travels with the image into the store.
            var item = new InMemoryStorageItem<ImageSource>(id, DateTime.Now, image);

            memStore.SetItem(item);
        }

        public void Clear()
        {
            memStore.Clear();
        }
    }
}
