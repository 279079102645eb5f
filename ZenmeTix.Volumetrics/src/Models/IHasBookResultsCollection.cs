namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// Results that hold one result per book.
    /// </summary>
    public interface IHasBookResultsCollection<T> where T : IBookResult
    {
        IBookResultsCollection<T> BookResults
        {
            get;
        }
    }
}
