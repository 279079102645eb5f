using System.Collections.Generic;
using ZenmeTix.MonteCarlo;

namespace ZenmeTix.Wpf.Controls
{
    /// <summary>
    /// Lists the definitions that allow a parameter to be correlated, each with the data paths of
    /// the two parameters it joins.
    /// </summary>
    public interface IAllowedCorrelationProvider
    {
        IEnumerable<(CorrelationDefinition definition, string dataPath1, string dataPath2)> GetAllowedPairs(string codeName, string dataPath, IMonteCarloPortfolio portfolio);
    }
}
