/*
 * A list of zone entries that requires a distinct Guid for every item added through Add or Insert,
 * and supports lookup by Guid or by its string form. Lookups scan the list in order and return
 * null when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZenmeTix.Helpers;
using Newtonsoft.Json;

namespace ZenmeTix.Volumetrics.Models.Results
{

	/// <summary>
	/// With ItemTypeNameHandling.Auto, Json.NET writes a type name for items whose runtime type
	/// differs from T, so derived entries are read back as their own type.
	/// </summary>
	[JsonArray(ItemTypeNameHandling = TypeNameHandling.Auto)]
	public class ZonePgAndMeansCollection<T> : IZonePgAndMeansCollection<T>
		where T : ZonePgAndMeans
	{
		public ZonePgAndMeansCollection()
		{
			// Build
			this._inner = new List<T>();
		}

		/// <summary>
		/// Items passed here do not go through the null and duplicate-Guid checks that Insert
		/// applies.
		/// </summary>
		public ZonePgAndMeansCollection(IEnumerable<T> initialContents)
		{
			// Build
			this._inner = new List<T>(initialContents);
		}



		#region Indexers
		public T this[Guid Uid]
		{
			get
			{
				// Action
				return _inner.Where(x => x.Guid == Uid).FirstOrDefault();
			}
		}

		/// <summary>
		/// Compares against Guid.ToString(), which gives the lowercase hyphenated form, using a
		/// case-sensitive match, so an uppercase or braced string finds nothing; a null Uid throws
		/// when ToString is called on it.
		/// </summary>
		public T this[string Uid]
		{
			get
			{
				// Action
				return _inner.Where(x => x.Guid.ToString().Equals(Uid.ToString())).FirstOrDefault();
			}
		}
		#endregion



		#region Methods
		/// <summary>
		/// When no item has this Guid, the lookup gives null, which is passed to Remove(T), and the
		/// result is discarded.
		/// </summary>
		public void Remove(Guid sourceUid)
		{
			Remove(this[sourceUid]);
		}



		/// <summary>
		/// The Guid check runs before the insert, so a duplicate throws ArgumentException and
		/// leaves the list unchanged.
		/// </summary>
		public void Insert(int index, T item)
		{
			// Check Inputs
			Ensure.ArgumentNotNull(item, nameof(item));
			// Check State
			if (this.Any(x => x.Guid == item.Guid)) throw new ArgumentException("Must be unique.");
			// Action
			this._inner.Insert(index, item);
		}

		public void Add(T item)
		{
			// Action
			this.Insert(_inner.Count, item);
		}

		public void Clear()
		{
			// Action
			_inner.Clear();
		}

		public bool Contains(T item)
		{
			// Action
			return _inner.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			// Action
			_inner.CopyTo(array, arrayIndex);
		}

		public bool Remove(T item)
		{
			// Action
			return _inner.Remove(item);
		}
		#endregion



		#region Properties
		public int Count
		{
			get { return _inner.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}
		#endregion



		#region Enumerable Methods
		public IEnumerator<T> GetEnumerator()
		{
			return _inner.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion




		#region Internal State
		private readonly List<T> _inner;
		#endregion
	}
}
