namespace ZenmeTix.Volumetrics.Models
{
    /// <summary>
    /// The metadata for a prospect: the portfolio metadata, with the app version settable and a
    /// copy of its own type.
    /// </summary>
    public interface IProspectMetadata : IPortfolioMetadata
    {
        void SetAppVersion(string version);

        IProspectMetadata Copy();
    }
}
