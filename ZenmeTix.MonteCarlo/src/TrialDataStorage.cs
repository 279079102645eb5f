/*
 * Keeps, for each registered property, a list of JSON strings with one entry per snapshot, keyed
 * by the tracked property's string form. Register builds a memento and adds it only if its key is
 * new. StoreCurrent appends each property's current value, and Reset wipes the data and takes a
 * fresh baseline snapshot; both publish a state through StateChanged. GetTrialData decodes a
 * property's strings once and caches the list until the next store, reset, clear, removal or
 * disposal. Two locks guard the keyed collection and the decoded cache separately.
 */
using ZenmeTix.Extensions;
using ZenmeTix.Helpers;
using ZenmeTix.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ZenmeTix.MonteCarlo
{
    /// <summary>
    /// Works like the BSON memento but keeps each snapshot as a JSON string.
    /// </summary>
    internal class JsonTrialMemento<TInstance, TProperty>  : IJsonTrialMemento where TInstance : class
    {
        public JsonTrialMemento(ITrackedProperty property, int? capacity = null)
        {
            JsonTrialData = capacity.HasValue ? new List<string>(capacity.Value) : new List<string>();
            Property = property;
        }

        public IList<string> JsonTrialData { get; protected set; }

        [JsonIgnore]
        public TProperty Value
        {
            get
            {
                if (!Reflection.TryGetValueForPropertyChain<TProperty>(
                        out TProperty r,
                        Property.Instance,
                        Property.PropertyExpression.GetExpressionChain()))
                {
                    return default;
                }
                return r;
            }
        }

        public ITrackedProperty Property { get; }

        public void MemorizeCurrentState()
        {
            // Formatting.None writes each snapshot as one compact line. No serializer settings are
            // applied here, while decoding in the storage uses SerializerSettings.
            JsonTrialData.Add(JsonConvert.SerializeObject(Value, formatting: Formatting.None));
        }
    }

    /// <summary>
    /// Stores trial data for dependent properties as json strings and provides a method of serialization to-from disk.
    /// </summary>
    [JsonArray(ItemTypeNameHandling = TypeNameHandling.All)]
    public class JsonTrialDataStorage : KeyedCollection<string, IJsonTrialMemento>, ITrialDataStorage
    {
        /// <summary>
        /// When the JsonTrialDataStorage instance was created.
        /// </summary>
        public DateTime CreationTime { get; } = DateTime.Now;

        /// <summary>
        /// Reset always writes a baseline entry, so the trial count is the number of entries minus
        /// one; for example, 11 stored strings give 10 trials. Only the first memento's count is
        /// read.
        /// </summary>
        public int TrialCount => Count >= 1 ? this.First().JsonTrialData.Count - 1 : 0;

        public int PropertyCount => Count;

        public JsonSerializerSettings SerializerSettings { get; set; }

        public void Register<TInstance>(TInstance instance, Expression propertyExpression, int? capacity = null)
            where TInstance : class
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("Already disposed.");
            }

                  // The property type isn't known statically here. The memento type is therefore
                  // built at run time from the instance's runtime type and the rewritten
                  // expression's result type.
                  var rewritten   = Reflection.Rewrite(propertyExpression);
            var trackedProperty   = TrackedProperty.Create(instance, rewritten );
                  var memento     = Activator.CreateInstance(
                                        typeof(JsonTrialMemento<,>).MakeGenericType(instance.GetType(), rewritten.Type),
                                        new object[] { trackedProperty, capacity }) as IJsonTrialMemento;
            lock (_padlock)
            {
                // A registration whose key already exists is ignored, so the first memento and its
                // capacity stay in place.
                if (!Contains(GetKeyForItem(memento)))
                {
                    Add(memento);
                }
            }
        }

        public void Register<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression, int? capacity = null) where TInstance : class
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException("Already disposed.");
            }

            var memento = new JsonTrialMemento<TInstance, TProperty>(
                TrackedProperty.Create<TInstance, TProperty>(instance, propertyExpression), capacity);
            lock (_padlock)
            {
                if (!Contains(GetKeyForItem(memento)))
                {
                    Add(memento);
                }
            }
        }

        [JsonIgnore]
        public IObservable<TrialDataStorageState> StateChanged => _StateChanged.Value.AsObservable();
        /// <summary>
        /// The BehaviorSubject is created on first access, starts with Default and replays the
        /// latest state to each new subscriber.
        /// </summary>
        protected Lazy<ISubject<TrialDataStorageState>> _StateChanged = new Lazy<ISubject<TrialDataStorageState>>(() => new BehaviorSubject<TrialDataStorageState>(TrialDataStorageState.Default));

        public IReadOnlyList<TProperty> GetTrialData<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression) where TInstance : class
        {
            var serializationString = propertyExpression.ToSerializableString();
            lock (_decodedCachePadlock)
            {
                // A hit returns the List<TProperty> that this method stored earlier under the same
                // expression string.
                if (_decodedTrialDataCache.TryGetValue(serializationString, out object value))
                {
                    return (IReadOnlyList<TProperty>) value;
                }
                // Every stored string is decoded, including the baseline entry, and a missing key
                // throws through getJsonTrialData.
                var decodedJson = getJsonTrialData(propertyExpression, true).Select(x => JsonConvert.DeserializeObject<TProperty>(x, SerializerSettings));
                // TrialCount only presizes the list.
                var decodedList = new List<TProperty>(TrialCount);

                decodedList.AddRange(decodedJson);
                _decodedTrialDataCache.Add(serializationString, decodedList);
                return decodedList;
            }
        }

        public IReadOnlyList<object> GetTrialData<TInstance>(TInstance instance, Expression propertyExpression) where TInstance : class
        {
            var serializationString = Reflection.Rewrite(propertyExpression).ToSerializableString();
            lock (_decodedCachePadlock)
            {
                if (_decodedTrialDataCache.TryGetValue(serializationString, out object value))
                {
                    // A typed list stored by the generic overload passes this check when its
                    // element type is a reference type.
                    if (value is IReadOnlyList<object> objectList)
                    {
                        return objectList;
                    }
                    // A list of value types is copied into a new List<object>, and that copy is
                    // not cached.
                    if (value is System.Collections.IList list)
                    {
                        return list.Cast<object>().ToList();
                    }
                }
                // With no target type, each string decodes to JSON.NET's default representation,
                // such as a JObject for an object or a boxed primitive.
                var decodedJson = getJsonTrialData(propertyExpression, true).Select(x => JsonConvert.DeserializeObject(x, SerializerSettings));
                var decodedList = new List<object>(TrialCount);

                decodedList.AddRange(decodedJson);
                _decodedTrialDataCache.Add(serializationString, decodedList);
                return decodedList;
            }
        }

        public void Remove<TInstance, TProperty>(TInstance instance, Expression<Func<TInstance, TProperty>> propertyExpression) where TInstance : class
        {
            remove(propertyExpression);
        }

        public void Remove<TInstance>(TInstance instance, Expression propertyExpression) where TInstance : class
        {
            remove(propertyExpression);
        }

        private readonly object _padlock = new object();

        private void remove(Expression propertyExpression)
        {
            // The key is the expression's serialized string; it is dropped from both the
            // collection and the decoded cache.
            var serializationString = propertyExpression.ToSerializableString();
            lock (_padlock)
            {
                // KeyedCollection.Remove returns false for a key that isn't present, so removing
                // an unregistered property has no effect.
                Remove(serializationString);
            }

            lock (_decodedCachePadlock)
            {
                _decodedTrialDataCache.Remove(serializationString);
            }
        }

        public void StoreCurrent()
        {
            // The cache is emptied before the new snapshot, so a later GetTrialData decodes lists
            // that include it.
            lock (_decodedCachePadlock)
            {
                _decodedTrialDataCache.Clear();
            }
            lock (_padlock)
            {
                foreach (var memento in this)
                {
                    memento.MemorizeCurrentState();
                }
            }
            // The new state is published after both locks are released.
            _StateChanged.LazyOnNext(new TrialDataStorageState(TrialCount));
        }

        public void Reset()
        {
            lock (_decodedCachePadlock)
            {
                _decodedTrialDataCache.Clear();
            }
            lock (_padlock)
            {
                foreach (var memento in this)
                {
                    memento.JsonTrialData.Clear();
                    // A baseline snapshot is written right after clearing; this is the extra entry
                    // that TrialCount subtracts.
                    memento.MemorizeCurrentState();
                }
            }
            _StateChanged.LazyOnNext(TrialDataStorageState.Default);
        }

        public void Clear()
        {
            lock (_decodedCachePadlock)
            {
                _decodedTrialDataCache.Clear();
            }
            lock (_padlock)
            {
                // Unlike Reset, this drops the registrations themselves and not just their data.
                ClearItems();
            }
            _StateChanged.LazyOnNext(TrialDataStorageState.Default);
        }

        protected override string GetKeyForItem(IJsonTrialMemento item)
        {
            // Lookups in remove and getJsonTrialData use serialized expression strings, so they
            // find an entry only when that string equals this key.
            return item.Property.ToString();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    lock(_padlock)
                    {
                        ClearItems();
                    }
                    lock (_decodedCachePadlock)
                    {
                        _decodedTrialDataCache.Clear();
                    }
                    disposables.Dispose();
                }
                // Once isDisposed is set, repeat calls do nothing, and Register throws
                // ObjectDisposedException.
                isDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        readonly CompositeDisposable disposables = new CompositeDisposable();
        bool isDisposed = false;

        readonly Dictionary<string, object>
            _decodedTrialDataCache = new Dictionary<string, object>();
        readonly object
            _decodedCachePadlock = new object();

        private IList<string> getJsonTrialData(Expression propertyExpression, bool shouldThrow = true)
        {
            return getJsonTrialData(
                Reflection.Rewrite(propertyExpression).ToSerializableString(),
                shouldThrow);
        }
        private IList<string>getJsonTrialData(string propertyExpressionString, bool shouldThrow = true)
        {
            // An empty storage throws here, before any key is checked and whatever shouldThrow
            // says.
            if (Count == 0)
            {
                throw new InvalidOperationException("The cache is empty.");
            }

            lock(_padlock)
            {
                var (alreadyCached, value) = this.TryGetValue(propertyExpressionString);
                if (!alreadyCached & shouldThrow)
                {
                    throw new KeyNotFoundException("Key not found.");
                }

                // When shouldThrow is false and the key is missing, value is null and so is the
                // result.
                return value?.JsonTrialData;
            }
        }
    }
}
