using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ZenmeTix
{
    /// <summary>
    /// A saved unit of work (e.g. a prospect): its data, configuration and file path.
    /// </summary>
    public interface IPortfolio
    {
        Guid Uid { get; }
        string Path { get; set; }
        IPortfolioData Data { get; }
        IPortfolioConfig Config { get; }
        bool TrySaveToDisk(string path, JsonSerializer serializer);
        IPortfolio Anonymize();
    }

    /// <summary>
    /// The books and products of a portfolio.
    /// </summary>
    public interface IPortfolioData
    {
        IEnumerable<IBook> Books { get; }
        IProductList Products { get; }
    }

    public interface IPortfolioMetadata : INotifyPropertyChanged
    {
        string AppVersion { get; }
        string Name { get; set; }
        string AnalystName { get; set; }
        string Description { get; set; }
        DateTime CreationDate { get; }
        Guid UniqueId { get; }
        void RegenerateUniqueId();
    }

    public interface IPortfolioConfig : INotifyPropertyChanged
    {
        AggregationOptions AggregationOption { get; set; }
    }

    /// <summary>
    /// Loads portfolios from files.
    /// </summary>
    public interface IPortfolioLoader
    {
        IPortfolio FromFile(string filePath);
    }

    public interface IPortfolioLoader<T> : IPortfolioLoader
        where T : IPortfolio
    {
        new T FromFile(string filePath);

        /// <summary>
        /// Finishes a portfolio built in memory as a loaded one; the post-load actions run on it.
        /// </summary>
        T FromObject(T portfolio);

        IList<Action<T>> PostLoadActions { get; }
    }

    /// <summary>
    /// The open portfolios, one of which is active.
    /// </summary>
    public interface IPortfolioCollection : INotifyCollectionChanged, INotifyPropertyChanged
    {
        IPortfolio Active { get; }
        int Count { get; }
        IPortfolioLoader Load { get; }
        IObservable<IPortfolio> ActiveChanged { get; }
    }

    public interface IPortfolioCollection<T> : IList<T>, IPortfolioCollection
        where T : IPortfolio
    {
        new T Active { get; }
        new int Count { get; }
        new IPortfolioLoader<T> Load { get; }
        new IObservable<T> ActiveChanged { get; }
        void Activate(T item = default);
    }

    /// <summary>
    /// How the books of a portfolio are combined in a simulation.
    /// </summary>
    public enum AggregationOptions
    {
        Aggregate = 0,
        Both = Aggregate,
        TreatSegmentsAsSensitivities = 1,
        ChanceWeighted = TreatSegmentsAsSensitivities,
        TreatSegmentsAsScenarios = 2,
        Scenarios = TreatSegmentsAsScenarios,
    }
}
