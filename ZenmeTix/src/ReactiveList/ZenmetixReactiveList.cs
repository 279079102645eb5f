namespace ZenmeTix.ReactiveList {
    using ZenmeTix.Extensions;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Reactive.Linq;

    /// <summary>
    /// Sender of a property change, for the reactive list family.
    /// </summary>
    public interface IReactivePropertyChangedEventArgs<out TSender> {
        string PropertyName { get; }

        TSender Sender { get; }
    }

    /// <summary>
    /// An entry of a catalog: unique name and Guid.
    /// </summary>
    public interface ICatalogEntry {
        string Name { get; }

        Guid Guid { get; }
    }

    /// <summary>
    /// A list whose entries are looked up by their unique name or Guid.
    /// </summary>
    public interface IReactiveCatalog<T> : IList<T>, INotifyCollectionChanged, INotifyPropertyChanged where T : ICatalogEntry {
        T this[string name] { get; }

        T this[Guid guid] { get; }

        IEnumerable<string> Names { get; }

        IEnumerable<Guid> Guids { get; }

        void Remove(string name);

        void Remove(Guid guid);
    }

    /// <summary>
    /// A list that raises collection and Count/Item[] property notifications for every change.
    /// Insert and RemoveAt are virtual; Add and Remove go through them, so a derived list that
    /// checks items on Insert sees every added item.
    /// </summary>
    public class ZenmetixReactiveList<T> : IList<T>, IList, IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged {
        private readonly List<T> _inner;

        public ZenmetixReactiveList() {
            _inner = new List<T>();
        }

        public ZenmetixReactiveList(IEnumerable<T> initialContents) {
            // A null initialContents gives an empty list instead of throwing.
            _inner = new List<T>(initialContents ?? Array.Empty<T>());
        }

        /// <summary>
        /// Emits the arguments of each CollectionChanged event.
        /// </summary>
        public IObservable<NotifyCollectionChangedEventArgs> Changed =>
            this.WhenCollectionChangedRaw().Select(x => x.EventArgs);

        /// <summary>
        /// Setting Capacity below Count throws, as List&lt;T&gt; does.
        /// </summary>
        public int Capacity {
            get => _inner.Capacity;
            set => _inner.Capacity = value;
        }

        public T this[int index] {
            get => _inner[index];
            set {
                // The old item is read first, so a bad index throws before any change or event.
                // The Replace event needs the old item.
                var oldItem = _inner[index];
                _inner[index] = value;
                this.NotifyItemReplaced(oldItem, value, RaiseCollectionChanged);
                // Count is not raised because a replacement leaves it unchanged.
                raiseItemsChanged(countChanged: false);
            }
        }

        public int Count => _inner.Count;

        public bool IsReadOnly => false;

        public virtual void Insert(int index, T item) {
            _inner.Insert(index, item);
            this.NotifyItemInserted(item, index, RaiseCollectionChanged);
            raiseItemsChanged(countChanged: true);
        }

        public virtual void RemoveAt(int index) {
            // The item is read before removal so the Remove event can carry it with its index.
            var item = _inner[index];
            _inner.RemoveAt(index);
            this.NotifyItemRemoved(item, index, RaiseCollectionChanged);
            raiseItemsChanged(countChanged: true);
        }

        public void Add(T item) {
            Insert(_inner.Count, item);
        }

        public bool Remove(T item) {
            // Only the first equal item is removed, and only through the virtual RemoveAt.
            int index = _inner.IndexOf(item);
            if (index < 0)
                return false;

            RemoveAt(index);
            return true;
        }

        public virtual void Clear() {
            _inner.Clear();
            // A Reset event carries no old items, so handlers must read the list again.
            this.NotifyCollectionReset(RaiseCollectionChanged);
            // Count and Item[] are raised even when the list was already empty.
            raiseItemsChanged(countChanged: true);
        }

        public int IndexOf(T item) => _inner.IndexOf(item);

        public bool Contains(T item) => _inner.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _inner.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => _inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #region IList (non-generic, for bindings)

        object IList.this[int index] {
            get => this[index];
            // A value that is not a T throws InvalidCastException.
            set => this[index] = (T)value;
        }

        bool IList.IsFixedSize => false;

        object ICollection.SyncRoot => ((ICollection)_inner).SyncRoot;

        bool ICollection.IsSynchronized => false;

        int IList.Add(object value) {
            Add((T)value);
            // Add appends, so the new item's index is Count - 1.
            return Count - 1;
        }

        bool IList.Contains(object value) => value is T item && Contains(item);

        int IList.IndexOf(object value) => value is T item ? IndexOf(item) : -1;

        void IList.Insert(int index, object value) => Insert(index, (T)value);

        /// <summary>
        /// A value of another type is ignored, while IList.Add throws for it.
        /// </summary>
        void IList.Remove(object value) {
            if (value is T item)
                Remove(item);
        }

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_inner).CopyTo(array, index);

        #endregion

        private void raiseItemsChanged(bool countChanged) {
            if (countChanged)
                RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            // Bindings watch "Item[]" for indexer changes, so it is raised on every change.
            RaisePropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// The event is read when raised, so handlers added later still get notified. With no
        /// handlers nothing is invoked.
        /// </summary>
        protected Action<NotifyCollectionChangedEventArgs> RaiseCollectionChanged => args => CollectionChanged?.Invoke(this, args);

        public event PropertyChangedEventHandler PropertyChanged;

        protected Action<PropertyChangedEventArgs> RaisePropertyChanged => args => PropertyChanged?.Invoke(this, args);
    }
}
