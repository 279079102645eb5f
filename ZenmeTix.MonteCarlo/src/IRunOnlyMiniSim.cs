using ZenmeTix.ReactiveList;
using System;
using System.Reactive;

namespace ZenmeTix.MonteCarlo
{
	public interface IRunOnlyMiniSim
	{
		/// <summary>Runs the current distributions over the variable(s) specified by the calculation.</summary>
		/// <param name="trials">Specify a positive value to override the current trial count.</param>
		/// <param name="shouldSampleNewMeans">Specify <c>True</c> to use the mean, sampled from the first used distribution, for all latter calculations.</param>
		/// <exception cref="NullReferenceException">If <see cref="Variable" />, <see cref="Map" />, <see cref="Results" />, <see cref="Calculation" />, or <see cref="MappingSelector" /> is <c>Null</c>.</exception>
		void Run(int trials, bool shouldSampleNewMeans = true);

		IObservable<bool> IsRunningChanged { get; }
		IObservable<Exception> ThrownExceptions { get; }
	}

	/// <summary>
	/// A small simulation that applies Calculation to Variable for each trial and gathers the
	/// outputs in Results.
	/// </summary>
	public interface IMiniSim<TIn, TOut> : IRunOnlyMiniSim
	{
		Func<TIn> Variable { get; set; }
		ZenmetixReactiveList<TOut> Results { get; }
		Func<IDistributionMap> Map { get; set; }
		Func<TIn, int, TOut> Calculation { get; set; }
		/// <summary>
		/// Supplies the random source for a run, so a seeded source makes runs repeatable.
		/// </summary>
		Func<Random> RandomProvider { get; set; }
		IDistributionFactory DistributionFactory { get; set; }
		/// <summary>
		/// Decides which mappings in Map take part in a run.
		/// </summary>
		Func<IDistributionMapping, bool> MappingSelector { get; set; }
	}
}
