/*
 * Contract for building a correlation for a code name at a data path, optionally tied to a
 * portfolio.
 */
using ZenmeTix.MonteCarlo;
using MathNet.Numerics.LinearAlgebra;

namespace ZenmeTix.Wpf
{
    public interface ICorrelationBuilder
    {
        ICorrelation Build(DataPath dataPath, string codeName, IMonteCarloPortfolio portfolio = null);
    }
}
