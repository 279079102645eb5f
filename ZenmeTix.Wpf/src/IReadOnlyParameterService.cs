using ZenmeTix.Annotations;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf
{
    /// <summary>
    /// A generic service that can return <see cref="IParameterInfo"/>s with associated info fetching functions. Primarily used
    /// to decouple building and usage of these -- e.g. for <see cref="IAllowedCorrelationProvider"></see> -- in cases where
    /// there isn't a specific <see cref="IPortfolio"/> or <see cref="IBook"/> available.
    /// </summary>
    public interface IReadOnlyParameterService
    {
        /// <summary>
        /// Tries to retrieve <see cref="IParameterInfo"></see> with the specified <paramref name="codeName"></paramref>.
        /// </summary>
        /// <param name="codeName">The code name of the parameter.</param>
        /// <returns><c>true</c> and the parameter if found, else <c>false</c> and <c>null</c>.</returns>
        [NotNull]
        (bool found, IParameterInfo info) TryGetInfo(string codeName);

        /// <summary>
        /// Constructs a data path for the parameter with the specified code name, given zero or more index parameters.
        /// </summary>
        /// <param name="codeName">The code name of the parameter.</param>
        /// <param name="args">A variable number of indexes for data path construction. These will be passed as-is to <see cref="string.Format(string, object[])"></see>.</param>
        /// <returns>A fully contstructed data path.</returns>
        string GetDataPath(string codeName, params object[] args);
    }
}
