using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using ZenmeTix.Utility;

namespace ZenmeTix
{
    /// <summary>
    /// A named, orderable unit of a portfolio (e.g. a zone of a prospect) with its own notes.
    /// </summary>
    public interface IBook : IHasNotes, INotifyPropertyChanged, IValidatable, ICopiesByValue<IBook>
    {
        string Name { get; set; }
        string Abbreviation { get; set; }
        int Index { get; set; }
        string Description { get; set; }
        Guid Uid { get; }
        bool IsActive { get; set; }
        string ColorHex { get; set; }
        double ScenarioWeighting { get; set; }
        IPortfolio Portfolio { get; }

        void SetPortfolio(IPortfolio portfolio);
        void RegenerateGuid();
    }

    /// <summary>
    /// The part of a book collection that does not depend on the book type.
    /// </summary>
    public interface IBookCollection
    {
        /// <summary>
        /// Emits the number of active books whenever it changes.
        /// </summary>
        IObservable<int> ActiveItemCountChanged { get; }
    }

    public interface IBookCollection<T> : IList<T>, IBookCollection, IValidatable, INotifyCollectionChanged
        where T : IBook
    {
        IEnumerable<string> Names { get; }
        T this[string name] { get; }
        T this[Guid uid] { get; }
        void Remove(string name);
        void Remove(Guid uid);
        void Move(int oldIndex, int newIndex);
        void Reset();
        void SyncBookIndices();
    }

    /// <summary>
    /// The results calculated for one book, keyed by the book's Uid.
    /// </summary>
    public interface IBookResult
    {
        Guid SourceUid { get; }
    }

    public interface IBookResultsCollection<T> : ICollection<T>
        where T : IBookResult
    {
        T this[Guid sourceUid] { get; }
        void Remove(Guid sourceUid);
        void Insert(int index, T item);
    }
}
