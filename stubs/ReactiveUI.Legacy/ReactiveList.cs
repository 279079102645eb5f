// Stand-in for ReactiveUI.Legacy.ReactiveList<T> (not served by the registry): a list that raises
// INotifyCollectionChanged/INotifyPropertyChanged and reports its changes as observables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace ReactiveUI.Legacy
{
    public class ReactiveList<T> : IReactiveList<T>, IReadOnlyReactiveList<T>, IList
    {
        readonly List<T> _inner;
        readonly Subject<NotifyCollectionChangedEventArgs> _changed = new Subject<NotifyCollectionChangedEventArgs>();
        readonly Subject<Unit> _shouldReset = new Subject<Unit>();
        readonly Subject<T> _itemsAdded = new Subject<T>();
        readonly Subject<T> _itemsRemoved = new Subject<T>();
        readonly Subject<int> _countChanged = new Subject<int>();
        readonly Subject<bool> _isEmptyChanged = new Subject<bool>();
        readonly Subject<IReactivePropertyChangedEventArgs<T>> _itemChanged = new Subject<IReactivePropertyChangedEventArgs<T>>();

        // Items watched for property changes while ChangeTrackingEnabled, counted per reference
        // so that an item held twice is watched once.
        readonly Dictionary<object, (PropertyChangedEventHandler handler, int refs)> _tracked =
            new Dictionary<object, (PropertyChangedEventHandler, int)>(ReferenceEqualityComparer.Instance);
        bool _changeTrackingEnabled;

        int _suppressCount;
        bool _changedWhileSuppressed;
        int _countBeforeSuppression;

        public ReactiveList() : this(null) { }

        /// <summary>
        /// The library's constructor also takes a reset-change threshold and a scheduler for its
        /// notifications. This stub takes only the initial contents and raises every notification
        /// on the thread that made the change.
        /// </summary>
        public ReactiveList(IEnumerable<T> initialContents)
        {
            _inner = initialContents == null ? new List<T>() : new List<T>(initialContents);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public IObservable<NotifyCollectionChangedEventArgs> Changed => _changed;
        public IObservable<Unit> ShouldReset => _shouldReset;
        public IObservable<T> ItemsAdded => _itemsAdded;
        public IObservable<T> ItemsRemoved => _itemsRemoved;
        public IObservable<int> CountChanged => _countChanged;
        public IObservable<bool> IsEmptyChanged => _isEmptyChanged;
        public IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged => _itemChanged;

        public bool ChangeTrackingEnabled
        {
            get => _changeTrackingEnabled;
            set
            {
                if (value == _changeTrackingEnabled) return;
                _changeTrackingEnabled = value;
                if (value) {
                    foreach (var item in _inner) Track(item);
                } else {
                    foreach (var entry in _tracked) ((INotifyPropertyChanged)entry.Key).PropertyChanged -= entry.Value.handler;
                    _tracked.Clear();
                }
            }
        }

        public int Count => _inner.Count;
        public bool IsEmpty => _inner.Count == 0;
        public bool IsReadOnly => false;

        public virtual T this[int index]
        {
            get => _inner[index];
            set => SetItemCore(index, value);
        }

        public virtual void Add(T item) => InsertCore(_inner.Count, item);
        public virtual void Insert(int index, T item) => InsertCore(index, item);
        /// <summary>
        /// The library's list also offers InsertRange, RemoveRange, RemoveAll, Move and Sort. This
        /// stub offers only AddRange, Insert, RemoveAt, Remove and Clear to callers, and keeps
        /// moves in the protected MoveCore.
        /// </summary>
        public virtual void AddRange(IEnumerable<T> collection) => AddRangeCore(collection);
        public virtual void RemoveAt(int index) => RemoveAtCore(index);
        public virtual void Clear() => ClearCore();

        public virtual bool Remove(T item)
        {
            var index = _inner.IndexOf(item);
            if (index < 0) return false;
            RemoveAtCore(index);
            return true;
        }

        public int IndexOf(T item) => _inner.IndexOf(item);
        public bool Contains(T item) => _inner.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _inner.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _inner.GetEnumerator();

        public IDisposable SuppressChangeNotifications()
        {
            if (_suppressCount++ == 0) {
                _changedWhileSuppressed = false;
                _countBeforeSuppression = _inner.Count;
            }
            return Disposable.Create(() =>
            {
                if (--_suppressCount == 0 && _changedWhileSuppressed) {
                    Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), _countBeforeSuppression);
                }
            });
        }

        public virtual void Reset() => Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), _inner.Count);

        protected void InsertCore(int index, T item)
        {
            var oldCount = _inner.Count;
            _inner.Insert(index, item);
            Track(item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index), oldCount, added: new[] { item });
        }

        void AddRangeCore(IEnumerable<T> collection)
        {
            var items = collection.ToList();
            if (items.Count == 0) return;
            if (items.Count == 1) {
                InsertCore(_inner.Count, items[0]);
                return;
            }
            var oldCount = _inner.Count;
            _inner.AddRange(items);
            foreach (var item in items) Track(item);
            // WPF views take no multi-item changes, so a range is reported as a reset.
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), oldCount, added: items);
        }

        protected void RemoveAtCore(int index)
        {
            var oldCount = _inner.Count;
            var item = _inner[index];
            _inner.RemoveAt(index);
            Untrack(item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index), oldCount, removed: new[] { item });
        }

        protected void SetItemCore(int index, T item)
        {
            var old = _inner[index];
            _inner[index] = item;
            Untrack(old);
            Track(item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index), _inner.Count,
                   added: new[] { item }, removed: new[] { old });
        }

        protected void MoveCore(int oldIndex, int newIndex)
        {
            var item = _inner[oldIndex];
            _inner.RemoveAt(oldIndex);
            _inner.Insert(newIndex, item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex), _inner.Count);
        }

        protected void ClearCore()
        {
            var oldCount = _inner.Count;
            var removed = _inner.ToList();
            _inner.Clear();
            foreach (var item in removed) Untrack(item);
            Notify(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), oldCount, removed: removed);
        }

        void Notify(NotifyCollectionChangedEventArgs args, int oldCount, IList<T> added = null, IList<T> removed = null)
        {
            if (_suppressCount > 0) {
                _changedWhileSuppressed = true;
                return;
            }

            CollectionChanged?.Invoke(this, args);
            if (removed != null) foreach (var item in removed) _itemsRemoved.OnNext(item);
            if (added != null) foreach (var item in added) _itemsAdded.OnNext(item);

            var count = _inner.Count;
            if (count != oldCount) {
                RaisePropertyChanged(nameof(Count));
                _countChanged.OnNext(count);
                if ((oldCount == 0) != (count == 0)) {
                    RaisePropertyChanged(nameof(IsEmpty));
                    _isEmptyChanged.OnNext(count == 0);
                }
            }
            RaisePropertyChanged("Item[]");

            if (args.Action == NotifyCollectionChangedAction.Reset) _shouldReset.OnNext(Unit.Default);
            _changed.OnNext(args);
        }

        void RaisePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        void Track(T item)
        {
            if (!_changeTrackingEnabled || !(item is INotifyPropertyChanged npc)) return;
            if (_tracked.TryGetValue(npc, out var entry)) {
                _tracked[npc] = (entry.handler, entry.refs + 1);
                return;
            }
            PropertyChangedEventHandler handler = (s, e) =>
            {
                if (_suppressCount == 0) _itemChanged.OnNext(new ReactivePropertyChangedEventArgs<T>((T)s, e.PropertyName));
            };
            npc.PropertyChanged += handler;
            _tracked[npc] = (handler, 1);
        }

        void Untrack(T item)
        {
            if (!(item is INotifyPropertyChanged npc) || !_tracked.TryGetValue(npc, out var entry)) return;
            if (entry.refs > 1) {
                _tracked[npc] = (entry.handler, entry.refs - 1);
                return;
            }
            npc.PropertyChanged -= entry.handler;
            _tracked.Remove(npc);
        }

        // Non-generic IList, which WPF item controls use.
        bool IList.IsFixedSize => false;
        bool IList.IsReadOnly => IsReadOnly;
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => this;
        object IList.this[int index] { get => this[index]; set => this[index] = (T)value; }
        int IList.Add(object value) { Add((T)value); return Count - 1; }
        bool IList.Contains(object value) => value is T item && Contains(item);
        int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;
        void IList.Insert(int index, object value) => Insert(index, (T)value);
        void IList.Remove(object value) { if (value is T item) Remove(item); }
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_inner).CopyTo(array, index);
    }
}
