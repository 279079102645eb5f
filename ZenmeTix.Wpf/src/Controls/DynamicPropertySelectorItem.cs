/*
 * Wraps one or more dynamic-property resolvers as a selectable tree item that also carries a path,
 * an expanded flag and a unit-conversion function. Resolvers can be added after construction.
 * Copies are made through both the base class's copy hook and the interface Copy methods, which
 * all route to one constructor call. Identity rests on a per-instance Guid, not on the path or the
 * resolvers.
 */
using ZenmeTix.MonteCarlo;
using ZenmeTix.Utility;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenmeTix.Wpf.Controls
{
    public class DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> : SelectorItemViewModel<IEnumerable<DynamicPropertyResolver<TBaseObject, TTracked, TBook>>>,
        IDynamicPropertySelectorItemViewModel, IEquatable<DynamicPropertySelectorItem<TBaseObject, TTracked, TBook>>
        where TBaseObject : class
        where TBook : class, IBook
    {
        /// <summary>
        /// A fresh Guid per instance; equality and hashing use only this, so two items with the
        /// same path and resolvers still compare unequal.
        /// </summary>
        private Guid Uid { get; } = Guid.NewGuid();

        /// <summary>
        /// A null unitMutator becomes the identity function, so callers can invoke UnitMutator
        /// without a null check.
        /// </summary>
        public DynamicPropertySelectorItem(string displayString, string path, IEnumerable<DynamicPropertyResolver<TBaseObject, TTracked, TBook>> item, bool isSelected = false, Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null) : base(displayString, item, isSelected, true)
        {
            UnitMutator = unitMutator ?? (x => x);
            Path = path;
        }

        /// <summary>
        /// The single-resolver form wraps the resolver in a one-element array, so the base still
        /// receives a sequence.
        /// </summary>
        public DynamicPropertySelectorItem(string displayString, string path, DynamicPropertyResolver<TBaseObject, TTracked, TBook> item, bool isSelected = false, Func<UnitOfMeasurement, UnitOfMeasurement> unitMutator = null) : base(displayString, new DynamicPropertyResolver<TBaseObject, TTracked, TBook>[] { item }, isSelected, true)
        {
            UnitMutator = unitMutator ?? (x => x);
            Path = path;
        }

        private bool _IsExpanded;
        public bool IsExpanded { get => _IsExpanded; set => this.RaiseAndSetIfChanged(ref _IsExpanded, value); }

        private Func<UnitOfMeasurement, UnitOfMeasurement> _UnitMutator;
        public Func<UnitOfMeasurement, UnitOfMeasurement> UnitMutator { get => _UnitMutator; set => this.RaiseAndSetIfChanged(ref _UnitMutator, value); }

        public void AppendResolver(DynamicPropertyResolver<TBaseObject, TTracked, TBook> resolver)
        {
            // Enumerable.Append yields a new sequence over the old one plus the resolver;
            // assigning it back replaces Item rather than changing the existing collection.
            Item = Item.Append(resolver);
        }
        void IDynamicPropertySelectorItemViewModel.AppendResolver(IDynamicPropertyResolver resolver) => AppendResolver(resolver as DynamicPropertyResolver<TBaseObject, TTracked, TBook>);


        /// <summary>
        /// Builds a new item from the current display string, path, resolvers, selection and unit
        /// function; because construction draws a new Uid, the copy never equals its source.
        /// </summary>
        private DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> copyImpl() => new DynamicPropertySelectorItem<TBaseObject, TTracked, TBook>(DisplayString, Path, Item, IsSelected, UnitMutator);
        protected override SelectorItemViewModel<IEnumerable<DynamicPropertyResolver<TBaseObject, TTracked, TBook>>> copy() => copyImpl();
        IDynamicPropertySelectorItemViewModel IDynamicPropertySelectorItemViewModel.Copy() => copyImpl();


        public string Path { get; }


        #region Equality 
        IEnumerable<IDynamicPropertyResolver> ISelectorItemViewModel<IEnumerable<IDynamicPropertyResolver>>.Item => Item;
        ISelectorItemViewModel<IEnumerable<IDynamicPropertyResolver>> ISelectorItemViewModel<IEnumerable<IDynamicPropertyResolver>>.Copy() => copyImpl();

        public bool Equals(DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> other)
        {
            if (other is null) return false;
            return (other.Uid.Equals(Uid));
        }
        public override bool Equals(Object obj)
        {
            var tmp = obj as DynamicPropertySelectorItem<TBaseObject, TTracked, TBook>;
            return (tmp != null && Equals(tmp));
        }
        public override int GetHashCode()
        {
            var hasher = HashCodeHelper.Initialize();
            hasher = hasher.Hash(Uid);
            return hasher.Value;
        }

        /// <summary>
        /// Null on either side falls to Object.Equals, so two nulls compare equal and a null
        /// against an item compares unequal.
        /// </summary>
        public static bool operator ==(DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> lhs, DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> rhs)
        {
            if (lhs is null || rhs is null) { return Object.Equals(lhs, rhs); }
            return lhs.Equals(rhs);
        }
        public static bool operator !=(DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> lhs, DynamicPropertySelectorItem<TBaseObject, TTracked, TBook> rhs) => !(lhs == rhs);
        #endregion

        #region Dispose
        private bool _isDisposed = false;
        protected virtual void Dispose(bool disposing)
        {

            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// For example, path "Rate" while selected prints 'Rate' ✔, and while unselected prints
        /// 'Rate' ❌.
        /// </summary>
        public override string ToString()
        {
            return $"'{Path}' {(IsSelected ? "✔" : "❌")}";
        }
    }
}
