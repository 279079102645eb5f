/*
 * Adds Monte Carlo data to portfolios: a config with trial count and last simulation date, a
 * portfolio exposing its distribution map and correlation list, and a generic form whose Config is
 * retyped to TConfig and made settable.
 */
using ZenmeTix.Json;
using Newtonsoft.Json;

namespace ZenmeTix.MonteCarlo
{
	public interface IMonteCarloPortfolioConfig : IPortfolioConfig, System.ComponentModel.INotifyPropertyChanged
	{
		int SimulationTrials { get; set; }
		System.DateTime LastSimulationDate { get; set; }
	}

	public interface IMonteCarloPortfolio : IPortfolio
	{
		IDistributionMap Distributions { get; }
		ICorrelationList Correlations { get; }

		IMonteCarloPortfolioConfig Config { get; }
	}

	public interface IMonteCarloPortfolio<out TData, TResults, TConfig, TBook, TBookResult> : IPortfolio<TData, TResults, TConfig, TBook, TBookResult>, IMonteCarloPortfolio
		where TData : IPortfolioData<TBook>
		where TResults : IPortfolioResult<TBookResult>
		where TConfig : IMonteCarloPortfolioConfig
		where TBook : IBook
		where TBookResult : IBookResult
	{
		new TConfig Config { get; set; }
	}
}
