/*
 * Declares the Monte Carlo application surface: an app exposing its simulator and distribution
 * factory, and a Config retyped to a configuration adding random-sequence options, allowed
 * distributions and correlation settings.
 */
using ZenmeTix.ReactiveList;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZenmeTix.MonteCarlo
{
	public interface IMonteCarloApp : IApp, IDisposable
	{
		ISimulator Simulator { get; }

		IDistributionFactory DistributionFactory { get; }

		new IMonteCarloApplicationConfiguration Config { get; }
	}

	public interface IMonteCarloApplicationConfiguration : IApplicationConfiguration, IUnitsConfig
	{
		RandomNumberSequenceGenerationOptions RandomNumberSequenceOption { get; }
		IDictionary<string, DistributionInfo> AllowedDistributions { get; }
	
		IList<CorrelationDefinition> CorrelationDefinitions { get; }
		CorrelationOptions CorrelationOptions { get; }
	}
}
