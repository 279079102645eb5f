/*
 * A list of books kept unique by Uid that raises collection-changed notifications and keeps a
 * running count of active books, published through a BehaviorSubject. Each book that enters
 * through the constructor, Insert, Add or the index setter is counted if active and gets a
 * subscription to its IsActive changes. That subscription is stored both in a Guid-keyed cache and
 * in a CompositeDisposable. A book leaving through Remove, RemoveAt or the setter is uncounted and
 * its subscription disposed. Insert, Move and the removals renumber each book's Index to its list
 * position, and Clear drops all subscriptions and resets the count to zero.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using ZenmeTix.Helpers;
using ZenmeTix.Utility;
using ZenmeTix.Extensions;
using System.Linq;
using System.Collections.Specialized;

using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZenmeTix
{
    /// <summary>
    /// IValidatable and ObservableCollection
    /// </summary>
    public class BookCollection<T> : IBookCollection<T>
        where T : IBook
    {
        #region Properties

        public IEnumerable<string> Names
        {
            get
            {
                // Lazily projects the current contents, so each enumeration reflects the list at
                // that moment.
                return this.Select(x => x.Name);
            }
        }

        public IObservable<int> ActiveItemCountChanged
        {
            get
            {
                // Backed by a BehaviorSubject, so a new subscriber immediately receives the latest
                // count.
                return _activeItemCountChanged;
            }
        }
        #endregion


        #region Construction

        public BookCollection()
        {
            _inner = new List<T>();
        }
        public BookCollection(IEnumerable<T> initialContents)
        {
            // Initial contents are neither checked for unique Uid nor renumbered; a repeated Uid
            // makes the cache Add in startTrackingActiveState throw.
            _inner = new List<T>(initialContents);

            foreach (var book in initialContents)
            {
                // Each active book emits the running total, so three active initial books emit 1,
                // 2, 3.
                startTrackingActiveState(book);
            }
        }

        private void startTrackingActiveState(T book)
        {
            if (book.IsActive)
            {
                _activeItemCount++;
                _activeItemCountChanged.OnNext(_activeItemCount);
            }

            // Skip(1) drops the first value Changed emits, so the state counted just above is not
            // counted twice. Each later true adds one and each later false subtracts one.
            var disp = book.Changed(x => x.IsActive).Skip(1)
                .Do(x =>
                {
                    _activeItemCount += (x ? 1 : -1);
                    _activeItemCountChanged.OnNext(_activeItemCount);
                })
                .Subscribe();

            // Dictionary.Add throws on a Uid that is already cached, so a book can be tracked only
            // once at a time.
            _disposableCache.Add(book.Uid, disp);
            _activeStateSubscriptions.Add(disp);
        }

        private void stopTrackingActiveState(T book)
        {
            if (book.IsActive)
            {
                _activeItemCount--;
                _activeItemCountChanged.OnNext(_activeItemCount);
            }

            IDisposable disp;
            if (_disposableCache.TryGetValue(book.Uid, out disp))
            {
                _disposableCache.Remove(book.Uid);
                // Removing the subscription from the CompositeDisposable also disposes it, which
                // ends the IsActive tracking for this book.
                _activeStateSubscriptions.Remove(disp);
            }
        }




        #endregion

        #region Protected/Private

        public T this[string name]
        {
            get
            {
                // Returns the first book with that name, or default(T) when there is none.
                return _inner.Where(x => x.Name == name).FirstOrDefault();
            }
        }

        public T this[Guid uid]
        {
            get
            {
                return _inner.Where(x => x.Uid == uid).FirstOrDefault();
            }
        }


        public T this[int index]
        {
            get
            {
                return _inner[index];
            }
            set
            {
                T oldItem = _inner[index];
                // The uniqueness check skips the slot being replaced, so a book may be replaced by
                // another with the same Uid at that index.
                if (_inner.Where((x, i) => i != index).Any(x => x.Uid == value.Uid))
                {
                    throw new ArgumentException("ID Must be unique.");
                }
                // Uncounting the old book before counting the new one keeps the total right: with
                // a count of 2, replacing an active book with an inactive one gives 1.
                stopTrackingActiveState(oldItem);
                _inner[index] = value;
                startTrackingActiveState(value);
                this.NotifyItemReplaced(oldItem: oldItem, newItem: _inner[index], RaiseCollectionChanged);
            }
        }





        public void Reset()
        {
            this.NotifyCollectionReset(RaiseCollectionChanged);
        }

        public void Remove(string name)
        {
            // With no match, default(T) is passed on, which Remove(T) reports as not found unless
            // the list holds that value.
            Remove(this[name]);
        }

        public void Remove(Guid uid)
        {
            Remove(this[uid]);
        }


        public void Insert(int index, T item)
        {
            Ensure.ArgumentNotNull(item, "item");

            // Checked against the whole collection, so a duplicate throws before anything changes.
            if (this.Any(x => x.Uid == item.Uid))
            {
                throw new ArgumentException("ID Must be unique.");
            }
            _inner.Insert(index, item);
            // Indices are renumbered before tracking and notification, so handlers already see
            // correct Index values.
            SyncBookIndices();
            startTrackingActiveState(item);
            this.NotifyItemInserted(item, index, RaiseCollectionChanged);
        }

        public void Move(int oldIndex, int newIndex)
        {
            // newIndex is the position after the item is taken out: moving index 0 to 2 in [A,B,C]
            // gives [B,C,A]. Active tracking is not touched.
            var item = _inner[oldIndex];
            _inner.RemoveAt(oldIndex);
            _inner.Insert(newIndex, item);
            SyncBookIndices();
            this.NotifyItemMoved(item, newIndex, oldIndex, RaiseCollectionChanged);
        }

        public bool Remove(T item)
        {
            // The position is captured before removal so the notification reports where the item
            // was.
            int index = _inner.IndexOf(item);
            bool result = _inner.Remove(item);
            if (!result)
            {
                return false;
            }
            // Here the notification is raised before tracking stops and indices are renumbered;
            // RemoveAt raises it last.
            this.NotifyItemRemoved(item, index, RaiseCollectionChanged);
            stopTrackingActiveState(item);
            SyncBookIndices();
            return result;
        }

        public void RemoveAt(int index)
        {
            T item = _inner[index];
            _inner.RemoveAt(index);
            stopTrackingActiveState(item);
            SyncBookIndices();
            this.NotifyItemRemoved(item, index, RaiseCollectionChanged);
        }

        public void Clear()
        {
            _inner.Clear();
            this.NotifyCollectionReset(RaiseCollectionChanged);

            // Disposing the composite ends every IsActive subscription. A disposed
            // CompositeDisposable stays disposed, so a fresh one replaces it.
            _activeStateSubscriptions.Dispose();
            _activeStateSubscriptions = new CompositeDisposable();
            _disposableCache.Clear();
            _activeItemCount = 0;
            // Subscribers are told the count is 0 after the reset.
            _activeItemCountChanged.OnNext(_activeItemCount);
        }

        public void SyncBookIndices()
        {
            for (int i = 0; i < _inner.Count; i++)
            {
                var book = _inner[i];
                // After every sync each book's Index equals its list position.
                book.Index = i;
            }

        }
        #endregion

        #region IValidatable

        public ValidationResult Validate()
        {
            return _inner.ValidateAll();
        }

        #endregion

        #region ICollection/IList

        public void Add(T item)
        {
            // Appending through Insert gives Add the same uniqueness check, renumbering, tracking
            // and notification.
            Insert(_inner.Count(), item);
        }

        public bool Contains(T item)
        {
            return _inner.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _inner.CopyTo(array, arrayIndex);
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

        public int IndexOf(T item)
        {
            return _inner.IndexOf(item);
        }

        #endregion

        #region INCC

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Wraps the event in a delegate so the notify helpers can raise it; the null-conditional
        /// call does nothing when there are no handlers.
        /// </summary>
        protected Action<NotifyCollectionChangedEventArgs> RaiseCollectionChanged => (args) => CollectionChanged?.Invoke(this, args);

        #endregion

        #region Fields and Locals

        private readonly List<T> _inner;
        private int _activeItemCount = 0;
        private CompositeDisposable _activeStateSubscriptions = new CompositeDisposable();

        private readonly Dictionary<Guid, IDisposable> _disposableCache = new Dictionary<Guid, IDisposable>();
        /// <summary>
        /// Starts at 0, so subscribers to an empty collection get 0 at once.
        /// </summary>
        readonly BehaviorSubject<int> _activeItemCountChanged = new BehaviorSubject<int>(0);
        #endregion
    }


}
