// Stand-in for ReactiveUI.Legacy (not served by the registry): the collection interfaces the
// callers name, with the members they use.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive;

namespace ReactiveUI.Legacy
{
    /// <summary>A collection that reports its changes as observables.</summary>
    public interface IReactiveCollection<T> : IEnumerable<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>Raised after every change; a Reset change after Reset() or suppression.</summary>
        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }

        /// <summary>Fires when the whole collection should be read again.</summary>
        IObservable<Unit> ShouldReset { get; }

        IObservable<T> ItemsAdded { get; }

        IObservable<T> ItemsRemoved { get; }

        IObservable<bool> IsEmptyChanged { get; }

        /// <summary>Property changes of the items; only while ChangeTrackingEnabled.</summary>
        IObservable<IReactivePropertyChangedEventArgs<T>> ItemChanged { get; }

        bool ChangeTrackingEnabled { get; set; }

        bool IsEmpty { get; }

        /// <summary>Holds back notifications until disposed, then raises one reset.</summary>
        IDisposable SuppressChangeNotifications();

        /// <summary>Tells the observers to read the whole collection again.</summary>
        void Reset();
    }

    public interface IReadOnlyReactiveList<T> : IReactiveCollection<T>, IReadOnlyList<T>
    {
    }

    public interface IReactiveList<T> : IReactiveCollection<T>, IList<T>
    {
    }

    /// <summary>A read-only list that follows a source collection.</summary>
    public interface IReactiveDerivedList<T> : IReadOnlyReactiveList<T>, IDisposable
    {
    }
}
