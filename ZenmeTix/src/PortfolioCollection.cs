using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

using ZenmeTix.Annotations;
using ZenmeTix.Extensions;

using static System.Reactive.Linq.Observable;

namespace ZenmeTix
{
    /// <summary>
    /// <para>A general purpose collection which manages which portfolio is "Active" in the collection.
    /// Use as you would a list.</para>
    /// </summary>
    public sealed class PortfolioCollection<T> : IPortfolioCollection<T>
        where T : class, IPortfolio
    {
        private readonly List<T> _inner;
        /// <summary>
        /// Seeded with default, so a subscriber always gets the current active portfolio at once,
        /// or null before any activation.
        /// </summary>
        private readonly BehaviorSubject<T> _ActiveChanged = new BehaviorSubject<T>(default); 
        private T _Active;
        private bool _suspendNotifications;
        private bool _suspendCount;

        public PortfolioCollection(IPortfolioLoader<T> loader)
        {
            Load = loader ?? throw new ArgumentNullException(nameof(loader));
            _inner = new List<T>();
        }

        [CanBeNull]
        public T Active
        {
            get => _Active;
            private set
            {
                // The property notification is raised before ActiveChanged pushes the stored
                // value; ActiveChanged gets a value on every assignment.
                this.MutateAndNotify(ref _Active, value, RaisePropertyChanged);
                _ActiveChanged.OnNext(_Active);
            }
        }

        IPortfolio IPortfolioCollection.Active => _Active;

        public int Count => _inner.Count;

        public IPortfolioLoader<T> Load { get; }

        IPortfolioLoader IPortfolioCollection.Load => Load;

        public IObservable<T> ActiveChanged => _ActiveChanged;

        /// <summary>
        /// The non-generic view projects the same stream, so both views see the same sequence of
        /// active items.
        /// </summary>
        IObservable<IPortfolio> IPortfolioCollection.ActiveChanged => ActiveChanged.Select(x => (IPortfolio) x);

        /// <summary>
        /// Make the object active in this collection. Adds the item if it does not exist in the collection.
        /// </summary>
        public void Activate(T item = null)
        {
            // Null clears the active item only when one is set; null with nothing active falls
            // through to the next check and does nothing.
            if (item == null && Active != null)
            {
                Active = item;
                return;
            }

            // Returns when the item is already active, so activating it again raises no
            // notifications.
            if (item?.Equals(Active) ?? true)
                return;

            // An unknown item is appended first, so its insert notifications fire before the
            // active change.
            if (!Contains(item))
                Add(item);

            Active = item;
        }

        /// <summary>
        /// Temporarily suspend notifications of anything about this collection having changed. Use
        /// for bunch operations that are all at once.
        /// </summary>
        public IDisposable SuspendNotifications()
        {
            // Both flags are plain booleans. Disposing the handle clears them and always raises a
            // reset plus a Count notification, whatever changed meanwhile.
            _suspendCount = true;
            _suspendNotifications = true;

            return Disposable.Create(() => {
                _suspendCount = false;
                _suspendNotifications = false;
                this.NotifyCollectionReset(RaiseCollectionChanged);
                this.NotifyPropertyChanged(RaisePropertyChanged, nameof(Count));
            });
        }

        /// <summary>
        /// Suspend any notifications about the "Count" property until the returned
        /// disposable is disposed. The collection changed events will continue to fire.
        /// </summary>
        public IDisposable SuspendCount()
        {
            // Count is captured so that Count is only notified if it differs when disposed. A
            // remove followed by an add raises no Count notification.
            int originalCount = Count;
            _suspendCount = true;

            return Disposable.Create(() => {
                _suspendCount = false;
                if (Count != originalCount)
                    this.NotifyPropertyChanged(RaisePropertyChanged, nameof(Count));
            });
        }

        /// <summary>
        /// Get or set the item at the specified index.
        /// </summary>
        public T this[int index]
        {
            get => _inner[index];
            set
            {
                var old = _inner[index];
                _inner[index] = value;

                // Replacing an item leaves Count unchanged, so only the collection event is
                // raised.
                if (!_suspendNotifications)
                    this.NotifyItemReplaced(old, _inner[index], RaiseCollectionChanged);
            }
        }

        /// <summary>
        /// <para>
        /// Remove an item from the collection.
        /// </para>
        /// <para>
        /// <b>
        /// Note: if the item being removed is the currently active item, a new item will be
        /// activated if and only if there is another item in the collection (Index 0).
        /// </b>
        /// </para>
        /// </summary>
        public bool Remove(T item)
        {
            // The index is read before removal because the removal event needs the item's old
            // position.
            int index = _inner.IndexOf(item);
            var result = _inner.Remove(item);

            if (result && item.Equals(Active))
            {
                // The new active item is chosen, and its notifications raised, before the removal
                // event fires.
                if (_inner.Any())
                    Active = _inner.First();
                else
                    Active = null;
            }

            if (result && !_suspendNotifications)
                this.NotifyItemRemoved(item, index, RaiseCollectionChanged);

            if (result && !_suspendCount)
                this.NotifyPropertyChanged(RaisePropertyChanged, nameof(Count));

            return result;
        }

        /// <summary>
        /// Remove an item with the matching index.
        /// </summary>
        public void RemoveAt(int index)
        {
            // Goes through Remove so the active-item handling and notifications still apply.
            Remove(_inner[index]);
        }

        /// <summary>
        /// Insert the specified item into the collection.
        /// </summary>
        public void Insert(int index, T item)
        {
            _inner.Insert(index, item);

            if (!_suspendNotifications)
                this.NotifyItemInserted(item, index, RaiseCollectionChanged);

            if (!_suspendCount)
                this.NotifyPropertyChanged(RaisePropertyChanged, nameof(Count));
        }

        /// <summary>
        /// Add an item at the end of the collection.
        /// </summary>
        public void Add(T item)
        {
            Insert(_inner.Count, item);
        }

        /// <summary>
        /// Clear all items from the collection and set the active portfolio
        /// to null.
        /// </summary>
        public void Clear()
        {
            _inner.Clear();
            // Active is cleared after the list is emptied, so ActiveChanged subscribers already
            // see an empty collection.
            Active = null;

            if (!_suspendNotifications)
                this.NotifyCollectionReset(RaiseCollectionChanged);

            if (!_suspendCount)
                this.NotifyPropertyChanged(RaisePropertyChanged, nameof(Count));
        }

        /// <summary>
        /// Get the index of an item.
        /// </summary>
        public int IndexOf(T item)
        {
            return _inner.IndexOf(item);
        }

        /// <summary>
        /// Return true if the item is contained in the collection.
        /// </summary>
        public bool Contains(T item)
        {
            return _inner.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _inner.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly => false;

        public IEnumerator<T> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private Action<PropertyChangedEventArgs> RaisePropertyChanged =>
            args => PropertyChanged?.Invoke(this, args);

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        private Action<NotifyCollectionChangedEventArgs> RaiseCollectionChanged =>
            args => CollectionChanged?.Invoke(this, args);
    }
}
