// Stand-in for ReactiveUI.Legacy's derived collections (not served by the registry): a read-only
// list that follows its source through a filter, a selector and an optional order.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ReactiveUI.Legacy
{
    public static class ObservableCollectionMixin
    {
        /// <summary>
        /// Creates a list holding selector(item) for each source item passing filter, sorted by
        /// orderer when given. It follows the source when the source raises collection changes,
        /// and re-checks the filter when a tracked item of a ReactiveList source changes.
        /// </summary>
        public static IReactiveDerivedList<TNew> CreateDerivedCollection<T, TNew>(
            this IEnumerable<T> source,
            Func<T, TNew> selector,
            Func<T, bool> filter = null,
            Func<TNew, TNew, int> orderer = null)
        {
            return new ReactiveDerivedCollection<T, TNew>(source, selector, filter, orderer);
        }
    }

    internal sealed class ReactiveDerivedCollection<TSource, TValue> : ReactiveList<TValue>, IReactiveDerivedList<TValue>
    {
        readonly IEnumerable<TSource> _source;
        readonly Func<TSource, TValue> _selector;
        readonly Func<TSource, bool> _filter;
        readonly Func<TValue, TValue, int> _orderer;
        readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        // The source item each held value was made from, in the order of this list.
        readonly List<(TSource source, TValue value)> _pairs = new List<(TSource, TValue)>();

        public ReactiveDerivedCollection(IEnumerable<TSource> source, Func<TSource, TValue> selector,
                                         Func<TSource, bool> filter, Func<TValue, TValue, int> orderer)
        {
            _source = source ?? throw new ArgumentNullException(nameof(source));
            _selector = selector ?? throw new ArgumentNullException(nameof(selector));
            _filter = filter ?? (_ => true);
            _orderer = orderer;

            if (source is INotifyCollectionChanged incc) {
                NotifyCollectionChangedEventHandler handler = (s, e) => Sync();
                incc.CollectionChanged += handler;
                _subscriptions.Add(Disposable.Create(() => incc.CollectionChanged -= handler));
            }
            if (source is IReactiveCollection<TSource> reactive) {
                _subscriptions.Add(reactive.ItemChanged.Subscribe(_ => Sync()));
            }

            Sync();
        }

        /// <summary>Brings the list in line with the source, keeping the values already made.</summary>
        void Sync()
        {
            var unused = new List<(TSource source, TValue value)>(_pairs);
            var wanted = new List<(TSource source, TValue value)>();
            foreach (var item in _source.Where(_filter)) {
                var found = unused.FindIndex(p => EqualityComparer<TSource>.Default.Equals(p.source, item));
                if (found >= 0) {
                    wanted.Add(unused[found]);
                    unused.RemoveAt(found);
                } else {
                    wanted.Add((item, _selector(item)));
                }
            }
            if (_orderer != null) {
                // OrderBy is a stable sort, so equal values keep the source order.
                wanted = wanted.OrderBy(p => p.value, Comparer<TValue>.Create((a, b) => _orderer(a, b))).ToList();
            }

            foreach (var gone in unused) {
                var index = _pairs.IndexOf(gone);
                _pairs.RemoveAt(index);
                RemoveAtCore(index);
            }
            for (var i = 0; i < wanted.Count; i++) {
                if (i < _pairs.Count && _pairs[i].Equals(wanted[i])) continue;
                var current = _pairs.IndexOf(wanted[i], i);
                if (current >= 0) {
                    _pairs.RemoveAt(current);
                    _pairs.Insert(i, wanted[i]);
                    MoveCore(current, i);
                } else {
                    _pairs.Insert(i, wanted[i]);
                    InsertCore(i, wanted[i].value);
                }
            }
        }

        public override void Reset()
        {
            Sync();
            base.Reset();
        }

        public void Dispose() => _subscriptions.Dispose();

        static InvalidOperationException ReadOnly() => new InvalidOperationException("A derived collection cannot be modified.");

        public override TValue this[int index] { get => base[index]; set => throw ReadOnly(); }
        public override void Add(TValue item) => throw ReadOnly();
        public override void Insert(int index, TValue item) => throw ReadOnly();
        public override void AddRange(IEnumerable<TValue> collection) => throw ReadOnly();
        public override void RemoveAt(int index) => throw ReadOnly();
        public override bool Remove(TValue item) => throw ReadOnly();
        public override void Clear() => throw ReadOnly();
    }
}
