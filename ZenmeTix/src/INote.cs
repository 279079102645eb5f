using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using ZenmeTix.Utility;

namespace ZenmeTix
{
    /// <summary>
    /// A documentation note about some context of a portfolio or book.
    /// </summary>
    public interface INote : INotifyPropertyChanged, ICopiesByValue<INote>
    {
        string Context { get; set; }
        string Author { get; set; }
        DateTime CreationDate { get; }
        DateTime LastModifiedDate { get; set; }
        string Text { get; set; }
    }

    /// <summary>
    /// Notes keyed by their context.
    /// </summary>
    public interface INoteCollection : IList<INote>, INotifyCollectionChanged, INotifyPropertyChanged, ICopiesByValue<INoteCollection>
    {
        /// <summary>
        /// Emits each change of the collection.
        /// </summary>
        IObservable<NotifyCollectionChangedEventArgs> Changed { get; }

        INote this[string context] { get; set; }
    }
}
