using System.Collections.ObjectModel;

namespace ZenmeTix.Extensions
{
    public static class KeyedCollectionExtensions
    {
        /// <summary>
        /// Whether the key is held, with the item for it (default when not held).
        /// </summary>
        public static (bool Found, TItem Item) TryGetValue<TKey, TItem>(this KeyedCollection<TKey, TItem> collection, TKey key)
        {
            var found = collection.TryGetValue(key, out TItem item);
            return (found, item);
        }
    }
}
