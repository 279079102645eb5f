/*
 * Keeps a list of aggregate results in which each GroupGuid may appear only once, and lets callers
 * look results up or remove them by that Guid. Every insertion goes through Insert, Add included,
 * so every insertion passes the uniqueness check. Json.NET writes a type name for an item when its
 * runtime type differs from T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Helpers;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Models
{
	[JsonArray(ItemTypeNameHandling = TypeNameHandling.Auto)]
	public class AggregateResultsCollection<T> :
		IAggregateResultsCollection<T>
		where
			T : IAggregateResult
	{
		readonly List<T> _inner;

		public AggregateResultsCollection() { _inner = new List<T>(); }

		public AggregateResultsCollection(IEnumerable<T> initialContents)
		{
			_inner = new List<T>(initialContents);
		}

		public T this[Guid groupUid] => _inner.Where(x => x.GroupGuid == groupUid).FirstOrDefault();

		/// <summary>
		/// Compares against Guid.ToString, which gives the lowercase hyphenated form, so a string
		/// in another format matches nothing.
		/// </summary>
		public T this[string groupUid] => _inner.Where
		(x => x.GroupGuid.ToString().Equals(groupUid.ToString())).FirstOrDefault();

		/// <summary>
		/// An unknown Guid makes the indexer return default(T), which is then passed to Remove(T).
		/// </summary>
		public void Remove(Guid sourceUid) { Remove(this[sourceUid]); }

		public void Insert(int index, T item)
		{
			Ensure.ArgumentNotNull(item, nameof(item));
			// A duplicate GroupGuid throws ArgumentException before the list changes.
			if (this.Any(x => x.GroupGuid == item.GroupGuid)) throw new ArgumentException("Must be unique.");
			_inner.Insert(index, item);
		}

		public void Add(T item) { Insert(_inner.Count, item); }

		public void Clear() { _inner.Clear(); }

		public bool Contains(T item) => _inner.Contains(item);

		public void CopyTo(T[] array, int arrayIndex) { _inner.CopyTo(array, arrayIndex); }

		public bool Remove(T item) => _inner.Remove(item);

		public int Count      => _inner.Count;
		public bool IsReadOnly => false;

		public IEnumerator<T> GetEnumerator() => _inner.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
