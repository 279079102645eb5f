/*
 * A plain list of book results in which Insert and Add keep each SourceUid unique, with no change
 * notifications or index upkeep. The JsonArray attribute makes Json.NET write the collection as an
 * array and add a type name to any item whose runtime type differs from T, so mixed result types
 * round-trip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using ZenmeTix.Extensions;

namespace ZenmeTix
{
    [JsonArray(ItemTypeNameHandling = TypeNameHandling.Auto)]
    public class BookResultsCollection<T> : IBookResultsCollection<T>
        where T : IBookResult
    {
        #region Constructors

        public BookResultsCollection()
        {
            _inner = new List<T>();
        }

        public BookResultsCollection(IEnumerable<T> initialContents)
        {
            // Initial contents are not checked for repeated SourceUid values.
            _inner = new List<T>(initialContents);
        }

        #endregion

        #region Public 

        public T this[Guid sourceUid]
        {
            get
            {
                // Returns the first result for that source, or default(T) when there is none.
                return _inner.Where(x => x.SourceUid == sourceUid).FirstOrDefault();
            }
        }


        public void Remove(Guid sourceUid)
        {
            // With no match, default(T) is passed on to Remove(T), which then reports nothing
            // removed unless the list holds that value.
            Remove(this[sourceUid]);
        }

        #endregion

        #region Protected/Private

        public void Insert(int index, T item)
        {
            Ensure.ArgumentNotNull(item, "item");

            // A repeated SourceUid throws before the list changes.
            if (this.Any(x => x.SourceUid == item.SourceUid))
            {
                throw new ArgumentException("Must be unique.");
            }

            _inner.Insert(index, item);
        }

        public void Add(T item)
        {
            // Appends through Insert, so Add gets the same uniqueness check.
            Insert(_inner.Count(), item);
        }
        public void Clear()
        {
            _inner.Clear();
        }

        public bool Contains(T item)
        {
            return _inner.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _inner.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            // Matches by the list's equality comparison, not by SourceUid.
            return _inner.Remove(item);
        }
        
        public int Count
        {
            get { return _inner.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Fields

        private readonly List<T> _inner;

        #endregion
    }
}
