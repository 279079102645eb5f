/*
 * Keeps one memento per tracked property, keyed by a string built from its property expression.
 * Register creates the memento for an instance and expression, StoreCurrent asks every memento to
 * memorize its current state, and GetTrialData decodes one property's BSON entries into a list.
 * Decoded lists are cached by key until StoreCurrent, Reset, Clear or Dispose empties the cache,
 * or Remove drops that key. _padlock guards the collection and _decodedCachePadlock the cache;
 * GetTrialData holds the cache lock while taking _padlock, and no method nests them the other way
 * round. StoreCurrent, Reset and Clear push the new state to StateChanged.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Stores trial data for dependent properties as BSON-encoded bytes, one entry per trial, and
    /// decodes a property's values on first request (kept until the next store, reset or clear).
    /// </summary>
    [JsonArray(ItemTypeNameHandling = TypeNameHandling.All)]
    public class BsonEncodedTrialDataStorage : KeyedCollection<string, IBsonEncodedTrialMemento>, ITrialDataStorage
    {
        /// <summary>
        /// Taken once from the local clock when the storage is constructed.
        /// </summary>
        public DateTime CreationTime { get; } = DateTime.Now;

        /// <summary>
        /// Counts the first memento's encoded entries less one, so every memento is taken to hold
        /// the same number of entries; an empty storage reads 0.
        /// </summary>
        public int TrialCount => Count >= 1 ? this.First().EncodedTrialData.Count - 1 : 0;

        public int PropertyCount => Count;

        /// <summary>
        /// Read when a memento is created and on every decode, so it should be set before Register
        /// is called.
        /// </summary>
        public JsonSerializerSettings SerializerSettings { get; set; }

        /// <summary>
        /// Builds the memento type at run time from the instance's runtime type and the rewritten
        /// expression's type, since neither is known statically here; the tracked property is built
        /// from the rewritten expression, not the one passed in.
        /// </summary>
        public void Register<TInstance>(TInstance instance, Expression propertyExpression, int? capacity = null)
            where TInstance : class
        {
            throwIfDisposed();

            var rewritten = Reflection.Rewrite(propertyExpression);
            var trackedProperty = TrackedProperty.Create(instance, rewritten);
            var memento = Activator.CreateInstance(
                              typeof(BsonEncodedTrialMemento<,>).MakeGenericType(instance.GetType(), rewritten.Type),
                              new object[] { trackedProperty, SerializerSettings, capacity }) as IBsonEncodedTrialMemento;
            add(memento);
        }

        public void Register<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression, int? capacity = null)
            where TInstance : class
        {
            throwIfDisposed();

            add(new BsonEncodedTrialMemento<TInstance, TProperty>(
                TrackedProperty.Create<TInstance, TProperty>(instance, propertyExpression), SerializerSettings, capacity));
        }

        /// <summary>
        /// Backed by a BehaviorSubject, so a new subscriber first receives the latest state,
        /// Default until something is pushed; AsObservable keeps subscribers from pushing states
        /// themselves.
        /// </summary>
        [JsonIgnore]
        public IObservable<TrialDataStorageState> StateChanged => _StateChanged.Value.AsObservable();
        protected Lazy<ISubject<TrialDataStorageState>> _StateChanged = new Lazy<ISubject<TrialDataStorageState>>(() => new BehaviorSubject<TrialDataStorageState>(TrialDataStorageState.Default));

        public IReadOnlyList<TProperty> GetTrialData<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression)
            where TInstance : class
        {
            // The key must equal the one the memento is stored under (see GetKeyForItem), or
            // findMemento throws KeyNotFoundException.
            var key = propertyExpression.ToSerializableString();
            lock (_decodedCachePadlock)
            {
                // A list cached by the non-generic overload is a List<object>, which fails this
                // test unless TProperty is object, so it is decoded again as TProperty and
                // replaces the cached entry.
                if (_decodedTrialDataCache.TryGetValue(key, out object cached) && cached is IReadOnlyList<TProperty> typed)
                {
                    return typed;
                }
                // Decoding runs while the cache lock is held, so concurrent readers of any
                // property wait until it finishes.
                var decoded = getEncodedTrialData(key).Select(x => BsonExtensions.FromBson<TProperty>(x, SerializerSettings)).ToList();
                _decodedTrialDataCache[key] = decoded;
                return decoded;
            }
        }

        public IReadOnlyList<object> GetTrialData<TInstance>(TInstance instance, Expression propertyExpression)
            where TInstance : class
        {
            // Rewritten first, as Register(instance, Expression) does, so both build keys from the
            // same expression form.
            var key = Reflection.Rewrite(propertyExpression).ToSerializableString();
            lock (_decodedCachePadlock)
            {
                if (_decodedTrialDataCache.TryGetValue(key, out object cached))
                {
                    // A list of a reference type passes this test through covariance and is
                    // returned as is; a list of a value type, such as List<int>, does not, and the
                    // next line copies it boxed into a new list on each call without replacing the
                    // cache entry.
                    if (cached is IReadOnlyList<object> objectList) return objectList;
                    if (cached is System.Collections.IList list) return list.Cast<object>().ToList();
                }
                IBsonEncodedTrialMemento memento;
                lock (_padlock)
                {
                    memento = findMemento(key);
                }
                // A tracked property with a null Type is decoded as object.
                var type = memento.Property.Type ?? typeof(object);
                var decoded = memento.EncodedTrialData.Select(x => BsonExtensions.FromBson(x, type, SerializerSettings)).ToList();
                _decodedTrialDataCache[key] = decoded;
                return decoded;
            }
        }

        public void Remove<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression)
            where TInstance : class
        {
            remove(propertyExpression);
        }

        public void Remove<TInstance>(TInstance instance, Expression propertyExpression)
            where TInstance : class
        {
            remove(propertyExpression);
        }

        /// <summary>
        /// Cached decoded lists are dropped because they were built from the entries this call adds
        /// to.
        /// </summary>
        public void StoreCurrent()
        {
            clearCache();
            lock (_padlock)
            {
                foreach (var memento in this)
                {
                    memento.MemorizeCurrentState();
                }
            }
            _StateChanged.LazyOnNext(new TrialDataStorageState(TrialCount));
        }

        /// <summary>
        /// Unlike Clear, the properties stay registered: each memento's entries are emptied and the
        /// current state is memorized again, so tracking restarts from the present values.
        /// </summary>
        public void Reset()
        {
            clearCache();
            lock (_padlock)
            {
                foreach (var memento in this)
                {
                    memento.EncodedTrialData.Clear();
                    memento.MemorizeCurrentState();
                }
            }
            _StateChanged.LazyOnNext(TrialDataStorageState.Default);
        }

        /// <summary>
        /// Hides Collection.Clear, so a call through a KeyedCollection or ICollection reference
        /// removes the items without clearing the cache or pushing the Default state.
        /// </summary>
        public new void Clear()
        {
            clearCache();
            lock (_padlock)
            {
                ClearItems();
            }
            _StateChanged.LazyOnNext(TrialDataStorageState.Default);
        }

        /// <summary>
        /// Each memento is stored under its tracked property's string form; add uses the same key
        /// to skip duplicates.
        /// </summary>
        protected override string GetKeyForItem(IBsonEncodedTrialMemento item)
        {
            return item.Property.ToString();
        }

        /// <summary>
        /// Repeated calls return at once; once disposed, Register throws ObjectDisposedException.
        /// No state is pushed to StateChanged.
        /// </summary>
        public void Dispose()
        {
            if (isDisposed) return;
            lock (_padlock)
            {
                ClearItems();
            }
            clearCache();
            isDisposed = true;
        }

        /// <summary>
        /// A second Register for a key already held is ignored and the memento it built is dropped,
        /// so the first registration's instance and capacity stay in force.
        /// </summary>
        private void add(IBsonEncodedTrialMemento memento)
        {
            lock (_padlock)
            {
                if (!Contains(GetKeyForItem(memento)))
                {
                    Add(memento);
                }
            }
        }

        /// <summary>
        /// An unknown key is a no-op, since KeyedCollection.Remove then returns false; the cached
        /// decode under the key is dropped too, so a later read cannot return it.
        /// </summary>
        private void remove(Expression propertyExpression)
        {
            var key = propertyExpression.ToSerializableString();
            lock (_padlock)
            {
                Remove(key);
            }
            lock (_decodedCachePadlock)
            {
                _decodedTrialDataCache.Remove(key);
            }
        }

        private IList<byte[]> getEncodedTrialData(string key)
        {
            lock (_padlock)
            {
                return findMemento(key).EncodedTrialData;
            }
        }

        /// <summary>
        /// Called with _padlock held. An empty storage throws InvalidOperationException before any
        /// lookup, so callers get a different exception than for a missing key.
        /// </summary>
        private IBsonEncodedTrialMemento findMemento(string key)
        {
            if (Count == 0)
            {
                throw new InvalidOperationException("The cache is empty.");
            }
            if (!TryGetValue(key, out IBsonEncodedTrialMemento memento))
            {
                throw new KeyNotFoundException("Key not found.");
            }
            return memento;
        }

        private void clearCache()
        {
            lock (_decodedCachePadlock)
            {
                _decodedTrialDataCache.Clear();
            }
        }

        private void throwIfDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("Already disposed.");
            }
        }

        private bool isDisposed;
        private readonly object _padlock = new object();
        /// <summary>
        /// Maps a key to its decoded list, a List&lt;TProperty&gt; from the generic GetTrialData or
        /// a List&lt;object&gt; from the other overload.
        /// </summary>
        private readonly Dictionary<string, object> _decodedTrialDataCache = new Dictionary<string, object>();
        private readonly object _decodedCachePadlock = new object();
    }
}
