namespace ZenmeTix.ReactiveList {
    using ZenmeTix.Helpers;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// PropertyChanged event args subclass (marker interface) for ReactiveCatalog/list/collection/etc
    /// This MUST be its own EventArgs class, otherwise dependent classes could cause notifications
    /// to get swallowed accidentally when running certain Linq operations on the list as Rx is static.
    /// </summary>
    public class ReactivePropertyChangingEventArgs<TSender> : PropertyChangingEventArgs, IReactivePropertyChangedEventArgs<TSender> {
        /// <summary>
        /// Sender carries the object that raised the change, alongside the property name.
        /// </summary>
        public ReactivePropertyChangingEventArgs(TSender sender, string propertyName)
            : base(propertyName) {
            Sender = sender;
        }

        public TSender Sender { get; private set; }
    }

    public class ReactivePropertyChangedEventArgs<TSender> : PropertyChangedEventArgs, IReactivePropertyChangedEventArgs<TSender> {
        public ReactivePropertyChangedEventArgs(TSender sender, string propertyName)
            : base(propertyName) {
            Sender = sender;
        }

        public TSender Sender { get; private set; }
    }

    /// <summary>
    /// ReactiveCatalog where all T are keyed by unique names; same as ReactiveList with auto-reset Rx + NotifyCollectionChanged.
    /// </summary>
    /// <typeparam name="T">The ReactiveCatalog element type.</typeparam>
    public class ReactiveCatalog<T> : ZenmetixReactiveList<T>, IReactiveCatalog<T> where T : ICatalogEntry {
        public ReactiveCatalog() { }

        public ReactiveCatalog(IEnumerable<T> initialContents)
            : base(initialContents) {
        }

        /// <summary>
        /// Linear scan with ordinal, case-sensitive comparison; returns default(T) when no entry
        /// matches.
        /// </summary>
        public T this[string name] => this.Where(x => x.Name == name).FirstOrDefault();

        public T this[Guid guid] => this.Where(x => x.Guid.Equals(guid)).FirstOrDefault();

        public IEnumerable<string> Names => this.Select(x => x.Name);

        public IEnumerable<Guid> Guids => this.Select(x => x.Guid);

        /// <summary>
        /// An unknown name passes default(T) on to Remove.
        /// </summary>
        public void Remove(string name) {
            Remove(this[name]);
        }

        public void Remove(Guid guid) {
            Remove(this[guid]);
        }

        /// <summary>
        /// Rules kept on insert: item not null, name not blank, name unique. The uniqueness check
        /// is case-sensitive, so "Item" and "item" may coexist, and Guids are not checked.
        /// </summary>
        public override void Insert(int index, T item) {
            Ensure.ArgumentNotNull(item, nameof(item));
            if (string.IsNullOrWhiteSpace(item.Name)) {
                throw new ArgumentOutOfRangeException("The name cannot be null or whitespace");
            }

            if (this.Any(x => item.Name.Equals(x.Name))) {
                throw new ArgumentException("The names must be unique.");
            }

            base.Insert(index, item);
        }
    }
}
