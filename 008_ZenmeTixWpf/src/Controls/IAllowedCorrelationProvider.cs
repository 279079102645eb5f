using System.Collections.Generic;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Lists the definitions that allow a parameter to be correlated, each with a portfolio name
    /// and book name.
    /// </summary>
    public interface IAllowedCorrelationProvider
    {
        IEnumerable<(CorrelationDefinition def, string portfolioName, string bookName)> GetAllowedPairs(string codeName, string dataPath, IMonteCarloPortfolio portfolio);
    }
}
