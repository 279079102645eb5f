namespace ZenmeTix
{
    /// <summary>
    /// A portfolio with typed data, results and configuration; the typed members hide the untyped
    /// ones of <see cref="IPortfolio"/>.
    /// </summary>
    public interface IPortfolio<out TData, TResults, TConfig, TBook, TBookResult> : IPortfolio
        where TData : IPortfolioData<TBook>
        where TResults : IPortfolioResult<TBookResult>
        where TConfig : IPortfolioConfig
        where TBook : IBook
        where TBookResult : IBookResult
    {
        new TData Data { get; }
        TResults Results { get; set; }
        new TConfig Config { get; }
    }

    /// <summary>
    /// The typed books of a portfolio and its metadata.
    /// </summary>
    public interface IPortfolioData<TBook> : IPortfolioData
        where TBook : IBook
    {
        new IBookCollection<TBook> Books { get; }
        IPortfolioMetadata Metadata { get; }
    }

    /// <summary>
    /// The results of a portfolio, made of one result per book.
    /// </summary>
    public interface IPortfolioResult<TBookResult>
        where TBookResult : IBookResult
    {
    }
}
